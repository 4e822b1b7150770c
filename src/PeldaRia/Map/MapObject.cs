/*
 * Each frame places this object one unit above the map surface at Distance along the trajectory,
 * using the raycast height when one is found; Awake fetches the MapControl from the IoC container.
 */
using PeldaRia.UI.Controller;
using UnityEngine;
using Caliburn.Micro;

namespace PeldaRia.Map
{
    public class MapObject : MonoBehaviourWithLog
    {
        private MapControl map;

        public float Distance { get; set; }

        protected virtual void Awake()
        {
            map = IoC.Get<MapControl>();
        }

        protected virtual void Update()
        {
            Vector3 pos = map.GetWorldPosition(Distance);
            var mapY = map.GetMapYForPoint(pos);

            if (mapY != float.MinValue)
                pos.y = mapY;

            pos += Vector3.up * 1;

            transform.position = pos;
        }
    }
}
