/* Stand-in for the ANT library's C API (ANT_DLL, Dynastream's library driving an ANT USB stick): it exports the
 * functions that AntWinHwInterface imports, with the same signatures, and hands each call on to the stand-in's
 * managed half (stubs/Devices/AntStick.cs: the stick's channels and the simulated ANT+ sensors), which registers its
 * handler when the player starts. The stick's channel events come back through StandInAntEvent, which copies the
 * message into the receive buffer given to ANT_AssignChannelEventFunction and calls the channel's event function, as
 * the library's receive thread does. Built by stubs/Stubs.csproj into libANT_DLL.so (one library a C file). */
#include <string.h>

typedef int (*channel_event_t)(unsigned char channel, unsigned char event);
typedef int (*handler_t)(int function, int channel, int a, int b, int c, const unsigned char *data);

/* the functions, as the managed half numbers them */
enum { INIT, CLOSE, SET_NETWORK_KEY, SET_LIB_CONFIG, ASSIGN_CHANNEL, SET_CHANNEL_ID, SET_CHANNEL_PERIOD,
       SET_CHANNEL_RF_FREQ, OPEN_CHANNEL, CLOSE_CHANNEL, OPEN_RX_SCAN_MODE, SEND_ACKNOWLEDGED_DATA };

#define MAX_CHANNELS 8
#define MESG_MAX_SIZE 41

static handler_t handler;
static channel_event_t event_functions[MAX_CHANNELS];
static unsigned char *rx_buffers[MAX_CHANNELS];

void StandInAntRegister(handler_t function) { handler = function; }

/* a channel event with the message for the receive buffer; returns the event function's answer, 0 if none */
int StandInAntEvent(unsigned char channel, unsigned char event, const unsigned char *message, int length)
{
    if (channel >= MAX_CHANNELS || !event_functions[channel]) return 0;
    if (rx_buffers[channel] && message && length > 0)
        memcpy(rx_buffers[channel], message, length < MESG_MAX_SIZE ? length : MESG_MAX_SIZE);
    return event_functions[channel](channel, event);
}

static int call(int function, int channel, int a, int b, int c, const unsigned char *data)
{
    return handler ? handler(function, channel, a, b, c, data) : 0;
}

int ANT_Init(unsigned char usbDeviceNumber, unsigned int baudRate) { return call(INIT, 0, usbDeviceNumber, (int)baudRate, 0, 0); }
void ANT_Close(void)
{
    call(CLOSE, 0, 0, 0, 0, 0);
    memset(event_functions, 0, sizeof event_functions);
    memset(rx_buffers, 0, sizeof rx_buffers);
}
void ANT_AssignChannelEventFunction(unsigned char channel, channel_event_t function, unsigned char *rxBuffer)
{
    if (channel >= MAX_CHANNELS) return;
    event_functions[channel] = function;
    rx_buffers[channel] = rxBuffer;
}
int ANT_SetNetworkKey(unsigned char network, const unsigned char *key) { return call(SET_NETWORK_KEY, 0, network, 0, 0, key); }
int ANT_SetLibConfig(unsigned char flags) { return call(SET_LIB_CONFIG, 0, flags, 0, 0, 0); }
int ANT_AssignChannel(unsigned char channel, unsigned char type, unsigned char network)
{
    return call(ASSIGN_CHANNEL, channel, type, network, 0, 0);
}
int ANT_SetChannelId(unsigned char channel, unsigned short deviceNumber, unsigned char deviceType, unsigned char transmissionType)
{
    return call(SET_CHANNEL_ID, channel, deviceNumber, deviceType, transmissionType, 0);
}
int ANT_SetChannelPeriod(unsigned char channel, unsigned short period) { return call(SET_CHANNEL_PERIOD, channel, period, 0, 0, 0); }
int ANT_SetChannelRFFreq(unsigned char channel, unsigned char frequency) { return call(SET_CHANNEL_RF_FREQ, channel, frequency, 0, 0, 0); }
int ANT_OpenChannel(unsigned char channel) { return call(OPEN_CHANNEL, channel, 0, 0, 0, 0); }
int ANT_CloseChannel(unsigned char channel) { return call(CLOSE_CHANNEL, channel, 0, 0, 0, 0); }
int ANT_OpenRxScanMode(void) { return call(OPEN_RX_SCAN_MODE, 0, 0, 0, 0, 0); }
int ANT_SendAcknowledgedData(unsigned char channel, const unsigned char *data)
{
    return call(SEND_ACKNOWLEDGED_DATA, channel, 0, 0, 0, data);
}
