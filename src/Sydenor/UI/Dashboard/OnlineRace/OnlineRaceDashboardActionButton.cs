/*
 * A dashboard action button that, on every frame, shows one of three layouts for the race selected
 * in DashboardController: register, start countdown or in progress. Initialize builds all three
 * layouts once, and LayoutChildren places them. Update compares the race start with the
 * controller's server time and calls one Show method. Each Show method activates exactly one
 * layout, sets the colour and fills in the text. Update reads DashboardController without a null
 * check, so it must be assigned before the first frame.
 */
namespace Sydenor.UI.Dashboard.OnlineRace
{
    using Sydenor.Backend.OnlineRace;
    using Sydenor.UI.Factories;
    using PeldaRia.UI;
    using PeldaRia.UI.Util;
    using PeldaRia.Utils.Formatters;
    using UnityEngine;
    using UnityEngine.UI;

    public class OnlineRaceDashboardActionButton : UIButton
    {
        private const string CountdownIcon = "Images/Icons/icon-sanduhr";
        private const string CountdownBackground = "Images/Backgrounds/race_countdown_background";
        private const string ClockIcon = "Images/Icons/icon-clock";

        /// <summary>
        /// Update reads the selected race, the server time and the logged-in user id from here on
        /// every frame.
        /// </summary>
        public OnlineRacesDashboardViewController DashboardController { get; set; }

        private UIRect registerLayout;
        private UIRect startLayout;
        private UIRect inProgressLayout;

        private UILabel registerLabel;
        private UIImageLabel countdownLabel;

        private UILabel startLabel;
        private UILabel startCountdownLabel;
        private UIImage startCountdownBackground;

        private UIImageLabel raceTimeLabel;
        private UILabel inProgressStartLabel;

        protected override void Initialize()
        {
            base.Initialize();

            this.SetCornerRadius(Height);


            // register
            this.registerLayout = UIRect.Create<UIRect>(transform, "registerLabel");
            this.registerLabel = LabelFactory.Create(registerLayout.transform, fontSize: 25, font: Fonts.WorkSansBlack);
            this.registerLabel.name = "registerLabel";
            this.registerLabel.Size = new Vector2(225, 33);


            // countdown
            this.countdownLabel = ImageLabelFactory.Create(registerLayout.transform, Resources.Load<Sprite>(OnlineRaceDashboardActionButton.CountdownIcon), fontSize: 16, font: Fonts.DriveMonoExtraBold);
            this.countdownLabel.name = "countdownLabel";
            this.countdownLabel.Size = new Vector2(225, 20);
            this.countdownLabel.Space = 2;
            this.countdownLabel.Image.Size = this.countdownLabel.Image.NativeSize / 2;


            // start
            this.startLayout = UIRect.Create<UIRect>(transform, "startLayout");
            this.startLabel = LabelFactory.Create(startLayout.transform, fontSize: 36, font: Fonts.WorkSansBlack);
            this.startLabel.name = "startLabel";
            this.startLabel.Text = I18n.Dashboard.Get("startButton");
            this.startLabel.Alignment = TextAnchor.MiddleLeft;
            this.startLabel.Size = new Vector2(128, 45);


            // start countdown
            this.startCountdownBackground = UIRect.Create<UIImage>(startLayout.transform, "startCountdownBackground");
            this.startCountdownBackground.Sprite = Resources.Load<Sprite>(OnlineRaceDashboardActionButton.CountdownBackground);
            this.startCountdownBackground.Size = startCountdownBackground.NativeSize / 2;
            // A radial fill that starts at the top and runs counter-clockwise lets ShowEntering
            // drain the circle through FillAmount as the start approaches.
            this.startCountdownBackground.ImageType = Image.Type.Filled;
            this.startCountdownBackground.FillMethod = Image.FillMethod.Radial360;
            this.startCountdownBackground.ImageComponent.fillOrigin = (int)Image.Origin360.Top;
            this.startCountdownBackground.ImageComponent.fillClockwise = false;

            this.startCountdownLabel = LabelFactory.Create(startCountdownBackground.transform, fontSize: 36, font: Fonts.DriveMonoExtraBold);
            this.startCountdownLabel.name = "startCountdownLabel";


            // progress
            this.inProgressLayout = UIRect.Create<UIRect>(transform, "inProgressLayout");

            this.inProgressStartLabel = LabelFactory.Create(this.inProgressLayout.transform, fontSize: 36, font: Fonts.WorkSansBlack);
            this.inProgressStartLabel.name = "inProgressStartLabel";
            this.inProgressStartLabel.Text = I18n.Dashboard.Get("startButton");
            this.inProgressStartLabel.Size = new Vector2(225, 33);

            this.raceTimeLabel = ImageLabelFactory.Create(this.inProgressLayout.transform, Resources.Load<Sprite>(OnlineRaceDashboardActionButton.ClockIcon), fontSize: 16, font: Fonts.DriveMonoExtraBold);
            this.raceTimeLabel.name = "raceTimeLabel";
            this.raceTimeLabel.Image.Size = this.raceTimeLabel.Image.NativeSize / 2;
            this.raceTimeLabel.Space = 2;
            this.raceTimeLabel.Size = new Vector2(225, 20);
        }

