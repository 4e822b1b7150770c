/*
 * Builds the shared route-change screen: a title bar with a search toggle and close button, a
 * category strip, a search bar in the same slot, a sort filter bar, and a route list that each
 * subclass supplies. Awake creates the ChangeRouteScreenController. Initialize then creates the
 * child views, binds their callbacks to controller methods, and only at the end hands the category
 * and route-list view controllers to it. ToggleSearch swaps the category strip for the search bar
 * and back, and reloads or searches routes to match. LayoutChildren stacks the views vertically
 * under the title.
 */
using System.Collections;
using PeldaRia.UI;
using Sydenor.UI.ChangeRoute.Categories;
using Sydenor.UI.ChangeRoute.Filter;
using Sydenor.UI.ChangeRoute.Routes;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Common.Title;
using Sydenor.UI.Factories;
using UnityEngine;

namespace Sydenor.UI.ChangeRoute
{
	public abstract class ChangeRouteScreenBase : ScreenWithBackground
	{
	    private const string SearchButtonIconPath = "Images/Icons/search";

	    private ChangeRouteScreenController controller;

	    protected UIButton searchButton;

	    /// <summary>
	    /// Gap in pixels between the category/search row, the filter bar and the route list, and
	    /// again below the list; subclasses can override it.
	    /// </summary>
	    protected virtual int VerticalSpace { get; } = 36;
	    
	    protected CategoriesView categoriesView;
	    
	    protected TitleViewBase titleView;
	    
	    protected FilterView filterView;
	    protected SearchView searchView;
	    
	    public RoutesListViewBase RouteListView { get; private set; }

	    /// <summary>
	    /// Called once from Initialize, after the title, categories, search and filter views exist.
	    /// </summary>
	    protected abstract RoutesListViewBase GetRouteListView();

	    protected override void Awake()
	    {
	        base.Awake();
	        
	        // Added in Awake so the controller exists before Initialize binds view callbacks to
	        // its methods.
	        controller = this.AddComponent<ChangeRouteScreenController>();
	        
	    }

	    protected override void Initialize()
	    {
	        base.Initialize();

	        CloseOnEscape = true;

	        searchButton = ButtonFactory.Create(transform, null, Resources.Load<Sprite>(SearchButtonIconPath), ButtonSize.Plain, ButtonStyle.Round);
	        searchButton.name = "searchButton";
	        searchButton.AddComponent<MouseOverPointer>();
	        searchButton.Size = new Vector2(48, 48);
	        searchButton.Image.Size = new Vector2(34, 34);
	        searchButton.Image.Sprite = Resources.Load<Sprite>(SearchButtonIconPath);
	        searchButton.BackgroundColor = Colors.Clear;
	        searchButton.OnClick.AddListener(() => ToggleSearch());

	        titleView = Create<TitleViewDesktop>(transform, "titleView");
	        titleView.SetTitle(I18n.Route.Get("changeRouteTitle"));
	        titleView.AddLeftSideContent(searchButton);
	        // Closing from the title bar sends the collected analytics first, as SelectRoute in
	        // the controller also does.
	        titleView.CloseButtonAction = () =>
	        {
	            controller.Analytics.Send();
	                
	            Close();
	        };
	        
	        categoriesView = Create<CategoriesView>(transform, "categoriesView");
	        categoriesView.CategorySelected = OnCategorySelected;
	        
	        searchView = Create<SearchView>(transform, "searchView");
	        searchView.ValueChanged = controller.SearchRoutes;
	        searchView.CancelClicked = () => ToggleSearch();
	        searchView.Hidden = true;
	        
	        filterView = Create<FilterView>(transform, "filterView");
	        filterView.OrderAction = controller.ChangeRouteOrder;
	        filterView.OrderTypeAction = controller.ChangeRouteOrderType;

	        RouteListView = GetRouteListView();
	        RouteListView.AllowsSelection = false;
	        RouteListView.RouteSelected = controller.SelectRoute;

	        // The controller reads the selected category and loads routes through these, so they
	        // can only be assigned once both views have been created.
	        controller.CategoriesController = categoriesView.Controller;
	        controller.RouteListController = RouteListView.Controller;
            controller.RouteListController.FindRoutesFinishedAction = controller.SearchRoutesFinished;
	    }

	    protected virtual void OnCategorySelected(int categoryId)
	    {
	        // An id of -1 makes the controller select the first category, which also loads its
	        // routes. Any other id loads routes for the controller's SelectedCategoryId, not for
	        // the id passed in.
	        if (categoryId == -1)
	        {
	            controller.SelectFirstCategory();
            }
	        else
	        {
	            controller.LoadRoutes();
            }
	    }

	    protected virtual void ToggleSearch(string inputString = null)
	    {
	        // active is the state before the toggle. When true, search is closing: the button
	        // turns white, the category strip returns and routes reload for the selected category.
	        // When false, search opens: the button turns yellow and the strip hides.
	        var active = searchView.Active;
	        
	        searchButton.Image.Color = active ? Colors.White : Colors.Yellow;
	        searchView.Active = !active;
	        categoriesView.Active = active;

	        if (active)
	        {
	            controller.LoadRoutes();
            }
	        else
	        {
	            searchView.InputField.ActivateInputField();

	            // The list is cleared and searched with the field's current text right away; an
	            // optional preset string is written one frame later by the coroutine.
	            if (!string.IsNullOrEmpty(inputString))
	            {
	                StartCoroutine(SetSearchInputTextInNextFrame(inputString));
	            }
	            controller.ClearRoutes();
	            controller.SearchRoutes(searchView.Text);
	        }
	        
	        filterView.ToggleSearch(searchView.Active);
        }

	    /// <summary>
	    /// Waits one frame, then writes the text and puts the caret after its last character.
	    /// </summary>
	    private IEnumerator SetSearchInputTextInNextFrame(string input)
	    {
	        yield return null;
	        searchView.InputField.Text = input;
	        searchView.InputField.InputFieldComponent.caretPosition = input.Length;
	    }

	    protected override void LayoutChildren()
	    {
	        base.LayoutChildren();

	        // Leaves 110 px of horizontal margin, so Width 1000 gives 890-wide content. Categories
	        // and search share the same rect under the title, because ToggleSearch shows only one
	        // of them.
	        var contentWidth = Width - 110;
	        
	        categoriesView.Size = new Vector2(contentWidth, titleView.Height);
	        categoriesView.Top = titleView.Bottom;
	        categoriesView.CenterX = 0.5f * Width;

	        searchView.Size = new Vector2(contentWidth, titleView.Height);
	        searchView.Top = titleView.Bottom;
	        searchView.CenterX = 0.5f * Width;

	        filterView.Size = new Vector2(contentWidth, 44);
	        filterView.Top = categoriesView.Bottom + VerticalSpace;
	        filterView.CenterX = CenterX - 20;

	        // Fills the space left below the filter bar, minus one gap above the list and one
	        // below it. With Height 800, filter bottom 200 and gap 36, the height is 528, so the
	        // list spans 236 to 764.
	        var listHeight = Height - filterView.Bottom - (2*VerticalSpace);
	        
	        RouteListView.Size = new Vector2(contentWidth, listHeight);
	        RouteListView.Top = filterView.Bottom + VerticalSpace;
	        RouteListView.CenterX = 0.5f * Width;
	    }
	}
}
