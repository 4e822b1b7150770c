/*
 * Empty message that asks BrazeController to shut down the Braze SDK.
 */
namespace Sydenor.UI.WebBrowser
{
    public class DestroyBrazeWebSdkMessage
    {
        public DestroyBrazeWebSdkMessage() {
            
        }
    }
}
