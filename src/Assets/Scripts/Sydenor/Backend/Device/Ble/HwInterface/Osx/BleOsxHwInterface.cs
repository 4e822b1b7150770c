/*
 * Bridges Unity code to a native macOS Bluetooth LE plugin through P/Invoke. GetInterface must run
 * first: it creates a persistent receiver GameObject with this component, registers a native
 * callback that forwards each plugin message through GameObject.SendMessage, and initializes the
 * plugin. Each public request stores its callback in the pending collection, keyed by the
 * peripheral, service or characteristic, and then calls the native function. Replies arrive as
 * strings in OnBluetoothMessage, which parses them, resolves peripherals through a per-address
 * cache, then removes and invokes the matching pending callback and raises the broadcast events.
 * Dispose clears all handlers and pending callbacks, destroys the receiver object and releases the
 * native side.
 */
#define NLOG_ALL

using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using AiUnity.NLog.Core;
using JetBrains.Annotations;
using Sydenor.Backend.Device.Ble.Scan;
using Sydenor.Backend.Settings;
using PeldaRia.Logging;
using PeldaRia.Utils;
using UnityEngine;
using UnityEngine.Assertions;

namespace Sydenor.Backend.Device.Ble.HwInterface.Osx
{
    /// <summary>
    /// One instance is meant to live on the receiver GameObject and is reached through the static
    /// unityOsxBridge field, which GetInterface fills and CleanUpResources clears.
    /// </summary>
    public class BleOsxHwInterface : MonoBehaviour, IBleHwInterface, IDisposable
    {
        /// <summary>
        /// Every native entry point in this class binds to this plugin name.
        /// </summary>
        private const string DllImportName = "OSXBLEPlugin";
        // Static instance for BleOsxHwInterface
        private static BleOsxHwInterface unityOsxBridge;

        // Callbacks of pending requests
        private readonly BleCallbackCollection callbacks = new BleCallbackCollection();

        // Native peripheral cache
        private readonly Dictionary<string, BleOsxPeripheralInfo> pCache =
            new Dictionary<string, BleOsxPeripheralInfo>();

        /// <summary>
        /// Backing stores for the public events. The add and remove accessors forward to += and -=,
        /// and Dispose calls RemoveAllHandlers on each one.
        /// </summary>
        protected WeakEvent<BluetoothStateChangedCallback> bluetoothStateChanged;
        protected WeakEvent<HwInterfaceErrorCallback> hwInterfaceError;
        protected WeakEvent<PeripheralDisconnectedCallback> peripheralDisconnectedEvent;
        protected WeakEvent<CharacteristicReadCallback> characteristicReadEvent;
        protected WeakEvent<CharacteristicWroteCallback> characteristicWroteEvent;
        /// <summary>
        /// Unlike the events, this holds a single listener. Each ScanForPeripheralsWithServices
        /// call replaces it, and StopScan and Dispose set it to null.
        /// </summary>
        protected PeripheralDiscoveredCallback peripheralDiscoveredCallback;
        /// <summary>
        /// ReleaseInterface stores this, and it runs when the plugin reports
        /// HwInterfaceDeInitialized. Dispose nulls it before calling ReleaseInterface(null).
        /// </summary>
        private Action deInitializedAction;
        /// <summary>
        /// Holds the enum default until the first ManagerStateUpdated message arrives.
        /// </summary>
        private BleState nativeState;

        //
        //=================IMPORTED CALLBACKS FROM NATIVE LIB=================//
        // For handling all notification from native library
        [DllImport(DllImportName, EntryPoint = "ConnectUnitySendMessageCallback")]
        private static extern void ConnectUnitySendMessageCallback(
            [MarshalAs(UnmanagedType.FunctionPtr)]
            UnitySendMessageCallbackDelegate callbackMethod);

        //=================IMPORTED FUNCTIONS FROM NATIVE LIB=================//
        [DllImport(DllImportName, EntryPoint = "OSXBluetoothLEConnectToPeripheral")]
        private static extern void OSXBluetoothLEConnectToPeripheral(string identifier);

        [DllImport(DllImportName, EntryPoint = "OSXBluetoothLEDisconnectAll")]
        private static extern void OSXBluetoothLEDisconnectAll();

        [DllImport(DllImportName, EntryPoint = "OSXBluetoothLEDisconnectPeripheral")]
        private static extern void OSXBluetoothLEDisconnectPeripheral(string identifier);

        /// <summary>
        /// The peripheral is identified by its address and the service by its id in the OSX string
        /// form.
        /// </summary>
        [DllImport(DllImportName, EntryPoint = "OSXBluetoothLEDiscoverCharacteristics")]
        private static extern void OSXBluetoothLEDiscoverCharacteristics(string identifier, string serviceId);

        [DllImport(DllImportName, EntryPoint = "OSXBluetoothLEDiscoverServices")]
        private static extern void OSXBluetoothLEDiscoverServices(string identifier);

        [DllImport(DllImportName, EntryPoint = "OSXBluetoothLEInitialize")]
        private static extern void OSXBluetoothLEInitialize();

        [DllImport(DllImportName, EntryPoint = "OSXBluetoothLEReadCharacteristic")]
        private static extern void OSXBluetoothLEReadCharacteristic(string identifier, string serviceId,
            string characteristicId);

        [DllImport(DllImportName, EntryPoint = "OSXBluetoothLERelease")]
        private static extern void OSXBluetoothLERelease();

