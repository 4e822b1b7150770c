/*
 * Builds an about panel with a logo, developer and company text, more-info and third-party links
 * and the application version. When the controller reports update support, it also adds views for
 * checking for and installing updates. Initialize creates every view once. Update then shows or
 * hides the update views from the controller's flags each frame, and rebuilds navigation only when
 * a navigable update view appears or disappears. LayoutChildren places the fixed-size items at
 * once, and one frame later places the content-sized rows and the version labels stacked below
 * them. Subclasses supply the title view and can replace the third-party layout, its link label
 * and the navigation map.
 */
using System.Collections;
using PeldaRia.UI;
using Sydenor.Backend.Updater;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Factories;
using UnityEngine;
using UnityEngine.UI;
using Sydenor.UI.Common.Title;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Update;

namespace Sydenor.UI.Menu
{
	public abstract class AboutScreenBase : ScreenWithBackground
	{
		/// <summary>
		/// Base panel size, applied in Initialize. InitializeUpdateViews adds 50 to the height, so
		/// with updates the panel is 500 by 440.
		/// </summary>
		private const int width = 500;
		private const int height = 390;

		protected UIView background;

		protected TitleViewBase title;

		private UIImage logo;

		private UILabel
			developedTitleLabel,
			companyLabel,
			moreInfoTitleLabel,
			versionTitleLabel,
			versionLabel;

		protected UILabel moreInfoLinkLabel;

		private UIRect moreInfo;
		private HorizontalLayoutGroup moreInfoLayout;

		private Button linkButton;

		// Update views
		protected UIButton checkForUpdateButton;
		private UIRect updateCheckInProgress;
		private UIRect waitingIndicatorPlaceholder;
		private UIWaitingIndicatorView waitingIndicator;
		private UILabel updateCheckInProgressLabel;
		private UILabel upToDateLabel;
		private UIRect newVersionAvailable;
		protected UIButton updateButton;
		private UILabel newVersionLabel;

		protected UIRect thirdParty;
		protected HorizontalOrVerticalLayoutGroup thirdPartyLayout;
		private UILabel thirdPartyLibrariesLabel;
		protected UILabel thirdPartyLinkLabel;
		private Button thirdPartyButton;

		protected abstract TitleViewBase CreateTitleView();

		protected AboutScreenController controller;

		protected UINavigation navigation;

		protected override void Awake()
		{
			base.Awake();
			// Added in Awake because Initialize reads controller.UpdateSupported and binds button
			// listeners to controller methods.
			this.controller = AddComponent<AboutScreenController>();
		}

