using Sydenor.Backend.User;
using Sydenor.Backend.User.Settings;
using Sydenor.Backend.Storage;
using PeldaRia;
using System.Linq;

namespace Sydenor.Backend.Device.LorvaVo.Extensions
{
	public static class LorvavoExtensions
	{
		/// <summary>
		/// In the Lorvavo app, sets the selected sport profile from the type of the connected Lorvavo device.
		/// </summary>
		/// <param name="mainDeviceAdapter">Device adapter</param>
		/// <param name="userManager">User manager</param>
		public static void UpdateUserSettingByDeviceType(this IUserManager userManager, MainDeviceAdapter mainDeviceAdapter)
		{
			// Outside the Lorvavo app the stored sport profile is never changed.
			if (BuildConfig.IsLorvavoApp)
			{
				var lorvavoDeviceAdapter = (LorvaVoDeviceAdapter)mainDeviceAdapter.GetAdapters(ConnectionInterface.LorvaVo).FirstOrDefault(adapter => adapter is LorvaVoDeviceAdapter);
				((IDataEditable<UserSettingsData>)userManager).Save(data =>
				{
					// With no LorvaVo adapter present the profile is reset to Unselected, not left
					// as it was.
					data.SelectedSportProfile = lorvavoDeviceAdapter?.DeviceSport ?? SportProfile.Unselected;
				});
			}
		}
	}
}
