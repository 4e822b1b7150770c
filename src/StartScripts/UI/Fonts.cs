/*
 * Loads fonts from Unity Resources by name and caches them, and defines size constants for the
 * general UI and the workout screens. Every font property goes through the private
 * GetFont(string), so each font asset is loaded at most once. The public GetFont(int,
 * FontTypeFace) picks a face from a size and a type face.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Sydenor.UI
{
	public static class Fonts
	{
		/// <summary>
		/// Keys here include a subfolder, so each resolves to a path such as
		/// "Fonts/Workouts/Roboto-Bold". The nested class can call the outer private GetFont.
		/// </summary>
		public static class Workouts 
		{
			const string BarlowCondensed100Key = "Workouts/BarlowCondensed-Thin";
			const string BarlowCondensed200Key = "Workouts/BarlowCondensed-ExtraLight";
			const string BarlowCondensed300Key = "Workouts/BarlowCondensed-Light";
			const string BarlowCondensed400Key = "Workouts/BarlowCondensed-Regular";
			const string BarlowCondensed500Key = "Workouts/BarlowCondensed-Medium";
			const string BarlowCondensed600Key = "Workouts/BarlowCondensed-SemiBold";
			const string BarlowCondensed700Key = "Workouts/BarlowCondensed-Bold";
			const string BarlowCondensed800Key = "Workouts/BarlowCondensed-ExtraBold";
			const string BarlowCondensed900Key = "Workouts/BarlowCondensed-Black";

			const string Roboto100Key = "Workouts/Roboto-Thin";
			const string Roboto300Key = "Workouts/Roboto-Light";
			const string Roboto400Key = "Workouts/Roboto-Regular";
			const string Roboto500Key = "Workouts/Roboto-Medium";
			const string Roboto700Key = "Workouts/Roboto-Bold";
			const string Roboto900Key = "Workouts/Roboto-Black";

			public const int UnitSize = 12;
			public const int SmallCardSubTitleSize = 14;
			public const int SmallCardValueSize = 16;
			public const int ChartAxisLabelSize = 16;
			public const int BigCardDescriptionSize = 18;
			public const int FlashMessageSize = 20;
			public const int SmallCardTitleSize = 24;
			public const int StatisticsTitleSize = 28;
			public const int TabSize = 32;
			public const int BreadcrumbNavigationSize = 40;
			public const int BigCardTitleSize = 56;
			public const int MainTrainingValueBig = 64;
			public const int ScreenTitleSize = 80;

			public static Font BarlowCondensed100 { get { return Fonts.GetFont(BarlowCondensed100Key); } }
			public static Font BarlowCondensed200 { get { return Fonts.GetFont(BarlowCondensed200Key); } }
			public static Font BarlowCondensed300 { get { return Fonts.GetFont(BarlowCondensed300Key); } }
			public static Font BarlowCondensed400 { get { return Fonts.GetFont(BarlowCondensed400Key); } }
			public static Font BarlowCondensed500 { get { return Fonts.GetFont(BarlowCondensed500Key); } }
			public static Font BarlowCondensed600 { get { return Fonts.GetFont(BarlowCondensed600Key); } }
			public static Font BarlowCondensed700 { get { return Fonts.GetFont(BarlowCondensed700Key); } }
			public static Font BarlowCondensed800 { get { return Fonts.GetFont(BarlowCondensed800Key); } }
			public static Font BarlowCondensed900 { get { return Fonts.GetFont(BarlowCondensed900Key); } }
			public static Font Roboto100 { get { return Fonts.GetFont(Roboto100Key); } }
			public static Font Roboto300 { get { return Fonts.GetFont(Roboto300Key); } }
			public static Font Roboto400 { get { return Fonts.GetFont(Roboto400Key); } }
			public static Font Roboto500 { get { return Fonts.GetFont(Roboto500Key); } }
			public static Font Roboto700 { get { return Fonts.GetFont(Roboto700Key); } }
			public static Font Roboto900 { get { return Fonts.GetFont(Roboto900Key); } }

			public static Font FiraSansCondensed400 { get { return Fonts.GetFont(Roboto400Key); } }
			public static Font FiraSansCondensed700 { get { return Fonts.GetFont(Roboto700Key); } }
		}

		const string FontResourcesPathFormat = "Fonts/{0}";
		const string WorkSansBlackKey = "WorkSans-Black";
		const string WorkSansBoldKey = "WorkSans-Bold";
		const string DriveMonoExtraBoldKey = "DriveMono-Extrabold";

		/// <summary>
		/// Keyed by font name without the "Fonts/" prefix. It is shared by every font property and
		/// is never cleared.
		/// </summary>
		static readonly Dictionary<string, Font> fontCache = new Dictionary<string, Font>();

		public const int ExtraTinySize = 10;
		public const int TinySize = 12;
		public const int SmallSize = 14;
		public const int RegularSize = 16;
		public const int LargeSize = 19;
		public const int XLargeSize = 25;
		public const int XXLargeSize = 36;
		public const int HugeSize = 54;

		public const int ScreenTitleSize = 36;
		public const int ViewTitleSize = 25;
		public const int SplitDistanceSize = 28;
		public const int SplitRiderNameSize = 28;
		public const int CurrentPowerSize = 40;
		public const int CurrentValueSize = 18;
		public const int UserViewTitleSize = 28;
		public const int StatisticsMainValueSize = 34;
		public const int StatisticsTitleSize = 24;

		public static Font WorkSansBold { get { return GetFont(WorkSansBoldKey); } }
		public static Font WorkSansBlack { get { return GetFont(WorkSansBlackKey); } }
		public static Font DriveMonoExtraBold { get { return GetFont(DriveMonoExtraBoldKey); } }

		/// <summary>
		/// Resources.Load returns null when no asset exists at the path. That null is cached too,
		/// so later calls return null without trying the load again.
		/// </summary>
		static Font GetFont(string fontName)
		{
			if (fontCache.ContainsKey(fontName))
				return fontCache[fontName];

			var font = Resources.Load<Font>(string.Format(FontResourcesPathFormat, fontName));
			fontCache.Add(fontName, font);
			return font;
		}

		/// <summary>
		/// Monospaced ignores the size. For Proportional, sizes below LargeSize (19) use
		/// WorkSansBold and 19 or above use WorkSansBlack, so 16 gives bold and 25 gives black. Any
		/// other type face returns null.
		/// </summary>
		public static Font GetFont(int fontSize, FontTypeFace typeFace = FontTypeFace.Proportional)
		{
			if (typeFace == FontTypeFace.Monospaced) {
				return DriveMonoExtraBold;
			} else if (typeFace == FontTypeFace.Proportional) {
				if (fontSize < LargeSize)
					return WorkSansBold;
				else
					return WorkSansBlack;
			} else {
				return null;
			}
		}
	}
}
