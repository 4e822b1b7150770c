/*
 * Keeps the desktop spectator screen's directional focus graph in step with what is currently
 * shown. Any change rebuilds the whole graph through UpdateNavigation: list value and visible-item
 * events, split dropdown changes, dialog count changes, view toggles, and a per-frame check of the
 * active list's child count. Each rebuild clears the UINavigation component and adds dialog
 * buttons, header buttons and then the active view's content. It then links them with Left, Right,
 * Up and Down and makes the menu button the default. The itemCount field is shared by the
 * per-frame check and the toggles.
 */
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Dialog;
using Sydenor.UI.Training.RidersList;
using System.Collections.Generic;
using PeldaRia.UI.ListView;
using UnityEngine;

namespace Sydenor.UI.Spectator
{
    public class SpectatorScreenDesktop : SpectatorScreenBase
    {        
        UINavigation navigation;

        /// <summary>
        /// Child count of the active list's content seen at the last rebuild; one counter serves
        /// both lists.
        /// </summary>
        int itemCount;

        protected override RidersViewBase CreateRidersView()
        {
            return PeldaRia.UI.UIRect.Create<RidersViewDesktop>(transform);
        }
        
        protected override void Initialize()
        {
            base.Initialize();

            navigation = AddComponent<UINavigation>();

            // The changed value is ignored because every rebuild reads the current state from the
            // views.
            RidersView.RidersListView.OnValueChanged.AddListener((_) => UpdateNavigation());
            RidersView.RidersListView.OnVisibleItemsChanged.AddListener(UpdateNavigation);
            
            SplitsView.ResultsListView.OnValueChanged.AddListener((_) => UpdateNavigation());
            SplitsView.ResultsListView.OnVisibleItemsChanged.AddListener(UpdateNavigation);

            SplitsView.SplitSelectionDropdown.OnValueChanged.AddListener((_) => UpdateNavigation());

            // This assigns rather than subscribes, so it replaces any handler set earlier on
            // dialogsView.
            dialogsView.NumberOfDialogsChanged = UpdateNavigation;
        }

        protected override void Start()
        {
            base.Start();

            // Builds the first graph after the base class has finished its own start-up.
            UpdateNavigation();
        }

        protected override void Update()
        {
            base.Update();

            // Polling catches rows added or removed without one of the list events firing.
            if (RidersView.Active)
            {
                CheckUpdateNavigation(RidersView.RidersListView);
            }

            if (SplitsView.Active)
            {
                CheckUpdateNavigation(SplitsView.ResultsListView);
            }
        }

        void CheckUpdateNavigation(UIListView listView)
        {
            // Rebuilds only when the count differs, e.g. 10 rows growing to 12 triggers one
            // rebuild and stores 12.
            if (itemCount != listView.Content.transform.childCount)
            {
                UpdateNavigation();

                itemCount = listView.Content.transform.childCount;
            }

        }

        public override void ToggleRidersList()
        {
            base.ToggleRidersList();

            // Reset so the next Update compares the newly shown list against 0 and rebuilds again
            // if it has any rows.
            itemCount = 0;

            UpdateNavigation();
        }

        public override void ToggleSplitsView()
        {
            base.ToggleSplitsView();

            itemCount = 0;

            UpdateNavigation();
        }

