/*
 * Keeps the user model in the virtual partners view in step with the user's profile and bike
 * device set. Start builds the model once from the current user. After that, user data changes,
 * user refreshes and bike device set changes all push every property again through UpdateModel,
 * while a jersey download only reloads textures. Every handler returns early once the component is
 * destroyed.
 */
using Caliburn.Micro;
using Sydenor.Backend.AR;
using Sydenor.Backend.DeviceSet;
using Sydenor.Backend.User;
using Sydenor.Utils;
using PeldaRia.UI.Controller;
using UnityEngine;

namespace Sydenor.UI.Dashboard.VirtualPartners
{
	public class VirtualPartnersViewController : ViewController,
		IHandle<UserDataChangedMessage>,
		IHandle<UserRefreshedMessage>,
		IHandle<JerseyDownloadedMessage>
	{
		private IUserManager userManager;
		private DeviceSetManager deviceSetManager;
		private VirtualPartnersViewBase view;

		/// <summary>
		/// Falls back to Unspecified when there is no bike device set.
		/// </summary>
		private Sydenor.Backend.User.Settings.BikeType BikeType => deviceSetManager.BikeDeviceSet?
			.BikeType ?? Sydenor.Backend.User.Settings.BikeType.Unspecified;

		protected override void Awake()
		{
			base.Awake();
			userManager = IoC.Get<IUserManager>();
			deviceSetManager = IoC.Get<DeviceSetManager>();
			view = GetComponent<VirtualPartnersViewBase>();
		}

		protected override void Start()
		{
			base.Start();
			InitModel();
			// The handler is attached to the set present at Start and detached in OnDestroy from
			// whichever set is present then.
			if (deviceSetManager.BikeDeviceSet is { } set)
			{
                set.DeviceSetChanged += BikeDeviceSet_DeviceSetChanged;
			}
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			if (deviceSetManager.BikeDeviceSet is { } set)
			{
				set.DeviceSetChanged -= BikeDeviceSet_DeviceSetChanged;
			}
		}

		private void InitModel()
		{
			var user = userManager.GetUser();

			// Colours are stored as hex strings and converted before use.
			var skinColor = user.SkinColor.FromHex();
			var jerseyColor = user.JerseyColor.FromHex();

			view.InitModel(user.Gender, skinColor, jerseyColor, user.JerseyId, BikeType);
		}

		private void UpdateModel()
		{
			var user = userManager.GetUser();

			var skinColor = user.SkinColor.FromHex();
			var jerseyColor = user.JerseyColor.FromHex();

			view.SetGender(user.Gender);
			view.SetSkinColor(skinColor);
			view.SetJerseyColor(jerseyColor);
			view.SetJerseyId(user.JerseyId);
			view.SetModelBike(BikeType);
		}
		
		private void BikeDeviceSet_DeviceSetChanged(object sender, BaseDeviceSet e)
        {
			if (IsDestroyed) return;
			UpdateModel();
		}

		void IHandle<UserDataChangedMessage>.Handle(UserDataChangedMessage message)
		{
			if (IsDestroyed) return;
			UpdateModel();
		}

		void IHandle<UserRefreshedMessage>.Handle(UserRefreshedMessage message)
		{
			if (IsDestroyed) return;
			UpdateModel();
		}

		void IHandle<JerseyDownloadedMessage>.Handle(JerseyDownloadedMessage message)
		{
			if (IsDestroyed) return;

			var user = userManager.GetUser();

			// Only a download of the jersey the user currently wears triggers a texture reload.
			if (message.Jersey.Id == user.JerseyId)
			{
				view.ReloadJersey();
			}
		}
	}
}
