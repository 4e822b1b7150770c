/*
 * The base for a screen showing three running data sources: speed, heart rate and cadence. Each
 * source panel is registered by type with a controller, which handles its change-device button.
 * Layout puts the speed panel on the left and stacks heart rate and cadence on the right, with
 * dialogs covering the whole screen. The navigation graph is built at Start and rebuilt whenever
 * the number of displayed dialogs changes. Platform subclasses supply only the panel type through
 * CreateDeviceSourceView.
 */
using DG.Tweening;
using JetBrains.Annotations;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Device.Running.PlatformSpecific;
using PeldaRia.UI;
using UnityEngine;
using UnityEngine.UI;
using Image = PeldaRia.UI.UIImage;
using Colors = Sydenor.UI.Colors;
using ButtonStyle = Sydenor.UI.Factories.ButtonStyle;

namespace Sydenor.UI.Device.Running
{
    public abstract class RunningPairedDevicesScreenBase : Common.Screens.ScreenWithBackground
    {
        #region Variables

        /// <summary>
        /// Initialize reads this, so it must be added in Awake before Initialize runs.
        /// </summary>
        private PairedDevicesScreenController Controller { get; set; }
        protected DeviceSourceViewBase speedSourceView;
        protected DeviceSourceViewBase heartRateSourceView;
        protected DeviceSourceViewBase cadenceSourceView;

        private UINavigation navigation;
        protected DevicesTitleView titleView;
        private Dialog.DialogsView dialogsView;

        private UILabel betaLabel;

        /// <summary>
        /// Bottom space kept free; it is subtracted in both panel-size formulas.
        /// </summary>
        protected int BottomInset { get; } = 45;

        #endregion

        #region UIComponents

        #region Properties

        protected abstract DeviceSourceViewBase CreateDeviceSourceView();

        /// <summary>
        /// For example, with a height of 1080 and a title of 100: left is (1080-100-45-96)*0.5 =
        /// 419.5, and right is (1080-100-45-38)/3 = 299.
        /// </summary>
        protected Vector2 LeftPanelSize => new Vector2(447, (Height - titleView.Height - BottomInset - 96) * 0.5f);
        protected Vector2 RightPanelSize => new Vector2(447, (Height - titleView.Height - BottomInset - 38) / 3);

        #endregion

        #endregion

        #region Initialization

        /// <summary>
        /// Picks the concrete subclass: the mobile variant in the third type slot, the desktop
        /// variant in the other two subclass slots.
        /// </summary>
        public static UIScreen CreateScreen()
        {
            return CreateScreen<RunningPairedDevicesScreenBase, RunningPairedDevicesScreenDesktop,
                RunningPairedDevicesScreenMobile, RunningPairedDevicesScreenDesktop>();
        }

        protected override void Awake()
        {
            base.Awake();
            Controller = AddComponent<PairedDevicesScreenController>();
        }

        protected override void Start()
        {
            base.Start();
            UpdateNavigation();
        }

