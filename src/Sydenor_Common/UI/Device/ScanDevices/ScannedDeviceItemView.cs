/*
 * Displays one scanned device as a list row. The row holds a source-type icon, a name with an
 * optional manufacturer line, a round signal badge and a connection-interface icon. The data
 * source calls SetInterface and SetSourceType when it hands out a row, and the name, manufacturer,
 * signal and selection setters when it refreshes visible rows. LayoutChildren then places the
 * parts using the row's size and whether the manufacturer line is shown.
 */
using PeldaRia.UI;
using PeldaRia.UI.ListView;
using Sydenor.Backend.Device;
using Sydenor.Backend.Device.Ant;
using Sydenor.Backend.Device.Ant.HwInterface;
using Sydenor.Backend.Logging;
using Sydenor.UI.Common;
using UnityEngine;
using UnityEngine.UI;
using AiUnity.Common.Extensions;
using Sydenor.UI.Factories;

namespace Sydenor.UI.Device
{
    public class ScannedDeviceItemView : UIListViewItem
    {
        /// <summary>
        /// Resources path format for the interface icons; the argument is the icon's path below the
        /// icons folder.
        /// </summary>
        private const string IconsPathFormat = "Images/Icons/{0}";

        private UIImage IconImage
        {
            get;
            set;
        }

        private UILabel nameLabel;
        private UILabel manufacturerLabel;

        private UIImageView signalImageView;
        private UIImage interfaceImageView;

        protected override void Initialize()
        {
            base.Initialize();

            BackgroundColor = Colors.White;

            IconImage = Create<UIImage>(transform, "IconImage");
            IconImage.Color = Colors.Black;

            nameLabel = LabelFactory.Create(transform, 25);
            nameLabel.name = "nameLabel";
            nameLabel.Color = Colors.Black;
            nameLabel.Width = 260;
            nameLabel.Height = 30;
            nameLabel.Alignment = TextAnchor.MiddleLeft;

            manufacturerLabel = LabelFactory.Create(transform, 16);
            manufacturerLabel.name = "manufacturerLabel";
            manufacturerLabel.Color = Colors.Black;
            manufacturerLabel.Width = 260;
            manufacturerLabel.Height = 30;
            manufacturerLabel.Alignment = TextAnchor.MiddleLeft;

            signalImageView = Create<UIImageView>(transform, "signalImageView");
            signalImageView.Size = new Vector2(44, 44);
            signalImageView.Insets = new Insets(10, 13, 10, 12);
            signalImageView.BackgroundColor = Colors.Black;
            signalImageView.SetCornerRadius(float.MaxValue);
            // Stays hidden until SetSignalStrength receives a valid value.
            signalImageView.Hidden = true;

            interfaceImageView = Create<UIImage>(transform, "interfaceImageView");
            interfaceImageView.Color = Colors.Black;

            this.AddComponent<MouseOverPointer>();
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            
            // Horizontal positions are fixed offsets from the left or right edge. Vertical
            // positions are centred in the row, except for the two text lines.
            IconImage.Left = 25;
            IconImage.CenterY = Height * 0.5f;

            nameLabel.Left = 89;

            // Without a manufacturer, the name is centred. With one, the name sits at 36 and the
            // manufacturer at 65, which in the data source's 99-high rows places them just above
            // and below the middle at 49.5.
            if (manufacturerLabel.Hidden)
            {
                nameLabel.CenterY = Height * 0.5f;
            }
            else
            {
                nameLabel.CenterY = 36;
            }

            // Indented 2 past the name, so it starts at 91.
            manufacturerLabel.Left = nameLabel.Left + 2;
            manufacturerLabel.CenterY = 65;

            // Example: in a 600-wide row, the badge's right edge is at 525 and the interface icon
            // is centred at 560.
            signalImageView.Right = Width - 75;
            signalImageView.CenterY = Height * 0.5f;

            interfaceImageView.CenterX = Width - 40;
            interfaceImageView.CenterY = Height * 0.5f;
        }

        public void SetName(string value)
        {
            // Null is shown as empty text.
            nameLabel.Text = value ?? "";
        }

        public void SetManufacturer(string value)
        {
            manufacturerLabel.Text = value ?? "";
            // NeedsLayoutChildren is raised only when the label's visibility flips, since only
            // then does the name move. It is or-ed so an earlier request is never cleared.
            if (value.IsNullOrEmpty())
            {
                NeedsLayoutChildren |= !manufacturerLabel.Hidden;
                manufacturerLabel.Hidden = true;
            }
            else
            {
                NeedsLayoutChildren |= manufacturerLabel.Hidden;
                manufacturerLabel.Hidden = false;
            }
        }

        public void SetSignalStrength(SignalStrength signalStrength)
        {
            // An invalid strength only hides the badge; its previous sprite stays assigned but
            // unseen.
            if (!SignalStrength.IsValid(signalStrength))
            {
                signalImageView.Hidden = true;
                return;
            }

            signalImageView.Hidden = false;
            signalImageView.Sprite = Utils.GetSignalStrengthSprite(signalStrength);
            signalImageView.Image.PreserveAspect = true;
        }

