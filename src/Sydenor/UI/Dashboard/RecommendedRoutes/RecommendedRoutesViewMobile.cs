using System.Collections;
using System.Collections.Generic;
using Sydenor.Backend.Route.Recommendation;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Dashboard.RecommendedRoutes
{
    /// <summary>
    /// Mobile variant: cards in a horizontal row. The row is sized by the layout group and
    /// ContentSizeFitter.
    /// </summary>
    public class RecommendedRoutesViewMobile : RecommendedRoutesViewBase
    {
        protected override void Initialize()
        {
            base.Initialize();
            
            var hlg = this.AddComponent<HorizontalLayoutGroup>();
            hlg.spacing = 40;
            // The group only positions children. Card sizes come from the fixed size set on each
            // card.
            hlg.childControlWidth = false;
            hlg.childControlHeight = false;
            hlg.childForceExpandWidth = false;
            hlg.childForceExpandHeight = false;
            // ContentSizeFitter on this view
            var csf = this.AddComponent<ContentSizeFitter>();
            // vertical size is set by horizontal layout group based on item with max height
            csf.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
            // width is the preferred one of HorizontalLayoutGroup, all its children laid out horizontally
            csf.horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
        }
        
        public override void SetRecommendedRoutes(List<RouteRecommendationData> routes)
        {
            // The rebuild spans several frames, so DataChanged fires after this call returns.
            StartCoroutine(ClearAndAddRecommendedRoutes(routes));
        }
        
        private IEnumerator ClearAndAddRecommendedRoutes(List<RouteRecommendationData> routes)
        {
            // IMPORTANT: to avoid bugs when one frame we want to destroy some items and the next we add items
            while (this.transform.childCount > 0)
            {
                // Destroy takes effect at the end of the frame. Without the yield, childCount
                // would never drop and the loop would not end. One child is removed per frame,
                // always at index 0.
                Destroy(transform.GetChild(0).gameObject);
                // have to wait for Layout Group to process the RemoveComponent, so that layout works correctly
                yield return null;
            }
            
            for (int i = 0; i < routes.Count; i++)
            {
                RecommendedRouteViewBase recommendedRouteView = CreateAndSetRecommendedRouteView(routes[i]);
                // child of this component :P
                recommendedRouteView.Parent = this.transform;
                // Fixed size, since the layout group neither controls nor expands child size.
                recommendedRouteView.Size = new Vector2(447, 249);
                recommendedRouteView.SetCornerRadius(16);

            }
            
            NeedsLayoutChildren = true;
            DataChanged?.Invoke();
        }
    }
}
