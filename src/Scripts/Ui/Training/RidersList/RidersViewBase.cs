/*
 * Shows a filterable list of riders or runners on a training screen. Initialize builds an input
 * field with a search icon, an All/Men/Women dropdown, a follow-leader switch with its label, a
 * sport-specific column header and a RidersListView, and LayoutChildren stacks them at fixed
 * offsets. Callers pass the full rider list to ReloadRidersList, which keeps it in AllRiders. On
 * every reload or UpdateVisibleRiders call, SetRidersData writes that list, filtered by gender
 * when a filter is chosen, into the list view's data source. The list view reads the current
 * filter and screen scale back through delegates, and subclasses set the overall height per scale
 * through GetViewHeight.
 */
using Sydenor.Backend.User;
using Sydenor.Backend.User.Settings;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using PeldaRia.UI.Dropdown;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

namespace Sydenor.UI.Training.RidersList
{
    public abstract class RidersViewBase : UIView
    {
        /// <summary>
        /// Resource path for the icon sprite placed inside the search input field.
        /// </summary>
        private const string searchIconPath = "Images/Icons/search";
        private UIImage searchIcon;
        private UILabel followLeaderLabel;
        private RidersListHeaderViewBase listHeaderView;
        /// <summary>
        /// Current filter, taken from the dropdown's selected index; it keeps its default value
        /// until the dropdown changes.
        /// </summary>
        private GenderFilter genderFilter;
        /// <summary>
        /// Added in Awake. Initialize reads its SelectedSportProfile, so Awake has to run before
        /// Initialize or that read hits a null controller.
        /// </summary>
        private RidersViewController controller;

        public RidersListView RidersListView { get; private set; }
        public UIInputField SearchInputField { get; private set; }
        public UIDropdown GenderFilterSelectionDropdown { get; private set; }
        public UISwitch FollowLeaderSwitch { get; private set; }
        /// <summary>
        /// Copied onto the switch and its label each time the view is enabled, so a change takes
        /// effect on the next OnEnable rather than at once.
        /// </summary>
        public bool FollowLeaderSwitchEnabled;

        /// <summary>
        /// Unfiltered rider list. ReloadRidersList replaces this reference with the caller's list
        /// rather than copying it, so later changes to that list show up on the next
        /// UpdateVisibleRiders.
        /// </summary>
        public List<RiderWrapper> AllRiders = new List<RiderWrapper>();

        /// <summary>
        /// Looked up from the nearest parent BaseScreen on every read. Without one the view behaves
        /// as scale 1, which both subclasses map to their largest height.
        /// </summary>
        public float ScreenScale
        {
            get
            {
                BaseScreen parentScreen = GetComponentInParent<BaseScreen>();
                if (parentScreen != null)
                {
                    return parentScreen.ScreenScale;
                }
                return 1f;
            }
        }

        protected override void Awake()
        {
            controller = AddComponent<RidersViewController>();
        }

