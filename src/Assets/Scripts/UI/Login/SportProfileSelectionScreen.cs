/*
 * Shows the sport choice after login: a background, an overlay, a title bar whose close button
 * logs out, and two buttons. Each button saves cycling or running as the user's profile and then
 * opens the dashboard. The screen creates its controller in Awake. Initialize builds the views and
 * wires them to the controller. Start then links the close, cycling and running buttons into a
 * directional navigation graph, which runs after Initialize has created them. LayoutChildren
 * places everything on each layout pass.
 */
using Sydenor.UI.Common;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Common.Title;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using PeldaRia.UI.Controller;
using UnityEngine;


namespace Sydenor.UI.Login
{
    public class SportProfileSelectionScreen : BaseScreen
    {
        private const string SportProfileSelectionBackground = "Images/backgrounds/sport_profile_background";

        private const string CyclingButtonIcon = "Images/Icons/icon-cyclist";
        private const string RunningButtonIcon = "Images/Icons/icon-runner";

        private TitleViewDesktop titleView;
        private UIRawImage backgroundImage;
        private UIView overlayView;

        private UIButton cyclingButton;
        private UIButton runningButton;
        private UIView betaLabelView;
        private UILabel betaLabel;

        private UINavigation navigation;

        private SportProfileSelectionScreenController controller;

        /// <summary>
        /// The controller is added here because Initialize wires the close button and both click
        /// handlers to it, so it must exist before Initialize runs.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            controller = this.AddComponent<SportProfileSelectionScreenController>();
        }

        protected override void Start()
        {
            base.Start();
            UpdateNavigation();
        }

        protected override void Initialize()
        {
            base.Initialize();

            backgroundImage = UIRect.Create<UIRawImage>(transform);
            backgroundImage.Texture = Resources.Load<Texture2D>(SportProfileSelectionBackground);

            overlayView = UIRect.Create<UIView>(transform);
            overlayView.BackgroundColor = Colors.Black64;

            titleView = UIRect.Create<TitleViewDesktop>(transform);
            titleView.SetTitle(I18n.General.Get("selectYourSportLabel"));
            titleView.CloseButtonAction = controller.BackToLogin;

            cyclingButton = ButtonFactory.CreateGreen(transform, I18n.General.Get("cyclingLabel"), Resources.Load<Sprite>(CyclingButtonIcon), ButtonSize.Plain, ButtonStyle.Plain);
            cyclingButton.Image.Size = new Vector2(24, 24);
            cyclingButton.Size = new Vector2(175, 48);
            cyclingButton.OnClick.AddListener(() =>
            {
                // Saving comes before navigation, so the chosen profile is stored before the
                // dashboard opens.
                controller.SelectSportProfile(Backend.User.Settings.SportProfile.Cycling);
                controller.ShowDashboard();
            });

            runningButton = ButtonFactory.CreateGreen(transform, I18n.General.Get("runningLabel"), Resources.Load<Sprite>(RunningButtonIcon), ButtonSize.Plain, ButtonStyle.Plain);
            runningButton.Image.Size = new Vector2(24, 24);
            runningButton.Size = new Vector2(175, 48);
            runningButton.OnClick.AddListener(() =>
            {
                controller.SelectSportProfile(Backend.User.Settings.SportProfile.Running);
                controller.ShowDashboard();
            });

            // The beta badge is parented to the running button, so it moves with that button
            // rather than with the screen.
            betaLabelView = UIRect.Create<UIView>(runningButton.transform);
            betaLabelView.SetCornerRadius(4);
            betaLabelView.BackgroundColor = Colors.Yellow;

            betaLabel = LabelFactory.Create(betaLabelView.transform, I18n.General.Get("freeBetaLabel"), 12, Fonts.WorkSansBold);
            betaLabel.Color = Colors.Black;
            betaLabel.TrimSize();

            // The badge is the label's trimmed size plus 10 by 2; for a 40 by 14 label the badge
            // is 50 by 16.
            betaLabelView.Size = betaLabel.Size + new Vector2(10, 2);

            navigation = this.AddComponent<UINavigation>();
        }

        /// <summary>
        /// Clears and rebuilds the graph. From close, down goes to cycling and left goes to
        /// running. Cycling and running point up to close and sideways to each other. Close is the
        /// default focus.
        /// </summary>
        private void UpdateNavigation()
        {
            navigation.Clear();
            Node closeNode = navigation.Add(titleView.CloseButton.ButtonComponent);
            Node cyclingNode = navigation.Add(cyclingButton.ButtonComponent);
            Node runningNode = navigation.Add(runningButton.ButtonComponent);

            closeNode.Down(cyclingNode).Left(runningNode);
            cyclingNode.Up(closeNode).Right(runningNode);
            runningNode.Up(closeNode).Left(cyclingNode);

            navigation.Default = closeNode;
            navigation.UpdateTopology();
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            backgroundImage.SetImageSizeToFill(Width, Height);
            backgroundImage.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0, 0, 0, 0);

            // Unlike the sign-up base screen, the overlay here takes the screen's size rather than
            // the background image's.
            overlayView.Size = Size;
            overlayView.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0, 0, 0, 0);

            cyclingButton.Layout(0.25f, 0.5f, 0.5f, 0.5f);
            runningButton.Layout(0.75f, 0.5f, 0.5f, 0.5f);

            betaLabelView.Layout(0.5f, 1.35f, 0.5f, 0.5f, 0, 0, 0, 0);
            betaLabel.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0, 0, 0, 0);
        }
    }
}
