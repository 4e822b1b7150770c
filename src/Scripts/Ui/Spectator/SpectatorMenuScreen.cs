/*
 * Builds the spectator pause menu as three rows of buttons and wires directional navigation
 * between them. Awake attaches the controller, and Initialize then reads it for the settings
 * action and the sport profile. Most buttons only forward their clicks to public Action properties
 * that an outside owner assigns, so a click does nothing while its action is unassigned. The
 * splits button is optional and is added later through CreateSplitsButton. CreateNavigationMap
 * also copes with inactive video or map buttons by routing neighbours around the missing nodes.
 */
using System;
using Sydenor.Backend.User.Settings;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Menu;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Spectator
{
	public class SpectatorMenuScreen : MenuScreenBase<SpectatorMenuScreenController>
	{
		public MenuButtonView VideoButton { get; private set; }
		public MenuButtonView MapButton { get; private set; }
		public MenuToggleButtonView RidersButton { get; private set; }
		public MenuToggleButtonView SplitsButton { get; private set; }
		public MenuButtonView SettingsButton { get; private set; }
		public MenuButtonView EndWatchButton { get; private set; }
		public Action VideoButtonClicked { get; set; }
		public Action MapButtonClicked { get; set; }
		public Action RidersButtonClicked { get; set; }
		public Action SplitsButtonClicked { get; set; }
		public Action EndWatchButtonClicked { get; set; }

		protected override void Awake()
		{
			base.Awake();
			// The controller has to be attached here because Initialize reads
			// Controller.ShowSettings and Controller.SelectedSportProfile.
			Controller = this.AddComponent<SpectatorMenuScreenController>();
		}

		protected override void Initialize()
		{
			base.Initialize();
			CloseOnEscape = true;
			Sprite videoButtonIcon = Resources.Load<Sprite>("Images/Icons/menu-video");
			VideoButton = UIRect.Create<MenuButtonView>(topRow.transform);
			VideoButton.SetButtonLabel(I18n.Other.Get("menuVideo"));
			VideoButton.SetButtonIcon(videoButtonIcon);
			// The lambda reads VideoButtonClicked when the click happens, so a handler assigned
			// after Initialize is still called. The other forwarding buttons work the same way.
			VideoButton.ButtonClickAction = () =>
			{
				VideoButtonClicked?.Invoke();
			};
			Sprite mapButtonIcon = Resources.Load<Sprite>("Images/Icons/menu-map");
			MapButton = UIRect.Create<MenuButtonView>(topRow.transform);
			MapButton.SetButtonLabel(I18n.Other.Get("menuMap"));
			MapButton.SetButtonIcon(mapButtonIcon);
			MapButton.ButtonClickAction = () =>
			{
				MapButtonClicked?.Invoke();
			};
			Sprite ridersButtonIcon = Resources.Load<Sprite>("Images/Icons/menu-find-rider");
			RidersButton = UIRect.Create<MenuToggleButtonView>(middleRow.transform);
			RidersButton.SetButtonIcon(ridersButtonIcon);
			RidersButton.ButtonClickAction = () =>
			{
				RidersButtonClicked?.Invoke();
			};
			Sprite settingsButtonIcon = Resources.Load<Sprite>("Images/Icons/menu-inride-settings");
			SettingsButton = UIRect.Create<MenuButtonView>(bottomRow.transform);
			SettingsButton.SetButtonLabel(I18n.Other.Get("menuSettings"));
			SettingsButton.SetButtonIcon(settingsButtonIcon);
			// Unlike the other buttons, settings skips the Action properties and binds straight to
			// the method of the controller that exists at this point.
			SettingsButton.ButtonClickAction = Controller.ShowSettings;
			Sprite endWatchButtonIcon = Resources.Load<Sprite>("Images/Icons/menu-end-ride");
			EndWatchButton = UIRect.Create<MenuButtonView>(bottomRow.transform);
			EndWatchButton.SetButtonLabel(I18n.Other.Get("menuQuit"));
			EndWatchButton.SetButtonIcon(endWatchButtonIcon);
			EndWatchButton.ButtonClickAction = () =>
			{
				EndWatchButtonClicked?.Invoke();
			};
			// The riders label depends on the sport profile. Any other profile throws, after every
			// button has already been created.
			switch (Controller.SelectedSportProfile)
			{
				case SportProfile.Cycling:
					RidersButton.SetButtonLabel(I18n.Other.Get("menuRiders"));
					break;
				case SportProfile.Running:
					RidersButton.SetButtonLabel(I18n.Other.Get("menuRunners"));
					break;
				default:
					throw new ArgumentOutOfRangeException();
			}
		}

		/// <summary>
		/// Adds the optional splits button to the middle row. The navigation update comes after it
		/// because CreateNavigationMap adds a splits node only when SplitsButton is non-null. A
		/// second call creates another button and overwrites the property.
		/// </summary>
		public void CreateSplitsButton()
		{
			Sprite splitsButtonIcon = Resources.Load<Sprite>("Images/Icons/menu-split");
			SplitsButton = UIRect.Create<MenuToggleButtonView>(middleRow.transform);
			SplitsButton.SetButtonLabel(I18n.Other.Get("menuSplits"));
			SplitsButton.SetButtonIcon(splitsButtonIcon);
			SplitsButton.ButtonClickAction = () =>
			{
				SplitsButtonClicked?.Invoke();
			};
			UpdateNavigation();
		}

		/// <summary>
		/// Video and map nodes exist only while those buttons are active, and the splits node only
		/// once it has been created. Every neighbour is therefore picked through ?? chains that
		/// fall back to the next node present, ending at the title close button. With all buttons
		/// present, riders goes left and right to splits and up to video, while splits goes up to
		/// map and right to riders. With no video, map or splits, the close button's down, left and
		/// right all reach riders, and riders' left, right and up all lead back to the close
		/// button.
		/// </summary>
		protected override void CreateNavigationMap()
		{
			base.CreateNavigationMap();
			Node titleCloseButtonNode = Navigation.Add(title.CloseButton.ButtonComponent);
			Node videoButtonNode = VideoButton.Active ? Navigation.Add(VideoButton.Button.ButtonComponent) : null;
			Node mapButtonNode = MapButton.Active ? Navigation.Add(MapButton.Button.ButtonComponent) : null;
			Node ridersButtonNode = Navigation.Add(RidersButton.Button.ButtonComponent);
			Node splitsButtonNode = SplitsButton == null ? null : Navigation.Add(SplitsButton.Button.ButtonComponent);
			Node settingsButtonNode = Navigation.Add(SettingsButton.Button.ButtonComponent);
			Node endWatchButtonNode = Navigation.Add(EndWatchButton.Button.ButtonComponent);
			Node middleRightNode = splitsButtonNode ?? ridersButtonNode;
			Node topLeftNode = mapButtonNode ?? videoButtonNode ?? middleRightNode;
			Node topRightNode = videoButtonNode ?? mapButtonNode ?? ridersButtonNode;
			Node bottomLeftNode = videoButtonNode ?? mapButtonNode ?? titleCloseButtonNode;
			Node bottomRightNode = mapButtonNode ?? videoButtonNode ?? titleCloseButtonNode;
			bool noTopButtons = (videoButtonNode == null) && (mapButtonNode == null);
			Node middleLeftNode = noTopButtons ? titleCloseButtonNode : splitsButtonNode ?? ridersButtonNode;
			Node bottomCenterNode = noTopButtons ? titleCloseButtonNode : ridersButtonNode;
			// Up from the close button wraps to end-watch, and both settings and end-watch go down
			// to the close button, which closes the vertical loop.
			titleCloseButtonNode.Down(topLeftNode).Left(topLeftNode).Right(topRightNode).Up(endWatchButtonNode);
			videoButtonNode?.Left(titleCloseButtonNode).Right(mapButtonNode ?? titleCloseButtonNode).Up(titleCloseButtonNode).Down(ridersButtonNode);
			mapButtonNode?.Left(videoButtonNode ?? titleCloseButtonNode).Right(titleCloseButtonNode).Up(titleCloseButtonNode).Down(middleRightNode);
			ridersButtonNode.Left(middleLeftNode).Right(splitsButtonNode ?? bottomCenterNode).Up(bottomLeftNode).Down(settingsButtonNode);
			splitsButtonNode?.Left(ridersButtonNode).Right(bottomCenterNode).Up(bottomRightNode).Down(endWatchButtonNode);
			settingsButtonNode.Left(endWatchButtonNode).Right(endWatchButtonNode).Up(ridersButtonNode).Down(titleCloseButtonNode);
			endWatchButtonNode.Left(settingsButtonNode).Right(settingsButtonNode).Up(middleRightNode).Down(titleCloseButtonNode);
			Navigation.Default = titleCloseButtonNode;
		}
	}
}
