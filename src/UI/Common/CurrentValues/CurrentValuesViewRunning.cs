/*
 * Builds the running live-values panel: heart rate is the large reading, followed by pace with a
 * rotated unit label, then a lower row of distance with its unit and cadence. Speed values are
 * registered to the pace label and shown as pace, and distance values also refresh the distance
 * unit text. SetUnits switches both unit labels between metric and imperial forms, and
 * LayoutChildren places every element at fixed offsets.
 */
using Sydenor.UI.Device;
using Sydenor.UI.Factories;
using Sydenor.Utils;
using PeldaRia.UI;
using PeldaRia.Utils.Formatters;
using PeldaRia.Utils.Units;

namespace Sydenor.UI.Common.CurrentValues
{
	public class CurrentValuesViewRunning : CurrentValuesViewBase
	{
		private const string SpmIcon = "sensor-running-cadence";
		private UILabel paceLabel;
		private UILabel paceUnitsLabel;
		private UILabel distanceLabel;
		private UILabel distanceUnitsLabel;

		protected override void Initialize()
		{
			base.Initialize();
			
			// Heart rate is the large, best-fit reading here, where cycling uses power.
			heartRateLabel = LabelFactory.Create(transform, fontSize: 40, fontTypeFace: FontTypeFace.Monospaced);
			heartRateLabel.name = nameof(heartRateLabel);
			heartRateLabel.ResizeTextForBestFit = true;
            heartRateLabel.ResizeTextMaxSize = 40;
            heartRateLabel.Color = Colors.White;
			heartRateLabel.Size = new UnityEngine.Vector2(76, 40);
			heartRateLabel.Alignment = UnityEngine.TextAnchor.MiddleRight;
			
			deviceSourceViews.Add(UiSydenorAttribute.HeartRate, heartRateLabel);
			
			heartRateZoneLabel = LabelFactory.Create(transform, fontSize: 14, fontTypeFace: FontTypeFace.Monospaced);
			heartRateZoneLabel.name = nameof(heartRateZoneLabel);
			heartRateZoneLabel.Color = Colors.White;
			heartRateZoneLabel.Size = new UnityEngine.Vector2(18, 12);
			
			deviceSourceViews.Add(UiSydenorAttribute.HeartRateZone, heartRateZoneLabel);
			
			heartRateIcon = UIRect.Create<UIImage>(transform, "heartRateIcon");
			heartRateIcon.Sprite = UnityEngine.Resources.Load<UnityEngine.Sprite>(string.Format(AssetsPathFormat, HeartIcon));
			heartRateIcon.Color = Colors.LightGray;
			heartRateIcon.Size = heartRateIcon.NativeSize / 2f;
			
			paceLabel = LabelFactory.Create(transform, fontSize: 40, fontTypeFace: FontTypeFace.Monospaced);
			paceLabel.name = nameof(paceLabel);
			paceLabel.ResizeTextForBestFit = true;
            paceLabel.ResizeTextMaxSize = 40;
            paceLabel.Color = Colors.White;
			paceLabel.Size = new UnityEngine.Vector2(90, 40);
			paceLabel.Alignment = UnityEngine.TextAnchor.MiddleRight;
			
			// Pace takes Speed values, so UpdateValue converts them before display.
			deviceSourceViews.Add(UiSydenorAttribute.Speed, paceLabel);
			
			paceUnitsLabel = LabelFactory.Create(transform, fontSize: 12, fontTypeFace: FontTypeFace.Proportional);
			paceUnitsLabel.Color = Colors.LightGray;
			paceUnitsLabel.Size = new UnityEngine.Vector2(50, 20);
			// Rotated 90 degrees so the unit text runs vertically beside the pace value.
			paceUnitsLabel.RectTransform.Rotate(0, 0, 90);
			
			distanceLabel = LabelFactory.Create(transform, fontSize: 18, fontTypeFace: FontTypeFace.Monospaced);
			distanceLabel.name = nameof(distanceLabel);
			distanceLabel.Color = Colors.White;
			distanceLabel.Size = new UnityEngine.Vector2(60, 22);
			distanceLabel.Alignment = UnityEngine.TextAnchor.MiddleRight;
			
			deviceSourceViews.Add(UiSydenorAttribute.Distance, distanceLabel);
			
			distanceUnitsLabel = LabelFactory.Create(transform, fontSize: 12, fontTypeFace: FontTypeFace.Proportional);
			distanceUnitsLabel.Color = Colors.LightGray;
			distanceUnitsLabel.Size = new UnityEngine.Vector2(20, 20);
			// Stays hidden until the first distance value arrives in UpdateValue.
			distanceUnitsLabel.Active = false;
			
			cadenceIcon = UIRect.Create<UIImage>(transform, "cadenceIcon");
			cadenceIcon.Sprite = UnityEngine.Resources.Load<UnityEngine.Sprite>(string.Format(AssetsPathFormat, SpmIcon));
			cadenceIcon.Color = Colors.LightGray;
			cadenceIcon.Size = new UnityEngine.Vector2(18, 18);

			// Keeps the overlay above every child created above it.
			connectTrainerOverlay.SetAsLastSibling();
		}

