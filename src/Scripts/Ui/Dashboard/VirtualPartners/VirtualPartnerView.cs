/*
 * Renders one virtual partner as a list row: avatar with name and career level stacked beside it,
 * lap time above device name in a second column, and power above speed in a third. Initialize
 * builds every child widget once, and the Set methods overwrite their contents each time the data
 * source binds the row, so a recycled row takes on new values without being rebuilt. The power
 * icon is chosen by whichever of SetFtp or SetPower runs, because Initialize gives powerLabel no
 * sprite. LayoutChildren places the children at fixed horizontal offsets.
 */
using Sydenor.Backend.Route.VirtualPartner;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Avatar;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using PeldaRia.UI.ListView;
using PeldaRia.Utils.Formatters;
using PeldaRia.Utils.Units;
using UnityEngine;

namespace Sydenor.UI.Dashboard.VirtualPartners {

  public class VirtualPartnerView : UIListViewItem {

    #region Variables

    /// <summary>
    /// Row height in pixels that VirtualPartnersDataSource.GetItemHeight returns for every row.
    /// </summary>
    public const int ViewHeight = 80;

    AvatarView avatar;
    UILabel nameLabel;
    UILabel careerLevelLabel;
    UIImageLabel timeLabel;
    UIImageLabel deviceLabel;
    UIImageLabel powerLabel;
    UIImageLabel speedLabel;

    #endregion

    #region UI

    protected override void Initialize() {
      base.Initialize();

      avatar = Create<AvatarView>(transform);
      avatar.BorderWidth = 2;
      avatar.Size = new Vector2(32, 32);

      nameLabel = LabelFactory.Create(transform, 16);
      nameLabel.Alignment = TextAnchor.MiddleLeft;
      // The name wraps inside a fixed 125x22 box and is truncated vertically, so a long name is
      // cut off rather than growing into the career level line placed below it.
      nameLabel.VerticalOverflow = VerticalWrapMode.Truncate;
      nameLabel.HorizontalOverflow = HorizontalWrapMode.Wrap;
      nameLabel.Size = new Vector2(125, 22);

      careerLevelLabel = LabelFactory.Create(transform, 12);

      timeLabel = Create<UIImageLabel>(transform);
      timeLabel.HorizontalAlignment = HorizontalAlignment.Left;
      timeLabel.Label.Font = Fonts.DriveMonoExtraBold;
      timeLabel.Label.Color = Colors.White;
      timeLabel.Label.FontSize = 14;
      timeLabel.Image.Size = new Vector2(16, 16);
      timeLabel.Image.Sprite = Resources.Load<Sprite>("Images/Icons/icon-lap");

      deviceLabel = Create<UIImageLabel>(transform);
      deviceLabel.HorizontalAlignment = HorizontalAlignment.Left;
      deviceLabel.Label.Font = Fonts.WorkSansBold;
      deviceLabel.Label.FontSize = 14;
      deviceLabel.Label.Alignment = TextAnchor.MiddleLeft;
      deviceLabel.Label.Size = new Vector2(100, 40);
      deviceLabel.Label.Color = Colors.White;
      deviceLabel.Image.Size = new Vector2(16, 16);
      deviceLabel.Image.Sprite = Resources.Load<Sprite>("Images/Icons/sensor-controllable");

      powerLabel = Create<UIImageLabel>(transform);
      powerLabel.HorizontalAlignment = HorizontalAlignment.Left;
      powerLabel.Label.Font = Fonts.DriveMonoExtraBold;
      powerLabel.Label.Color = Colors.White;
      powerLabel.Label.FontSize = 14;
      // No sprite is assigned here; SetFtp or SetPower picks the power icon on each bind.
      powerLabel.Image.Size = new Vector2(16, 16);

      speedLabel = Create<UIImageLabel>(transform);
      speedLabel.HorizontalAlignment = HorizontalAlignment.Left;
      speedLabel.Label.Font = Fonts.DriveMonoExtraBold;
      speedLabel.Label.Color = Colors.White;
      speedLabel.Label.FontSize = 14;
      speedLabel.Image.Size = new Vector2(16, 16);
      speedLabel.Image.Sprite = Resources.Load<Sprite>("Images/Icons/sensor-speed");

      AddComponent<MouseOverPointer>();
    }

    /// <summary>
    /// The label is resized after every text change because its width depends on the new text.
    /// </summary>
    public void SetCareerLevel(string careerLevel) {
      careerLevelLabel.Text = careerLevel;
      careerLevelLabel.TrimSize();
    }

    public void SetAvatar(string avatarUrl) {
      avatar.Url = avatarUrl;
    }

    public void SetName(string name) {
      nameLabel.Text = name;
    }

    /// <summary>
    /// The data source passes the duration in seconds (TotalSeconds).
    /// </summary>
    public void SetTime(double time) {
      timeLabel.Label.Text = TimeFormatter.Format(time, TimeFormat.Style1);
      timeLabel.Label.TrimSize();
    }

    /// <summary>
    /// SetFtp and SetPower share powerLabel and each replaces its icon before writing the text, so
    /// a recycled row always shows the icon of the most recent call.
    /// </summary>
    public void SetFtp(double ftp) {
      powerLabel.Image.Sprite = Resources.Load<Sprite>("Images/Icons/icon-ftp-hr");
      powerLabel.Label.Text = Utils.Units.FormatPower(ftp);
      powerLabel.TrimSize();
    }

    public void SetPower(double power) {
      powerLabel.Image.Sprite = Resources.Load<Sprite>("Images/Icons/icon-power");
      // Formats with two decimals in the current culture, e.g. 3.456 becomes "3.46 W/Kg" where the
      // decimal separator is a point.
      powerLabel.Label.Text = power.ToString("0.00") + " W/Kg";
      powerLabel.Label.TrimSize();
    }

    public void SetSpeed(double speed, UnitSystem unitSystem) {
      speedLabel.Label.Text = Utils.Units.FormatSpeed(speed, unitSystem);
      speedLabel.Label.TrimSize();
    }

    public void SetDeviceName(string deviceName) {
      deviceLabel.Text = deviceName;
    }
    #endregion

    #region Layout
    /// <summary>
    /// The avatar is 32 wide, so the name and career level start at 10 + 32 + 10 = 52. The time and
    /// device labels share offset 190, and the power and speed labels share offset 330.
    /// </summary>
    protected override void LayoutChildren() {
      base.LayoutChildren();
      avatar.Layout(0, 0.5f, 0, 0.5f, 10, 0, 0, 0);
      nameLabel.Layout(0, 0.5f, 0, 0.5f, 10 + avatar.Width + 10, 0, 0, 17);
      careerLevelLabel.Layout(0, 0.5f, 0, 0.5f, 10 + avatar.Width + 10, 17, 0, 0);
      timeLabel.Layout(0, 0.5f, 0, 0.5f, 190, 0, 0, 30);
      deviceLabel.Layout(0, 0.5f, 0, 0.5f, 190, 30, 0, 0);
      powerLabel.Layout(0, 0.5f, 0, 0.5f, 330, 0, 0, 30);
      speedLabel.Layout(0, 0.5f, 0, 0.5f, 330, 30, 0, 0);
    }

    #endregion
  }

}
