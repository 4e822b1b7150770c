/*
 * Shows a splash screen while the app starts. The logo and text fade in over a background; then
 * AppBootstrapper.Init runs and a UIController is added to a target object. Once a minimum display
 * time has passed, the logo, text and background fade out and the preloader object is destroyed.
 * Update links the two coroutines through the isFadedIn flag: the first frame that sees the flag
 * does the heavy initialization, and a later frame starts the fade-out exactly once. In the editor
 * the splash can be skipped entirely.
 */
using System.Collections;
using PeldaRia;
using PeldaRia.UI;
using PeldaRia.UI.Util;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI {
    public class UIControllerPreloader : MonoBehaviour {
        [SerializeField] private bool skipInEditor;

        [SerializeField] private GameObject gameObjectToPlaceUIController;

        [SerializeField] private Image background;
        [SerializeField] private Image logo;
        [SerializeField] private Text text;
        [SerializeField] private float fadeDuration;
        [SerializeField] private float delay;
        [SerializeField] private float minimumLogoDelay;

        private bool isFadedIn;
        private bool initialized;

        private bool fadedOutStarted;
        private float fadeInTime;

        /// <summary>
        /// The logo is forced to white and the text keeps its own color, both with alpha 0, so
        /// neither shows before the fade-in starts.
        /// </summary>
        private void Awake() {
            var color = Colors.White;
            color.a = 0;
            logo.color = color;
            color = text.color;
            color.a = 0;
            text.color = color;
        }

        private void Start() {
            // The skip path does the same initialization as Update but destroys the preloader at
            // once, so no fade coroutine ever starts.
            if (skipInEditor && BuildConfig.IsEditor) {
                AppBootstrapper.Init();
                gameObjectToPlaceUIController.AddComponent<UIController>();
                DestroyPreloader();
                return;
            }

            StartCoroutine(FadeInCoroutine());
        }

        private void Update() {
            if (isFadedIn) {
                // Initialization and the fade-out start fall on separate frames, so the fade-out
                // only begins after the frame that ran Init and AddComponent has finished.
                if (!initialized) {
                    AppBootstrapper.Init();
                    gameObjectToPlaceUIController.AddComponent<UIController>();
                    initialized = true;
                } else {
                    if (!fadedOutStarted) {
                        StartCoroutine(FadeOutCoroutine());
                        fadedOutStarted = true;
                    }
                }
            }
        }

        private IEnumerator FadeInCoroutine() {
            isFadedIn = false;

            yield return null;
            yield return null;
            yield return null;

            StartCoroutine(TweenAlphaCoroutine(logo, 0, 1, fadeDuration));
            StartCoroutine(TweenAlphaCoroutine(text, 0, 1, fadeDuration));

            yield return new WaitForSeconds(delay);

            yield return null;
            // fadeInTime marks the end of the fade-in phase, and FadeOutCoroutine measures
            // minimumLogoDelay from it. The tweens last fadeDuration while this coroutine waits
            // delay, so the two values are independent.
            fadeInTime = Time.realtimeSinceStartup;
            isFadedIn = true;
        }

        private IEnumerator FadeOutCoroutine() {
            // Clearing the flag stops both branches of Update from reacting again.
            isFadedIn = false;

            yield return null;
            // Example: with minimumLogoDelay 2 and fadeInTime 5.0, the fade-out waits until real
            // time passes 7.0; if initialization already took longer than that, there is no wait.
            yield return new WaitUntil(() => Time.realtimeSinceStartup > fadeInTime + minimumLogoDelay);

            StartCoroutine(TweenAlphaCoroutine(text, 1, 0, fadeDuration));
            StartCoroutine(TweenAlphaCoroutine(logo, 1, 0, fadeDuration));

            yield return new WaitForSeconds(delay);

            // The background starts fading only after delay, so text and logo disappear first.
            StartCoroutine(TweenAlphaCoroutine(background, 1, 0, fadeDuration));

            yield return new WaitForSeconds(delay);

            yield return null;
            DestroyPreloader();
        }

        private void DestroyPreloader() {
            // Deactivating hides the splash in this frame, since Destroy itself takes effect only
            // at the end of the frame.
            var go = gameObject;
            go.SetActive(false);
            Destroy(go);
        }

        private static IEnumerator TweenAlphaCoroutine<T>(T graphic, float from, float to, float duration)
            where T : Graphic {
            // Real time is used, so the fade runs regardless of Time.timeScale.
            var timeStart = Time.realtimeSinceStartup;
            var timeCurrent = timeStart;

            var color = new Color { a = from };
            while (timeCurrent < timeStart + duration) {
                timeCurrent = Time.realtimeSinceStartup;
                color = graphic.color;
                // Linear interpolation on alpha only; RGB is re-read from the graphic each step.
                // Example: fading from 1 to 0 over 0.5 s, at 0.2 s elapsed alpha is
                // 0.2/0.5*(0-1)+1 = 0.6.
                color.a = (timeCurrent - timeStart) / duration * (to - from) + from;
                graphic.color = color;
                yield return new WaitForEndOfFrame();
            }
            // This pins alpha exactly to the target, since the last loop step can land past it;
            // with duration 0 the loop never runs and only this applies.
            color = graphic.color;
            color.a = to;
            graphic.color = color;
        }
    }
}
