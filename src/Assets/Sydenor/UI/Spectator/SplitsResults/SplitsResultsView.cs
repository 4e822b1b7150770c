/*
 * Shows a spectator's per-split results: a dropdown of splits ordered by distance, a gender
 * filter, a header row and a list fed by a SplitResultsListDataSource. SetSplitData loads the
 * split-to-results dictionary and riders and selects a split. UpdateSplitData later replaces one
 * split's results and redraws only if that split is shown. Each redraw turns results into
 * ResultWrapper rows, coloured per rider and flagged for the followed rider, sorts them by
 * position, then filters by gender. The scrollToEnd flag decides whether new data scrolls to the
 * bottom.
 */
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Training.Riders;
using Sydenor.Backend.User;
using Sydenor.UI.Common;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using PeldaRia.UI.Dropdown;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Sydenor.UI.Spectator.SplitsResults
{
    public class SplitsResultsView : UIView
    {
        public SplitResultsListView ResultsListView { get; private set; }
        public UIDropdown SplitSelectionDropdown { get; private set; }
        public UIDropdown GenderFilterSelectionDropdown { get; private set; }
        public SpectatorScreenController SpectatorScreenController { get; set; }

        private int followedRiderUserId = -1;
        /// <summary>
        /// Setting it redraws the current split so each row's followed flag is recomputed; before
        /// any split is selected only the id is stored.
        /// </summary>
        public int FollowedRiderUserId
        {
            get => followedRiderUserId;
            set
            {
                followedRiderUserId = value;
                if (currentSplit != null)
                {
                    UpdateSplitData(currentSplit, splitsResults[currentSplit].UserResults);
                }
            }
        }

        private UIView listHeaderView;
        private UIRect headerTitlesRect;
        private UILabel nameLabel;
        private UILabel teamLabel;
        private UILabel timeGapLabel;

        /// <summary>
        /// Insets of the header titles inside the header bar; a view 600 wide gives the titles 600
        /// - 148 - 75 = 377.
        /// </summary>
        private const int HeaderRectMarginLeft = 148;
        private const int HeaderRectMarginRight = 75;

        /// <summary>
        /// Starts true so live results follow the newest row; mouse scrolling, the gender filter
        /// and ShowFirst turn it off, and a split change or ShowLast turns it back on.
        /// </summary>
        private bool scrollToEnd = true;
        /// <summary>
        /// Set by casting the gender dropdown index, which relies on the enum order matching the
        /// items All, Men, Women.
        /// </summary>
        private GenderFilter genderFilter;
        /// <summary>
        /// SetSplitData keeps the caller's dictionary reference, so UpdateSplitData's writes into
        /// its entries are visible to the caller too.
        /// </summary>
        private Dictionary<RouteDetailSplitData, RouteSplitResultData> splitsResults = new Dictionary<RouteDetailSplitData, RouteSplitResultData>();
        private List<IRouteRider> riders = new List<IRouteRider>();
        private RouteDetailSplitData currentSplit;

        protected override void Initialize()
        {
            base.Initialize();

            RaycastTarget = false;

            SplitSelectionDropdown = DropdownFactory.Create(transform, "SplitSelectionDropdown", ButtonSize.Plain);
            SplitSelectionDropdown.OnValueChanged.AddListener(SplitSelectionChanged);

            GenderFilterSelectionDropdown = DropdownFactory.Create(transform, "GenderFilterSelectionDropdown", ButtonSize.Plain);
            GenderFilterSelectionDropdown.SetItems(new string[]
            {
                I18n.General.Get("allLabel"),
                I18n.General.Get("menLabel"),
                I18n.General.Get("womenLabel")
            });
            GenderFilterSelectionDropdown.OnValueChanged.AddListener(GenderFilterSelectionChanged);
            GenderFilterSelectionDropdown.SelectedIndex = 0;

            listHeaderView = UIRect.Create<UIView>(transform, "listHeaderView");
            listHeaderView.BackgroundColor = Colors.Black;
            listHeaderView.CornerRadius = new Vector4(16f, 16f, 0f, 0f);

            // Created as a sibling of listHeaderView rather than a child; LayoutChildren places it
            // over the bar, inset by the margins.
            headerTitlesRect = UIRect.Create<UIRect>(transform, "headerTitlesRect");

            HorizontalLayoutGroup horizontalLayoutGroup = headerTitlesRect.AddComponent<HorizontalLayoutGroup>();
            horizontalLayoutGroup.childForceExpandHeight = false;
            horizontalLayoutGroup.childForceExpandWidth = false;
            horizontalLayoutGroup.childAlignment = TextAnchor.MiddleLeft;

            nameLabel = LabelFactory.Create(headerTitlesRect.transform, I18n.Training.Get("riderViewRiderNameLabel"), 16, FontTypeFace.Proportional);
            nameLabel.name = "nameLabel";
            nameLabel.Alignment = TextAnchor.MiddleLeft;
            nameLabel.Color = Colors.White;
            LayoutElement nameLayout = nameLabel.AddComponent<LayoutElement>();
            // Name and time-gap columns have fixed widths of 200 and 170; the team column takes
            // the remaining width through flexibleWidth, since force-expand is off.
            nameLayout.preferredWidth = 200;
            nameLayout.minWidth = 200;
            nameLayout.preferredHeight = 45;

            teamLabel = LabelFactory.Create(headerTitlesRect.transform, I18n.Training.Get("Team"), 16, FontTypeFace.Proportional);
            teamLabel.name = "teamLabel";
            teamLabel.Alignment = TextAnchor.MiddleCenter;
            teamLabel.Color = Colors.White;
            LayoutElement teamLayout = teamLabel.AddComponent<LayoutElement>();
            teamLayout.flexibleWidth = 1;
            teamLayout.preferredHeight = 30;

            timeGapLabel = LabelFactory.Create(headerTitlesRect.transform, I18n.Training.Get("splitResultsTimeGapLabel"), 16, FontTypeFace.Proportional);
            timeGapLabel.name = "timeGapLabel";
            timeGapLabel.Alignment = TextAnchor.MiddleRight;
            timeGapLabel.Color = Colors.White;
            LayoutElement timeGapLayout = timeGapLabel.AddComponent<LayoutElement>();
            timeGapLayout.preferredWidth = 170;
            timeGapLayout.minWidth = 170;
            timeGapLayout.preferredHeight = 45;

            ResultsListView = UIRect.Create<SplitResultsListView>(transform);
        }

        private void SplitSelectionChanged(int index)
        {
            // Selecting a split turns following back on; the scroll itself happens on the next
            // UpdateSplitData for this split.
            scrollToEnd = true;
            // The index points into the splits sorted by distance, the same order SetSplitData
            // uses to fill the dropdown; with distances 5, 2 and 9, index 1 is the split at 5.
            currentSplit = splitsResults.OrderBy(sr => sr.Key.Distance).Select(sr => sr.Key).ToList()[index];
            RouteSplitResultData results = splitsResults[currentSplit];
            // A split with null results shows an empty list.
            SetSplitResultsList(results.UserResults != null ? ConvertResultList(results.UserResults).OrderBy(r => r.Position).ToList() : new List<ResultWrapper>());
            if(SpectatorScreenController != null)
            {
                // The controller is optional; when set, it is asked for this split's results and
                // to aim the camera at it, using the same sorted index.
                SpectatorScreenController.RequestSplitResults(index);
                SpectatorScreenController.FixCameraOnSplit(index);
            }
        }
        private void GenderFilterSelectionChanged(int index)
        {
            genderFilter = (GenderFilter)index;
            // Changing the filter stops auto-scrolling, so the reloaded list doesn't jump to the
            // bottom.
            scrollToEnd = false;
            if (currentSplit != null)
            {
                UpdateSplitData(currentSplit, splitsResults[currentSplit].UserResults);
            }
        }

        private void SetSplitResultsList(List<ResultWrapper> results)
        {
            switch (genderFilter)
            {
                case GenderFilter.Men:
                    results = results.Where(r => r.Gender == UserGender.Male).ToList();
                    break;
                case GenderFilter.Women:
                    results = results.Where(r => r.Gender == UserGender.Female).ToList();
                    break;
            }
            // Both callers sort by Position first, so filtered rows are renumbered 1..n as ranks
            // within the gender; a woman fourth overall behind three men becomes 1. The unfiltered
            // list keeps its original positions.
            if (genderFilter != GenderFilter.All)
            {
                UpdatePositions(results);
            }
            (ResultsListView.DataSource as SplitResultsListDataSource).Data = results;
            ResultsListView.ReloadData();
        }

        private void UpdatePositions(List<ResultWrapper> results)
        {
            for (int i = 0; i < results.Count; i++)
            {
                results[i].Position = i + 1;
            }
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            SplitSelectionDropdown.Top = 41f;
            // The gender dropdown sits 20 to the right of the split dropdown, centred on it
            // vertically.
            GenderFilterSelectionDropdown.CenterY = SplitSelectionDropdown.CenterY;
            GenderFilterSelectionDropdown.Left = SplitSelectionDropdown.Right + 20f;

            listHeaderView.Size = new Vector2(Size.x, 45f);
            listHeaderView.Top = 95f;

            headerTitlesRect.Size = new Vector2(listHeaderView.Size.x - HeaderRectMarginLeft - HeaderRectMarginRight, listHeaderView.Size.y);
            headerTitlesRect.Top = listHeaderView.Top;
            headerTitlesRect.Left = listHeaderView.Left + HeaderRectMarginLeft;

            // The list has a fixed height of 547 and starts right below the 45-high header bar.
            ResultsListView.Size = new UnityEngine.Vector2(Size.x, 547f);
            ResultsListView.Top = listHeaderView.Bottom;
        }

        protected override void Update()
        {
            base.Update();
            // Any mouse-wheel movement hands scrolling to the user, so later updates stop pulling
            // the list down.
            if (Input.mouseScrollDelta.magnitude > 0f)
            {
                scrollToEnd = false;
            }
        }

        private List<ResultWrapper> ConvertResultList(List<UserSplitResultData> results)
        {
            if (results == null)
            {
                return new List<ResultWrapper>();
            }
            // Each row gets its rider's colour and a flag telling whether it belongs to the
            // followed rider.
            return results.Select(r => r.ConvertToWrapperClass(GetRiderColor(r.UserId), r.UserId == FollowedRiderUserId)).ToList();
        }

        /// <summary>
        /// Linear search over the riders; results from a user missing from the list fall back to
        /// yellow.
        /// </summary>
        private Color GetRiderColor(int riderUserId)
        {
            foreach (IRouteRider rider in riders)
            {
                if (rider.UserId == riderUserId)
                {
                    return rider.UserColor;
                }
            }
            return Colors.Yellow;
        }

        /// <summary>
        /// Stores the data, fills the split dropdown, then selects and draws currentSplitIndex; a
        /// negative index is clamped to 0, so -1 selects the nearest split.
        /// </summary>
        public void SetSplitData(Dictionary<RouteDetailSplitData, RouteSplitResultData> splitsResults, int currentSplitIndex, List<IRouteRider> riders, int followedRiderUserId)
        {
            this.splitsResults = splitsResults;
            FollowedRiderUserId = followedRiderUserId;
            this.riders = riders;
            SplitSelectionDropdown.SetItems(splitsResults.OrderBy(sr => sr.Key.Distance).Select(sr => sr.Key).Select(r => r.Name).ToArray());
            currentSplitIndex = Mathf.Max(currentSplitIndex, 0);
            SplitSelectionDropdown.SelectedIndex = currentSplitIndex;
            SplitSelectionChanged(currentSplitIndex);
        }

        public void UpdateSplitData(RouteDetailSplitData split, List<UserSplitResultData> splitResults)
        {
            // Results are stored even for a split that isn't shown, so switching to it later shows
            // them straight away.
            splitsResults[split].UserResults = splitResults;
            if (split == currentSplit)
            {
                SetSplitResultsList(ConvertResultList(splitResults).OrderBy(r => r.Position).ToList());
                // Scrolls to the bottom only when there are rows and following is on.
                if (splitResults != null && splitResults.Count > 0 && scrollToEnd)
                {
                    ResultsListView.ScrollToBottom(true);
                }
            }
        }

        public void ShowFirst()
        {
            // Without a selected split that exists in the dictionary there is nothing to scroll.
            if (currentSplit == null || splitsResults == null || !splitsResults.ContainsKey(currentSplit))
            {
                return;
            }
            // Jumping to the top also stops following, so the next update doesn't drag the list
            // back down.
            scrollToEnd = false;
            if (splitsResults[currentSplit].UserResults != null && splitsResults[currentSplit].UserResults.Count > 0)
            {
                ResultsListView.ScrollToTop(true);
            }
        }

        public void ShowLast()
        {
            if (currentSplit == null || splitsResults == null || !splitsResults.ContainsKey(currentSplit))
            {
                return;
            }
            // Turns following back on, so later updates keep the newest rows in view.
            scrollToEnd = true;
            if (splitsResults[currentSplit].UserResults != null && splitsResults[currentSplit].UserResults.Count > 0)
            {
                ResultsListView.ScrollToBottom(true);
            }
        }
    }
}