        [DllImport(DllImportName, EntryPoint = "OSXBluetoothLEReleasePeripheral")]
        private static extern void OSXBluetoothLEReleasePeripheral(string identifier);

        /// <summary>
        /// Returns a pointer to a peripheral description string. GetPeripheral reads it with
        /// PtrToStringAuto and parses it like a discovery entry.
        /// </summary>
        [DllImport(DllImportName, EntryPoint = "OSXBluetoothLERetrievePeripheral")]
        private static extern IntPtr OSXBluetoothLERetrievePeripheral(string identifier);

        /// <summary>
        /// Service UUIDs are passed as one '|'-joined string, or as null when no filter is given.
        /// </summary>
        [DllImport(DllImportName, EntryPoint = "OSXBluetoothLEScanForPeripheralsWithServices")]
        private static extern void OSXBluetoothLEScanForPeripheralsWithServices(string serviceUuidsString,
            bool allowDuplicates);

        [DllImport(DllImportName, EntryPoint = "OSXBluetoothLEStopScan")]
        private static extern void OSXBluetoothLEStopScan();

        [DllImport(DllImportName, EntryPoint = "OSXBluetoothLESubscribeCharacteristic")]
        private static extern void OSXBluetoothLESubscribeCharacteristic(string identifier, string serviceId,
            string characteristicId);

        /// <summary>
        /// The byte array is sent together with its explicit length and a flag that asks for a
        /// write response.
        /// </summary>
        [DllImport(DllImportName, EntryPoint = "OSXBluetoothLEWriteCharacteristic")]
        private static extern void OSXBluetoothLEWriteCharacteristic(string identifier, string serviceId,
            string characteristicId, byte[] data, int length, bool withResponse);

        /// <summary>
        /// Verbose logging needs both the logger's debug level and the AppConfig switch. Inside
        /// this class the property also hides UnityEngine.Debug.
        /// </summary>
        private static bool Debug
        {
            get { return log.IsDebugEnabled && AppConfig.DebugBleHwInterface; }
        }

        private static bool Info
        {
            get { return log.IsInfoEnabled; }
        }

        public event BluetoothStateChangedCallback BluetoothStateChangedEvent
        {
            add { bluetoothStateChanged += value; }
            remove { bluetoothStateChanged -= value; }
        }

        public event HwInterfaceErrorCallback HwInterfaceErrorEvent
        {
            add { hwInterfaceError += value; }
            remove { hwInterfaceError -= value; }
        }

        public event PeripheralDisconnectedCallback PeripheralDisconnectedEvent
        {
            add { peripheralDisconnectedEvent += value; }
            remove { peripheralDisconnectedEvent -= value; }
        }

        public event CharacteristicReadCallback CharacteristicReadEvent
        {
            add { characteristicReadEvent += value; }
            remove { characteristicReadEvent -= value; }
        }

        public event CharacteristicWroteCallback CharacteristicWroteEvent
        {
            add { characteristicWroteEvent += value; }
            remove { characteristicWroteEvent -= value; }
        }

        /// <summary>
        /// The setter raises the state event only on an actual change. If the state is On and
        /// another On message arrives, nothing fires; a later Off fires once with Off.
        /// </summary>
        public BleState BleState
        {
            get => nativeState;
            private set
            {
                if (nativeState != value)
                {
                    nativeState = value;
                    if (Debug)
                        log.Debug($"BLE state changed: {value}");

                    SafeInvoke(bluetoothStateChanged, this, nativeState);
                }
            }
        }

        /// <summary>
        /// Set only at the end of Dispose. CheckDisposed reads it to reject calls after disposal.
        /// </summary>
        public bool IsDisposed { get; private set; }

        // Creates the receiver object and connects it to messages from the native plugin
        public static BleOsxHwInterface GetInterface()
        {
            // The Unity bool conversion is used here, so a destroyed component counts as missing
            // and a new receiver is built.
            if (!unityOsxBridge)
            {
                // An existing object with this name is reused. CleanUpResources later looks the
                // object up by the same name.
                var go = GameObject.Find("BluetoothLEReceiver");
                if (go == null)
                    go = new GameObject("BluetoothLEReceiver");

                if (go != null)
                    unityOsxBridge = go.AddComponent<BleOsxHwInterface>();

                // Keeps the receiver, and with it the message route from the plugin, alive across
                // scene loads.
                DontDestroyOnLoad(go);
                // The plugin calls this with three native string pointers. The object name is
                // ignored, and the command string is used as the name of the method to call on the
                // receiver, with the data string as its argument.
                ConnectUnitySendMessageCallback((objectName, commandName, commandData) =>
                {
                    var command = Marshal.PtrToStringAuto(commandName);
                    var data = Marshal.PtrToStringAuto(commandData);
                    // Messages are dropped once the bridge has been cleared or its GameObject is
                    // inactive.
                    if (unityOsxBridge != null && unityOsxBridge.gameObject.activeInHierarchy)
                        unityOsxBridge.gameObject.SendMessage(command, data);
                });

                // The callback is registered before the plugin is initialized, so messages the
                // plugin sends once initialized already have a route to the receiver.
                OSXBluetoothLEInitialize();
            }

            return unityOsxBridge;
        }

        /// <summary>
        /// A duplicate connect request is only logged, not refused. The callback is added and the
        /// native connect is issued again. The reply is matched through the peripheral key in
        /// ProcessPeripheralConnectedMessage.
        /// </summary>
        public void ConnectPeripheral(BlePeripheralInfo peripheral, PeripheralConnectedCallback callback)
        {
            CheckDisposed();

            if (callbacks.CallbackExists<PeripheralConnectedCallback>(peripheral) && Debug)
                log.Debug($"There is already running connect request for peripheral - [{peripheral}]");

            if (Info)
                log.Info($"Connecting to device {peripheral}");

            callbacks.Add(peripheral, callback);
            OSXBluetoothLEConnectToPeripheral(peripheral.Address);
        }

