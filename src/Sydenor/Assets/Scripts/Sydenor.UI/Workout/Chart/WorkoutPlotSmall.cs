using System;
using Sydenor.Backend.Workout;
using UnityEngine;

namespace Sydenor.UI.Workout.Chart
{
    /// <summary>
    /// compact bars with no gaps: a dark body, a cleared column above, and a two-row cap in the
    /// interval colour.
    /// </summary>
    public class WorkoutPlotSmall : BaseWorkoutPlot
    {
        private const int CapThickness = 2;

        public void Generate(WorkoutData workout, int width, int height, Func<WorkoutIntervalData, float> valueFunc = null)
        {
            if (valueFunc == null)
            {
                valueFunc = (s) => s.PrimaryValue;
            }

            Texture2D texture = CreateTexture(width, height, false);
            GenerateWorkoutTexture(texture, workout, valueFunc);
            texture.Apply();

            Texture = texture;
        }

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

            //reserve half of the cap thickness to compute the vertical space used by bars
            int barHeight = textureHeight - CapThickness / 2;                        
            
            MaxValuePosition = (float)barHeight / (float)textureHeight;

            //compute the height of the max interval value
            MaxIntervalValuePosition = MaxValuePosition;

            //initialize texture data
            Color32[] plotPoints = new Color32[textureHeight];

            // filled once and never changed, so every body uses the same colour.
            for (int i = 0; i < plotPoints.Length; i++)
            {
                plotPoints[i] = Colors.Workouts.Black40;
            }

            // default Color32 entries, written above each bar so every column is fully rewritten.
            Color32[] emptyPoints = new Color32[textureHeight];

            //each bar occupies some horizontal field in the textureWidth depending on the duration of the interval
            //each bar has a cap in the intersection zone, the other part of the bar is drawn to the edge of the texture
            float x = 0;

            foreach (WorkoutIntervalData intervalData in workout.Intervals)
            {
                //compute normalized interval value and its pixel height
                float intervalDataValue = valueFunc(intervalData);
                float intervalDataValueRelative = intervalDataValue / maxIntervalValue;

                int intervalHeight = Mathf.RoundToInt(barHeight * intervalDataValueRelative);

                //interval color
                Color intervalColor =
                    Sydenor.Backend.Workout.WorkoutHelper.GetIntervalColor(intervalDataValue, workout.Type);

                //get left & right edges in seconds and in pixels
                float start = x;
                float end = x + intervalData.Duration;

                // edges are not inset, so adjacent bars touch. each start rounds the same value as
                // the previous end, so columns neither overlap nor skip.
                int startPixel = Mathf.RoundToInt(start * ppsx);
                int endPixel = Mathf.RoundToInt(end * ppsx);

                //set colors to plot vertical lines - dark first, white after - cap last
                for (int i = startPixel; i < endPixel; i++)
                {
                    texture.SetPixels32(i, 0, 1, intervalHeight, plotPoints);
                    texture.SetPixels32(i, intervalHeight, 1, textureHeight - intervalHeight, emptyPoints);

                    // the cap is drawn last over rows intervalHeight - 1 and intervalHeight,
                    // replacing the top body row and the first cleared row.
                    for (int j = -(CapThickness / 2); j < CapThickness / 2; j++)
                    {
                        texture.SetPixel(i, intervalHeight + j, intervalColor);
                    }
                }

                x = end;
            }
        }
    }
}
