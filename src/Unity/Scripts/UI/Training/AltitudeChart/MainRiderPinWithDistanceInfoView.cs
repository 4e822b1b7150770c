/*
 * A main rider pin on the altitude chart with a dark pill-shaped panel that shows a formatted
 * distance. Initialize builds the panel and the value block. UpdateValues reformats the text and
 * asks for a new layout. LayoutChildren keeps the panel inside the screen. The pin also carries
 * the tag the position dragger searches for. While the pin's button is selected, Update runs a
 * keyboard edit mode: Submit toggles it, Cancel or losing selection ends it, and the horizontal
 * axis feeds distance changes to the controller.
 */
using System;
using PeldaRia.UI;
using PeldaRia.Utils.Units;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

using Sydenor.UI.Common;
using Sydenor.UI.Factories;
using Sydenor.Utils;

namespace Sydenor.UI.Training.AltitudeChart
{
	public class MainRiderPinWithDistanceInfoView : MainRiderPinView
	{
		private const int PanelWidth = 100;
		private const string DistanceIconPath = "Images/Icons/icon-dist-new";
		private readonly Vector2 iconSize = new Vector2(12, 7);
		/// <summary>
		/// Time of the last Submit toggle, used to ignore a second Submit within 0.2 seconds.
		/// </summary>
		private DateTime distanceEditModeChangeTimestamp = DateTime.MinValue;
	
		protected const int PanelHeight = 27;

		protected UIView distanceClimbBackground;
		protected UIRect distanceWrapper;
		
		private UIImageLabel distanceLabel;
		private UILabel distanceUnitsLabel;

		private MainRiderPinController controller;
		
		private Color pinColor;
		private bool distanceEditMode;
		/// <summary>
		/// Set on any selected frame without Submit and cleared on a toggle; the 0.2 second ignore
		/// applies only while it is set.
		/// </summary>
		private bool distanceEditModeBreak;
		
		public Color PinColor
		{
			// Read by Update to restore the full colour when edit mode ends.
			private get => pinColor;
			set
			{
				pinColor = value;
				SetColor(pinColor);
			}
		}

		protected override void Initialize()
		{
			base.Initialize();
			
			// The controller supplies the unit system, the UI scale and the distance-change
			// action, so it must exist before any UpdateValue or layout call.
			controller = this.AddComponent<MainRiderPinController>();
			
			// MainRiderPositionDragger picks the first raycast hit with this tag as the pin to
			// drag.
			this.tag = MainRiderPositionDragger.DragableTag;
			
			distanceClimbBackground = UIRect.Create<UIView>(transform, nameof(distanceClimbBackground));
			// GetBackgroundWidth is virtual and runs here before any value block exists, so
			// overrides must cope with null blocks.
			distanceClimbBackground.Size = new Vector2(GetBackgroundWidth(), PanelHeight);
			distanceClimbBackground.BackgroundColor = Colors.Black70;
			// Half the height gives a pill shape: 27 gives 13.5.
			distanceClimbBackground.SetCornerRadius(distanceClimbBackground.Height / 2);
			// The panel takes no raycast hits, so it is not reported under the pointer.
			distanceClimbBackground.ImageComponent.raycastTarget = false;
			
			distanceWrapper = CreateValueView(out distanceLabel, out distanceUnitsLabel, DistanceIconPath);
			distanceWrapper.name = "distanceWrapper";
			
			this.AddComponent<MouseOverPointer>();
		}
		
		protected virtual int GetBackgroundWidth()
		{
			return PanelWidth;
		}
		
		/// <summary>
		/// The wrapper is a child of the background, so the background must exist first. Its width
		/// follows its content through the layout group and size fitter, and its height is left
		/// alone.
		/// </summary>
		protected UIRect CreateValueView(out UIImageLabel valueLabel, out UILabel unitLabel, string iconPath)
		{
			UIRect wrapper = UIRect.Create<UIRect>(distanceClimbBackground.transform);
			HorizontalLayoutGroup hl = wrapper.AddComponent<HorizontalLayoutGroup>();
			hl.childControlHeight = false;
			hl.childControlWidth = false;
			hl.childAlignment = TextAnchor.MiddleCenter;
			hl.spacing = 4;
			ContentSizeFitter wrapperSizeFilter = wrapper.AddComponent<ContentSizeFitter>();
			wrapperSizeFilter.horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
			wrapperSizeFilter.verticalFit = ContentSizeFitter.FitMode.Unconstrained;

			// "0" and "m" are placeholders until the first UpdateValue.
			valueLabel = ImageLabelFactory.Create(wrapper.transform, Resources.Load<Sprite>(iconPath), "0", 14, FontTypeFace.Monospaced);
			valueLabel.Image.Size = iconSize;
			valueLabel.name = nameof(valueLabel);
			valueLabel.Label.Color = Colors.White;
			valueLabel.Image.Color = Colors.White50;
			valueLabel.Space = 8;
			unitLabel = LabelFactory.Create(wrapper.transform, "m", 12, FontTypeFace.Proportional);
			unitLabel.name = nameof(unitLabel);
			unitLabel.Color = Colors.LightGray;

			return wrapper;
		}
		
