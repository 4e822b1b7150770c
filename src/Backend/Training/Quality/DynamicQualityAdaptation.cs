/*
 * Adjusts how many AR models may be visible based on the measured frame rate, and publishes each
 * new limit through the event aggregator. Start sets thresholds from the screen refresh rate and
 * adds an FpsCounter to the same object, and Update checks its rate about once a second. Any check
 * that changes the limit makes the next check skip, so each change gets a second to settle. Until
 * SetArController supplies a controller, checks change nothing and the reported count is 0.
 */
using UnityEngine;
using Caliburn.Micro;
using Sydenor.UI.AR;
using Sydenor.Utils;
using PeldaRia.Maths;

namespace Sydenor.Backend.Training.Quality
{
    public class DynamicQualityAdaptation : MonoBehaviour
    {
        private const float CheckFrequency = 1f;

        private IEventAggregator messenger;
        private float upShiftRate;
        private float downShiftRate;
        private float downShiftRateDouble;
        private float lastTimeEvaluation;
        private FpsCounter counter;
        private TrainingARController arController;
        /// <summary>
        /// Starts true, so the first check after startup is skipped.
        /// </summary>
        private bool skipNextEvaluation = true;

        private void Awake()
        {
            messenger = IoC.Get<IEventAggregator>();
        }

        /// <summary>
        /// At 60 Hz the thresholds are 57 to raise quality, 36 to lower it once, and 21 to lower it
        /// twice.
        /// </summary>
        private void Start()
        {
            // 95% goes to up shift
            upShiftRate = Screen.currentResolution.refreshRate * 0.95f;

            // 60% goes to down shift
            downShiftRate = Screen.currentResolution.refreshRate * 0.6f;

            // 35% goes to double reduction
            downShiftRateDouble = Screen.currentResolution.refreshRate * 0.35f;

            counter = gameObject.AddComponent<FpsCounter>();

            // Publishes the starting limit, or 0 when no controller is set yet.
            NotifyChanges();
        }

        private void OnDestroy()
        {
            // On teardown it publishes a message carrying the default count of -1.
            messenger.PublishOnUIThread(new DynamicQualityChangedMessage());
        }

        public void SetArController(TrainingARController arController)
        {
            this.arController = arController;
        }

        private void Update()
        {
            if (Time.time - lastTimeEvaluation > CheckFrequency)
            {
                lastTimeEvaluation = Time.time;
                Test(counter.Fps);
            }
        }

        private void Test(double fps)
        {
            // Skip next evaluation if we did a change previously
            if (skipNextEvaluation)
            {
                skipNextEvaluation = false;
                return;
            }

            if (fps > upShiftRate)
            {
                ImproveQuality();
                skipNextEvaluation = true;
            }
            else if (fps < downShiftRate)
            {
                // If fps is really low, do a double reduction
                ReduceQuality();
                if (fps < downShiftRateDouble) ReduceQuality();
                skipNextEvaluation = true;
            }
        }

        private void ImproveQuality()
        {
            bool modified = false;
            if (arController != null)
            {
                if (arController.VisibleModelsLimit < 100)
                {
                    // Raises the limit only while the limit is under 100 and every allowed model
                    // is actually shown.
                    if (arController.VisibleModels == arController.VisibleModelsLimit)
                    {
                        arController.VisibleModelsLimit++;
                        modified = true;
                    }
                }
            }

            if (modified)
                NotifyChanges();
        }

        private void ReduceQuality()
        {
            bool modified = false;
            if (arController != null)
            {
                // The limit never drops below 20, so a double reduction from 21 lowers it only
                // once.
                if (arController.VisibleModelsLimit > 20)
                {
                    arController.VisibleModelsLimit--;
                    modified = true;
                }
            }

            if (modified)
                NotifyChanges();
        }

        private void NotifyChanges()
        {
            var message = new DynamicQualityChangedMessage()
            {
                VisibleModelCount = arController != null ? arController.VisibleModelsLimit : 0,
            };
            messenger.PublishOnUIThread(message);
        }
    }

    public class DynamicQualityChangedMessage
    {
        /// <summary>
        /// -1 is what the destroy message carries; published updates carry the limit or 0.
        /// </summary>
        public int VisibleModelCount { get; set; } = -1;
    }
}
