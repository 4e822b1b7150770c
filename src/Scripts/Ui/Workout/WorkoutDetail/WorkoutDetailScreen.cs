/*
 * Shows the detail page of one workout inside a vertical scroll view. The page holds the title,
 * the description, an optional target-FTP input, the duration, TSS and rating tiles, a route card
 * with start and change-route buttons, a profile chart, an effort history list and a grid of
 * similar workouts. Initialize builds the fixed widgets. SetWorkout, SetRoute, SetWorkoutEfforts
 * and SetSimilarWorkouts fill them and request a layout, and the last two destroy and rebuild
 * their sections on every call. LayoutChildren stacks the sections top to bottom with 160 px side
 * margins, then sizes the scroll content to the last one. Button clicks, card clicks and FTP edits
 * are passed to the Controller component.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PeldaRia.UI;
using Sydenor.Backend.Route.Info;
using Sydenor.Backend.User;
using Sydenor.Backend.Workout;
using Sydenor.UI.Factories;
using Sydenor.UI.Workout.Common;
using Sydenor.UI.Workout.SelectWorkout;
using PeldaRia.Utils.Formatters;
using PeldaRia.Utils.Units;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Workout.WorkoutDetail
{
    public class WorkoutDetailScreen : BaseWorkoutScreen
    {
        private const string ChevronIconPath = "Images/Workouts/Icons/icon-chevron";

        /// <summary>
        /// Caps the description's wrap width so long text breaks into lines instead of running
        /// across the screen.
        /// </summary>
        private const int DescriptionLabelMaxWidth = 800;
        private const int InfoViewsSpacing = 24;
        private const int VerticalSpacing = 80;
        /// <summary>
        /// Gaps between similar-workout cards, used in the grid layout and in the column-count and
        /// card-width maths.
        /// </summary>
        private const int SimilarWorkoutsGridVerticalSpacing = 48;
        private const int SimilarWorkoutsGridHorizontalSpacing = 48;

        /// <summary>
        /// These lists keep the views that are created per call, so the next call can destroy them
        /// and LayoutChildren can place them.
        /// </summary>
        private readonly List<WorkoutEffortView> effortViews = new List<WorkoutEffortView>();
        private readonly List<WorkoutCardSmall> similarWorkoutsCards = new List<WorkoutCardSmall>();

        /// <summary>
        /// Initialize subscribes Controller.ChangeRoute, which needs a non-null Controller, so the
        /// component is added in Awake.
        /// </summary>
        public WorkoutDetailScreenController Controller { get; private set; }
        public override string DisplayName => I18n.Workout.Get("detail").ToUpper();

        private UIScrollView contentScrollView;
        private UIIconButton backButton;

        private UILabel titleLabel;
        private UILabel descriptionLabel;

        private WorkoutProfileView workoutProfileView;

        private WorkoutDetailLabelView workoutDurationView;
        private WorkoutDetailLabelView workoutTssView;
        private WorkoutDetailRatingView workoutRatingView;

        private UIButton startWorkoutButton;
        private UIButton changeRouteButton;
        private RouteInfoView routeInfoView;

        private UILabel targetFtpLabel;
        private UIInputField targetFtpInputField;
        private UILabel targetFtpErrorMessageLabel;

        private UILabel effortHistoryLabel;
        private UILabel similarWorkoutsLabel;

        protected override void Awake()
        {
            base.Awake();

            Controller = gameObject.AddComponent<WorkoutDetailScreenController>();
        }

        protected override void Initialize()
        {
            base.Initialize();

            CloseOnEscape = true;

            contentScrollView = ScrollViewFactory.Create(transform);
            contentScrollView.name = nameof(contentScrollView);
            contentScrollView.Horizontal = false;
            // Only the scrollbar object is removed; the view still scrolls vertically because
            // Horizontal is off.
            Destroy(contentScrollView.VerticalScrollBar.gameObject);

            titleLabel = LabelFactory.Create(contentScrollView.Content.transform, 80, Fonts.Workouts.BarlowCondensed600);
            titleLabel.name = nameof(titleLabel);
            titleLabel.Color = Colors.Workouts.White;

            backButton = ButtonFactory.CreateIconButton(contentScrollView.Content.transform, Resources.Load<Sprite>(BackButtonPath));
            backButton.name = nameof(backButton);
            backButton.OnClick.AddListener(Close);

            descriptionLabel = LabelFactory.Create(contentScrollView.Content.transform, 18, Fonts.Workouts.Roboto400);
            descriptionLabel.name = nameof(descriptionLabel);
            descriptionLabel.Color = Colors.Workouts.Light;
            descriptionLabel.Alignment = TextAnchor.UpperLeft;

            targetFtpLabel = LabelFactory.Create(contentScrollView.Content.transform, 18, Fonts.Workouts.Roboto400);
            targetFtpLabel.name = nameof(targetFtpLabel);
            targetFtpLabel.Text = I18n.Workout.Get("targetFtp");
            targetFtpLabel.Color = Colors.Workouts.Light;
            // The FTP widgets start hidden; SetWorkout reveals them only for an FTP test that has
            // a target value.
            targetFtpLabel.TrimSize();
            targetFtpLabel.Hidden = true;

            targetFtpInputField = InputFieldFactory.Workouts.Create(contentScrollView.Content.transform);
            targetFtpInputField.name = nameof(targetFtpInputField);
            targetFtpInputField.ContentType = InputField.ContentType.IntegerNumber;
            targetFtpInputField.Size = new Vector2(365, 56);
            targetFtpInputField.OnValueChanged.AddListener(OnTargetFtpInputFieldValueChanged);
            targetFtpInputField.Hidden = true;

            targetFtpErrorMessageLabel = LabelFactory.Create(contentScrollView.Content.transform, 18, Fonts.Workouts.Roboto400);
            targetFtpErrorMessageLabel.name = nameof(targetFtpErrorMessageLabel);
            // The range text is formatted once here from the MmdFtp minimum and maximum.
            targetFtpErrorMessageLabel.Text = string.Format(
                I18n.Workout.Get("targetFtpOutOfRangeErrorMessage"),
                UserData.MmdFtp.Min,
                UserData.MmdFtp.Max);
            targetFtpErrorMessageLabel.Color = Colors.Workouts.ImperialRed;
            targetFtpErrorMessageLabel.TrimSize();
            targetFtpErrorMessageLabel.Hidden = true;

            workoutDurationView = Create<WorkoutDetailLabelView>(contentScrollView.Content.transform);
            workoutTssView = Create<WorkoutDetailLabelView>(contentScrollView.Content.transform);
            workoutRatingView = Create<WorkoutDetailRatingView>(contentScrollView.Content.transform);

            startWorkoutButton = ButtonFactory.Workouts.CreateMalachite(
                contentScrollView.Content.transform,
                I18n.Workout.Get("startWorkout"),
                Resources.Load<Sprite>(ChevronIconPath),
                ButtonSize.Plain,
                ButtonFactory.Workouts.ButtonStyle.Plain,
                IconPosition.Right);
            startWorkoutButton.name = nameof(startWorkoutButton);
            startWorkoutButton.Image.Color = Colors.Workouts.Black;
            startWorkoutButton.Image.Size = new Vector2(24, 24);
            startWorkoutButton.Space = 8;
            startWorkoutButton.LeftInset = 16;
            startWorkoutButton.SetPreferredWidth();
            // Disables the button while the async check runs so repeated clicks can't start it
            // twice. The finally block re-enables it even when the check throws, but skips that if
            // the screen was destroyed during the await.
            startWorkoutButton.OnClick.AddListener(async () =>
            {
                startWorkoutButton.Interactable = false;
                try
                {
                    await Controller.CheckAndShowWorkoutTrainingScreen();
                }
                finally
                {
                    if (!startWorkoutButton.IsDestroyed())
                        startWorkoutButton.Interactable = true;
                }
            });

            changeRouteButton = ButtonFactory.Workouts.CreateBlack(
                contentScrollView.Content.transform, I18n.Workout.Get("changeRoute"));
            changeRouteButton.name = nameof(changeRouteButton);
            changeRouteButton.SetPreferredWidth();
            changeRouteButton.OnClick.AddListener(Controller.ChangeRoute);

            routeInfoView = Create<RouteInfoView>(contentScrollView.Content.transform);
            routeInfoView.name = nameof(routeInfoView);
            // Gives the route card an initial layout, which LayoutChildren repeats before it sizes
            // the card.
            routeInfoView.LayoutChildrenIfNeeded();

            workoutProfileView = Create<WorkoutProfileView>(contentScrollView.Content.transform, nameof(workoutProfileView));
        }

        public void SetRoute(RouteInfoData route, UnitSystem unitSystem, bool isSelectedRoute)
        {
            routeInfoView.Set(route, unitSystem, isSelectedRoute);
            NeedsLayoutChildren = true;
        }

        /// <summary>
        /// Trims the title to its natural width and wraps the description at 800 px, so
        /// LayoutChildren can stack them by their real heights.
        /// </summary>
        public void SetWorkout(WorkoutData workout, int? targetFtp)
        {
            titleLabel.Text = workout.Name;
            titleLabel.TrimSize();
            descriptionLabel.Text = workout.Description;
            descriptionLabel.TrimSize(DescriptionLabelMaxWidth);

            // Both conditions must hold; a non-test workout or a null target leaves the FTP
            // widgets as they were.
            if (workout.IsFtpTest() && targetFtp != null)
            {
                targetFtpLabel.Hidden = false;
                targetFtpInputField.Hidden = false;
                targetFtpInputField.Text = targetFtp.Value.ToString();
            }

            workoutDurationView.SetTitles(I18n.Workout.Get("duration"), I18n.Workout.Get("withoutCooldownLabel"));
            workoutDurationView.SetContent(TimeFormatter.Format(workout.Duration, TimeFormat.Style1));
            workoutTssView.SetTitles(I18n.Workout.Get("tss").ToUpper(), I18n.Workout.Get("trainingStressScore"));
            workoutTssView.SetContent(Sydenor.Utils.Units.TssFormatter.Format(workout.Tss, UnitFormat.Style1));
            workoutRatingView.SetTitles(I18n.Workout.Get("rating"),
                string.Format(I18n.Workout.Get("numberOfRatings"), workout.RatingCount));
            workoutRatingView.SetContent(workout.Rating);
            workoutProfileView.Set(workout, 1600, 457, null);
            NeedsLayoutChildren = true;
        }

        /// <summary>
        /// Old effort views are always removed first. Null or empty input leaves the section out,
        /// because LayoutChildren checks the heading label to decide whether the section exists.
        /// </summary>
        public void SetWorkoutEfforts(List<WorkoutEffortData> efforts)
        {
            ClearEffortsViews();

            if (efforts == null || efforts.Count == 0)
                return;

            effortHistoryLabel = LabelFactory.Create(contentScrollView.Content.transform,
                56, Fonts.Workouts.BarlowCondensed500);
            effortHistoryLabel.name = nameof(effortHistoryLabel);
            effortHistoryLabel.Color = Colors.White;
            effortHistoryLabel.Text = I18n.Workout.Get("effortHistory").ToUpper();
            effortHistoryLabel.TrimSize();

            foreach (var effort in efforts)
            {
                var effortView = Create<WorkoutEffortView>(contentScrollView.Content.transform);
                effortView.Set(effort);
                effortViews.Add(effortView);
            }

            NeedsLayoutChildren = true;
        }

        /// <summary>
        /// Sets the border colour and the error label's visibility at once. It also replaces the
        /// deselect callback so that leaving the field keeps a 1 px border while the error shows
        /// and no border otherwise.
        /// </summary>
        public void ShowTargetFtpErrorMessage(bool show)
        {
            if (show)
                targetFtpInputField.BorderColor = Colors.Workouts.ImperialRed;
            else targetFtpInputField.BorderColor = Colors.Workouts.White24;

            targetFtpErrorMessageLabel.Active = show;
            targetFtpInputField.InputDeselectedAction = () =>
            {
                targetFtpInputField.BorderWidth = show ? 1 : 0;
            };
        }

        private void ClearEffortsViews()
        {
            if (effortHistoryLabel != null)
                Destroy(effortHistoryLabel.gameObject);

            foreach (var effortView in effortViews)
            {
                Destroy(effortView.gameObject);
            }
            effortViews.Clear();
        }

        /// <summary>
        /// Rebuilds the grid from scratch on each call. Each card's listener captures its own
        /// loop-local workout, so a click opens that card's workout and not the last one.
        /// </summary>
        public void SetSimilarWorkouts(List<WorkoutData> workouts)
        {
            ClearSimilarWorkouts();

            if (workouts == null || workouts.Count == 0)
                return;

            similarWorkoutsLabel = LabelFactory.Create(contentScrollView.Content.transform,
                56, Fonts.Workouts.BarlowCondensed500);
            similarWorkoutsLabel.name = nameof(similarWorkoutsLabel);
            similarWorkoutsLabel.Color = Colors.White;
            similarWorkoutsLabel.Text = I18n.Workout.Get("similarWorkouts").ToUpper();
            similarWorkoutsLabel.TrimSize();

            for (var i = 0; i < workouts.Count; i++)
            {
                var workout = workouts[i];
                var card = Create<WorkoutCardSmall>(contentScrollView.Content.transform);
                card.Set(workout, index: i);
                // Selecting a similar workout is left to the Controller; the screen only reports
                // which one was clicked.
                card.OnClick.AddListener(() => Controller.ChangeWorkout(workout));
                similarWorkoutsCards.Add(card);
            }

            NeedsLayoutChildren = true;
        }

        private void ClearSimilarWorkouts()
        {
            if (similarWorkoutsLabel != null)
                Destroy(similarWorkoutsLabel.gameObject);

            foreach (var card in similarWorkoutsCards)
            {
                Destroy(card.gameObject);
            }
            similarWorkoutsCards.Clear();
        }

        /// <summary>
        /// The usable width is Width − 320, the two 160 px margins. Since n cards need n−1 gaps,
        /// n·card + (n−1)·gap ≤ W gives n ≤ (W + gap)/(card + gap). RoundToInt rounds to the
        /// nearest value rather than down, and the result is never below 1.
        /// </summary>
        private int GetSimilarWorkoutsColumnCount()
        {
            var columnCount = Mathf.RoundToInt(
                (Width - 320 + SimilarWorkoutsGridHorizontalSpacing) / (WorkoutCardSmall.CardWidth + SimilarWorkoutsGridHorizontalSpacing));
            return Mathf.Max(1, columnCount);
        }

        /// <summary>
        /// Stretches or shrinks the cards so the columns exactly fill the usable width. At Width
        /// 1920 with 4 columns this gives (1600 − 3·48)/4 = 364.
        /// </summary>
        private float GetSimilarWorkoutCardWidth(int columnCount)
        {
            return (Width - 320 - (columnCount - 1) * SimilarWorkoutsGridHorizontalSpacing)
                / columnCount;
        }

        /// <summary>
        /// Text that does not parse, such as an empty field or a lone minus sign, sends −1 to the
        /// Controller instead of keeping an old value.
        /// </summary>
        private void OnTargetFtpInputFieldValueChanged(string s)
        {
            if (int.TryParse(s, out var value))
            {
                Controller.SetTargetFtp(value);
            }
            else
            {
                Controller.SetTargetFtp(-1);
            }
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // The scroll view fills the area under the top bar, and its content is as wide as the
            // screen.
            contentScrollView.Size = new Vector2(Width, Height - topBar.Bottom);
            contentScrollView.Content.Width = Width;
            contentScrollView.Layout(0.5f, 0f, 0.5f, 0f, 0, topBar.Bottom, 0, 0);

            titleLabel.TrimSize();
            titleLabel.Layout(0, 0, 0, 0, 160, VerticalSpacing, 0, 0);
            backButton.CenterY = titleLabel.CenterY;
            // The back button sits in the left margin, 51 px left of the title and centred on it.
            backButton.Right = titleLabel.Left - 51;

            // y is a running vertical cursor, moved down past each block as it is placed.
            var y = titleLabel.Bottom + 48;
            descriptionLabel.Left = 160;
            descriptionLabel.Top = y;
            // The error label is positioned even when inactive, so its space is kept and the tiles
            // don't move when the error shows.
            if (targetFtpLabel != null && !targetFtpLabel.Hidden)
            {
                targetFtpLabel.Left = 160;
                targetFtpLabel.Top = descriptionLabel.Bottom + 69;
                targetFtpInputField.Left = 160;
                targetFtpInputField.Top = targetFtpLabel.Bottom + 8;
                targetFtpErrorMessageLabel.Left = 160;
                targetFtpErrorMessageLabel.Top = targetFtpInputField.Bottom + 8;
                y = targetFtpErrorMessageLabel.Bottom + 90;
            }
            else
            {
                y = descriptionLabel.Bottom + 48;
            }
            workoutDurationView.Left = 160;
            workoutDurationView.Top = y;
            // The TSS and rating tiles follow the duration tile in one row, aligned on their
            // bottom edges.
            workoutTssView.Bottom = workoutDurationView.Bottom;
            workoutTssView.Left = workoutDurationView.Right + InfoViewsSpacing;
            workoutRatingView.Bottom = workoutDurationView.Bottom;
            workoutRatingView.Left = workoutTssView.Right + InfoViewsSpacing;

            // The route card must first trim its labels, because SetPrefferedSize measures them.
            // It is then right-aligned at the right margin with its bottom level with the tile
            // row.
            routeInfoView.LayoutChildrenIfNeeded();
            routeInfoView.SetPrefferedSize();
            routeInfoView.Right = contentScrollView.Content.Right - 160;
            routeInfoView.Bottom = workoutRatingView.Bottom;
            startWorkoutButton.Width = 220;
            startWorkoutButton.Right = routeInfoView.Right;
            // The start button sits 28 px above the route card, and the change-route button sits
            // to its left on the same bottom edge.
            startWorkoutButton.Bottom = routeInfoView.Top - 28;
            changeRouteButton.Bottom = startWorkoutButton.Bottom;
            changeRouteButton.Right = startWorkoutButton.Left - InfoViewsSpacing;

            // The profile spans the full usable width, 48 px below the tile row.
            workoutProfileView.Width = Width - 320;
            workoutProfileView.Left = 160;
            workoutProfileView.Top = workoutDurationView.Bottom + 48;

            // bottom starts just past the profile, and each optional section that exists moves it
            // further down.
            var bottom = workoutProfileView.Bottom + VerticalSpacing;
            if (effortHistoryLabel != null)
            {
                effortHistoryLabel.Left = 160;
                effortHistoryLabel.Top = workoutProfileView.Bottom + VerticalSpacing;
                y = effortHistoryLabel.Bottom + 48;
                foreach (var effortView in effortViews)
                {
                    effortView.Width = Width - 320;
                    effortView.Position = new Vector2(160, y);
                    y = effortView.Bottom + 24;
                }
                bottom = effortViews.Last().Bottom + VerticalSpacing;
            }

            if (similarWorkoutsLabel != null)
            {
                similarWorkoutsLabel.Left = 160;
                // The similar-workouts heading follows the effort list when there is one,
                // otherwise the profile.
                similarWorkoutsLabel.Top = (effortViews.Count == 0
                    ? workoutProfileView.Bottom
                    : effortViews.Last().Bottom) + VerticalSpacing;
                var columnCount = GetSimilarWorkoutsColumnCount();
                var cardWidth = GetSimilarWorkoutCardWidth(columnCount);
                foreach (var card in similarWorkoutsCards)
                {
                    card.Width = cardWidth;
                }

                // Places the cards in rows of columnCount, starting 48 px under the heading, with
                // the horizontal and vertical spacings between them.
                PeldaRia.UI.GridLayout.LayoutGroup(
                    similarWorkoutsCards,
                    new Vector2(160, similarWorkoutsLabel.Bottom + 48),
                    SimilarWorkoutsGridHorizontalSpacing,
                    SimilarWorkoutsGridVerticalSpacing,
                    columnCount);
                bottom = similarWorkoutsCards.Last().Bottom + VerticalSpacing;
            }

            // Sets the scroll range to end VerticalSpacing below the last section.
            contentScrollView.Content.Height = bottom;
        }
    }
}
