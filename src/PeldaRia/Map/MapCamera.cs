/*
 * Keeps a map camera above the point at Distance along the map's trajectory, facing along the
 * trajectory's bearing. Initialize stores the MapControl, takes the Camera on the same GameObject
 * and sets defaults; Update does nothing until it has run. Each frame UpdateCamera finds the map
 * surface height at that point by raycast, then turns and places the camera.
 */
using Mapbox.Unity.Map;
using PeldaRia.AR;
using PeldaRia.Trajectories;
using UnityEngine;

namespace PeldaRia.Map
{
    public class MapCamera : MonoBehaviour
    {
        public Camera UnityCamera { get; private set; }

        public bool Initialized { get; private set; }
        public MapControl Map { get; private set; }

        /// <summary>
        /// Degrees from horizontal: 90 looks straight down, and smaller values tilt the view around
        /// the target point.
        /// </summary>
        public float Angle;
        public float Height;        
        public float Distance;

        public static MapCamera Create()
        {
            var go = new GameObject("MapCamera");            
            return go.AddComponent<MapCamera>();
        }

        public virtual void Initialize(MapControl map)
        {            
            Map = map;
            UnityCamera = GetComponent<Camera>();
            UnityCamera.clearFlags = CameraClearFlags.SolidColor;
            UnityCamera.cullingMask = ~ARCamera.CullingMask;
            Angle = 90f;
            Height = 200f;
            Distance = 0f;
            Initialized = true;
        }

        void Start () {
		
        }
	
	    void Update () {
            if (!Initialized)
                return;

            UpdateCamera();
        }

        protected virtual void UpdateCamera()
        {
            var worldPos = Map.GetWorldPosition(Distance);
            var newPos = worldPos;

            var mapY = Map.GetMapYForPoint(newPos);

            // float.MinValue means the raycast hit nothing, so the elevation already in worldPos
            // is used instead.
            if (mapY != float.MinValue)
                newPos.y = mapY + Height;
            else
                newPos.y = worldPos.y + Height;

            float bearing = (float)Map.Trajectory.GetBearingSmooth(Distance);

            Vector3 axis = Vector3.Cross(Quaternion.Euler(0, bearing, 0) * Vector3.forward, Vector3.up);

            UnityCamera.transform.rotation = Quaternion.Euler(90, bearing, 0);
            // RotateAround both moves and turns the camera, but only the turn is kept because the
            // position is set next. With Angle 60 the view tilts 30 degrees off vertical.
            UnityCamera.transform.RotateAround(worldPos, axis, 90 - Angle);

            // Odsunout jiz po natoceni      
            UnityCamera.transform.position = newPos;
        }
    }
}
