/*
 * Shows a centered update panel with a changelog, one action button, and a download progress bar
 * with a size counter. Awake attaches an UpdateScreenController, and Initialize binds the action
 * button to that controller's UpdateAction. The controller then feeds the screen changelog text,
 * download status and progress values. ShowStatus maps each installer download status to a button
 * caption and chooses whether the button or the progress widgets are visible. It ignores a status
 * equal to the last one applied, so the controller can call it every frame.
 */
using System.Collections;
using Sydenor.Backend.Updater;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Common.Title;
using Sydenor.UI.Factories;
using Sydenor.Utils;
using PeldaRia.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Update
{
    public class UpdateScreen : ScreenWithBackground
    {
        private const int width = 408;

        private const int height = 370;

        private TitleViewBase title;

        private UIView background;

        private UILabel changelogTitle;

        private UILabel changelogLabel;

        private UIButton updateActionButton;

        private UIScrollView changelogContainer;

        private UIProgressBar updateProgressbar;

        private UILabel downloadedLabel;

        private UINavigation navigation;
        
        private UpdateScreenController controller;

        /// <summary>
        /// Holds the last status applied by ShowStatus; each incoming status is compared against it
        /// so an unchanged value does no work.
        /// </summary>
        private InstallerFileDownloadStatus installerStatus;

        protected override void Awake()
        {
            base.Awake();

            // The controller added here reads the updater and calls back into ShowStatus,
            // UpdateProgress and SetChangelog.
            controller = this.AddComponent<UpdateScreenController>();
        }

        protected override void Initialize()
        {
            base.Initialize();

            CloseOnEscape = true;

            background = UIRect.Create<UIView>(transform);
            background.SetCornerRadius(16f);
            background.BackgroundColor = Colors.White15;
            background.Size = new Vector2(width, height);

            title = UIRect.Create<TitleViewDesktop>(transform);
            title.CloseButtonAction = Close;
            title.SetTitle(I18n.General.Get("updateTitle"));

            changelogTitle = LabelFactory.Create(background.transform, 25);
            changelogTitle.Color = Colors.White;
            changelogTitle.Text = I18n.General.Get("changelogTitle");
            changelogTitle.Size = new Vector2(background.Width, 32);

            changelogContainer = ScrollViewFactory.Create(background.transform);
            changelogContainer.Size = new Vector2(background.Width - 32, 200);
            changelogContainer.Horizontal = false;

            changelogLabel = LabelFactory.Create(changelogContainer.Content.transform, fontSize: 16, font: Fonts.WorkSansBold);
            changelogLabel.Color = Colors.White;
            // The label starts at zero height, and the vertical ContentSizeFitter grows it to its
            // preferred text height. AdjustContainerSize later copies that height to the scroll
            // content.
            changelogLabel.Size = new Vector2(background.Width - 32, 0);
            changelogLabel.AddComponent<ContentSizeFitter>().verticalFit = ContentSizeFitter.FitMode.PreferredSize;
            changelogLabel.Alignment = TextAnchor.UpperLeft;

            // The caption is left empty here because SetStartStatus and ShowStatus fill it in for
            // each state.
            updateActionButton = ButtonFactory.CreateGreen(background.transform, "");
            updateActionButton.OnClick.AddListener(controller.UpdateAction);

            updateProgressbar = ProgressBarFactory.Create(background.transform);
            updateProgressbar.Size = new Vector2(280, 8);
            updateProgressbar.Active = false;

            downloadedLabel = LabelFactory.Create(background.transform, fontSize: 12, font: Fonts.DriveMonoExtraBold);
            downloadedLabel.Color = Colors.LightGray;
            downloadedLabel.Size = new Vector2(background.Width, 20);

            navigation = this.AddComponent<UINavigation>();
            SetupNavigation();
            SetStartStatus();
        }
        
        private void SetStartStatus()
        {
            updateActionButton.Text = I18n.General.Get("updateButton");
            // Setting a new caption is paired with a relayout request so the button is positioned
            // again with its new text.
            NeedsLayoutChildren = true;
            updateActionButton.Active = true;
            updateProgressbar.Active = false;
            downloadedLabel.Active = false;
        }

        public void ShowStatus(InstallerFileDownloadStatus installerStatus)
        {
            // The controller calls this every frame, so an unchanged status returns early without
            // touching widgets or requesting a layout.
            if (this.installerStatus == installerStatus)
            {
                return;
            }

            this.installerStatus = installerStatus;
            
            switch (installerStatus)
            {
                case InstallerFileDownloadStatus.None:
                    SetStartStatus();
                    break;
                
                case InstallerFileDownloadStatus.Failed:
                    updateActionButton.Text = I18n.General.Get("tryAgainButton");
                    NeedsLayoutChildren = true;
                    updateActionButton.Active = true;
                    updateProgressbar.Active = false;
                    downloadedLabel.Active = false;
                    break;
                
                // During a download the button is hidden and the progress bar and size label are
                // shown instead; the caption is left unchanged for the next state to replace.
                case InstallerFileDownloadStatus.DownloadInProgress:
                    updateActionButton.Active = false;
                    updateProgressbar.Active = true;
                    downloadedLabel.Active = true;
                    break;
                
                case InstallerFileDownloadStatus.Downloaded:
                    updateActionButton.Text = I18n.General.Get("installButton");
                    NeedsLayoutChildren = true;
                    updateActionButton.Active = true;
                    updateProgressbar.Active = false;
                    downloadedLabel.Active = false;
                    break;
            }
        }

        public void UpdateProgress(float downloadedSize, float totalSize)
        {
            // Computes the fraction downloaded; for example, 25 MB of 100 MB gives 0.25. The
            // controller only calls this when the total size is above zero, which keeps this
            // division valid.
            updateProgressbar.Value = downloadedSize / totalSize;
            downloadedLabel.Text = Units.FormatMemory(downloadedSize) + " / " + Units.FormatMemory(totalSize);
        }

        public void SetChangelog(string changelog)
        {
            changelogLabel.Text = changelog;
            // The label's fitted height is not known until a layout pass has run, so resizing the
            // scroll content is deferred by one frame.
            StartCoroutine(AdjustContainerSize());
        }

        private IEnumerator AdjustContainerSize()
        {
            // Waiting one frame lets the ContentSizeFitter update the label's height before it is
            // read.
            yield return null;

            // The content keeps a fixed width of 370 and takes its height from the text, so a long
            // changelog can scroll vertically.
            changelogContainer.Content.Size = new Vector2(370, changelogLabel.Size.y);
        }
        
        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            title.Width = Width;
            title.Layout(0.5f, 0, 0.5f, 0, 0, 0, 0, 0);

            background.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0, 0, 0, 100);
            changelogTitle.Layout(0.5f, 0, 0.5f, 0, 0, 16, 0, 0);
            changelogContainer.Layout(0.5f, 0, 0.5f, 0, 0, 64, 0, 0);
            // The button, progress bar and size label share the panel's lower area. ShowStatus
            // keeps either the button or the bar and label visible, never both at once.
            updateActionButton.Layout(0.5f, 1, 0.5f, 1, 0, 0, 0, 16);
            updateProgressbar.Layout(0.5f, 1, 0.5f, 1, 0, 0, 0, 34);
            downloadedLabel.Layout(0.5f, 1, 0.5f, 1, 0, 0, 5, 45);
        }

        private void SetupNavigation()
        {
            // Clearing first keeps stale anchors from surviving if this setup is run again.
            navigation.Clear();

            var titleAnchor = navigation.Add(title.CloseButton.ButtonComponent);
            var updateAnchor = navigation.Add(updateActionButton.ButtonComponent);

            // Down from the close button reaches the update button, and up or right from the
            // update button returns to close.
            titleAnchor.Down(updateAnchor);

            updateAnchor
                .Up(titleAnchor)
                .Right(titleAnchor);

            // Navigation focus starts on the close button.
            navigation.Default = titleAnchor;
            navigation.UpdateTopology();
        }
    }
}
