/*
 * Builds the shared frame of a menu screen: a desktop title bar with a close button, and a content
 * area holding three centred horizontal rows for subclasses to fill with buttons. Initialize
 * creates these objects, LayoutChildren sizes them and sets their spacing, and Start rebuilds the
 * input navigation graph through the overridable CreateNavigationMap. Start uses the Navigation
 * component that Initialize adds, so Initialize must have run first. Pressing the title's close
 * button sends the controller's analytics before closing, so Controller must be assigned before
 * the user can press it.
 */
using Sydenor.Backend.Analytics;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Common.Title;
using PeldaRia.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Menu
{
    /// <summary>
    /// TController is bound to a MenuScreenControllerBase, which guarantees the close handler can
    /// reach an Analytics object through Controller.
    /// </summary>
    public abstract class MenuScreenBase<TController> : ScreenWithBackground where TController : MenuScreenControllerBase
    {
        protected TitleViewBase title;
        private UIRect content;
        private VerticalLayoutGroup screenLayout;
        private HorizontalLayoutGroup topRowLayout;
        private HorizontalLayoutGroup middleRowLayout;
        private HorizontalLayoutGroup bottomRowLayout;
        
        /// <summary>
        /// Subclasses assign this; the close-button lambda dereferences it without a null check.
        /// </summary>
        public TController Controller { get;  protected set; }
        
        protected UIRect topRow;
        protected UIRect middleRow;
        protected UIRect bottomRow;

        protected UINavigation Navigation;
        
        /// <summary>
        /// The screen scales with the user's UI scale setting.
        /// </summary>
        public override float ScreenScale => UserSettings.UIScale;

        protected override void Start()
        {
            base.Start();
            // The graph is built after base.Start so the navigation map reflects rows filled in
            // during initialization.
            UpdateNavigation();
        }

        protected override void Initialize()
        {
            base.Initialize();

            content = Create<UIRect>(transform, "content");
            title = Create<TitleViewDesktop>(transform);

            // The title text starts empty here.
            title.SetTitle(string.Empty);
            
            // Analytics are sent before Close, so counters recorded on this screen go out even
            // though the screen is leaving.
            title.CloseButtonAction = () =>
            {
                Controller.Analytics.Send();

                Close();
            };
            // The close button gets initial selection so keyboard or controller input has a
            // focused element from the start.
            title.CloseButton.ButtonComponent.Select();
            
            // The vertical group stacks topRow, middleRow and bottomRow in the order they are
            // created below.
            screenLayout = content.AddComponent<VerticalLayoutGroup>();
            
            topRow = Create<UIRect>(content.transform, "topRow");
            topRowLayout = topRow.AddComponent<HorizontalLayoutGroup>();

            middleRow = Create<UIRect>(content.transform, "middleRow");
            middleRowLayout = middleRow.AddComponent<HorizontalLayoutGroup>();

            bottomRow = Create<UIRect>(content.transform, "bottomRow");
            bottomRowLayout = bottomRow.AddComponent<HorizontalLayoutGroup>();

            Navigation = AddComponent<UINavigation>();
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            title.Width = Width;

            content.Width = Width;
            content.Height = Height;

            // Rows keep their own heights instead of being stretched to fill the content. They are
            // spaced 30 apart and centred as a block.
            screenLayout.childForceExpandHeight = false;
            screenLayout.spacing = 30f;
            screenLayout.childAlignment = TextAnchor.MiddleCenter;
            
            SetButtonsRowLayout(topRowLayout);
            SetButtonsRowLayout(middleRowLayout);
            SetButtonsRowLayout(bottomRowLayout);
        }

        /// <summary>
        /// Each row centres its buttons 50 apart and neither resizes nor stretches them, so buttons
        /// keep the size they were created with.
        /// </summary>
        private void SetButtonsRowLayout(HorizontalLayoutGroup row)
        {
            row.childControlHeight = false;
            row.childControlWidth = false;
            row.childForceExpandHeight = false;
            row.childForceExpandWidth = false;
            row.spacing = 50f;
            row.childAlignment = TextAnchor.MiddleCenter;
        }
        
        /// <summary>
        /// The base version only clears the graph. Overrides should call it and then add their
        /// nodes, because UpdateNavigation runs UpdateTopology right after.
        /// </summary>
        protected virtual void CreateNavigationMap()
        {
            Navigation.Clear();
        }

        /// <summary>
        /// Call this again whenever the set of visible buttons changes, so the navigation links
        /// match what is on screen.
        /// </summary>
        protected void UpdateNavigation()
        {
            CreateNavigationMap();
            Navigation.UpdateTopology();
        }
    }
}
