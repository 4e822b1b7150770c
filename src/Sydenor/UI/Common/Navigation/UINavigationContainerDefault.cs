using PeldaRia.UI;

namespace Sydenor.UI.Common.Navigation
{
    /// <summary>
    /// Focus highlight that follows the selected node animated and takes its color and corners.
    /// </summary>
    public class UINavigationContainerDefault : UINavigationContainer
    {
        public override bool Animate
        {
            get { return true; }
        }

        /// <summary>
        /// Gets the navigation that owns the container (the container is created under it).
        /// </summary>
        public UINavigation GetNavigation()
        {
            return transform.parent.GetComponent<UINavigation>();
        }

        public override UIRect TargetUIItem()
        {
            return GetNavigation().Selected.Rect;
        }

        public override bool BeforeContainerMove(Node node)
        {
            InitSubItems(node);
            UpdateCornerRadius(node.Rect as UIView);
            return true;
        }
    }
}
