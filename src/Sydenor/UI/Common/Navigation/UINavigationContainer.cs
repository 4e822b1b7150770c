using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Common.Navigation
{
    /// <summary>
    /// Focus highlight drawn by <see cref="UINavigation"/> around the selected node: a rounded border in the node's base color.
    /// </summary>
    public abstract class UINavigationContainer : UIView
    {
        public const float DefaultBorderWidth = 2f;

        /// <summary>
        /// Gets if the container moves animated to the next target.
        /// </summary>
        public abstract bool Animate { get; }

        /// <summary>
        /// Gets the view the container is placed over.
        /// </summary>
        public abstract UIRect TargetUIItem();

        /// <summary>
        /// Called before the container moves to the node.
        /// </summary>
        /// <returns>False if the container should stay where it is.</returns>
        public abstract bool BeforeContainerMove(Node node);

        /// <summary>
        /// Sets the container up for the node.
        /// </summary>
        public virtual void InitSubItems(Node node)
        {
            BorderColor = node.BaseColor;
        }

        /// <summary>
        /// Rounds the container's corners as the target's.
        /// </summary>
        public void UpdateCornerRadius(UIView target)
        {
            CornerRadius = target != null ? target.CornerRadius : Vector4.zero;
        }

        protected override void Initialize()
        {
            base.Initialize();
            RaycastTarget = false;
            BorderWidth = DefaultBorderWidth;
            BorderColor = UINavigation.DefaultBaseColor;
        }
    }
}
