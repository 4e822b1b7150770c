using UnityEngine;
using UnityEngine.UI;

namespace PeldaRia.UI.ToggleBar
{
    /// <summary>
    /// Item of a <see cref="UIToggleBar"/>: a button with a background, and a foreground shown while it is selected.
    /// </summary>
    public class UIToggleBarItem : UIView
    {
        /// <summary>
        /// Gets the background, shown always.
        /// </summary>
        public UIView Background { get; private set; }

        /// <summary>
        /// Gets the foreground, shown while the item is selected.
        /// </summary>
        public UIView Foreground { get; private set; }

        /// <summary>
        /// Gets the button that selects the item.
        /// </summary>
        public Button ButtonComponent { get; private set; }

        /// <summary>
        /// Gets or sets if the item is selected.
        /// </summary>
        public bool Selected
        {
            get
            {
                return Foreground.Active;
            }

            set
            {
                Foreground.Active = value;
            }
        }

        /// <summary>
        /// Gets the width the item needs for its content, without insets.
        /// </summary>
        public virtual float ContentWidth
        {
            get { return 0; }
        }

        protected override void Initialize()
        {
            base.Initialize();

            Background = Create<UIView>(transform, "Background");
            Background.RaycastTarget = false;

            Foreground = Create<UIView>(transform, "Foreground");
            Foreground.RaycastTarget = false;
            Foreground.Active = false;

            ButtonComponent = AddComponent<Button>();
            ButtonComponent.navigation = new Navigation { mode = Navigation.Mode.None };
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            Background.Size = Size;
            Background.Position = Vector2.zero;

            Foreground.Size = Size;
            Foreground.Position = Vector2.zero;
        }
    }
}
