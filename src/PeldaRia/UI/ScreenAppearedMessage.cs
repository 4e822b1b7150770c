/*
 * Pairs a screen with a flag saying whether it was pushed.
 */
namespace PeldaRia.UI
{
	public class ScreenAppearedMessage
	{
		public UIScreen Screen;
		public bool Pushed;

		public ScreenAppearedMessage(UIScreen screen, bool pushed)
		{
			Screen = screen;
			Pushed = pushed;
		}
	}
}
