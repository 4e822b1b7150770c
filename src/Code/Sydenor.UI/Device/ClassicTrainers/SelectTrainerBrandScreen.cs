/*
 * Builds a two-column picker, with a brand list on the left and the trainers of the chosen brand
 * on the right. Each list sits under a black header, and both sit below a title bar with a close
 * button. The screen only creates and lays out views. Row selections in both lists go to the
 * SelectTrainerBrandScreenController that Awake attaches, and that controller fills the lists
 * through their data sources and calls SetProgress and SetSelectedTrainerBrand back. The close
 * button only raises the controller's CancelAction. Whenever either list's visible rows change,
 * the directional navigation graph is rebuilt from the title button and those rows.
 */
#define NLOG_ALL

using System.Collections.Generic;
using System.Linq;
using Caliburn.Micro;
using Sydenor.Backend.Device.ClassicTrainers;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using PeldaRia.UI.ListView;
using PeldaRia.UI.Util;


namespace Sydenor.UI.Device.ClassicTrainers
{
    public class SelectTrainerBrandScreen : ScreenWithBackground
    {
        /// <summary>
        /// Shared by both list views and computed once per type: 393 when UIScreenUtil.Platform()
        /// converts to 0, and 543 for any other value.
        /// </summary>
        private static readonly int listViewHeight = (int)UIScreenUtil.Platform() == 0 ? 393 : 543;

        private DevicesTitleView titleView;

        private UIView   brandsListHeader;
        private UILabel  brandsListHeaderLabel;
        private UIView   trainersListHeader;
        private UILabel  trainersListHeaderLabel;
        
        private UIWaitingIndicatorView waitingIndicator;

        private UINavigation navigation;

        public UIListView BrandsListView { get; private set; }

        public UIListView TrainersListView { get; private set; }

        public SelectTrainerBrandScreenController Controller { get; private set; }

        /// <summary>
        /// CreateScreen calls SetTrainer on Controller immediately, so it relies on Awake having
        /// assigned Controller before the generic CreateScreen returns. The helper passed here is
        /// the object the controller edits and later hands to OkAction.
        /// </summary>
        public static SelectTrainerBrandScreen CreateScreen(ClassicTrainerHelper trainerHelper)
        {
            SelectTrainerBrandScreen screen = CreateScreen<SelectTrainerBrandScreen, SelectTrainerBrandScreen, SelectTrainerBrandScreen, SelectTrainerBrandScreen>();

            screen.Controller.SetTrainer(trainerHelper);

            return screen;
        }

        protected override void Awake()
        {
            base.Awake();
            // Created here because both Initialize and CreateScreen dereference Controller, so it
            // has to exist before either of them uses it.
            Controller = AddComponent<SelectTrainerBrandScreenController>();
        }

        protected override void Initialize()
        {
            base.Initialize();

            CloseOnEscape = true;

            titleView = UIRect.Create<DevicesTitleView>(transform, "titleView");
            titleView.SetTitle(I18n.Settings.Get("classicTrainersSelectTrainer"));
            // The lambda does not close the screen itself. It only raises the controller's
            // CancelAction, so whatever is subscribed there decides what happens; if nothing is
            // subscribed, the null-conditional call does nothing.
            titleView.CloseButtonAction = () =>
            {
                Controller.CancelAction?.Invoke();
            };

            brandsListHeader = UIRect.Create<UIView>(transform, "brandsListHeader");
            brandsListHeader.Size            = new UnityEngine.Vector2(447f, 73f);
            brandsListHeader.BackgroundColor = Colors.Black;
            brandsListHeader.CornerRadius    = new UnityEngine.Vector4(16f, 0f, 0f, 0f);

            brandsListHeaderLabel       = LabelFactory.Create(brandsListHeader.transform, 25, FontTypeFace.Proportional);
            brandsListHeaderLabel.Color = Colors.White;
            brandsListHeaderLabel.Text  = I18n.Settings.Get("classicTrainersTrainerBrand");

            BrandsListView = UIRect.Create<UIListView>(transform, "BrandsListView");
            BrandsListView.Size            = new UnityEngine.Vector2(447f, listViewHeight);
            BrandsListView.CornerRadius    = new UnityEngine.Vector4(0f, 0f, 0f, 16f);
            BrandsListView.BackgroundColor = Colors.White25;
            // The data source starts without data. The controller assigns its Data list once
            // trainers load, and it reads Data[row] back when a row is selected.
            BrandsListView.DataSource      = new BrandsListViewDataSource();
            BrandsListView.OnItemSelected.AddListener(Controller.BrandSelectionChanged);
            // Scrolling changes which rows exist as visible items, so the graph must be rebuilt or
            // it would keep nodes for rows that are no longer shown.
            BrandsListView.OnVisibleItemsChanged.AddListener(UpdateNavigation);
            BrandsListView.SetScrollbarThickness(6f);
            ScrollViewFactory.SetStyle(BrandsListView);
            
            trainersListHeader = UIRect.Create<UIView>(transform, "trainersListHeader");
            trainersListHeader.Size            = new UnityEngine.Vector2(447f, 73f);
            trainersListHeader.BackgroundColor = Colors.Black;
            trainersListHeader.CornerRadius    = new UnityEngine.Vector4(0f, 16f, 0f, 0f);

            trainersListHeaderLabel       = LabelFactory.Create(trainersListHeader.transform, 25, FontTypeFace.Proportional);
            trainersListHeaderLabel.name  = "trainersListHeaderLabel";
            trainersListHeaderLabel.Color = Colors.White;
            trainersListHeaderLabel.Text  = I18n.Settings.Get("classicTrainersTrainers");
            
            TrainersListView = UIRect.Create<UIListView>(transform, "TrainersListView");
            TrainersListView.Size            = new UnityEngine.Vector2(447f, listViewHeight);
            TrainersListView.CornerRadius    = new UnityEngine.Vector4(0f, 0f, 16f, 0f);
            // Starts dimmer than the brand list; the controller switches it to White25 once a
            // brand has been applied.
            TrainersListView.BackgroundColor = Colors.White10;
            TrainersListView.DataSource      = new TrainersListViewDataSource();
            TrainersListView.OnItemSelected.AddListener(Controller.TrainerSelectionChanged);
            TrainersListView.OnVisibleItemsChanged.AddListener(UpdateNavigation);
            TrainersListView.SetScrollbarThickness(6f);
            ScrollViewFactory.SetStyle(TrainersListView);

            waitingIndicator = UIRect.Create<UIWaitingIndicatorView>("waitingIndicator");
            // The spinner covers only the brand list, which is the list filled by the controller's
            // asynchronous trainer load.
            waitingIndicator.SetTarget(BrandsListView);

            navigation = AddComponent<UINavigation>();
            // Builds the first graph before the controller has supplied any data; later rebuilds
            // come from the two OnVisibleItemsChanged listeners.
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
        /// Replaces the static trainers header text with a localized format string, inserting the
        /// brand name as its single format argument.
        /// </summary>
        public void SetSelectedTrainerBrand(string brandName)
        {
            trainersListHeaderLabel.Text = string.Format(I18n.Settings.Get("classicTrainersBrandNameTrainersFormat"), brandName);
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // Both headers sit directly below the title view, and each list starts below its own
            // header, so the offsets are the title height and the title height plus the header
            // height. Each label is first resized to its header so that it fills the header before
            // being laid out inside it.
            brandsListHeader.Layout (0.5f, 0.0f, 1f, 0.0f, 0f, titleView.GetHeight(), 0f, 0f);
            brandsListHeaderLabel.Size = brandsListHeader.Size;
            brandsListHeaderLabel.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0, 0, 0, 0);
            BrandsListView.Layout   (0.5f, 0.0f, 1f, 0.0f, 0f, titleView.GetHeight() + brandsListHeader.Height, 0, 0);
            
            trainersListHeader.Layout (0.5f, 0.0f, 0f, 0.0f, 0f, titleView.GetHeight(), 0f, 0f);
            trainersListHeaderLabel.Size = trainersListHeader.Size;
            trainersListHeaderLabel.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0, 0, 0, 0);
            TrainersListView.Layout (0.5f, 0.0f, 0f, 0.0f, 0f, titleView.GetHeight() + trainersListHeader.Height, 0, 0);
        }