		protected override void Initialize()
		{
			base.Initialize();

			CloseOnEscape = true;

			// Most views are children of this background and copy background.Width, so they span
			// the full panel.
			background = UIRect.Create<UIView>(transform);
			background.SetCornerRadius(16);
			background.BackgroundColor = Colors.White15;
			background.Size = new Vector2(width, height);

			// The title view comes from the subclass; its close button is the node that
			// SetupNavigation always adds and makes the default.
			title = CreateTitleView();
			title.CloseButtonAction = Close;
			title.SetTitle(I18n.Other.Get("menuAbout"));

			this.logo = UIRect.Create<UIImage>(background.transform);
			logo.Size = new Vector2(224, 57);
			logo.Sprite = Resources.Load<Sprite>("Images/logoSydenorInverted");

			developedTitleLabel = LabelFactory.Create(background.transform, 25, Fonts.WorkSansBlack);
			developedTitleLabel.Color = Colors.White;
			developedTitleLabel.Text = I18n.Other.Get("aboutDevelopedByTitle");
			developedTitleLabel.Size = new Vector2(background.Width, 32);

			versionTitleLabel = LabelFactory.Create(background.transform, 25, Fonts.WorkSansBlack);
			versionTitleLabel.Color = Colors.White;
			versionTitleLabel.Text = I18n.Other.Get("aboutVersionNumberTitle");
			versionTitleLabel.Size = new Vector2(background.Width, 32);

			companyLabel = LabelFactory.Create(background.transform, 16, Fonts.WorkSansBold);
			companyLabel.Color = Colors.White;
			companyLabel.Text = I18n.Other.Get("aboutCompanyLabel");
			companyLabel.Size = new Vector2(background.Width, 22);

			// This row is sized by its ContentSizeFitter to the preferred size of its two labels.
			// Its final size is therefore only reliable after a layout pass, which is why
			// LayoutInNextFrame positions it.
			moreInfo = UIRect.Create<UIRect>(background.transform);

			var moreInfoFitter = moreInfo.AddComponent<ContentSizeFitter>();
			moreInfoFitter.horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
			moreInfoFitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;

			moreInfoLayout = moreInfo.AddComponent<HorizontalLayoutGroup>();
			moreInfoLayout.spacing = 5;

			moreInfoTitleLabel = LabelFactory.Create(moreInfo.transform, 16, Fonts.WorkSansBold);
			moreInfoTitleLabel.Color = Colors.White;
			moreInfoTitleLabel.Text = I18n.Other.Get("aboutMoreInfoTitle");

			moreInfoLinkLabel = LabelFactory.Create(moreInfo.transform, 16, Fonts.WorkSansBold);
			moreInfoLinkLabel.Color = Colors.White50;
			moreInfoLinkLabel.Text = I18n.Other.Get("aboutMoreInfoLink");
			// The text must accept raycasts so the Button added below can receive clicks.
			moreInfoLinkLabel.TextComponent.raycastTarget = true;

			linkButton = moreInfoLinkLabel.AddComponent<Button>();
			linkButton.onClick.AddListener(AboutScreenController.OpenSydenorWeb);
			moreInfoLinkLabel.AddComponent<Common.MouseOverPointer>();

			thirdParty = UIRect.Create<UIRect>(background.transform);
			var thirdPartyFitter = thirdParty.AddComponent<ContentSizeFitter>();
			thirdPartyFitter.horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
			thirdPartyFitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;

			// Comes from a virtual hook called after thirdParty exists, because the default
			// implementation adds the group to thirdParty itself. The spacing set here applies to
			// whichever group is returned.
			thirdPartyLayout = CreateThirdPartyLayout();
			thirdPartyLayout.spacing = 5;

			// The title label is parented to the layout group's object and created before the link
			// label, so in the default row it comes first.
			thirdPartyLibrariesLabel = LabelFactory.Create(thirdPartyLayout.transform, 16, Fonts.WorkSansBold);
			thirdPartyLibrariesLabel.Color = Colors.White;
			thirdPartyLibrariesLabel.Text = I18n.Other.Get("aboutThirdPartyTitle");

			thirdPartyLinkLabel = LabelFactory.Create(thirdParty.transform, 16, Fonts.WorkSansBold);
			thirdPartyLinkLabel.Color = Colors.White50;

			// Text and click handling of the link label are left to an overridable method.
			CreateThirdPartyLinkLabel();

			versionLabel = LabelFactory.Create(background.transform, 16, Fonts.WorkSansBlack);
			versionLabel.Color = Colors.White;
			versionLabel.Text =  Backend.Platform.PlatformMethods.GetApplicationVersionWithBuild();
			versionLabel.Size = new Vector2(background.Width, 22);

			// Navigation is created before the optional update views so SetupNavigation can run at
			// the end. The update views exist only when updates are supported, and their later
			// uses in this screen sit behind the same check.
			navigation = AddComponent<UINavigation>();

			if (controller.UpdateSupported)
			{
				InitializeUpdateViews();
			}

			SetupNavigation();
		}

