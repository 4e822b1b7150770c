/*
 * Builds the mobile settings screen: a mobile title and settings view in a 768-wide scroll panel
 * below the title. The panel's height is the screen height minus the title height minus 50; for
 * example, 1000 − 100 − 50 = 850. The scroll content height is set a frame later by the shared
 * LayoutInNextFrame. This variant builds no navigation graph.
 */
using PeldaRia.UI;
using UnityEngine;
using UIFactory = Sydenor.UI.Factories.ButtonFactory;

namespace Sydenor.UI.Menu.Settings
{
    public class SettingsScreenMobile : SettingsScreenBase
    {
        protected override SettingsViewBase CreateSettingsView()
        {
            return Create<SettingsViewMobile>(settingsScrollView.Content.transform);
        }

        protected override Sydenor.UI.Common.Title.TitleViewBase CreateTitleView()
        {
            return Create<Sydenor.UI.Common.Title.TitleViewMobile>(transform);
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            settingsScrollView.Width = 768f;
            // The 50 is extra space left below the title and panel, beyond the title's own height.
            settingsScrollView.Height = Height - titleView.GetHeight() - 50f;
            settingsScrollView.Layout(0.5f, 0.0f, 0.5f, 0.0f, 0, titleView.GetHeight());

            settingsScrollView.Content.Width = settingsScrollView.Width;
            StartCoroutine(LayoutInNextFrame());
        }
    }
}
