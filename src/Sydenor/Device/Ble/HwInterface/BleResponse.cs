namespace Sydenor.Backend.Device.Ble.HwInterface
{
    /// <summary>
    /// Result of a request to the BLE hardware interface.
    /// </summary>
    public class BleResponse
    {
        public bool IsSuccess { get; set; }

        public BleHwInterfaceError Error { get; set; }

        public override string ToString()
        {
            return IsSuccess ? "Success" : $"Failed: {Error}";
        }
    }

    /// <summary>
    /// Result of a request to the BLE hardware interface carrying data (a characteristic value, the discovered services...).
    /// </summary>
    public class BleResponse<T> : BleResponse
    {
        public T Data { get; set; }
    }
}
