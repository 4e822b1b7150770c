/*
 * Lays out the GDPR screen for desktop as a 335-wide column of label, field and button, vertically
 * centred in the screen. It also wires directional navigation between the toggle bar and the
 * continue button. Initialize adds the UINavigation component after the base class has created the
 * widgets, and Start builds the navigation links from them. Apple TV inherits all of this.
 */
using Sydenor.Backend.User.Settings;
using PeldaRia.UI;
using Sydenor.UI.Factories;
using Sydenor.UI.Common.Navigation;

namespace Sydenor.UI.Login.SignUp
{
  public class GdprScreenDesktop : GdprScreenBase
  {
    //-----------------------------------------------------------------------------
    // Spatial attributes
    //-----------------------------------------------------------------------------

    private const float INPUT_MAX_WIDTH = 335;

    //-----------------------------------------------------------------------------
    // State
    //-----------------------------------------------------------------------------

    protected UINavigation navigation;

    //-----------------------------------------------------------------------------
    // Lifecycle
    //-----------------------------------------------------------------------------

    protected override void Initialize()
    {
      base.Initialize();
      navigation = AddComponent<UINavigation>();
    }

    protected override void Start()
    {
      base.Start();
      UpdateNavigation();
    }

    //-----------------------------------------------------------------------------
    // Layout
    //-----------------------------------------------------------------------------

    protected override void LayoutChildren()
    {
      base.LayoutChildren();

      // Despite its name, this constant is used only to place the logo; the label's top comes from
      // GetTopInset.
      const float gdprLabelMarginTop = 80;

      sydenorLogo.Layout(0.5f, 0, 0.5f, 0, 0, gdprLabelMarginTop, 0, 0);

      float gdprLabelMaxWidth = INPUT_MAX_WIDTH;
      gdprLabel.TrimSize(gdprLabelMaxWidth);
      // This offset centres the whole label-field-button stack vertically, not just the label.
      float gdprLabelMarginTopDynamic = GetTopInset();
      gdprLabel.Layout(0.5f, 0, 0.5f, 0, 0, gdprLabelMarginTopDynamic, 0, 0);

      agreeInputField.Width = INPUT_MAX_WIDTH;
      agreeInputField.CenterX = Width * 0.5f;
      // This gap and the one above the button must stay equal to the 16-unit margins assumed in
      // GetTopInset, or the stack will no longer be centred.
      agreeInputField.Top = gdprLabel.Bottom + 16;

      agreeToggleBar.Layout(1, 0.5f, 1, 0.5f, 0, 0, 8, 0);

      ContinueButton.Width = INPUT_MAX_WIDTH;
      ContinueButton.Top = agreeInputField.Bottom + 16;
      // Since the button and field share the same width, aligning their right edges puts both in
      // one column.
      ContinueButton.Right = agreeInputField.Right;
    }

    /// <summary>
    /// Sums the stack's heights and gaps and returns half the leftover height, e.g. Height 600 with
    /// label 100, field 48 and button 50 gives 230 of content and an inset of (600 − 230) × 0.5 =
    /// 185. A stack taller than the screen gives a negative inset.
    /// </summary>
    private float GetTopInset()
    {
      //trimming margins and paddings from labels not synced to height of children, so lets calc margins manual
      var itemsWithMargins = gdprLabel.Height + /* margin */ 16 +
        agreeInputField.Height + /* margin */ 16 +
        ContinueButton.Height;
      return (Height - itemsWithMargins) * 0.5f;
    }

    //-----------------------------------------------------------------------------
    // Navigation
    //-----------------------------------------------------------------------------

    protected void UpdateNavigation()
    {
      // Clearing first lets this method be called again without adding duplicate entries.
      navigation.Clear();
      var approveBtn = navigation.Add(agreeToggleBar.SelectableComponent);
      var continueBtn = navigation.Add(ContinueButton.ButtonComponent);

      // The links are set both ways, so moving up from the button returns to the toggle bar; the
      // toggle bar is the starting focus, and the topology is updated only after all links exist.
      approveBtn.Down(continueBtn);
      continueBtn.Up(approveBtn);

      navigation.Default = approveBtn;
      navigation.UpdateTopology();
    }
  }
}
