/*
 * A dashboard action button that runs every frame. It compares the selected event's start time
 * with the controller's server time and shows one of three child layouts: register (register,
 * unregister or registered text with a countdown), start (entry countdown dial), or in progress
 * (elapsed race time). Initialize builds all three layouts. Update chooses one and fills it
 * through the Show methods, and LayoutChildren positions all three. Update reads
 * DashboardController without a null check, so the controller must be assigned before the first
 * frame.
 */
using System;
using PeldaRia.UI;
using PeldaRia.Utils.Formatters;
using Sydenor.Backend.Event;
using Sydenor.UI.Dashboard;
using Sydenor.UI.Factories;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Dashboard.Event
{
    public class OnlineRaceDashboardActionButton : UIButton
    {
        private const string CountdownIcon = "Images/Icons/icon-sanduhr";
        private const string CountdownBackground = "Images/Backgrounds/race_countdown_background";

        private const string ClockIcon = "Images/Icons/icon-clock";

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

        public EventsDashboardViewController DashboardController { get; set; }

        protected override void Initialize()
        {
            base.Initialize();

            // The corner radius is taken from the height the button has at initialization.
            SetCornerRadius(Height);

            registerLayout = UIRect.Create<UIRect>(transform, "registerLabel");

            registerLabel = LabelFactory.Create(registerLayout.transform, 25, Fonts.WorkSansBlack);
            registerLabel.name = "registerLabel";
            registerLabel.Size = new Vector2(225, 33);

            countdownLabel = ImageLabelFactory.Create(registerLayout.transform, Resources.Load<Sprite>(CountdownIcon), null, fontSize: 16, font: Fonts.DriveMonoExtraBold);
            countdownLabel.name = "countdownLabel";
            countdownLabel.Size = new Vector2(225, 20);
            countdownLabel.Space = 2;
            countdownLabel.Image.Size = countdownLabel.Image.NativeSize / 2;

            startLayout = UIRect.Create<UIRect>(transform, "startLayout");

            startLabel = LabelFactory.Create(startLayout.transform, 36, Fonts.WorkSansBlack);
            startLabel.name = "startLabel";
            startLabel.Text = I18n.Dashboard.Get("enterButton");
            startLabel.Alignment = TextAnchor.MiddleLeft;
            startLabel.Size = new Vector2(123, 45);
            // Best fit is switched on only when the localized text is wider than the 123-unit
            // label. Longer translations then shrink, while shorter ones keep size 36.
            startLabel.ResizeTextForBestFit = startLabel.GetTrimmedSize().x > startLabel.Size.x;

            startCountdownBackground = UIRect.Create<UIImage>(startLayout.transform, "startCountdownBackground");
            startCountdownBackground.Sprite = Resources.Load<Sprite>(CountdownBackground);
            startCountdownBackground.Size = startCountdownBackground.NativeSize / 2;

            // The dial background is a radial fill that starts at the top and runs
            // counter-clockwise. ShowEntering sets how much of it is filled.
            startCountdownBackground.ImageType = UnityEngine.UI.Image.Type.Filled;
            startCountdownBackground.FillMethod = UnityEngine.UI.Image.FillMethod.Radial360;
            startCountdownBackground.ImageComponent.fillOrigin = (int)UnityEngine.UI.Image.Origin360.Top;
            startCountdownBackground.ImageComponent.fillClockwise = false;

            startCountdownLabel = LabelFactory.Create(startCountdownBackground.transform, 36, Fonts.DriveMonoExtraBold);
            startCountdownLabel.name = "startCountdownLabel";

            inProgressLayout = UIRect.Create<UIRect>(transform, "inProgressLayout");

            inProgressStartLabel = LabelFactory.Create(inProgressLayout.transform, 36, Fonts.WorkSansBlack);
            inProgressStartLabel.name = "inProgressStartLabel";
            inProgressStartLabel.Text = I18n.Dashboard.Get("enterButton");
            inProgressStartLabel.Size = new Vector2(225, 33);

            raceTimeLabel= ImageLabelFactory.Create(inProgressLayout.transform, Resources.Load<Sprite>(ClockIcon), null, fontSize: 16, font: Fonts.DriveMonoExtraBold);
            raceTimeLabel.name = "raceTimeLabel";
            raceTimeLabel.Image.Size = raceTimeLabel.Image.NativeSize / 2;
            raceTimeLabel.Space = 2;
            raceTimeLabel.Size= new Vector2(225, 20);
        }

        protected override void Update()
        {
            base.Update();

            // When no event is selected, the button keeps whatever it showed last.
            if (DashboardController.SelectedEvent == null)
            {
                return;
            }

            double startGapSeconds;

            try
            {
                // The gap is the start time minus the server time. It is positive before the start
                // and negative once the race has begun.
                startGapSeconds = DashboardController.SelectedEvent.StartTimeUtc.Subtract(DashboardController.ServerTimeUtc).TotalSeconds;
            }
            catch (RaceTimeNotSynchronizedException)
            {
                // If server time is not yet synchronized, this frame is skipped and the previous
                // display stays.
                return;
            }

            // A negative gap means the race is running, so the elapsed time is shown.
            if(startGapSeconds < 0)
            {
                ShowInProgress(startGapSeconds);
            }
            else
            {
                // One second is added before every pre-start check and display. For example, a raw
                // gap of 59.3 becomes 60.3, which is still above 60, so the register state is
                // kept. A raw gap of 58.9 becomes 59.9 and switches to the entry view.
                startGapSeconds++;

                // A registered user sees unregister, or registered when in-app registration isn't
                // possible, but only while the event is Planned and more than 60 seconds away. In
                // every other case they see the entry view.
                if (DashboardController.SelectedEvent.IsUserRegistered(DashboardController.LoggedUserId))
                {
                    if(DashboardController.SelectedEvent.Status == EventStatus.Planned && startGapSeconds > 60)
                    {
                        if (DashboardController.SelectedEvent.IsInAppRegistrationPossible()) 
                        {
                            ShowUnregister(startGapSeconds);
                        }
                        else
                        {
                            ShowRegistered(startGapSeconds);
                        }
                    }
                    else
                    {
                        ShowEntering(startGapSeconds);
                    }
                }
                else
                {
                    // An unregistered user sees register under the same Planned and
                    // more-than-60-seconds rule, and the entry view otherwise.
                    if (DashboardController.SelectedEvent.Status == EventStatus.Planned && startGapSeconds > 60)
                    {
                        ShowRegister(startGapSeconds);
                    }
                    else
                    {
                        ShowEntering(startGapSeconds);
                    }
                }
            }
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // Each of the three layouts is sized to the whole button, so only the active one's
            // children are visible at a given time.
            registerLayout.Size = Size;
            registerLayout.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0, 0, 0, 0);
                registerLabel.Layout(0.5f, 1, 0.5f, 1, 0, 0, 0, 20);
                countdownLabel.Layout(0.5f, 0, 0.5f, 0, 0, 20, 0, 0);
                countdownLabel.Label.Top = 1;

            startLayout.Size = Size;
            // The dial sits 7 units from the left edge, and the entry text starts at 97, to its
            // right.
            startCountdownBackground.Layout(0, 0.5f, 0, 0.5f, 7, 0, 0, 0);
                startCountdownLabel.Size = startCountdownBackground.Size;
                startCountdownLabel.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0, 0, 0, 0);
                startLabel.Layout(0, 0.5f, 0, 0.5f, 97, 0, 0, 0);

            inProgressLayout.Size = Size;
            inProgressLayout.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0, 0, 0, 0);
                inProgressStartLabel.Layout(0.5f, 1, 0.5f, 1, 0, 0, 0, 20);
                raceTimeLabel.Layout(0.5f, 0, 0.5f, 0, 0, 20, 0, 0);
                // A small vertical offset is applied after the Layout call above. Here it is 2,
                // compared with 1 for the register countdown.
                raceTimeLabel.Label.Top = 2;
        }

        private void ShowInProgress(double startGapSeconds)
        {
            inProgressLayout.Active = true;
            registerLayout.Active = false;
            startLayout.Active= false;

            BackgroundColor = Colors.Green;
            // Math.Abs turns the negative gap into elapsed time. For example, -125 is formatted as
            // 125 seconds.
            raceTimeLabel.Label.Text = TimeFormatter.Format(Math.Abs(startGapSeconds), TimeFormat.Style1);
            raceTimeLabel.Label.TrimSize();
            raceTimeLabel.NeedsLayoutChildren = true;
        }

        private void ShowEntering(double startGapSeconds)
        {
            registerLayout.Active = false;
            inProgressLayout.Active = false;
            startLayout.Active = true;

            BackgroundColor = Colors.Green;

            // The dial fill is the gap divided by 90. For example, 45 seconds fills it to 0.5.
            startCountdownBackground.FillAmount = (float)startGapSeconds / 90f;
            // Below 90 seconds, whole seconds are shown, rounded by the "0" format (45.6 shows as
            // "46"). At 90 seconds or more, whole minutes with an apostrophe are shown (125 shows
            // as "2'"). This larger case occurs when the event is not Planned but starts more than
            // 60 seconds away.
            if (startGapSeconds < 90)
            {
                startCountdownLabel.FontSize = 36;
                startCountdownLabel.Text = startGapSeconds.ToString("0");
            }
            else
            {
                startCountdownLabel.FontSize = 25;
                startCountdownLabel.Text = string.Format("{0}'", (int)(startGapSeconds / 60));
            }
        }

        /// <summary>
        /// The unregister, register and registered states differ only in background colour and
        /// label text. They share ShowRegisterCommon for switching the layout and showing the
        /// countdown.
        /// </summary>
        private void ShowUnregister(double startGapSeconds)
        {
            BackgroundColor = Colors.Orange;
            registerLabel.Text = I18n.Dashboard.Get("unregisterButton");

            ShowRegisterCommon(startGapSeconds);
        }

        private void ShowRegister(double startGapSeconds)
        {
            BackgroundColor = Colors.Blue;
            registerLabel.Text = I18n.Dashboard.Get("registerButton");

            ShowRegisterCommon(startGapSeconds);
        }

        private void ShowRegistered(double startGapSeconds)
        {
            BackgroundColor = Colors.Blue;
            registerLabel.Text = I18n.Dashboard.Get("registeredButton");

            ShowRegisterCommon(startGapSeconds);
        }

        /// <summary>
        /// Activates the register layout, deactivates the other two, and refreshes the countdown
        /// text. The countdown is then trimmed and re-laid out so the icon and text stay together.
        /// </summary>
        private void ShowRegisterCommon(double startGapSeconds)
        {
            registerLayout.Active = true;
            inProgressLayout.Active = false;
            startLayout.Active = false;

            countdownLabel.Label.Text = TimeFormatter.Format(startGapSeconds, TimeFormat.Style14);
            countdownLabel.Label.TrimSize();
            countdownLabel.NeedsLayoutChildren = true;
        }
    }
}
