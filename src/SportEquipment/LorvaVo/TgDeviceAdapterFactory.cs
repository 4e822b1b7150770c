/*
 * Chooses the trainer hardware interface by platform and build. Off Android, debug builds get the
 * random simulator and other builds get null. On Android, CreatePlatformHwInterface is asked for a
 * stubbed interface when AppConfig.UseStubTgAdapter is set, and only in debug builds; otherwise it
 * is asked for a real one.
 */
using JetBrains.Annotations;
using Sydenor.Backend.Device.LorvaVo.HwInterface;
using Sydenor.Backend.Device.LorvaVo.HwInterface.Simulator;
using Sydenor.Backend.Settings;
using UnityEngine;
using PeldaRia;

namespace Sydenor.Backend.Device.LorvaVo
{
	public static class TgDeviceAdapterFactory
	{
		public static ITgHwInterface CreateHwInterface()
		{
			if (TgSupported == false)
			{
				if (BuildConfig.IsDebug == false)
				{
					return null;
				}

				return CreateSimulatorPlatformHwInterface();
			}

			if (AppConfig.UseStubTgAdapter)
			{
				if (BuildConfig.IsDebug == false)
				{
					return null;
				}

				return CreatePlatformHwInterface(true);
			}

			return CreatePlatformHwInterface(false);
		}

		[CanBeNull]
		private static ITgHwInterface CreatePlatformHwInterface(bool stubbed)
		{
			return null;
		}

		private static ITgHwInterface CreateSimulatorPlatformHwInterface()
		{
			return new TgSimulatorHwInterface();
		}

		public static bool TgSupported =>
			Application.platform == RuntimePlatform.Android;
	}
}
