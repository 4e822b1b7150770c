/*
 * Three horizontal alignment options, numbered 0 to 2 in order.
 */
namespace PeldaRia.UI
{
	public enum HorizontalAlignment
	{
		Left,
		Center,
		Right
	}
}
