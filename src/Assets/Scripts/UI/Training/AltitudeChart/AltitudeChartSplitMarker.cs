/*
 * A small black map-pin image, 7.68 by 9.39 units, whose sprite is loaded from Resources when the
 * view initializes.
 */
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Training.AltitudeChart
{
    public class AltitudeChartSplitMarker : UIImageView
    {
        private const string IconPath = "Images/AltitudeChart/pin-rider";
        
        protected override void Initialize()
        {
            base.Initialize();

            Sprite = Resources.Load<Sprite>(IconPath);
            Color = Colors.Black;
            Size = new Vector2(7.68f, 9.39f);
        }
    }
}