        /// <summary>
        /// Rebuilds the whole graph from scratch. The title goes down to the first brand row. Brand
        /// rows chain up and down: the first goes up to the title, and the last has no down
        /// neighbour. Each brand row goes right to the first trainer row, or back to the title when
        /// the trainer list has no visible rows. Trainer rows chain the same way, go left to the
        /// first brand row and right to the title. Example: brands A and B with no trainers give A
        /// up to title, down to B, right to title; B up to A, down to nothing, right to title.
        /// </summary>
        private void UpdateNavigation()
        {
            // Clearing first keeps nodes of rows that scrolled out of view from surviving a
            // rebuild.
            navigation.Clear();

            Node titleViewNode = navigation.Add(titleView.CloseButton.ButtonComponent);

            List<Node> brandsListViewNodes = new List<Node>();

            foreach (var item in BrandsListView.VisibleItems)
            {
                Node node = navigation.Add(item.SelectableComponent);
                brandsListViewNodes.Add(node);
            }

            List<Node> trainersListViewNodes = new List<Node>();
            
            foreach (var item in TrainersListView.VisibleItems)
            {
                Node node = navigation.Add(item.SelectableComponent);
                trainersListViewNodes.Add(node);
            }

            // Either value is null when its list has no visible rows, and that null is then passed
            // on as a neighbour.
            var firstBrandsListViewItemNode   = brandsListViewNodes  .FirstOrDefault();
            var firstTrainersListViewItemNode = trainersListViewNodes.FirstOrDefault();

            titleViewNode.Down(firstBrandsListViewItemNode);

            for (int i = 0; i < brandsListViewNodes.Count; i++)
            {
                Node upNode    = i > 0                                   ? brandsListViewNodes[i - 1] : titleViewNode;
                Node downNode  = i < brandsListViewNodes.Count - 1       ? brandsListViewNodes[i + 1] : null;
                // This fallback keeps brand rows from having no right neighbour while the trainer
                // list is still empty.
                Node rightNode = firstTrainersListViewItemNode ?? titleViewNode;

                brandsListViewNodes[i].Up(upNode).Down(downNode).Right(rightNode);
            }

            for (int i = 0; i < trainersListViewNodes.Count; i++)
            {
                Node upNode    = i > 0                                    ? trainersListViewNodes[i - 1] : titleViewNode;
                Node downNode  = i < trainersListViewNodes.Count - 1      ? trainersListViewNodes[i + 1] : null;
                Node leftNode  = firstBrandsListViewItemNode;
                Node rightNode = titleViewNode;

                trainersListViewNodes[i].Up(upNode).Down(downNode).Left(leftNode).Right(rightNode);
            }

            // The close button is the default focus because it is the only node added on every
            // rebuild.
            navigation.Default = titleViewNode;

            navigation.UpdateTopology();
        }
    }
}
