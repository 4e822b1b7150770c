/*
 * Feeds live diagnostics into the DebugBarView on the same GameObject. Every frame it checks an
 * FpsCounter added in Start, refreshing the FPS text on every 10th counted frame and the memory
 * text on every 30th. Quality text comes from DynamicQualityChangedMessage. Unity's static
 * lowMemory event, subscribed in Awake and released in OnDestroy, triggers the view's blinking
 * warning.
 */
using System;
using Caliburn.Micro;
using Sydenor.Backend.Training.Quality;
using Sydenor.Utils;
using PeldaRia.UI.Controller;
using UnityEngine;
using UnityEngine.Profiling;
using PeldaRia.UI;

namespace Sydenor.UI.DebugBar
{
    public class DebugBarViewController : ViewController, IHandle<DynamicQualityChangedMessage>
    {
        private FpsCounter fpsCounter;
        private DebugBarView view;

        protected override void Awake()
        {
            base.Awake();
            view = GetComponent<DebugBarView>();
            Application.lowMemory += OnLowMemoryWarning;
        }

        protected override void Start()
        {
            base.Start();
            fpsCounter = this.AddComponent<FpsCounter>();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // Application.lowMemory is static, so without this removal it would keep calling into
            // a destroyed view.
            Application.lowMemory -= OnLowMemoryWarning;
        }

        private void Update()
        {
            UpdateFpsCount();
            UpdateRam();
        }

        private void UpdateFpsCount()
        {
            // Returns early until Start has added the counter.
            if(fpsCounter == null){
                return;
            }
            if (fpsCounter.FrameIndex % 10 == 0)
            {
                // Shows one decimal place, e.g. 59.94 becomes "59.9".
                view.SetFps(fpsCounter.Fps.ToString("F1"));
            }
        }

        private void UpdateRam()
        {
            if(fpsCounter == null){
                return;
            }
            if (fpsCounter.FrameIndex % 30 == 0)
            {
                string total;
                // Each profiler figure is read in its own try block, so one failing call turns
                // only its own value into "N/A".
                try
                {
                    total = Units.FormatMemory(Profiler.GetTotalReservedMemoryLong());
                }
                catch (Exception)
                {
                    total = "N/A";
                }
                string allocated;
                try
                {
                    allocated = Units.FormatMemory(Profiler.GetTotalAllocatedMemoryLong());
                }
                catch (Exception)
                {
                    allocated = "N/A";
                }

                string monoUsed;
                try
                {
                    monoUsed = Units.FormatMemory(Profiler.GetMonoUsedSizeLong());
                }
                catch (Exception)
                {
                }
                // Allocated memory comes first, then reserved memory.
                view.SetRam("A:" + allocated + " R:" + total);
            }
        }

        void IHandle<DynamicQualityChangedMessage>.Handle(DynamicQualityChangedMessage message)
        {
            // -1 clears the quality label; any other count shows as e.g. "R: 12".
            if (message.VisibleModelCount == -1)
            {
                view.SetQuality(null);
            }
            else
            {
                view.SetQuality("R: " + message.VisibleModelCount);
            }
        }

        private void OnLowMemoryWarning()
        {
            view.ShowLowMemoryWarning();
        }
    }
}
