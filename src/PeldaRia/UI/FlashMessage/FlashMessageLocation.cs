/*
 * Screen edge where a flash message appears, either bottom or top.
 */
namespace PeldaRia.UI.FlashMessage
{
	public enum FlashMessageLocation
	{
		Bottom,
		Top
	}
}