        /// <summary>
        /// Every pending callback keyed by this peripheral is dropped first, so only the new
        /// disconnect callback is left to receive the reply.
        /// </summary>
        public void DisconnectPeripheral(BlePeripheralInfo peripheral, PeripheralDisconnectedCallback callback)
        {
            CheckDisposed();
            if (callbacks.CallbackExists<PeripheralDisconnectedCallback>(peripheral) && Debug)
                log.Debug($"There is already running disconnect request for peripheral - [{peripheral}]");

            // Cleanup all existing callbacks for peripheral
            callbacks.Clear(peripheral);
            callbacks.Add(peripheral, callback);
            OSXBluetoothLEDisconnectPeripheral(peripheral.Address);
        }

        /// <summary>
        /// The pending callback is keyed by the service, and the reply is matched by parsing the
        /// service from the message.
        /// </summary>
        public void DiscoverCharacteristic(BleServiceInfo service, CharacteristicsDiscoveredCallback callback)
        {
            CheckDisposed();

            if (callbacks.CallbackExists<CharacteristicsDiscoveredCallback>(service) && Debug)
                log.Debug($"There is already running discover characteristics request for service - [{service}]");

            callbacks.Add(service, callback);
            OSXBluetoothLEDiscoverCharacteristics(service.Peripheral.Address, service.Id.OsxString());
        }

        /// <summary>
        /// The pending callback is keyed by the peripheral. The reply arrives as ServicesDiscovered
        /// and is handled by ProcessDiscoveredServicesMessage.
        /// </summary>
        public void DiscoverServices(BlePeripheralInfo peripheral, ServicesDiscoveredCallback callback)
        {
            CheckDisposed();

            if (callbacks.CallbackExists<ServicesDiscoveredCallback>(peripheral) && Debug)
                log.Debug($"There is already running discover services request for peripheral - [{peripheral}]");

            callbacks.Add(peripheral, callback);
            OSXBluetoothLEDiscoverServices(peripheral.Address);
        }

        /// <summary>
        /// Repeated calls return at this guard once the first call has finished.
        /// </summary>
        public void Dispose()
        {
            if (IsDisposed)
                return;

            // Trigger state event prior all event handlers is cleaned
            BleState = BleState.Unknown;

            // Handlers are removed only after the Unknown state has been reported, so subscribers
            // see that final state change.
            bluetoothStateChanged?.RemoveAllHandlers();
            hwInterfaceError?.RemoveAllHandlers();
            peripheralDisconnectedEvent?.RemoveAllHandlers();
            characteristicReadEvent?.RemoveAllHandlers();
            characteristicWroteEvent?.RemoveAllHandlers();
            peripheralDiscoveredCallback = null;
            deInitializedAction = null;

            callbacks?.ClearAll();
            // This destroys the receiver GameObject and nulls the static bridge. Unity defers
            // Destroy, so the later OnDestroy call to Dispose finds IsDisposed already set and
            // returns.
            CleanUpResources();
            // By this point the static bridge is null, so only the native release runs and no
            // deinitialization action is stored.
            ReleaseInterface(null);

            IsDisposed = true;
        }

        /// <summary>
        /// A synchronous native lookup. The result is parsed but not added to the peripheral cache.
        /// A null or empty reply gives null, and a malformed reply raises
        /// BlePeripheralInfoParseException from the parser.
        /// </summary>
        public BlePeripheralInfo GetPeripheral(string address)
        {
            CheckDisposed();

            // An empty address is rejected with ArgumentNullException, the same as null.
            if (String.IsNullOrEmpty(address))
                throw new ArgumentNullException(nameof(address));

            var message = Marshal.PtrToStringAuto(OSXBluetoothLERetrievePeripheral(address));

            if (!String.IsNullOrEmpty(message))
                return BleOsxPeripheralInfo.ParseFromString(message);
            return null;
        }

