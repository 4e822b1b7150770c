/*
 * Screen that lists routes for choosing a workout route. It creates its list view and hooks the
 * list's callbacks into a SelectRouteScreenController. The controller is added in Awake so it
 * exists before Initialize wires its methods as delegates. The list view's controller is then
 * handed to the screen controller, which uses it to start loading. The list fills the area below
 * the top bar.
 */
using Sydenor.Backend.Route.Info;
using Sydenor.Backend.Route.Messages;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Workout.Common;
using Sydenor.UI.Workout.SelectRoute.Routes;
using PeldaRia.UI;
using System;
using UnityEngine;

namespace Sydenor.UI.Workout.SelectRoute
{
  public class SelectRouteScreen : BaseWorkoutScreen
  {
    private SelectRouteScreenController controller;
    /// <summary>
    /// Not invoked in this class.
    /// </summary>
    public Action<RouteInfoData> RouteSelected;

    public RoutesListView RouteListView { get; private set; }

    public override string DisplayName => I18n.Workout.Get("workoutsSelectRouteLabel").ToUpper();

    protected override void Awake()
    {
      base.Awake();
      this.controller = this.AddComponent<SelectRouteScreenController>();
    }

    protected override void Initialize()
    {
      base.Initialize();
      this.CloseOnEscape = true;
      this.RouteListView = UIRect.Create<RoutesListView>(this.transform, "RouteListView");
      this.RouteListView.CloseButtonClicked = new Action(this.Close);
      // Selection state is off; a picked route goes straight to RouteSelected.
      this.RouteListView.AllowsSelection = false;
      // The screen controller publishes the chosen route and closes the screen.
      this.RouteListView.RouteSelected = new Action<RouteInfoData>(this.controller.SelectRoute);
      // The search and load start and finish callbacks let the screen controller drive the
      // activity indicator.
      this.RouteListView.Controller.SearchRoutesStarted = new Action(this.controller.OnSearchRoutesStarted);
      this.RouteListView.Controller.SearchRoutesFinnished = new Action(this.controller.OnSearchRoutesFinished);
      this.RouteListView.Controller.LoadRoutesStarted = new Action(this.controller.OnLoadRoutesStarted);
      this.RouteListView.Controller.LoadRoutesFinished = new Action(this.controller.OnLoadRoutesFinished);
      // The list's vertical scroll bar object is destroyed, so the list is shown without one.
      UnityEngine.Object.Destroy(this.RouteListView.VerticalScrollBar.gameObject);
      this.controller.RouteListViewController = this.RouteListView.Controller;
    }

    protected override void LayoutChildren()
    {
      base.LayoutChildren();
      // The height is what remains under the top bar, so the list and the top bar do not overlap.
      this.RouteListView.Size = new Vector2(this.Width, this.Height - this.topBar.Bottom);
      this.RouteListView.Content.Width = this.Width;
      this.RouteListView.Layout(0.5f, 0.0f, 0.5f, 0.0f, 0.0f, this.topBar.Bottom);
    }
  }
}
