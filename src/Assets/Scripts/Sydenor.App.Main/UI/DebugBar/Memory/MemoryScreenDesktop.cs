/*
 * Desktop memory screen that supplies a TitleViewDesktop, created under this screen's transform,
 * as its title.
 */
using Sydenor.UI.Common.Title;
using PeldaRia.UI;

namespace Sydenor.UI.DebugBar.Memory
{
    internal class MemoryScreenDesktop : MemoryScreenBase
    {
        public override TitleViewBase CreateTitle()
        {
            return UIScreen.Create<TitleViewDesktop>(transform);
        }
    }
}
