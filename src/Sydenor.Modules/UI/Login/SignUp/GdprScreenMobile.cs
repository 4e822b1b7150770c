/*
 * Lays out the GDPR screen for portrait phones. The label and field stack below the logo with
 * 20-unit side margins, and the continue button is pinned near the bottom.
 */
using UnityEngine;
using Sydenor.UI.Factories;

namespace Sydenor.UI.Login.SignUp
{
  public class GdprScreenMobile : GdprScreenBase
  {
    public override ScreenOrientation Orientation => ScreenOrientation.Portrait;

    protected override void LayoutChildren()
    {
      base.LayoutChildren();

      float gdprLabelMaxWidth = Width - 40;

      // Only the label width is capped, e.g. Width 1080 gives 1040, which is cut to 480; the field
      // and button still span Width − 40.
      gdprLabelMaxWidth = Mathf.Min(gdprLabelMaxWidth, 480);
      gdprLabel.TrimSize(gdprLabelMaxWidth);
      gdprLabel.Top = sydenorLogo.Bottom + 40;
      gdprLabel.CenterX = Width * 0.5f;

      agreeInputField.Width = Width - 40;
      agreeInputField.CenterX = Width * 0.5f;
      agreeInputField.Top = gdprLabel.Bottom + 16;

      agreeToggleBar.Layout(1, 0.5f, 1, 0.5f, 0, 0, 8, 0);

      ContinueButton.Width = Width - 40;
      ContinueButton.Layout(1, 1, 1, 1, 0, 0, 20, 20);
    }
  }
}
