/*
 * Builds the cycling live-values panel: a large power reading with its zone, unit value and icons,
 * and a lower row of heart rate, cadence and speed. Each value label is added to deviceSourceViews
 * under its attribute, which is how UpdateValue finds it through GetDeviceSourceView.
 * LayoutChildren places every element at fixed offsets. The speed icon follows the unit system,
 * and the power-unit icon follows SetPowerUnit.
 */
using Sydenor.Backend.User.Settings;
using Sydenor.UI.Device;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using PeldaRia.Utils.Units;
using UnityEngine.UI;

namespace Sydenor.UI.Common.CurrentValues
{
    public class CurrentValuesViewCycling : CurrentValuesViewBase
    {
        /// <summary>
        /// Starts at Ftp to match the FTP sprite loaded in Initialize, so a first SetPowerUnit(Ftp)
        /// changes nothing.
        /// </summary>
        private PowerUnit powerUnit = PowerUnit.Ftp;

        private const string PowerIcon = "icon-power";
        private const string FtpIcon = "icon-ftp";
        private const string WpKgIcon = "icon-wpkg";
        private const string CadenceIcon = "icon-cadence";
        private const string KmhIcon = "icon-kmh";
        private const string MihIcon = "icon-mih";
    
        private UILabel powerLabel;
        private UILabel speedLabel;
        private UILabel powerUnitLabel;
        private UILabel powerZoneLabel;

        private UIImage powerIcon;
        private UIImage speedIcon;
        private UIImage ftpIcon;

        protected override void Initialize()
        {
            base.Initialize();
            
            powerLabel = LabelFactory.Create(transform, fontSize: 40, fontTypeFace: FontTypeFace.Monospaced);
            powerLabel.name = nameof(powerLabel);
            // The power label shrinks text to fit, up to 40, so long readings stay inside its
            // 88-wide box.
            powerLabel.ResizeTextForBestFit = true;
            powerLabel.ResizeTextMaxSize = 40;
            powerLabel.Color = Colors.White;
            powerLabel.Size = new UnityEngine.Vector2(88, 40);
            powerLabel.Alignment = UnityEngine.TextAnchor.MiddleRight;
            
            // Registering the label is what lets UpdateValue write power values into it.
            deviceSourceViews.Add(UiSydenorAttribute.Power, powerLabel);

            powerZoneLabel = LabelFactory.Create(transform, fontSize: 14, fontTypeFace: FontTypeFace.Monospaced);
            powerZoneLabel.name = nameof(powerZoneLabel);
            powerZoneLabel.Color = Colors.White;
            powerZoneLabel.Size = new UnityEngine.Vector2(18, 12);
            
            deviceSourceViews.Add(UiSydenorAttribute.PowerZone, powerZoneLabel);

            powerIcon = UIRect.Create<UIImage>(transform, "powerIcon");
            powerIcon.Sprite = UnityEngine.Resources.Load<UnityEngine.Sprite>(string.Format(AssetsPathFormat, PowerIcon));
            powerIcon.Color = Colors.LightGray;
            powerIcon.Size = powerIcon.NativeSize / 2f;

            powerUnitLabel = LabelFactory.Create(transform, fontSize: 40, fontTypeFace: FontTypeFace.Monospaced);
            powerUnitLabel.name = nameof(powerUnitLabel);
            powerUnitLabel.Color = Colors.White;
            powerUnitLabel.Size = new UnityEngine.Vector2(76, 40);
            powerUnitLabel.Alignment = UnityEngine.TextAnchor.MiddleRight;
            
            // One label serves both Ftp and WKG, so whichever value arrives last is what it shows.
            deviceSourceViews.Add(UiSydenorAttribute.Ftp, powerUnitLabel);
            deviceSourceViews.Add(UiSydenorAttribute.WKG, powerUnitLabel);
            
            ftpIcon = UIRect.Create<UIImage>(transform, "ftpIcon");
            ftpIcon.Size = new UnityEngine.Vector2(6, 25);
            ftpIcon.Sprite = UnityEngine.Resources.Load<UnityEngine.Sprite>(string.Format(AssetsPathFormat, FtpIcon));
            ftpIcon.Color = Colors.LightGray;

            // heartRateLabel and heartRateZoneLabel are base-class fields; this subclass creates
            // and sizes them for its layout.
            heartRateLabel = LabelFactory.Create(transform, fontSize: 18, fontTypeFace: FontTypeFace.Monospaced);
            heartRateLabel.name = nameof(heartRateLabel);
            heartRateLabel.Color = Colors.White;
            heartRateLabel.Size = new UnityEngine.Vector2(35, 22);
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
            
            cadenceIcon = UIRect.Create<UIImage>(transform, "cadenceIcon");
            cadenceIcon.Sprite = UnityEngine.Resources.Load<UnityEngine.Sprite>(string.Format(AssetsPathFormat, CadenceIcon));
            cadenceIcon.Color = Colors.LightGray;
            cadenceIcon.Size = cadenceIcon.NativeSize/2;
            
            speedLabel = LabelFactory.Create(transform, fontSize: 18, fontTypeFace: FontTypeFace.Monospaced);
            speedLabel.name = nameof(speedLabel);
            speedLabel.Color = Colors.White;
            speedLabel.Size = new UnityEngine.Vector2(40, 22);
            speedLabel.Alignment = UnityEngine.TextAnchor.MiddleRight;
            
            deviceSourceViews.Add(UiSydenorAttribute.Speed, speedLabel);
            
            speedIcon = UIRect.Create<UIImage>(transform, "speedIcon");
            speedIcon.Color = Colors.LightGray;
            speedIcon.Size = new UnityEngine.Vector2(33, 30)/2;
            // Picks km/h or mi/h from the current unitSystem right away, before any SetUnits call.
            SetSpeedIcon();

            ShowConnectButton(false);
            // Moved to the end of the sibling list so the overlay draws above every child created
            // above it.
            connectTrainerOverlay.SetAsLastSibling();
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // The last two arguments grow left to right along each row; the power zone at 92 sits
            // just past the 88-wide power label placed at 0.
            powerLabel.Layout(left: 0, top: 0, right: 0, bottom: 0, 0, 47 - 32);
            powerZoneLabel.Layout(left: 0, top: 0, right: 0, bottom: 0, 92, 33);
            powerIcon.Layout(left: 0, top: 0, right: 0, 0, 94, 19);
            powerUnitLabel.Layout(left: 0, top: 0, right: 0, bottom: 0, 106, 15);

            ftpIcon.Layout(left: 0, top: 0, right: 0, bottom: 0, 185, 21);
            
            heartRateLabel.Layout(left: 0, top: 0, right: 0, bottom: 0, 12, 53);
            heartRateZoneLabel.Layout(left: 0, top: 0, right: 0, bottom: 0, 48, 58);
            heartRateIcon.Layout(left: 0, top: 0, right: 0, bottom: 0, 67, 58);
            
            cadenceLabel.Layout(left: 0, top: 0, right: 0, bottom: 0, 81, 53);
            cadenceIcon.Layout(left: 0, top: 0, right: 0, bottom: 0, 117, 58);
            
            speedLabel.Layout(left: 0, top: 0, right: 0, bottom: 0, 131, 53);
            speedIcon.Layout(left: 0, top: 0, right: 0, bottom: 0, 174, 55);
        }

