/*
 * One row of a video list: a name label, size, quality and status labels, two action buttons on
 * the right and a thin download progress bar. Each text setter updates one child, resizes it to
 * fit and flags the row for layout, so LayoutChildren repositions everything. Button clicks are
 * forwarded through the LeftButtonClicked and RightButtonClicked delegates, which may stay unset.
 */
using UnityEngine;
using PeldaRia.UI;
using PeldaRia.UI.ListView;
using Sydenor.UI.Factories;

namespace Sydenor.UI.Video
{
    public class VideoListViewItem : UIListViewItem
    {
        public UIButton leftButton;
        public UIButton rightButton;

        private UILabel nameLabel;
        private UILabel sizeLabel;
        private UILabel qualityLabel;
        private UILabel statusLabel;
        private UIProgressBar downloadProgressBar;

        /// <summary>
        /// Optional callbacks raised by the button click handlers; if unset, a click does nothing.
        /// </summary>
        public System.Action LeftButtonClicked;
        public System.Action RightButtonClicked;

        protected override void Initialize()
        {
            base.Initialize();
            // The name uses a larger font (25) than the three detail labels (16); all labels
            // overflow horizontally rather than wrap.
            nameLabel = LabelFactory.Create(transform, 25, FontTypeFace.Proportional);
            nameLabel.name = "nameLabel";
            nameLabel.Color = Colors.White;
            nameLabel.Alignment = TextAnchor.MiddleLeft;
            nameLabel.HorizontalOverflow = HorizontalWrapMode.Overflow;

            sizeLabel = LabelFactory.Create(transform, 16, FontTypeFace.Proportional);
            sizeLabel.name = "sizeLabel";
            sizeLabel.Color = Colors.White;
            sizeLabel.Alignment = TextAnchor.MiddleLeft;
            sizeLabel.HorizontalOverflow = HorizontalWrapMode.Overflow;
            
            qualityLabel = LabelFactory.Create(transform, 16, FontTypeFace.Proportional);
            qualityLabel.name = "qualityLabel";
            qualityLabel.Color = Colors.White;
            qualityLabel.Alignment = TextAnchor.MiddleLeft;
            qualityLabel.HorizontalOverflow = HorizontalWrapMode.Overflow;
            
            statusLabel = LabelFactory.Create(transform, 16, FontTypeFace.Proportional);
            statusLabel.name = "statusLabel";
            statusLabel.Color = Colors.White;
            statusLabel.Alignment = TextAnchor.MiddleLeft;
            statusLabel.HorizontalOverflow = HorizontalWrapMode.Overflow;

            // Buttons start without text or click action; SetLeftButtonText and SetRightButtonText
            // later give them text and width.
            leftButton = ButtonFactory.CreateBlue(transform, null, null, ButtonSize.Plain, ButtonStyle.Plain);
            leftButton.OnClick.AddListener(OnLeftButtonClicked);
            rightButton = ButtonFactory.CreateOrange(transform, null, null, ButtonSize.Plain, ButtonStyle.Plain);
            rightButton.OnClick.AddListener(OnRightButtonClicked);

            // Five units high with a clear background, so only the yellow fill shows.
            downloadProgressBar = UIRect.Create<UIProgressBar>(transform, "downloadProgressBar");
            downloadProgressBar.Height = 5;
            downloadProgressBar.BackgroundColor = Colors.Clear;
            downloadProgressBar.FillView.BackgroundColor = Colors.Yellow;
            
            Separator.Hidden = true;
        }

        public void SetName(string name)
        {
            nameLabel.Text = name;
            // Trimming resizes the label to its new text, and the layout flag makes LayoutChildren
            // place it again.
            nameLabel.TrimSize();
            NeedsLayoutChildren = true;
        }
        
        public void SetStatus(string status)
        {
            statusLabel.Text = status;
            statusLabel.TrimSize();
            NeedsLayoutChildren = true;
        }
        
        public void SetSize(string size)
        {
            sizeLabel.Text = size;
            sizeLabel.TrimSize();
            NeedsLayoutChildren = true;
        }
        
        public void SetQuality(string quality)
        {
            qualityLabel.Text = quality;
            qualityLabel.TrimSize();
            NeedsLayoutChildren = true;
        }
        
        public void SetLeftButtonText(string text)
        {
            leftButton.Text = text;
            leftButton.SetPreferredWidth();
            NeedsLayoutChildren = true;
        }
        
        public void SetLeftButtonInteractable(bool interactable)
        {
            // Only interactivity changes, so no relayout is requested.
            leftButton.Interactable = interactable;
        }
        
        public void SetRightButtonText(string text)
        {
            rightButton.Text = text;
            // A new right button width also moves the left button, whose offset is computed from
            // the right button's position.
            rightButton.SetPreferredWidth();
            NeedsLayoutChildren = true;
        }
        
        public void SetRightButtonInteractable(bool interactable)
        {
            rightButton.Interactable = interactable;
        }

        public void SetDownloadProgress(float value)
        {
            downloadProgressBar.Value = value;
        }
        
        public void SetDownloadProgressActive(bool active)
        {
            downloadProgressBar.Active = active;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            
            nameLabel.Layout(0.0f, 0.35f, 0f, 0.5f, 20, 0, 0, 0);
            sizeLabel.Layout(0.0f, 0.75f, 0f, 0.5f, 20, 0, 0, 0);
            // The detail labels share the same anchor values and differ only in offset (20, 180,
            // 340), forming three columns on one line.
            qualityLabel.Layout(0.0f, 0.75f, 0f, 0.5f, 180, 0, 0, 0);
            statusLabel.Layout(0.0f, 0.75f, 0f, 0.5f, 340, 0, 0, 0);
            
            // The right button is laid out first because the left button's offset depends on
            // rightButton.Left.
            rightButton.Layout(1, 0.5f, 1, 0.5f, 0, 0, 20, 0);
            // The offset from the right edge is the right button's span plus a 20 gap, e.g. Width
            // 600 with rightButton.Left 480 gives 600 - 480 + 20 = 140.
            leftButton.Layout(1, 0.5f, 1, 0.5f, 0, 0, Width - rightButton.Left + 20, 0);
            
            // The bar spans the full row width before being laid out.
            downloadProgressBar.Width = Width;
            downloadProgressBar.Layout(0.5f, 1, 0.5f, 1, 0, 0, 0, 0);
        }

        private void OnLeftButtonClicked()
        {
            LeftButtonClicked?.Invoke();    
        }

        private void OnRightButtonClicked()
        {
            RightButtonClicked?.Invoke();    
        }
    }
}
