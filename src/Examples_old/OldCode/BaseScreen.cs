/*
 * Base for UI screens that resolves the user manager and analytics service through IoC in Awake,
 * then logs an analytics screen view, named after the runtime type, each time the screen is
 * enabled. Subclasses override the virtual defaults for home navigation, scale and orientation.
 */
using Sydenor.Backend.User;
using Sydenor.Backend.User.Settings;
using UnityEngine;
using UnityEngine.UI;
using PeldaRia.UI;
using PeldaRia;
using Sydenor.Backend.Logging;
using Sydenor.Backend.Analytics.GoogleAnalytic;
using Caliburn.Micro;
using JetBrains.Annotations;

namespace Sydenor.UI.Common.Screens
{
	public class BaseScreen : UIScreen
	{
		private string displayName = string.Empty;

		public virtual string DisplayName
		{
			get { return this.displayName; }
			set { this.displayName = value; }
		}

		private IUserManager userManager;

		private GoogleAnalytics googleAnalytics;

		[UsedImplicitly]
		public virtual bool NavigateToHome { get { return false; } }

		public virtual float ScreenScale { get { return 1.0f; } }

		public virtual ScreenOrientation Orientation { get { return ScreenOrientation.AutoRotation; } }

		/// <summary>
		/// Reads settings from the user manager on each access, so it only works after Awake has
		/// resolved that manager.
		/// </summary>
		protected UserSettingsData UserSettings { get { return this.userManager.GetSettings(); } }

		protected override void Awake()
		{
			base.Awake();

			this.DisplayName = this.GetType().Name;

			this.userManager = IoC.Get<IUserManager>();
			this.googleAnalytics = IoC.Get<GoogleAnalytics>();
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			this.googleAnalytics.LogScreen(this.GetType().Name);
		}
	}
}
