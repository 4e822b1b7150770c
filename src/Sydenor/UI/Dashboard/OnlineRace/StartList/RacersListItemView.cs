/*
 * Draws one row of the start list: an avatar with a jersey-coloured border, the name followed by a
 * gender icon, the career level under the name, columns for FTP and age, and a country flag at the
 * far edge. SetData fills every field from an EventRiderData, trims each label to its text, and
 * requests a new layout, because the gender icon's position depends on the trimmed width of the
 * name label. Selected picks the background from the row's sibling index, which gives the
 * alternating stripes.
 */
using Sydenor.Backend.Event;
using Sydenor.Backend.Settings;
using Sydenor.Backend.User.Settings;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Avatar;
using Sydenor.UI.Factories;
using Sydenor.Utils;
using PeldaRia.UI;
using PeldaRia.UI.ListView;
using UnityEngine;

namespace Sydenor.UI.Dashboard.OnlineRace.StartList
{
	public class RacersListItemView : UIListViewItem
	{
		public EventRiderData Data { get; private set; }

		/// <summary>
		/// Fixed row height of 80.
		/// </summary>
		public const int ViewHeight = 80;
		
		private const string maleIconPath = "Images/Icons/gender-male";
		
		private const string femaleIconPath = "Images/Icons/gender-female";
		
		private AvatarView avatarView;
		
		private UILabel nameLabel;
		
		private UILabel careerLevelLabel;
		
		private UILabel ftpLabel;
		
		private UILabel ageLabel;
		
		private UICachedImageView flagImageView;
		
		private UIImage genderImage;

		private bool selected;

		/// <summary>
		/// Odd sibling indices get Blue when selected and Clear when not; even indices get Blue25
		/// and Black25. The index is read when the property is assigned, so the colour matches the
		/// row's position at that moment.
		/// </summary>
		public bool Selected
		{
			get
			{ 
				return this.selected;
			}
			set
			{
				this.selected = value;
				if (this.selected)
				{
					BackgroundColor = transform.GetSiblingIndex() % 2 == 1 ? Colors.Blue : Colors.Blue25;
				}
				else
				{
					BackgroundColor = transform.GetSiblingIndex() % 2 == 1 ? Colors.Clear : Colors.Black25;
				}
			}
		}

		public void SetData(EventRiderData data, PowerUnit powerUnit)
		{
			Data = data;
			avatarView.Url = data.AvatarUrl;
			avatarView.BorderColor = ColorUtils.FromHex(data.JerseyColor);
			nameLabel.Text = data.Name;
			nameLabel.TrimSize();
			ftpLabel.Text = "FTP: " + data.Ftp;
			ftpLabel.TrimSize();
			// An age of zero or less leaves the label empty, so that column shows nothing.
			ageLabel.Text = data.Age > 0 ? "Age: " + data.Age : string.Empty;
			ageLabel.TrimSize();
			careerLevelLabel.Text = data.CarrerLevelName;
			careerLevelLabel.TrimSize();
			// The flag image path is built from the CDN base and the country code, for example a
			// code "de" gives "/www/images/flags/de.png" under AppConfig.CdnUrl.
			flagImageView.Url = AppConfig.CdnUrl + "/www/images/flags/" + data.CountryCode + ".png";
			flagImageView.SetNativeSize();
			// Needed because TrimSize changed the label sizes, and LayoutChildren uses the name
			// label's width to place the gender icon.
			NeedsLayoutChildren = true;
			// Any value other than Male loads the female icon.
			genderImage.Sprite = Resources.Load<Sprite>(data.Gender == Backend.User.UserGender.Male ? maleIconPath : femaleIconPath);
		}
		
		protected override void Initialize()
		{
			base.Initialize();
			
			avatarView = UIRect.Create<AvatarView>(transform);
			avatarView.BorderWidth = 2f;
			avatarView.Size = new Vector2(32f, 32f);

			var textColor = Colors.White;

			nameLabel = LabelFactory.Create(transform, 16, FontTypeFace.Proportional);
			nameLabel.name = "nameLabel";
			nameLabel.Alignment = TextAnchor.MiddleLeft;
			nameLabel.VerticalOverflow = VerticalWrapMode.Overflow;
			nameLabel.HorizontalOverflow = UnityEngine.HorizontalWrapMode.Overflow;
			nameLabel.Color = textColor;

			nameLabel.Size = new Vector2(125, 19);
			
			careerLevelLabel = LabelFactory.Create(transform, 12, FontTypeFace.Proportional);
			careerLevelLabel.name = "careerLevelLabel";

			ftpLabel = LabelFactory.Create(transform, 14, Fonts.WorkSansBold);
			ftpLabel.name = "ftpLabel";
			ftpLabel.Alignment = TextAnchor.MiddleLeft;
			ftpLabel.VerticalOverflow = VerticalWrapMode.Overflow;
			ftpLabel.HorizontalOverflow = UnityEngine.HorizontalWrapMode.Overflow;
			ftpLabel.Color = textColor;
			
			ageLabel = LabelFactory.Create(transform, 14, Fonts.WorkSansBold);
			ageLabel.name = "ageLabel";
			ageLabel.Alignment = TextAnchor.MiddleLeft;
			ageLabel.VerticalOverflow = VerticalWrapMode.Overflow;
			ageLabel.HorizontalOverflow = UnityEngine.HorizontalWrapMode.Overflow;
			ageLabel.Color = textColor;
			flagImageView = UIRect.Create<UICachedImageView>(transform, "flagImageView");
			flagImageView.BackgroundColor = Colors.Clear;
			flagImageView.Size = new Vector2(33, 22);
			genderImage = UIRect.Create<UIImage>(transform, "genderImage");
			genderImage.Size = new Vector2(15, 15);
		}

		protected override void LayoutChildren()
		{
			base.LayoutChildren();
			avatarView.Layout(0, .5f, 0, .5f, 10, 0, 0, 0);
			// The name begins 10 past the avatar's right edge and is lifted by 17 so that the
			// career level label, placed 17 lower at the same left edge, sits under it.
			nameLabel.Layout( 0, .5f, 0, .5f, avatarView.Left + avatarView.Width + 10, 0, 0, 17);
			careerLevelLabel.Layout( 0, .5f, 0, .5f, nameLabel.Left, 17, 0, 0);
			// The FTP and age columns sit at fixed distances of 170 and 260 from the career level
			// label's left edge, so long names can run into them.
			ftpLabel.Layout(0, .5f, 0, .5f, 10 + careerLevelLabel.Left + 160, 0, 0, 0);
			ageLabel.Layout(0, .5f, 0, .5f, 10 + careerLevelLabel.Left + 250, 0, 0, 0);
			flagImageView.Layout(1, .5f, 1, .5f, 0, 0, 15);
			// Puts the icon 5 past the trimmed name, top-aligned with it; this only works once
			// SetData has trimmed the label.
			genderImage.Position = new Vector2(nameLabel.Left + nameLabel.Width + 5, nameLabel.Top);
		}
	}
}
