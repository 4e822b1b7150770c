/*
 * Holds the app's colour palette. Each tint is the base colour with only its alpha replaced, and
 * properties build a new Color on every read. The arrays supply ordered colour sets for riders,
 * skin tones and zones, and the skin arrays have matching hex strings. The nested Workouts class
 * keeps its own palette and a power gradient for the workout screens.
 */
using System.Linq;
using Sydenor.Utils;
using UnityEngine;

namespace Sydenor.UI
{
	public static class Colors
	{
		public static Color Clear { get { return Color.clear; } }

		public static Color Black { get { return new Color(0.04f, 0.05f, 0.07f); } }
		/// <summary>
		/// The number suffix is the alpha as a percentage, so Black90 is Black at alpha 0.9. The
		/// same pattern holds for the tints below.
		/// </summary>
		public static Color Black90 { get { Color c = Black; c.a = 0.9f; return c; } }
		public static Color Black50 { get { Color c = Black; c.a = 0.5f; return c; } }
		public static Color Black80 { get { Color c = Black; c.a = 0.8f; return c; } }
		public static Color Black70 { get { Color c = Black; c.a = 0.7f; return c; } }
		public static Color Black64 { get { Color c = Black; c.a = 0.64f; return c; } }
		public static Color Black25 { get { Color c = Black; c.a = 0.25f; return c; } }
		public static Color Black0 { get { Color c = Black; c.a = 0f; return c; } }

		public static Color White { get { return new Color(1f, 1f, 1f); } }
		public static Color White70 { get { Color c = White; c.a = 0.7f; return c; } }
		public static Color White60 { get { Color c = White; c.a = 0.6f; return c; } }
		public static Color White50 { get { Color c = White; c.a = 0.5f; return c; } }
		public static Color White25 { get { Color c = White; c.a = 0.25f; return c; } }
		public static Color White20 { get { Color c = White; c.a = 0.2f; return c; } }
		public static Color White15 { get { Color c = White; c.a = 0.15f; return c; } }
		public static Color White10 { get { Color c = White; c.a = 0.1f; return c; } }
		public static Color White5 { get { Color c = White; c.a = 0.05f; return c; } }
		public static Color White0 { get { Color c = White; c.a = 0f; return c; } }
		
		public static Color Gray { get { return new Color(0.6f, 0.6f, 0.6f); } }
		public static Color Gray33 { get { var c = Gray; c.a = 0.33f; return c; } }
		public static Color LightGray { get { return new Color(0.8f, 0.8f, 0.8f); } }
		public static Color DarkGray { get { return new Color(0.23f, 0.24f, 0.25f); } }
		public static Color DarkGray33 { get { var c = DarkGray; c.a = 0.33f; return c; } }

		public static Color Orange { get { return new Color(0.89f, 0.36f, 0.18f); } }
		public static Color DarkOrange { get { return new Color(0.65f, 0.21f, 0.08f); } }

		public static Color Green { get { return new Color(0.36f, 0.78f, 0.17f); } }

		public static Color Blue { get { return new Color(0.21f, 0.66f, 0.86f); } }
		public static Color Blue50 { get { Color c = Blue; c.a = 0.5f; return c; } }
		public static Color Blue25 { get { return new Color(0.16f, 0.52f, 0.67f); } }

		public static Color Yellow { get { return new Color(0.98f, 0.81f, 0.02f); } }
		public static Color Yellow70 { get { Color c = Yellow; c.a= 0.7f; return c; } }

		public static Color Purple { get { return new Color(0.549f, 0.18f, 0.894f); } }

		public static Color Brown { get { return new Color(0.5686f, 0.4745f, 0.18f); } }

		public static Color DarkGreen { get { return new Color(0.2f, 0.5647f, 0.48f); } }

		public static Color Red { get { return new Color(0.9294f, 0.1372549f, 0.1372549f); } }

		public static Color DarkPurple { get { return new Color(0.2196f, 0.145f, 0.372549f); } }

		public static Color Pink { get { return new Color(0.89f, 0.18f, 0.38f); } }

		public static Color Facebook { get { return new Color(0.25f, 0.35f, 0.58f); } }

		public static Color Twitter { get { return new Color(0.41f, 0.67f, 0.91f); } }

		public static Color SkinIvory { get { return new Color(0.8059999999999999f, 0.58246934f, 0.49166001f); } }
		public static Color SkinSand { get { return new Color(0.8392156862745098f, 0.53488964f, 0.39443141f); } }
		public static Color SkinWarmBeige { get { return new Color(0.88f, 0.6033133f, 0.40567997f); } }
		public static Color SkinHoney { get { return new Color(0.58490566037735859f, 0.32689252f, 0.20692417f); } }
		public static Color SkinAlmond { get { return new Color(0.49199999999999999f, 0.27980042f, 0.15694800f); } }

