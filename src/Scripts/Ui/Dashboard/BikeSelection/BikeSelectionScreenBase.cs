/*
 * Shows a title, a description and two buttons for choosing a road or a time trial bike. Awake
 * adds the controller, and each button's click passes its bike type to that controller, which
 * applies it and closes the screen. Platform subclasses supply the title view through
 * CreateTitleView.
 */
using Sydenor.Backend.User.Settings;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Common.Title;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Dashboard.BikeSelection
{
    /// <summary>
    /// Asks a cycling user which bike he rides, as long as no bike type was chosen.
    /// </summary>
    public abstract class BikeSelectionScreenBase : ScreenWithBackground
    {
        #region members

        /// <summary>
        /// Protected so subclasses can reach the title view that CreateTitleView made.
        /// </summary>
        protected TitleViewBase titleView;
        private UILabel descriptionLabel;

        #endregion

        #region properties

        public UIButton RoadBikeButton { get; private set; }
        public UIButton TimeTrialBikeButton { get; private set; }
        public BikeSelectionScreenController Controller { get; private set; }

        #endregion

        /// <summary>
        /// Called once in Initialize; the result gets the title text and has its close button
        /// hidden.
        /// </summary>
        protected abstract TitleViewBase CreateTitleView();

        #region lifecycle

        protected override void Awake()
        {
            base.Awake();
            Controller = AddComponent<BikeSelectionScreenController>();
        }

        protected override void Initialize()
        {
            base.Initialize();

            titleView = CreateTitleView();
            titleView.SetTitle(I18n.Dashboard.Get("bikeSelectionTitle"));
            titleView.CloseButton.Hidden = true;

            descriptionLabel = LabelFactory.Create(transform, I18n.Dashboard.Get("bikeSelectionDescription"), 19, FontTypeFace.Proportional);
            descriptionLabel.name = "descriptionLabel";
            descriptionLabel.Color = Colors.White;
            descriptionLabel.Alignment = TextAnchor.MiddleCenter;

            RoadBikeButton = ButtonFactory.CreateWhite25(transform, I18n.Other.Get("toogleBikeTypeTimeRoad"), null, ButtonSize.Large, ButtonStyle.Plain);
            RoadBikeButton.name = "RoadBikeButton";
            RoadBikeButton.Width = 300;
            // The lambda reads Controller only when clicked, so it relies on Awake having added
            // the controller.
            RoadBikeButton.OnClick.AddListener(() => Controller.SelectBikeType(BikeType.Road));

            TimeTrialBikeButton = ButtonFactory.CreateWhite25(transform, I18n.Other.Get("toogleBikeTypeTimeTrial"), null, ButtonSize.Large, ButtonStyle.Plain);
            TimeTrialBikeButton.name = "TimeTrialBikeButton";
            TimeTrialBikeButton.Width = 300;
            TimeTrialBikeButton.OnClick.AddListener(() => Controller.SelectBikeType(BikeType.TimeTrial));
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            titleView.Width = Width;

            // The description is trimmed to the width minus a 20 margin per side and centred, with
            // its bottom 40 above the middle line where the buttons start.
            descriptionLabel.TrimSize(Width - 40);
            descriptionLabel.CenterX = Width / 2;
            descriptionLabel.Bottom = Height / 2 - 40;

            // The 300 wide buttons sit 10 on either side of the centre. On a 1000 wide screen the
            // road button spans 190 to 490 and the time trial button 510 to 810.
            RoadBikeButton.Right = Width / 2 - 10;
            RoadBikeButton.Top = Height / 2;

            TimeTrialBikeButton.Left = Width / 2 + 10;
            TimeTrialBikeButton.Top = Height / 2;
        }

        #endregion
    }
}
