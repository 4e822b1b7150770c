/*
 * Builds the in-ride settings screen shared by desktop and mobile. Awake attaches a
 * SettingsScreenController, and Initialize builds the title, a vertically scrolling panel holding
 * the settings view, and a dialog layer on top. Subclasses supply the title and settings views and
 * size the scroll panel in LayoutChildren, then start LayoutInNextFrame so the scroll content
 * height matches the settings view. The close button sends the settings view controller's
 * analytics and then closes.
 */
using System.Collections;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Common.Title;
using Sydenor.UI.Dialog;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Menu.Settings
{
    public abstract class SettingsScreenBase : ScreenWithBackground
    {
        protected UIScrollView settingsScrollView;
        protected TitleViewBase titleView;
        protected SettingsViewBase settingsView;
        protected DialogsView dialogsView;
        protected SettingsScreenController controller;
        
        public override float ScreenScale => UserSettings.UIScale;
        
        protected abstract TitleViewBase CreateTitleView();
        protected abstract SettingsViewBase CreateSettingsView();

        protected override void Awake()
        {
            base.Awake();

            // The controller is added to this screen's own object, which is where
            // SettingsScreenController.Awake finds the screen with GetComponent. Initialize later
            // hands the controller to the settings view controller.
            controller = AddComponent<SettingsScreenController>();
        }

        public static SettingsScreenBase CreateScreen()
        {
            // The fourth type argument repeats SettingsScreenDesktop, so that platform variant
            // uses the desktop layout.
            return UIScreen.CreateScreen<SettingsScreenBase, SettingsScreenDesktop, SettingsScreenMobile, SettingsScreenDesktop>();
        }

        protected override void Initialize()
        {
            base.Initialize();

            CloseOnEscape = true;

            titleView = CreateTitleView();
            titleView.SetTitle(I18n.Other.Get("menuInRideSettings"));
            titleView.CloseButtonAction = () =>
            {
                settingsView.Controller.Analytics.Send();
                Close();
            };

            settingsScrollView = ScrollViewFactory.Create(transform);
            settingsScrollView.name = "settingsScrollView";
            settingsScrollView.SetCornerRadius(16f);
            settingsScrollView.BackgroundColor = Colors.White15;
            
            // This must come after the scroll view exists, because subclass overrides parent the
            // settings view under settingsScrollView.Content.
            settingsView = CreateSettingsView();
            settingsView.Controller.ScreenController = controller;
            
            settingsScrollView.ScrollRectComponent.horizontal = false;
            
            // The dialog layer is created after the scroll view, so it comes later in sibling
            // order and draws above it.
            dialogsView = Create<DialogsView>(transform);

            // Only the vertical scroll bar object is removed. The scroll rect itself stays, with
            // horizontal scrolling turned off above.
            Destroy(settingsScrollView.VerticalScrollBar.gameObject);
        }

        public LanguageChangeTwoButtonDialog ShowLanguageDialog()
        {
            var dialog = dialogsView.ShowDialog<LanguageChangeTwoButtonDialog>();
            return dialog;
        }

        public virtual void HideRealityLevelSettings()
        {
            settingsView.HideRealityLevelSettings();
        }

        /// <summary>
        /// The desktop LayoutChildren reads the Workout flag to pick a fixed panel height, so it
        /// affects the next layout pass.
        /// </summary>
        public void SetWorkoutSpecificSettings()
        {
            controller.Workout = true;
            settingsView.SetWorkoutSpecificSettings();
        }

        public virtual void HideLanguage()
        {
            settingsView.HideLanguage();
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            titleView.Width = Width;
            titleView.Layout(0.5f, 0.0f, 0.5f, 0.0f);

            dialogsView.Size = Size;
            dialogsView.Layout();
        }

        /// <summary>
        /// Waiting until the end of the frame lets the settings view's height reflect this frame's
        /// layout before it is copied into the scroll content. Without the wait, the content could
        /// keep a stale height and clip or over-scroll.
        /// </summary>
        protected IEnumerator LayoutInNextFrame()
        {
            yield return new WaitForEndOfFrame();


            settingsView.Layout(0.5f, 0.0f, 0.5f, 0.0f);
            settingsScrollView.Content.Height = settingsView.Height;
        }
    }
}