        void UpdateNavigation()
        {
            // All nodes are re-added on every call, so old ones must go first.
            navigation.Clear();

            var (dialogFirstNode, dialogLastNode) = GetDialogNodes();

            // Null when the button is hidden; the ?? chains below then fall back to the close
            // button.
            var changeViewNode = ChangeViewButton.Active ? navigation.Add(ChangeViewButton.ButtonComponent) : null;
            var closeNode = navigation.Add(CloseButton.ButtonComponent);
            var menuNode = navigation.Add(menuButton.ButtonComponent);

            var (searchNode, genderFilterNode, followLeaderNode, listItemsNodes, listFirstNode, listLastNode) = GetContentNodes();
            
            // Target when moving right from follow-leader, and the first header button after the
            // content controls.
            var dialogNavigationHolder = changeViewNode ?? closeNode;
            var firstNode = followLeaderNode ?? dialogNavigationHolder;
            // Example: the splits view has no follow-leader switch, so defaultNode is the gender
            // filter.
            var defaultNode = followLeaderNode ?? genderFilterNode ?? searchNode;

            // Dialog links are only built when at least one dialog has a main button.
            if (dialogFirstNode != null)
            {
                NavigationNodesFactory.CreateDialogsNavigation(navigation, dialogsView, dialogFirstNode, dialogLastNode, menuNode, menuNode);                
            }

            // Down and Up from any header or filter control go to the dialogs when present,
            // otherwise to the list ends.
            var changeViewFirstNode = dialogFirstNode ?? listFirstNode;
            var changeViewLastNode = dialogLastNode ?? listLastNode;

            changeViewNode?.Left(dialogFirstNode ?? defaultNode).Right(closeNode).Down(changeViewFirstNode).Up(changeViewLastNode);
            closeNode.Left(changeViewNode ?? dialogFirstNode ?? defaultNode).Right(menuNode).Down(changeViewFirstNode).Up(changeViewLastNode);
            // Traced without dialogs in the riders view, Right forms a ring: menu, search, gender
            // filter, follow-leader, change view, close, back to menu.
            menuNode.Left(closeNode).Right(dialogFirstNode ?? searchNode ?? firstNode).Down(changeViewFirstNode).Up(changeViewLastNode);

            searchNode?.Left(menuNode).Right(genderFilterNode ?? firstNode).Down(changeViewFirstNode).Up(changeViewLastNode);
            genderFilterNode?.Left(searchNode).Right(firstNode).Down(changeViewFirstNode).Up(changeViewLastNode);
            followLeaderNode?.Left(genderFilterNode ?? searchNode).Right(dialogNavigationHolder).Down(changeViewFirstNode).Up(changeViewLastNode);

            // List items get searchNode and menuNode as their surrounding targets.
            NavigationNodesFactory.CreateListNavigation(listItemsNodes, searchNode, menuNode, menuNode, menuNode);

            navigation.Default = menuNode;
            // Called last so the topology reflects every link set above.
            navigation.UpdateTopology();
        }

        (Node, Node) GetDialogNodes()
        {
            // The forward scan finds the first dialog with a main button and the backward scan
            // finds the last; with no such dialog both stay null.
            Node firstNode = null;            

            for (int i = 0; i < dialogsView.GetDialogsCount(); i++)
            {
                var d = dialogsView.GetDialog(i);

                if (d == null || d.MainButton == null) continue;

                firstNode = navigation.Add(d.MainButton.ButtonComponent);

                break;
            }

            Node lastNode = null;

            for (int i = dialogsView.GetDialogsCount() - 1; i >= 0; i--)
            {
                var d = dialogsView.GetDialog(i);

                if (d == null || d.MainButton == null) continue;

                lastNode = navigation.Add(d.MainButton.ButtonComponent);

                break;
            }

            return (firstNode, lastNode);
        }        
        
        (Node, Node, Node, List<Node>, Node, Node) GetContentNodes()
        {
            Node searchNode = null;
            Node genderFilterNode = null;
            Node followLeaderNode = null;

            // Starts as all nulls, so the list nodes stay null when neither view is active.
            var listTuple = (null as List<Node>, default(Node), default(Node));

            // The riders view wins if both report active.
            if (RidersView.Active)
            {   
                searchNode = navigation.Add(RidersView.SearchInputField.InputFieldComponent);
                genderFilterNode = navigation.Add(RidersView.GenderFilterSelectionDropdown.ButtonComponent);
                followLeaderNode = RidersView.FollowLeaderSwitch.Active ? navigation.Add(RidersView.FollowLeaderSwitch.ToggleComponent) : null;

                listTuple = NavigationNodesFactory.GetListNodes(navigation, RidersView.RidersListView);
            }
            else if (SplitsView.Active)
            {               
                // The split dropdown fills the search slot, so the linking code serves both views
                // unchanged.
                searchNode = navigation.Add(SplitsView.SplitSelectionDropdown.ButtonComponent);
                genderFilterNode = navigation.Add(SplitsView.GenderFilterSelectionDropdown.ButtonComponent);

                listTuple = NavigationNodesFactory.GetListNodes(navigation, SplitsView.ResultsListView);
            }

            return (searchNode, genderFilterNode, followLeaderNode, listTuple.Item1, listTuple.Item2, listTuple.Item3);
        }      
    }

}
