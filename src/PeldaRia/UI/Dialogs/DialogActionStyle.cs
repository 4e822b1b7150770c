/*
 * Styles a dialog action can take: default, cancel or destructive.
 */
namespace PeldaRia.UI.Dialogs
{
	public enum DialogActionStyle
	{
		Default,
		Cancel,
		Destructive
	}
}
