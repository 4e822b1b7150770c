/*
 * Runs an embedded browser with rendering and input turned off, which hosts the local Braze page
 * and relays calls in both directions. C# calls page functions to start or stop the SDK. The page
 * calls a registered function, and its first argument is raised as a weak event.
 */
using PeldaRia.Utils;
using UnityEngine;
using ZenFulcrum.EmbeddedBrowser;
using Sydenor.Backend.Settings;

namespace Sydenor.UI.WebBrowser
{
    public class BrazeWebAdapter : Browser
    {
        private const string BrazeInitURL = "localGame://BrazeInit.html";
        public delegate void OnBrazeMessageReceivedCallback(BrazeMessageReceivedEventArgs e);
        public event OnBrazeMessageReceivedCallback BrazeMessageReceivedEvent
        {
            add => brazeMessageReceivedEvent += value;
            remove => brazeMessageReceivedEvent -= value;
        }

        /// <summary>
        /// Listeners are held in this WeakEvent, and the public event's add and remove forward to
        /// it.
        /// </summary>
        private WeakEvent<OnBrazeMessageReceivedCallback> brazeMessageReceivedEvent;

        private void Start()
        {
            EnableRendering = false;
            EnableInput = false;

            // The callback is registered before Url is set, so the page can already call
            // SendMessageToUnity once it loads.
            WhenReady(
                () => {
                    RegisterFunction("SendMessageToUnity", (args) => OnBrazeMessageReceived(new BrazeMessageReceivedEventArgs()
                    {
                        Json = args[0]
                    }));

                    Url = BrazeInitURL;
                }
            );      
        }

        private void OnBrazeMessageReceived(BrazeMessageReceivedEventArgs e)
        {
            brazeMessageReceivedEvent?.Call(e);
        }

        public void InitBrazeWebSdk(string userIdForBraze)
        {
            var apiKey = AppConfig.BrazeApiKey;
            var sdkEndPoint = AppConfig.BrazeSdkEndpoint;
            // Done() ends the promise chain that CallFunction returns; the same applies to
            // DestroyBraze.
            CallFunction("InitializeBraze", apiKey, sdkEndPoint, userIdForBraze).Done();
        }

        public void DestroyBraze()
        {
            CallFunction("DestroyBraze").Done();
        }
    }
}