        protected override void Initialize()
        {
            base.Initialize();

            RaycastTarget = false;

            SearchInputField = InputFieldFactory.Create(transform, InputFieldSize.Plain, TextAnchor.MiddleLeft);
            SearchInputField.name = "SearchInputField";
            SearchInputField.BackgroundColor = Colors.Black;
            SearchInputField.Placeholder.Color = Colors.White;
            SearchInputField.Label.Color = Colors.White;
            SearchInputField.AlwaysShowPlaceholder = false;

            searchIcon = Create<UIImage>(SearchInputField.transform);
            searchIcon.Sprite = Resources.Load<Sprite>(searchIconPath);
            searchIcon.Size = new Vector2(21, 23);

            GenderFilterSelectionDropdown = DropdownFactory.Create(transform, "GenderFilterSelectionDropdown", ButtonSize.Plain);
            // The item order has to match GenderFilter, because GenderFilterSelectionChanged casts
            // the selected index straight to that enum.
            GenderFilterSelectionDropdown.SetItems(new[] { I18n.General.Get("allLabel"), I18n.General.Get("menLabel"), I18n.General.Get("womenLabel") });
            GenderFilterSelectionDropdown.OnValueChanged.AddListener(GenderFilterSelectionChanged);

            FollowLeaderSwitch = ToggleFactory.CreateSwitch(transform, "FollowLeaderSwitch");
            FollowLeaderSwitch.Active = false;

            followLeaderLabel = LabelFactory.Create(transform, 16);
            followLeaderLabel.name = "followLeaderLabel";
            followLeaderLabel.Text = I18n.Other.Get("spectatorFollowLeaderLabel");
            followLeaderLabel.Color = Colors.White;
            followLeaderLabel.TrimSize();
            followLeaderLabel.Active = false;

            listHeaderView = CreateHeader();

            RidersListView = Create<RidersListView>(transform, "RidersListView");
            // These are delegates rather than copied values, so the list view always reads the
            // filter and scale that are current when it asks.
            RidersListView.GetGenderFilterFunc = () =>
            {
                return genderFilter;
            };
            RidersListView.GetScreenScaleFunc = () =>
            {
                return ScreenScale;
            };

            CornerRadius = new Vector4(0, 0, 16, 16);
            MaskChildren = true;

            // Any sport profile other than Cycling or Running throws here, after all child views
            // have already been created.
            switch (controller.SelectedSportProfile)
            {
                case SportProfile.Cycling:
                    SearchInputField.PlaceholderText = I18n.Training.Get("findRiderSearchInputPlaceholderText");
                    break;

                case SportProfile.Running:
                    SearchInputField.PlaceholderText = I18n.Training.Get("findRunnerSearchInputPlaceholderText");
                    break;

                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        private RidersListHeaderViewBase CreateHeader()
        {
            // Every profile other than Cycling gets the running header.
            if (controller.SelectedSportProfile == SportProfile.Cycling)
            {
                return Create<RidersListHeaderViewCycling>(transform);
            }

            return Create<RidersListHeaderViewRunning>(transform);
        }

        private void GenderFilterSelectionChanged(int index)
        {
            // The index is used as the enum value without a range check, and then the whole list
            // is rebuilt from AllRiders through ReloadData.
            genderFilter = (GenderFilter) index;
            ReloadRidersList(AllRiders);
        }

        /// <summary>
        /// Re-applies the current filter to AllRiders and refreshes only the visible rows, whereas
        /// ReloadRidersList reloads all data.
        /// </summary>
        public void UpdateVisibleRiders()
        {
            SetRidersData(AllRiders);
            RidersListView.UpdateVisibleItems();
        }

        public void ReloadRidersList(List<RiderWrapper> riders)
        {
            AllRiders = riders;
            SetRidersData(AllRiders);
            RidersListView.ReloadData();
        }

        protected override void Update()
        {
            base.Update();
        }

        private void SetRidersData(List<RiderWrapper> riders)
        {
            // Men and Women build new lists with LINQ; for All, the unfiltered list itself is
            // passed on. For example, three riders with two Female give a list of two under Women.
            // The list view's data source must be a RidersListDataSource for the assignment that
            // follows.
            switch (genderFilter)
            {
                case GenderFilter.Men:
                    riders = riders.Where(r => r.Gender == UserGender.Male).ToList();
                    break;

                case GenderFilter.Women:
                    riders = riders.Where(r => r.Gender == UserGender.Female).ToList();
                    break;
            }

            (RidersListView.DataSource as RidersListDataSource).Data = riders;
        }

        protected override void OnEnable()
        {
            base.OnEnable();

            // The null checks skip this while the controls do not exist yet. The label is created
            // alongside the switch, so it is assumed present whenever the switch is.
            if (FollowLeaderSwitch != null)
            {
                FollowLeaderSwitch.Active = FollowLeaderSwitchEnabled;
                followLeaderLabel.Active = FollowLeaderSwitch.Active;
            }

            if (GenderFilterSelectionDropdown != null)
            {
                // Every enable resets the dropdown to its first item.
                GenderFilterSelectionDropdown.SelectedIndex = 0;
            }
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            SearchInputField.Top = 41;
            searchIcon.Layout(0, 0.5f, 0, 0.5f, 10, 0, 0, 0);

            GenderFilterSelectionDropdown.CenterY = SearchInputField.CenterY;
            GenderFilterSelectionDropdown.Left = SearchInputField.Right + 20;

            FollowLeaderSwitch.CenterY = SearchInputField.CenterY;
            FollowLeaderSwitch.Left = GenderFilterSelectionDropdown.Right + 20;
            followLeaderLabel.Left = FollowLeaderSwitch.Right + 10;

            listHeaderView.Size = new Vector2(Size.x, 45);
            listHeaderView.Top = 95;

            // The header spans 95 to 140 (its top plus its 45 height), which is why 140 is
            // subtracted from GetViewHeight. For example, the desktop view at scale 1 gets 643 -
            // 140 = 503.
            RidersListView.Size = new Vector2(Size.x, GetViewHeight() - 140);
            RidersListView.Top = listHeaderView.Bottom;

            followLeaderLabel.CenterY = FollowLeaderSwitch.CenterY;

            // Each layout pass starts another coroutine, which sets the placeholder and label
            // widths and offsets one frame after this pass.
            StartCoroutine(LayoutInNextFrame());
        }

        private IEnumerator LayoutInNextFrame()
        {
            yield return null;
            SearchInputField.Placeholder.Width = 170;
            SearchInputField.Placeholder.Left = 45;
            SearchInputField.Label.Width = 170;
            SearchInputField.Label.Left = 45;
        }

        /// <summary>
        /// Total height of the view for the current ScreenScale; LayoutChildren subtracts the 140
        /// taken by the controls and the header.
        /// </summary>
        public abstract float GetViewHeight();
    }
}
