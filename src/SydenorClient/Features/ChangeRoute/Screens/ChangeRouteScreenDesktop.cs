/*
 * Adds directional focus navigation to the desktop screen by building a graph of nodes over the
 * title buttons, search bar, category list, filter buttons and visible route buttons.
 * UpdateNavigation clears the whole graph and rebuilds it. It runs after Initialize, in Start,
 * after each search toggle, and whenever the visible categories, category data or visible routes
 * change. Nodes exist only for controls currently in use: the default filter button only when it
 * is active, and the search input and cancel button only while search is open. Links fall back to
 * other nodes when those are null.
 */
using System.Collections.Generic;
using System.Linq;
using Sydenor.UI.ChangeRoute.Routes;
using Sydenor.UI.Common.Navigation;
using UnityEngine;

namespace Sydenor.UI.ChangeRoute
{
	public class ChangeRouteScreenDesktop : ChangeRouteScreenBase
	{
	    private UINavigation navigation;
	    
	    protected override RoutesListViewBase GetRouteListView()
	    {
	        return Create<RoutesListViewDesktop>(transform, "RouteListView");
	    }

	    protected override void Start()
	    {
	        base.Start();
	        
	        UpdateNavigation();
	    }

	    protected override void Initialize()
	    {
	        base.Initialize();
	        
	        // Scrolling or a data change alters which list items have nodes, so each of these
	        // events rebuilds the graph.
	        categoriesView.ListView.OnVisibleItemsChanged.AddListener(UpdateNavigation);
	        categoriesView.DataChanged = UpdateNavigation;

	        RouteListView.OnVisibleItemsChanged.AddListener(UpdateNavigation);
	                
	        // Created after base.Initialize because the graph refers to the views it creates.
	        navigation = this.AddComponent<UINavigation>();
            navigation.AnimateTransition = false;
            UpdateNavigation();
	    }

	    protected override void ToggleSearch(string inputString = null)
	    {
	        base.ToggleSearch(inputString);

	        // Toggling search adds or removes the search nodes and redirects the links that point
	        // to them.
	        UpdateNavigation();
	    }

	    protected void UpdateNavigation()
	    {
	        navigation.Clear();

	        var (titleCloseNode, titleSearchNode) = GetTitleNodes();
	        
	        var (filterDefaultNode, filterAlphabeticalNode, filterDistanceNode, filterRatingNode, filterAvgGradeNode, filterMaxGradeNode, filterAscendingNode, filterDescendingNode) = GetFilterNodes();

	        var (searchInput, searchCancel) = GetSearchNodes();

	        var (categoriesNodes, categoriesFirstNode, categoriesLastNode) = NavigationNodesFactory.GetListNodes(navigation, categoriesView.ListView);

	        var routesNodes = new List<Node>();
	        
	        // Only route views that are not hidden get a node, so routesNodes indices can skip
	        // hidden views within a row.
	        foreach (RouteViewsListViewItem view in RouteListView.VisibleItems)
	        {
	            for (var i = 0; i < view.Count; i ++)
	            {
	                var routeView = view.Get(i);
	                
	                if (!routeView.Hidden)
	                {
	                    routesNodes.Add(navigation.Add(routeView.ButtonComponent));
	                }
	            }
            }

	        var routesFirstNode = routesNodes.FirstOrDefault();
	        var routesLastNode = routesNodes.LastOrDefault();
	        
	        // Down from the title leads into the search bar while searching, and otherwise to the
	        // first category.
	        titleCloseNode.Left(titleSearchNode).Down(searchView.Active ? searchCancel : categoriesFirstNode);
	        titleSearchNode.Right(titleCloseNode).Down(searchView.Active ? searchInput : categoriesFirstNode);
	        
	        if (searchInput)
	        {
	            searchInput.Up(titleSearchNode).Down(filterDefaultNode ?? filterAlphabeticalNode).Right(searchCancel);
	            searchCancel.Left(searchInput).Up(titleCloseNode).Down(filterDescendingNode);
	        }

	        // Every filter button links up to this same node and down to the first route.
	        var filterUpNode = searchView.Active ? searchInput : categoriesFirstNode;
	        
	        // The default button's node is null when the button is inactive; the null-conditional
	        // skips its links, and the alphabetical node receives it as its Left neighbour.
	        filterDefaultNode?.Right(filterAlphabeticalNode)
	            .Up(filterUpNode)
	            .Down(routesFirstNode);
	        
	        filterAlphabeticalNode.Right(filterDistanceNode)
	            .Up(filterUpNode)
	            .Down(routesFirstNode)
	            .Left(filterDefaultNode);
	        
	        filterDistanceNode.Left(filterAlphabeticalNode)
	            .Right(filterRatingNode)
	            .Up(filterUpNode)
	            .Down(routesFirstNode);	        
	        
	        filterRatingNode.Left(filterDistanceNode)
	            .Right(filterAvgGradeNode)
	            .Up(filterUpNode)
	            .Down(routesFirstNode);	        
	        
	        filterAvgGradeNode.Left(filterRatingNode)
	            .Right(filterMaxGradeNode)
	            .Up(filterUpNode)
	            .Down(routesFirstNode);	        
	        
	        filterMaxGradeNode.Left(filterAvgGradeNode)
	            .Right(filterAscendingNode)
	            .Up(filterUpNode)
	            .Down(routesFirstNode);	        
	        
	        filterMaxGradeNode.Left(filterAvgGradeNode)
	            .Right(filterAscendingNode)
	            .Up(filterUpNode)
	            .Down(routesFirstNode);	        
	        
	        filterAscendingNode.Left(filterMaxGradeNode)
	            .Right(filterDescendingNode)
	            .Up(filterUpNode)
	            .Down(routesFirstNode);	        
	        
	        filterDescendingNode.Left(filterAscendingNode)
	            .Up(filterUpNode)
	            .Down(routesFirstNode);

	        NavigationNodesFactory.CreateHorizontalListNavigation(categoriesNodes, filterAlphabeticalNode, titleCloseNode);

	        // Routes are linked as a grid in reading order: i / columns is the row and i % columns
	        // the column, with the row count taken from the visible list items.
	        var columns = RouteListView.GetColumnCount();
	        var rows = RouteListView.VisibleItems.Length;
	        
	        for(var i = 0; i < routesNodes.Count; i++)
	        {
	            var row = i / columns;
	            var column = i % columns;

	            var routeLeftNode = column > 0 ? routesNodes[i - 1] : null;
	            var routeRightNode = column < columns - 1 && i + 1 < routesNodes.Count ? routesNodes[i + 1] : null;
	            var routeTopNode = row > 0 ? routesNodes[i - columns] : filterDefaultNode ?? filterAlphabeticalNode;
	            // With 3 columns, 7 nodes and 3 rows, node 4 (row 1, column 1) gets left 3, right
	            // 5 and up 1. Its down link is the last node, 6, because index 7 does not exist.
	            // Node 6 (row 2) has no right or down link. Row 0 nodes go up to the filter bar.
	            var routeBottomNode = row < rows - 1 ? (i + columns < routesNodes.Count ? routesNodes[i + columns] : routesLastNode) : null;
	            
	            routesNodes[i]
	                .Left(routeLeftNode)
	                .Up(routeTopNode)
	                .Right(routeRightNode)
	                .Down(routeBottomNode);
	        }

	        // Focus starts on the title's close button.
	        navigation.Default = titleCloseNode;

	        // Applied only after every link has been set.
	        navigation.UpdateTopology();
	    }

