/*
 * Builds a setup view for one trainer. A features list and a levels list sit side by side under
 * black headers, below a title bar that shows the trainer name, with back and continue buttons
 * attached to the features list. List selections and both buttons go to the
 * SelectTrainerFeaturesScreenController created in Awake, which receives the ClassicTrainerHelper
 * through CreateScreen. The controller updates the view through SetProgress, SetSelectedFeature,
 * SetSelectedTrainerName and FeaturesSelected. The directional navigation graph is rebuilt
 * whenever either list's visible rows change, and it includes both buttons.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Caliburn.Micro;
using Sydenor.Backend.Device.ClassicTrainers;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using PeldaRia.UI.FlashMessage;
using PeldaRia.UI.ListView;
using PeldaRia.UI.Util;


namespace Sydenor.UI.Device.ClassicTrainers
{
    public class SelectTrainerFeaturesScreen : ScreenWithBackground
    {
        /// <summary>
        /// Same rule as the brand screen: 393 when UIScreenUtil.Platform() converts to 0, and 543
        /// otherwise.
        /// </summary>
        private static readonly int listViewHeight = (int)UIScreenUtil.Platform() == 0 ? 393 : 543;

        private DevicesTitleView titleView;

        private UIView   featuresListHeader;
        private UILabel  featuresListHeaderLabel;
        private UIView   levelsListHeader;
        private UILabel  levelsListHeaderLabel;

        private UIButton backButton;
        private UIButton continueButton;
        
        private UIWaitingIndicatorView waitingIndicator;

        private UINavigation navigation;

        public SelectTrainerFeaturesScreenController Controller    { get; private set; }
        
        public UIListView                            FeaturesListView { get; private set; }
        
        public UIListView                            LevelsListView   { get; private set; }

        /// <summary>
        /// SetTrainer is called on Controller right away, so this relies on Awake having assigned
        /// Controller before the generic CreateScreen returns.
        /// </summary>
        public static SelectTrainerFeaturesScreen CreateScreen(ClassicTrainerHelper trainerHelper)
        {
            SelectTrainerFeaturesScreen screen = CreateScreen<SelectTrainerFeaturesScreen, SelectTrainerFeaturesScreen,
                SelectTrainerFeaturesScreen, SelectTrainerFeaturesScreen>();

            screen.Controller.SetTrainer(trainerHelper);

            return screen;
        }

        protected override void Awake()
        {
            base.Awake();
            Controller = AddComponent<SelectTrainerFeaturesScreenController>();
        }

        protected override void Initialize()
        {
            base.Initialize();

            CloseOnEscape = true;

            // No title text is set here; SetSelectedTrainerName supplies it later.
            titleView = UIRect.Create<DevicesTitleView>(transform, "titleView");
            // Unlike the brand screen, the close button closes this screen directly instead of
            // raising a controller action.
            titleView.CloseButtonAction = () =>
            {
                Close();
            };
            
            featuresListHeader = UIRect.Create<UIView>(transform, "featuresListHeader");
            featuresListHeader.Size            = new UnityEngine.Vector2(447f, 73f);
            featuresListHeader.BackgroundColor = Colors.Black;
            featuresListHeader.CornerRadius    = new UnityEngine.Vector4(16f, 0f, 0f, 0f);

            featuresListHeaderLabel       = LabelFactory.Create(featuresListHeader.transform, 25, FontTypeFace.Proportional);
            featuresListHeaderLabel.name  = "featuresListHeaderLabel";
            featuresListHeaderLabel.Color = Colors.White;
            featuresListHeaderLabel.Text  = I18n.Settings.Get("classicTrainersSetupTrainer");

            FeaturesListView = UIRect.Create<UIListView>(transform, "FeaturesListView");
            FeaturesListView.Size            = new UnityEngine.Vector2(447f, listViewHeight);
            FeaturesListView.CornerRadius    = new UnityEngine.Vector4(0f, 0f, 0f, 16f);
            FeaturesListView.BackgroundColor = Colors.White25;
            // Starts without data, which the controller supplies later.
            FeaturesListView.DataSource      = new FeaturesListViewDataSource();
            FeaturesListView.OnItemSelected.AddListener(Controller.FeatureSelectionChanged);
            FeaturesListView.OnVisibleItemsChanged.AddListener(UpdateNavigation);
            FeaturesListView.SetScrollbarThickness(6f);
            ScrollViewFactory.SetStyle(FeaturesListView);

            levelsListHeader = UIRect.Create<UIView>(transform, "levelsListHeader");
            levelsListHeader.Size            = new UnityEngine.Vector2(447f, 73f);
            levelsListHeader.BackgroundColor = Colors.Black;
            levelsListHeader.CornerRadius    = new UnityEngine.Vector4(0f, 16f, 0f, 0f);

            levelsListHeaderLabel       = LabelFactory.Create(levelsListHeader.transform, 25, FontTypeFace.Proportional);
            levelsListHeaderLabel.name  = "levelsListHeaderLabel";
            levelsListHeaderLabel.Color = Colors.White;
            // Default header text; SetSelectedFeature replaces it with the selected feature's
            // name.
            levelsListHeaderLabel.Text  = I18n.Settings.Get("classicTrainersResistanceLevel");

            LevelsListView = UIRect.Create<UIListView>(transform, "LevelsListView");
            LevelsListView.Size            = new UnityEngine.Vector2(447f, listViewHeight);
            LevelsListView.CornerRadius    = new UnityEngine.Vector4(0f, 0f, 16f, 0f);
            LevelsListView.BackgroundColor = Colors.White25;
            LevelsListView.DataSource      = new LevelsListViewDataSource();
            LevelsListView.OnItemSelected.AddListener(Controller.FeatureValueSelectionChanged);
            LevelsListView.OnVisibleItemsChanged.AddListener(UpdateNavigation);
            LevelsListView.SetScrollbarThickness(6f);
            ScrollViewFactory.SetStyle(LevelsListView);
            
            // Both buttons are children of the features list view's transform rather than of the
            // screen, so they move with that list.
            backButton = ButtonFactory.CreateOrange(FeaturesListView.transform, I18n.General.Get("backButton").ToUpper());
            backButton.name = "backButton";
            backButton.OnClick.AddListener((Controller as SelectTrainerFeaturesScreenController).NavigateBack);
            
            continueButton = ButtonFactory.CreateGreen(FeaturesListView.transform, I18n.General.Get("continueButton").ToUpper());
            continueButton.name = "continueButton";
            continueButton.OnClick.AddListener(Controller.Continue);
            // Starts disabled. FeaturesSelected is the only code here that enables it, and nothing
            // here disables it again.
            continueButton.Interactable = false;

            waitingIndicator = UIRect.Create<UIWaitingIndicatorView>("waitingIndicator");
            // The spinner covers only the features list.
            waitingIndicator.SetTarget(FeaturesListView);

            navigation = AddComponent<UINavigation>();
            // Builds the first graph before any data is supplied; later rebuilds come from the two
            // OnVisibleItemsChanged listeners.
            UpdateNavigation();
        }


        public void SetProgress(bool show)
        {
            if (show)
            {
                waitingIndicator.Show();
            }
            else
            {
                waitingIndicator.Hide();
            }
        }


        /// <summary>
        /// Overwrites the default resistance-level header text with the given feature name.
        /// </summary>
        public void SetSelectedFeature(string featureName)
        {
            levelsListHeaderLabel.Text = featureName;
        }

        public void SetSelectedTrainerName(string trainerName)
        {
            titleView.SetTitle(trainerName);
        }


        /// <summary>
        /// One-way switch: after this call the continue button stays interactable for the life of
        /// the screen.
        /// </summary>
        public void FeaturesSelected()
        {
            continueButton.Interactable = true;
        }


        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            featuresListHeader.Layout (0.5f, 0.0f, 1f, 0.0f, 0f, titleView.GetHeight(), 0f, 0f);
            featuresListHeaderLabel.Size = featuresListHeader.Size;
            featuresListHeaderLabel.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0, 0, 0, 0);
            // As on the brand screen, headers sit below the title view and each list sits below
            // its header, so the offsets add the title and header heights.
            FeaturesListView.Layout   (0.5f, 0.0f, 1f, 0.0f, 0f, titleView.GetHeight() + featuresListHeader.Height, 0, 0);

            levelsListHeader.Layout(0.5f, 0.0f, 0f, 0.0f, 0f, titleView.GetHeight(), 0f, 0f);
            levelsListHeaderLabel.Size = levelsListHeader.Size;
            levelsListHeaderLabel.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0, 0, 0, 0);
            LevelsListView.Layout(0.5f, 0.0f, 0f, 0.0f, 0f, titleView.GetHeight() + levelsListHeader.Height, 0, 0);

            // These two buttons are positioned in the features list's space, since that list is
            // their parent.
            backButton.Layout    (0f, 1f, 0f, 1f, 24f, 0f,  0f,   24f);
            continueButton.Layout(1f, 1f, 1f, 1f, 0f,  0f, 24f,   24f);

        }

        /// <summary>
        /// Rebuilds the graph from scratch. It follows the brand screen's pattern and adds back and
        /// continue as nodes. Example with feature rows F0 and F1 and level rows L0 to L2: F1 goes
        /// down to continue, continue goes up to F0 and left to back, L2 has no down neighbour, and
        /// L1 goes left to F0 and right to the title.
        /// </summary>
        private void UpdateNavigation()
        {
            // Clearing first drops nodes of rows that have scrolled out of view.
            navigation.Clear();

            Node titleViewNode  = navigation.Add(titleView.CloseButton.ButtonComponent);
            Node backButtonNode = navigation.Add(backButton.ButtonComponent);
            Node continueButtonNode = navigation.Add(continueButton.ButtonComponent);

            List<Node> featureListViewNodes = new List<Node>();

            foreach (var item in FeaturesListView.VisibleItems)
            {
                Node node = navigation.Add(item.SelectableComponent);
                featureListViewNodes.Add(node);
            }

            List<Node> levelsListViewNodes = new List<Node>();
            
            foreach (var item in LevelsListView.VisibleItems)
            {
                Node node = navigation.Add(item.SelectableComponent);
                levelsListViewNodes.Add(node);
            }

            // Either value is null when its list has no visible rows, and that null is then passed
            // on as a neighbour.
            var firstFeatureListViewItemNode   = featureListViewNodes.FirstOrDefault();
            var firstLevelsListViewItemNode = levelsListViewNodes.FirstOrDefault();

            titleViewNode.Down(firstFeatureListViewItemNode);

            for (int i = 0; i < featureListViewNodes.Count; i++)
            {
                Node upNode    = i > 0                                   ? featureListViewNodes[i - 1] : titleViewNode;
                // The last feature row leads down to the continue button, so the buttons are
                // reachable from the list.
                Node downNode  = i < featureListViewNodes.Count - 1       ? featureListViewNodes[i + 1] : continueButtonNode;
                // Null when the levels list has no visible rows; unlike the brand screen, there is
                // no fallback to the title.
                Node rightNode = firstLevelsListViewItemNode;

                featureListViewNodes[i].Up(upNode).Down(downNode).Right(rightNode);
            }

            for (int i = 0; i < levelsListViewNodes.Count; i++)
            {
                Node upNode    = i > 0                                    ? levelsListViewNodes[i - 1] : titleViewNode;
                Node downNode  = i < levelsListViewNodes.Count - 1      ? levelsListViewNodes[i + 1] : null;
                Node leftNode  = firstFeatureListViewItemNode;
                Node rightNode = titleViewNode;

                levelsListViewNodes[i].Up(upNode).Down(downNode).Left(leftNode).Right(rightNode);
            }

            // Continue goes up to the first feature row, not the last, and down wraps around to
            // the title; right jumps to the first level row.
            continueButtonNode.Up(firstFeatureListViewItemNode).Left(backButtonNode).Right(firstLevelsListViewItemNode).Down(titleViewNode);
            
            // Back has no left neighbour and, like continue, wraps down to the title.
            backButtonNode.Up(firstFeatureListViewItemNode).Right(continueButtonNode).Down(titleViewNode);
            
            // The close button is the default focus because it is always added.
            navigation.Default = titleViewNode;

            navigation.UpdateTopology();
        }
    }
}