		public virtual void UpdateValues(double distance, double climb = double.MinValue)
		{
			UpdateValue(distanceLabel, distanceUnitsLabel, distance, Units.FormatDistanceParts);

			// New text changes the block widths, so the panel width and centring have to be
			// recomputed.
			NeedsLayoutChildren = true;
		}

		protected void UpdateValue(UIImageLabel valueLabel, UILabel unitLabel, double value, Func<double, UnitSystem, string[]> formatFunc)
		{
			// double.MinValue means no value, so the labels keep their old text.
			if (value == double.MinValue) return;

			// The formatter must return at least two parts: the number text, then the unit text.
			string[] parts = formatFunc(value, controller.UnitSystem);
			valueLabel.Label.Text = parts[0];
			valueLabel.TrimSize();
			unitLabel.Text = parts[1];
			unitLabel.TrimSize(); 
		}
		
		protected override void LayoutChildren()
		{
			base.LayoutChildren();

			distanceClimbBackground.Layout(0.5f, 0f, 0.5f, 1.25f);
			distanceWrapper.Layout(0.5f, 0.5f, 0.5f, 0.5f);
			// Width is recomputed on every layout, so the panel follows the current value text.
			distanceClimbBackground.Width = GetBackgroundWidth();

			AdjustDistanceWrapperPositionAndRadius();
		}

		protected void AdjustDistanceWrapperPositionAndRadius()
		{
			float backgroundViewWidth = distanceClimbBackground.Width;
			// Panel's left edge when it is centred on the pin. Example: pin x 10, pin width 39,
			// panel 100 gives 10+19.5-50=-20.5, so the first branch clamps it.
			float backgroundLeftEdge = transform.localPosition.x + RectTransform.sizeDelta.x / 2 - backgroundViewWidth / 2;
			float corners = distanceClimbBackground.Height / 2;

			if (backgroundLeftEdge < 0)
			{
				Transform backgroundTransform = distanceClimbBackground.transform;
				Vector3 localPosition = backgroundTransform.localPosition;
				// Setting the panel's local x to minus the pin's x puts it at the parent's x 0,
				// and the fourth corner is squared.
				localPosition.x = -transform.localPosition.x;
				backgroundTransform.localPosition = localPosition;
				distanceClimbBackground.CornerRadius = new Vector4(corners, corners, corners, 0);
			}
			else if ((backgroundLeftEdge + backgroundViewWidth) * UIUtils.GetScale(controller.UiScale) > Screen.width)
			{
				Transform backgroundTransform = distanceClimbBackground.transform;
				Vector3 localPosition = backgroundTransform.localPosition;
				// Puts the panel's right edge at the screen width divided by the UI scale, and
				// squares the third corner instead.
				localPosition.x = Screen.width / UIUtils.GetScale(controller.UiScale) - transform.localPosition.x - backgroundViewWidth;
				backgroundTransform.localPosition = localPosition;
				distanceClimbBackground.CornerRadius = new Vector4(corners, corners, 0, corners);
			}
			else
			{
				distanceClimbBackground.SetCornerRadius(corners);
			}
		}
		
		protected override void Update()
		{
			base.Update();

			// Edit mode works only while the event system has this pin's button selected, as
			// happens with keyboard or gamepad navigation.
			if (EventSystem.current.currentSelectedGameObject == Button.ButtonComponent.gameObject)
			{
				if (Input.GetButtonDown("Submit"))
				{
					double submitPressedTimeDiff = (DateTime.UtcNow - distanceEditModeChangeTimestamp).TotalSeconds;
					// The non-negative check stops a clock that went backwards from counting as a
					// quick repeat.
					if (submitPressedTimeDiff < 0.2 && submitPressedTimeDiff >= 0 && distanceEditModeBreak)
					{
						return;
					}
					
					distanceEditModeChangeTimestamp = DateTime.UtcNow;
					distanceEditModeBreak = false;
					distanceEditMode = !distanceEditMode;
					if (distanceEditMode)
					{
						Color color = PinColor;
						// Edit mode makes the pin 10% larger (39x45 becomes 42.9x49.5) and shows
						// it at half alpha.
						Size = new Vector2(42.9f, 49.5f);
						color.a = 0.5f;
						SetColor(color);
					}
					else
					{
						Size = new Vector2(39f, 45f);
						SetColor(PinColor);
					}
				}
				else
				{
					distanceEditModeBreak = true;
				}
				
				if (Input.GetButtonDown("Cancel") && distanceEditMode)
				{
					distanceEditMode = false;
					Size = new Vector2(39f, 45f);
					SetColor(PinColor);
				}
				
				// Full deflection held for one second adds up to 0.25 passed to the distance
				// action; the action receives nothing when edit mode is off.
				float axis = Input.GetAxis("Horizontal") * Time.deltaTime * 0.25f;
				if (axis != 0 && distanceEditMode)
				{
					controller.PerformDistanceChangeAction?.Invoke(axis);
				}
			}
			else if (distanceEditMode)
			{
				distanceEditMode = false;
				Size = new Vector2(39f, 45f);
				SetColor(PinColor);
			}
		}
	}
}
