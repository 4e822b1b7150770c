/*
 * Draws a workout's planned intervals as translucent bars with lighter caps into a texture,
 * overlays the recorded power as a smoothed effort curve, and answers pointer queries against that
 * drawing. Generate stores the workout and value selector and calls GenerateWorkoutTexture. That
 * method converts power samples to workout units (PrepareEffortData), splits and thins them into
 * curves (FilterEffortData), scales bars and curves to one shared maximum and rasterizes both. The
 * curves, duration and ppu are kept as state, and the curve points are rescaled to texture pixels
 * in place while drawing, so the query methods only give meaningful results after Generate has
 * run.
 */
using System;
using System.Collections.Generic;
using Sydenor.Backend.Workout;
using PeldaRia.Maths;
using PeldaRia.Utils.Drawing;
using UnityEngine;

namespace Sydenor.UI.Workout.Chart
{
    public class WorkoutEffortPlot : BaseWorkoutPlot
    {
        /// <summary>
        /// One continuous stretch of the effort line; xs and ys are parallel lists holding seconds
        /// and workout units after filtering, and texture pixels once GenerateWorkoutTexture scales
        /// them in place.
        /// </summary>
        private class Curve
        {
            public List<float> xs;
            public List<float> ys;

            public Curve()
            {
                xs = new List<float>();
                ys = new List<float>();
            }
        }

        /// <summary>
        /// Cap rows are centred on each bar top, spanning CapThickness / 2 rows below and above;
        /// the same half width is trimmed from inner bar edges, leaving a 4-pixel gap between
        /// neighbouring bars.
        /// </summary>
        private const int CapThickness = 4;
        private const int EffortCurveThickness = 4;
        private const int BarSpace = 4;

        private static readonly Color EffortCurveColor = Colors.Workouts.Jonquil;

        private WorkoutData workout;
        private Func<WorkoutIntervalData, float> valueFunc;
        private float duration;
        private List<Curve> curves;
        /// <summary>
        /// Texture pixels per workout unit on the vertical axis, set to barHeight / MaxValue; it
        /// stays zero until a texture is generated, which GetEffortValueAtPoint treats as no data.
        /// </summary>
        private float ppu;

        public float MaxEffortValuePosition { get; private set; }

        /// <summary>
        /// Must run before the query methods; valueFunc picks which interval value is drawn and is
        /// kept so GetIntervalValueAtPoint reads the same quantity.
        /// </summary>
        public void Generate(WorkoutData workout, WorkoutEffortPlotData effortData, int width, int height, Func<WorkoutIntervalData, float> valueFunc = null)
        {
            this.workout = workout;

            if (valueFunc == null)
            {
                valueFunc = (s) => s.PrimaryValue;
            }

            this.valueFunc = valueFunc;

            Texture2D texture = CreateTexture(width, height, true);
            GenerateWorkoutTexture(texture, workout, effortData, valueFunc);
            texture.Apply();

            Texture = texture;
        }

        /// <summary>
        /// Maps a display x to workout time and returns the selected value of the interval at that
        /// time, or NaN outside 0..Width; relies on the workout and valueFunc stored by Generate.
        /// </summary>
        public float GetIntervalValueAtPoint(float x)
        {
            float time = GetTimeAtPoint(x);

            if (float.IsNaN(time))
            {
                return float.NaN;
            }

            WorkoutIntervalData interval = workout.GetInterval(time);

            return valueFunc(interval);
        }

