/*
 * Two screen styles, with Plain as value 0 and the default, and Overlay as the other.
 */
namespace PeldaRia.UI
{
	public enum ScreenStyle
	{
		Plain,
		Overlay
	}
}