        public override void SetUnits(UnitSystem value)
        {
            base.SetUnits(value);
            
            // SetSpeedIcon reads the unitSystem field, so it runs after the base method has
            // handled the new value.
            SetSpeedIcon();
        }

        public void SetPowerUnit(PowerUnit value)
        {
            // Skips the sprite reload when the unit is unchanged.
            if (powerUnit == value)
                return;

            powerUnit = value;
            SetPowerIcon();
        }

        public override void UpdateValue(UiSydenorAttribute attribute, double value, bool support)
        {
            base.UpdateValue(attribute, value, support);
            
            // Attributes with no registered label return here after the base handling.
            var view = GetDeviceSourceView(attribute);

            if (view == null)
                return;

            if (attribute == UiSydenorAttribute.Speed)
                speedIcon.Active = support;

            if (attribute == UiSydenorAttribute.PowerZone)
                view.Active = !double.IsNaN(value);
            else
                view.Active = support;

            // NaN shows "N/A"; anything else is formatted for the attribute and the current units.
            view.Text = double.IsNaN(value) ? "N/A" : UiSydenorAttributeExtension.FormatAttributeValue(attribute, value, unitSystem);
        }
        
        private void SetSpeedIcon()
        {
            // Metric uses the km/h icon; any other unit system uses mi/h.
            speedIcon.Sprite = UnityEngine.Resources.Load<UnityEngine.Sprite>(string.Format(AssetsPathFormat, unitSystem == UnitSystem.Metric ? KmhIcon : MihIcon));
        }

        private void SetPowerIcon()
        {
            // Ftp shows the FTP icon; any other power unit shows the W/kg icon.
            ftpIcon.Sprite = UnityEngine.Resources.Load<UnityEngine.Sprite>(string.Format(AssetsPathFormat, powerUnit == PowerUnit.Ftp ? FtpIcon : WpKgIcon));
        }
    }
}
