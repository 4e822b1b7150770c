/*
 * Mobile bike selection screen, differing from the base only by its mobile title view.
 */
using Sydenor.UI.Common.Title;
using PeldaRia.UI;

namespace Sydenor.UI.Dashboard.BikeSelection
{
    public class BikeSelectionScreenMobile : BikeSelectionScreenBase
    {
        protected override TitleViewBase CreateTitleView()
        {
            return UIRect.Create<TitleViewMobile>(transform);
        }
    }
}
