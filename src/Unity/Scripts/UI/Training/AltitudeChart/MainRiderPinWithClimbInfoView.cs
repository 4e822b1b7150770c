/*
 * Adds a climb value block beside the distance block inside the pin's shared rounded panel.
 * Initialize runs the base setup first, then builds the climb block. The panel widens to fit both
 * blocks. Layout runs the base layout, then centres the two blocks as a pair.
 */
using PeldaRia.Utils.Units;
using UnityEngine;
using Sydenor.Utils;
using PeldaRia.UI;

namespace Sydenor.UI.Training.AltitudeChart
{
	public class MainRiderPinWithClimbInfoView : MainRiderPinWithDistanceInfoView
	{
		private const int PanelWidth = 160;
		private const float Spacing = 15;
		private const string ClimbIconPath = "Images/Icons/icon-climb-new";
		
		private UIRect climbWrapper;
		private UIImageLabel climbLabel;
		private UILabel climbUnitsLabel;
		
		protected override void Initialize()
		{
			base.Initialize();
			
			climbWrapper = CreateValueView(out climbLabel, out climbUnitsLabel, ClimbIconPath);
			climbWrapper.name = "climbWrapper";
		}
		
		protected override int GetBackgroundWidth()
		{
			// The base Initialize calls this before either block exists, to size the background,
			// so the fixed width is the only usable answer then.
			if (climbWrapper == null || distanceWrapper == null)
			{
				return PanelWidth;
			}
			
			// Example: blocks 70 and 60 wide give 70+60+45=175, which beats 160; blocks 50 and 40
			// give 135, so the width stays 160.
			return (int)Mathf.Max(PanelWidth, climbWrapper.Width + distanceWrapper.Width + 45);
		}
		
		public override void UpdateValues(double distance, double climb = double.MinValue)
		{
			// Climb is written before the base call because the base call sets
			// NeedsLayoutChildren, which covers both changes; a climb of double.MinValue leaves
			// the climb label as it is.
			UpdateValue(climbLabel, climbUnitsLabel, climb, Units.FormatClimbParts);
			
			base.UpdateValues(distance, climb);
		}
		
		protected override void LayoutChildren()
		{
			base.LayoutChildren();
			
			float centerY = distanceClimbBackground.Height / 2f;
			// Example: widths 70 and 60 plus 15 spacing give 145; on a 175 panel distance starts
			// at 87.5-72.5=15 and climb at 85+15=100.
			float valuesWidth = distanceWrapper.Width + climbWrapper.Width + Spacing;
			distanceWrapper.CenterY = centerY;
			distanceWrapper.Left = distanceClimbBackground.Width / 2 - valuesWidth / 2;
			climbWrapper.CenterY = centerY;
			climbWrapper.Left = distanceWrapper.Right + Spacing;
			
			// Runs the panel's edge clamping and corner rounding again after this override has
			// moved the blocks.
			AdjustDistanceWrapperPositionAndRadius();
		}
	}
}
