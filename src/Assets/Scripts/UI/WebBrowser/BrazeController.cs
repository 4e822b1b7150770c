/*
 * Connects the app's event aggregator to an embedded Braze web SDK page. Awake subscribes this
 * object to the aggregator, and Start attaches a BrazeWebAdapter to the same GameObject. An init
 * message whose user has a non-empty email starts the SDK through the adapter with a hashed id and
 * subscribes to the adapter's message event. A destroy message or OnDestroy tears the SDK down.
 * Page messages are parsed from JSON and republished through BrazeMessageProcessorFactory, and
 * three Braze message types are handled here only by logging them.
 */
using Caliburn.Micro;
using fastJSON;
using Sydenor.Backend.Braze;
using Sydenor.Backend.Settings;
using Sydenor.Backend.User;
using Sydenor.Backend.Utils;
using PeldaRia.UI.Controller;
using System;
using System.Text;
using UnityEngine;

namespace Sydenor.UI.WebBrowser
{
    public class BrazeController :
        MonoBehaviourWithLog,
        IHandle<InitBrazeWebSdkMessage>,
        IHandle<DestroyBrazeWebSdkMessage>,
        IHandle<BrazeMsg001Message>,
        IHandle<BrazeMsgOpenActivityMessage>,
        IHandle<BrazeCard002Message>
    {
        private IEventAggregator messenger;
        private UserData currentUser;
        private BrazeWebAdapter BrazeAdapter { get; set; }

        #region Lifecycle

        private void Start() {
            BrazeAdapter = gameObject.AddComponent<BrazeWebAdapter>();
        }

        private void Awake() {
            messenger = IoC.Get<IEventAggregator>();
            // Registers this object's IHandle implementations on the aggregator, with handling
            // begun on the UI thread.
            messenger.SubscribeBeginOnUIThread(this);
        }

        private void OnDestroy() {
            DestroyBraze();
        }

        #endregion

        #region IHandle
        
        void IHandle<InitBrazeWebSdkMessage>.Handle(InitBrazeWebSdkMessage message) {
            // A null message, or a user with a null or empty email, leaves the SDK uninitialised
            // and raises no error.
            currentUser = message?.CurrentUser;
            if (currentUser != null && !string.IsNullOrEmpty(currentUser.Email)) {
                string userIdForBraze = GetBrazeId(currentUser.Email);
                InitBrazeWebSdk(userIdForBraze);
            }
        }

        void IHandle<DestroyBrazeWebSdkMessage>.Handle(DestroyBrazeWebSdkMessage message) {
            DestroyBraze();
        }
        
        void IHandle<BrazeMsg001Message>.Handle(BrazeMsg001Message message) {
            log.Info("Handled BrazeMsg001Message PayLoad: " + message.PayLoad);
        }

        void IHandle<BrazeMsgOpenActivityMessage>.Handle(BrazeMsgOpenActivityMessage message) {
            log.Info($"Handled BrazeMsgOpenActivityMessage ActivityId: {message.PayLoad.ActivityId}");
        }

        void IHandle<BrazeCard002Message>.Handle(BrazeCard002Message message) {
            log.Info("Handled BrazeCard002Message PayLoad: " + message.PayLoad);
        }
        #endregion
        
        /// <summary>
        /// The SDK receives a UTF-8 hash of the email from SimpleHasher.Md5Simple rather than the
        /// address itself.
        /// </summary>
        private static string GetBrazeId(string email) {
            return SimpleHasher.Md5Simple(email, Encoding.UTF8);
        }
        
        private void InitBrazeWebSdk(string userIdForBraze) {
            if (string.IsNullOrEmpty(userIdForBraze)) {
                throw new ArgumentException($"'{nameof(userIdForBraze)}' cannot be null or empty.", nameof(userIdForBraze));
            }

            // The handler is attached before the adapter is asked to initialise the SDK.
            BrazeAdapter.BrazeMessageReceivedEvent += WebBrowserViewBrazeMessageReceived;
            BrazeAdapter.InitBrazeWebSdk(userIdForBraze);
        }

        private void DestroyBraze() {
            // The page is told to shut down first, and the handler is detached after that. Both
            // the destroy message and OnDestroy reach this method.
            BrazeAdapter.DestroyBraze();
            BrazeAdapter.BrazeMessageReceivedEvent -= WebBrowserViewBrazeMessageReceived;
        }
        
        private void WebBrowserViewBrazeMessageReceived(BrazeMessageReceivedEventArgs e) {
            // fastJSON maps the raw string from the page's SendMessageToUnity call onto
            // BrazeMsgData. The factory then publishes a type-specific message on the same
            // aggregator.
            var brazeMessage = JSON.ToObject<BrazeMsgData>(e.Json);
            log.Info("Message from Braze " + brazeMessage.Head + " content " + brazeMessage.Json);

            BrazeMessageProcessorFactory.PublishSpecificMessage(messenger, brazeMessage);
        }
    }
}