		public override void UpdateValue(UiSydenorAttribute attribute, double value, bool support)
		{
			base.UpdateValue(attribute, value, support);
			
			var view = GetDeviceSourceView(attribute);

			if (view == null)
				return;

			// Only Speed and Distance get extra handling here; heart rate and zone labels get only
			// what the base method does.
			switch (attribute)
			{
				case UiSydenorAttribute.Speed:
					view.Active = support;
					paceUnitsLabel.Active = support;

					// Zero speed has no finite pace, so it shows "N/A" just as NaN does.
					if (double.IsNaN(value) || value == 0)
					{
						view.Text = "N/A";
						break;
					}

					// Converts m/s to min/km before formatting; 4 m/s is 250 s per km, which is
					// about 4.17 min/km.
					double paceMinPerKm = UnitConverter.ConvertSpeedToPace(value, Unit.MetersPerSecond, Unit.MinutesPerKilometer);
					view.Text = Sydenor.Utils.Units.FormatPaceValue(paceMinPerKm, unitSystem);
					break;
				case UiSydenorAttribute.Distance:
					view.Text = UiSydenorAttributeExtension.FormatAttributeValue(attribute, value, unitSystem);
					distanceUnitsLabel.Active = true;
					// Takes the second element of the FormatDistanceParts result, replacing the
					// unit text set by SetUnits with one that matches this value.
					distanceUnitsLabel.Text = Sydenor.Utils.Units.FormatDistanceParts(value, unitSystem)[1];
					break;
			}
		}

		protected override void LayoutChildren()
		{
			base.LayoutChildren();
			
			heartRateLabel.Layout(left: 0, top: 0, right: 0, bottom: 0, -3, 47 - 32);
			heartRateZoneLabel.Layout(left: 0, top: 0, right: 0, bottom: 0, 73, 33);
			heartRateIcon.Layout(left: 0, top: 0, right: 0, 0, 77, 19);
			
			paceLabel.Layout(left: 0, top: 0, right: 0, bottom: 0, 91, 47 - 32);
			// Laid out with 0.5 in the first two arguments, unlike the other children, which use
			// 0; this is the rotated label.
			paceUnitsLabel.Layout(.5f, .5f, 0, 0, 157, 47-22);
			
			distanceLabel.Layout(left: 0, top: 0, right: 0, bottom: 0, 12, 53);
			distanceUnitsLabel.Layout(left: 0, top: 0, right: 0, bottom: 0, 72, 55);
			
			cadenceLabel.Layout(left: 0, top: 0, right: 0, bottom: 0, 104, 53);
			cadenceIcon.Layout(left: 0, top: 0, right: 0, bottom: 0, 142, 55);
		}

		public override void SetUnits(UnitSystem unitSystem)
		{
			base.SetUnits(unitSystem);
			// Metric sets min/km and km; any other unit system sets min/mi and mi.
			if (unitSystem == UnitSystem.Metric)
			{
				paceUnitsLabel.Text = UnitFormatter.FormatUnit(Unit.MinutesPerKilometer);
				distanceUnitsLabel.Text = UnitFormatter.FormatUnit(Unit.Kilometer);
			}
			else
			{
				paceUnitsLabel.Text = UnitFormatter.FormatUnit(Unit.MinutesPerMile);
				distanceUnitsLabel.Text = UnitFormatter.FormatUnit(Unit.Mile);
			}
		}
	}
}
