/*
 * Turns multiplayer client states into user-facing text and decides which states get logged or
 * flashed. The four states with localized messages are the same four that both predicates accept.
 */
using MPCommon;

namespace Sydenor.Utils
{
    public static class UIMpClientStateHelper
    {
        public static string UIMessageString(ClientState state)
        {
            switch (state)
            {
                case ClientState.ServerRefusedRiderAlreadyConnected:
                    return I18n.Other.Get("netUserAlreadyConnected");
                case ClientState.ServerRefusedOldClient:
                    return I18n.Other.Get("netVersionNotSupported");
                case ClientState.Banned:
                    return I18n.Other.Get("netUserBannedInRoom");
                case ClientState.DisconnectedByNetwork:
                    return I18n.Other.Get("netMultiplayerConnectionFail");
                default:
                    // Every other state falls back to the enum member name rather than localized
                    // text.
                    return state.ToString();
            }
        }

        public static bool ShouldLogStateChange(ClientState state)
        {
            // The state list here matches ShouldShowFlashMessage and the localized cases above. A
            // state added to only one of them would be logged, flashed or translated
            // inconsistently.
            return state == ClientState.ServerRefusedRiderAlreadyConnected ||
                   state == ClientState.ServerRefusedOldClient || state == ClientState.Banned ||
                   state == ClientState.DisconnectedByNetwork;
        }

        public static bool ShouldShowFlashMessage(ClientState state)
        {
            return state == ClientState.ServerRefusedRiderAlreadyConnected ||
                   state == ClientState.ServerRefusedOldClient || state == ClientState.Banned ||
                   state == ClientState.DisconnectedByNetwork;
        }
    }
}
