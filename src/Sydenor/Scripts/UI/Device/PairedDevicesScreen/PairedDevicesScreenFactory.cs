/*
 * Maps a sport profile to its paired devices screen: cycling and running each get their own
 * screen, and any other value throws ArgumentOutOfRangeException naming the argument.
 */
using System;
using Sydenor.Backend.User.Settings;
using Sydenor.UI.Device.Cycling;
using Sydenor.UI.Device.Running;
using PeldaRia.UI;

namespace Sydenor.UI.Device
{
    /// <summary>
    /// Creates the appropriate paired devices screen based on the SportProfile.
    /// </summary>
    public static class PairedDevicesScreenFactory
    {
        public static UIScreen CreateScreen(SportProfile profile)
        {
            switch (profile)
            {
                case SportProfile.Cycling:
                    return CyclingPairedDevicesScreenBase.CreateScreen();
                case SportProfile.Running:
                    return RunningPairedDevicesScreenBase.CreateScreen();
                default:
                    // No fallback screen exists, so every profile that can reach here needs a case
                    // of its own.
                    throw new ArgumentOutOfRangeException(nameof(profile), profile, null);
            }
        }
    }
}
