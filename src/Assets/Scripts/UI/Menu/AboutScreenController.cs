/*
 * Exposes update state to the about screen and carries out its actions. Awake takes the Updater
 * from the IoC container. When none is returned, UpdateSupported is false and every other state
 * property also returns false, so none of them touches a null updater. The two static methods open
 * fixed web addresses through Application.OpenURL.
 */
using Caliburn.Micro;
using Sydenor.Backend.Updater;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Update;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Menu
{
	public class AboutScreenController : BaseScreenController
	{
		private Updater updater;

		public bool UpdateSupported
		{
			get { return updater != null; }
		}

		public bool UpdateCheckInProgress
		{
			get { return UpdateSupported && updater.CheckInProgress; }
		}

		public bool UpdateDownloaded
		{
			get { return UpdateSupported && updater.IsUpdateInfoDownloaded; }
		}

		public bool IsApplicationUpToDate
		{
			get { return UpdateSupported && !updater.IsNewVersionAvailable; }
		}

		protected override void Awake()
		{
			base.Awake();

			SetCrashHandlerScreenName("about");
			updater = IoC.Get<Updater>();
		}

		public static void OpenSydenorWeb()
		{
			Application.OpenURL("https://company.example/");
		}

		public void CheckForUpdate()
		{
			if (updater != null)
			{
				updater.CheckForUpdate();
			}
		}

		public void OpenUpdateScreen()
		{
			// Creates a new update screen and pushes it on top of this one.
			ScreensController.Push(UIRect.Create<UpdateScreen>());
		}

		public static void OpenThirdPartyLibraries()
		{
			Application.OpenURL("https://company.example/third-party");
		}
	}
}
