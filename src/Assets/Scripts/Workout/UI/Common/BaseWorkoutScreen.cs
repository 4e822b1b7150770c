/*
 * Provides the shared base for workout screens. On initialization it paints a full-size background
 * image in the workouts background color and adds a top bar, unless a subclass turns off
 * CreateTopBarOnInitialize. ShowLoadingIndicator creates a full-screen loading indicator on first
 * use, and HideLoadingIndicator destroys it. The message and cancel setters only act while that
 * indicator exists. LayoutChildren pins both the top bar and the indicator to the origin,
 * stretching the bar to the screen width and the indicator to the full screen size.
 */
using System;
using PeldaRia.UI;
using Sydenor.UI.Common.Screens;
using PeldaRia.UI.Dialogs;
using Sydenor.UI.Workout.Common.LoadingIndicator;
using Sydenor.UI.Workout.Common.TopBar;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Sydenor.UI.Workout.Common
{
    public class BaseWorkoutScreen: BaseScreen
    {
        protected const string BackButtonPath = "Images/Workouts/Icons/icon-back";
        protected const float SideInset = 160f;

        protected TopBarView topBar;
        protected FullScreenLoadingIndicatorView loadingIndicatorView;

        /// <summary>
        /// Breadcrumb views read this on the topmost active screen. History shows every screen on
        /// the stack, while a subclass returning TopMost gets a single label.
        /// </summary>
        public virtual BreadCrumbNavigationMode BreadCrumbNavigationMode => BreadCrumbNavigationMode.History;

        /// <summary>
        /// When a subclass returns false, topBar stays null, so the activity indicator methods do
        /// nothing.
        /// </summary>
        protected virtual bool CreateTopBarOnInitialize => true;

        protected override void Initialize()
        {
            base.Initialize();
            var background = this.AddComponent<Image>();
            background.color = Colors.Workouts.Background;

            if (CreateTopBarOnInitialize)
                CreateTopBar();
        }

        public void ShowActivityIndicator()
        {
            if (topBar != null)
                topBar.ShowActivityIndicator();
        }

        public void HideActivityIndicator()
        {
            if (topBar != null)
                topBar.HideActivityIndicator();
        }

        public void ShowLoadingIndicator(string message = null, Action cancelAction = null)
        {
            if (loadingIndicatorView == null)
            {
                loadingIndicatorView = UIRect.Create<FullScreenLoadingIndicatorView>(transform);
                loadingIndicatorView.name = "loadingIndicatorView";
                // The new child needs a layout pass to receive the screen size. Later calls reuse
                // the existing view and only update its message and cancel action.
                NeedsLayoutChildren = true;
            }

            SetLoadingIndicatorMessage(message);
            SetLoadingIndicatorCancelAction(cancelAction);
        }

        public void HideLoadingIndicator()
        {
            if (loadingIndicatorView != null)
            {
                // Once Unity finishes destroying the object, the field compares equal to null, so
                // a later ShowLoadingIndicator builds a new view.
                Destroy(loadingIndicatorView.gameObject);
            }
        }

        public void SetLoadingIndicatorMessage(string text)
        {
            if (loadingIndicatorView != null)
            {
                loadingIndicatorView.SetMessage(text);
            }
        }

        public void SetLoadingIndicatorCancelAction(Action action)
        {
            if (loadingIndicatorView != null)
            {
                loadingIndicatorView.SetCancelAction(action);
            }
        }

        private void CreateTopBar()
        {
            topBar = UIRect.Create<TopBarView>(transform);
            topBar.name = "topBar";
        }

        protected override UIDialogsView CreateDialogsView()
        {
            var view = base.CreateDialogsView();
            view.ModalOverlayColor = Colors.Workouts.Black80;
            return view;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            if (topBar != null)
            {
                topBar.Position = new Vector2(0f, 0f);
                topBar.Width = Width;
            }

            if (loadingIndicatorView != null)
            {
                loadingIndicatorView.Position = new Vector2(0f, 0f);
                loadingIndicatorView.Size = Size;
            }
        }
    }
}