		private void InitializeUpdateViews()
		{
			// Makes room for the update area: a height of 390 becomes 440.
			background.Height += 50;

			// When we do not have the update information, we display the button.

			checkForUpdateButton = ButtonFactory.CreateGreen(background.transform,
													I18n.Other.Get("aboutCheckForUpdateButton"));
			// The click only starts the check; Update then reacts to the controller's progress
			// flags each frame.
			checkForUpdateButton.OnClick.AddListener(controller.CheckForUpdate);

			// When update check is in progress, we display a waiting indicator and "checking for update" label.

			updateCheckInProgress = UIRect.Create<UIRect>(background.transform);
			updateCheckInProgress.Size = new Vector2(background.Width, 44);

			var updateCheckInProgressFitter = updateCheckInProgress.AddComponent<ContentSizeFitter>();
			updateCheckInProgressFitter.horizontalFit = ContentSizeFitter.FitMode.PreferredSize;

			var updateCheckInProgressLayout = updateCheckInProgress.AddComponent<HorizontalLayoutGroup>();
			// With width control off, each child keeps its own width, such as the 33-pixel
			// placeholder.
			updateCheckInProgressLayout.childControlWidth = false;
			updateCheckInProgressLayout.spacing = 5;

			waitingIndicatorPlaceholder = UIRect.Create<UIRect>(updateCheckInProgress.transform);
			waitingIndicatorPlaceholder.Size = new Vector2(33, 33);

			// Created without a parent and tied to the placeholder's slot through SetTarget.
			waitingIndicator = UIRect.Create<UIWaitingIndicatorView>();
			waitingIndicator.SetTarget(waitingIndicatorPlaceholder);
			waitingIndicator.BackgroundColor = Colors.Clear;
			waitingIndicator.Show(null);

			updateCheckInProgressLabel = LabelFactory.Create(updateCheckInProgress.transform, 16,
												Fonts.WorkSansBold);
			updateCheckInProgressLabel.Text = I18n.Other.Get("aboutCheckForUpdateLabel");

			// When the application is up to date, we display "up to date" label.

			upToDateLabel = LabelFactory.Create(background.transform, 19, Fonts.WorkSansBlack);
			upToDateLabel.Color = Colors.White;
			upToDateLabel.Size = new Vector2(background.Width, 44);
			upToDateLabel.Text = I18n.Other.Get("aboutApplicationUpToDateLabel");

			// When a new version is available, we display button to open update screen.

			newVersionAvailable = UIRect.Create<UIRect>(background.transform);
			newVersionAvailable.Size = new Vector2(background.Width, 44);

			var newVersionAvailableFitter = newVersionAvailable.AddComponent<ContentSizeFitter>();
			newVersionAvailableFitter.horizontalFit = ContentSizeFitter.FitMode.PreferredSize;

			var otherVersionAvailableLayout = newVersionAvailable.AddComponent<VerticalLayoutGroup>();
			otherVersionAvailableLayout.childControlHeight = false;
			otherVersionAvailableLayout.spacing = 5;

			newVersionLabel = LabelFactory.Create(newVersionAvailable.transform, 16, Fonts.WorkSansBold);
			newVersionLabel.Color = Colors.White;
			newVersionLabel.Text = I18n.Other.Get("aboutNewVersionAvailableLabel");

			updateButton = ButtonFactory.CreateGreen(newVersionAvailable.transform, I18n.General.Get("updateButton"));
			updateButton.OnClick.AddListener(controller.OpenUpdateScreen);
		}

		protected virtual HorizontalOrVerticalLayoutGroup CreateThirdPartyLayout()
		{
			return thirdParty.AddComponent<HorizontalLayoutGroup>();
		}

		protected virtual void CreateThirdPartyLinkLabel()
		{
			thirdPartyLinkLabel.Text = I18n.Other.Get("aboutThirdPartyLabel");
			thirdPartyLinkLabel.TextComponent.raycastTarget = true;
			thirdPartyButton = thirdPartyLinkLabel.AddComponent<Button>();
			thirdPartyButton.onClick.AddListener(AboutScreenController.OpenThirdPartyLibraries);
			thirdPartyLinkLabel.AddComponent<Common.MouseOverPointer>();
		}