        public void SetSourceType(DeviceSourceType value)
        {
            IconImage.Sprite = value.IconImage();
            // Same fixed size for every source type, whatever the sprite's own size.
            IconImage.Size = new Vector2(44, 38);
        }

        public void SetInterface(DeviceInfo info)
        {
            // Each branch assigns the sprite before sizing the image to half its NativeSize, so
            // the size follows the sprite just loaded.
            switch (info.Interface)
            {
                // Simulator, BLE and LorvaVo devices all show the same black bluetooth icon.
                case ConnectionInterface.Simulator:
                    interfaceImageView.Sprite = Resources.Load<Sprite>(string.Format(IconsPathFormat, "bluetooth"));
                    interfaceImageView.Color = Colors.Black;
                    interfaceImageView.Size = interfaceImageView.NativeSize * 0.5f;
                    break;
                
                case ConnectionInterface.BLE:
                    interfaceImageView.Sprite = Resources.Load<Sprite>(string.Format(IconsPathFormat, "bluetooth"));
                    interfaceImageView.Color = Colors.Black;
                    interfaceImageView.Size = interfaceImageView.NativeSize * 0.5f;
                    break;

                case ConnectionInterface.ANT:
                    // The ANT address is parsed into a channel ID, and its device type chooses the
                    // icon.
                    var channelId = AntChannelId.FromString(info.Address);
                    switch (channelId.DeviceTypeId)
                    {
                        // Each known ANT+ profile type gets its own icon, tinted white. PowerBeam,
                        // RemoteControl, Hub and unknown types fall back to the generic antplus
                        // icon in black.
                        case AntDeviceType.BikePower:
                            interfaceImageView.Sprite = Resources.Load<Sprite>(string.Format(IconsPathFormat, "Ant/ANT_PWR"));
                            interfaceImageView.Color = Colors.White;
                            break;
                        case AntDeviceType.FitnessEquipment:
                            interfaceImageView.Sprite = Resources.Load<Sprite>(string.Format(IconsPathFormat, "Ant/ANT_FE-C"));
                            interfaceImageView.Color = Colors.White;
                            break;
                        case AntDeviceType.HeartRate:
                            interfaceImageView.Sprite = Resources.Load<Sprite>(string.Format(IconsPathFormat, "Ant/ANT_HR"));
                            interfaceImageView.Color = Colors.White;
                            break;

                        case AntDeviceType.SpeedAndCadence:
                            interfaceImageView.Sprite = Resources.Load<Sprite>(string.Format(IconsPathFormat, "Ant/ANT_SC"));
                            interfaceImageView.Color = Colors.White;
                            break;

                        case AntDeviceType.CadenceOnly:
                            interfaceImageView.Sprite = Resources.Load<Sprite>(string.Format(IconsPathFormat, "Ant/ANT_CAD"));
                            interfaceImageView.Color = Colors.White;
                            break;

                        case AntDeviceType.SpeedOnly:
                            interfaceImageView.Sprite = Resources.Load<Sprite>(string.Format(IconsPathFormat, "Ant/ANT_SPD"));
                            interfaceImageView.Color = Colors.White;
                            break;

                        case AntDeviceType.StrideSpeedAndDistance:
                            interfaceImageView.Sprite = Resources.Load<Sprite>(string.Format(IconsPathFormat, "Ant/ANT_FSPD"));
                            interfaceImageView.Color = Colors.White;
                            break;

                        case AntDeviceType.PowerBeam:
                        case AntDeviceType.RemoteControl:
                        case AntDeviceType.Hub:
                            interfaceImageView.Sprite = Resources.Load<Sprite>(string.Format(IconsPathFormat, "antplus"));
                            interfaceImageView.Color = Colors.Black;
                            break;
                        
                        default:
                            // OncePerApp is keyed by this string and the device type id; when it
                            // returns null, the warning is skipped.
                            log.OncePerApp("ScannedDeviceItemView.UnknownConnectionInterface", channelId.DeviceTypeId)?.Warn($"Unknown ANT device type: {channelId.DeviceTypeId}");
                            
                            interfaceImageView.Sprite = Resources.Load<Sprite>(string.Format(IconsPathFormat, "antplus"));
                            interfaceImageView.Color = Colors.Black;
                            break;
                    }

                    interfaceImageView.Size = interfaceImageView.NativeSize * 0.5f;
                    break;

                case ConnectionInterface.LorvaVo:
                    interfaceImageView.Sprite = Resources.Load<Sprite>(string.Format(IconsPathFormat, "bluetooth"));
                    interfaceImageView.Color = Colors.Black;
                    interfaceImageView.Size = interfaceImageView.NativeSize * 0.5f;
                    break;
                
                default:
                    // Any other interface value throws, and since GetItem calls this method, the
                    // row for such a device cannot be built.
                    throw new System.ArgumentOutOfRangeException(nameof(info.Interface), info.Interface, null);
            }
        }

        public void SetSelected(bool selected = true)
        {
            // Selection is shown only through the background colour; calling with no argument
            // marks the row as selected.
            BackgroundColor = selected
                ? Colors.Yellow
                : Colors.White;
        }
    }
}
