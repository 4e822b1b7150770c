/*
 * Base card view for one device source. It lays out the icon, the type and device names, a value
 * with units, the signal and connection status, and a change button at fixed offsets. Initialize
 * creates the extra labels and the button, LayoutChildren positions them, and the setters update
 * text or colours and mark the layout for recalculation. Clicking the change button reports this
 * view's Type through ChangeDeviceAction. The button starts hidden and appears only once
 * SetConnectButton gets non-empty text, which Clear supplies with the localized connect label.
 */
using System;
using Sydenor.Backend.Device;
using PeldaRia.UI;
using Sydenor.UI.Factories;
using UnityEngine;

namespace Sydenor.UI.Device
{
    public class DeviceSourceViewBase : BaseDeviceView
    {
        /// <summary>
        /// Only the change button's click handler reads this action, and a null action makes the
        /// click do nothing.
        /// </summary>
        public Action<DeviceSourceType> ChangeDeviceAction { private get; set; }
        
        public UIButton ChangeButton { get; private set; }

        /// <summary>
        /// This is the initial width of both the value label and the unit label, and it also sets
        /// how far right the unit label starts.
        /// </summary>
        protected const int ValueWidth = 64;
        protected const int NameWidth = 300;
        
        protected UILabel valueLabel;
        
        protected UILabel unitLabel;

        protected override void Initialize()
        {
            base.Initialize();

            SetCornerRadius(16.0f);

            TypeLabel.FontSize = 25;
            TypeLabel.Width = NameWidth;
            TypeLabel.Height = 30.0f;
            
            NameLabel.Width = NameWidth;
            NameLabel.Height = 30.0f;

            ConnectionStatusLabel.Width = 160.0f;
            ConnectionStatusLabel.Height = 30.0f;
            
            // A monospaced font keeps each digit the same width as the value changes.
            valueLabel = LabelFactory.Create(transform, 25, FontTypeFace.Monospaced);
            valueLabel.name = "valueLabel";
            valueLabel.Color = Colors.Black;
            valueLabel.Width = ValueWidth;
            valueLabel.Height = 30.0f;
            valueLabel.Alignment = TextAnchor.MiddleLeft;
            
            unitLabel = LabelFactory.Create(transform, 16);
            unitLabel.name = "unitLabel";
            unitLabel.Color = Colors.Black;
            unitLabel.Width = ValueWidth;
            unitLabel.Height = 30.0f;
            unitLabel.Alignment = TextAnchor.MiddleLeft;

            ChangeButton = ButtonFactory.CreateBlack25(transform);
            ChangeButton.name = "ChangeButton";
            ChangeButton.MinWidth = 148f;
            ChangeButton.Height = 44f;
            // The lambda reads Type at click time, so it reports whichever source type the view
            // has then.
            ChangeButton.OnClick.AddListener(() => { ChangeDeviceAction?.Invoke(Type); });
            ChangeButton.Hidden = true;
        }
        
        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            
            IconImage.Left = 25.0f;
            // Only the icon is centred on the full height, while the text rows use fixed CenterY
            // values of 40, 70 and 100.
            IconImage.CenterY = Height * 0.5f;
            
            valueLabel.Left = 25.0f;
            valueLabel.CenterY = 40.0f;
            
            // The unit label follows the value label's current width, for example 25 + 64 + 5 = 94
            // while the value label keeps its initial width.
            unitLabel.Left = 25.0f + valueLabel.Width + 5.0f;
            unitLabel.CenterY = 40.0f;
            
            TypeLabel.Left = 138.0f;
            TypeLabel.CenterY = 40.0f;
            
            NameLabel.Left = 138.0f;
            NameLabel.CenterY = 70.0f;
            
            if (ShowTrainer)
            {
                ClassicTrainerLabel.Left = 140.0f;
                ClassicTrainerLabel.CenterY = 100.0f;
                
                TireSizeLabel.Left = 163.0f;
                // The tire size label sits on the trainer row but is pushed down by half of the
                // classic trainer label's height.
                TireSizeLabel.CenterY = 100.0f + ClassicTrainerLabel.Height / 2.0f;
            }
            
            SignalImageView.Left = 25.0f;
            // The signal icon and the change button share the same bottom line at Height - 20.
            SignalImageView.Bottom = Height - 20.0f;
            
            ConnectionStatusLabel.Left = SignalImageView.Right + 15.0f;
            ConnectionStatusLabel.CenterY = SignalImageView.CenterY;
            
            ChangeButton.Right = Width - 25.0f;
            ChangeButton.Bottom = Height - 20.0f;
        }
        
        public override void Clear()
        {
            base.Clear();
            SetValueUnits(null, null);
            // Clearing shows the button again with the connect text, even if it was hidden before.
            SetConnectButton(I18n.Settings.Get("devicesConnectButton"));
        }

        public override void SetConnectionStatus(DeviceConnectionStatus? value)
        {
            base.SetConnectionStatus(value);
            
            // Connected draws a yellow card, and disconnected or connecting draw light gray. A
            // null status or any other value falls through to dark gray with a green button.
            if (value.HasValue)
            {
                switch (value.Value)
                {
                    case DeviceConnectionStatus.Connected:
                        BackgroundColor = Colors.Yellow;
                        ChangeButton.BackgroundColor = Colors.Black;
                        return;
                    case DeviceConnectionStatus.Disconnected:
                    case DeviceConnectionStatus.Connecting:
                        BackgroundColor = Colors.LightGray;
                        ChangeButton.BackgroundColor = Colors.Black;
                        return;
                }
            }

            BackgroundColor = Colors.DarkGray;
            ChangeButton.BackgroundColor = Colors.Green;
        }
        
        public void SetValueUnits(string[] valueUnit)
        {
            // A null array clears both labels. A non-null array needs at least two entries, the
            // value first and the units second.
            SetValueUnits(valueUnit?[0], valueUnit?[1]);
        }

        public virtual void SetValueUnits(string value, string units)
        {
            valueLabel.Text = value ?? "";
            // Units are shown in upper case, and null text becomes empty rather than leaving the
            // old text.
            unitLabel.Text = units?.ToUpper() ?? "";
            valueLabel.TrimSize();
            // Layout runs again so the unit label moves with the trimmed value label.
            NeedsLayoutChildren = true;
        }

        public void SetConnectButton(string value)
        {
            // Null or empty text hides the button rather than showing an empty one.
            if (string.IsNullOrEmpty(value))
            {
                ChangeButton.Hidden = true;
                return;
            }
            
            ChangeButton.Hidden = false;
            ChangeButton.Text = value;
            ChangeButton.Label.TrimSize();
            ChangeButton.NeedsLayoutChildren = true;
        }
    }
}