        /// <summary>
        /// Returns the effort at display x in workout units, with y as the curve's vertical
        /// position measured from the top in display units; gives NaN and the default colour where
        /// no curve covers x, such as the gaps between skip-separated curves.
        /// </summary>
        public float GetEffortValueAtPoint(float x, out float y, out Color color)
        {
            y = float.NaN;
            color = default(Color);

            if (curves == null || curves.Count == 0)
            {
                return float.NaN;
            }

            if (ppu == 0)
            {
                return float.NaN;
            }

            if (x < 0 || x > Width)
            {
                return float.NaN;
            }

            Texture texture = Texture;

            if (texture == null)
            {
                return float.NaN;
            }

            int textureWidth = texture.width;
            int textureHeight = texture.height;

            if (textureWidth == 0 || textureHeight == 0)
            {
                return float.NaN;
            }

            float textureXRatio = textureWidth / Width;
            float textureYRatio = textureHeight / Height;

            // Curve xs already hold texture pixels, so the query x is brought into texture space
            // before searching.
            x *= textureXRatio;
            float value = float.NaN;

            foreach (Curve curve in curves)
            {
                List<float> xs = curve.xs;
                List<float> ys = curve.ys;

                // Curves are checked in order and the first whose x span covers the point wins, so
                // a point on a shared boundary resolves to the earlier curve.
                if (x >= xs[0] && x <= xs[xs.Count - 1])
                {
                    //find horizontal position
                    int index = xs.BinarySearch(x);
                    // BinarySearch returns the complement of the insertion point when x is not an
                    // exact match; index then names the first point beyond x, so the bracketing
                    // segment is index - 1 to index.
                    if (index < 0)
                    {
                        index = ~index;
                    }

                    // Index 0 means x equals the first point, so there is no left neighbour to
                    // interpolate from.
                    if (index == 0)
                    {
                        y = ys[0];
                        value = y;
                        break;
                    }

                    if (index == xs.Count)
                    {
                        y = ys[index - 1];
                        value = y;
                        break;
                    }

                    // Interpolates between the two points that bracket x.
                    y = VTMath.Lerp(xs[index - 1], ys[index - 1], xs[index], ys[index], x);

                    value = VTMath.Lerp(xs[index - 1], ys[index - 1], xs[index], ys[index], x);
                    break;
                }
            }

            if (!float.IsNaN(value))
            {
                color = EffortCurveColor;
                // Texture rows count from the bottom, so y is flipped to count from the top and
                // divided back into display units.
                y = (textureHeight - y) / textureYRatio;
            }

            // ys hold pixels after drawing, so dividing by ppu gives workout units again; for
            // example, with ppu 0.5 a point 100 pixels up reads as 200. A NaN value passes through
            // unchanged.
            return value / ppu;
        }

        /// <summary>
        /// Linear mapping from display x to seconds; for example, Width 200 and duration 3600 put x
        /// = 50 at 900 s. Before any generation duration is 0, so every x inside the range gives 0.
        /// </summary>
        public float GetTimeAtPoint(float x)
        {
            if (x < 0 || x > Width)
            {
                return float.NaN;
            }

            return duration * (x / Width);
        }

        /// <summary>
        /// Returns early and draws nothing when the workout is null, the texture has no size, the
        /// total duration is zero, or no interval has a positive value.
        /// </summary>
        private void GenerateWorkoutTexture(Texture2D texture, WorkoutData workout, WorkoutEffortPlotData effortData, Func<WorkoutIntervalData, float> valueFunc)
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
            duration = 0;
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

            //reserve half of the larger of cap thickness and bar space to compute the vertical space used by bars
            int barHeight = textureHeight - (Mathf.Max(CapThickness, BarSpace) / 2);

            //init max value - will be compared with effort data
            float maxValue = 0;

            //prepare processed effort data
            List<float> workoutEffortData = PrepareEffortData(effortData, workout.Type);

            //find max value in processed effort data
            for (int i = 0; i < workoutEffortData.Count; i++)
            {
                if (workoutEffortData[i] > maxValue)
                {
                    maxValue = workoutEffortData[i];
                }
            }

            //find the largest value of interval data and effort data
            float maxValuePositionIndex = Mathf.Max(maxIntervalValue, maxValue);

            //compute y ratio using the larger value
            float ppuy = barHeight / maxValuePositionIndex;

            //maximal delta between two consequent points before additional point will be added to the output
            float dens = EffortCurveThickness;

            //filter processed effort data
            curves = FilterEffortData(workoutEffortData, effortData != null ? effortData.Skips : null, ppsx, ppuy, dens);

            //find max value in all filtered curves
            maxValue = 0f;

            // The final scale comes from the filtered curves, whose run averages can peak below
            // the smoothed samples that set the provisional ppuy.
            foreach (Curve curve in curves)
            {
                for (int i = 0; i < curve.ys.Count; i++)
                {
                    if (curve.ys[i] > maxValue)
                    {
                        maxValue = curve.ys[i];
                    }
                }
            }

            // Bars and curve share one scale: whichever is larger, the planned maximum or the
            // effort peak, reaches barHeight.
            MaxValue = Mathf.Max(maxValue, maxIntervalValue);
            MaxValuePosition = (float)barHeight / (float)textureHeight;

            //compute the height of the max interval value
            MaxIntervalValuePosition = MaxValuePosition * (maxIntervalValue / MaxValue);

            //compute the height of the max effort value
            MaxEffortValuePosition = MaxValuePosition * (maxValue / MaxValue);
            
            // For example, textureHeight 100 gives barHeight 98; with MaxValue 300, ppu is about
            // 0.327, and a value of 150 is drawn 49 pixels up.
            ppu = barHeight / MaxValue;

            //initialize texture data
            Color32[] plotPoints = new Color32[textureHeight];

            Color32 colorPowerBar = Colors.Workouts.White8;
            Color32 colorPowerBarCap = Colors.Workouts.White40;