        //
        //=================UNITY EVENTS FROM NATIVE PLUGIN=================//
        [UsedImplicitly]
        public void OnBluetoothMessage(string messageString)
        {
            // Reached through SendMessage from the native callback registered in GetInterface. A
            // null payload is ignored.
            if (messageString == null) return;
            // The parsed message carries a type and a list of string fields. Each handler checks
            // the field count it needs before indexing.
            var message = BleBaseMessage.ParseStringMessage(messageString);
            switch (message.Type)
            {
                case BleMessageType.Log:
                    if (Debug && message.Content.Count > 0)
                        log.Debug(message.Content.First());
                    break;
                case BleMessageType.ManagerStateUpdated:
                    // Only the first field is read, as a native state name, and it is mapped
                    // through AdapterStateFromString.
                    BleState = AdapterStateFromString(message.Content.First());
                    break;

                // Field layout: [0] peripheral string, [1] RSSI, [2] connectable flag, [3..]
                // advertisement entries as "Key-Value". Missing or unparsable fields keep the
                // defaults below: RSSI 0, not connectable, no UUIDs and no manufacturer data.
                case BleMessageType.PeripheralDiscovered:
                    if (message.Content.Count > 0)
                    {
                        var rssi = 0;
                        var isConnectable = false;
                        List<Guid> advServiceUuids = null;
                        byte[] manufacturerSpecificData = null;

                        // The peripheral goes through the cache, so the advertisement references
                        // the shared instance and a newly reported name updates it.
                        var peripheralInfo = AddOrUpdatePeripheral(
                            BleOsxPeripheralInfo.ParseFromString(message.Content[0]));

                        if (message.Content.Count > 1) int.TryParse(message.Content[1], out rssi);
                        if (message.Content.Count > 2)
                        {
                            int isConnectableInt;
                            int.TryParse(message.Content[2], out isConnectableInt);
                            // Only the exact value 1 counts as connectable. A value of 0, any
                            // other number or unparsable text gives false.
                            isConnectable = isConnectableInt == 1;
                        }

                        if (message.Content.Count > 3)
                        {
                            foreach (var advData in message.Content.Skip(3))
                            {
                                // The split is at the first '-' only.
                                // "AdvServiceUUIDs-<uuid1>|<uuid2>" yields key "AdvServiceUUIDs"
                                // and the value "<uuid1>|<uuid2>", with the dashes inside each
                                // UUID kept.
                                var keyValue = advData.Split(new[] { '-' }, 2, StringSplitOptions.RemoveEmptyEntries);
                                if (keyValue.Length > 1)
                                    switch (keyValue[0])
                                    {
                                        case "AdvServiceUUIDs":
                                            advServiceUuids = new List<Guid>();
                                            // Each '|'-separated entry must be a D-format GUID.
                                            // Entries that fail are skipped without notice.
                                            var uuidString = keyValue[1].Split('|');
                                            foreach (var s in uuidString)
                                                if (Guid.TryParseExact(s, "D", out var serviceUuid))
                                                    advServiceUuids.Add(serviceUuid);
                                            break;
                                        case "AdvManufactureSpecificData":
                                            // An invalid Base64 value makes
                                            // Convert.FromBase64String throw a FormatException out
                                            // of OnBluetoothMessage.
                                            manufacturerSpecificData = Convert.FromBase64String(keyValue[1]);
                                            break;
                                        default:
                                            break;
                                    }
                            }
                        }

                        var advertisementInfo =
                            new BleAdvertisementInfo(peripheralInfo, rssi, isConnectable, advServiceUuids,
                                manufacturerSpecificData);
                        // Goes to the single scan listener set by ScanForPeripheralsWithServices.
                        SafeInvoke(peripheralDiscoveredCallback, this, advertisementInfo);
                    }

                    break;

                case BleMessageType.PeripheralConnected:
                    ProcessPeripheralConnectedMessage(message);
                    break;

                case BleMessageType.PeripheralDisconnected:
                    ProcessPeripheralDisconnectedMessage(message);
                    break;

                case BleMessageType.ServicesDiscovered:
                    ProcessDiscoveredServicesMessage(message);
                    break;

                case BleMessageType.CharacteristicsDiscovered:
                    ProcessDiscoveredCharacteristicsMessage(message);
                    break;

                case BleMessageType.CharacteristicUpdated:
                    ProcessCharacteristicUpdatedMessage(message);
                    break;

                case BleMessageType.CharacteristicWrote:
                    ProcessCharacteristicWroteMessage(message);
                    break;

                case BleMessageType.CharacteristicNotificationEnabled:
                    ProcessNotificationEnabledMessage(message);
                    break;

                case BleMessageType.HwInterfaceDeInitialized:
                    // The stored action runs before the receiver object is destroyed and the
                    // static bridge is cleared.
                    deInitializedAction?.Invoke();
                    CleanUpResources();
                    break;

                case BleMessageType.HwInterfaceError:
                    // Native interface errors are parsed and logged at warning level.
                    if (message.Content.Count > 0)
                    {
                        var interfaceError = BleHwInterfaceError.ParseFromString(message.Content.First());
                        log.Warn(interfaceError.ToString());
                    }

                    break;

                default:
                    // Any message type not listed above aborts handling with an exception.
                    throw new ArgumentOutOfRangeException(nameof(message.Type), message.Type,
                        "Unsupported message type");
            }
        }

        /// <summary>
        /// The reply arrives as a CharacteristicUpdated message, the same type used for
        /// notification values. So each read result also reaches CharacteristicReadEvent
        /// subscribers.
        /// </summary>
        public void ReadCharacteristic(BleCharacteristicInfo characteristic, CharacteristicReadCallback callback)
        {
            CheckDisposed();

            if (callbacks.CallbackExists<CharacteristicReadCallback>(characteristic) && Debug)
                log.Debug(
                    $"There is already running request to read characteristics value for characteristics - [{characteristic}]");

            callbacks.Add(characteristic, callback);
            OSXBluetoothLEReadCharacteristic(characteristic.Peripheral.Address,
                characteristic.Service.Id.OsxString(), characteristic.Id.OsxString());
        }

        /// <summary>
        /// Pending callbacks for the peripheral are dropped before the plugin is asked to release
        /// it. No reply is expected here.
        /// </summary>
        public void ReleasePeripheral(BlePeripheralInfo peripheral)
        {
            CheckDisposed();

            callbacks.Clear(peripheral);
            OSXBluetoothLEReleasePeripheral(peripheral.Address);
        }

