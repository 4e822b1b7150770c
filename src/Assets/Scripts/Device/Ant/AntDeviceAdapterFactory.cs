/*
 * Supplies the Windows hardware interface as the platform ANT interface. It also reports from
 * Unity's runtime platform whether ANT+ is supported, which is true only for Windows and macOS
 * editor or player builds and for Android.
 */
using Sydenor.Backend.Device.Ant.HwInterface;
using Sydenor.Backend.Device.Ant.HwInterface.Win;
using UnityEngine;

namespace Sydenor.Backend.Device.Ant {
    public static class AntDeviceAdapterFactory {

        public static IAntHwInterface CreatePlatformHwInterface()
        {
            return AntWinHwInterface.GetInterface();
        }

        public static bool AntPlusSupported =>
            Application.platform == RuntimePlatform.WindowsEditor ||
            Application.platform == RuntimePlatform.WindowsPlayer ||
            Application.platform == RuntimePlatform.OSXEditor ||
            Application.platform == RuntimePlatform.OSXPlayer ||
            Application.platform == RuntimePlatform.Android;
    }
}
