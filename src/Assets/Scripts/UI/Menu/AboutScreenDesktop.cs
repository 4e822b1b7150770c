/*
 * Desktop variant of the about screen. It uses a desktop title view and builds a vertical
 * navigation chain: close button, more-info link, third-party link and, when updates are
 * supported, the currently relevant update button, whose Right leads back to close. The base
 * Update rebuilds this chain when update buttons show or hide.
 */
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Common.Title;
using PeldaRia.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Menu
{
	public class AboutScreenDesktop : AboutScreenBase
	{
		protected override TitleViewBase CreateTitleView()
		{
			return UIRect.Create<TitleViewDesktop>(transform);
		}

		protected override void SetupNavigation()
		{
			navigation.Clear();

			Node closeButton = navigation.Add(title.CloseButton.ButtonComponent);

			Node moreInfoLink = navigation.Add(moreInfoLinkLabel.GetComponent<Button>());

			Node thirdPartyLink = navigation.Add(thirdPartyLinkLabel.GetComponent<Button>());

			Node updateButtonNode = null;

			if (controller.UpdateSupported)
			{
				// While the check button is visible it is the update node; otherwise the install
				// button from the new-version row takes its place.
				if (checkForUpdateButton.Active)
				{
					updateButtonNode = navigation.Add(checkForUpdateButton.ButtonComponent);
				}
				else
				{
					updateButtonNode = navigation.Add(updateButton.ButtonComponent);
				}
			}

			closeButton.Down(moreInfoLink);
			moreInfoLink.Up(closeButton).Down(thirdPartyLink);
			thirdPartyLink.Up(moreInfoLink).Down(updateButtonNode);
			updateButtonNode?.Up(thirdPartyLink).Right(closeButton);

			navigation.Default = closeButton;

			navigation.UpdateTopology();
		}
	}
}
