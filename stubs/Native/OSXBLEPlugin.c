/* Stand-in for the native macOS plug-in OSXBLEPlugin (a CoreBluetooth bundle): it exports the entry points that
 * BleOsxHwInterface declares, with the same signatures, and hands each call on to the stand-in's managed half
 * (stubs/Devices/BlePlugin.cs), which registers one function pointer an entry point when the player starts.
 * The managed half answers through StandInSendMessage, which calls the callback that ConnectUnitySendMessageCallback
 * received, as the plug-in does. Built by stubs/Stubs.csproj into libOSXBLEPlugin.so (one library a C file). */
#include <string.h>

typedef void (*send_message_t)(const char *object, const char *command, const char *data);
typedef void (*call_t)(const char *a, const char *b, const char *c);
typedef void (*write_t)(const char *peripheral, const char *service, const char *characteristic,
                        const unsigned char *data, int length, int withResponse);
typedef int (*retrieve_t)(const char *peripheral, char *buffer, int size);

/* the managed handlers, in the order of StandInRegister's table */
enum { INITIALIZE, RELEASE, SCAN, STOP_SCAN, CONNECT, DISCONNECT, DISCONNECT_ALL, RELEASE_PERIPHERAL,
       DISCOVER_SERVICES, DISCOVER_CHARACTERISTICS, READ, SUBSCRIBE, WRITE, RETRIEVE, HANDLER_COUNT };

static void *handlers[HANDLER_COUNT];
static send_message_t unity_callback;
static char retrieved[1024];

void StandInRegister(void **table, int count)
{
    for (int i = 0; i < count && i < HANDLER_COUNT; i++) handlers[i] = table[i];
}

void StandInSendMessage(const char *object, const char *command, const char *data)
{
    if (unity_callback) unity_callback(object, command, data);
}

static void call(int handler, const char *a, const char *b, const char *c)
{
    if (handlers[handler]) ((call_t)handlers[handler])(a, b, c);
}

void ConnectUnitySendMessageCallback(send_message_t callback) { unity_callback = callback; }
void OSXBluetoothLEInitialize(void) { call(INITIALIZE, 0, 0, 0); }
void OSXBluetoothLERelease(void) { call(RELEASE, 0, 0, 0); }
void OSXBluetoothLEScanForPeripheralsWithServices(const char *serviceUuids, int allowDuplicates)
{
    call(SCAN, serviceUuids, allowDuplicates ? "1" : "0", 0);
}
void OSXBluetoothLEStopScan(void) { call(STOP_SCAN, 0, 0, 0); }
void OSXBluetoothLEConnectToPeripheral(const char *identifier) { call(CONNECT, identifier, 0, 0); }
void OSXBluetoothLEDisconnectPeripheral(const char *identifier) { call(DISCONNECT, identifier, 0, 0); }
void OSXBluetoothLEDisconnectAll(void) { call(DISCONNECT_ALL, 0, 0, 0); }
void OSXBluetoothLEReleasePeripheral(const char *identifier) { call(RELEASE_PERIPHERAL, identifier, 0, 0); }
void OSXBluetoothLEDiscoverServices(const char *identifier) { call(DISCOVER_SERVICES, identifier, 0, 0); }
void OSXBluetoothLEDiscoverCharacteristics(const char *identifier, const char *serviceId)
{
    call(DISCOVER_CHARACTERISTICS, identifier, serviceId, 0);
}
void OSXBluetoothLEReadCharacteristic(const char *identifier, const char *serviceId, const char *characteristicId)
{
    call(READ, identifier, serviceId, characteristicId);
}
void OSXBluetoothLESubscribeCharacteristic(const char *identifier, const char *serviceId, const char *characteristicId)
{
    call(SUBSCRIBE, identifier, serviceId, characteristicId);
}
void OSXBluetoothLEWriteCharacteristic(const char *identifier, const char *serviceId, const char *characteristicId,
                                       const unsigned char *data, int length, int withResponse)
{
    if (handlers[WRITE]) ((write_t)handlers[WRITE])(identifier, serviceId, characteristicId, data, length, withResponse);
}

/* "${Address}|${Name}" of a known peripheral, else null; the string stays valid until the next call */
const char *OSXBluetoothLERetrievePeripheral(const char *identifier)
{
    if (!handlers[RETRIEVE] || !((retrieve_t)handlers[RETRIEVE])(identifier, retrieved, sizeof retrieved)) return 0;
    return retrieved;
}
