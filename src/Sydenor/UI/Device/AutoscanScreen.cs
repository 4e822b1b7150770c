/*
 * Overlay screen shown during device autoscan: a title with a close button, and a waiting
 * indicator whose label follows the reported autoscan stage. The close button, Escape and the
 * indicator's cancel button all invoke CloseAction, so the owner learns that the scan was
 * abandoned. Keyboard navigation moves between the close and cancel buttons.
 */
namespace Sydenor.UI.Device
{
    using System;
    using Backend.Device.Autoscan;
    using Common;
    using Common.Navigation;
    using Common.Screens;
    using static Sydenor.I18n;
    using PeldaRia.UI;
    using UnityEngine;

    public class AutoscanScreen : OverlayScreen
    {
        private AutoscanScreenController Controller { get; set; }

        public Action CloseAction { get; set; }

        private const int TitleHeight = 99;

        private DevicesTitleView titleView;
        /// <summary>
        /// The indicator also serves as the progress display; SetProgress only changes its label.
        /// </summary>
        private UIWaitingIndicatorView connectingIndicator;

        private UIRect background;
        private UINavigation navigation;

        protected override void Awake()
        {
            base.Awake();
            Controller = AddComponent<AutoscanScreenController>();
        }

        protected override void Initialize()
        {
            base.Initialize();
            
            CloseOnEscape = true;

            background = UIRect.Create<UIRect>(transform);

            titleView = UIRect.Create<DevicesTitleView>(transform, "titleView");
            titleView.SetTitle(Settings.Get("devicesScanScreenTitle"));
            titleView.CloseButtonAction = () =>
            {
                // CloseAction runs before Close, while the screen still exists.
                this.CloseAction?.Invoke();
                Close();
            };
            titleView.Height = TitleHeight;

            this.connectingIndicator = UIRect.Create<UIWaitingIndicatorView>(this.transform);
            this.connectingIndicator.SetLabel(Settings.Get("deviceAutoScanSearchingDevicesLabel"));

            InitializeNavigation();
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            background.Size = Size;

            titleView.Width = Width;

            // The indicator is re-targeted to the background, which was just sized to the whole
            // screen.
            this.connectingIndicator.SetTarget(background);
            // This runs on every layout pass, and cancelling the indicator takes the same path as
            // pressing Escape.
            this.connectingIndicator.Show(this.OnEscape); // On cancel is the same as scan close

        }

        public override void OnEscape()
        {
            // Base handling runs first, and then the owner is told through CloseAction.
            base.OnEscape();

            this.CloseAction?.Invoke();
        }

        public void SetProgress(AutoscanProgress progress)
        {
            // None and Scan share the searching label; any enum value not listed here throws.
            switch (progress)
            {
                case AutoscanProgress.None:
                case AutoscanProgress.Scan:
                    this.connectingIndicator.SetLabel(Settings.Get("deviceAutoScanSearchingDevicesLabel"));
                    break;
                case AutoscanProgress.ConnectPower:
                    this.connectingIndicator.SetLabel(Settings.Get("deviceAutoScanConnectingPowerLabel"));
                    break;
                case AutoscanProgress.ConnectOther:
                    this.connectingIndicator.SetLabel(Settings.Get("deviceAutoScanConnectingOtherLabel"));
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        private void InitializeNavigation()
        {
            navigation = AddComponent<UINavigation>();

            var closeNode = navigation.Add(titleView.CloseButton.ButtonComponent);
            var cancelNode = navigation.Add(this.connectingIndicator.cancelButton.ButtonComponent);

            navigation.Default = cancelNode;

            // Connect buttons
            closeNode.Up(cancelNode).Down(cancelNode);
            // Each node points to the other both up and down, so either arrow key switches focus
            // between the two buttons.
            cancelNode.Up(closeNode).Down(closeNode);

            navigation.UpdateTopology();
        }
    }
}
