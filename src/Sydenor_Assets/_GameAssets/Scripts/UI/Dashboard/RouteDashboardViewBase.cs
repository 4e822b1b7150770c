/*
 * Shared base of the desktop and mobile route dashboards. It holds the child views, creates the
 * training-mode toggle bar and the start button, and attaches the RouteDashboardViewController
 * that drives it. Subclasses create the route detail, challenges and recommended routes views, and
 * the controller sends route, rider count and user data back through the Set methods. The sport
 * profile in the user settings decides which children are shown, the label of the second toggle
 * item and which virtual partners view type is built.
 */
using System;
using Sydenor.UI.Dashboard.Challenge;
using Sydenor.UI.Dashboard.RecommendedRoutes;
using Sydenor.UI.Dashboard.RouteDetail;
using Sydenor.UI.Dashboard.VirtualPartners;
using PeldaRia.UI;
using PeldaRia.UI.ToggleBar;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.UI;

namespace Sydenor.UI.Dashboard {
    public class RouteDashboardViewBase : UIView {

        /// <summary>
        /// Index of the second toggle bar item, the time trial or timed run entry created in
        /// Initialize.
        /// </summary>
        public const int RaceModeIndex = 1;
        
        public RouteDetailViewDesktop RouteDetailView { get; protected set; }
        public VirtualPartnersViewBase VirtualPartnersView { get; protected set; }
        public ChallengesViewBase ChallengesView { get; protected set; }
        public RecommendedRoutesViewBase RecommendedRoutesView { get; protected set; }
        public UIToggleBar TrainingModeToggleBar { get; protected set; }
        public UIButton StartButton { get; protected set; }
        public RouteDashboardViewController Controller { get; private set; }
        
        protected override void Awake () {
            base.Awake();
            // The controller is attached when the view awakes; subclass Initialize methods write
            // to it.
            Controller = this.AddComponent<RouteDashboardViewController>();
        }

        protected override void Initialize() {
            base.Initialize();

            RaycastTarget = false;

            // The order of the items sets their indices: 0 is training and 1 (RaceModeIndex) is
            // time trial, which UpdateView relabels for each profile.
            TrainingModeToggleBar = Factories.ToggleBarFactory.Create(transform, new []{
                I18n.Dashboard.Get("trainingTypeTraining"), I18n.Dashboard.Get("trainingTypeTimeTrial")
            });
            TrainingModeToggleBar.name = "TrainingModeToggleBar";

            StartButton = Factories.ButtonFactory.CreateGreen(transform, I18n.Dashboard.Get("startButton"));
            StartButton.MinWidth = 200f;
            StartButton.MaxWidth = 400f;
            StartButton.LeftInset = 35f;
            StartButton.RightInset = 35f;
            StartButton.name = "StartButton";
        }

        public virtual void UpdateView() {
            // Cycling shows challenges and recommended routes. Running hides both and renames the
            // race item to timed run. Any other profile throws.
            switch (Controller.CurrentSportProfile) {
                case Backend.User.Settings.SportProfile.Cycling:
                    ChallengesView.Active = true;
                    RecommendedRoutesView.Active = true;
                    (TrainingModeToggleBar.GetItem(RaceModeIndex) as UIToggleBarTextItem).Text = I18n.Dashboard.Get("trainingTypeTimeTrial");
                    break;
                case Backend.User.Settings.SportProfile.Running:
                    ChallengesView.Active = false;
                    RecommendedRoutesView.Active = false;
                    (TrainingModeToggleBar.GetItem(RaceModeIndex) as UIToggleBarTextItem).Text = I18n.Dashboard.Get("trainingTypeTimedRun");
                    break;
                default:
                    throw new ArgumentOutOfRangeException("CurrentSportProfile");
            }
            NeedsLayoutChildren = true;
        }

        public virtual void CreateVirtualPartnersView() {
            // The previous view is destroyed before a new one is built, so a profile switch
            // replaces the old view instead of adding a second one.
            if (VirtualPartnersView != null) {
                Destroy(VirtualPartnersView.gameObject);
            }
            switch (Controller.CurrentSportProfile) {
                case Backend.User.Settings.SportProfile.Cycling:
                    VirtualPartnersView = UIRect.Create<VirtualPartnersViewCycling>(transform);
                    break;
                case Backend.User.Settings.SportProfile.Running:
                    VirtualPartnersView = UIRect.Create<VirtualPartnersViewRunning>(transform);
                    break;
                default:
                    throw new ArgumentOutOfRangeException("CurrentSportProfile");
            }
            VirtualPartnersView.Size = new Vector2(447f, 207f);
            NeedsLayoutChildren = true;
        }

        protected override void LayoutChildren() {
            base.LayoutChildren();
            StartButton.SetPreferredWidth();
            StartButton.Layout(0.5f, 1f, 0.5f, 1f, 0f, 0f, 0f, 10f);
            DashboardScreenBase dashboardScreen = GetComponentInParent<DashboardScreenBase>();
            // When the workout button is shown, the start button's right edge is kept 20 units
            // left of it. For example, a workout button whose left edge is at 800 limits the start
            // button's right edge to 780.
            if (dashboardScreen && dashboardScreen.WorkoutButton && dashboardScreen.WorkoutButton.Active) {
                if (StartButton.Right > dashboardScreen.WorkoutButton.Left - 20) {
                    StartButton.Right = dashboardScreen.WorkoutButton.Left - 20;
                }
            }
        }

        public void SetRouteDetailWaitingIndicator(bool waiting) {
            RouteDetailView.SetWaitingIndicator(waiting);
        }

        public void SetVirtualPartnersCount(int vpCount, int lrCount) {
            VirtualPartnersView.SetRidersCount(lrCount, vpCount);
        }

        public void SetUserData(Backend.User.UserData userData) {
            VirtualPartnersView.SetGender(userData.Gender);
        }
    }
}