            //each bar occupies some horizontal field in the textureWidth depending on the duration of the interval
            //each bar has a cap in the intersection zone, the other part of the bar is drawn to the edge of the texture
            float x = 0;
            int count = workout.Intervals.Count;
            // plotPoints is one reusable column: each interval rewrites rows up to its cap, and
            // only rows below bottom are copied, so stale rows left by a taller earlier bar never
            // reach this one.
            for (int i = 0; i < count; i++)
            {
                WorkoutIntervalData intervalData = workout.Intervals[i];

                //compute normalized interval value and its pixel height
                float intervalValue = valueFunc(intervalData) / MaxValue;
                int intervalHeight = Mathf.RoundToInt(barHeight * intervalValue);

                //generate the power bar to top
                for (int j = 0; j < intervalHeight; j++)
                {
                    plotPoints[j] = colorPowerBar;
                }

                //generate the power bar value cap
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

                //power bar is to top or to the cap thickness
                int bottom = Mathf.Min(intervalHeight + CapThickness / 2, textureHeight);

                //compute the left & right edges of the power bar
                float start = x;
                float end = x + intervalData.Duration;

                //compute pixel position of the left & right edges
                int pixels = Mathf.RoundToInt(start * ppsx);
                // Inner edges move inward by half the cap thickness. For example, with ppsx 0.5
                // and intervals of 0-60 s and 60-120 s, the first bar fills columns 0-27 and the
                // second starts at 32, so columns 28-31 are left unwritten. Outer edges stay flush
                // with the texture.
                if (i > 0)
                {
                    pixels += CapThickness / 2;
                }

                int pixelse = Mathf.RoundToInt(end * ppsx);
                if (i < count - 1)
                {
                    pixelse -= CapThickness / 2;
                }

                for (int j = pixels; j < pixelse; j++)
                {
                    texture.SetPixels32(j, 0, 1, bottom, plotPoints);
                }

                // Start times accumulate from the summed durations, so per-edge rounding does not
                // drift across intervals.
                x = end;
            }

            Pen powerCurvePen = new Pen(EffortCurveColor, EffortCurveThickness);

            foreach (Curve curve in curves)
            {
                List<float> xs = curve.xs;
                List<float> ys = curve.ys;

                count = ys.Count;

                for (int i = 0; i < count; i++)
                {
                    // Scaling in place turns the curve into the pixel coordinates that
                    // GetEffortValueAtPoint reads later.
                    xs[i] *= ppsx;
                    ys[i] *= ppu;
                }

                // A curve with a single point is not drawn.
                if (count == 2)
                {
                    //draw straight line
                    Graphics2D.DrawLine(texture, powerCurvePen, (int)xs[0], (int)ys[0], (int)xs[1], (int)ys[1]);
                }
                else if (count > 2)
                {
                    float x0 = xs[0];
                    float y0 = ys[0];
                    // Each interior point acts as a Bezier control point, with segments joined at
                    // the midpoints between neighbours, so the line passes near the points and
                    // stays smooth at the joins. With 3 points the loop is skipped, and one
                    // segment runs from the first point to the last.
                    for (int i = 1; i < count - 2; i++)
                    {
                        float x2 = (xs[i] + xs[i + 1]) / 2;
                        float y2 = (ys[i] + ys[i + 1]) / 2;
                        Graphics2D.DrawQuadraticBezier(texture, powerCurvePen, x0, y0, xs[i], ys[i], x2, y2);
                        x0 = x2;
                        y0 = y2;
                    }

                    Graphics2D.DrawQuadraticBezier(texture, powerCurvePen, x0, y0, xs[count - 2], ys[count - 2],
                        xs[count - 1], ys[count - 1]);
                }
            }
        }

        /// <summary>
        /// Converts raw power samples to workout units and smooths them; missing or empty samples
        /// give an empty list, which later yields no effort curves.
        /// </summary>
        private List<float> PrepareEffortData(WorkoutEffortPlotData effortData, WorkoutType workoutType)
        {
            List<float> data = new List<float>();

            if (effortData == null)
            {
                return data;
            }

            if (effortData.PowerSamples == null || effortData.PowerSamples.Count == 0)
            {
                return data;
            }

            // The converted value of one watt is used as a per-sample multiplier.
            float multiplier = (float)(WorkoutHelper.ConvertWattsToWorkoutUnits(1, workoutType, effortData.Weight, effortData.Ftp));

            for (int i = 0; i < effortData.PowerSamples.Count; i++)
            {
                float val = (float)effortData.PowerSamples[i];
                // NaN samples become 0 so they cannot spread through the averages below.
                if (float.IsNaN(val))
                {
                    val = 0;
                }

                data.Add(val * multiplier);
            }

            //smooth curve with several passes
            {
                int count = 3;
                for (int k = 0; k < count; k++)
                {
                    // Five-point moving average applied in place, so values already smoothed feed
                    // later ones within a pass. The first two and last two samples stay raw, and
                    // lists shorter than five are not smoothed at all.
                    for (int i = 2; i < data.Count - 2; i++)
                    {
                        data[i] = (data[i - 2] + data[i - 1] + data[i] + data[i + 1] + data[i + 2]) / 5;
                    }
                }
            }

            return data;
        }

