/*
 * Desktop cache screen variant that supplies a desktop title view under its own transform.
 */
using Sydenor.UI.Common.Title;
using PeldaRia.UI;

namespace Sydenor.UI.DebugBar.Cache
{
    class CacheScreenDesktop : CacheScreenBase
    {
        public override TitleViewBase CreateTitle()
        {
            return Create<TitleViewDesktop>(transform);
        }
    }
}
