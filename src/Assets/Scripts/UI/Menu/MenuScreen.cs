/*
 * Builds the main menu: five buttons on the top row and two on the bottom row. Each has a
 * localized caption, an icon loaded from Resources and a controller method as its click action.
 * CreateNavigationMap then links these buttons and the title's close button into a directional
 * grid whose default focus is the close button.
 */
using UnityEngine;
using Sydenor.UI.Common.Navigation;

namespace Sydenor.UI.Menu
{
	public class MenuScreen : MenuScreenBase<MenuScreenController>
	{
		/// <summary>
		/// Format for icon resource paths; with iconExit it yields Images/Icons/menu-exit.
		/// </summary>
		private const string IconsPathFormat = "Images/Icons/{0}";

		private const string iconExit = "menu-exit";
		private const string iconLogout = "menu-logout";
		private const string iconAbout = "menu-about";
		private const string iconLastActivities = "menu-last-activities";
		private const string iconVideo = "menu-video";
		private const string iconInRideSettings = "menu-inride-settings";
		private const string iconSensors = "menu-sensors";

		private MenuButtonView sensors;
		private MenuButtonView inRideSettings;
		private MenuButtonView video;
		private MenuButtonView lastActivities;
		private MenuButtonView about;
		private MenuButtonView logout;
		private MenuButtonView exit;

		protected override void Awake()
		{
			base.Awake();

			// Set in Awake because Initialize binds every button action to a Controller method, so
			// Controller must exist before those bindings run.
			this.Controller = AddComponent<MenuScreenController>();
		}

		protected override void Initialize()
		{
			base.Initialize();

			CloseOnEscape = true;

			// Every button follows the same order of steps. The caption is set before
			// SetOverflowUpToTheSize, which measures the caption text. A LabelWidthOffset of 10
			// widens each caption by 10 during layout.
			this.sensors = MenuButtonView.Create<MenuButtonView>(
				topRow.transform, "sensors");
			this.sensors.Button.name = "sensorsButtonView";
			this.sensors.SetButtonLabel(I18n.Other.Get("menuSensors"));
			this.sensors.SetButtonIcon(
				Resources.Load<Sprite>(string.Format(IconsPathFormat, iconSensors)));
			// The method group captures the Controller instance current at this moment as the
			// delegate's target.
			this.sensors.ButtonClickAction = Controller.ShowSensors;
			this.sensors.LabelWidthOffset = 10f;
			this.sensors.SetOverflowUpToTheSize();

			this.inRideSettings = MenuButtonView.Create<MenuButtonView>(
				topRow.transform, "inRideSettings");
			this.inRideSettings.Button.name = "inRideSettingsButtonView";
			this.inRideSettings.SetButtonLabel(I18n.Other.Get("menuInRideSettings"));
			this.inRideSettings.SetButtonIcon(
				Resources.Load<Sprite>(string.Format(IconsPathFormat, iconInRideSettings)));
			this.inRideSettings.ButtonClickAction = Controller.ShowInrideSettings;
			this.inRideSettings.LabelWidthOffset = 10f;
			this.inRideSettings.SetOverflowUpToTheSize();

			this.video = MenuButtonView.Create<MenuButtonView>(
				topRow.transform, "video");
			this.video.Button.name = "videoButtonView";
			this.video.SetButtonLabel(I18n.Other.Get("menuVideo"));
			this.video.SetButtonIcon(
				Resources.Load<Sprite>(string.Format(IconsPathFormat, iconVideo)));
			this.video.ButtonClickAction = Controller.ShowVideo;
			this.video.LabelWidthOffset = 10f;
			this.video.SetOverflowUpToTheSize();

			this.lastActivities = MenuButtonView.Create<MenuButtonView>(
				topRow.transform, "lastActivities");
			this.lastActivities.Button.name = "lastActivitiesButtonView";
			this.lastActivities.SetButtonLabel(I18n.Other.Get("menuLastActivities"));
			this.lastActivities.SetButtonIcon(
				Resources.Load<Sprite>(string.Format(IconsPathFormat, iconLastActivities)));
			this.lastActivities.ButtonClickAction = Controller.ShowLastActivities;
			this.lastActivities.LabelWidthOffset = 10f;
			this.lastActivities.SetOverflowUpToTheSize();

			this.about = MenuButtonView.Create<MenuButtonView>(
				topRow.transform, "about");
			this.about.Button.name = "aboutButtonView";
			this.about.SetButtonLabel(I18n.Other.Get("menuAbout"));
			this.about.SetButtonIcon(
				Resources.Load<Sprite>(string.Format(IconsPathFormat, iconAbout)));
			this.about.ButtonClickAction = Controller.ShowAbout;
			this.about.LabelWidthOffset = 10f;
			this.about.SetOverflowUpToTheSize();

			// Logout and exit go on the bottom row instead of the top row.
			this.logout = MenuButtonView.Create<MenuButtonView>(
				bottomRow.transform, "logout");
			this.logout.Button.name = "logoutButtonView";
			this.logout.SetButtonLabel(I18n.Other.Get("menuLogout"));
			this.logout.SetButtonIcon(
				Resources.Load<Sprite>(string.Format(IconsPathFormat, iconLogout)));
			this.logout.ButtonClickAction = Controller.Logout;
			this.logout.LabelWidthOffset = 10f;
			this.logout.SetOverflowUpToTheSize();

			this.exit = MenuButtonView.Create<MenuButtonView>(
				bottomRow.transform, "exit");
			this.exit.Button.name = "exitButtonView";
			this.exit.SetButtonLabel(I18n.Other.Get("menuExit"));
			this.exit.SetButtonIcon(
				Resources.Load<Sprite>(string.Format(IconsPathFormat, iconExit)));
			this.exit.ButtonClickAction = Controller.Exit;
			this.exit.LabelWidthOffset = 10f;
			this.exit.SetOverflowUpToTheSize();
		}