		/// <summary>
		/// Built once at type initialisation from the property values.
		/// </summary>
		public static readonly Color[] RiderColors = new Color[] {
			Green, Orange, Yellow, DarkOrange, Gray, Pink, Purple, DarkPurple, 
			DarkGreen, Brown, Red
		};

		public static readonly Color[] OldSkinColors = new Color[] {
			new Color(0.55f, 0.33f, 0.14f),
			new Color(0.77f, 0.53f, 0.26f),
			new Color(0.88f, 0.67f, 0.41f),
			new Color(0.95f, 0.76f, 0.49f),
			new Color(1f, 0.86f, 0.67f),
		};

		/// <summary>
		/// Static initialisers run top to bottom, so the source array must stay declared above the
		/// hex array made from it. The same holds for SkinHexColors.
		/// </summary>
		public static readonly string[] OldSkinHexColors = OldSkinColors.Select(c => c.ToHexRGB()).ToArray();

		/// <summary>
		/// Ordered from the darkest tone (SkinAlmond) to the lightest (SkinIvory).
		/// </summary>
		public static readonly Color[] SkinColors = new Color[] { SkinAlmond, SkinHoney, SkinWarmBeige, SkinSand, SkinIvory };
		public static readonly string[] SkinHexColors = SkinColors.Select(c => c.ToHexRGB()).ToArray();
		
		public static readonly Color[] ZoneColors = new Color[] {
			new Color(0.45f, 0.45f, 0.9f),
			new Color(0.45f, 0.75f, 0.9f),
			new Color(0.45f, 0.9f, 0.75f),
			new Color(0.45f, 0.9f, 0.45f),
			new Color(0.75f, 0.9f, 0.45f),
			new Color(0.9f, 0.75f, 0.45f),
			new Color(0.9f, 0.45f, 0.45f),
		};

		/// <summary>
		/// Inside this class, the unqualified White and Black names resolve to the fields here, not
		/// to the outer Colors properties.
		/// </summary>
		public static class Workouts
		{
			public static Color Background = "#141416".FromHex();
			public static Color Black = new Color(0.0f, 0.0f, 0.0f);
			public static Color White24 { get { var c = White; c.a = 0.24f; return c; } }
			public static Color Black0 { get { Color c = Black; c.a = 0f; return c; } }
			public static Color Black40 { get { Color c = Black; c.a = 0.4f; return c; } }

			public static Color Surface = "#23262F".FromHex();

			public static Color White = new Color(1f, 1f, 1f);
			public static Color White40 { get { Color c = White; c.a = 0.4f; return c; } }
			public static Color Black48 { get { Color c = Black; c.a = 0.48f; return c; } }

			public static Color Light = "#D9D9D9".FromHex();

			public static Color White56 { get { Color c = White; c.a = 0.56f; return c; } }
			public static Color White64 { get { Color c = White; c.a = 0.64f; return c; } }
			public static Color Black72 { get { Color c = Black; c.a = 0.72f; return c; } }
			public static Color Black80 { get { Color c = Black; c.a = 0.8f; return c; } }
			public static Color Black16 { get { Color c = Black; c.a = 0.16f; return c; } }
			public static Color White16 { get { Color c = White; c.a = 0.16f; return c; } }
			public static Color White8 { get { Color c = White; c.a = 0.08f; return c; } }
			public static Color Malachite = "#71E665".FromHex();
			public static Color JuneBud = "#B7DA33".FromHex();
			public static Color Jonquil = "#FCCD00".FromHex();
			public static Color Pumpkin = "#F4781E".FromHex();
			public static Color ImperialRed = "#EC223B".FromHex();
			public static Color VioletCrayola = "#923083".FromHex();
			public static Color PersianBlue = "#383DCA".FromHex();

			/// <summary>
			/// Malachite to ImperialRed must stay declared above this field because static
			/// initialisers run in order. PowerGradientLocations gives the stop for each colour by
			/// matching index, so the two arrays must stay the same length.
			/// </summary>
			public static Color[] PowerGradient = new Color[] { Malachite, JuneBud, Jonquil, Pumpkin, ImperialRed };
			public static float[] PowerGradientLocations = new float[] { 0.0f, 0.17f, 0.33f, 0.50f, 1.0f };

			/// <summary>
			/// t is a position on the power gradient. Below 0.42 the text is black, and from 0.42
			/// on it is white. For example, 0.3 gives Black and 0.5 gives White.
			/// </summary>
			public static Color GetPowerGradientFontColor(float t)
			{
				float threshold = 0.42f;
				return t < threshold ? Black : White;
			}
		}
	}
}
