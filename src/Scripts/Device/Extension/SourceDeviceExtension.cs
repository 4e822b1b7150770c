/*
 * Converts a source's devices to DeviceInfoData and returns them as a new list with duplicates
 * removed by DeviceInfoData's own equality.
 */
using System.Collections.Generic;
using System.Linq;

namespace Sydenor.Backend.Device.Extensions
{
	public static class SourceDeviceExtension
	{
		public static List<DeviceInfoData> SourceDevicesData(this ISourceDevice source)
		{
			return source.SourceDevices.Select(d => d.DeviceInfo.ToData()).Distinct().ToList();
		}
	}
}
