/*
 * Draws a thin translucent strip with FPS, quality and memory readouts and a hidden low-memory
 * badge, and a tap anywhere on it grows it into a taller panel with Memory, Cache, Simulate LMW
 * and close buttons. The strip computes nothing itself: Awake attaches a DebugBarViewController
 * that pushes text through SetFps, SetQuality and SetRam and triggers ShowLowMemoryWarning. Button
 * presses collapse the panel first and then invoke the matching Action, which does nothing unless
 * an owner assigns it. Expanding and collapsing only animate the height between the two constants
 * and toggle the four buttons' Hidden flags.
 */
using System;
using Sydenor.UI.Factories;
using UnityEngine;
using UnityEngine.UI;
using PeldaRia.UI;

namespace Sydenor.UI.DebugBar
{
    public class DebugBarView : UIView
    {
        public Action CacheButtonClicked { get; set; }
        public Action MemoryButtonClicked { get; set; }
        public Action SimulateLmwButton { get; set; }

        /// <summary>
        /// The animations move the height between these two values, e.g. from 15 to 60 over 0.2
        /// seconds, keeping the current width.
        /// </summary>
        private const int CompactDebugBarHeight = 15;
        private const int FullDebugBarHeight = 60;    
        private UILabel fpsLabel;
        private UILabel qualityLabel;
        private UILabel memoryLabel;
        private UIView lowMemoryWarningView;
        private UILabel lowMemoryWarningLabel;
        private Button debugBarButton;
        private UIButton cacheButton;
        private UIButton closeButton;
        private UIButton simLmwButton;
        private UIButton memoryButton;


        protected override void Awake()
        {
            base.Awake();
            // The controller finds this view with GetComponent, so it is added on the same
            // GameObject.
            this.AddComponent<DebugBarViewController>();
        }

        protected override void Initialize()
        {
            base.Initialize();

            BackgroundColor = Colors.Black50;

            fpsLabel = UIRect.Create<UILabel>(transform, "fpsLabel");
            fpsLabel.Alignment = TextAnchor.MiddleRight;
            fpsLabel.HorizontalOverflow = HorizontalWrapMode.Overflow;
            fpsLabel.Color = Color.white;
            fpsLabel.FontSize = 12;
            fpsLabel.Height = CompactDebugBarHeight;

            qualityLabel = UIRect.Create<UILabel>(transform, "qualityLabel");
            qualityLabel.Alignment = TextAnchor.MiddleRight;
            qualityLabel.HorizontalOverflow = HorizontalWrapMode.Overflow;
            qualityLabel.Color = Color.white;
            qualityLabel.FontSize = 12;
            qualityLabel.Height = CompactDebugBarHeight;

            memoryLabel = UIRect.Create<UILabel>(transform, "memoryLabel");
            memoryLabel.Alignment = TextAnchor.MiddleLeft;
            memoryLabel.HorizontalOverflow = HorizontalWrapMode.Overflow;
            memoryLabel.Color = Color.white;
            memoryLabel.FontSize = 12;
            memoryLabel.Height = CompactDebugBarHeight;

            lowMemoryWarningView = UIRect.Create<UIView>(transform, "lowMemoryWarningView");
            lowMemoryWarningView.Height = CompactDebugBarHeight;
            lowMemoryWarningView.SetCornerRadius(float.MaxValue);
            lowMemoryWarningView.BackgroundColor = Color.red;
            // Starts invisible; ShowLowMemoryWarning is the only code here that fades it in.
            lowMemoryWarningView.Alpha = 0f;

            lowMemoryWarningLabel = UIRect.Create<UILabel>(lowMemoryWarningView.transform);
            lowMemoryWarningLabel.name = "lowMemoryWarningLabel";
            lowMemoryWarningLabel.Text = "LOW MEMORY WARNING";
            lowMemoryWarningLabel.Alignment = TextAnchor.MiddleCenter;
            lowMemoryWarningLabel.Color = Color.white;
            lowMemoryWarningLabel.FontSize = 10;
            // Sizing the label to its text lets LayoutChildren derive the badge width from it.
            lowMemoryWarningLabel.TrimSize();

            // A Button covering the whole view makes a tap anywhere on the collapsed strip expand
            // it.
            debugBarButton = this.AddComponent<Button>();
            debugBarButton.onClick.AddListener(() =>
            {
                ShowSpaciousDebugBar();
            });

            cacheButton = ButtonFactory.CreateWhite(transform, "Cache", null, ButtonSize.Small);
            cacheButton.name = "cacheButton";
            cacheButton.MinWidth = 0;
            cacheButton.SetPreferredWidth();
            cacheButton.OnClick.AddListener(OnCacheButtonClick);
            // All four panel buttons start hidden because the bar starts compact.
            cacheButton.Hidden = true;

            memoryButton = ButtonFactory.CreateWhite(transform, "Memory", null, ButtonSize.Small);
            memoryButton.name = "memoryButton";
            memoryButton.MinWidth = 0;
            memoryButton.SetPreferredWidth();
            memoryButton.OnClick.AddListener(OnMemorButtonClick);
            memoryButton.Hidden = true;

            simLmwButton = ButtonFactory.CreateWhite(transform, "Simulate LMW", null, ButtonSize.Small);
            simLmwButton.name = "simLmwButton";
            simLmwButton.MinWidth = 0;
            simLmwButton.SetPreferredWidth();
            simLmwButton.OnClick.AddListener(OnLMWSimuButtonClick);
            simLmwButton.Hidden = true;

            closeButton = ButtonFactory.Create(transform, null, null, ButtonSize.Plain, ButtonStyle.Round);
            closeButton.name = "closeButton";
            closeButton.Size = new Vector2(20, 20);
            closeButton.Image.Size = new Vector2(15, 15);
            closeButton.Icon = Resources.Load<Sprite>("Images/Common/closeOverlay");
            closeButton.BackgroundColor = Colors.Clear;
            closeButton.OnClick.AddListener(() => {
                ShowCompactDebugBar();
            });
            closeButton.Hidden = true;
        }