        protected override void Update()
        {
            base.Update();

            // With no race selected, whatever layout was shown last stays as it is.
            if(this.DashboardController.SelectedRace == null)
            {
                return;
            }

            // This value is positive while the start is ahead and negative once the race runs. It
            // uses the controller's server time rather than the local clock.
            var diffFromStart = this.DashboardController.SelectedRace.StartTimeUtc.Subtract(this.DashboardController.ServerTimeUtc).TotalSeconds;

            // Once the start has passed, elapsed time is shown whether or not the user registered.
            if(diffFromStart < 0)
            {
                this.ShowInProgress(diffFromStart);
            }
            else if(this.DashboardController.SelectedRace.IsUserRegistered(this.DashboardController.LoggedUserId))
            {
                // One second is added before both the check and the display. For example, 59.5 s
                // left becomes 60.5 and still counts as more than a minute, while 59.0 becomes
                // 60.0 and switches to the start countdown.
                diffFromStart += 1;

                // The registration states appear only for planned races more than a minute away.
                // Any other status, or a start within the minute, shows the start countdown.
                if(this.DashboardController.SelectedRace.Status == OnlineRaceStatus.Planned && diffFromStart > 60)
                {
                    // A registered user sees the orange Unregister option only while in-app
                    // registration is possible; otherwise the blue Registered state is shown.
                    if(this.DashboardController.SelectedRace.IsInAppRegistrationPossible())
                    {
                        this.ShowUnregister(diffFromStart);
                    }
                    else
                    {
                        this.ShowRegistered(diffFromStart);
                    }
                }
                else
                {
                    this.ShowEntering(diffFromStart);
                }
            }
            else
            {
                // This applies the same one-second offset and minute threshold as the registered
                // branch, but offers Register instead.
                diffFromStart += 1;

                if(this.DashboardController.SelectedRace.Status == OnlineRaceStatus.Planned && diffFromStart > 60)
                {
                    this.ShowRegister(diffFromStart);
                }
                else
                {
                    this.ShowEntering(diffFromStart);
                }
            }
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // Each layout is sized to the whole button, so whichever one is active fills it.
            this.registerLayout.Size = Size;
            this.registerLayout.Layout(0.5f, 0.5f, 0.5f, 0.5f);
            this.registerLabel.Layout(0.5f, 1, 0.5f, 1, 0, 0, 0, 20);
            this.countdownLabel.Layout(0.5f, 0, 0.5f, 0, 0, 20, 0, 0);
            this.countdownLabel.Label.Top = 1;

            this.startLayout.Size = Size;
            this.startCountdownBackground.Layout(0, 0.5f, 0, 0.5f, 7, 0, 0, 0);
            // The countdown number takes the circle's size so that it centres inside it.
            this.startCountdownLabel.Size = this.startCountdownBackground.Size;
            this.startCountdownLabel.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0, 0, 0, 0);
            this.startLabel.Layout(0, 0.5f, 0, 0.5f, 97, 0, 0, 0);

