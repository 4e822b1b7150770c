/*
 * Shows one activity as a single row in a list: date and time, name, an import-state label,
 * "upload again" and delete buttons, and a round waiting indicator. Initialize creates and sizes
 * every child once. SetName, SetDate and SetImportState then fill them in, and SetImportState also
 * decides which controls are visible. LayoutChildren places the children left to right with a
 * Spacing gap between them, so each x offset is the sum of the widths and gaps before it. The two
 * buttons are public so the owning screen can attach click handlers and build navigation from
 * them.
 */
using Sydenor.Backend.Activity;
using Sydenor.UI.Common;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using PeldaRia.UI.ListView;
using System;

namespace Sydenor.UI.Menu.Activity {

  public class ActivityView : UIListViewItem {
    public const int ViewHeight = 80;

    private const float Spacing = 20;

    private UILabel dateLabel, timeLabel, nameLabel, importStateLabel;
    private UIView progressBackground;
    private UIWaitingIndicatorView waitingIndicator;

    public UIButton UploadAgainButton { get; private set; }
    public UIButton DeleteButton { get; private set; }

    protected override void Initialize() {
      base.Initialize();

      // Allocate text labels
      dateLabel = LabelFactory.Create(transform, 16, Fonts.DriveMonoExtraBold);
      dateLabel.Color = Colors.White;
      dateLabel.Alignment = UnityEngine.TextAnchor.MiddleLeft;
      // The date and time labels share the first column and are both 105 wide. LayoutChildren uses
      // dateLabel.Width to position everything after this column.
      dateLabel.Size = new UnityEngine.Vector2(105, Spacing);
      timeLabel = LabelFactory.Create(transform, 16, Fonts.DriveMonoExtraBold);
      timeLabel.Color = Colors.White;
      timeLabel.Alignment = UnityEngine.TextAnchor.MiddleLeft;
      timeLabel.Size = new UnityEngine.Vector2(105, Spacing);
      nameLabel = LabelFactory.Create(transform, 16, Fonts.WorkSansBold);
      nameLabel.Color = Colors.White;
      nameLabel.Alignment = UnityEngine.TextAnchor.MiddleLeft;
      // Truncating keeps a long name to the label's 20-pixel height instead of letting it grow the
      // row.
      nameLabel.VerticalOverflow = UnityEngine.VerticalWrapMode.Truncate;
      nameLabel.Size = new UnityEngine.Vector2(350 - 100, Spacing);

      // Allocate state label
      importStateLabel = LabelFactory.Create(transform, 16, Fonts.WorkSansBlack);
      importStateLabel.Size = new UnityEngine.Vector2(143, Spacing);
      importStateLabel.Alignment = UnityEngine.TextAnchor.MiddleCenter;

      // Allocate buttons
      UploadAgainButton = ButtonFactory.CreateBlue(transform, I18n.Other.Get("activityUploadAgain"));
      DeleteButton = ButtonFactory.CreateOrange(transform, I18n.General.Get("deleteButton"));

      // Allocate progress view
      progressBackground = UIRect.Create<UIView>(transform);
      progressBackground.Size = new UnityEngine.Vector2(44, 44);
      progressBackground.BackgroundColor = Colors.White;
      progressBackground.SetCornerRadius(22);
      // The indicator is tied to the round white background and started once here. Hiding the
      // background keeps the indicator out of view until SetImportState reports Importing.
      waitingIndicator = UIRect.Create<UIWaitingIndicatorView>(transform);
      waitingIndicator.SetTarget(progressBackground);
      waitingIndicator.Show(null);
      progressBackground.Hidden = true;
    }

    public void SetName(string name) {
      nameLabel.Text = name;
    }

    public void SetDate(System.DateTime date) {
      dateLabel.Text = date.ToShortDateString();
      timeLabel.Text = date.ToLongTimeString();
    }

    public void SetImportState(ActivityImportState importState) {
      switch (importState) {
      case ActivityImportState.Importing:
        importStateLabel.Text = I18n.Other.Get("activityDetailUploadingStateLabel");
        importStateLabel.Color = Colors.Blue;
        break;
      case ActivityImportState.Success:
        importStateLabel.Text = I18n.Other.Get("activityDetailSuccessStateLabel");
        importStateLabel.Color = Colors.Green;
        break;
      case ActivityImportState.Error:
        importStateLabel.Text = I18n.Other.Get("activityDetailErrorStateLabel");
        importStateLabel.Color = Colors.Orange;
        break;
      }

      // Both buttons are shown only for Error. Any other state hides them, including a value the
      // switch does not handle, which also leaves the label text and colour unchanged.
      UploadAgainButton.Hidden = DeleteButton.Hidden = (importState != ActivityImportState.Error);
      UploadAgainButton.Interactable = importState == ActivityImportState.Error;
      progressBackground.Hidden = importState != ActivityImportState.Importing;
    }

    protected override void LayoutChildren() {
      base.LayoutChildren();
      dateLabel.Layout(0, 0.5f, 0, 0.5f, Spacing, 0, 0, 30);
      timeLabel.Layout(0, 0.5f, 0, 0.5f, Spacing, 30, 0, 0);
      // Worked offsets with Spacing 20: the name starts at 20+105+20=145, the state label at
      // 145+250+20=415, and the upload button at 415+143+20=578. The delete button follows after
      // the upload button's width plus 20.
      nameLabel.Layout(0, 0.5f, 0, 0.5f, Spacing + dateLabel.Width + Spacing, 0, 0, 0);
      importStateLabel.Layout(0, 0.5f, 0, 0.5f, Spacing + dateLabel.Width + Spacing + nameLabel.Width + Spacing, 0, 0, 0);
      UploadAgainButton.Layout(0, 0.5f, 0, 0.5f, Spacing + dateLabel.Width + Spacing + nameLabel.Width + Spacing + importStateLabel.Width + Spacing, 0, 0, 0);
      DeleteButton.Layout(0, 0.5f, 0, 0.5f, Spacing + dateLabel.Width + Spacing + nameLabel.Width + Spacing + importStateLabel.Width + Spacing + UploadAgainButton.Width + Spacing, 0, 0, 0);
      // The progress circle starts where the name column ends (20+105+20+250=395), with no
      // trailing gap.
      progressBackground.Layout(0, 0.5f, 0, 0.5f, Spacing + dateLabel.Width + Spacing + nameLabel.Width, 0, 0, 0);
    }

  }

}
