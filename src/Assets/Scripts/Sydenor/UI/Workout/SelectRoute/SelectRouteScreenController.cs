/*
 * Drives the route selection screen: it starts the initial route load, turns a picked route into a
 * published message, and shows an activity indicator while a search or load runs. Its
 * RouteListViewController must be assigned by the screen before Start runs.
 */
using Caliburn.Micro;
using Sydenor.Backend.Route.Info;
using Sydenor.Backend.Route.Messages;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Workout.SelectRoute.Routes;

namespace Sydenor.UI.Workout.SelectRoute
{
  public class SelectRouteScreenController : BaseScreenController
  {
    private SelectRouteScreen screen;
    /// <summary>
    /// Tracked separately so that one operation finishing does not hide the indicator while the
    /// other is still running.
    /// </summary>
    private bool isSearchingRoutes;
    private bool isLoadingRoutes;

    public RoutesListViewController RouteListViewController { get; set; }

    protected override void Awake()
    {
      base.Awake();
      this.screen = this.GetScreen<SelectRouteScreen>();
    }

    protected override void Start()
    {
      base.Start();
      this.LoadRoutes();
    }

    /// <summary>
    /// Dereferences RouteListViewController, so it depends on the screen's Initialize having set
    /// it.
    /// </summary>
    public void LoadRoutes() => this.RouteListViewController.LoadRoutes();

    public void SelectRoute(RouteInfoData route)
    {
      // The message is published on the UI thread with the WorkoutRoute context, then the screen
      // closes.
      this.messenger.PublishOnUIThread(new RouteSelectedMessage(route.Id, route, RouteSelectionContext.WorkoutRoute));
      this.screen.Close();
    }

    public void OnSearchRoutesStarted()
    {
      this.isSearchingRoutes = true;
      this.CheckLoadingIndicator();
    }

    public void OnSearchRoutesFinished()
    {
      this.isSearchingRoutes = false;
      this.CheckLoadingIndicator();
    }

    public void OnLoadRoutesStarted()
    {
      this.isLoadingRoutes = true;
      this.CheckLoadingIndicator();
    }

    public void OnLoadRoutesFinished()
    {
      this.isLoadingRoutes = false;
      this.CheckLoadingIndicator();
    }

    /// <summary>
    /// Shows the indicator while either flag is set and hides it only when both are clear.
    /// </summary>
    private void CheckLoadingIndicator()
    {
      if (this.isSearchingRoutes || this.isLoadingRoutes)
        this.screen.ShowActivityIndicator();
      else
        this.screen.HideActivityIndicator();
    }
  }
}