        /// <summary>
        /// Splits the samples into curves at skips and thins each one. Samples are averaged in
        /// runs, and a point is emitted when a run is full or when its average moves far enough
        /// from the last point. xs are the sample index plus an offset in seconds; ys stay in
        /// workout units.
        /// </summary>
        private List<Curve> FilterEffortData(List<float> effortData, List<WorkoutIntervalSkip> skips, float pps,
            float ppu, float dens)
        {
            List<Curve> curves = new List<Curve>();

            if (effortData == null || effortData.Count == 0)
            {
                return curves;
            }

            int count = effortData.Count;

            List<int> activeIndexes = new List<int>();
            List<float> activeOffsets = new List<float>();

            //compute limits for each curve
            activeIndexes.Add(0);
            activeOffsets.Add(0f);

            if (skips != null)
            {
                foreach (var skip in skips)
                {
                    // A skip starts a new curve just after its TrainingTime sample, and the offset
                    // moves that curve onto the workout timeline; for example, TrainingTime 100,
                    // WorkoutTime 100 and Duration 30 shift samples from index 101 on by 30.
                    int i = (int)skip.TrainingTime + 1;
                    float offset = (float)(skip.WorkoutTime - skip.TrainingTime + skip.Duration);

                    if (i < count)
                    {
                        activeIndexes.Add(i);
                        activeOffsets.Add(offset);
                    }
                }
            }

            // The last index closes the final curve; activeOffsets stays one entry shorter because
            // only curve starts need an offset. Neighbouring curves share their boundary sample,
            // since each run over the samples is inclusive.
            activeIndexes.Add(count - 1);

            //minimal time distance between two points (data samples between are averaged)
            float minTimeDist = UnityEngine.Mathf.CeilToInt(1f / pps);

            //average [dens] samples
            int resolution = UnityEngine.Mathf.CeilToInt(dens / pps);

            //for each curve:
            for (int i = 0; i < activeIndexes.Count - 1; i++)
            {
                // With pps 0.25 (four samples per pixel), minTimeDist is 4 and resolution is
                // ceil(4 / 0.25) = 16. A point is emitted after 16 samples, or after at least 4
                // once the average differs from the last point by more than dens pixels.
                Curve curve = new Curve();
                List<float> xs = curve.xs;
                List<float> ys = curve.ys;
                int start = activeIndexes[i];
                int end = activeIndexes[i + 1];
                float offset = activeOffsets[i];

                float val;
                float sum = 0f;
                int sumCounter = 0;

                //for each sample in time:

                for (int k = start; k <= end; k++)
                {
                    sum += effortData[k];
                    sumCounter++;

                    val = sum / sumCounter;

                    bool isCounterFull = sumCounter == resolution;
                    bool isValueChanged = false;

                    // The change test needs an earlier point, so a curve's first point always
                    // comes from a full run or from the final flush.
                    if (sumCounter >= minTimeDist && ys.Count > 0)
                    {
                        float previousVal = ys[ys.Count - 1];
                        isValueChanged = UnityEngine.Mathf.Abs(val - previousVal) * ppu > dens;
                    }

                    if (isCounterFull || isValueChanged)
                    {
                        // The first emitted point is preceded by a copy at the segment start, so
                        // the curve begins at its start rather than at the end of its first run.
                        if (xs.Count == 0 && k != start)
                        {
                            xs.Add((float)start + offset);
                            ys.Add(val);
                        }

                        xs.Add((float)k + offset);
                        ys.Add(val);
                        sum = 0f;
                        sumCounter = 0;
                    }
                }

                //add last sample if there are some to add
                if (sumCounter > 0)
                {
                    // Samples left over after the last full run are flushed as one point at the
                    // segment end.
                    val = sum / sumCounter;

                    if (xs.Count == 0 && end != start)
                    {
                        xs.Add((float)start + offset);
                        ys.Add(val);
                    }

                    xs.Add((float)end + offset);
                    ys.Add(val);
                }

                curves.Add(curve);
            }

            return curves;
        }
    }
}
