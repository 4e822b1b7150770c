/*
 * Apple TV variant of the desktop events dashboard. Initialize removes the create-event button and
 * adds an informational label, which LayoutChildren places under the list pager.
 * CheckPagerNavigation pages through the lists with the remote, but only while the invisible title
 * button has navigation focus.
 */
using UnityEngine;
using PeldaRia.UI;
using UnityEngine.UI;
using Sydenor.UI.Factories;

namespace Sydenor.UI.Dashboard.Event
{
    public class OnlineRacesDashboardViewAppleTv : EventsDashboardViewDesktop
    {
        public UILabel CreateEventInfoLabel { get; private set; }
        protected override void Initialize()
        {
            base.Initialize();

            // Unity's Destroy removes the button's whole GameObject, not just the component.
            Destroy(CreateEventButton.gameObject);

            CreateEventInfoLabel = LabelFactory.Create(transform, 16, Fonts.WorkSansBlack);
            CreateEventInfoLabel.Text = I18n.Dashboard.Get("tvOsEventCreateEventLabelText");
        }

        protected override void CheckPagerNavigation()
        {
            // Paging works only while navigation focus is on the invisible title button. The
            // controller's View has to be a DashboardScreenAppleTv, because the "as" cast is
            // dereferenced directly.
            if ((Controller.DashboardController.View as DashboardScreenAppleTv).Navigation.Selected?.Rect == TitleInvisibleButton)
            {
                // Horizontal input turns at most one page per 0.5 seconds: a negative axis goes
                // back a page and a positive axis goes forward.
                if (Time.time - lastInputTime > 0.5f)
                {
                    if (Input.GetAxis("Horizontal") < 0)
                    {
                        lastInputTime = Time.time;
                        ShowPreviousPage();
                    }
                    if (Input.GetAxis("Horizontal") > 0)
                    {
                        lastInputTime = Time.time;
                        ShowNextPage();
                    }
                }

                // Submit advances a page regardless of the 0.5-second throttle, and it also
                // restarts that throttle.
                if (Input.GetButtonDown("Submit"))
                {
                    ShowNextPage(true);
                    lastInputTime = Time.time;
                }
            }
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            CreateEventInfoLabel.Width = ListsPageView.Width;
            CreateEventInfoLabel.Height = 30;
            CreateEventInfoLabel.Center = ListsPageView.Center;
            // The label matches the pager's width and is centred on it horizontally. Because Top
            // is set after Center, it replaces the vertical centring and puts the label 10 units
            // below the pager.
            CreateEventInfoLabel.Top = ListsPageView.Bottom + 10;
        }
    }
}