        public void ScanForPeripheralsWithServices(List<Guid> services, PeripheralDiscoveredCallback callback)
        {
            CheckDisposed();

            // A null callback throws before any native call. A valid one replaces any previous
            // scan listener.
            peripheralDiscoveredCallback = callback ??
                                           throw new ArgumentNullException(nameof(callback),
                                               "PeripheralDiscovered callback can not be null");

            string servicesString = null;
            // With two GUIDs the native side receives "a|b", where each part is OsxString of a
            // GUID. A null or empty list sends null.
            if (services != null && services.Count > 0)
                servicesString = string.Join("|", services.Select(s => s.OsxString()));

            // Duplicates are always allowed, so the plugin is asked to report a peripheral each
            // time it advertises.
            OSXBluetoothLEScanForPeripheralsWithServices(servicesString, true);
        }

        public void StopScan()
        {
            CheckDisposed();

            // The native scan is stopped before the listener is cleared. After this, discovery
            // messages find no listener.
            OSXBluetoothLEStopScan();
            peripheralDiscoveredCallback = null;
        }

        /// <summary>
        /// Completion arrives as CharacteristicNotificationEnabled. Later values come as
        /// CharacteristicUpdated and are raised through CharacteristicReadEvent.
        /// </summary>
        public void SubscribeCharacteristic(BleCharacteristicInfo characteristic,
            CharacteristicNotificationEnabledCallback callback)
        {
            CheckDisposed();

            if (callbacks.CallbackExists<CharacteristicNotificationEnabledCallback>(characteristic) && Debug)
                log.Debug(
                    $"There is already running request to subscribe for notification/indication for characteristics {characteristic}");

            callbacks.Add(characteristic, callback);
            OSXBluetoothLESubscribeCharacteristic(characteristic.Peripheral.Address,
                characteristic.Service.Id.OsxString(), characteristic.Id.OsxString());
        }

        public bool WriteCharacteristic(BleCharacteristicInfo characteristic, byte[] data,
            BleCharacteristicWriteType writeType, CharacteristicWroteCallback callback)
        {
            CheckDisposed();

            // Unlike the other requests, a second write to a characteristic with a write still
            // pending is refused and returns false. This check runs before data validation, so a
            // duplicate request with empty data returns false instead of throwing.
            if (callbacks.CallbackExists<CharacteristicWroteCallback>(characteristic))
            {
                if (Debug)
                    log.Debug("There is already running request to write characteristics - " +
                              $"[{characteristic}]. This write request is refused");

                return false;
            }

            if (data == null || data.Length == 0)
                throw new ArgumentException("Data can not be empty", nameof(data));

            callbacks.Add(characteristic, callback);
            // Every write type except WriteWithoutResponse asks the plugin for a response.
            var withResponse = writeType != BleCharacteristicWriteType.WriteWithoutResponse;
            OSXBluetoothLEWriteCharacteristic(characteristic.Peripheral.Address, characteristic.Service.Id.OsxString(),
                characteristic.Id.OsxString(), data, data.Length, withResponse);

            return true;
        }

        /// <summary>
        /// Maps the plugin's state names to BleState. Any unrecognized or null name gives Unknown.
        /// </summary>
        private static BleState AdapterStateFromString(string messagePayload)
        {
            switch (messagePayload)
            {
                case "BLEStateNotSupported":
                    return BleState.Unavailable;

                case "BLEStateResetting":
                    return BleState.Reseting;

                case "BLEStateUnauthorized":
                    return BleState.Unauthorize;

                case "BLEStatePowerOff":
                    return BleState.Off;

                case "BLEStatePowerOn":
                    return BleState.On;

                default:
                    return BleState.Unknown;
            }
        }

        /// <summary>
        /// Looks the receiver up by name instead of through the bridge. Clearing the static field
        /// makes the next GetInterface build a new receiver and initialize the plugin again.
        /// </summary>
        private static void CleanUpResources()
        {
            var go = GameObject.Find("BluetoothLEReceiver");
            if (go != null)
                Destroy(go);
            unityOsxBridge = null;
        }

        /// <summary>
        /// Precondition: at least two fields, which every caller checks. Field [1] equal to
        /// "BleMessageStatusSuccess" gives IsSuccess true; any other text gives false.
        /// </summary>
        private static BleResponse CreateBleResponse(BleBaseMessage message)
        {
            var status = message.Content[1];
            var bleResponse = new BleResponse { IsSuccess = status == "BleMessageStatusSuccess" };
            ReadBleResponseErrorIfAny(bleResponse, message);

            return bleResponse;
        }

        /// <summary>
        /// Same status handling as the non-generic version. Data is left at its default for the
        /// caller to fill.
        /// </summary>
        private static BleResponse<T> CreateBleResponse<T>(BleBaseMessage message)
        {
            var status = message.Content[1];
            var bleResponse = new BleResponse<T> { IsSuccess = status == "BleMessageStatusSuccess" };
            ReadBleResponseErrorIfAny(bleResponse, message);

            return bleResponse;
        }

        /// <summary>
        /// On failure the error description sits in field [2]. That is why failure replies shift
        /// later payload fields by one, as the write handler shows.
        /// </summary>
        private static void ReadBleResponseErrorIfAny(BleResponse bleResponse, BleBaseMessage message)
        {
            // Check if there error message
            if (!bleResponse.IsSuccess && message.Content.Count > 2)
                bleResponse.Error = BleHwInterfaceError.ParseFromString(message.Content[2]);
        }

        /// <summary>
        /// Stores the action to run when the plugin confirms deinitialization, then asks the plugin
        /// to release.
        /// </summary>
        private static void ReleaseInterface(Action action)
        {
            // Deinitialize callback
            if (unityOsxBridge != null)
                unityOsxBridge.deInitializedAction = action;

            OSXBluetoothLERelease();
        }

