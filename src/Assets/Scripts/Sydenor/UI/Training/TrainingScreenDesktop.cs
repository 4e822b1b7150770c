/*
 * Desktop form of the training screen. It supplies the desktop variants of the nearby-riders,
 * statistics, riders and magnet views to the base class, and adds a lap button and a map/video
 * toggle beside the pause button. It also builds a directional navigation graph over the visible
 * controls. UpdateNavigation clears and rebuilds the whole graph from whatever is active at that
 * moment. It runs from Start, after toggling rider search or statistics, when the rider list's
 * visible items change and when the dialog count changes. The navigation component is added in
 * Initialize, so every rebuild depends on Initialize having run.
 */
using System.Collections.Generic;
using Sydenor.UI.Factories;
using Sydenor.UI.Training.Magnet;
using Sydenor.UI.Training.NearbyRiders;
using Sydenor.UI.Training.RidersList;
using Sydenor.UI.Training.Statistics;
using Sydenor.UI.Dialog;
using Sydenor.UI.Training.Dialog;
using PeldaRia.UI;
using UnityEngine;
using Sydenor.UI.Common.Navigation;
using UnityEngine.Events;

namespace Sydenor.UI.Training
{
    public class TrainingScreenDesktop : TrainingScreenBase
    {
        /// <summary>
        /// These are Resources paths. UpdateChangeViewButton swaps between the map and video icons.
        /// </summary>
        private const string LapButtonIconPath = "Images/Icons/icon-lap";
        private const string VideoButtonIconPath = "Images/Icons/menu-video";
        private const string MapButtonIconPath = "Images/Icons/menu-map";

        public UIButton LapButton { get; private set; }

        public UIButton ChangeViewButton { get; private set; }

        private UINavigation navigation;


        protected override NearbyRidersViewBase CreateNearbyRidersView()
        {
            return UIRect.Create<NearbyRidersViewDesktop>(transform);
        }

        protected override StatisticsViewBase CreateStatisticsView()
        {
            return UIRect.Create<StatisticsViewDesktop>(transform);
        }

        protected override RidersViewBase CreateRidersView()
        {
            return UIRect.Create<RidersViewDesktop>(transform);
        }

        protected override MagnetViewBase CreateMagnetView()
        {
            return UIRect.Create<Magnet.DetailMagnetView>(transform);
        }

        protected override void Start()
        {
            base.Start();
            // Visibility is set before UpdateNavigation because the graph only takes in buttons
            // that are active.
            ChangeViewButton.Active = Controller.VideoAvailable;
            UpdateNavigation();
        }

        protected override void Initialize()
        {
            base.Initialize();

            // The button is created without an icon; UpdateChangeViewButton assigns one.
            ChangeViewButton = ButtonFactory.CreateBlack(transform, null, null, ButtonSize.Plain, ButtonStyle.Round);
            ChangeViewButton.name = "ChangeViewButton";
            ChangeViewButton.OnClick.AddListener(() =>
            {
                // Map switches to Video, and any other mode, Video included, switches to Map.
                Controller.ViewMode = Controller.ViewMode == TrainingViewMode.Map
                    ? TrainingViewMode.Video
                    : TrainingViewMode.Map;
            });

            LapButton = ButtonFactory.CreateBlack(transform, null, Resources.Load<Sprite>(LapButtonIconPath),
                ButtonSize.Plain, ButtonStyle.Round);
            LapButton.name = "LapButton";
            // The lap icon is drawn at half its native pixel size.
            LapButton.Image.Size = LapButton.Image.NativeSize / 2;
            LapButton.OnClick.AddListener(() =>
            {
                var lap = Controller.CreateLap();
                ShowLap(lap);
            });

            // Rebuilding on list changes keeps the rider nodes in step with the rows currently
            // shown.
            FindRiderView.RidersListView.OnVisibleItemsChanged.AddListener(UpdateNavigation);

            // Moving dialogsView to the end of the sibling list makes dialogs draw above the
            // buttons created just before.
            dialogsView.SetAsLastSibling();

            navigation = gameObject.AddComponent<UINavigation>();
            // This is a plain assignment, so it replaces any handler NumberOfDialogsChanged held
            // rather than adding to it.
            dialogsView.NumberOfDialogsChanged = UpdateNavigation;
        }

        public void UpdateChangeViewButton(TrainingViewMode viewMode)
        {
            // The icon shows the mode a click would switch to: the video icon in Map mode and the
            // map icon in Video mode. In any other mode the current icon is kept, but the image is
            // still resized to a quarter of its native size and centred.
            if(viewMode == TrainingViewMode.Map)
                ChangeViewButton.Icon = Resources.Load<Sprite>(VideoButtonIconPath);
            else if(viewMode == TrainingViewMode.Video)
                ChangeViewButton.Icon = Resources.Load<Sprite>(MapButtonIconPath);
            ChangeViewButton.Image.Size = ChangeViewButton.Image.NativeSize / 4;
            ChangeViewButton.Image.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0, 0, 0, 0);
        }

