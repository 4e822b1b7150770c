/*
 * Shows a pill-shaped badge with the followed rider's colour mark, name and optional team.
 * SetRider fills the labels, sizes the width to the wider label and asks for a layout.
 * LayoutChildren stacks the name above the team when a team is shown, and otherwise centres the
 * name vertically.
 */
using Sydenor.Backend.Training.Riders;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Spectator
{
	/// <summary>
	/// Tells for a moment which rider the spectator follows: the rider's colour, name and team.
	/// </summary>
	public class SpectatorFollowedRiderInfoView : UIView
	{
		private const float ViewHeight = 44;
		private const float ColorMarkWidth = 8;

		private UIView colorMark;
		private UILabel nameLabel;
		private UILabel teamLabel;

		protected override void Initialize()
		{
			base.Initialize();

			Height = ViewHeight;
			BackgroundColor = Colors.Black70;
			// A corner radius of half the 44 height turns the ends into semicircles.
			SetCornerRadius(ViewHeight / 2);

			colorMark = UIRect.Create<UIView>(transform, "colorMark");
			colorMark.Size = new Vector2(ColorMarkWidth, ViewHeight - 16);
			colorMark.SetCornerRadius(ColorMarkWidth / 2);

			nameLabel = LabelFactory.Create(transform, string.Empty, 16, FontTypeFace.Proportional);
			nameLabel.name = "nameLabel";
			nameLabel.Color = Colors.White;

			teamLabel = LabelFactory.Create(transform, string.Empty, 12, FontTypeFace.Proportional);
			teamLabel.name = "teamLabel";
			teamLabel.Color = Colors.LightGray;
		}

		/// <param name="externalRace">Riders of an external race are shown with their real names.</param>
		public void SetRider(IRouteRider rider, bool externalRace)
		{
			colorMark.BackgroundColor = rider.UserColor;
			nameLabel.Text = externalRace ? rider.NameLong : rider.NameShort;
			nameLabel.TrimSize();
			teamLabel.Text = rider.Team ?? string.Empty;
			// A null or empty team hides the label, and the width and layout then ignore it.
			teamLabel.Active = !string.IsNullOrEmpty(rider.Team);
			teamLabel.TrimSize();

			// The width is 24 padding, the 8 wide mark, a 12 gap, the wider label and 24 padding.
			// For example, a 100 wide name with no team gives 168.
			Width = 24 + ColorMarkWidth + 12 + Mathf.Max(nameLabel.Width, teamLabel.Active ? teamLabel.Width : 0) + 24;
			NeedsLayoutChildren = true;
		}

		protected override void LayoutChildren()
		{
			base.LayoutChildren();

			colorMark.Layout(0, 0.5f, 0, 0.5f, 24, 0, 0, 0);
			if (teamLabel.Active)
			{
				nameLabel.Layout(0, 0, 0, 0, 24 + ColorMarkWidth + 12, 4, 0, 0);
				teamLabel.Layout(0, 1, 0, 1, 24 + ColorMarkWidth + 12, 0, 0, 4);
			}
			else
			{
				nameLabel.Layout(0, 0.5f, 0, 0.5f, 24 + ColorMarkWidth + 12, 0, 0, 0);
			}
		}
	}
}
