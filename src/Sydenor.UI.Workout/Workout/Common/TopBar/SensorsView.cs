/*
 * Shows the workout top bar's device status strip: a network icon, a trainer readiness icon, then
 * heart rate, power and cadence labels. Each sensor label is always in one of three groups: no
 * device, device without a reading, and device with a reading. UpdateSensorIcon moves a label
 * between groups and restyles it. LayoutChildren then places the groups left to right, with a
 * separator between them, and an invisible button spans the groups to open the sensors screen. The
 * SensorsViewController added in Awake calls the public update methods on a timer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.DeviceSet;
using Sydenor.Backend.NetworkChecking;
using Sydenor.UI.Device;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using PeldaRia.Utils.Units;
using UnityEngine;

namespace Sydenor.UI.Workout.Common.TopBar
{
    public class SensorsView : UIRect
    {
        /// <summary>
        /// Gap in pixels between neighbouring labels inside one group. LayoutChildren uses a
        /// literal 24 for the gaps around separators, so changing this constant alone changes only
        /// the spacing within a group.
        /// </summary>
        private const int IconsSpacing = 24;

        private const string NetworkConnectedIconPath = "Images/Workouts/Icons/icon-network-connected";
        private const string NetworkDisconnectedIconPath = "Images/Workouts/Icons/icon-network-disconnected";

        private const string TrainerReadyIconPath = "Images/Workouts/Icons/icon-trainer-ready";
        private const string TrainerNotReadyIconPath = "Images/Workouts/Icons/icon-trainer-not-ready";

        private const string HeartRateIconPath = "Images/Workouts/Icons/icon-hr";
        private const string CadenceIconPath = "Images/Workouts/Icons/icon-cadence";
        private const string PowerIconPath = "Images/Workouts/Icons/icon-power";

        /// <summary>
        /// The three lists split the sensor labels by state: no device, connected without a
        /// reading, and connected with a reading. Initialize puts every label in
        /// disconnectedDevices. Each state change removes the label from the other two lists before
        /// adding it, so a label is never in two lists. List order is the on-screen order within a
        /// group, so a label that changes state goes to the end of its new group.
        /// </summary>
        private readonly List<UIImageLabel> disconnectedDevices = new List<UIImageLabel>();
        private readonly List<UIImageLabel> connectedDevices = new List<UIImageLabel>();
        private readonly List<UIImageLabel> devicesWithValue = new List<UIImageLabel>();

        /// <summary>
        /// Only HeartRate, Power and Cadence are registered, all in Initialize.
        /// </summary>
        private readonly Dictionary<UiSydenorAttribute, UIImageLabel> sensorLabels = new Dictionary<UiSydenorAttribute, UIImageLabel>();

        private UIImage networkConnectionStatusIcon;
        private UIImage trainerConnectionStatusIcon;
        private UIImageLabel heartRateLabel;
        private UIImageLabel powerLabel;
        private UIImageLabel cadenceLabel;
        private UIImage sensorsSeparator;
        private UIImage disconnectedSensorsSeparator;
        private UIButton devicesFakeButton;

        private Sprite networkConnectedSprite;
        private Sprite networkDisconnectedSprite;
        private Sprite trainerReadySprite;
        private Sprite trainerNotReadySprite;

        /// <summary>
        /// These hold the last applied states and start false. That matches the disconnected
        /// sprites and ImperialRed colour set in Initialize, so a first update reporting false
        /// changes nothing.
        /// </summary>
        private bool networkConnected;
        private bool trainerReady;

        private SensorsViewController controller;

        protected override void Awake()
        {
            base.Awake();

            // Initialize subscribes controller.GoToSensorsScreen to the invisible button, so the
            // controller has to exist before Initialize runs. The controller finds this view with
            // GetComponent on the same object.
            controller = AddComponent<SensorsViewController>();
        }

        protected override void Initialize()
        {
            base.Initialize();

            networkConnectionStatusIcon = Create<UIImage>(transform);
            networkConnectionStatusIcon.name = "networkConnectionStatusIcon";
            networkConnectedSprite = Resources.Load<Sprite>(NetworkConnectedIconPath);
            networkDisconnectedSprite = Resources.Load<Sprite>(NetworkDisconnectedIconPath);
            networkConnectionStatusIcon.Sprite = networkDisconnectedSprite;
            // Status sprites are shown at half their native size.
            networkConnectionStatusIcon.Size = networkConnectionStatusIcon.NativeSize / 2;
            networkConnectionStatusIcon.Color = Colors.Workouts.ImperialRed;

            trainerConnectionStatusIcon = Create<UIImage>(transform);
            trainerConnectionStatusIcon.name = "trainerConnectionStatusIcon";
            trainerReadySprite = Resources.Load<Sprite>(TrainerReadyIconPath);
            trainerNotReadySprite = Resources.Load<Sprite>(TrainerNotReadyIconPath);
            trainerConnectionStatusIcon.Sprite = trainerNotReadySprite;
            trainerConnectionStatusIcon.Size = trainerConnectionStatusIcon.NativeSize / 2;
            trainerConnectionStatusIcon.Color = Colors.Workouts.ImperialRed;

            // Each sensor label starts as a dim White24 icon with its text hidden; the text
            // appears only once a real reading arrives.
            heartRateLabel = ImageLabelFactory.Create(transform,
                Resources.Load<Sprite>(HeartRateIconPath), string.Empty,
                18, Fonts.Workouts.Roboto700);
            heartRateLabel.name = "heartRateLabel";
            heartRateLabel.Image.Size = heartRateLabel.Image.NativeSize / 2;
            heartRateLabel.Image.Color = Colors.Workouts.White24;
            heartRateLabel.Label.Color = Colors.Workouts.Malachite;
            heartRateLabel.Label.Hidden = true;

            cadenceLabel = ImageLabelFactory.Create(transform,
                Resources.Load<Sprite>(CadenceIconPath), string.Empty,
                18, Fonts.Workouts.Roboto700);
            cadenceLabel.name = "cadenceLabel";
            cadenceLabel.Image.Size = cadenceLabel.Image.NativeSize / 2;
            cadenceLabel.Image.Color = Colors.Workouts.White24;
            cadenceLabel.Label.Color = Colors.Workouts.Malachite;
            cadenceLabel.Label.Hidden = true;

            powerLabel = ImageLabelFactory.Create(transform,
                Resources.Load<Sprite>(PowerIconPath), string.Empty,
                18, Fonts.Workouts.Roboto700);
            powerLabel.name = "powerLabel";
            powerLabel.Image.Size = powerLabel.Image.NativeSize / 2;
            powerLabel.Image.Color = Colors.Workouts.White24;
            powerLabel.Label.Color = Colors.Workouts.Malachite;
            powerLabel.Label.Hidden = true;

            sensorLabels.Add(UiSydenorAttribute.HeartRate, heartRateLabel);
            disconnectedDevices.Add(heartRateLabel);

            sensorLabels.Add(UiSydenorAttribute.Power, powerLabel);
            disconnectedDevices.Add(powerLabel);

            sensorLabels.Add(UiSydenorAttribute.Cadence, cadenceLabel);
            disconnectedDevices.Add(cadenceLabel);

            // The first separator, after the trainer icon, is always shown. The second follows the
            // disconnected group, and LayoutChildren shows it only when that group has members.
            sensorsSeparator = CreateSeparatorImage();
            disconnectedSensorsSeparator = CreateSeparatorImage();
            disconnectedSensorsSeparator.Hidden = true;

            // A transparent button with no text is laid over the sensor groups, so a click
            // anywhere on them opens the sensors screen. LayoutChildren stretches it across the
            // groups.
            devicesFakeButton = ButtonFactory.Create(transform, "", null, ButtonSize.Plain, ButtonStyle.Plain);
            devicesFakeButton.name = "devicesFakeButton";
            devicesFakeButton.BackgroundColor = Colors.Clear;
            devicesFakeButton.OnClick.AddListener(controller.GoToSensorsScreen);
        }

        private UIImage CreateSeparatorImage()
        {
            var image = Create<UIImage>(transform, "separator");
            image.Size = new Vector2(1f, 48f);
            image.Color = Colors.Workouts.White16;
            return image;
        }

        /// <summary>
        /// States are chosen in priority order: not connected wins, connected with NaN means a
        /// device without a reading, and anything else is a reading. For example, connected=true
        /// with NaN gives a Malachite icon with no text, while connected=false with value 120 still
        /// gives the dim disconnected icon.
        /// </summary>
        public void UpdateSensorIcon(UiSydenorAttribute attribute, bool connected, double value)
        {
            var label = GetSensorLabelForAttribute(attribute);
            if (label == null)
            {
                return;
            }

            if (!connected)
            {
                UpdateSensorIconDisconnected(label);
                return;
            }

            if (double.IsNaN(value))
            {
                UpdateSensorIconValueNaN(label);
                return;
            }

            UpdateSensorIconValueValid(attribute, value, label);
        }

        public void UpdateNetworkConnection(bool connected)
        {
            if (connected != networkConnected)
            {
                networkConnectionStatusIcon.Sprite = connected ? networkConnectedSprite : networkDisconnectedSprite;
                networkConnectionStatusIcon.Color = connected ? Colors.Workouts.Malachite : Colors.Workouts.ImperialRed;
                networkConnected = connected;
            }
        }

        public void UpdateTrainerReady(bool ready)
        {
            if (ready != trainerReady)
            {
                trainerConnectionStatusIcon.Sprite = ready ? trainerReadySprite : trainerNotReadySprite;
                trainerConnectionStatusIcon.Color = ready ? Colors.Workouts.Malachite : Colors.Workouts.ImperialRed;
                trainerReady = ready;
            }
        }

        /// <summary>
        /// Each state method does its list move and restyling only on a transition, detected by the
        /// label not yet being in its target list. It then asks for a relayout because the group
        /// widths change.
        /// </summary>
        private void UpdateSensorIconDisconnected(UIImageLabel label)
        {
            if (!disconnectedDevices.Contains(label))
            {
                connectedDevices.Remove(label);
                devicesWithValue.Remove(label);
                disconnectedDevices.Add(label);
                NeedsLayoutChildren = true;
                label.Image.Color = Colors.Workouts.White24;
                label.Text = string.Empty;
                label.Label.Hidden = true;
                // Clearing the text and trimming collapses the label's width back to just the
                // icon.
                label.TrimSize();
            }
        }

        private void UpdateSensorIconValueNaN(UIImageLabel label)
        {
            if (!connectedDevices.Contains(label))
            {
                disconnectedDevices.Remove(label);
                devicesWithValue.Remove(label);
                connectedDevices.Add(label);
                NeedsLayoutChildren = true;
                label.Image.Color = Colors.Workouts.Malachite;
                label.Text = string.Empty;
                label.Label.Hidden = true;
                label.TrimSize();
            }
        }

        private void UpdateSensorIconValueValid(UiSydenorAttribute attribute, double value, UIImageLabel label)
        {
            // The list move happens once, on entering this state, but SetLabelValue below
            // refreshes the text on every call while readings keep arriving.
            if (!devicesWithValue.Contains(label))
            {
                disconnectedDevices.Remove(label);
                connectedDevices.Remove(label);
                devicesWithValue.Add(label);
                NeedsLayoutChildren = true;
                label.Image.Color = Colors.Workouts.Malachite;
                label.Label.Hidden = false;
                // Showing the text changes how the icon and text sit inside the label, so the
                // label lays out its own children again.
                label.NeedsLayoutChildren = true;
            }

            SetLabelValue(label, attribute, value);
        }

        private void SetLabelValue(UIImageLabel label, UiSydenorAttribute attribute, double value)
        {
            // Values are always formatted in metric units. The first part and the upper-cased
            // second part are joined by a space, so parts "85" and "rpm" would give "85 RPM". The
            // returned array needs at least two elements.
            var parts = attribute.FormatAttributeParts(value, UnitSystem.Metric);
            label.Text = parts[0] + " " + parts[1].ToUpper();
            label.TrimSize();
        }

        private float GetItemsWidth(List<UIImageLabel> items)
        {
            // Width is the sum of the label widths plus one IconsSpacing between each neighbouring
            // pair. Widths 40, 60 and 50 give 150 + 2 × 24 = 198. An empty list gives 0, so an
            // empty group takes no room.
            return items.Sum(i => i.Width) + (items.Count > 0 ? (items.Count - 1) * IconsSpacing : 0);
        }

        private UIImageLabel GetSensorLabelForAttribute(UiSydenorAttribute attribute)
        {
            return sensorLabels[attribute];
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            networkConnectionStatusIcon.Layout(0, 0, 0, 0, 33, 0, 0, 0);
            networkConnectionStatusIcon.CenterY = CenterY;

            trainerConnectionStatusIcon.Layout(0, 0, 0, 0, 72, 0, 0, 0);
            trainerConnectionStatusIcon.CenterY = CenterY;

            sensorsSeparator.CenterY = CenterY;
            // Everything to the right is positioned from this separator, 24 px past the trainer
            // icon.
            sensorsSeparator.Left = trainerConnectionStatusIcon.Right + 24;

            devicesFakeButton.Height = Height;
            // The button starts at the first separator; its width is set at the end, once the
            // extent of the groups is known.
            devicesFakeButton.Left = sensorsSeparator.Right;

            // itemLeft walks to the right, and each non-empty group advances it by the group width
            // plus 24, so empty groups use no space. Example: a separator Right of 130 gives
            // itemLeft 154. A disconnected group 198 wide then puts the second separator at 154 +
            // 198 + 24 = 376, and with its 1 px width the next group starts at 377 + 24 = 401.
            var itemLeft = sensorsSeparator.Right + 24;
            var itemsWidth = GetItemsWidth(disconnectedDevices);

            HorizontalLayout.LayoutGroup(disconnectedDevices, new Rect(itemLeft, 0, itemsWidth, Height), IconsSpacing);

            if (disconnectedDevices.Count > 0)
            {
                disconnectedSensorsSeparator.Hidden = false;
                disconnectedSensorsSeparator.CenterY = CenterY;
                disconnectedSensorsSeparator.Left = itemLeft + itemsWidth + 24;
                itemLeft = disconnectedSensorsSeparator.Right + 24;
            }
            else
            {
                disconnectedSensorsSeparator.Hidden = true;
            }

            itemsWidth = GetItemsWidth(connectedDevices);

            HorizontalLayout.LayoutGroup(connectedDevices, new Rect(itemLeft, 0, itemsWidth, Height), IconsSpacing);

            if (connectedDevices.Count > 0)
            {
                itemLeft = itemLeft + itemsWidth + 24;
            }

            itemsWidth = GetItemsWidth(devicesWithValue);

            HorizontalLayout.LayoutGroup(devicesWithValue, new Rect(itemLeft, 0, itemsWidth, Height), IconsSpacing);

            if (devicesWithValue.Count > 0)
            {
                itemLeft = itemLeft + itemsWidth + 24;
            }

            // itemLeft already includes the 24 px after the last non-empty group, so the button
            // reaches 24 px past the last label. With every group empty, it is 24 px wide.
            devicesFakeButton.Width = itemLeft - devicesFakeButton.Left;
        }
    }
}