        private void CheckDisposed()
        {
            if (IsDisposed)
                throw new ObjectDisposedException("BleOsxHwInterface");
        }

        /// <summary>
        /// Drops every pending callback keyed by the peripheral.
        /// </summary>
        private void CleanUpPeripheral(BlePeripheralInfo peripheral)
        {
            callbacks.Clear(peripheral);
        }

        /// <summary>
        /// Unity calls this when the component or its GameObject is destroyed, including the
        /// deferred destruction started by Dispose. The guard in Dispose makes the second call do
        /// nothing.
        /// </summary>
        private void OnDestroy()
        {
            if (Info)
                log.Info("Quitting ble native stack unity binder object");

            Dispose();
        }

        /// <summary>
        /// A pending read callback is removed and invoked once, and then the read event fires for
        /// all subscribers. Notification values with no pending read reach only the event. Data is
        /// set only on success with a field [2]; otherwise it stays null.
        /// </summary>
        private void ProcessCharacteristicUpdatedMessage(BleBaseMessage message)
        {
            if (message.Content.Count > 1)
            {
                var characteristic = BleOsxCharacteristicInfo.ParseFromString(message.Content[0]);
                var response = CreateBleResponse<byte[]>(message);
                if (response.IsSuccess && message.Content.Count > 2)
                    response.Data = Convert.FromBase64String(message.Content[2]);

                callbacks.RemoveAndInvoke<CharacteristicReadCallback>(characteristic, a => { a.Invoke(this, characteristic, response); });
                SafeInvoke(characteristicReadEvent, this, characteristic, response);
            }
        }

        /// <summary>
        /// On success the write type is in field [2]. On failure field [2] holds the error, so the
        /// write type is read from [3]. If it is missing or unparsable, Data keeps its default.
        /// </summary>
        private void ProcessCharacteristicWroteMessage(BleBaseMessage message)
        {
            if (message.Content.Count > 1)
            {
                var characteristic = BleOsxCharacteristicInfo.ParseFromString(message.Content[0]);
                var response = CreateBleResponse<BleCharacteristicWriteType>(message);
                if (response.IsSuccess)
                {
                    int writeTypeInt;
                    if (message.Content.Count > 2 && int.TryParse(message.Content[2], out writeTypeInt))
                        response.Data = (BleCharacteristicWriteType)writeTypeInt;
                }
                else
                {
                    int writeTypeInt;
                    if (message.Content.Count > 3 && int.TryParse(message.Content[3], out writeTypeInt))
                        response.Data = (BleCharacteristicWriteType)writeTypeInt;
                }

                callbacks.RemoveAndInvoke<CharacteristicWroteCallback>(characteristic, a => { a.Invoke(this, characteristic, response); });
                SafeInvoke(characteristicWroteEvent, this, characteristic, response);
            }
        }

        /// <summary>
        /// The service in field [0] is the callback key. Characteristic entries start at field [2].
        /// </summary>
        private void ProcessDiscoveredCharacteristicsMessage(BleBaseMessage message)
        {
            if (message.Content.Count > 1)
            {
                var service = BleOsxServiceInfo.ParseFromString(message.Content[0]);
                var response = CreateBleResponse<List<BleCharacteristicInfo>>(message);
                if (response.IsSuccess && message.Content.Count > 2)
                {
                    var characteristics = new List<BleCharacteristicInfo>();
                    // Each entry must belong to the same service. Mismatches and ArgumentException
                    // parse errors are logged and skipped, so one bad entry does not drop the
                    // rest.
                    foreach (var characteristic in message.Content.Skip(2))
                        try
                        {
                            var characteristicInfo = BleOsxCharacteristicInfo.ParseFromString(characteristic);
                            if (characteristicInfo.Service.Equals(service))
                                characteristics.Add(characteristicInfo);
                            else
                                throw new ArgumentException(
                                    $"Inconsistent data for service ${service} - invalid characteristic info [{characteristicInfo}]");
                        }
                        catch (ArgumentException e)
                        {
                            log.Error(e, e.Message);
                        }

                    // With a success status but no entries, this line is not reached and Data
                    // stays null rather than an empty list.
                    response.Data = characteristics;
                }

                // The pending discovery callback keyed by the service is removed and invoked once.
                callbacks.RemoveAndInvoke<CharacteristicsDiscoveredCallback>(service, a => { a.Invoke(this, service, response); });
            }
        }

        /// <summary>
        /// The peripheral is resolved through the cache and used as the callback key. Service
        /// entries follow from field [2], and entries belonging to another peripheral are logged
        /// and skipped.
        /// </summary>
        private void ProcessDiscoveredServicesMessage(BleBaseMessage message)
        {
            if (message.Content.Count > 1)
            {
                var peripheralInfo = AddOrUpdatePeripheral(
                    BleOsxPeripheralInfo.ParseFromString(message.Content[0]));

                var response = CreateBleResponse<List<BleServiceInfo>>(message);
                if (response.IsSuccess && message.Content.Count > 2)
                {
                    var services = new List<BleServiceInfo>();
                    foreach (var service in message.Content.Skip(2))
                        try
                        {
                            var serviceInfo = BleOsxServiceInfo.ParseFromString(service);
                            if (serviceInfo.Peripheral.Equals(peripheralInfo))
                                services.Add(serviceInfo);
                            else
                                throw new ArgumentException(
                                    $"Inconsistent data for peripheral ${peripheralInfo} - invalid service info [{serviceInfo}]");
                        }
                        catch (ArgumentException e)
                        {
                            log.Error(e, e.Message);
                        }

                    response.Data = services;
                }

                callbacks.RemoveAndInvoke<ServicesDiscoveredCallback>(peripheralInfo, a => { a.Invoke(this, peripheralInfo, response); });
            }
        }

