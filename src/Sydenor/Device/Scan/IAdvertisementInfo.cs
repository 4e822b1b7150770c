/*
 * Advertisement data from a scan: Merge takes a newer advertisement and returns an
 * IAdvertisementInfo, and CreateDeviceInfo builds the device record from it.
 */
namespace Sydenor.Backend.Device.Scan
{
    public interface IAdvertisementInfo
    {
        int Rssi { get; }

        IAdvertisementInfo Merge(IAdvertisementInfo newInfo);

        DeviceInfo CreateDeviceInfo();
    }
}
