/*
 * Defines the app's language codes and a single shared translation manager, with one named bundle
 * per area of the UI.
 */
using Sydenor.Translation;

namespace Sydenor
{
	public sealed class I18n : Sydenor.Translation.I18nManager
	{
		public static readonly string[] ApplicationLanguages = new[]
		{
			English,
			Spanish,
			Czech,
			Deutsch,
			Italiano,
			Francais,
		};

		/// <summary>
		/// Static fields initialise in textual order, so ApplicationLanguages must stay above
		/// Instance, and Instance above the bundle properties that call Add on it.
		/// </summary>
		public static readonly I18n Instance = new I18n(ApplicationLanguages);

		public static I18nBundle General { get; } = Instance.Add("General");
		public static I18nBundle Backend { get; } = Instance.Add("Backend");
		public static I18nBundle Dashboard { get; } = Instance.Add("Dashboard");
		public static I18nBundle Route { get; } = Instance.Add("Route");
		public static I18nBundle Workout { get; } = Instance.Add("Workout");
		public static I18nBundle Settings { get; } = Instance.Add("Settings");
		public static I18nBundle Training { get; } = Instance.Add("Training");
		public static I18nBundle Other { get; } = Instance.Add("Other");

		public const string English = "en";
		public const string Spanish = "es";
		public const string Czech = "cs";
		public const string Deutsch = "de";
		public const string Italiano = "it";
		public const string Francais = "fr";

		private I18n(params string[] langs) : base(langs)
		{}
	}
}
