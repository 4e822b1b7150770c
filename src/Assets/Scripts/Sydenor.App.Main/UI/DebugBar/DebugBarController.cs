/*
 * Hosts the debug bar on its own RectTransform: Awake creates a DebugBarView child, wires its
 * cache, memory and LMW callbacks to methods here, and sizes it, and every later change to this
 * rect's dimensions re-runs that layout. The cache and memory handlers each build a fresh screen
 * and push it on the ScreensController that Awake found in the scene.
 */
using Sydenor.UI.DebugBar.Cache;
using Sydenor.UI.DebugBar.Memory;
using UnityEngine;
using PeldaRia.UI.Controller;

namespace Sydenor.UI.DebugBar
{
    public class DebugBarController : MonoBehaviourWithLog
    {
        RectTransform rectTransform;
        DebugBarView debugBar;
        protected float Width { get => rectTransform.rect.size.x; }
        protected float Height { get => rectTransform.rect.size.y; }

        ScreensController screensController;

        void Awake()
        {
            rectTransform = GetComponent<RectTransform>();
            screensController = FindObjectOfType<ScreensController>();
            debugBar = DebugBarView.Create<DebugBarView>(transform);
            debugBar.CacheButtonClicked = ShowCacheScreen;
            debugBar.MemoryButtonClicked = ShowMemoryScreen;
            debugBar.SimulateLmwButton = LmwButtonSim;
            LayoutDebugBar();
        }

        private void OnRectTransformDimensionsChange()
        {
            LayoutDebugBar();
        }

        private void LayoutDebugBar()
        {
            // 15 matches the view's compact height; the view grows to its full height only through
            // its own animation.
            debugBar.Height = 15;
            debugBar.Width = Width;
            debugBar.Position = Vector2.zero;
        }

        public void ShowCacheScreen()
        {
            CacheScreenBase cacheScreen = CacheScreenBase.CreateScreen();
            screensController.Push(cacheScreen);
        }

        public void ShowMemoryScreen()
        {
            MemoryScreenBase memoryScreen = MemoryScreenBase.CreateScreen();
            screensController.Push(memoryScreen);
        }

        /// <summary>
        /// Wired to the view's Simulate LMW button; the press is only logged.
        /// </summary>
        public void LmwButtonSim(){
            Debug.Log("LOW MEMORY WARNING BUTTON PRESS");
        }

    }
}
