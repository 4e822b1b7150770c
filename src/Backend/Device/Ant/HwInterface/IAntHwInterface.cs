namespace Sydenor.Backend.Device.Ant.HwInterface
{
	public delegate void DataReceivedCallback(IAntHwInterface hwInterface, ChannelConfiguration config, byte[] response);
}