        private void ShowCompactDebugBar()
        {
            SetSizeAnimated(new Vector2(Width, CompactDebugBarHeight), 0.2f);

            closeButton.Hidden = true;
            simLmwButton.Hidden = true;
            cacheButton.Hidden = true;
            memoryButton.Hidden = true;
        }

        public void ShowSpaciousDebugBar()
        {
            SetSizeAnimated(new Vector2(Width, FullDebugBarHeight), 0.2f);

            closeButton.Hidden = false;
            simLmwButton.Hidden = false;
            cacheButton.Hidden = false;
            memoryButton.Hidden = false;
        }

        public void SetFps(string text)
        {
            fpsLabel.Text = text;
        }

        public void SetQuality(string text)
        {
            qualityLabel.Text = text;
        }

        public void SetRam(string text)
        {
            memoryLabel.Text = text;
        }

        public void ShowLowMemoryWarning()
        {
            // Stopping any running fade and resetting alpha to 0 lets a new warning restart the
            // blink sequence instead of overlapping an old one.
            lowMemoryWarningView.StopAlphaAnimation();
            lowMemoryWarningView.Alpha = 0f;

            int counter = 0;
            // Each call bumps the counter and, while it is below 11, fades alpha to its opposite
            // over 0.3 seconds with itself as the completion callback. Starting from 0, this gives
            // ten fades (1, 0, 1 … 0), about three seconds and five flashes, before the eleventh
            // call pins alpha to 0.
            void CheckBlink() {
                counter++;

                if (counter < 11){
                    lowMemoryWarningView.SetAlphaAnimated(1f - lowMemoryWarningView.Alpha, 0.3f, CheckBlink);
                }
                else
                {
                    lowMemoryWarningView.Alpha = 0;
                }
            }
            CheckBlink();
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            memoryLabel.Layout(0, 0, 0, 0, 20, 0, 0, 0);
            fpsLabel.Layout(1, 0, 1, 0, 0, 0, 20, 0);
            qualityLabel.Layout(1, 0, 1, 0, 0, 0, 60, 0);
            memoryButton.Layout(0, 0.5f, 0, 0.5f, 15, 15, 0, 0);
            // Each button is placed 15 units right of the previous one's Right edge, so
            // memoryButton must be laid out before cacheButton, and cacheButton before
            // simLmwButton.
            cacheButton.Layout(0, 0.5f, 0, 0.5f, memoryButton.Right + 15, 15, 0, 0);
            simLmwButton.Layout(0, 0.5f, 0, 0.5f, cacheButton.Right + 15, 15, 0, 0);

            closeButton.Layout(1, 0.5f, 1, 0.5f, 0, 15, 20, 0);

            // The badge is four units wider than its trimmed label on each side. It is sized
            // before Layout so placement uses the new width, and the label is then centered inside
            // it.
            lowMemoryWarningView.Width = lowMemoryWarningLabel.Width + 8;
            lowMemoryWarningView.Layout(0.5f, 0, 0.5f, 0, 0, 0, 0, 0);
            lowMemoryWarningLabel.Center = lowMemoryWarningView.Size / 2;
        }

        private void OnCacheButtonClick()
        {
            // Collapsing before invoking leaves the bar compact whatever the callback goes on to
            // do.
            ShowCompactDebugBar();
            CacheButtonClicked?.Invoke();
        }

        private void OnMemorButtonClick()
        {
            ShowCompactDebugBar();
            MemoryButtonClicked?.Invoke();
        }
        private void OnLMWSimuButtonClick()
        {
            ShowCompactDebugBar();
            SimulateLmwButton?.Invoke();
        }
    }
}
