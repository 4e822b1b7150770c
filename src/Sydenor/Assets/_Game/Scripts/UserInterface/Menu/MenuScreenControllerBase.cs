/*
 * Gives each menu screen controller its own MenuScreenAnalytics, created with it and never
 * replaced.
 */
using Sydenor.Backend.Analytics;
using Sydenor.UI.Common.Screens;

namespace Sydenor.UI.Menu
{
    public class MenuScreenControllerBase : BaseScreenController
    {
        public MenuScreenAnalytics Analytics { get; } = new MenuScreenAnalytics();
    }
}
