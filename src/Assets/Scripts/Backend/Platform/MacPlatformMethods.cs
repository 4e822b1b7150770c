/*
 * Gives the Mac a device id made of "OSX_" plus Unity's deviceUniqueIdentifier, and makes bringing
 * the window to front do nothing.
 */
using JetBrains.Annotations;
using UnityEngine;

namespace Sydenor.Backend.Platform
{
    /// <inheritdoc />
    [UsedImplicitly]
    public class MacPlatformMethods : PlatformMethods
    {
        /// <inheritdoc />
        protected override string GetDeviceId()
        {
            return "OSX_" + SystemInfo.deviceUniqueIdentifier;
        }

        /// <inheritdoc />
        public override void BringAppWindowToFront()
        {
        }
    }
}