        protected override void Initialize()
        {
            base.Initialize();
            CloseOnEscape = true;

            titleView = Create<DevicesTitleView>(transform, nameof(titleView));
            titleView.SetTitle(I18n.Settings.Get("runningDevicesScreenTitle"));
            titleView.CloseButtonAction = Close;
            // Close starts with focus.
            titleView.CloseButton.ButtonComponent.Select();
            // The dialogs view is looked up when the button is clicked, because it is only created
            // later in Initialize.
            titleView.ShowInfoButton(true, () => { UIUtils.NavigateUrlOrShowDialog("https://bit.do/kb-d", GetComponentInChildren<Dialog.DialogsView>()); });

            speedSourceView = CreateDeviceSourceView();
            speedSourceView.name = nameof(speedSourceView);

            // Every panel routes its change button to the controller and is registered under its
            // source type, so the controller can reach it.
            speedSourceView.ChangeDeviceAction = Controller.ChangeButtonAction;
            speedSourceView.SetSourceType(DeviceSourceType.RunningSpeed);
            Controller.AddView(DeviceSourceType.RunningSpeed, speedSourceView);

            heartRateSourceView = CreateDeviceSourceView();
            heartRateSourceView.name = nameof(heartRateSourceView);

            heartRateSourceView.SetSourceType(DeviceSourceType.HeartRate);
            heartRateSourceView.ChangeDeviceAction = Controller.ChangeButtonAction;
            Controller.AddView(DeviceSourceType.HeartRate, heartRateSourceView);

            cadenceSourceView = CreateDeviceSourceView();
            cadenceSourceView.name = nameof(cadenceSourceView);
            cadenceSourceView.ChangeDeviceAction = Controller.ChangeButtonAction;
            cadenceSourceView.SetSourceType(DeviceSourceType.RunningCadence);
            Controller.AddView(DeviceSourceType.RunningCadence, cadenceSourceView);

            dialogsView = Create<Dialog.DialogsView>(transform);
            // Every change in the number of dialogs rebuilds navigation. The navigation component
            // is added right after, before any dialog can appear.
            dialogsView.NumberOfDialogsChanged = UpdateNavigation;
            navigation = AddComponent<UINavigation>();
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            speedSourceView.Size = LeftPanelSize;
            heartRateSourceView.Size = RightPanelSize;
            cadenceSourceView.Size = RightPanelSize;

            // Shifts the vertical centre by half the title height less 36. For example, a 100-high
            // title gives 32, so a CenterY of 540 becomes 572.
            var titleHalfHeight = (titleView.Height - 36) / 2;
            var centerY = CenterY + titleHalfHeight;
            // The left panel ends 10 before the middle and the right panels start 10 after it,
            // leaving a 20 gap.
            speedSourceView.Right = Width * 0.5f - 10;
            speedSourceView.CenterY = centerY;

            heartRateSourceView.Left = Width * 0.5f + 10;
            // Heart rate and cadence sit 10 to either side of the shifted centre line, one above
            // and one below.
            heartRateSourceView.Bottom = centerY - 10;

            cadenceSourceView.Left = heartRateSourceView.Left;
            cadenceSourceView.Top = centerY + 10;

            // The dialogs layer spans the whole screen, centred.
            dialogsView.Size = Size;
            dialogsView.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0, 0, 0, 0);
        }

        private void UpdateNavigation()
        {
            navigation.Clear();
            // While a dialog is open, only its main button is reachable and nothing is
            // preselected.
            if (dialogsView.IsAnyDialogDisplayed)
            {
                var dialogButton = navigation.Add(dialogsView.GetDialog(0).MainButton.ButtonComponent);
                navigation.Default = dialogButton;
                navigation.Deselect();
            }
            else
            {
                var speedSource = navigation.Add(speedSourceView.ChangeButton.ButtonComponent);
                var heartRate = navigation.Add(heartRateSourceView.ChangeButton.ButtonComponent);
                var cadenceSource = navigation.Add(cadenceSourceView.ChangeButton.ButtonComponent);
                var infoButton = titleView.InfoButton.ActiveInHierarchy
                    ? navigation.Add(titleView.InfoButton.ButtonComponent) 
                    : null;
                var closeButton = navigation.Add(titleView.CloseButton.ButtonComponent);

                // The right-hand panels lead right to close, and heart rate and cadence link
                // vertically to each other.
                heartRate.Left(speedSource).Right(closeButton).Down(cadenceSource).Up(closeButton);
                cadenceSource.Left(speedSource).Right(closeButton).Down(closeButton).Up(heartRate);
                // Speed links to info when it is present and otherwise to close; close links back
                // in every direction, so no move leaves the graph.
                speedSource.Left(infoButton ?? closeButton).Right(heartRate).Down(infoButton ?? closeButton)
                    .Up(infoButton ?? closeButton);
                infoButton?.Left(closeButton).Right(closeButton).Down(speedSource).Up(speedSource);
                closeButton.Left(infoButton ?? heartRate).Right(infoButton ?? speedSource).Down(heartRate)
                    .Up(cadenceSource);

                // Speed is the default focus when no dialog is open.
                navigation.Default = speedSource;
            }

            // Applied in both modes, after the nodes and links have been set.
            navigation.UpdateTopology();
        }

        #endregion
    }
}
