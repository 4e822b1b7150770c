/*
 * Builds a debug screen, gives its controller the device before the push, then pushes it onto the
 * screen stack.
 */
using Sydenor.Backend.Device;
using Sydenor.UI.Common.Screens;
using PeldaRia.UI;

namespace Sydenor.UI.Device
{
    public class LorvaVoDeviceScreenController : BaseScreenController
    {
        public void NavigateToDebugScreen(BaseDevice device)
        {
            var screen = UIRect.Create<DebugScreen>();
            screen.Controller.SetDevice(device);
            ScreensController.Push(screen);
        }
    }
}