		protected override void Update()
		{
			base.Update();

			if (!controller.UpdateSupported)
			{
				return;
			}

			// The previous visibility is saved before each assignment so CheckUpdateNavigation can
			// tell whether the set of navigable buttons changed.
			bool checkForUpdateActive = checkForUpdateButton.Active;
			// The button is hidden while a check runs and after update info has arrived. The
			// UpdateSupported term is always true here because of the early return above.
			checkForUpdateButton.Active = controller.UpdateSupported && !controller.UpdateCheckInProgress && !controller.UpdateDownloaded;
			CheckUpdateNavigation(checkForUpdateActive, checkForUpdateButton.Active);
			updateCheckInProgress.Active = controller.UpdateCheckInProgress;

			// Once info is downloaded, IsApplicationUpToDate chooses what to show: true shows this
			// label, false shows the new-version row with its update button.
			upToDateLabel.Active = controller.IsApplicationUpToDate && controller.UpdateDownloaded;

			bool newVersionAvailableActive = newVersionAvailable.Active;
			newVersionAvailable.Active = !controller.IsApplicationUpToDate && controller.UpdateDownloaded;
			CheckUpdateNavigation(newVersionAvailableActive, newVersionAvailable.Active);
		}

		private void CheckUpdateNavigation(bool wasActive, bool isActive)
		{
			// Rebuilding only on a change keeps SetupNavigation, which clears and re-adds the
			// nodes, from running every frame.
			if (wasActive == isActive)
			{
				return;
			}

			SetupNavigation();
		}

		protected override void LayoutChildren()
		{
			base.LayoutChildren();

			title.Width = Width;
			title.Layout(0.5f, 0f, 0.5f, 0f, 0f, 0f, 0f, 0f);

			background.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0, 0, 0, 100);

			logo.Layout(0.5f, 0.0f, 0.5f, 0.0f, 0, 32, 0, 0);

			developedTitleLabel.Layout(0.5f, 0f, 0.5f, 0f, 0, 120, 0, 0);

			companyLabel.Layout(0.5f, 0f, 0.5f, 0f, 0, 175, 0, 0);

			versionTitleLabel.Layout(0.5f, 0f, 0.5f, 0f, 0, 0, 0, 0);

			versionLabel.Layout(0.5f, 0f, 0.5f, 0f, 0, 0, 0, 0);

			if (controller.UpdateSupported)
			{
				// Labels inside the content-sized update rows are trimmed to their text before
				// those rows are placed.
				updateCheckInProgressLabel.TrimSize();
				newVersionLabel.TrimSize();

				// The check button and the up-to-date label share one slot. They never show
				// together, because the button needs the info not yet downloaded and the label
				// needs it downloaded.
				checkForUpdateButton.Layout(0.5f, 1f, 0.5f, 1f, 0, 0, 0, 16);
				upToDateLabel.Layout(0.5f, 1f, 0.5f, 1f, 0, 0, 0, 16);
			}

			// Every layout pass starts another coroutine, which places the content-sized rows one
			// frame later.
			StartCoroutine(LayoutInNextFrame());
		}

		IEnumerator LayoutInNextFrame()
		{
			// Waiting one frame lets the layout system size moreInfo and thirdParty first. Reading
			// thirdParty.Bottom sooner would stack the version labels from stale sizes.
			yield return null;

			moreInfo.Layout(0.5f, 0.0f, 0.5f, 0.0f, 0, 215, 0, 0);

			thirdParty.Layout(0.5f, 0f, 0.5f, 0f, 0, 252, 0, 0);

			// The version title sits 18 below the third-party row and the version text 5 below the
			// title, so taller third-party content pushes both down.
			versionTitleLabel.Top = thirdParty.Bottom + 18;

			versionLabel.Top = versionTitleLabel.Bottom + 5;

			if (controller.UpdateSupported)
			{
				// The new-version row uses an offset of 40, where the other update views use 16.
				newVersionAvailable.Layout(0.5f, 1f, 0.5f, 1f, 0, 0, 0, 40);
				updateCheckInProgress.Layout(0.5f, 1f, 0.5f, 1f, 0, 0, 0, 16);
			}
		}

		protected virtual void SetupNavigation()
		{
			// Cleared first because this runs again whenever update-view visibility changes. The
			// base map holds only the close button, which is also the default.
			navigation.Clear();

			Node closeButton = navigation.Add(title.CloseButton.ButtonComponent);
			navigation.Default = closeButton;

			navigation.UpdateTopology();
		}
	}
}