        public override void UpdateLapButton(bool isMultiLap)
        {
            base.UpdateLapButton(isMultiLap);
            // The lap button is hidden for multi-lap routes, and LayoutChildren then moves the
            // change-view button into its slot.
            LapButton.Active = !isMultiLap;
        }

        protected override void UpdateViewsVisibility()
        {
            if (StatisticsView.Active)
            {
                var scale = Controller.UIScale;

                // While statistics are shown, the UI scale decides what else fits. Up to 1.1, the
                // charts and nearby riders follow their usual flags; above 1.1 they are hidden;
                // from 1.3 upward SetSize gets true. For example, scale 1.2 hides the charts and
                // nearby riders and passes false.
                if (scale <= 1.1f)
                {
                    Controller.AltitudeChartController.SetVisibility(true);
                    Controller.DetailAltitudeChartController.SetVisibility(ShowDetailAltitudeChart);
                    Controller.NearbyRidersController.SetVisibility(ShowNearbyRidersList);
                }
                else
                {
                    Controller.AltitudeChartController.SetVisibility(false);
                    Controller.DetailAltitudeChartController.SetVisibility(false);
                    Controller.NearbyRidersController.SetVisibility(false);
                }
                
                Controller.StatisticsController.SetSize(scale >= 1.3f);
            }
            else
            {
                // Without statistics the scale is ignored and the usual flags apply.
                Controller.AltitudeChartController.SetVisibility(true);
                Controller.DetailAltitudeChartController.SetVisibility(ShowDetailAltitudeChart);
                Controller.NearbyRidersController.SetVisibility(ShowNearbyRidersList);
            }
        }

        protected override void ToggleFindRiderView()
        {
            base.ToggleFindRiderView();
            // Opening or closing rider search adds or removes the search input and filter nodes,
            // so the graph is rebuilt.
            UpdateNavigation();
        }

        public override void ToggleStatistics()
        {
            base.ToggleStatistics();
            UpdateNavigation();
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            // The lap button's offset is the distance from this screen's right edge to the pause
            // button's left edge, plus 10, which places it just left of pause. LapButton is laid
            // out first because the change-view offset reads LapButton.Left.
            LapButton.Layout(1, 0, 1, 0, 0, 10, Width - pauseButton.Left + 10, 0);
            // When the lap button is hidden, the change-view button takes its slot next to pause.
            ChangeViewButton.Layout(1, 0, 1, 0, 0, 10, LapButton.Active ? Width - LapButton.Left + 10 : Width - pauseButton.Left + 10, 0);
        }

