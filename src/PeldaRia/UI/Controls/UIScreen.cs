namespace PeldaRia.UI
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using PeldaRia.UI.Dialogs;
    using PeldaRia.UI.Util;
    using PeldaRia.UI.Events;
    using UnityEngine;
    using UnityEngine.UI;
    using PeldaRia.UI.Controller;

    /// <summary>
    /// Represents the UI screen
    /// </summary>
    public class UIScreen : UIRect, IEscapeHandler
    {
        #region Fields
        /// <summary>
        /// Created on the first ShowDialog and kept for the screen's lifetime.
        /// </summary>
        protected UIDialogsView mDialogs;
        #endregion

        #region Properties
        public Canvas CanvasComponent { get; private set; }

        public GraphicRaycaster GraphicRaycasterComponent { get; private set; }

        public static PlatformType? EditorPlatformType { get; set; }

        public ScreenStyle Style { get; set; }

        /// <summary>
        /// Gets or sets if it should block escape key from other receivers.
        /// </summary>
        public bool BlockEscape { get; set; }

        /// <summary>
        /// Gets or sets if the screen should be closed on escape key.
        /// </summary>
        public bool CloseOnEscape { get; set; }

        /// <summary>
        /// Gets or sets if the screen should keep active after hiding.
        /// </summary>
        public bool KeepActive { get; set; }

        /// <summary>
        /// Gets if the screen is on the top of the stack.
        /// </summary>
        public bool IsOnTop
        {
            get
            {
                ScreensController controller = GetScreensController();
                // False when the screen is not under any ScreensController.
                return controller != null && controller.Top == this;
            }
        }
        #endregion

        #region Helpers
        /// <summary>
        /// Creates a screen for the current platform.
        /// </summary>
        /// <typeparam name="S">Type of the screen.</typeparam>
        /// <returns>Newly created screen.</returns>
        public static S CreateScreen<S, D, M, T>() where S : UIScreen where D : S where M : S where T : S
        {
            // D serves every platform other than TvOS and Mobile.
            switch (UIScreenUtil.Platform())
            {
                case PlatformType.TvOS:
                    return Create<T>();
                case PlatformType.Mobile:
                    return Create<M>();
                default:
                    return Create<D>();
            }
        }

        /// <summary>
        /// Uses one concrete type on every platform.
        /// </summary>
        public static S CreateScreen<S, D>() where S : UIScreen where D : S => CreateScreen<S, D, D, D>();

        public static S CreateScreen<S>() where S : UIScreen => Create<S>();
        #endregion

        #region Protected API
        /// <summary>
        /// Gets the screen controller.
        /// </summary>
        /// <returns>Screen controller.</returns>
        public ScreenController GetController()
        {
            return GetController<ScreenController>();
        }

        /// <summary>
        /// Gets the screen controller.
        /// </summary>
        /// <typeparam name="T">Screen controller type.</typeparam>
        /// <returns>Screen controller.</returns>
        public T GetController<T>() where T : ScreenController
        {
            return GetComponent<T>();
        }

        /// <summary>
        /// Shows the dialog on the screen.
        /// </summary>
        /// <param name="dialog">Dialog view.</param>
        /// <param name="modal">True, if modal.</param>
        /// <param name="completed">Completion block, called when the dialog has been shown.</param>
        public void ShowDialog(UIDialog dialog, bool modal = true, Action completed = null)
        {
            if (mDialogs == null)
            {
                mDialogs = CreateDialogsView();
                // Laid out immediately, because LayoutChildren only runs after a size change and
                // the screen may already have its final size.
                LayoutDialogsView();
            }

            mDialogs.ShowDialog(dialog, modal, completed);
        }

        /// <summary>
        /// Hides the dialog from the screen.
        /// </summary>
        /// <param name="dialog">Dialog view.</param>
        /// <param name="completed">Completion block, called when the dialog has been hidden.</param>
        public void HideDialog(UIDialog dialog, Action completed = null)
        {
            if (mDialogs == null)
            {
                // Without a dialogs view there is nothing to hide, and completed is not called.
                return;
            }

            mDialogs.HideDialog(dialog, completed);
        }

        /// <summary>
        /// Close the screen.
        /// </summary>
        public virtual void Close()
        {
            ScreensController controller = GetScreensController();
            // A screen managed by a controller is popped only when it is on top. Otherwise Close
            // does nothing.
            if (controller != null && controller.Screens.Contains(this))
            {
                if (controller.Top == this)
                {
                    controller.Pop();
                }
            }
            else
            {
                // An unmanaged screen notifies its controller and then destroys itself.
                ScreenController ctrl = GetController();
                if (ctrl != null)
                {
                    ctrl.OnClose();
                }

                Destroy(gameObject);
            }
        }

        /// <summary>
        /// Sets the explicit navigation to focusable items.
        /// </summary>
        /// <param name="items">Explicit navigation items.</param>
        /// <param name="connections">Connections between items.</param>
        public void SetExplicitNavigation(IList<Selectable> items, Dictionary<int, NavigationConnection> connections)
        {
            for (int i = 0; i < items.Count; ++i)
            {
                Selectable item = items[i];
                Navigation navigation = item.navigation;
                navigation.mode = Navigation.Mode.Explicit;

                if (connections != null)
                {
                    // connections must contain a key for every item index, or the lookup throws.
                    // Values are indices into items, and -1 means no neighbour in that direction.
                    NavigationConnection connection = connections[i];
                    navigation.selectOnRight = connection.Right != -1 ? items[connection.Right] : null;
                    navigation.selectOnDown = connection.Down != -1 ? items[connection.Down] : null;
                    navigation.selectOnLeft = connection.Left != -1 ? items[connection.Left] : null;
                    navigation.selectOnUp = connection.Up != -1 ? items[connection.Up] : null;
                }

                item.navigation = navigation;
            }
        }
        #endregion

        protected override void Initialize()
        {
            base.Initialize();

            // The Canvas and raycaster let the screen render and receive pointer input as its own
            // root.
            CanvasComponent = AddComponent<Canvas>();
            GraphicRaycasterComponent = AddComponent<GraphicRaycaster>();
            Style = ScreenStyle.Plain;
        }

        #region Private API
        /// <summary>
        /// Creates the dialogs view.
        /// </summary>
        /// <returns>Dialogs view/</returns>
        protected virtual UIDialogsView CreateDialogsView()
        {
            // Parented to the screen so dialogs draw within it.
            return UIRect.Create<UIDialogsView>(transform, null);
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            LayoutDialogsView();
        }

        private void LayoutDialogsView()
        {
            if (mDialogs == null)
            {
                return;
            }

            // The dialogs view always covers the whole screen.
            mDialogs.Position = new Vector2(0, 0);
            mDialogs.Size = Size;
        }

        /// <summary>
        /// Gets the controller.
        /// </summary>
        /// <returns>The controller.</returns>
        private ScreensController GetScreensController()
        {
            // Includes inactive parents and this object itself. The nearest controller is used.
            var controllers = GetComponentsInParent<ScreensController>(true);
            if (controllers == null || controllers.Length == 0)
            {
                return null;
            }

            return controllers[0];
        }

        private IEnumerator CloseInNextFrame()
        {
            // Waits one frame so Close, which may pop or destroy this screen, runs outside the
            // current escape dispatch.
            yield return null;
            Close();
        }
        #endregion

        #region IEscapeHandler Delegated API
        public virtual void OnEscape()
        {
            if (CloseOnEscape)
            {
                StartCoroutine(CloseInNextFrame());
            }
        }
        #endregion
    }
}