		protected override void CreateNavigationMap()
		{
			base.CreateNavigationMap();
			// Nodes are added in on-screen order. The close button is added last but becomes the
			// default.
			Node sensorsButton = Navigation.Add(this.sensors.Button.ButtonComponent);
			Node inRideSettingsButton = Navigation.Add(this.inRideSettings.Button.ButtonComponent);
			Node videoButton = Navigation.Add(this.video.Button.ButtonComponent);
			Node lastActivitiesButton = Navigation.Add(this.lastActivities.Button.ButtonComponent);
			Node aboutButton = Navigation.Add(this.about.Button.ButtonComponent);
			Node logoutButton = Navigation.Add(this.logout.Button.ButtonComponent);
			Node exitButton = Navigation.Add(this.exit.Button.ButtonComponent);
			Node closeButton = Navigation.Add(this.title.CloseButton.ButtonComponent);

			// Left and right walk along the top row. Sensors' left and about's right both lead to
			// the close button, so the row and the close button form a loop. Up from every top
			// button also goes to close.
			sensorsButton.Left(closeButton).Right(inRideSettingsButton).Down(logoutButton).Up(closeButton);
			inRideSettingsButton.Left(sensorsButton).Right(videoButton).Down(logoutButton).Up(closeButton);
			videoButton.Left(inRideSettingsButton).Right(lastActivitiesButton).Down(logoutButton).Up(closeButton);
			// Down from the first three top buttons goes to logout; from the last two it goes to
			// exit.
			lastActivitiesButton.Left(videoButton).Right(aboutButton).Down(exitButton).Up(closeButton);
			aboutButton.Left(lastActivitiesButton).Right(closeButton).Down(exitButton).Up(closeButton);

			// In the bottom row, left and right both switch between logout and exit and down goes
			// to close. Up returns to inRideSettings from logout and to lastActivities from exit.
			logoutButton.Left(exitButton).Right(exitButton).Down(closeButton).Up(inRideSettingsButton);
			exitButton.Left(logoutButton).Right(logoutButton).Down(closeButton).Up(lastActivitiesButton);
			// The close button links left and down to about, right to sensors and up to exit,
			// closing the loops.
			closeButton.Left(aboutButton).Right(sensorsButton).Down(aboutButton).Up(exitButton);
			Navigation.Default = closeButton;
		}
	}
}
