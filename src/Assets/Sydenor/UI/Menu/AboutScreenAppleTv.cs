/*
 * Specialises the about screen with a desktop title view, a vertical layout for the third-party
 * section, and a fixed address as the third-party link label's text.
 */
using Sydenor.UI.Common.Title;
using PeldaRia.UI;
using UnityEngine.UI;

namespace Sydenor.UI.Menu
{
    public class AboutScreenAppleTv : AboutScreenBase
    {
        protected override TitleViewBase CreateTitleView()
        {
            return UIRect.Create<TitleViewDesktop>(transform);
        }

        protected override HorizontalOrVerticalLayoutGroup CreateThirdPartyLayout()
        {
            return thirdParty.AddComponent<VerticalLayoutGroup>();
        }

        protected override void CreateThirdPartyLinkLabel()
        {
            thirdPartyLinkLabel.Text = "https://bit.do/3rd-party";
        }
    }
}
