namespace PeldaRia.UI
{
	/// <summary>
	/// Vertical anchors and pivots for <see cref="UIRect.Layout(float, float, float, float, float, float, float, float)"/>.
	/// </summary>
	public static class VerticalPosition
	{
		public const float Top = 0f;
		public const float Middle = 0.5f;
		public const float Bottom = 1f;
	}
}
