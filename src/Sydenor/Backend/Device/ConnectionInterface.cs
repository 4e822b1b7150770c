/*
 * Lists the transports through which a device can be reached and gives each one a numeric
 * priority.
 */
using System;

namespace Sydenor.Backend.Device
{
    /// <summary>
    /// Transport through which a device is reached.
    /// </summary>
    public enum ConnectionInterface
    {
        ANT = 0,
        BLE = 1,
        Simulator = 2,
        LorvaVo = 3,
        Mock = 4,
        SydenorRemote = 5
    }

    public static class ConnectionInterfaceExtension
    {
        /// <summary>
        /// ANT ranks 1 and every other defined interface ranks 0; a value outside the enum throws
        /// ArgumentOutOfRangeException, so any new member must also be added to this switch.
        /// </summary>
        public static int Priority(this ConnectionInterface i)
        {
            switch (i)
            {
                case ConnectionInterface.ANT:
                {
                    return 1;
                }
                case ConnectionInterface.BLE:
                case ConnectionInterface.Simulator:
                case ConnectionInterface.LorvaVo:
                case ConnectionInterface.Mock:
                case ConnectionInterface.SydenorRemote:
                {
                    return 0;
                }
                default:
                {
                    throw new ArgumentOutOfRangeException(nameof(i), i, null);
                }
            }
        }
    }
}
