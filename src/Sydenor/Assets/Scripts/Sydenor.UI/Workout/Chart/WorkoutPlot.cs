/*
 * Renders a workout's intervals as bars into a texture, each with a translucent body and a
 * full-colour cap in its interval colour, scaled so the highest interval reaches barHeight. While
 * drawing, it records for each interval a texture-space bounding box, its colour and a font
 * colour. The query methods read these to hit-test a pointer and to place and style labels. The
 * arrays are rebuilt on each Generate that gets past the early checks and stay null before the
 * first one.
 */
using System;
using Sydenor.Backend.Workout;
using UnityEngine;

namespace Sydenor.UI.Workout.Chart
{
    public class WorkoutPlot : BaseWorkoutPlot
    {
        private const int CapThickness = 4;
        private const int BarSpace = 4;

        /// <summary>
        /// Boxes are in texture pixels with y measured from the top: yMin is textureHeight -
        /// intervalHeight, and the height covers the bar body but not the cap rows above it.
        /// </summary>
        private RectInt[] intervalBoundingBoxes;
        private Color[] intervalColors;
        private Color[] intervalFontColors;

        /// <summary>
        /// Unlike in the effort plot, valueFunc is not stored; it only drives this drawing.
        /// </summary>
        public void Generate(WorkoutData workout, int width, int height, Func<WorkoutIntervalData, float> valueFunc = null)
        {
            if (valueFunc == null)
            {
                valueFunc = (s) => s.PrimaryValue;
            }

            Texture2D texture = CreateTexture(width, height, true);
            GenerateWorkoutTexture(texture, workout, valueFunc);
            texture.Apply();

            Texture = texture;
        }

