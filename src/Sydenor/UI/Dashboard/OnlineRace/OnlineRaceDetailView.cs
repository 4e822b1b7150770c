/*
 * Panels that show details of the selected online race. The base class builds the name, start
 * time, rider count, password and trainer icons, and the Start list and Watch buttons, and Set
 * fills them in. The desktop and mobile subclasses position the info block, rider label and Start
 * list button, then call the base layout, which places Watch relative to Start list and lines the
 * icons up from the right. The desktop variant also adds an author line. Clicking Start list
 * passes the selected race id through ShowStartList.
 */
namespace Sydenor.UI.Dashboard.OnlineRace
{
    using Sydenor.UI.Factories;
    using PeldaRia.UI;
    using PeldaRia.UI.Util;
    using System;
    using UnityEngine;
    using UnityEngine.UI;

    public class OnlineRaceDetailViewBase : UIView
    {
        private const string ClockIconPath = "Images/Icons/icon-clock";
        private const string RiderIconPath = "Images/Icons/icon-cyclist";
        private const string LockIconPath = "Images/Icons/icon-lock";
        private const string TrainerIconPath = "Images/Icons/icon-trainer";

        /// <summary>
        /// Invoked on a Start list click with the selected race's id, or with null when no race is
        /// selected.
        /// </summary>
        public Action<int?> ShowStartList { get; set; }

        /// <summary>
        /// This is protected so subclasses can position it and, on desktop, add the author label to
        /// it.
        /// </summary>
        protected UIRect raceInfo;
        protected UIImageLabel raceRidersLabel;
        private UIImage passwordIcon;
        private UIImage trainerIcon;
        private VerticalLayoutGroup layout;

        private UILabel raceNameLabel;
        private UIImageLabel startTimeLabel;

        public OnlineRacesDashboardViewController DashboardController { get; set; }

        public UIButton StartListButton { get; private set; }
        public UIButton WatchButton { get; private set; }

        protected override void Initialize()
        {
            base.Initialize();

            this.MaskChildren = true;
            this.SetCornerRadius(16);
            this.BackgroundColor = Colors.Black80;

            // info

            this.raceInfo = UIRect.Create<UIRect>(transform, "raceInfo");
            this.raceInfo.Size = new Vector2(255, 85);
            // The vertical group stacks the children of raceInfo 10 apart. With childControlHeight
            // off, each child keeps its own height.
            this.layout = this.raceInfo.AddComponent<VerticalLayoutGroup>();
            this.layout.childControlHeight = false;

            this.raceNameLabel = LabelFactory.Create(raceInfo.transform, fontSize: 25, fontTypeFace: FontTypeFace.Proportional);
            // Long race names shrink from 25 down to 14 before being truncated.
            this.raceNameLabel.ResizeTextForBestFit = true;
            this.raceNameLabel.ResizeTextMinSize = 14;
            this.raceNameLabel.ResizeTextMaxSize = 25;
            this.raceNameLabel.Color = Colors.White;
            this.raceNameLabel.Alignment = TextAnchor.MiddleLeft;
            this.raceNameLabel.VerticalOverflow = VerticalWrapMode.Truncate;

            this.layout.spacing = 10;

            this.startTimeLabel = ImageLabelFactory.Create(raceInfo.transform, Resources.Load<Sprite>(OnlineRaceDetailViewBase.ClockIconPath), fontSize: 19, typeFace: FontTypeFace.Proportional);
            this.startTimeLabel.Label.Color = Colors.White;
            this.startTimeLabel.Label.Alignment = TextAnchor.MiddleLeft;
            this.startTimeLabel.Image.Size = new Vector2(20, 20);
            this.startTimeLabel.Label.Width = 371;
            this.startTimeLabel.HorizontalAlignment = HorizontalAlignment.Left;

            // Parented to the view rather than raceInfo, so each subclass places it on its own.
            this.raceRidersLabel = ImageLabelFactory.Create(transform, Resources.Load<Sprite>(OnlineRaceDetailViewBase.RiderIconPath), fontSize: 19, typeFace: FontTypeFace.Proportional);
            this.raceRidersLabel.name = "raceRidersLabel";
            this.raceRidersLabel.Label.Color = Colors.White;
            this.raceRidersLabel.Label.Alignment = TextAnchor.MiddleLeft;
            this.raceRidersLabel.Image.Size = new Vector2(20, 20);
            this.raceRidersLabel.Label.Width = 100;
            this.raceRidersLabel.HorizontalAlignment = HorizontalAlignment.Left;

            // buttons

            this.StartListButton = ButtonFactory.CreateWhite25(transform, I18n.Dashboard.Get("startListButton"), size: ButtonSize.Plain, style: ButtonStyle.Plain);
            this.StartListButton.name = "StartListButton";
            this.StartListButton.OnClick.AddListener(() =>
            {
                // Without a controller, the click does nothing; with a controller but no
                // selection, null is passed.
                if(this.DashboardController != null)
                {
                    this.ShowStartList?.Invoke(this.DashboardController.SelectedRace?.Id);
                }
            });

            this.WatchButton = ButtonFactory.CreateWhite25(transform, I18n.Dashboard.Get("watchButton"), size: ButtonSize.Plain, style: ButtonStyle.Plain);
            this.WatchButton.name = "WatchButton";

            if(UIScreenUtil.Platform() == PlatformType.Desktop)
            {
                // watch button possible only on mobile platforms
                this.WatchButton.Hidden = true;
            }


            // icons

            this.passwordIcon = UIRect.Create<UIImage>(transform, "passwordIcon");
            this.passwordIcon.Sprite = Resources.Load<Sprite>(OnlineRaceDetailViewBase.LockIconPath);
            this.passwordIcon.Size = new Vector2(22, 22);

            this.trainerIcon = UIRect.Create<UIImage>(transform, "trainerIcon");
            this.trainerIcon.Sprite = Resources.Load<Sprite>(OnlineRaceDetailViewBase.TrainerIconPath);
            this.trainerIcon.Size = new Vector2(34, 34);
        }

