/*
 * Adds a lap-count label, an icon with a number, to route detail views. The base class creates the
 * label, shows it only when there is more than one lap and places it at a fixed spot. The mobile
 * subclass removes the route length and climb element and moves the lap label to the right of
 * whichever record labels are visible.
 */
using PeldaRia.UI;
using Sydenor.UI.Factories;
using UnityEngine;

namespace Sydenor.UI.Dashboard.Event
{
    public class OnlineRaceRouteDetailViewBase : RouteDetailViewBase
    {
        private const string MultiLapIcon = "Images/Icons/icon-multilap";
        
        protected UIImageLabel lapsLabel;
        
        protected override void Initialize()
        {
            base.Initialize();
            
            lapsLabel = ImageLabelFactory.Create(transform, Resources.Load<Sprite>(MultiLapIcon), null, fontSize: 19, typeFace: FontTypeFace.Proportional);
            lapsLabel.Image.Size = new Vector2(16, 16);
            lapsLabel.name = "lapsLabel";
        }
        
        public void SetLaps(int laps)
        {
            // The text is always updated, but the label stays hidden for 0 or 1 laps. TrimSize
            // runs after the text is set so the label fits the new number.
            lapsLabel.Text = laps.ToString();
            lapsLabel.Active = laps > 1;
            lapsLabel.TrimSize();
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            lapsLabel.Left = 23f;
            lapsLabel.Top = 135f;
        }
    }

    public class OnlineRaceRouteDetailViewMobile : OnlineRaceRouteDetailViewBase
    {
        protected override void Initialize()
        {
            base.Initialize();
            Destroy(routeLengthClimb.gameObject);
        }
        
        protected override void LayoutChildren()
        {
            // The base layout sets Left 23 and Top 135 first; the values below overwrite them.
            base.LayoutChildren();

            routeInfo.Height = 60;
            routeInfo.Layout(0, 0, 0, 0, 20, 16, 0, 0);
            routeVideo.Layout(0, 1, 0, 1, 20, 0, 0, 20);

            // Left is 260 when both record labels are shown, 140 when one is shown and 20 when
            // neither is, so the lap label sits after the visible records.
            if (routePersonalRecordLabel.Active && routeRecordLabel.Active) {
                lapsLabel.Left = 260f;
            }else if (routePersonalRecordLabel.Active || routeRecordLabel.Active) {
                lapsLabel.Left = 140f;
            }else {
                lapsLabel.Left = 20f;
            }
            
            lapsLabel.Top = 56f;
        }
    }
}
