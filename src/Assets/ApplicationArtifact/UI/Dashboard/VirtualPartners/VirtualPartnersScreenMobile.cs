/*
 * Mobile partners screen that only swaps in the mobile title view.
 */
using Sydenor.UI.Common.Title;
using PeldaRia.UI;

namespace Sydenor.UI.Dashboard.VirtualPartners
{
	public class VirtualPartnersScreenMobile : VirtualPartnersScreenBase
	{
		protected override TitleViewBase CreateTitleView()
		{
			return UIRect.Create<TitleViewMobile>(transform);
		}
	}
}