        public virtual void Set(string raceName, string authorName, DateTime startTimeUtc, int riders, bool passwordRequired, bool smartTrainersOnly, bool inProgress)
        {
            this.raceNameLabel.Text = raceName;
            // The start time is converted to local time and formatted with the current culture's
            // default pattern.
            this.startTimeLabel.Label.Text = startTimeUtc.ToLocalTime().ToString();
            this.raceRidersLabel.Label.Text = riders.ToString();
            this.passwordIcon.Active = passwordRequired;
            this.trainerIcon.Active = smartTrainersOnly;
            // Start list is clickable only when at least one rider has joined, and Watch only
            // while the race is in progress.
            this.StartListButton.Interactable = riders > 0;
            this.WatchButton.Interactable = inProgress;

            this.NeedsLayoutChildren = true;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // Watch is then moved to sit 20 left of Start list, so subclasses must lay out
            // StartListButton before calling this.
            this.WatchButton.Layout(1, 1, 1, 1, 0, 0, 0, 20);
            this.WatchButton.Right = this.StartListButton.Left - 20;

            // Icons are placed from the right edge, password first and trainer to its left. Once
            // the password icon is placed, the offset becomes the distance from the right edge to
            // 10 beyond its left side: with width 400 and the icon's left at 353, that is 57.
            float trainerIconRight = 25;

            if(this.passwordIcon.Active)
            {
                this.passwordIcon.Layout(1, 0, 1, 0.5f, 0, 30, trainerIconRight, 0);
                trainerIconRight = this.Width - this.passwordIcon.Left + 10;
            }

            if(this.trainerIcon.Active)
            {
                this.trainerIcon.Layout(1, 0, 1, 0.5f, 0, 30, trainerIconRight, 0);
            }
        }
    }

    public class OnlineRaceDetailViewDesktop : OnlineRaceDetailViewBase
    {
        private UILabel raceAuthorLabel;

        protected override void Initialize()
        {
            base.Initialize();

            this.raceAuthorLabel = LabelFactory.Create(raceInfo.transform, fontSize: 16, fontTypeFace: FontTypeFace.Proportional);
            this.raceAuthorLabel.Color = Colors.LightGray;
            this.raceAuthorLabel.Alignment = TextAnchor.MiddleLeft;
        }

        public override void Set(string raceName, string authorName, DateTime startTimeUtc, int rider, bool passwordRequired, bool smartTrainersOnly, bool inProgress)
        {
            base.Set(raceName, authorName, startTimeUtc, rider, passwordRequired, smartTrainersOnly, inProgress);
            // The author is shown through a localised template that takes the name.
            this.raceAuthorLabel.Text = I18n.Dashboard.Get("raceAuthorLabel", authorName);
        }

        protected override void LayoutChildren()
        {
            // The info block is inset 23 on the left, and its width leaves 23 on the right as
            // well.
            this.raceInfo.Layout(0, 0, 0, 0, 23, 40, 0, 0);
            this.raceInfo.Width = this.Width - 46;
            this.StartListButton.Layout(1, 1, 1, 1, 0, 0, 25, 20);
            this.raceRidersLabel.Layout(0, 1, 0, 1, 23, 0, 0, 18);

            // The base layout runs last because it places Watch relative to the Start list button
            // positioned above.
            base.LayoutChildren();
        }
    }

    public class OnlineRaceDetailViewMobile : OnlineRaceDetailViewBase
    {
        protected override void Initialize()
        {
            base.Initialize();
            // Lower than the base's 85, since the mobile panel has no author line.
            this.raceInfo.Height = 60;
        }

        protected override void LayoutChildren()
        {
            this.raceInfo.Layout(0, 0, 0, 0, 20, 16, 0, 0);
            // Inset 20 on each side, narrower than desktop's 23.
            this.raceInfo.Width = this.Width - 40;
            this.StartListButton.Layout(1, 1, 1, 1, 0, 0, 20, 20);
            this.raceRidersLabel.Layout(0, 1, 0, 1, 20, 0, 0, 18);

            base.LayoutChildren();
        }
    }
}
