/*
 * Spectator menu controller that registers its crash-handler screen name on Awake and, for
 * settings, pushes a settings screen with the language option hidden onto the screen stack.
 */
namespace Sydenor.UI.Spectator
{
	using Sydenor.UI.Menu;
	using Sydenor.UI.Menu.Settings;

	public class SpectatorMenuScreenController : MenuScreenControllerBase
	{
		protected override void Awake()
		{
			base.Awake();
			SetCrashHandlerScreenName("spectotor_menu");
		}

		public void ShowSettings()
		{
			SettingsScreenBase settingsScreen = SettingsScreenBase.CreateScreen();
			settingsScreen.HideLanguage();
			ScreensController.Push(settingsScreen);
		}
	}
}
