/*
 * Shows recommended routes on desktop as a rounded, masked page view with one card per page,
 * previous and next buttons over it, and a page indicator. SetRecommendedRoutes rebuilds every
 * page from the given list and updates the indicator count and the button visibility. Scrolling
 * the page view keeps the indicator's current page in step. LayoutChildren splits the view's
 * height between the page view and the indicator.
 */
using System.Collections.Generic;
using Sydenor.Backend.Route.Recommendation;
using Sydenor.UI.Common;
using PeldaRia.UI;
using PeldaRia.UI.PageView;
using UnityEngine;

namespace Sydenor.UI.Dashboard.RecommendedRoutes
{
    public class RecommendedRoutesViewDesktop : RecommendedRoutesViewBase
    {
        private const string PreviousButtonIcon = "Images/Icons/arrow-left";
        private const string NextButtonIcon = "Images/Icons/arrow-right";

        private UIPageControl pageControl;
        
        public UIPageView PageView { get; private set; }
        public UIButton PreviousButton { get; private set; }
        public UIButton NextButton { get; private set; }
        
        protected override void Initialize()
        {
            base.Initialize();
            
            this.PageView = UIRect.Create<UIPageView>(this.transform, "PageView");
            this.PageView.SetCornerRadius(16);
            this.PageView.MaskChildren = true;
            
            this.PageView.OnValueChanged.AddListener(OnPageViewScroll);
            
            this.pageControl = UIRect.Create<UIPageControl>(this.transform);
            
            this.PreviousButton = UIRect.Create<UIButton>(this.PageView.transform, "PreviousButton");
            this.PreviousButton.AddComponent<MouseOverPointer>();
            this.PreviousButton.BackgroundColor = Colors.Clear;
            this.PreviousButton.Image.Size = new Vector2(24, 48);
            // The button is half again as large as its icon, so 24 x 48 becomes 36 x 72, giving a
            // larger click area.
            this.PreviousButton.Size = this.PreviousButton.Image.Size * 1.5f;
            this.PreviousButton.Image.Sprite = Resources.Load<Sprite>(PreviousButtonIcon);
            this.PreviousButton.Image.Color = Colors.White25;
            this.PreviousButton.CornerRadius = Vector4.one * 10;
            // Both buttons are wired straight to the page view, so paging needs no handler here.
            this.PreviousButton.OnClick.AddListener(this.PageView.ShowPreviousPage);
            
            this.NextButton = UIRect.Create<UIButton>(this.PageView.transform, "NextButton");
            this.NextButton.AddComponent<MouseOverPointer>();
            this.NextButton.BackgroundColor = Colors.Clear;
            this.NextButton.Image.Size = new Vector2(24, 48);
            this.NextButton.Size = this.NextButton.Image.Size * 1.5f;
            this.NextButton.Image.Sprite = Resources.Load<Sprite>(NextButtonIcon);
            this.NextButton.Image.Color = Colors.White25;
            this.NextButton.CornerRadius = Vector4.one * 10;
            this.NextButton.OnClick.AddListener(this.PageView.ShowNextPage);
        }

        public override void SetRecommendedRoutes(List<RouteRecommendationData> routes)
        {
            // Existing pages are cleared first, so each call fully replaces the previous set of
            // cards.
            this.PageView.RemoveAllPages(true);

            for (int i = 0; i < routes.Count; i++)
            {
                RecommendedRouteViewBase recommendedRouteView = CreateAndSetRecommendedRouteView(routes[i]);
                
                // Null comes back for reasons with no card type; those items take no page, so the
                // page count can be lower than routes.Count.
                if (recommendedRouteView != null)
                {
                    this.PageView.AddPage(recommendedRouteView);
                }
            }

            this.pageControl.PageCount = this.PageView.PageCount;
            // With zero or one page there is nothing to page to, so both buttons are hidden.
            var hideButtonsAndPageControl = this.PageView.PageCount <= 1;
            this.PreviousButton.Hidden = hideButtonsAndPageControl;
            this.NextButton.Hidden = hideButtonsAndPageControl;
            
            this.NeedsLayoutChildren = true;
            DataChanged?.Invoke();
        }

        private void OnPageViewScroll(Vector2 v)
        {
            // The scroll vector is ignored; the indicator reads the page view's current page
            // instead.
            this.pageControl.CurrentPage = this.PageView.CurrentPage;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            
            // everything is Width (not Height)
            this.PageView.Width = Width;
            // The page view leaves the bottom 32 units for the indicator: with a Height of 200 it
            // gets 168, and the indicator gets 200 - 168 = 32.
            this.PageView.Height = Height - 32;
            this.PageView.Layout(0.5f, 0, .5f, 0, 0, 0, 0, 0);
            
            this.pageControl.Width = Width;
            // everything below route view
            this.pageControl.Height = Height - this.PageView.Height;
            this.pageControl.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0, this.PageView.Bottom, 0, 0);
            
            this.PreviousButton.Layout(0,.5f, 0, .5f, 10, 0, 0, 0);
            this.NextButton.Layout(1,.5f,1,.5f, 0, 0, 10, 0);
        }
    }
}
