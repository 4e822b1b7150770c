/*
 * Overlay debug screen for a device. It lays out an info label, power and slope adjustment buttons
 * with their value labels, and a priorities label, and routes button clicks to its
 * DebugScreenController. The Set* methods write the label texts; SetDeviceInfo and SetPriorities
 * also trim their label and request a new layout. InitializeNavigation links the four adjustment
 * buttons and the title's close button for directional input.
 */
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Device
{
	public class DebugScreen : OverlayScreen
	{
		private const int TitleHeight = 99;

		public DebugScreenController Controller { get; private set; }

		private DevicesTitleView titleView;
		private UILabel deviceInfoLabel;

		private UIButton powerPlusButton;
		private UIButton powerMinusButton;
		private UILabel targetPowerLabel;
		private UILabel currentPowerLabel;

		private UIButton slopePlusButton;
		private UIButton slopeMinusButton;
		private UILabel targetSlopeLabel;

		private UILabel prioritiesLabel;

		private UINavigation navigation;

		protected override void Awake()
		{
			base.Awake();

			Controller = AddComponent<DebugScreenController>();
		}

		protected override void Initialize()
		{
			base.Initialize();

			CloseOnEscape = true;

			titleView = UIRect.Create<DevicesTitleView>(transform, "titleView");
			titleView.SetTitle("Device Debug");
			titleView.CloseButtonAction = Close;
			titleView.Height = TitleHeight;

			deviceInfoLabel = LabelFactory.Create(transform, 16);
			deviceInfoLabel.name = nameof(deviceInfoLabel);
			deviceInfoLabel.Alignment = TextAnchor.MiddleLeft;

			powerMinusButton = ButtonFactory.CreateGreen(transform, "-10 W", null);
			powerMinusButton.name = nameof(powerMinusButton);
			powerMinusButton.Size = new Vector2(200, 100);
			powerMinusButton.Label.FontSize = 36;
			// Each click changes power by a fixed step of 10: downward here, upward on the plus
			// button.
			powerMinusButton.OnClick.AddListener(() => Controller.AddPower(-10));

			powerPlusButton = ButtonFactory.CreateOrange(transform, "+10 W", null);
			powerPlusButton.name = nameof(powerPlusButton);
			powerPlusButton.Size = new Vector2(200, 100);
			powerPlusButton.Label.FontSize = 36;
			powerPlusButton.OnClick.AddListener(() => Controller.AddPower(10));

			currentPowerLabel = LabelFactory.Create(transform, 36);
			currentPowerLabel.name = nameof(currentPowerLabel);
			currentPowerLabel.Alignment = TextAnchor.MiddleCenter;
			currentPowerLabel.Size = new Vector2(150, 50);

			targetPowerLabel = LabelFactory.Create(transform, 36);
			targetPowerLabel.name = nameof(targetPowerLabel);
			targetPowerLabel.Alignment = TextAnchor.MiddleCenter;
			targetPowerLabel.Size = new Vector2(150, 50);

			slopeMinusButton = ButtonFactory.CreateGreen(transform, "-1%", null);
			slopeMinusButton.name = nameof(slopeMinusButton);
			slopeMinusButton.Size = new Vector2(200, 100);
			slopeMinusButton.Label.FontSize = 36;
			// Slope steps are passed as fractions, so 0.01 matches the "1%" caption.
			slopeMinusButton.OnClick.AddListener(() => Controller.AddSlope(-0.01));

			slopePlusButton = ButtonFactory.CreateOrange(transform, "+1%", null);
			slopePlusButton.name = nameof(slopePlusButton);
			slopePlusButton.Size = new Vector2(200, 100);
			slopePlusButton.Label.FontSize = 36;
			slopePlusButton.OnClick.AddListener(() => Controller.AddSlope(0.01));

			targetSlopeLabel = LabelFactory.Create(transform, 36);
			targetSlopeLabel.name = nameof(targetSlopeLabel);
			targetSlopeLabel.Alignment = TextAnchor.MiddleCenter;
			targetSlopeLabel.Size = new Vector2(100, 100);

			prioritiesLabel = LabelFactory.Create(transform, 16);
			prioritiesLabel.name = nameof(prioritiesLabel);
			prioritiesLabel.Alignment = TextAnchor.MiddleLeft;

			// Navigation is built last because it refers to the button components created above.
			InitializeNavigation();
		}

		protected override void LayoutChildren()
		{
			base.LayoutChildren();

			titleView.Width = Width;

			deviceInfoLabel.CenterX = Width * 0.5f;
			deviceInfoLabel.Top = 120;
			// Fills the space between the top offset of 120 and the power row. With Height 1080
			// and the 50-high target label, the height is 540 - 50 - 50 - 120 = 320, so the label
			// ends at 440, where the target label's top sits.
			deviceInfoLabel.Height = Height * .5f - 50 - targetPowerLabel.Height - 120;

			// The target power label ends at the horizontal center, with its bottom 50 above the
			// vertical middle. The current power label sits to its right, and the minus and plus
			// buttons flank the pair.
			targetPowerLabel.Right = Width * .5f;
			targetPowerLabel.Bottom = Height * .5f - 50;

			currentPowerLabel.Left = targetPowerLabel.Right;
			currentPowerLabel.CenterY = targetPowerLabel.CenterY;

			powerMinusButton.Right = targetPowerLabel.Left;
			powerMinusButton.CenterY = targetPowerLabel.CenterY;

			powerPlusButton.Left = currentPowerLabel.Right;
			powerPlusButton.CenterY = currentPowerLabel.CenterY;

			targetSlopeLabel.CenterX = Width * .5f;
			targetSlopeLabel.Top = Height * .5f + 50;

			// The slope buttons share the power buttons' outer edges, so the two rows line up in
			// columns.
			slopeMinusButton.Right = powerMinusButton.Right;
			slopeMinusButton.CenterY = targetSlopeLabel.CenterY;

			slopePlusButton.Left = powerPlusButton.Left;
			slopePlusButton.CenterY = targetSlopeLabel.CenterY;

			prioritiesLabel.CenterX = Width * 0.5f;
			prioritiesLabel.Bottom = Height - 20;
		}

		public void SetDeviceInfo(string info)
		{
			deviceInfoLabel.Text = info;
			// After TrimSize, the layout flag makes LayoutChildren position the label again.
			deviceInfoLabel.TrimSize();
			NeedsLayoutChildren = true;
		}

		public void SetCurrentPower(string power)
		{
			currentPowerLabel.Text = power;
		}

		public void SetTargetPower(string power)
		{
			targetPowerLabel.Text = power;
		}

		public void SetTargetSlope(string power)
		{
			targetSlopeLabel.Text = power;
		}

		public void SetPriorities(string priorities)
		{
			prioritiesLabel.Text = priorities;
			prioritiesLabel.TrimSize();
			NeedsLayoutChildren = true;
		}

		private void InitializeNavigation()
		{
			navigation = AddComponent<UINavigation>();

			var node1 = navigation.Add(titleView.CloseButton.ButtonComponent);
			var node2 = navigation.Add(powerMinusButton.ButtonComponent);
			var node3 = navigation.Add(powerPlusButton.ButtonComponent);
			var node4 = navigation.Add(slopeMinusButton.ButtonComponent);
			var node5 = navigation.Add(slopePlusButton.ButtonComponent);

			// The close button links only downward, to the plus-power button. The four adjustment
			// buttons form a 2x2 grid whose top row links back up to the close button.
			node1.Down(node3);

			node2.Down(node4).Up(node1).Right(node3);

			node3.Down(node5).Up(node1).Left(node2);

			node4.Up(node2).Right(node5);

			node5.Up(node3).Left(node4);

			// Focus starts on the close button, and UpdateTopology runs only after all links are
			// set.
			navigation.Default = node1;
			navigation.UpdateTopology();
		}
	}
}
