/*
 * An info dialog whose title and description start empty; the text can be set later through
 * TitleText and DescriptionText.
 */
namespace Sydenor.UI.Dialog
{
    public class EmptyInfoDialog : InfoDialog
    {
        protected override string GetTitleText()
        {
            return "";
        }
        protected override string GetDescriptionText()
        {
            return
                    "";
        }
    }
}
