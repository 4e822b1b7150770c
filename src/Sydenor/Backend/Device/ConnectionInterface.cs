using System;

namespace Sydenor.Backend.Device
{
    public static class ConnectionInterfaceExtension
    {
        public static int Priority(this ConnectionInterface i)
        {
            switch (i)
            {
                case ConnectionInterface.Ant:
                {
                    return 1;
                }
                case ConnectionInterface.Ble:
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