        public void UpdateNavigation()
        {
            // Each call starts from an empty graph, so links from an earlier state do not linger.
            navigation.Clear();

            var menuNode = navigation.Add(menuButton.ButtonComponent);
            var pauseNode = navigation.Add(pauseButton.ButtonComponent);
            // Hidden controls get null nodes, and the ?? chains below route links past them.
            Node lapNode = LapButton.Active ? navigation.Add(LapButton.ButtonComponent) : null;
            Node changeViewNode = ChangeViewButton.Active ? navigation.Add(ChangeViewButton.ButtonComponent) : null;
            var searchNode = navigation.Add(currentValuesView.ButtonComponent);
            var searchInputNode = FindRiderView == null || !FindRiderView.ActiveInHierarchy
                ? null
                : navigation.Add(FindRiderView.SearchInputField.InputFieldComponent);
            var groupFilterNode = FindRiderView == null || !FindRiderView.ActiveInHierarchy
                ? null
                : navigation.Add(FindRiderView.GenderFilterSelectionDropdown.ButtonComponent);
            // The main rider pin takes part only outside race mode and only when the chart has a
            // pin.
            var mainNode = AltitudeChart.MainRiderPin == null || Controller.RaceMode
                ? null
                : navigation.Add(AltitudeChart.MainRiderPin.Button.ButtonComponent);
            
            (var firstDialogNode, var lastDialogNode, var startTrainingDialogNode) = GetDialogNodes();
            (var riderNodes, var firstRiderNode, var lastRiderNode) = GetRiderListNodes();
            
            // These are the content entry points. Up from any button goes to the main pin, else
            // the last dialog, else the last rider. Down goes to the first dialog, else the first
            // rider, else the main pin.
            var rightContentNode = mainNode ?? lastDialogNode ?? lastRiderNode;
            var leftContentNode = firstDialogNode ?? firstRiderNode ?? mainNode;
            
            // These fallback chains give each button its nearest present neighbour. The Right
            // links form a ring: menu, search, search input, group filter, change view, lap, pause
            // and back to menu, with absent nodes skipped. The Left links run the same ring
            // backwards. For example, with rider search closed and the lap button hidden, search's
            // Right is change view and change view's Right is pause.
            var topButtonNode = pauseNode ?? menuNode;
            var bottomPageButtonNode = lapNode ?? topButtonNode;
            var topContentPageButtonNode = changeViewNode ?? bottomPageButtonNode;
            
            var leftSearchNode = groupFilterNode ?? searchInputNode ?? searchNode;
            var bottomSearchNode = changeViewNode ?? leftSearchNode;
            var topSearchNode = lapNode ?? bottomSearchNode;
            var bottomContentNode = pauseNode ?? topSearchNode;

            searchNode.Left(menuNode).Right(searchInputNode ?? topContentPageButtonNode).Down(leftContentNode).Up(rightContentNode);
            groupFilterNode?.Left(searchInputNode).Right(topContentPageButtonNode).Down(leftContentNode).Up(rightContentNode);
            searchInputNode?.Left(searchNode).Right(groupFilterNode ?? topContentPageButtonNode).Down(leftContentNode).Up(rightContentNode);

            changeViewNode?.Left(leftSearchNode).Right(bottomPageButtonNode).Down(leftContentNode).Up(rightContentNode);
            lapNode?.Left(bottomSearchNode).Right(bottomContentNode).Down(leftContentNode).Up(rightContentNode);
            pauseNode?.Left(topSearchNode).Right(menuNode).Down(leftContentNode).Up(rightContentNode);
            
            menuNode.Left(bottomContentNode).Right(searchNode).Down(leftContentNode).Up(rightContentNode);
            // From the main pin, Down returns to the menu button, and Up moves to the last dialog
            // or rider, falling back to menu.
            mainNode?.Down(menuNode).Up(lastDialogNode ?? lastRiderNode ?? menuNode);

            // The default is the change-view button, else lap, else pause, else menu: the first
            // button after the search controls on the ring.
            var defaultNode = topContentPageButtonNode;
            // Dialogs take priority. A start-training dialog gets dialog navigation with only its
            // first and last nodes. Other dialogs also get mainNode or the default node, plus the
            // default node, as extra targets. Only with no dialog does an active rider search wire
            // the list to the search node.
            if (startTrainingDialogNode != null)
            {
                navigation.CreateDialogsNavigation(dialogsView, firstDialogNode, lastDialogNode);
            }
            else if (firstDialogNode != null)
            {
                navigation.CreateDialogsNavigation(dialogsView, firstDialogNode, lastDialogNode, mainNode ?? defaultNode, defaultNode);
            }
            else if (FindRiderView != null && FindRiderView.Active)
            {
                NavigationNodesFactory.CreateListNavigation(riderNodes, searchNode, null, mainNode ?? defaultNode, defaultNode);
            }

                
            // Focus starts on the start-training button when that dialog exists, else on the menu
            // button. UpdateTopology comes last, after every link is set.
            navigation.Default = startTrainingDialogNode ?? menuNode;
            navigation.UpdateTopology();
        }

        /// <summary>
        /// Returns the main-button nodes of the first and last dialogs that have one, skipping
        /// ResultsDialog, plus the start-training dialog's button. For example, dialogs
        /// [ResultsDialog, A with no main button, B, C] give B as first and C as last. With only B
        /// eligible, both scans add B's button. A null entry means no such dialog exists.
        /// </summary>
        private (Node, Node, Node) GetDialogNodes()
        {
            Node firstDialogNode = null;
            Node lastDialogNode = null;
            
            var startTrainingDialog = dialogsView.GetDialog<StartTrainingDialog>();
            var startTrainingDialogNode = startTrainingDialog == null ? null : navigation.Add(startTrainingDialog.MainButton.ButtonComponent);
           
            for (int i = 0; i < dialogsView.GetDialogsCount(); i++)
            {
                var dialog = dialogsView.GetDialog(i);
                if (dialog == null || dialog is Dialog.Results.ResultsDialog || dialog.MainButton == null)
                    continue;
                
                firstDialogNode = navigation.Add(dialog.MainButton.ButtonComponent);
                break;
            }

            for (int i = dialogsView.GetDialogsCount() - 1; i >= 0; i--)
            {
                var dialog = dialogsView.GetDialog(i);
                if (dialog == null || dialog is Dialog.Results.ResultsDialog || dialog.MainButton == null)
                    continue;

                lastDialogNode = navigation.Add(dialog.MainButton.ButtonComponent);
                break;
            }

            return (firstDialogNode, lastDialogNode, startTrainingDialogNode);
        }

        private (List<Node>, Node, Node) GetRiderListNodes()
        {
            // Rider rows join the graph only when no dialog is open and the search view is active.
            // Otherwise the empty list and null ends make the content links fall back to dialogs
            // or the main pin.
            if (dialogsView.GetDialogsCount() == 0 && FindRiderView != null && FindRiderView.Active)
            {
                return navigation.GetListNodes(FindRiderView.RidersListView);
            }

            return (new List<Node>(), null, null);
        }
    }
}