        /// <summary>
        /// Carries only a status and an optional error, with no payload. The pending subscribe
        /// callback for the characteristic is removed and invoked once.
        /// </summary>
        private void ProcessNotificationEnabledMessage(BleBaseMessage message)
        {
            if (message.Content.Count > 1)
            {
                var characteristic = BleOsxCharacteristicInfo.ParseFromString(message.Content[0]);
                var response = CreateBleResponse(message);
                callbacks.RemoveAndInvoke<CharacteristicNotificationEnabledCallback>(characteristic, a => { a.Invoke(this, characteristic, response); });
            }
        }

        /// <summary>
        /// The cached peripheral is the key used to find the pending connect callback stored by
        /// ConnectPeripheral.
        /// </summary>
        private void ProcessPeripheralConnectedMessage(BleBaseMessage message)
        {
            if (message.Content.Count > 1)
            {
                var peripheralInfo = AddOrUpdatePeripheral(
                    BleOsxPeripheralInfo.ParseFromString(message.Content[0]));
                var response = CreateBleResponse(message);

                if (Info)
                    log.Info($"Device connected {peripheralInfo} - {response}");

                callbacks.RemoveAndInvoke<PeripheralConnectedCallback>(peripheralInfo, a => { a.Invoke(this, peripheralInfo, response); });
            }
        }

        /// <summary>
        /// Handles both requested and unsolicited disconnects. Disconnect callbacks are copied
        /// before CleanUpPeripheral drops every pending callback for the peripheral. The broadcast
        /// event then fires, and the copied callbacks run last with the same response.
        /// </summary>
        private void ProcessPeripheralDisconnectedMessage(BleBaseMessage message)
        {
            if (message.Content.Count > 1)
            {
                var peripheralInfo = AddOrUpdatePeripheral(
                    BleOsxPeripheralInfo.ParseFromString(message.Content[0]));

                var response = CreateBleResponse(message);

                // Cache disconnect callbacks
                var disconnectedCallbacks = callbacks.GetCallbacks<PeripheralDisconnectedCallback>(peripheralInfo);

                if (Info)
                    log.Info($"Device disconnected {peripheralInfo} - {response}");

                // Clean up all callbacks for unexpected disconnect
                CleanUpPeripheral(peripheralInfo);
                SafeInvoke(peripheralDisconnectedEvent, this, peripheralInfo, response);
                // Invoke cached callbacks
                disconnectedCallbacks?.ForEach(c => { c.Invoke(this, peripheralInfo, response); });
            }
        }

        /// <summary>
        /// Each address is stored once, and later sightings update only a non-empty name. If "Name"
        /// is first seen and a later message has no name, the cached instance keeps "Name". Every
        /// message referring to that address gets the same object.
        /// </summary>
        private BlePeripheralInfo AddOrUpdatePeripheral(BleOsxPeripheralInfo info)
        {
            if (!pCache.ContainsKey(info.Address))
                pCache[info.Address] = info;
            else if (!string.IsNullOrEmpty(info.Name))
                pCache[info.Address].SetName(info.Name);

            return pCache[info.Address];
        }

        #region Native BLE callback Invoker

        /// <summary>
        /// Each overload packs its arguments into an object array in the delegate's parameter order
        /// and hands it, with the logger, to ExceptionUtils.SafeInvoke.
        /// </summary>
        protected static void SafeInvoke(WeakEvent<BluetoothStateChangedCallback> callback,
            IBleHwInterface hwInterface, BleState bleState)
        {
            ExceptionUtils.SafeInvoke(callback, new object[] { hwInterface, bleState }, log);
        }

        protected static void SafeInvoke(WeakEvent<HwInterfaceErrorCallback> callback,
            IBleHwInterface hwInterface, BleHwInterfaceError error)
        {
            ExceptionUtils.SafeInvoke(callback, new object[] { hwInterface, error }, log);
        }

        protected static void SafeInvoke(WeakEvent<PeripheralDisconnectedCallback> callback,
            IBleHwInterface hwInterface, BlePeripheralInfo peripheral, BleResponse response)
        {
            ExceptionUtils.SafeInvoke(callback, new object[] { hwInterface, peripheral, response }, log);
        }

        protected static void SafeInvoke(WeakEvent<CharacteristicReadCallback> callback,
            IBleHwInterface hwInterface, BleCharacteristicInfo characteristic, BleResponse<byte[]> response)
        {
            ExceptionUtils.SafeInvoke(callback, new object[] { hwInterface, characteristic, response }, log);
        }

        protected static void SafeInvoke(WeakEvent<CharacteristicWroteCallback> callback,
            IBleHwInterface hwInterface, BleCharacteristicInfo characteristic,
            BleResponse<BleCharacteristicWriteType> response)
        {
            ExceptionUtils.SafeInvoke(callback, new object[] { hwInterface, characteristic, response }, log);
        }

        protected static void SafeInvoke(PeripheralDiscoveredCallback callback,
            IBleHwInterface hwInterface, BleAdvertisementInfo advInfo)
        {
            ExceptionUtils.SafeInvoke(callback, new object[] { hwInterface, advInfo }, log);
        }

        #endregion

        #region BleHwInfo implementations