        /// <summary>
        /// Converts a display position, with y measured from the top, into texture pixels and
        /// returns the index of the first box containing it, or -1. Points above a bar or in the
        /// gaps between bars hit nothing.
        /// </summary>
        public int GetIntervalIndexAtPoint(float x, float y)
        {
            if (intervalBoundingBoxes == null)
            {
                return -1;
            }

            Texture texture = Texture;

            if (texture == null)
            {
                return -1;
            }

            int textureWidth = texture.width;
            int textureHeight = texture.height;

            if (textureWidth == 0 || textureHeight == 0)
            {
                return -1;
            }

            if (x < 0 || y < 0 || x > Width || y > Height)
            {
                return -1;
            }

            float textureXRatio = textureWidth / Width;
            float textureYRatio = textureHeight / Height;

            int tx = Mathf.RoundToInt(x * textureXRatio);
            int ty = Mathf.RoundToInt(y * textureYRatio);

            Vector2Int point = new Vector2Int(tx, ty);

            for (int i = 0; i < intervalBoundingBoxes.Length; i++)
            {
                if (intervalBoundingBoxes[i].Contains(point))
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Inverse of the hit-test mapping: scales a stored texture box back to display units. The
        /// index must be within the interval count.
        /// </summary>
        public Rect GetIntervalBoundingBox(int index)
        {
            if (intervalBoundingBoxes == null)
            {
                return default(Rect);
            }

            Texture texture = Texture;

            if (texture == null)
            {
                return default(Rect);
            }

            int textureWidth = texture.width;
            int textureHeight = texture.height;

            if (textureWidth == 0 || textureHeight == 0)
            {
                return default(Rect);
            }
            
            float textureXRatio = Width / textureWidth;
            float textureYRatio = Height / textureHeight;

            RectInt boundingBox = intervalBoundingBoxes[index];

            return new Rect(boundingBox.xMin * textureXRatio, boundingBox.yMin * textureYRatio, boundingBox.width * textureXRatio, boundingBox.height * textureYRatio);

        }

        /// <summary>
        /// Colours are indexed like the intervals and return the default colour before any
        /// generation.
        /// </summary>
        public Color GetIntervalColor(int index)
        {
            if (intervalColors == null)
            {
                return default(Color);
            }

            return intervalColors[index];
        }

        public Color GetIntervalFontColor(int index)
        {
            if (intervalFontColors == null)
            {
                return default(Color);
            }

            return intervalFontColors[index];
        }

        /// <summary>
        /// Returns early, drawing nothing and keeping the arrays from any earlier call, when the
        /// workout is null, the texture has no size, the total duration is zero, or no interval has
        /// a positive value.
        /// </summary>
        private void GenerateWorkoutTexture(Texture2D texture, WorkoutData workout, Func<WorkoutIntervalData, float> valueFunc)
        {
            if (workout == null)
            {
                return;
            }

            int textureWidth = texture.width;
            int textureHeight = texture.height;
            
            if (textureWidth == 0 || textureHeight == 0)
            {
                return;
            }

            //count total workout duration
            float duration = 0;

            foreach (WorkoutIntervalData intervalData in workout.Intervals)
            {
                duration += intervalData.Duration;
            }

            if (duration == 0)
            {
                return;
            }

            //compute x ratio of one workout second
            float ppsx = textureWidth / duration;

            //find interval with max power
            WorkoutIntervalData maximumInterval = workout.GetMaximumInterval(valueFunc);

            if (maximumInterval == null)
            {
                return;
            }

            //find max power value
            float maxIntervalValue = valueFunc(maximumInterval);
            if (maxIntervalValue <= 0)
            {
                return;
            }

            MaxValue = maxIntervalValue;

            //reserve half of the bar space to compute the vertical space used by bars
            int barHeight = textureHeight - (BarSpace / 2);                        
            
            // For example, height 100 gives barHeight 98 and MaxValuePosition 0.98; the tallest
            // interval is the maximum itself, so its position is the same.
            MaxValuePosition = (float)barHeight / (float)textureHeight;

            //compute the height of the max interval value            
            MaxIntervalValuePosition = MaxValuePosition;
         
            // A type-wide maximum used only for the font colour, so label contrast follows
            // absolute intensity while bar height stays relative to this workout's peak.
            float intervalValueMax =
                (float)WorkoutHelper.GetMaximumIntervalValue(workout.Type);

            //initialize texture data
            Color32[] plotPoints = new Color32[textureHeight];

            //each bar occupies some horizontal field in the textureWidth depending on the duration of the interval
            //each bar has a cap in the intersection zone, the other part of the bar is drawn to the edge of the texture
            float x = 0;

            int count = workout.Intervals.Count;

            intervalBoundingBoxes = new RectInt[count];
            intervalColors = new Color[count];
            intervalFontColors = new Color[count];

            for (int i = 0; i < count; i++)
            {
                WorkoutIntervalData intervalData = workout.Intervals[i];

                //compute normalized interval value and its pixel height
                float intervalDataValue = valueFunc(intervalData);
                float intervalDataValueRelative = intervalDataValue / maxIntervalValue;

                // For example, barHeight 98, a maximum of 300 and an interval value of 150 give a
                // bar height of 49 pixels.
                int intervalHeight = Mathf.RoundToInt(barHeight * intervalDataValueRelative);

                float intervalPowerValueRelative = intervalDataValue / intervalValueMax;

                //interval color, color for low alpha
                Color intervalColor =
                    Sydenor.Backend.Workout.WorkoutHelper.GetIntervalColor(intervalDataValue, workout.Type);
                
                Color intervalColorLowAlpha = intervalColor;
                intervalColorLowAlpha.a = 0.24f;

                Color32 colorPowerBarTrunc = (Color32)intervalColorLowAlpha;
                Color32 colorPowerBarCap = (Color32)intervalColor;

                //generate the values to the bottom
                for (int j = 0; j < intervalHeight; j++)
                {
                    plotPoints[j] = colorPowerBarTrunc;
                }

                //generate the cap
                for (int j = -CapThickness / 2; j < CapThickness / 2; j++)
                {
                    // Cap rows run from intervalHeight - 2 to intervalHeight + 1 and are clipped
                    // to the texture.
                    int y = intervalHeight + j;

                    if (y >= 0 && y < textureHeight)
                    {
                        plotPoints[y] = colorPowerBarCap;
                    }
                }

                //empty space is to top or to the cap thickness
                int top = Mathf.Min(intervalHeight + CapThickness / 2, textureHeight);

                //colors
                intervalColors[i] = intervalColor;
                intervalFontColors[i] =
                    Colors.Workouts.GetPowerGradientFontColor(intervalPowerValueRelative);

                //get left & right edges in seconds and in pixels
                float start = x;
                float end = x + intervalData.Duration;

                int startPixel = Mathf.RoundToInt(start * ppsx);
                // Inner edges are pulled in by half the cap thickness, leaving a 4-pixel gap
                // between neighbours that the hit test also treats as empty.
                if (i > 0)
                {
                    startPixel += CapThickness / 2;
                }

                int endPixel = Mathf.RoundToInt(end * ppsx);
                if (i < count - 1)
                {
                    endPixel -= CapThickness / 2;
                }

                // Box y is flipped to count from the top, matching the y that
                // GetIntervalIndexAtPoint expects.
                intervalBoundingBoxes[i] = new RectInt(startPixel, textureHeight - intervalHeight, endPixel - startPixel, intervalHeight);

                //set colors to plot vertical lines
                for (int j = startPixel; j < endPixel; j++)
                {
                    // Only rows below top are copied from the shared column buffer, so rows left
                    // by taller earlier intervals never show through.
                    texture.SetPixels32(j, 0, 1, top, plotPoints);
                }

                x = end;
            }
        }
    }
}
