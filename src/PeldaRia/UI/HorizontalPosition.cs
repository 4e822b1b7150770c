namespace PeldaRia.UI
{
	/// <summary>
	/// Horizontal anchors and pivots for <see cref="UIRect.Layout(float, float, float, float, float, float, float, float)"/>.
	/// </summary>
	public static class HorizontalPosition
	{
		public const float Left = 0f;
		public const float Center = 0.5f;
		public const float Right = 1f;
	}
}
