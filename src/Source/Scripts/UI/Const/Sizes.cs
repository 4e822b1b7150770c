/*
 * Corner radius constants: one general pair, and a nested Workouts set that adds a tiny size.
 */
namespace Sydenor.UI
{
	public static class Sizes
	{
		public const float CornerRadius     = 16f;
		public const float CornerRadiusSmall = 12f;
		
		public static class Workouts
        {
			public const float CornerRadius     = 16f;
			public const float CornerRadiusSmall = 8f;
			public const float CornerRadiusTiny = 4f;
		}
	}
}
