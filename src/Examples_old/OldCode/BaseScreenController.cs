/*
 * Base screen controller that caches the selected sport profile in Awake and keeps the crash
 * handler's "screen" metadata current. The name is pushed when it is set and again on every
 * appearance. Settings-change messages pass the new profile to the virtual SelectedSportProfile
 * setter.
 */
using PeldaRia;
using Sydenor.Backend.Logging;
using UnityEngine;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Settings;
using PeldaRia.UI.Controller;
using JetBrains.Annotations;
using Caliburn.Micro;

namespace Sydenor.UI.Common.Screens
{
	public class BaseScreenController : ScreenController, IHandle<UserSettingsChangedMessage>
	{
		protected SportProfile selectedSportProfile;
		protected LoggingManager loggingManager;

		/// <summary>
		/// The base setter discards the value, so only subclasses that override it react to Handle.
		/// </summary>
		public virtual SportProfile SelectedSportProfile { get { return this.selectedSportProfile; } set { } }

		public string CrashHandlerScreenName { get; private set; }

		protected override void Awake()
		{
			base.Awake();

			// A null user manager leaves the profile as Unselected.
			this.selectedSportProfile = IoC.Get<IUserManager>()?.GetSettings().SelectedSportProfile ?? SportProfile.Unselected;
			this.loggingManager = IoC.Get<LoggingManager>();
		}

		public override void OnAppear(bool pushed)
		{
			base.OnAppear(pushed);
			this.loggingManager.SetUserMetadata("screen", this.CrashHandlerScreenName);
		}

		protected void SetCrashHandlerScreenName(string screenName)
		{
			this.CrashHandlerScreenName = screenName;
			this.loggingManager.SetUserMetadata("screen", screenName);
		}

		public void Handle(UserSettingsChangedMessage message)
		{
			this.SelectedSportProfile = message.Data.SelectedSportProfile;
		}
	}
}
