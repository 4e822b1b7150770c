/*
 * Overlay screen showing a Memory title bar whose close button closes the screen. Subclasses
 * supply the title view through CreateTitle, which Initialize calls, and Awake attaches a
 * MemoryScreenController. CreateScreen builds an instance through UIScreen.CreateScreen, where
 * MemoryScreenDesktop is the only concrete type among the type arguments.
 */
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Common.Title;
using UnityEngine;
using PeldaRia.UI;

namespace Sydenor.UI.DebugBar.Memory
{
    public abstract class MemoryScreenBase : ScreenWithBackground
    {
        TitleViewBase titleView;
        MemoryScreenController controller;

        /// <summary>
        /// Creates title instance.
        /// </summary>
        /// <returns>Title instance.</returns>
        public abstract TitleViewBase CreateTitle();

        protected override void Awake()
        {
            base.Awake();

            controller = this.AddComponent<MemoryScreenController>();
        }

        protected override void Initialize()
        {
			base.Initialize();

            Style = ScreenStyle.Overlay;

            titleView = CreateTitle();
            titleView.CloseButtonAction = Close;
            titleView.SetTitle("Memory");
		}

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // The title spans the full screen width and is pinned to the origin on every layout
            // pass.
            titleView.Width = Width;

            titleView.Position = new Vector2(0, 0);
		}

        /// <summary>
        /// Create a screen instance with adequate device view and controller.
        /// </summary>
        /// <returns>Screen instance.</returns>
        public static MemoryScreenBase CreateScreen()
        {
            return UIScreen.CreateScreen<MemoryScreenBase, MemoryScreenDesktop, MemoryScreenBase, MemoryScreenBase>();
        }
    }
}
