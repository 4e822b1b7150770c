/*
 * Keeps a stack of UIScreens parented to this object, with the last element on top. Push sizes the
 * screen to this rect, appends it, offsets ScreenSpaceCamera canvases in Z by stack depth, and
 * updates which screens are active. It then calls the controller's OnAppear(true) and publishes a
 * ScreenAppearedMessage. Pop calls OnClose, removes and destroys the top screen, then notifies the
 * newly exposed screen with OnAppear(false) and a message. Layout is re-applied to every child
 * screen when the rect changes size.
 */
using UnityEngine;
using Caliburn.Micro;
using System.Collections.Generic;
using System.Linq;

using PeldaRia.Logging;

namespace PeldaRia.UI.Controller
{
    public class ScreensController : MonoBehaviourWithLog
    {
        RectTransform rectTransform;
        IEventAggregator messanger;

        public List<UIScreen> Screens { get; private set; } = new List<UIScreen>();
        public UIScreen Top { get { return Screens.LastOrDefault(); } }

        void Awake()
        {
            // Both Push and Pop publish through this aggregator, so Awake must run before any
            // screen is pushed.
            messanger = IoC.Get<IEventAggregator>();
            rectTransform = GetComponent<RectTransform>();

            LayoutScreens();
        }

        public void Push(UIScreen screen)
        {
            screen.Parent = transform;
            LayoutScreen(screen);
            Screens.Add(screen);

            // Each level moves 1000 further along −Z, so the third screen gets Z = −2000.
            if (screen.CanvasComponent.renderMode == RenderMode.ScreenSpaceCamera)
            {
                screen.Z = -1000 * (Screens.Count - 1);
            }

            UpdateScreensVisibility();

            var controller = screen.GetController();
            if (controller != null)
                controller.OnAppear(true);

            messanger.PublishOnUIThread(new ScreenAppearedMessage(screen, true));
        }

        public void Pop()
        {
            // Popping an empty stack does nothing.
            if (Screens.Count == 0)
            {
                return;
            }

            var screen = Top;
            
            var controller = screen.GetController();
            if (controller != null)
                controller.OnClose();
            Screens.Remove(screen);

            UpdateScreensVisibility();
            Destroy(screen.gameObject);

            screen = Top;
            if (screen != null)
            {
                controller = screen.GetController();
                if (controller != null)
                    controller.OnAppear(false);

                messanger.PublishOnUIThread(new ScreenAppearedMessage(screen, false));
            }
        }

        /// <summary>
        /// The screens between the first and the top are destroyed without OnClose. Pop then closes
        /// the top and notifies the first. With 5 screens, indices 3, 2 and 1 go, leaving [0, 4],
        /// and Pop leaves [0].
        /// </summary>
        public void PopToFirst()
        {
            if (Screens.Count < 2)
            {
                return;
            }

            while (Screens.Count > 2)
            {
                var screen = Screens[Screens.Count - 2];
                Destroy(screen.gameObject);
                Screens.Remove(screen);
            }

            Pop();
        }

        /// <summary>
        /// Uses the last occurrence and does nothing if the screen is absent or already on top.
        /// With 5 screens and idx 1, the loop removes indices 3 and 2, leaving [0, 1, 4], and Pop
        /// leaves [0, 1].
        /// </summary>
        public void PopTo(UIScreen screen)
        {
            var idx = Screens.LastIndexOf(screen);

            if (idx == -1 || idx == Screens.Count - 1)
            {
                return;
            }

            while (Screens.Count > idx + 2)
            {
                var s = Screens[Screens.Count - 2];
                Destroy(s.gameObject);
                Screens.Remove(s);
            }

            Pop();
        }

        /// <summary>
        /// Destroys every screen without OnClose callbacks, visibility updates or messages.
        /// </summary>
        public void Clear()
        {
            foreach (var screen in Screens)
            {
                Destroy(screen.gameObject);
            }
            Screens.Clear();
        }

        /// <summary>
        /// Walks from top to bottom. Screens stay active down to and including the first Plain
        /// screen; those below are deactivated unless KeepActive is set. For [Plain A, Plain B, C]
        /// with C on top, C and B stay active and A is deactivated.
        /// </summary>
        private void UpdateScreensVisibility()
        {
            bool hide = true;

            for (int i = Screens.Count - 1; i >= 0; --i)
            {
                var screen = Screens[i];
                if (screen.KeepActive)
                {
                    screen.Active = true;
                }
                else
                {
                    screen.Active = hide;
                }

                if (screen.Style == ScreenStyle.Plain)
                {
                    hide = false;
                }
            }
        }

        /// <summary>
        /// Forwards application focus changes only to the top screen's controller.
        /// </summary>
        protected virtual void OnApplicationFocus(bool focused)
        {
            if (Top != null)
            {
                var controller = Top.GetController();
                if (controller != null)
                    controller.OnFocus(focused);
            }
        }

        protected virtual void OnRectTransformDimensionsChange()
        {
            LayoutScreens();
        }

        /// <summary>
        /// Iterates every child transform rather than the Screens list, so screens already in the
        /// hierarchy at Awake are sized too.
        /// </summary>
        private void LayoutScreens()
        {
            foreach (Transform child in transform)
            {
                UIScreen screen = child.GetComponent<UIScreen>();
                if (screen)
                {
                    LayoutScreen(screen);
                }
            }
        }

        private void LayoutScreen(UIScreen screen)
        {
            screen.Size = rectTransform.rect.size;
            screen.Position = Vector2.zero;
        }
    }
}
