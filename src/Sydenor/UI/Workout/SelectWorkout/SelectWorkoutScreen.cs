/*
 * Builds and lays out a workout-selection page inside a vertically scrolling view below the top
 * bar. The page holds a title, a back button, an optional add button, a horizontal strip of large
 * recommended-workout cards, a category tab bar and a grid of small cards for the selected
 * category. The controller pushes data in through SetCategories, SetRecommendedWorkouts and
 * SetWorkoutsFromCategory. User actions go back to the controller: tab selection, card clicks,
 * retry buttons and import-dialog buttons. Each data setter swaps error or no-data placeholders,
 * reuses, creates or destroys cards, and sets NeedsLayoutChildren so that LayoutChildren
 * repositions everything and sizes the scroll content.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AiUnity.Common.Extensions;
using Sydenor.Backend.Category;
using Sydenor.Backend.Workout;
using Sydenor.UI.Factories;
using Sydenor.UI.Workout.Common;
using Sydenor.UI.Workout.Common.TabBar;
using Sydenor.UI.Workout.Dialogs;
using Sydenor.UI.Workout.FlashMessage;
using PeldaRia.UI;
using PeldaRia.UI.Dialogs;
using UnityEngine;

namespace Sydenor.UI.Workout.SelectWorkout
{
    public class SelectWorkoutScreen : BaseWorkoutScreen
    {
        public override string DisplayName => I18n.Workout.Get("workoutsLabel").ToUpper();

        private const string AddIconPath = "Images/Workouts/Icons/icon-add";

        /// <summary>
        /// Pixel gaps used by LayoutChildren. The horizontal grid spacing also feeds the
        /// column-count and card-width formulas, so changing it changes how many columns fit.
        /// </summary>
        private const int RecommendedWorkoutsSpacing = 40;
        private const int WorkoutsGridVerticalSpacing = 48;
        private const int WorkoutsGridHorizontalSpacing = 48;
        private const int BottomMargin = 96;

        /// <summary>
        /// Outer scroll view that hosts every element except the top bar; its content height is
        /// recomputed on each layout pass.
        /// </summary>
        private UIScrollView contentScrollView;

        private UIIconButton backButton;
        private UILabel titleLabel;
        private UIButton addWorkoutButton;

        private UIScrollView recommendedWorkoutsScrollView;
        private TabBarView categoriesTabBarView;

        private ErrorView categoriesErrorView;
        private ErrorView recommendedWorkoutsErrorView;
        private NoDataView recommendedWorkoutsNoDataView;
        private ErrorView categorizedWorkoutsErrorView;
        private NoDataView categorizedWorkoutsNoDataView;

        /// <summary>
        /// Created only while this field is null, so the not-connected warning appears at most once
        /// for the lifetime of this screen.
        /// </summary>
        private WorkoutFlashMessage trainingPeaksNotConnectedFlashMessage;

        private SelectWorkoutScreenController controller;

        /// <summary>
        /// Card lists are kept index-aligned with the last workout list passed in; SetWorkoutCards
        /// reuses existing entries before creating or destroying any.
        /// </summary>
        private readonly List<WorkoutCardBig> recommendedWorkoutsCards = new List<WorkoutCardBig>();
        private readonly List<WorkoutCardSmall> categorizedWorkoutsCards = new List<WorkoutCardSmall>();

        /// <summary>
        /// Initialize reads controller.SupportsAddWorkout and wires buttons to the controller, so
        /// the controller component must be added here first.
        /// </summary>
        protected override void Awake() {
            base.Awake();

            controller = this.AddComponent<SelectWorkoutScreenController>();
        }

        protected override void Initialize() {
            base.Initialize();

            CloseOnEscape = true;

            contentScrollView = ScrollViewFactory.Create(transform);
            contentScrollView.name = nameof(contentScrollView);

            contentScrollView.Horizontal = false;
            // Only the scroll bar object is removed; vertical scrolling stays enabled because only
            // Horizontal is turned off.
            Destroy(contentScrollView.VerticalScrollBar.gameObject);

            titleLabel = LabelFactory.Create(contentScrollView.Content.transform, 80, Fonts.Workouts.BarlowCondensed600);
            titleLabel.name = nameof(titleLabel);
            titleLabel.Text = I18n.Workout.Get("workoutsLabel").ToUpper();
            titleLabel.Color = Colors.Workouts.White;

            backButton = ButtonFactory.CreateIconButton(contentScrollView.Content.transform, Resources.Load<Sprite>(BackButtonPath));
            backButton.name = nameof(backButton);
            backButton.OnClick.AddListener(Close);

            // When the controller does not support adding, addWorkoutButton stays null, and
            // LayoutChildren checks for that before positioning it.
            if (controller.SupportsAddWorkout) {
                addWorkoutButton = ButtonFactory.Workouts.CreateMalachite(contentScrollView.Content.transform, I18n.Workout.Get("addWorkout"), Resources.Load<Sprite>(AddIconPath));
                addWorkoutButton.name = nameof(addWorkoutButton);
                // The icon is drawn at half its native sprite size.
                addWorkoutButton.Image.Size = addWorkoutButton.Image.NativeSize / 2f;
                addWorkoutButton.LeftInset = 16f;
                addWorkoutButton.Space = 8f;
                addWorkoutButton.SetPreferredWidth();
                addWorkoutButton.OnClick.AddListener(controller.AddWorkout);
            }

            recommendedWorkoutsScrollView = ScrollViewFactory.Create(contentScrollView.Content.transform);
            recommendedWorkoutsScrollView.name = nameof(recommendedWorkoutsScrollView);
            // Unmasked, so cards are not clipped to the strip's viewport rectangle.
            recommendedWorkoutsScrollView.Viewport.MaskChildren = false;
            recommendedWorkoutsScrollView.Vertical = false;
            Destroy(recommendedWorkoutsScrollView.HorizontalScrollBar.gameObject);

            categoriesTabBarView = UIRect.Create<TabBarView>(contentScrollView.Content.transform);
            categoriesTabBarView.name = nameof(categoriesTabBarView);
            categoriesTabBarView.Viewport.MaskChildren = false;
            // Tab selection is forwarded to the controller, which is expected to load that
            // category and call SetWorkoutsFromCategory.
            categoriesTabBarView.TabSelected = OnTabSelected;
        }

        /// <summary>
        /// While the file picker is open, Escape only closes the picker. CloseOnEscape is turned
        /// off around the base call so the base handler runs without closing the screen, and the
        /// previous value is then restored.
        /// </summary>
        public override void OnEscape() {
            if (controller.LoadWorkoutController.IsFilePickerOpen) {
                controller.LoadWorkoutController.CloseFilePicker();
                
                var closeOnEscapeBackup = CloseOnEscape;
                CloseOnEscape = false;
                base.OnEscape();
                CloseOnEscape = closeOnEscapeBackup;
                return;
            }

            base.OnEscape();
        }

        /// <summary>
        /// A null or empty list shows the categories error view and leaves the existing tabs
        /// untouched. Otherwise any error view is removed and the tabs are rebuilt from upper-cased
        /// names with selectedIndex selected.
        /// </summary>
        public void SetCategories(IReadOnlyList<CategoryData> categories, int selectedIndex) {
            if (categories.IsNullOrEmpty()) {
                ShowCategoriesErrorView();
                return;
            }
            
            HideCategoriesErrorView();
            
            var titles = categories.Select(c => c.Name.ToUpper());
            categoriesTabBarView.SetTabs(titles.ToArray());
            categoriesTabBarView.SelectTab(selectedIndex);
        }

        /// <summary>
        /// Null means a load failure and shows the error view; an empty list shows the no-data
        /// view; anything else removes both placeholders. Cards are updated in every case, so null
        /// or empty also destroys all existing category cards.
        /// </summary>
        public void SetWorkoutsFromCategory(IReadOnlyList<WorkoutData> workouts, bool trainingPeaksCategory = false, bool? trainingPeaksConnected = null) {
            if (workouts == null) {
                ShowCategorizedWorkoutsError();
            } else if (workouts.Count == 0) {
                ShowCategorizedWorkoutsNoData(trainingPeaksCategory, trainingPeaksConnected);
            } else {
                HideCategorizedWorkoutsEmptyState();

                // The warning needs trainingPeaksConnected to be explicitly false; null (unknown)
                // never triggers it, and it is only created once.
                if (trainingPeaksCategory && trainingPeaksConnected.HasValue && !trainingPeaksConnected.Value && trainingPeaksNotConnectedFlashMessage == null) {
                    trainingPeaksNotConnectedFlashMessage = WorkoutFlashMessageFactory.CreateWarning(I18n.Workout.Get("trainingPeaksCheckConnection"));
                    trainingPeaksNotConnectedFlashMessage.Show();
                }
            }

            SetWorkoutCards(workouts, categorizedWorkoutsCards, contentScrollView.Content.transform);
        }

        public void SetRecommendedWorkouts(IReadOnlyList<WorkoutData> workouts) {
            if (workouts == null) {
                ShowRecommendedWorkoutsError();
            } else if (workouts.Count == 0) {
                ShowRecommendedWorkoutsNoData();
            } else {
                HideRecommendedWorkoutsEmptyState();
            }
            
            SetWorkoutCards(workouts, recommendedWorkoutsCards, recommendedWorkoutsScrollView.Content.transform);
        }

        /// <summary>
        /// Handles the result of a workout import. Slope workouts are deleted at once and reported
        /// with an error flash. Any other type opens an upload dialog whose cancel and upload
        /// actions either discard or save the imported workout.
        /// </summary>
        public void ShowWorkoutImportDialog(WorkoutImportResultData data) {
            if (data == null) {
                return;
            }

            if (data.Workout.Type == WorkoutType.Slope) {
                controller.DeleteWorkout(data.Workout.Id);
                
                var flashMessage = WorkoutFlashMessageFactory.CreateError(I18n.Workout.Get("workoutTypeNotSupported"));
                flashMessage.Show();
                
                return;
            }

            // The imported name is captured so that an empty title typed in the dialog falls back
            // to it on upload.
            var originalName = data.Workout.Name;
            
            var dialog = UIRect.Create<UploadWorkoutDialog>();

            var cancelAction = new DialogAction(I18n.Workout.Get("cancel"), DialogActionStyle.Cancel, () => {
                // Only a newly created import is deleted on cancel; for an existing workout,
                // cancel just closes the dialog.
                if (data.IsNew) {
                    controller.DeleteWorkout(data.Workout.Id);
                }

                HideDialog(dialog);
            });
            var uploadAction = new DialogAction(I18n.Workout.Get("upload"), DialogActionStyle.Default, () => {
                // The title and description are read from the dialog when Upload is pressed, not
                // when the dialog is built. The detail screen opens after the update is requested.
                controller.UpdateWorkout(data.Workout.Id, string.IsNullOrEmpty(dialog.WorkoutTitle) ? originalName : dialog.WorkoutTitle, dialog.WorkoutDescription);
                HideDialog(dialog);
                
                controller.ShowWorkoutDetailScreen(data.Workout);
            });
            
            dialog.AddAction(cancelAction);
            dialog.AddAction(uploadAction);
            
            dialog.Set(data.Workout);
            dialog.SetPreferredSize();
            
            ShowDialog(dialog);
        }

        /// <summary>
        /// Makes the card list match the workouts by trimming surplus cards from the end,
        /// refreshing the remaining ones in place and appending new ones. For example, 5 cards and
        /// 3 workouts gives remainingCount 2, so the last two are destroyed and cards 0–2 are
        /// reused. With 2 cards and 4 workouts, cards 0–1 are reused and cards 2–3 are created
        /// under parent.
        /// </summary>
        private void SetWorkoutCards<T>(IReadOnlyList<WorkoutData> workouts, List<T> cards, Transform parent) where T : WorkoutCardBase {
            if (workouts.IsNullOrEmpty()) {
                DestroyCards(cards.Count, cards);
                return;
            }

            // A zero or negative value means no card is surplus.
            var remainingCount = cards.Count - workouts.Count;
            if (remainingCount > 0) {
                DestroyCards(remainingCount, cards);
            }

            for (var i = 0; i < workouts.Count; i++) {
                if (i < cards.Count) {
                    ReuseWorkoutCard(workouts[i], cards[i], i);
                } else {
                    cards.Add(CreateAndSetWorkoutCard<T>(workouts[i], parent, i));
                }
            }

            NeedsLayoutChildren = true;
        }

        /// <summary>
        /// The card is filled and given its index before the null check, so a null workout still
        /// yields a card, just with no click handler.
        /// </summary>
        private T CreateAndSetWorkoutCard<T>(WorkoutData workout, Transform parent, int index ) where T : WorkoutCardBase {
            var card = UIRect.Create<T>(parent);
            card.Set(workout, index);
            if (workout == null) {
                return card;
            }
            
            card.OnClick.AddListener(() => {
                controller.ShowWorkoutDetailScreen(workout);
            });

            return card;
        }

        /// <summary>
        /// Old listeners are cleared first so a reused card never opens the workout it showed
        /// before; a null workout leaves the card with no click handler at all.
        /// </summary>
        private void ReuseWorkoutCard<T>(WorkoutData workout, T card, int index ) where T : WorkoutCardBase {
            card.Set(workout, index);

            card.OnClick.RemoveAllListeners();
            if (workout != null) {
                card.OnClick.AddListener(() => {
                    controller.ShowWorkoutDetailScreen(workout);
                });
            }
        }

        /// <summary>
        /// Removes up to count cards from the end of the list and destroys their GameObjects.
        /// Asking for more cards than the list holds throws before anything is destroyed.
        /// </summary>
        private void DestroyCards<T>(int count, List<T> cards) where T : UICard {
            if (count > cards.Count) {
                throw new ArgumentOutOfRangeException(nameof(count));
            }
            
            for (var i = 0; i < count; i++) {
                var card = cards.Last();
                if (card == null) {
                    continue;
                }
                
                cards.Remove(card);
                Destroy(card.gameObject);
            }
        }

        /// <summary>
        /// Width minus 320 is the grid area left after the 160-pixel margins on each side. n cards
        /// with n−1 gaps fit when n·(CardWidth+48) ≤ area+48, hence the added spacing. Rounding can
        /// overshoot by one column; GetCategorizedWorkoutCardWidth then shrinks the cards to fit.
        /// The result is never below 1.
        /// </summary>
        public int GetCategorizedWorkoutsColumnCount() {
            var workoutColumnCount = Mathf.RoundToInt((Width - 320 + WorkoutsGridHorizontalSpacing) / (WorkoutCardSmall.CardWidth + WorkoutsGridHorizontalSpacing));

            return Mathf.Max(1, workoutColumnCount);
        }

        /// <summary>
        /// Stretches or shrinks the cards so that columnCount cards plus their gaps fill the grid
        /// area exactly. For example, with Width 1920 and 4 columns: (1600 − 3·48) / 4 = 364.
        /// </summary>
        private float GetCategorizedWorkoutCardWidth(int columnCount) {
            return (Width - 320 - (columnCount - 1) * WorkoutsGridHorizontalSpacing) / columnCount;
        }

        /// <summary>
        /// n big cards plus n−1 gaps; for example, 3 cards give 3·CardWidth + 80.
        /// </summary>
        private float GetRecommendedWorkoutsContentWidth() {
            return recommendedWorkoutsCards.Count * WorkoutCardBig.CardWidth + (recommendedWorkoutsCards.Count - 1) * RecommendedWorkoutsSpacing;
        }

        /// <inheritdoc />
        protected override void LayoutChildren() {
            base.LayoutChildren();

            // Tracks the lowest bottom edge of any laid-out visible element; the scroll content
            // height is derived from it at the end.
            var contentHeight = 0f;
            // Null or hidden rects are ignored so removed or hidden placeholders do not stretch
            // the scroll area.
            void CheckContentHeight(UIRect rect) {
                if (rect != null && !rect.Hidden) {
                    contentHeight = Mathf.Max(rect.Bottom, contentHeight);
                }
            }
            
            // The scroll view fills the screen below the top bar, and its content is exactly as
            // wide as the screen, so nothing scrolls horizontally.
            contentScrollView.Size = new Vector2(Width, Height - topBar.Bottom);
            contentScrollView.Content.Width = Width;
            contentScrollView.Layout(0.5f, 0f, 0.5f, 0f, topInset: topBar.Bottom); 

            titleLabel.TrimSize();
            // The 160-pixel left edge matches the Width − 320 used for the strip, tab bar and
            // grid, giving symmetric margins.
            titleLabel.Position = new Vector2(160, 80);
            CheckContentHeight(titleLabel);
            
            backButton.CenterY = titleLabel.CenterY;
            // The back button sits 51 pixels left of the title, inside the 160-pixel margin.
            backButton.Right = titleLabel.Left - 51;
            CheckContentHeight(backButton);

            if (addWorkoutButton != null) {
                addWorkoutButton.Right = Width - 160;
                addWorkoutButton.CenterY = titleLabel.CenterY;
                CheckContentHeight(addWorkoutButton);
            }
            
            if (categoriesErrorView != null) {
                // Centred on the scroll view's visible size rather than on the content, so it
                // appears mid-screen.
                categoriesErrorView.Center = contentScrollView.Size / 2f;
                CheckContentHeight(categoriesErrorView);
            }

            // The strip spans the margined width at a fixed 416-pixel height, and its content is
            // widened to fit every big card so it can scroll sideways.
            recommendedWorkoutsScrollView.Size = new Vector2(Width - 320, 416);
            recommendedWorkoutsScrollView.Content.Size = new Vector2(GetRecommendedWorkoutsContentWidth(), recommendedWorkoutsScrollView.Height);
            recommendedWorkoutsScrollView.Position = new Vector2(160, titleLabel.Bottom + 32);
            // Cards start 16 pixels down inside the strip and are spaced 40 pixels apart
            // horizontally.
            PeldaRia.UI.HorizontalLayout.LayoutGroup(recommendedWorkoutsCards, new Vector2(0f, 16f), RecommendedWorkoutsSpacing);
            CheckContentHeight(recommendedWorkoutsScrollView);
            
            if (recommendedWorkoutsErrorView != null) {
                // These placeholders are parented to the strip itself, so centring on its size
                // places them in the middle of the strip.
                recommendedWorkoutsErrorView.Center = recommendedWorkoutsScrollView.Size / 2f;
                CheckContentHeight(recommendedWorkoutsErrorView);
            }

            if (recommendedWorkoutsNoDataView != null) {
                recommendedWorkoutsNoDataView.Center = recommendedWorkoutsScrollView.Size / 2f;
                CheckContentHeight(recommendedWorkoutsNoDataView);
            }

            categoriesTabBarView.Size = new Vector2(Width - 320, 48);
            categoriesTabBarView.Position = new Vector2(160, recommendedWorkoutsScrollView.Bottom + 80);
            CheckContentHeight(categoriesTabBarView);

            // The card widths are set before the grid layout runs so that the grid places cards
            // using the stretched width.
            if (categorizedWorkoutsCards.Count > 0) {
                var columnCount = GetCategorizedWorkoutsColumnCount();
                var cardWidth = GetCategorizedWorkoutCardWidth(columnCount);

                foreach (var card in categorizedWorkoutsCards) {
                    card.Width = cardWidth;
                }
            
                PeldaRia.UI.GridLayout.LayoutGroup(categorizedWorkoutsCards, new Vector2(160, categoriesTabBarView.Bottom + 48), WorkoutsGridVerticalSpacing, WorkoutsGridHorizontalSpacing, columnCount);
                // The last card is on the bottom row of the grid, so its bottom edge stands in for
                // the whole grid's height.
                CheckContentHeight(categorizedWorkoutsCards.LastOrDefault());
            }
            
            if (categorizedWorkoutsErrorView != null) {
                // Placeholders for the category grid are horizontally centred and placed 64 pixels
                // below the tab bar, where the grid would start.
                categorizedWorkoutsErrorView.CenterX = contentScrollView.Width / 2f;
                categorizedWorkoutsErrorView.Top = categoriesTabBarView.Bottom + 64f;
                CheckContentHeight(categorizedWorkoutsErrorView);
            }
            
            if (categorizedWorkoutsNoDataView != null) {
                categorizedWorkoutsNoDataView.CenterX = contentScrollView.Width / 2f;
                categorizedWorkoutsNoDataView.Top = categoriesTabBarView.Bottom + 64f;
                CheckContentHeight(categorizedWorkoutsNoDataView);
            }
            
            // Adds a fixed 96-pixel margin below the lowest visible element.
            contentScrollView.Content.Height = contentHeight + BottomMargin;
        }

        /// <summary>
        /// Does nothing if the view already exists. Its retry button removes the view before asking
        /// the controller to reload, so a repeated failure can show it again.
        /// </summary>
        private void ShowCategoriesErrorView() {
            if (categoriesErrorView != null) {
                return;
            }
            
            categoriesErrorView = UIRect.Create<ErrorView>(contentScrollView.Content.transform);
            categoriesErrorView.SetButtonAction(() => {
                HideCategoriesErrorView();
                controller.RetryLoadCategories();
            });

            categoriesErrorView.TrimSize();
            NeedsLayoutChildren = true;
        }

        /// <summary>
        /// Layout is requested even when there was no view to remove.
        /// </summary>
        private void HideCategoriesErrorView() {
            if (categoriesErrorView != null) {
                Destroy(categoriesErrorView.gameObject);
                categoriesErrorView = null;
            }
            
            NeedsLayoutChildren = true;
        }

        /// <summary>
        /// Does nothing if an error view is already showing; otherwise any no-data view is removed
        /// first so only one placeholder sits in the strip.
        /// </summary>
        private void ShowRecommendedWorkoutsError() {
            if (recommendedWorkoutsErrorView != null) {
                return;
            }
            
            HideRecommendedWorkoutsEmptyState();
            recommendedWorkoutsErrorView = UIRect.Create<ErrorView>(recommendedWorkoutsScrollView.transform);
            // Both placeholders are cleared before retrying, leaving the strip empty until new
            // data or a new error arrives.
            recommendedWorkoutsErrorView.SetButtonAction(() => {
                HideRecommendedWorkoutsEmptyState();
                controller.RetryLoadRecommendedWorkouts();
            });
            
            recommendedWorkoutsErrorView.TrimSize();
            NeedsLayoutChildren = true;
        }
        
        /// <summary>
        /// Mirrors ShowRecommendedWorkoutsError: it returns early if the view exists and otherwise
        /// clears any error view before creating the no-data view.
        /// </summary>
        private void ShowRecommendedWorkoutsNoData() {
            if (recommendedWorkoutsNoDataView != null) {
                return;
            }
            
            HideRecommendedWorkoutsEmptyState();
            recommendedWorkoutsNoDataView = UIRect.Create<NoDataView>(recommendedWorkoutsScrollView.transform);
            recommendedWorkoutsNoDataView.SetLabel(I18n.Workout.Get("noWorkoutsToDisplay"));

            recommendedWorkoutsNoDataView.TrimSize();
            NeedsLayoutChildren = true;
        }

        /// <summary>
        /// Shared by both Show methods and by the successful-data path; it removes whichever
        /// placeholders exist and always requests layout.
        /// </summary>
        private void HideRecommendedWorkoutsEmptyState() {
            if (recommendedWorkoutsErrorView != null) {
                Destroy(recommendedWorkoutsErrorView.gameObject);
                recommendedWorkoutsErrorView = null;
            }

            if (recommendedWorkoutsNoDataView != null) {
                Destroy(recommendedWorkoutsNoDataView.gameObject);
                recommendedWorkoutsNoDataView = null;
            }
            
            NeedsLayoutChildren = true;
        }
        
        /// <summary>
        /// Returns early if an error view is already shown. Otherwise any no-data view is cleared,
        /// and the new error view's retry button asks the controller to reload the selected
        /// category.
        /// </summary>
        private void ShowCategorizedWorkoutsError() {
            if (categorizedWorkoutsErrorView != null) {
                return;
            }
            
            HideCategorizedWorkoutsEmptyState();
            categorizedWorkoutsErrorView = UIRect.Create<ErrorView>(contentScrollView.Content.transform);
            categorizedWorkoutsErrorView.SetButtonAction(() => {
                HideCategorizedWorkoutsEmptyState();
                controller.RetryLoadCategorizedWorkouts();
            });

            categorizedWorkoutsErrorView.TrimSize();
            NeedsLayoutChildren = true;
        }

        /// <summary>
        /// Uses the not-connected text only when the category is the TrainingPeaks one and the
        /// connection is explicitly false. A null connection state falls back to the generic empty
        /// message.
        /// </summary>
        private void ShowCategorizedWorkoutsNoData(bool trainingPeaksCategory, bool? trainingPeaksConnected) {
            if (categorizedWorkoutsNoDataView != null) {
                return;
            }
            
            HideCategorizedWorkoutsEmptyState();
            categorizedWorkoutsNoDataView = UIRect.Create<NoDataView>(contentScrollView.Content.transform);

            string text;
            if (trainingPeaksCategory && trainingPeaksConnected.HasValue && !trainingPeaksConnected.Value) {
                text = I18n.Workout.Get("trainingPeaksNotConnected");
            } else {
                text = I18n.Workout.Get("noWorkoutsToDisplay");
            }
            categorizedWorkoutsNoDataView.SetLabel(text);
            
            categorizedWorkoutsNoDataView.TrimSize();
            NeedsLayoutChildren = true;
        }

        /// <summary>
        /// Removes both category-grid placeholders; used before showing either one and when real
        /// workouts arrive.
        /// </summary>
        private void HideCategorizedWorkoutsEmptyState() {
            if (categorizedWorkoutsErrorView != null) {
                Destroy(categorizedWorkoutsErrorView.gameObject);
                categorizedWorkoutsErrorView = null;
            }

            if (categorizedWorkoutsNoDataView != null) {
                Destroy(categorizedWorkoutsNoDataView.gameObject);
                categorizedWorkoutsNoDataView = null;
            }
            
            NeedsLayoutChildren = true;
        }
        
        /// <summary>
        /// The tab index is passed through unchanged, so it must match the category order given to
        /// SetCategories.
        /// </summary>
        private void OnTabSelected(int ButtonIndex) {
            controller.SelectCategory(ButtonIndex);
        }
    }
}