	    private (Node filterDefaultNode, Node filterAlphabeticalNode, Node filterDistanceNode, Node filterRatingNode, Node filterAvgGradeNode, Node filterMaxGradeNode, Node filterAscendingNode, Node filterDescendingNode) GetFilterNodes()
	    {
	        // Null when the default button is inactive, which leaves it out of the graph.
	        var filterDefaultNode = !filterView.DefaultButton.Active ? null : navigation.Add(filterView.DefaultButton.ButtonComponent);
	        var filterAlphabeticalNode = navigation.Add(filterView.AlphabeticalButton.ButtonComponent);
	        var filterDistanceNode = navigation.Add(filterView.DistanceButton.ButtonComponent);
	        var filterRatingNode = navigation.Add(filterView.RatingButton.ButtonComponent);
	        var filterAvgGradeNode = navigation.Add(filterView.AvgGradeButton.ButtonComponent);
	        var filterMaxGradeNode = navigation.Add(filterView.MaxGradeButton.ButtonComponent);
	        var filterAscendingNode = navigation.Add(filterView.SortAscendingButton.ButtonComponent);
	        var filterDescendingNode = navigation.Add(filterView.SortDescendingButton.ButtonComponent);

	        return (filterDefaultNode, filterAlphabeticalNode, filterDistanceNode, filterRatingNode, filterAvgGradeNode, filterMaxGradeNode, filterAscendingNode, filterDescendingNode);
	    }
        
	    private (Node searchInput, Node searchCancel) GetSearchNodes()
	    {
	        // Search nodes are added only while the search bar is active; otherwise both are null.
	        if (searchView.Active)
	        {
	            var searchInput = navigation.Add(searchView.InputField.InputFieldComponent);
	            var searchCancel = navigation.Add(searchView.CancelButton.ButtonComponent);
	            
	            return (searchInput, searchCancel);
	        }
	        
	        return (null, null);
	    }

	    private (Node titleCloseNode, Node titleSearchNode) GetTitleNodes()
	    {
	        var titleCloseNode = navigation.Add(titleView.CloseButton.ButtonComponent);
	        var titleSearchNode = navigation.Add(searchButton.ButtonComponent);
	        
	        return (titleCloseNode, titleSearchNode);
	    }
    }
}
