/*
 * Defines the contract for a Bluetooth LE hardware layer and the types around it. A caller scans
 * with a service filter and gets each BleAdvertisementInfo through PeripheralDiscoveredCallback.
 * It then connects a BlePeripheralInfo, discovers its services, then the characteristics of one
 * BleServiceInfo, and finally reads, writes or subscribes to a BleCharacteristicInfo, each step
 * taking the info type that the previous step's callback delivers. Every callback receives the
 * IBleHwInterface that raised it, and results arrive wrapped in BleResponse, with a typed payload
 * where a step yields data.
 */
using System;
using System.Collections.Generic;
using Sydenor.Backend.Device.Ble.Scan;

namespace Sydenor.Backend.Device.Ble.HwInterface
{
    /// <summary>
    /// One bit per property, all within a single byte, so 18 means Read (2) plus Notify (16).
    /// </summary>
    [Flags]
    public enum BleCharacteristicProperties
    {
        Broadcast = 1,
        Read = 2,
        WriteWithoutResponse = 4,
        Write = 8,
        Notify = 16,
        Indicate = 32,
        SignedWrites = 64,
        ExtendedProperties = 128
    }

    /// <summary>
    /// WriteWithResponse is 0, so default(BleCharacteristicWriteType) selects it.
    /// </summary>
    public enum BleCharacteristicWriteType
    {
        WriteWithResponse = 0,
        WriteWithoutResponse = 1
    }

    /// <summary>
    /// Only one code is named; other integer error values still fit the enum but print as plain
    /// numbers.
    /// </summary>
    public enum BleHwInterfaceErrorCodes
    {
        CBErrorConnectionLimitReached = 11
    }

    /// <summary>
    /// Members 0 to 11 tag the messages a hardware layer can emit, from logging and state changes
    /// through each step of connecting, discovering, reading and writing.
    /// </summary>
    public enum BleMessageType
    {
        Log = 0,
        HwInterfaceDeInitialized = 1,
        HwInterfaceError = 2,
        ManagerStateUpdated = 3,
        PeripheralDiscovered = 4,
        PeripheralConnected = 5,
        PeripheralDisconnected = 6,
        ServicesDiscovered = 7,
        CharacteristicsDiscovered = 8,
        CharacteristicUpdated = 9,
        CharacteristicWrote = 10,
        CharacteristicNotificationEnabled = 11
    }

    public delegate void BluetoothStateChangedCallback(IBleHwInterface hwInterface, BleState bleState);

    public delegate void CharacteristicNotificationEnabledCallback(IBleHwInterface hwInterface, BleCharacteristicInfo characteristic, BleResponse response);

    public delegate void CharacteristicReadCallback(IBleHwInterface hwInterface, BleCharacteristicInfo characteristic, BleResponse<byte[]> response);

    public delegate void CharacteristicWroteCallback(IBleHwInterface hwInterface, BleCharacteristicInfo characteristic, BleResponse<BleCharacteristicWriteType> response);

    public delegate void CharacteristicsDiscoveredCallback(IBleHwInterface hwInterface, BleServiceInfo service, BleResponse<List<BleCharacteristicInfo>> response);

    public delegate void HwInterfaceErrorCallback(IBleHwInterface hwInterface, BleHwInterfaceError error);

    public delegate void PeripheralConnectedCallback(IBleHwInterface hwInterface, BlePeripheralInfo peripheral, BleResponse response);

    public delegate void PeripheralDisconnectedCallback(IBleHwInterface hwInterface, BlePeripheralInfo peripheral, BleResponse response);

    public delegate void PeripheralDiscoveredCallback(IBleHwInterface hwInterface, BleAdvertisementInfo advInfo);

    public delegate void ServicesDiscoveredCallback(IBleHwInterface hwInterface, BlePeripheralInfo peripheral, BleResponse<List<BleServiceInfo>> response);

    /// <summary>
    /// Text markers for whether a message's status is success or error.
    /// </summary>
    public static class HwInterfaceConst
    {
        public const string BleMessageStatusSuccess = "BleMessageStatusSuccess";
        public const string BleMessageStatusError = "BleMessageStatusError";
    }

    /// <summary>
    /// Disposable; IsDisposed lets callers check before use, and BleState is the state that
    /// BluetoothStateChangedEvent reports.
    /// </summary>
    public interface IBleHwInterface : IDisposable
    {
        BleState BleState { get; }

        bool IsDisposed { get; }

        event BluetoothStateChangedCallback BluetoothStateChangedEvent;
        event HwInterfaceErrorCallback HwInterfaceErrorEvent;
        event PeripheralDisconnectedCallback PeripheralDisconnectedEvent;
        /// <summary>
        /// Reads and writes have both a per-call callback parameter and these interface-wide
        /// events.
        /// </summary>
        event CharacteristicReadCallback CharacteristicReadEvent;
        event CharacteristicWroteCallback CharacteristicWroteEvent;

        void ScanForPeripheralsWithServices(List<Guid> serviceUuid, PeripheralDiscoveredCallback callback);

        void StopScan();

        /// <summary>
        /// Looks a peripheral up by its address string and returns a BlePeripheralInfo that
        /// ConnectPeripheral and DiscoverServices accept.
        /// </summary>
        BlePeripheralInfo GetPeripheral(string address);

        void ConnectPeripheral(BlePeripheralInfo peripheral, PeripheralConnectedCallback callback);

        void DisconnectPeripheral(BlePeripheralInfo peripheral, PeripheralDisconnectedCallback callback);

        /// <summary>
        /// Takes no callback, unlike DisconnectPeripheral.
        /// </summary>
        void ReleasePeripheral(BlePeripheralInfo peripheral);

        void DiscoverServices(BlePeripheralInfo peripheral, ServicesDiscoveredCallback callback);

        void DiscoverCharacteristic(BleServiceInfo service, CharacteristicsDiscoveredCallback callback);

        void ReadCharacteristic(BleCharacteristicInfo characteristic, CharacteristicReadCallback callback);

        /// <summary>
        /// The only method here besides GetPeripheral that returns a value; the callback separately
        /// receives a response carrying the write type.
        /// </summary>
        bool WriteCharacteristic(BleCharacteristicInfo characteristic, byte[] data, BleCharacteristicWriteType writeType, CharacteristicWroteCallback callback);

        void SubscribeCharacteristic(BleCharacteristicInfo characteristic, CharacteristicNotificationEnabledCallback callback);
    }
}
