namespace Sydenor.Backend.Device.Autoscan
{
    /// <summary>
    /// Step of the automatic device setup.
    /// </summary>
    public enum AutoscanProgress
    {
        /// <summary>
        /// None before a controller starts. Scan while waiting for a device. ConnectPower or
        /// ConnectOther while a device connects.
        /// </summary>
        None = 0,
        Scan = 1,
        ConnectPower = 2,
        ConnectOther = 3
    }
}
