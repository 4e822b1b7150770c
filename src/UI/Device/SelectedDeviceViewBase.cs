/*
 * Shows the device selected for one source type. From the top down the card holds a header with
 * icon, type and battery, then the name, then signal and connection status, four value and unit
 * pairs, and optional rows for the classic trainer, crank length and debug flag. Below them the
 * hardware info fills whatever height the button stack, laid out from the bottom up, leaves free.
 * Flags and Show methods switch groups of views and set NeedsLayoutChildren, and LayoutChildren
 * then recomputes both stacks. The empty state is on at start, and ApplyEmpty alone switches it:
 * it hides the device content and shows a "no device" label and the display-all button. Button
 * clicks go to the SelectedDeviceViewController added in Awake, or to DisconnectButtonAction.
 */
using System;
using Sydenor.Backend.Device;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Device
{
    /// <summary>
    /// Detail of the device selected for a source type: name, connection, current values, hardware info and
    /// the actions on the device (calibration, crank length, classic trainer, debug, disconnect).
    /// </summary>
    public abstract class SelectedDeviceViewBase : BaseDeviceView
    {
        /// <summary>
        /// This count sets the length of both label arrays, so the index passed to SetValueUnits
        /// must be 0 to 3.
        /// </summary>
        private const int ValuesCount = 4;
        private const float RowHeight = 30f;

        private UILabel[] valueLabels;
        private UILabel[] unitLabels;
        private UILabel batteryLabel;
        private UILabel emptyLabel;
        private UILabel debugSupportsGearingLabel;
        private UILabel crankLengthLabel;
        private UIInputField crankLengthInput;
        private UIButton setCrankLengthButton;

        private bool showCalibration;
        private bool showCrank;
        private bool showDebugSupportsGearing;
        /// <summary>
        /// This starts as true to match the ApplyEmpty(true) call in Initialize. ShowEmpty compares
        /// against it to skip calls that change nothing.
        /// </summary>
        private bool showEmpty = true;

        public SelectedDeviceViewController Controller { get; private set; }

        /// <summary>
        /// Other code can only set these callbacks. With no callback set, a click on disconnect
        /// does nothing.
        /// </summary>
        public Action DisconnectButtonAction { private get; set; }

        /// <summary>
        /// This is called each time the display-all button is actually shown or hidden.
        /// </summary>
        public Action DisplayAllButtonVisibilityChanged { private get; set; }

        public HWInfoView InfoView { get; private set; }

        public UIButton DisplayAllButton { get; private set; }
        public UIButton CalibrationButton { get; private set; }
        public UIButton ChangeTrainerButton { get; private set; }
        public UIButton DisconnectButton { get; private set; }
        public UIButton DebugButton { get; private set; }

        protected virtual int TopMargin { get; } = 20;
        protected virtual int BottomMargin { get; } = 20;
        protected virtual int VerticalSpace { get; } = 10;
        protected virtual int SideMargin { get; } = 10;

        protected Vector2 ButtonSize { get; } = new Vector2(200f, 44f);

        /// <summary>
        /// Setting the same value again returns early, which avoids toggling the views and
        /// requesting a layout for nothing.
        /// </summary>
        public bool ShowCalibration
        {
            get => showCalibration;
            set
            {
                if (showCalibration == value)
                {
                    return;
                }

                showCalibration = value;
                ShowCalibrationViews(value);
                NeedsLayoutChildren = true;
            }
        }

        public bool ShowCrank
        {
            get => showCrank;
            set
            {
                if (showCrank == value)
                {
                    return;
                }

                showCrank = value;
                ShowCrankLengthViews(value);
                NeedsLayoutChildren = true;
            }
        }

        /// <summary>
        /// This has no equality check and requests no layout. LayoutChildren reserves the row's
        /// height according to this flag only on its next pass.
        /// </summary>
        public bool ShowDebugSupportsGearing
        {
            get => showDebugSupportsGearing;
            set
            {
                showDebugSupportsGearing = value;
                debugSupportsGearingLabel.Active = value;
            }
        }

        protected override void Awake()
        {
            base.Awake();
            Controller = AddComponent<SelectedDeviceViewController>();
        }

        protected override void Initialize()
        {
            base.Initialize();

            SetCornerRadius(16.0f);
            BackgroundColor = Colors.LightGray;

            valueLabels = new UILabel[ValuesCount];
            unitLabels = new UILabel[ValuesCount];
            for (var i = 0; i < ValuesCount; i++)
            {
                valueLabels[i] = LabelFactory.Create(transform, 25, FontTypeFace.Monospaced);
                valueLabels[i].name = $"valueLabel{i}";
                valueLabels[i].Color = Colors.Black;
                valueLabels[i].Alignment = TextAnchor.MiddleCenter;

                unitLabels[i] = LabelFactory.Create(transform, 14);
                unitLabels[i].name = $"unitLabel{i}";
                unitLabels[i].Color = Colors.Black;
                unitLabels[i].Alignment = TextAnchor.MiddleCenter;
            }

            batteryLabel = LabelFactory.Create(transform, 14, FontTypeFace.Proportional);
            batteryLabel.name = nameof(batteryLabel);
            batteryLabel.Color = Colors.Black;
            batteryLabel.Alignment = TextAnchor.MiddleRight;

            emptyLabel = LabelFactory.Create(transform, 19, FontTypeFace.Proportional);
            emptyLabel.name = nameof(emptyLabel);
            emptyLabel.Color = Colors.Black;
            emptyLabel.Alignment = TextAnchor.MiddleCenter;
            emptyLabel.Text = I18n.Settings.Get("deviceNoDeviceSelectedLabel");

            debugSupportsGearingLabel = LabelFactory.Create(transform, 14, FontTypeFace.Proportional);
            debugSupportsGearingLabel.name = nameof(debugSupportsGearingLabel);
            debugSupportsGearingLabel.Color = Colors.Black;
            debugSupportsGearingLabel.Alignment = TextAnchor.MiddleLeft;
            debugSupportsGearingLabel.Text = "Supports gearing";
            debugSupportsGearingLabel.Active = false;

            crankLengthLabel = LabelFactory.Create(transform, 16, FontTypeFace.Proportional);
            crankLengthLabel.name = nameof(crankLengthLabel);
            crankLengthLabel.Color = Colors.Black;
            crankLengthLabel.Alignment = TextAnchor.MiddleLeft;
            crankLengthLabel.Text = I18n.Settings.Get("deviceCrankLengthLabel");

            crankLengthInput = InputFieldFactory.Create(transform);
            crankLengthInput.name = nameof(crankLengthInput);
            crankLengthInput.KeyboardType = TouchScreenKeyboardType.NumbersAndPunctuation;

            setCrankLengthButton = ButtonFactory.CreateBlack25(transform, I18n.Settings.Get("deviceSetCrankLengthButton"));
            setCrankLengthButton.name = nameof(setCrankLengthButton);
            // The raw text of the input field goes to the controller, which parses it.
            setCrankLengthButton.OnClick.AddListener(() => { Controller.SetCrankLength(crankLengthInput.Text); });

            InfoView = UIRect.Create<HWInfoView>(transform, nameof(InfoView));

            CalibrationButton = ButtonFactory.CreateBlack25(transform, I18n.Settings.Get("devicesCalibrationScreenTitle"));
            CalibrationButton.name = nameof(CalibrationButton);
            CalibrationButton.OnClick.AddListener(() => { Controller.NavigateToCalibrationScreen(); });

            ChangeTrainerButton = ButtonFactory.CreateBlack25(transform, I18n.Settings.Get("deviceChangeTrainerButton"));
            ChangeTrainerButton.name = nameof(ChangeTrainerButton);
            ChangeTrainerButton.OnClick.AddListener(() => { Controller.NavigateToTrainerSelectionScreen(); });

            DebugButton = ButtonFactory.CreateBlack25(transform, I18n.Settings.Get("deviceDebugButton"));
            DebugButton.name = nameof(DebugButton);
            DebugButton.OnClick.AddListener(() => { Controller.NavigateToDebugScreen(); });

            DisplayAllButton = ButtonFactory.CreateBlack25(transform, I18n.Settings.Get("deviceDisplayAllSensorsButton"));
            DisplayAllButton.name = nameof(DisplayAllButton);
            // After asking the controller to show all sensors, the button hides itself, and
            // SetDisplayAllButtonActive fires the visibility callback.
            DisplayAllButton.OnClick.AddListener(() =>
            {
                Controller.DisplayAllSensors();
                SetDisplayAllButtonActive(false);
            });

            DisconnectButton = ButtonFactory.CreateBlack(transform, I18n.Settings.Get("deviceDisconnectButton"));
            DisconnectButton.name = nameof(DisconnectButton);
            DisconnectButton.OnClick.AddListener(() => { DisconnectButtonAction?.Invoke(); });

            // Every action button gets the same 200 by 44 size, so the bottom-up stack and the
            // crank row can rely on a fixed height.
            foreach (var button in new[] { CalibrationButton, ChangeTrainerButton, DebugButton, DisplayAllButton, DisconnectButton, setCrankLengthButton })
            {
                button.Size = ButtonSize;
            }

            // At start every optional group is hidden and the empty state is applied, which also
            // clears the texts and shows display-all.
            ShowCalibrationViews(false);
            ShowCrankLengthViews(false);
            ShowClassicTrainerViews(false);
            DebugButton.Active = false;
            ApplyEmpty(true);
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // Example: with Width 400 and a SideMargin of 10, contentWidth is 380 and each value
            // column is 95 wide.
            var contentWidth = Width - 2 * SideMargin;
            float top = TopMargin;

            emptyLabel.Size = new Vector2(contentWidth, RowHeight);
            emptyLabel.Left = SideMargin;
            emptyLabel.Top = top;

            IconImage.Left = SideMargin;
            IconImage.Top = top;

            TypeLabel.Size = new Vector2(contentWidth * 0.6f, RowHeight);
            TypeLabel.Left = IconImage.Right + SideMargin;
            TypeLabel.Top = top;

            batteryLabel.Size = new Vector2(contentWidth * 0.3f, RowHeight);
            batteryLabel.Right = Width - SideMargin;
            batteryLabel.Top = top;

            // The header row is as tall as the taller of the 30-high row and the icon.
            top += Mathf.Max(RowHeight, IconImage.Height) + VerticalSpace;

            NameLabel.Size = new Vector2(contentWidth, RowHeight);
            NameLabel.Left = SideMargin;
            NameLabel.Top = top;
            top += RowHeight + VerticalSpace;

            SignalImageView.Left = SideMargin;
            SignalImageView.Top = top;
            ConnectionStatusLabel.Size = new Vector2(contentWidth - SignalImageView.Width - SideMargin, SignalImageView.Height);
            ConnectionStatusLabel.Left = SignalImageView.Right + SideMargin;
            ConnectionStatusLabel.CenterY = SignalImageView.CenterY;
            top += SignalImageView.Height + VerticalSpace;

            var valueWidth = contentWidth / ValuesCount;
            for (var i = 0; i < ValuesCount; i++)
            {
                valueLabels[i].Size = new Vector2(valueWidth, RowHeight);
                // Columns sit side by side: column 2 starts at 10 + 2 * 95 = 200. Each unit label
                // sits under its value.
                valueLabels[i].Left = SideMargin + i * valueWidth;
                valueLabels[i].Top = top;

                unitLabels[i].Size = new Vector2(valueWidth, RowHeight * 0.66f);
                unitLabels[i].Left = valueLabels[i].Left;
                unitLabels[i].Top = valueLabels[i].Bottom;
            }

            // This skips the value row of 30 and the unit row of 30 * 0.66 = 19.8, then the
            // vertical space.
            top += RowHeight * 1.66f + VerticalSpace;

            if (ShowTrainer)
            {
                ClassicTrainerLabel.Left = SideMargin;
                ClassicTrainerLabel.Top = top;
                TireSizeLabel.Left = SideMargin;
                TireSizeLabel.Top = ClassicTrainerLabel.Bottom;
                top = TireSizeLabel.Bottom + VerticalSpace;
            }

            if (ShowCrank)
            {
                crankLengthLabel.Size = new Vector2(contentWidth * 0.4f, RowHeight);
                crankLengthLabel.Left = SideMargin;
                crankLengthLabel.Top = top;

                crankLengthInput.Size = new Vector2(contentWidth * 0.25f, InputFieldFactory.GetHeight(InputFieldSize.Plain));
                crankLengthInput.Left = crankLengthLabel.Right;
                crankLengthInput.CenterY = crankLengthLabel.CenterY;

                setCrankLengthButton.Right = Width - SideMargin;
                setCrankLengthButton.CenterY = crankLengthLabel.CenterY;
                // The next row starts below the taller of the label and the 44-high button.
                top = Mathf.Max(crankLengthLabel.Bottom, setCrankLengthButton.Bottom) + VerticalSpace;
            }

            debugSupportsGearingLabel.Size = new Vector2(contentWidth, RowHeight);
            debugSupportsGearingLabel.Left = SideMargin;
            debugSupportsGearingLabel.Top = top;
            // The label is always placed, but only a visible debug row takes up height.
            if (ShowDebugSupportsGearing)
            {
                top += RowHeight + VerticalSpace;
            }

            // Bottom area: buttons from the bottom up
            DisconnectButton.CenterX = Width * 0.5f;
            // The disconnect button is pinned to the bottom, and the stack starts above its top
            // even in the empty state, when the button is hidden.
            DisconnectButton.Bottom = Height - BottomMargin;
            var bottom = DisconnectButton.Top - VerticalSpace;

            // From bottom to top the order is display-all, debug, change trainer, calibration.
            // Hidden buttons are skipped and leave no gap.
            foreach (var button in new[] { DisplayAllButton, DebugButton, ChangeTrainerButton, CalibrationButton })
            {
                if (!button.Active)
                {
                    continue;
                }

                button.CenterX = Width * 0.5f;
                button.Bottom = bottom;
                bottom = button.Top - VerticalSpace;
            }

            // The info view is placed here only while it is still a child of this view. When it
            // has another parent, its layout is left alone here.
            if (InfoView.transform.parent == transform)
            {
                // The info view takes the height between the content and the buttons, and the
                // height is clamped at zero. Example: top 260 with bottom 200 gives 0.
                InfoView.Size = new Vector2(contentWidth, Mathf.Max(0f, bottom - top));
                InfoView.Left = SideMargin;
                InfoView.Top = top;
            }
        }

        public void ShowEmpty(bool empty)
        {
            // A request for the current state does nothing, so a repeated call clears no text and
            // triggers no layout.
            if (showEmpty == empty)
            {
                return;
            }

            ApplyEmpty(empty);
        }

        public void ShowDebugButton(bool show)
        {
            if (DebugButton.Active == show)
            {
                return;
            }

            DebugButton.Active = show;
            NeedsLayoutChildren = true;
        }

        public void SetBattery(string value)
        {
            // A null value leaves the label empty.
            batteryLabel.Text = value ?? "";
        }

        public void SetManufacturer(string value)
        {
            InfoView.SetManufacturer(value);
        }

        public void SetFwRevision(string value)
        {
            InfoView.SetFwRevision(value);
        }

        public void SetSwRevision(string value)
        {
            InfoView.SetSwRevision(value);
        }

        public void SetHwRevision(string value)
        {
            InfoView.SetHwRevision(value);
        }

        public void SetSerial(string value)
        {
            InfoView.SetSerial(value);
        }

        public void SetModel(string value)
        {
            InfoView.SetModel(value);
        }

        public void SetLocation(string value)
        {
            InfoView.SetLocation(value);
        }

        public void SetValueUnits(int index, string[] valueUnit)
        {
            // A null array gives empty value and unit texts. Any other array needs at least two
            // elements, value first and then unit.
            SetValueUnits(index, valueUnit?[0], valueUnit?[1]);
        }

        public void SetValueUnits(int index, string value = null, string units = null)
        {
            valueLabels[index].Text = value ?? "";
            // Units are shown in upper case.
            unitLabels[index].Text = units?.ToUpper() ?? "";
        }

        /// <summary>
        /// The button and the input stay disabled while a crank length is being set.
        /// </summary>
        public void SetSetCrankRunning(bool running)
        {
            setCrankLengthButton.Interactable = !running;
            crankLengthInput.InputFieldComponent.interactable = !running;
        }

        public void SetRequestCrankRunning(bool running)
        {
            // While a crank request runs, the empty input shows "..." as its placeholder.
            crankLengthInput.PlaceholderText = running ? "..." : "";
        }

        /// <summary>
        /// This also shows or hides the change trainer button, which belongs to the bottom stack,
        /// so a relayout is needed.
        /// </summary>
        protected override void ShowClassicTrainerViews(bool show)
        {
            base.ShowClassicTrainerViews(show);
            ChangeTrainerButton.Active = show;
            NeedsLayoutChildren = true;
        }

        protected virtual void ShowCrankLengthViews(bool show)
        {
            crankLengthLabel.Active = show;
            crankLengthInput.Active = show;
            setCrankLengthButton.Active = show;
        }

        protected virtual void ShowCalibrationViews(bool show)
        {
            CalibrationButton.Active = show;
        }

        /// <summary>
        /// Switching to empty hides the device content, clears its texts, the info and the battery,
        /// and shows display-all. Switching back reverses the visibility but leaves the texts for
        /// the caller to fill.
        /// </summary>
        private void ApplyEmpty(bool empty)
        {
            showEmpty = empty;

            emptyLabel.Active = empty;
            IconImage.Active = !empty;
            TypeLabel.Active = !empty;
            NameLabel.Active = !empty;
            ConnectionStatusLabel.Active = !empty;
            batteryLabel.Active = !empty;
            DisconnectButton.Active = !empty;
            for (var i = 0; i < ValuesCount; i++)
            {
                valueLabels[i].Active = !empty;
                unitLabels[i].Active = !empty;
            }

            InfoView.ShowEmpty(empty);
            if (empty)
            {
                Clear();
                InfoView.Clear();
                SetBattery(null);
            }

            SetDisplayAllButtonActive(empty);
            NeedsLayoutChildren = true;
        }

        /// <summary>
        /// The layout request and the callback happen only on a real change.
        /// </summary>
        private void SetDisplayAllButtonActive(bool active)
        {
            if (DisplayAllButton.Active == active)
            {
                return;
            }

            DisplayAllButton.Active = active;
            NeedsLayoutChildren = true;
            DisplayAllButtonVisibilityChanged?.Invoke();
        }
    }
}