            this.inProgressLayout.Size = Size;
            this.inProgressLayout.Layout(0.5f, 0.5f, 0.5f, 0.5f);
            this.inProgressStartLabel.Layout(0.5f, 1, 0.5f, 1, 0, 0, 0, 20);
            this.raceTimeLabel.Layout(0.5f, 0, 0.5f, 0, 0, 20, 0, 0);
            this.raceTimeLabel.Label.Top = 2;
        }

        private void ShowInProgress(double startGapSeconds)
        {
            this.inProgressLayout.Active = true;
            this.registerLayout.Active = false;
            this.startLayout.Active = false;

            this.BackgroundColor = Colors.Green;
            // The gap is negative here, and Abs turns it into elapsed race time. For example, -75
            // is formatted as 75 seconds.
            this.raceTimeLabel.Label.Text = TimeFormatter.Format(System.Math.Abs(startGapSeconds), TimeFormat.Style1);
            // TrimSize fits the label to its new text, and the image label is flagged to
            // re-arrange its icon and text.
            this.raceTimeLabel.Label.TrimSize();
            this.raceTimeLabel.NeedsLayoutChildren = true;
        }

        private void ShowEntering(double startGapSeconds)
        {
            this.registerLayout.Active = false;
            this.inProgressLayout.Active = false;
            this.startLayout.Active = true;

            this.BackgroundColor = Colors.Green;

            // The fill runs from full at 90 s down to empty at 0, so 45 s left fills half the
            // circle. Above 90 s the computed value is greater than 1.
            this.startCountdownBackground.FillAmount = (float)startGapSeconds / 90;

            // Below 90 s, the label shows whole seconds at size 36, with "0" rounding 42.6 to
            // "43". From 90 s upward, it shows truncated minutes with a prime mark at size 25, so
            // 150 s becomes "2'".
            if(startGapSeconds < 90)
            {
                this.startCountdownLabel.FontSize = 36;
                this.startCountdownLabel.Text = startGapSeconds.ToString("0");
            }
            else
            {
                this.startCountdownLabel.FontSize = 25;
                this.startCountdownLabel.Text = string.Format("{0}'", (int)(startGapSeconds / 60));
            }
        }

        /// <summary>
        /// This state is for registered users who can still change their registration in the app.
        /// </summary>
        private void ShowUnregister(double startGapSeconds)
        {
            this.BackgroundColor = Colors.Orange;
            this.registerLabel.Text = I18n.Dashboard.Get("unregisterButton");
            this.ShowRegisterCommon(startGapSeconds);
        }

        private void ShowRegister(double startGapSeconds)
        {
            this.BackgroundColor = Colors.Blue;
            this.registerLabel.Text = I18n.Dashboard.Get("registerButton");
            this.ShowRegisterCommon(startGapSeconds);
        }

        private void ShowRegistered(double startGapSeconds)
        {
            this.BackgroundColor = Colors.Blue;
            this.registerLabel.Text = I18n.Dashboard.Get("registeredButton");
            this.ShowRegisterCommon(startGapSeconds);
        }

        /// <summary>
        /// This is the shared tail of the three register states: it shows only the register layout,
        /// with the time to start formatted in Style14.
        /// </summary>
        private void ShowRegisterCommon(double startGapSeconds)
        {
            this.registerLayout.Active = true;
            this.inProgressLayout.Active = false;
            this.startLayout.Active = false;

            this.countdownLabel.Label.Text = TimeFormatter.Format(startGapSeconds, TimeFormat.Style14);
            this.countdownLabel.Label.TrimSize();
            this.countdownLabel.NeedsLayoutChildren = true;
        }
    }
}
