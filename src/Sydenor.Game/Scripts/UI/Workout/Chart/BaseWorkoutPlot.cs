/*
 * Base for chart plots that draw into a texture. It exposes the value scale properties that the
 * chart reads for layout, plus helpers to make and clear textures.
 */
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Workout.Chart
{
    public class BaseWorkoutPlot : UIRawImage
    {
        public float MaxValue { get; protected set; }
        public float MaxValuePosition { get; protected set; }
        public float MaxIntervalValuePosition { get; protected set; }

        protected static Texture2D CreateTexture(int width, int height, bool transparent)
        {
            Texture2D texture = new Texture2D(width, height, TextureFormat.ARGB32, false);

            texture.wrapMode = TextureWrapMode.Clamp;
            texture.filterMode = FilterMode.Point;

            if (transparent)
            {
                ClearTexture(texture);
            }

            return texture;
        }

        protected static void ClearTexture(Texture2D texture)
        {
            int w = texture.width;
            int h = texture.height;

            // A default Color32 is fully transparent, so one row buffer is written over each row
            // in turn.
            Color32[] colors = new Color32[w];

            for (int y = 0; y < h; y++)
            {
                texture.SetPixels32(0, y, w, 1, colors);
            }
        }
    }
}
