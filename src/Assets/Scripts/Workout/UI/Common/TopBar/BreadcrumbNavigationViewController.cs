/*
 * Connects the breadcrumb view to the scene's screens controller. On Start it passes the current
 * screen list to the view and forces an immediate layout, and NavigateTo pops the stack back to a
 * chosen screen.
 */
using System.Linq;
using PeldaRia.UI;
using PeldaRia.UI.Controller;
using Sydenor.UI.Common.Screens;
using UnityEngine;

namespace Sydenor.UI.Workout.Common.TopBar
{
    public class BreadcrumbNavigationViewController: BaseViewController
    {
        private ScreensController screensController;
        private BreadcrumbNavigationView view;

        protected override void Awake()
        {
            base.Awake();
            view = GetComponent<BreadcrumbNavigationView>();
            // Takes the first ScreensController found in the scene; Start and NavigateTo both rely
            // on it.
            screensController = FindObjectOfType<ScreensController>();
        }

        protected override void Start()
        {
            base.Start();

            view.CreateNavigation(screensController.Screens.Select(s => (BaseScreen) s));
            // Flagging and then laying out at once places the new items in the same frame.
            view.NeedsLayoutChildren = true;
            view.LayoutChildrenIfNeeded();
        }

        public void NavigateTo(UIScreen screen)
        {
            screensController.PopTo(screen);
        }
    }
}
