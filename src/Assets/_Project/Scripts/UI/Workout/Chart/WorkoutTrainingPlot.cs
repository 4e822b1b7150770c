/*
 * Renders a workout chart into a texture: translucent bars for the original intervals, solid caps
 * at the modified intervals' heights, and a smoothed effort curve drawn from power samples.
 * Generate creates the texture and stores the value selector, and UpdatePlot clears and redraws
 * the same texture with that selector. GenerateWorkoutTexture smooths the samples, thins them into
 * curve segments, fixes one vertical scale, and then paints bars, caps and curves in that order.
 * It stores duration and the scale properties that GetX and GetY read.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using PeldaRia.Utils.Drawing;
using Sydenor.Backend.Workout;

namespace Sydenor.UI.Workout.Chart
{

	public class WorkoutTrainingPlot : BaseWorkoutPlot
	{
		private static readonly Color EffortCurveColor = Colors.Workouts.White;

		private const int CapThickness = 4;
		private const int EffortCurveThickness = 4;

		private const int BarSpace = 4;


		public float MaxEffortValuePosition { get; private set; }


		private Func<WorkoutIntervalData, float> valueFunc;

		private float duration;


		public void Generate(WorkoutData workoutOrig, WorkoutData workoutModif, WorkoutEffortPlotData effortData, int width, int height, Func<WorkoutIntervalData, float> valueFunc = null)
		{
			if (valueFunc == null)
			{
				valueFunc = (s) => s.PrimaryValue;
			}

			this.valueFunc = valueFunc;
			var texture = CreateTexture(width, height, true);
			GenerateWorkoutTexture(texture, workoutOrig, workoutModif, effortData, valueFunc);
			texture.Apply();
			Texture = texture;
		}

		public void UpdatePlot(WorkoutData workoutOrig, WorkoutData workoutModif, WorkoutEffortPlotData effortData)
		{
			// Relies on Generate having created the texture and stored valueFunc.
			var texture = Texture as Texture2D;
			ClearTexture(texture);
			GenerateWorkoutTexture(texture, workoutOrig, workoutModif, effortData, valueFunc);
			texture.Apply();
		}


		public float GetX(float time)
		{
			// Maps time to pixels using the total duration from the last generation: with Width
			// 600 and duration 1200, time 300 gives 150.
			return time * (Width / duration);
		}

		public float GetY(float value)
		{
			// With MaxValue 250, MaxValuePosition 0.98 and Height 100, value 125 gives 49.
			return (value / MaxValue) * MaxValuePosition * Height;
		}


		private void GenerateWorkoutTexture(Texture2D texture, WorkoutData workoutOrig, WorkoutData workoutModif, WorkoutEffortPlotData effortData, Func<WorkoutIntervalData, float> valueFunc)
		{
			// Early returns leave the texture as it was cleared or created.
			if (workoutOrig == null)
			{
				return;
			}

			var width = texture.width;
			var height = texture.height;
			if (width == 0 || height == 0)
			{
				return;
			}

			duration = 0f;
			foreach(var interval in workoutOrig.Intervals)
			{
				duration += interval.Duration;
			}

			if (duration == 0)
			{
				return;
			}

			var xz = width / duration;

			var intervalMax =
				workoutOrig.GetMaximumInterval(valueFunc);
			var intervalModifMax =
				workoutModif.GetMaximumInterval(valueFunc);

			if (intervalMax == null || intervalModifMax == null)
			{
				return;
			}

			float valueMax = valueFunc(intervalMax);
			float valueModifMax = valueFunc(intervalModifMax);
			float maxValue = Mathf.Max(valueMax, valueModifMax);
			if (maxValue <= 0f)
			{
				return;
			}

			var valueHeight = height - 2;

			float effortValueMax = 0f;
			var effortDataConv = PrepareEffortData(effortData, workoutOrig.Type);
			for (int i = 0; i < effortDataConv.Count; ++i)
			{
				if (effortDataConv[i] > effortValueMax)
				{
					effortValueMax = effortDataConv[i];
				}
			}

			// This pre-filter scale is used only so that FilterEffortData can measure vertical
			// change in pixels.
			var whdMaxValue = Mathf.Max(maxValue, effortValueMax);
			var valuePerHeight = valueHeight / whdMaxValue;

			float pps = CapThickness;
			// xz becomes the filter's pps, valuePerHeight its ppu and CapThickness its dens, so
			// the filter works in pixels.
			var effortDataFilt = FilterEffortData(effortDataConv, effortData != null ? effortData.Skips : null, xz, valuePerHeight, pps);

			// Recomputed from the filtered points, which average samples and can peak lower than
			// the smoothed data.
			effortValueMax = 0f;
			foreach (var curve in effortDataFilt)
			{
				for (int i = 0; i < curve.ys.Count; ++i)
				{
					if (curve.ys[i] > effortValueMax)
					{
						effortValueMax = curve.ys[i];
					}
				}
			}

			// Interval max 200 and effort max 250 at height 100 give MaxValue 250,
			// MaxValuePosition 0.98 and MaxIntervalValuePosition 0.784.
			MaxValue = Mathf.Max(maxValue, effortValueMax);
			MaxValuePosition = (float)valueHeight / height;
			MaxIntervalValuePosition = MaxValuePosition * (maxValue / MaxValue);
			MaxEffortValuePosition = MaxValuePosition * (effortValueMax / MaxValue);

			var heightPerValue = valueHeight / MaxValue;

			var pixels = new Color32[height];
			var intervalColors = new Dictionary<int, Color>();

			float t = 0;

			int intervalsCount = workoutOrig.Intervals.Count;

			for (int i = 0; i < intervalsCount; ++i)
			{
				var interval = workoutOrig.Intervals[i];
				float value = valueFunc(interval);
				float normValue = value / MaxValue;
				int normHeight = Mathf.RoundToInt(valueHeight * normValue);
				
				Color color = WorkoutHelper.GetIntervalColor(value, workoutOrig.Type);
				// The full-opacity colour is stored by Id for the caps before alpha is lowered for
				// the bar.
				intervalColors[interval.Id] = color;
				color.a = 0.24f; // alpha
				Color32 color32 = color;
				for (int j = 0; j < normHeight; ++j)
				{
					pixels[j] = color32;
				}

				float from = t;
				float to = t + interval.Duration;

				int xf = Mathf.RoundToInt(from * xz);
				// Trimming 2 pixels on each inner side leaves a 4-pixel gap between bars; with xz
				// 2, a first interval running from 0 to 60 covers columns 0 to 117.
				if (i > 0)
				{
					xf += BarSpace / 2;
				}

				int xt = Mathf.RoundToInt(to * xz);
				if (i < (intervalsCount - 1))
				{
					xt -= BarSpace / 2;
				}

				for (int x = xf; x < xt; ++x)
				{
					texture.SetPixels32(x, 0, 1, normHeight, pixels);
				}

				t = to;
			}

			t = 0;

			intervalsCount = workoutModif.Intervals.Count;

			for (int i = 0; i < intervalsCount; ++i)
			{
				var interval = workoutModif.Intervals[i];
				// Skipped intervals draw nothing but still advance time, so later caps stay
				// aligned.
				if (!interval.IsSkipped())
				{
					float normValue = valueFunc(interval) / MaxValue;
					int normHeight = Mathf.RoundToInt(valueHeight * normValue);
					
					// Each drawn interval's Id must exist among the original intervals, or this
					// lookup throws.
					Color32 color32 = intervalColors[interval.Id];
					for (int j = 0; j < CapThickness; ++j)
					{
						pixels[j] = color32;
					}


					float from = t;
					float to = t + interval.Duration;

					int xf = Mathf.RoundToInt(from * xz);
					// A gap appears only where the neighbour has a different Id, so adjacent
					// pieces of one interval join into one cap.
					if (i > 0 && workoutModif.Intervals[i - 1].Id != interval.Id)
					{
						xf += BarSpace / 2;
					}
					int xt = Mathf.RoundToInt(to * xz);
					if (i < (intervalsCount - 1) && workoutModif.Intervals[i + 1].Id != interval.Id)
					{
						xt -= BarSpace / 2;
					}

					// The cap's top meets the value height; bars lower than 4 pixels get a shorter
					// cap, and height 0 draws none.
					var yf = Mathf.Max(0, normHeight - CapThickness);
					var cnt = normHeight - yf;

					for (int x = xf; x < xt; ++x)
					{
						texture.SetPixels32(x, yf, 1, cnt, pixels);
					}
				}
				t += interval.Duration;
			}

			var pen = new Pen(EffortCurveColor, 4);
			foreach(var curve in effortDataFilt)
			{
				var xs = curve.xs;
				var ys = curve.ys;

				intervalsCount = ys.Count;
				for (int i = 0; i < intervalsCount; ++i)
				{
					// Points arrive in time and value units and are scaled here using the final
					// MaxValue.
					xs[i] *= xz;
					ys[i] *= heightPerValue;
				}

				// draw curve
				if (intervalsCount == 2)
				{
					Graphics2D.DrawLine(texture, pen, (int)xs[0], (int)ys[0], (int)xs[1], (int)ys[1]);
				}
				else if (intervalsCount > 2)
				{
					// Chains quadratic Béziers, with each inner point as a control point and the
					// curve passing through the midpoints between neighbours; the last piece ends
					// on the final point. Three points yield one curve, and a single point draws
					// nothing.
					float x0 = xs[0];
					float y0 = ys[0];

					for (int i = 1; i < intervalsCount - 2; ++i)
					{
						float xc = (xs[i] + xs[i + 1]) / 2;
						float yc = (ys[i] + ys[i + 1]) / 2;
						Graphics2D.DrawQuadraticBezier(texture, pen, x0, y0, xs[i], ys[i], xc, yc);
						x0 = xc;
						y0 = yc;
					}
					Graphics2D.DrawQuadraticBezier(texture, pen, x0, y0, xs[intervalsCount - 2], ys[intervalsCount - 2], xs[intervalsCount - 1], ys[intervalsCount - 1]);
				}
			}
		}

		private List<float> PrepareEffortData(WorkoutEffortPlotData effortData, WorkoutType workoutType)
		{
			var result = new List<float>();

			if (effortData == null || effortData.PowerSamples == null || effortData.PowerSamples.Count == 0)
			{
				return result;
			}
			
			// Converts one watt and multiplies every sample by that factor, treating the
			// conversion as linear.
			double conv = WorkoutHelper.ConvertWattsToWorkoutUnits(1.0, workoutType, effortData.Weight, effortData.Ftp);
			float convV = (float)conv;

			for (int i = 0; i < effortData.PowerSamples.Count; ++i)
			{
				float power = (float)effortData.PowerSamples[i];
				if (float.IsNaN(power))
				{
					power = 0f;
				}
				result.Add(power * convV);
			}

			// Three in-place passes of a five-sample mean; the first and last two samples are
			// never changed, lists shorter than 5 are left as they are, and updated values feed
			// later averages.
			int iter = 3;
			for (int k = 0; k < iter; ++k)
			{
				int N = result.Count - 2;
				for (int i = 2; i < N; ++i)
				{
					result[i] = 0.2f * (result[i - 2] + result[i - 1] + result[i] + result[i + 1] + result[i + 2]);
				}
			}

			return result;
		}

		private List<Curve> FilterEffortData(List<float> effortData, List<WorkoutIntervalSkip> skips, float pps, float ppu, float dens)
		{
			var result = new List<Curve>();

			if (effortData == null || effortData.Count == 0)
			{
				return result;
			}

			int n = effortData.Count;

			var dashIdx = new List<int>();
			var dashDiff = new List<float>();
			dashIdx.Add(0);
			dashDiff.Add(0);

			if (skips != null)
			{
				foreach(var skip in skips)
				{
					// Each skip splits the samples at the index after its training time and shifts
					// the following segment along the time axis by the computed offset.
					int indexTrain = (int)skip.TrainingTime + 1;
					float diff = (float)(skip.WorkoutTime - skip.TrainingTime + skip.Duration);
					if (indexTrain < n)
					{
						dashIdx.Add(indexTrain);
						dashDiff.Add(diff);
					}
				}
			}

			dashIdx.Add(n - 1);

			// deltia counts samples per pixel and flood counts samples spanning dens pixels: pps
			// 0.5 and dens 4 give 2 and 8.
			int deltia = Mathf.CeilToInt(1f / pps);
			int flood = Mathf.CeilToInt(dens / pps);

			for (int k = 0; k < dashIdx.Count - 1; ++k)
			{
				var curve = new Curve();
				var xs = curve.xs;
				var ys = curve.ys;

				int indFrom = dashIdx[k];
				int indTo = dashIdx[k + 1];

				float diff0 = dashDiff[k];

				float yP;
				float ySum = 0f;
				int yCount = 0;

				for (int i = indFrom; i <= indTo; ++i)
				{
					ySum += effortData[i];
					yCount++;

					yP = ySum / yCount;
					bool f1 = yCount == flood;

					bool f2 = false;
					if (yCount >= deltia && ys.Count > 0)
					{
						float yL = ys[ys.Count - 1];
						f2 = Mathf.Abs(yP - yL) * ppu > dens;
					}

					// A point is emitted when the group fills flood samples, or when, after a
					// first point exists, it spans a pixel and its mean moves more than dens
					// pixels; the first point also adds the segment start.
					if (f1 || f2)
					{
						if (xs.Count == 0 && i != indFrom)
						{
							xs.Add(indFrom + diff0);
							ys.Add(yP);
						}

						xs.Add(i + diff0);
						ys.Add(yP);

						ySum = 0;
						yCount = 0;
					}
				}

				// Flushes a partial group so that the segment ends at indTo.
				if (yCount > 0)
				{
					yP = ySum / yCount;
					if (xs.Count == 0 && indTo != indFrom)
					{
						xs.Add(indFrom + diff0);
						ys.Add(yP);
					}

					xs.Add(indTo + diff0);
					ys.Add(yP);
				}

				result.Add(curve);
			}

			return result;
		}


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
	}

}
