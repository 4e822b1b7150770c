/*
 * Message carrying the user for Braze initialisation; the constructor rejects a null user with
 * ArgumentNullException.
 */
using System;
using Sydenor.Backend.User;

namespace Sydenor.UI.WebBrowser
{
    public class InitBrazeWebSdkMessage {
        public InitBrazeWebSdkMessage(UserData currentUser) {
            CurrentUser = currentUser ?? throw new ArgumentNullException(nameof(currentUser));
        }
        public UserData CurrentUser { get; }
    }
}
