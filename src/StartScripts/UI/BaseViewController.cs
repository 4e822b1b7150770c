/*
 * Base for view controllers that need the device environment. It resolves that environment in
 * Awake, so SelectedSportProfile only works after Awake has run.
 */
using Caliburn.Micro;
using Sydenor.Backend.Device;
using Sydenor.Backend.User.Settings;
using Sydenor.Utils;
using PeldaRia;
using PeldaRia.UI.Controller;
using UnityEngine;

namespace Sydenor.UI
{
	public class BaseViewController : ViewController
	{
		protected IDeviceEnvironment EnvironmentSettings;

		public SportProfile SelectedSportProfile
		{
			get { return EnvironmentSettings.SportProfile; }
		}

		protected override void Awake()
		{
			base.Awake();

			EnvironmentSettings = IoC.Get<IDeviceEnvironment>();
		}

		public BaseViewController()
		{ 

		}
	}
}
