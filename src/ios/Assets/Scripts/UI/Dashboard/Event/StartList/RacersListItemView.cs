/*
 * Draws one row of the start list: avatar with an optional leader badge, name with a gender icon,
 * career level or team, FTP, age and country flag. Initialize builds the children once, SetData
 * fills them from an EventRiderData and requests relayout, and LayoutChildren positions labels
 * relative to the avatar and name. Selected recolours the row background by its sibling index
 * parity.
 */
using Sydenor.Backend.Event;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Avatar;
using Sydenor.UI.Factories;
using Sydenor.Utils;
using PeldaRia.UI;
using PeldaRia.UI.ListView;
using PeldaRia.UI.Util;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Dashboard.Event.StartList
{
	public class RacersListItemView : UIListViewItem
	{
		/// <summary>
		/// Row height; RacersDataSource.GetItemHeight uses the same 80.
		/// </summary>
		public const int ViewHeight = 80;
		
		/// <summary>
		/// Name labels wider than this after TrimSize are clamped.
		/// </summary>
		private const float NameLabelMaxWidth = 230f;
		
		public EventRiderData Data { get; private set; }

		private const string MaleIconPath = "Images/Icons/gender-male";
		private const string FemaleIconPath = "Images/Icons/gender-female";
		private const string GroupRideLeaderIconPath = "Images/Icons/icon-leader-star";

		private UIView groupRideLeaderBackgroundView;
		private UIView groupRideLeaderIconBackground;

		private UIImage groupRideLeaderIcon;
		private AvatarView avatarView;
		private UILabel nameLabel;
		private UILabel careerLevelLabel;
		private UILabel ftpLabel;
		private UILabel ageLabel;
		private CountryFlagImage flagImage;
		
		private UIImage genderImage;

		private bool selected = false;
		/// <summary>
		/// Colour follows sibling index parity: odd is Blue when selected and Clear otherwise, even
		/// is Blue25 or Black25. Unselected colours match the data source's alternating rows.
		/// </summary>
		public bool Selected
		{
			get => selected;
			set
			{
				selected = value;
				if (selected)
				{
					BackgroundColor = transform.GetSiblingIndex() % 2 == 1 ? Colors.Blue : Colors.Blue25;
				}
				else 
				{
					BackgroundColor = transform.GetSiblingIndex() % 2 == 1 ? Colors.Clear : Colors.Black25;
				}
			}
		}

		/// <summary>
		/// Requires Initialize to have run. The leader badge shows only when data.UserId equals
		/// groupRideLeaderId, so the default -1 matches no rider unless one has UserId -1.
		/// </summary>
		public void SetData(EventRiderData data, int groupRideLeaderId, bool isExternal)
		{
			Data = data;
			
			bool isGroupRideLeader = data.UserId == groupRideLeaderId;
			
			groupRideLeaderBackgroundView.Active = isGroupRideLeader;
			groupRideLeaderIconBackground.Active = isGroupRideLeader;

			avatarView.Url = data.AvatarUrl;
			avatarView.BorderColor = ColorUtils.FromHex(data.JerseyColor);

			// External riders show first and last name joined by a space; others use Name.
			nameLabel.Text = isExternal ? data.FirstName + " " + data.LastName : data.Name;
			nameLabel.TrimSize();
			
			// For example, a name trimmed to 260 is clamped to 230, which also limits where the
			// gender icon lands.
			if (nameLabel.Width > NameLabelMaxWidth)
				nameLabel.Width = NameLabelMaxWidth;
						
			ftpLabel.Text = "FTP: " + data.Ftp;
			ftpLabel.TrimSize();

			// An age of zero or less leaves the label empty.
			ageLabel.Text = data.Age > 0 ? "Age: " + data.Age : string.Empty;
			ageLabel.TrimSize();
			
			// External riders show their team name in place of the career level.
			careerLevelLabel.Text = isExternal ? data.TeamName : data.CarrerLevelName;
			careerLevelLabel.TrimSize();

			flagImage.CountryCode = data.CountryCode;
			flagImage.SetNativeSize();

			NeedsLayoutChildren = true;

			// Any gender other than Male gets the female icon.
			genderImage.Sprite = Resources.Load<Sprite>(data.Gender == Backend.User.UserGender.Male ? MaleIconPath : FemaleIconPath);
		}

		protected override void Initialize()
		{
			base.Initialize();

			// A 36-unit black circle behind the 32-unit avatar with its 2-unit border, shown only
			// for the leader.
			groupRideLeaderBackgroundView = UIRect.Create<UIView>(transform);
			groupRideLeaderBackgroundView.Size = new Vector2(36, 36);
			groupRideLeaderBackgroundView.SetCornerRadius(18);
			groupRideLeaderBackgroundView.BackgroundColor = Colors.Black;
			
			avatarView = UIRect.Create<AvatarView>(transform);
			avatarView.BorderWidth = 2f;
			avatarView.Size = new Vector2(32, 32);

			// Parented to the avatar, so the badge moves with it.
			groupRideLeaderIconBackground = UIRect.Create<UIView>(avatarView.transform);
			groupRideLeaderIconBackground.Size = new Vector2(16, 16);
			groupRideLeaderIconBackground.SetCornerRadius(8);
			groupRideLeaderIconBackground.BackgroundColor = Colors.Black;
			groupRideLeaderIcon = UIRect.Create<UIImage>(groupRideLeaderIconBackground.transform);
			groupRideLeaderIcon.Sprite = Resources.Load<Sprite>(GroupRideLeaderIconPath);
			groupRideLeaderIcon.Size = new Vector2(12, 12);
			
			var labelsColor = Colors.White;
      
			nameLabel = LabelFactory.Create(transform, 16, FontTypeFace.Proportional);
			nameLabel.name = "nameLabel";
			nameLabel.Alignment = TextAnchor.MiddleLeft;
			nameLabel.VerticalOverflow = VerticalWrapMode.Truncate;
			nameLabel.HorizontalOverflow = HorizontalWrapMode.Wrap;
			nameLabel.Color = labelsColor;
			nameLabel.ResizeTextForBestFit = true;
			nameLabel.ResizeTextMaxSize = 16;
			nameLabel.Size = new Vector2(125, 19);
			
			careerLevelLabel = LabelFactory.Create(transform, 12, FontTypeFace.Proportional);
			careerLevelLabel.name = "careerLevelLabel";
			
			ftpLabel = LabelFactory.Create(transform, 14, Fonts.WorkSansBold);
			ftpLabel.name = "ftpLabel";
			ftpLabel.Alignment = TextAnchor.MiddleLeft;
			ftpLabel.VerticalOverflow = VerticalWrapMode.Truncate;
			ftpLabel.HorizontalOverflow = HorizontalWrapMode.Wrap;
			ftpLabel.Color = labelsColor;
			
			ageLabel = LabelFactory.Create(transform, 14, Fonts.WorkSansBold);
			ageLabel.name = "ageLabel";
			ageLabel.Alignment = TextAnchor.MiddleLeft;
			ageLabel.VerticalOverflow = VerticalWrapMode.Truncate;
			ageLabel.HorizontalOverflow = HorizontalWrapMode.Wrap;
			ageLabel.Color = labelsColor;
			flagImage = UIRect.Create<CountryFlagImage>(transform, "flagImage");
			flagImage.Size = new Vector2(33, 22);
			
			genderImage = UIRect.Create<UIImage>(transform, "genderImage");
			genderImage.Size = new Vector2(15, 15);
		}

		protected override void LayoutChildren()
		{
			base.LayoutChildren();

			groupRideLeaderBackgroundView.Layout(0, .5f, 0, .5f, 8, 0, 0, 0);

			avatarView.Layout(0, .5f, 0, .5f, 10, 0, 0, 0);

			groupRideLeaderIconBackground.Layout(1, 0, 0.5f, 0.5f, 0, 5, 5, 0);
			groupRideLeaderIcon.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0, 0, 0, 0);
			
			// Name and career-level labels start 10 units right of the avatar's right edge and
			// share one left edge.
			nameLabel.Layout(0, .5f, 0, .5f, avatarView.Left + avatarView.Width + 10, 0, 0, 17);
			careerLevelLabel.Layout(0, .5f, 0, .5f, nameLabel.Left, 17, 0, 0);
			// FTP and age share one column, 260 units right of the career label's left edge.
			ftpLabel.Layout(0, .5f, 0, .5f, 10 + careerLevelLabel.Left + 250, 21, 0, 0);
			ageLabel.Layout(0, .5f, 0, .5f, 10 + careerLevelLabel.Left + 250, 0, 0, 21);

			flagImage.Layout(1, .5f, 1, .5f, 0, 0, 15, 0);

			// The gender icon sits 5 units right of the name label's right edge, aligned with its
			// top, so it depends on the clamped name width.
			genderImage.Position = new Vector2(nameLabel.Left + nameLabel.Width + 5, nameLabel.Top);
		}
	}
}
