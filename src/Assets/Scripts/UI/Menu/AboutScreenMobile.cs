/*
 * Mobile variant: uses a mobile title view and lays the background out again below the title,
 * offset by the title's height.
 */
using Sydenor.UI.Common.Title;
using PeldaRia.UI;

namespace Sydenor.UI.Menu
{
	public class AboutScreenMobile : AboutScreenBase
	{
		protected override TitleViewBase CreateTitleView()
		{
			return UIRect.Create<TitleViewMobile>(transform);
		}

		protected override void LayoutChildren()
		{
			base.LayoutChildren();
			background.Layout(0.5f, 0f, 0.5f, 0f, 0, title.GetHeight(), 0, 0);
		}
	}
}
