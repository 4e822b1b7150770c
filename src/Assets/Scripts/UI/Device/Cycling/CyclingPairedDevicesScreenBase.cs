/*
 * Shows the five device sources of the bike set, each in a source view from the platform subclass.
 * The power and smart trainer control panels are stacked on the left; speed, cadence and heart
 * rate are stacked on the right. Each source view is registered with a
 * PairedDevicesScreenController under its source type, and its change button calls back into that
 * controller. Keyboard and controller navigation is rebuilt at Start and whenever the number of
 * displayed dialogs changes. While a dialog is displayed, only that dialog's main button can be
 * navigated to.
 */
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Device.Cycling.PlatformSpecific;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Device.Cycling
{
    /// <summary>
    /// Devices of the bike device set: power, classic trainer (speed), smart trainer control, cadence and heart rate.
    /// </summary>
    public abstract class CyclingPairedDevicesScreenBase : Common.Screens.ScreenWithBackground
    {
        #region Variables

        /// <summary>
        /// Added in Awake; CreateSourceView needs it set before the source views are created.
        /// </summary>
        private PairedDevicesScreenController Controller { get; set; }
        protected DeviceSourceViewBase powerSourceView;
        protected DeviceSourceViewBase controllableSourceView;
        protected DeviceSourceViewBase speedSourceView;
        protected DeviceSourceViewBase cadenceSourceView;
        protected DeviceSourceViewBase heartRateSourceView;

        private UINavigation navigation;
        protected DevicesTitleView titleView;
        private Dialog.DialogsView dialogsView;

        /// <summary>
        /// Height kept free at the bottom when the panel heights are computed.
        /// </summary>
        protected int BottomInset { get; } = 45;

        #endregion

        #region UIComponents

        #region Properties

        protected abstract DeviceSourceViewBase CreateDeviceSourceView();

        /// <summary>
        /// The left column holds two panels: with a Height of 800 and a title of 100, each is
        /// (800-100-45-96)*0.5 = 279.5 tall.
        /// </summary>
        protected Vector2 LeftPanelSize => new Vector2(447, (Height - titleView.Height - BottomInset - 96) * 0.5f);
        /// <summary>
        /// The right column holds three panels: with the same numbers, each is (800-100-45-38)/3,
        /// about 205.7 tall.
        /// </summary>
        protected Vector2 RightPanelSize => new Vector2(447, (Height - titleView.Height - BottomInset - 38) / 3);

        #endregion

        #endregion

        #region Initialization

        /// <summary>
        /// Creates the screen through the base helper, passing the desktop and mobile subclasses as
        /// type arguments.
        /// </summary>
        public static UIScreen CreateScreen()
        {
            return CreateScreen<CyclingPairedDevicesScreenBase, CyclingPairedDevicesScreenDesktop,
                CyclingPairedDevicesScreenMobile, CyclingPairedDevicesScreenDesktop>();
        }

        protected override void Awake()
        {
            base.Awake();
            Controller = AddComponent<PairedDevicesScreenController>();
        }

        /// <summary>
        /// Navigation is built here, after Initialize has created every button it links.
        /// </summary>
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
            titleView.SetTitle(I18n.Settings.Get("devicesScreenTitle"));
            titleView.CloseButtonAction = Close;
            // Selects the close button first, so a focused button exists before navigation is set
            // up.
            titleView.CloseButton.ButtonComponent.Select();
            titleView.ShowInfoButton(true, () => { UIUtils.NavigateUrlOrShowDialog("https://bit.do/kb-d", GetComponentInChildren<Dialog.DialogsView>()); });

            powerSourceView = CreateSourceView(DeviceSourceType.CyclingPower, nameof(powerSourceView));
            controllableSourceView = CreateSourceView(DeviceSourceType.CyclingControllable, nameof(controllableSourceView));
            speedSourceView = CreateSourceView(DeviceSourceType.CyclingSpeedToPower, nameof(speedSourceView));
            cadenceSourceView = CreateSourceView(DeviceSourceType.CyclingCadence, nameof(cadenceSourceView));
            heartRateSourceView = CreateSourceView(DeviceSourceType.HeartRate, nameof(heartRateSourceView));

            // Created after the source views so the dialogs are drawn above them, and navigation
            // is rebuilt whenever the number of dialogs changes.
            dialogsView = Create<Dialog.DialogsView>(transform);
            dialogsView.NumberOfDialogsChanged = UpdateNavigation;
            navigation = AddComponent<UINavigation>();
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            powerSourceView.Size = LeftPanelSize;
            controllableSourceView.Size = LeftPanelSize;
            speedSourceView.Size = RightPanelSize;
            cadenceSourceView.Size = RightPanelSize;
            heartRateSourceView.Size = RightPanelSize;

            // Shifts the centre line down by half of the title height beyond 36; a 100-high title
            // moves it by 32.
            var titleHalfHeight = (titleView.Height - 36) / 2;
            var centerY = CenterY + titleHalfHeight;

            // The power panel's bottom edge is 10 above the centre line and its right edge 10 left
            // of the middle; the control panel sits 10 below the line.
            powerSourceView.Right = Width * 0.5f - 10;
            powerSourceView.Bottom = centerY - 10;

            controllableSourceView.Right = powerSourceView.Right;
            controllableSourceView.Top = centerY + 10;

            // Cadence is centred on the line, with speed 19 above it and heart rate 19 below it.
            cadenceSourceView.Left = Width * 0.5f + 10;
            cadenceSourceView.CenterY = centerY;

            speedSourceView.Left = cadenceSourceView.Left;
            speedSourceView.Bottom = cadenceSourceView.Top - 19;

            heartRateSourceView.Left = cadenceSourceView.Left;
            heartRateSourceView.Top = cadenceSourceView.Bottom + 19;

            dialogsView.Size = Size;
            dialogsView.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0, 0, 0, 0);
        }

        /// <summary>
        /// Each view gets the shared change callback and its source type, then is registered with
        /// the controller under that type.
        /// </summary>
        private DeviceSourceViewBase CreateSourceView(DeviceSourceType type, string viewName)
        {
            var view = CreateDeviceSourceView();
            view.name = viewName;
            view.ChangeDeviceAction = Controller.ChangeButtonAction;
            view.SetSourceType(type);
            Controller.AddView(type, view);
            return view;
        }

        private void UpdateNavigation()
        {
            // The graph is rebuilt from scratch on every call.
            navigation.Clear();
            if (dialogsView.IsAnyDialogDisplayed)
            {
                // Only the first dialog's main button is reachable, and nothing is preselected
                // while a dialog is shown.
                var dialogButton = navigation.Add(dialogsView.GetDialog(0).MainButton.ButtonComponent);
                navigation.Default = dialogButton;
                navigation.Deselect();
            }
            else
            {
                var power = navigation.Add(powerSourceView.ChangeButton.ButtonComponent);
                var controllable = navigation.Add(controllableSourceView.ChangeButton.ButtonComponent);
                var speed = navigation.Add(speedSourceView.ChangeButton.ButtonComponent);
                var cadence = navigation.Add(cadenceSourceView.ChangeButton.ButtonComponent);
                var heartRate = navigation.Add(heartRateSourceView.ChangeButton.ButtonComponent);
                // The info button joins the graph only while it is active in the hierarchy;
                // otherwise the links below fall back to the close button.
                var infoButton = titleView.InfoButton.ActiveInHierarchy
                    ? navigation.Add(titleView.InfoButton.ButtonComponent)
                    : null;
                var closeButton = navigation.Add(titleView.CloseButton.ButtonComponent);

                // The links wrap around the screen: leaving power to the left or upward reaches
                // the info button, or the close button if info is absent.
                power.Left(infoButton ?? closeButton).Right(speed).Up(infoButton ?? closeButton).Down(controllable);
                controllable.Left(infoButton ?? closeButton).Right(cadence).Up(power).Down(infoButton ?? closeButton);
                speed.Left(power).Right(closeButton).Up(closeButton).Down(cadence);
                cadence.Left(controllable).Right(closeButton).Up(speed).Down(heartRate);
                heartRate.Left(controllable).Right(closeButton).Up(cadence).Down(closeButton);
                infoButton?.Left(closeButton).Right(closeButton).Down(power).Up(controllable);
                // Without the info button, left from close goes to speed and right goes to power.
                closeButton.Left(infoButton ?? speed).Right(infoButton ?? power).Down(speed).Up(heartRate);

                // Power is the default target when the rider starts navigating.
                navigation.Default = power;
            }

            navigation.UpdateTopology();
        }

        #endregion
    }
}
