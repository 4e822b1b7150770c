/*
 * Desktop variant of the training menu, adding nothing to MenuScreen.
 */
namespace Sydenor.UI.Training.Menu
{
    public class MenuScreenDesktop: MenuScreen
    {

    }
}
