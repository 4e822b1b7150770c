/*
 * Maps a device's signal strength to one of five icon sprites. The static constructor loads all
 * five once from Resources paths ending signal-0 through signal-4, so each lookup afterwards is
 * only an array index.
 */
using Sydenor.Backend.Device;
using PeldaRia.Maths;
using UnityEngine;

namespace Sydenor.UI.Device
{
    public static class Utils
    {
        private const string SignalStrengthIconPathFormat = "Images/Icons/signal-{0}";

        private static readonly Sprite[] SignalStrengthSprites;

        static Utils()
        {
            SignalStrengthSprites = new Sprite[5];
            for (var i = 0; i < 5; i++)
            {
                SignalStrengthSprites[i] = Resources.Load<Sprite>(string.Format(SignalStrengthIconPathFormat, i));
            }
        }

        public static Sprite GetSignalStrengthSprite(SignalStrength signalStrength)
        {
            var index = SignalStrength2SpriteIndex(signalStrength.Value);
            var icon = SignalStrengthSprites[index];
            return icon;
        }

        private static int SignalStrength2SpriteIndex(int value)
        {
            // We are using a 0-4 index range for icons.
            const int rangeDivider = 25;

            // Buckets of 25 with a +24 offset: 0 gives 0, 1–25 give 1, 26–50 give 2, 51–75 give 3,
            // and 76 or more give 4; negative values clamp to 0.
            return VTMath.Clamp((value + 24) / rangeDivider, 0, 4);
        }
    }
}
