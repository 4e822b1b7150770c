/*
 * A recommended-route card for online recommendations that shows how many riders are live on the
 * route. Initialize adds a large number label and a localized caption beneath it. SetLiveRiders
 * writes the count as plain integer text, and LayoutChildren places the number and then centres
 * the caption 10 units below it.
 */
using Sydenor.UI.Factories;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Dashboard.RecommendedRoutes
{
    public class RecommendedRouteViewOnline : RecommendedRouteViewBase
    {
        private UILabel liveRidersValueLabel;
        private UILabel liveRidersLabel;

        protected override void Initialize()
        {
            base.Initialize();

            this.liveRidersValueLabel = LabelFactory.Create(this.transform, 36);
            this.liveRidersValueLabel.name = "liveRidersValueLabel";
            this.liveRidersValueLabel.Size = new Vector2(80f, 40);
            this.liveRidersValueLabel.Color = Colors.White;
            // Best fit lets large counts shrink below 36 points so they stay within the 80-wide
            // label.
            this.liveRidersValueLabel.ResizeTextForBestFit = true;
            this.liveRidersValueLabel.ResizeTextMaxSize = 36;
            this.liveRidersValueLabel.Alignment = TextAnchor.MiddleCenter;
            
            this.liveRidersLabel = LabelFactory.Create(this.transform, 19);
            this.liveRidersLabel.name = "liveRidersLabel";
            this.liveRidersLabel.Size = new Vector2(100, 20);
            this.liveRidersLabel.Color = Colors.LightGray;
            this.liveRidersLabel.Alignment = TextAnchor.MiddleCenter;
            this.liveRidersLabel.Text = Sydenor.I18n.Dashboard.Get("recommendedRouteLiveRidersLabel");
        }

        public void SetLiveRiders(int liveRiders)
        {
            this.liveRidersValueLabel.Text = liveRiders.ToString();
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            
            this.liveRidersValueLabel.Layout(0f, 0.5f, 0f, 0.5f, 59f, 0, 0, 30);
            // The caption follows the number label's final position, so it must be set after the
            // Layout call above.
            this.liveRidersLabel.CenterX = this.liveRidersValueLabel.CenterX;
            this.liveRidersLabel.Top = this.liveRidersValueLabel.Bottom + 10;
        }
    }
}
