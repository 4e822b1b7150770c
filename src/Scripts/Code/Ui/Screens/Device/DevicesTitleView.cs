/*
 * Title bar for the devices screen that shows a Bluetooth status icon, an ANT+ status icon where
 * ANT+ is supported, and an optional info button on its left side. Awake attaches a
 * DevicesTitleViewController, which feeds adapter states into SetBleState and SetAntState. The
 * status icons lose their Button and MouseOverPointer components, and their look follows the
 * adapter state: dimmed when not ready, hidden when unavailable and full white when on. The info
 * button stays inactive until ShowInfoButton turns it on and supplies its click action.
 */
using System;
using Sydenor.Backend.Device;
using Sydenor.Backend.Device.Ant;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Title;
using Sydenor.UI.Dialog;
using Sydenor.UI.Factories;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Device
{
    public class DevicesTitleView : TitleViewBase
    {
        private const string IconsPathFormat = "Images/Icons/{0}";
        private const string BluetoothIcon = "bluetooth";
        private const string AntPlusIcon = "antplus";
        private const string InfoIcon = "icon-help";

        /// <summary>
        /// This stays null when ANT+ is not supported, because Initialize creates it only in that
        /// case.
        /// </summary>
        public PeldaRia.UI.UIButton AntPlusButton;
        public PeldaRia.UI.UIButton BluetoothButton;
        public PeldaRia.UI.UIButton InfoButton;

        /// <summary>
        /// ShowInfoButton sets this, and the info button's click calls whatever it holds at that
        /// moment.
        /// </summary>
        private Action infoButtonAction;

        protected override void Awake()
        {
            base.Awake();
            
            // The added controller starts pushing adapter states to this view from its own Start.
            this.AddComponent<DevicesTitleViewController>();
        }

        protected override void Initialize()
        {
            base.Initialize();
            
            // Button Spacing
            LeftSideLayout.spacing = 25.0f;

            // Bluetooth
            BluetoothButton = ButtonFactory.Create(
                transform,
                null,
                Resources.Load<Sprite>(string.Format(IconsPathFormat, BluetoothIcon)),
                ButtonSize.Plain,
                ButtonStyle.Round
            );
            BluetoothButton.name = "BluetoothButton";
            BluetoothButton.BackgroundColor = Colors.Clear;
            // The sprite is shown at half its native size.
            BluetoothButton.Image.Size = BluetoothButton.Image.NativeSize / 2.0f;
            // Removing the Button component takes away the icon's click handling, and the
            // MouseOverPointer component is removed as well.
            Destroy(BluetoothButton.GetComponent<Button>());
            Destroy(BluetoothButton.GetComponent<MouseOverPointer>());
            AddLeftSideContent(BluetoothButton);
            
            // ANT+
            if (AntDeviceAdapterFactory.AntPlusSupported)
            {
                AntPlusButton = ButtonFactory.Create(
                    transform,
                    null,
                    Resources.Load<Sprite>(string.Format(IconsPathFormat, AntPlusIcon)),
                    ButtonSize.Plain,
                    ButtonStyle.Round
                );
                AntPlusButton.name = "AntPlusButton";
                AntPlusButton.BackgroundColor = Colors.Clear;
                AntPlusButton.Image.Size = AntPlusButton.Image.NativeSize / 2.0f;
                // The icon starts dimmed until SetAntState reports that the adapter is on.
                AntPlusButton.Image.Color = Colors.White25;
                Destroy(AntPlusButton.GetComponent<Button>());
                Destroy(AntPlusButton.GetComponent<MouseOverPointer>());
                AddLeftSideContent(AntPlusButton);
            }

            // Info button
            InfoButton = ButtonFactory.Create(
                transform,
                null,
                Resources.Load<Sprite>(string.Format(IconsPathFormat, InfoIcon)),
                ButtonSize.Plain,
                ButtonStyle.Round
            );
            InfoButton.name = "InfoButton";
            InfoButton.BackgroundColor = Colors.Clear;
            InfoButton.Image.Size = new Vector2(30f, 30f);
            InfoButton.OnClick.AddListener(() => { infoButtonAction?.Invoke(); });
            // The info button stays hidden until ShowInfoButton activates it.
            InfoButton.Active = false;
            AddLeftSideContent(InfoButton);
        }

        public void ShowInfoButton(bool show, Action action)
        {
            InfoButton.Active = show;
            // The action is replaced even when show is false, and a null action makes clicks do
            // nothing.
            infoButtonAction = action;
        }

        private void ShowBluetoothInfoDialog()
        {
            // Searches the parent's children for a DialogsView and returns without showing
            // anything when none is found.
            var dialogsView = Parent.GetComponentInChildren<DialogsView>();
            
            if (dialogsView == null)
            {
                return;
            }
            
            dialogsView.ShowDialog<BluetoothInfoDialog>();
        }

        private void ShowAntInfoDialog()
        {
            var dialogsView = Parent.GetComponentInChildren<DialogsView>();
            
            if (dialogsView == null)
            {
                return;
            }
            
            dialogsView.ShowDialog<AntInfoDialog>();
        }

        public void SetAntState(DeviceAdapterState value)
        {
            // The guard is needed because AntPlusButton is never created without ANT+ support.
            if (!AntDeviceAdapterFactory.AntPlusSupported)
            {
                return;
            }
            
            SetButtonByState(AntPlusButton, value);
        }

        public void SetBleState(DeviceAdapterState value)
        {
            SetButtonByState(BluetoothButton, value);
        }

        private void SetButtonByState(PeldaRia.UI.UIButton button, DeviceAdapterState value)
        {
            switch (value)
            {
                case DeviceAdapterState.NotReady:
                    button.Image.Active = true;
                    // NotReady keeps the icon visible but in White25, the dimmed colour also used
                    // at creation.
                    button.Image.Color = Colors.White25;
                    break;
                case DeviceAdapterState.Unavailable:
                    button.Image.Active = false;
                    break;
                case DeviceAdapterState.On:
                    button.Image.Active = true;
                    button.Image.Color = Colors.White;
                    break;
                default:
                    // Any state other than the three handled ones throws instead of leaving the
                    // icon unchanged.
                    throw new ArgumentOutOfRangeException(nameof(value), value, null);
            }
        }
    }
}
