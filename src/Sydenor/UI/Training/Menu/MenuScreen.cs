/*
 * Builds the in-ride menu as a grid of buttons in rows supplied by the base screen, and drives it
 * through a MenuScreenController that Awake adds. Initialize creates each button and gives it a
 * localized label and an icon from Resources. Most clicks close the menu before invoking the
 * matching controller action, while Sensors and Settings call controller methods directly.
 * CreateNavigationMap then links the buttons for directional navigation, letting other buttons
 * stand in for any that are inactive or destroyed. RemoveFindRiderButton destroys one button and
 * rebuilds that map on the next frame.
 */
using System;
using System.Collections;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Menu;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Training.Menu
{
    public abstract class MenuScreen : MenuScreenBase<MenuScreenController>
    {
        /// <summary>
        /// The icon names below fill the {0} slot, so menu-map becomes Images/Icons/menu-map.
        /// </summary>
        protected const string iconsPathFormat = "Images/Icons/{0}";

        private const string iconEndRide = "menu-end-ride";
        private const string iconSettings = "menu-inride-settings";
        private const string iconFindRider = "menu-find-rider";
        private const string iconStatistics = "menu-statistics";
        private const string iconMap = "menu-map";
        private const string iconVideo = "menu-video";
        private const string iconSensors = "menu-sensors";

        public MenuButtonView EndRide { get; private set; }
        public MenuButtonView Settings { get; private set; }
        public MenuToggleButtonView Statistics { get; private set; }
        public MenuToggleButtonView FindRider { get; private set; }
        public MenuButtonView Map { get; private set; }
        public MenuButtonView Video { get; private set; }
        public MenuButtonView Sensors { get; private set; }

        protected override void Awake()
        {
            base.Awake();
            // Initialize binds Sensors and Settings to controller methods as method groups, which
            // reads Controller at that moment, so Controller has to be set before Initialize runs.
            Controller = gameObject.AddComponent<MenuScreenController>();
        }

        protected override void Initialize()
        {
            base.Initialize();

            CloseOnEscape = true;

            Video = UIRect.Create<MenuButtonView>(topRow.transform, nameof(Video));
            Video.SetButtonLabel(I18n.Other.Get("menuVideo"));
            Video.SetButtonIcon(Resources.Load<Sprite>(string.Format(iconsPathFormat, iconVideo)));
            Video.LabelWidthOffset = 10;
            Video.SetOverflowUpToTheSize(1.25f);
            // The menu closes before the controller reacts, and the null-conditional call lets
            // this action stay unassigned.
            Video.ButtonClickAction = () =>
            {
                Close();
                Controller.VideoAction?.Invoke();
            };

            Map = UIRect.Create<MenuButtonView>(topRow.transform, nameof(Map));
            Map.SetButtonLabel(I18n.Other.Get("menuMap"));
            Map.SetButtonIcon(Resources.Load<Sprite>(string.Format(iconsPathFormat, iconMap)));
            Map.LabelWidthOffset = 10;
            Map.SetOverflowUpToTheSize(1.25f);
            Map.ButtonClickAction = () =>
            {
                Close();
                Controller.MapAction?.Invoke();
            };

            Statistics = UIRect.Create<MenuToggleButtonView>(middleRow.transform, nameof(Statistics));
            Statistics.SetButtonLabel(I18n.Other.Get("menuStatistics"));
            Statistics.SetButtonIcon(Resources.Load<Sprite>(string.Format(iconsPathFormat, iconStatistics)));
            Statistics.LabelWidthOffset = 10;
            Statistics.SetOverflowUpToTheSize(1.25f);
            Statistics.ButtonClickAction = () =>
            {
                Close();
                Controller.StatisticsAction?.Invoke();
            };

            // FindRider gets no label here because its text depends on the sport profile; the
            // switch below sets it, and EndRide's label too.
            FindRider = UIRect.Create<MenuToggleButtonView>(middleRow.transform, nameof(FindRider));
            FindRider.SetButtonIcon(Resources.Load<Sprite>(string.Format(iconsPathFormat, iconFindRider)));
            FindRider.LabelWidthOffset = 10;
            FindRider.ButtonClickAction = () =>
            {
                Close();
                Controller.FindRiderAction?.Invoke();
            };

            Sensors = UIRect.Create<MenuButtonView>(bottomRow.transform, nameof(Sensors));
            Sensors.SetButtonLabel(I18n.Other.Get("menuSensors"));
            Sensors.SetButtonIcon(Resources.Load<Sprite>(string.Format(iconsPathFormat, iconSensors)));
            // This handler is the controller method itself, so unlike the lambdas above the menu
            // makes no Close call of its own first.
            Sensors.ButtonClickAction = Controller.ShowSensorSettings;
            Sensors.LabelWidthOffset = 10;
            Sensors.SetOverflowUpToTheSize(1.25f);

            Settings = UIRect.Create<MenuButtonView>(bottomRow.transform, nameof(Settings));
            Settings.SetButtonLabel(I18n.Other.Get("menuSettings"));
            Settings.SetButtonIcon(Resources.Load<Sprite>(string.Format(iconsPathFormat, iconSettings)));
            Settings.ButtonClickAction = Controller.ShowSettings;
            Settings.LabelWidthOffset = 10;
            Settings.SetOverflowUpToTheSize(1.25f);

            EndRide = UIRect.Create<MenuButtonView>(bottomRow.transform, nameof(EndRide));
            EndRide.SetButtonIcon(Resources.Load<Sprite>(string.Format(iconsPathFormat, iconEndRide)));
            EndRide.ButtonClickAction = () =>
            {
                Close();
                Controller.EndRideAction();
            };

            // Cycling and Running choose the wording for the find and end buttons (rider and ride,
            // or runner and run). Any other profile throws, which aborts the rest of Initialize.
            switch (Controller.SelectedSportProfile)
            {
                case Backend.User.Settings.SportProfile.Cycling:
                    FindRider.SetButtonLabel(I18n.Other.Get("menuFindRider"));
                    EndRide.SetButtonLabel(I18n.Other.Get("menuEndRide"));
                    break;
                case Backend.User.Settings.SportProfile.Running:
                    FindRider.SetButtonLabel(I18n.Other.Get("menuFindRunner"));
                    EndRide.SetButtonLabel(I18n.Other.Get("menuEndRun"));
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            // These two get their overflow sizing only now, after their profile-specific labels
            // exist, in the same label-then-overflow order as the other buttons.
            EndRide.SetOverflowUpToTheSize(1.25f);
            FindRider.SetOverflowUpToTheSize(1.25f);
        }

        /// <summary>
        /// Unity's Destroy takes effect at the end of the current frame, so the navigation rebuild
        /// waits one frame. By then FindRider compares equal to null through Unity's overloaded
        /// equality, and CreateNavigationMap leaves it out.
        /// </summary>
        public void RemoveFindRiderButton()
        {
            Destroy(FindRider.gameObject);
            StartCoroutine(UpdateNavigationInNextFrame());
        }

        /// <summary>
        /// Empty here, so calling it on this class does nothing; derived screens can override it.
        /// </summary>
        public virtual void RemoveLapButton()
        { }

        private IEnumerator UpdateNavigationInNextFrame()
        {
            yield return null;
            UpdateNavigation();
        }

        /// <summary>
        /// Every node is added first and linked afterwards. Video and Map join only when active,
        /// FindRider only while not destroyed, and the ?? chains pick the nearest remaining button.
        /// Example with Video and Map both inactive: topRowRightBtn becomes FindRider (or
        /// Statistics), middleRowRightBtn and bottomRowLeftBtn become the close button, and
        /// closeBtnDest and endRideDest are both the close button.
        /// </summary>
        protected override void CreateNavigationMap()
        {
            base.CreateNavigationMap();

            var closeBtnNode = Navigation.Add(title.CloseButton.ButtonComponent);
            var videoNode = Video.Active ? Navigation.Add(Video.Button.ButtonComponent) : null;
            var mapNode = Map.Active ? Navigation.Add(Map.Button.ButtonComponent) : null;
            var statisticsNode = Navigation.Add(Statistics.Button.ButtonComponent);
            var findRiderNode = FindRider == null ? null : Navigation.Add(FindRider.Button.ButtonComponent);
            var sensorsNode = Navigation.Add(Sensors.Button.ButtonComponent);
            var settingsNode = Navigation.Add(Settings.Button.ButtonComponent);
            var endRideNode = Navigation.Add(EndRide.Button.ButtonComponent);

            Node topRowLeftBtn = findRiderNode ?? statisticsNode;
            Node topRowRightBtn = mapNode ?? videoNode ?? topRowLeftBtn;

            Node middleRowLeftBtn = videoNode ?? mapNode ?? statisticsNode;
            Node middleRowRightBtn = videoNode ?? mapNode ?? closeBtnNode;

            Node bottomRowLeftBtn = mapNode ?? videoNode ?? closeBtnNode;

            // This is the left target for Statistics. It is the close button when neither Video
            // nor Map exists; otherwise it is FindRider, or Statistics itself once FindRider is
            // gone, which wraps the middle row.
            Node closeBtnDest = videoNode == null && mapNode == null ? closeBtnNode : findRiderNode ?? statisticsNode;
            Node endRideDest = videoNode == null && mapNode == null ? closeBtnNode : statisticsNode;

            closeBtnNode.Left(topRowRightBtn).Right(middleRowLeftBtn).Up(endRideNode).Down(topRowRightBtn);
            videoNode?.Left(closeBtnNode).Right(mapNode ?? closeBtnNode)
                .Up(closeBtnNode).Down(statisticsNode);
            mapNode?.Left(videoNode ?? closeBtnNode).Right(closeBtnNode)
                .Up(closeBtnNode).Down(findRiderNode ?? statisticsNode);
            statisticsNode.Left(closeBtnDest).Right(findRiderNode ?? endRideDest)
                .Up(middleRowRightBtn).Down(settingsNode);
            findRiderNode?.Left(statisticsNode).Right(endRideDest)
                .Up(bottomRowLeftBtn).Down(endRideNode);
            // The bottom row wraps sideways: left from Sensors goes to EndRide, and right from
            // EndRide goes to Sensors. Moving down from any bottom button returns to the close
            // button.
            sensorsNode.Left(endRideNode).Right(settingsNode).Up(statisticsNode).Down(closeBtnNode);
            settingsNode.Left(sensorsNode).Right(endRideNode).Up(statisticsNode).Down(closeBtnNode);
            endRideNode.Left(settingsNode).Right(sensorsNode).Up(findRiderNode ?? statisticsNode).Down(closeBtnNode);

            // Focus starts on the close button, which is added unconditionally, unlike Video, Map
            // and FindRider.
            Navigation.Default = closeBtnNode;
        }
    }
}