        /// <summary>
        /// Parses "&lt;props&gt;|&lt;characteristic-guid&gt;|&lt;service part&gt;". The split stops
        /// at three parts, so the service part keeps its own '|' separators and is passed whole to
        /// the service parser.
        /// </summary>
        private class BleOsxCharacteristicInfo : BleCharacteristicInfo
        {
            private BleOsxCharacteristicInfo(Guid id, BleServiceInfo service, BleCharacteristicProperties properties) :
                base(id, service, properties)
            {
            }

            // ${Properties}|${Id}|ServiceId
            public static BleCharacteristicInfo ParseFromString(string message)
            {
                if (string.IsNullOrEmpty(message))
                    throw new ArgumentNullException(nameof(message));

                var parts = message.Split(new[] { '|' }, 3, StringSplitOptions.RemoveEmptyEntries);

                if (parts.Length < 3)
                    throw new ArgumentException($"Invalid string [{message}]");

                int properties;
                // Properties must be an integer bitmask. It is cast directly to
                // BleCharacteristicProperties.
                if (!int.TryParse(parts[0], out properties))
                    throw new ArgumentException($"Invalid characteristic properties [{parts[0]}]. " +
                                                $"Properties mut be passed as int representing binary mask");

                // The id must be a GUID in D format, with hyphens and no braces.
                if (!Guid.TryParseExact(parts[1], "D", out var uuid))
                    throw new ArgumentException(
                        $"Invalid characteristic id [{parts[1]}]. Characteristic ID be valid Guid string");

                var serviceInfo = BleOsxServiceInfo.ParseFromString(parts[2]);
                return new BleOsxCharacteristicInfo(uuid, serviceInfo, (BleCharacteristicProperties)properties);
            }
        }

        /// <summary>
        /// Parses "&lt;address-guid&gt;|name" with the name optional. The split is limited to two
        /// parts, so the name may itself contain '|'.
        /// </summary>
        private class BleOsxPeripheralInfo : BlePeripheralInfo
        {
            private BleOsxPeripheralInfo(string address, string name) : base(address, name)
            {
            }

            /// <summary>
            /// Called only by AddOrUpdatePeripheral, to refresh the name of an already cached
            /// peripheral.
            /// </summary>
            public void SetName(string name)
            {
                Name = name;
            }

            internal static BleOsxPeripheralInfo ParseFromString(string message)
            {
                // Every failure in this parser is wrapped in BlePeripheralInfoParseException, with
                // the underlying exception as the inner one.
                if (string.IsNullOrEmpty(message))
                    throw new BlePeripheralInfoParseException(
                        $"Unable to parse {typeof(BlePeripheralInfo)} from null", new ArgumentNullException(nameof(message)));

                string[] peripheralParts;
                try
                {
                    peripheralParts = message.Split(new[] { '|' }, 2, StringSplitOptions.RemoveEmptyEntries);
                }
                catch (Exception e)
                {
                    throw new BlePeripheralInfoParseException(
                        $"Unable to parse {typeof(BlePeripheralInfo)} from '{message}', wrong message format", e);
                }

                try
                {
                    // The address is parsed as a D-format GUID and rewritten with OsxString before
                    // it is stored. It is later used as the cache key and passed to the native
                    // calls.
                    return
                        new BleOsxPeripheralInfo(Guid.ParseExact(peripheralParts[0], "D").OsxString(),
                            peripheralParts.Length > 1 ? peripheralParts[1] : null);
                }
                catch (Exception e)
                {
                    throw new BlePeripheralInfoParseException(
                        $"Unable to parse {typeof(BlePeripheralInfo)} from '{message}', " +
                        $"invalid peripheral address [{peripheralParts[0]}]. Address for OSX must be valid Guid string",
                        e);
                }
            }
        }

        /// <summary>
        /// Parses "&lt;service-guid&gt;|&lt;peripheral part&gt;". The remainder after the first '|'
        /// goes to the peripheral parser.
        /// </summary>
        private class BleOsxServiceInfo : BleServiceInfo
        {
            private BleOsxServiceInfo(Guid id, BlePeripheralInfo peripheral) : base(id, peripheral)
            {
            }

            public static BleServiceInfo ParseFromString(string message)
            {
                if (string.IsNullOrEmpty(message))
                    throw new ArgumentNullException(nameof(message));

                var serviceParts = message.Split(new[] { '|' }, 2, StringSplitOptions.RemoveEmptyEntries);

                // Fewer than two parts, for example a lone GUID with no peripheral, is rejected.
                if (serviceParts.Length < 2)
                    throw new ArgumentException($"Invalid string [{message}]");

                if (!Guid.TryParseExact(serviceParts[0], "D", out var uuid))
                    throw new ArgumentException(
                        $"Invalid serviceHandler id [{serviceParts[0]}]. Service ID must be valid Guid string");

                var peripheralInfo = BleOsxPeripheralInfo.ParseFromString(serviceParts[1]);
                return new BleOsxServiceInfo(uuid, peripheralInfo);
            }
        }

        #endregion

        /// <summary>
        /// Signature the plugin calls with three native string pointers: object name, command name
        /// and command data.
        /// </summary>
        private delegate void UnitySendMessageCallbackDelegate(IntPtr objectName, IntPtr commandName, IntPtr commandData);
        /// <summary>
        /// One static logger shared by the instance methods and all static helpers, including the
        /// SafeInvoke overloads.
        /// </summary>
        private static readonly NLogger log = SydenorLogger.GetLogger();
    }
}
