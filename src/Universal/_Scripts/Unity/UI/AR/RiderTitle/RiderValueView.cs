/*
 * Builds a world-space row of a unit label, a horizontal filled progress bar and a value label.
 * SetProgress sets the fill and tints both labels with the bar sprite's color sampled at the same
 * horizontal position, switching their outlines from black to white from 0.8 up. TrimSize gives
 * both labels equal width around the 70-wide bar, and LayoutChildren centers the bar and fits the
 * labels on each side.
 */
using AiUnity.Common.Extensions;
using PeldaRia.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.AR.RiderTitle {
  public class RiderValueView : UIView {
    private const  float   Space = 10;
    private Outline unitLabelOutline;
    private Outline valueLabelOutline;

    public  Canvas  CanvasComponent { get; private set; }
    public UILabel UnitLabel  { get; private set; }
    public UIImageView ValueBar   { get; private set; }
    public UILabel ValueLabel { get; private set; }

    protected override void Initialize() {
      base.Initialize();
      CanvasComponent     = AddComponent<Canvas>();
      CanvasComponent.renderMode   = RenderMode.WorldSpace;
      UnitLabel           = Create<UILabel>(transform, nameof(UnitLabel));
      UnitLabel.FontSize  = 10;
      UnitLabel.Alignment = TextAnchor.MiddleRight;
      unitLabelOutline = UnitLabel.AddComponent<Outline>();
      unitLabelOutline.effectDistance = OutlineSize;
      ValueLabel          = Create<UILabel>(transform, nameof(ValueLabel));
      ValueLabel.FontSize = 14;
      ValueLabel.Alignment = TextAnchor.MiddleLeft;
      valueLabelOutline = ValueLabel.AddComponent<Outline>();
      valueLabelOutline.effectDistance = OutlineSize;
      ValueBar = Create<UIImageView>(transform, nameof(ValueBar));
      ValueBar.Size = new Vector2(70, 5);
      ValueBar.BackgroundColor = new Color(0, 0, 0, 0.75f);
      ValueBar.Image.PreserveAspect = false;
      ValueBar.Image.ImageType     = Image.Type.Filled;
      ValueBar.Image.FillMethod    = Image.FillMethod.Horizontal;
      // SetProgress samples this sprite's texture with GetPixelBilinear, which Unity allows only
      // on readable textures.
      ValueBar.Image.Sprite        = Resources.Load<Sprite>("Images/color_gradient");
      ValueBar.SetCornerRadius(float.MaxValue);
      Size = new Vector2(180, 14);
      SetProgress(0);
    }

    public void SetUnit(string unit) {
      UnitLabel.Text = unit;
    }

    public void SetValue(string value) {
      ValueLabel.Text = value;
    }

    public void SetProgress(float progress) {
      // An unchanged progress returns early and skips the color sampling, so label colors change
      // only when the fill changes.
      if(ValueBar.Image.FillAmount == progress) return;
      ValueBar.Image.FillAmount = progress;
      // Progress serves as the horizontal UV at mid-height, so the sampled color matches the
      // visible fill end; for example, 0.5 samples the middle of the gradient.
      Color color = ValueBar.Image.Sprite.texture.GetPixelBilinear(progress, 0.5f);
      UnitLabel.Color  = color;
      ValueLabel.Color = color;
      // For example, 0.79 gives black outlines and 0.8 gives white.
      Color outlineColor = progress < 0.8f ? Color.black : Color.white;
      // Both outlines always share one color, so checking one of them is enough.
      if (unitLabelOutline.effectColor != outlineColor) {
        unitLabelOutline.effectColor  = outlineColor;
        valueLabelOutline.effectColor = outlineColor;
      }
    }

    public void TrimSize() {
      UnitLabel.TrimSize();
      ValueLabel.TrimSize();
      // For example, a 30-wide unit label and a 40-wide value label both become 40, giving width
      // 40+10+70+10+40 = 170.
      float width = Mathf.Max(UnitLabel.Width, ValueLabel.Width);
      UnitLabel.Width  = width;
      ValueLabel.Width = width;
      Width  = UnitLabel.Width + Space + ValueBar.Width + Space + ValueLabel.Width;
      Height = Mathf.Max(UnitLabel.Height, Mathf.Max(ValueLabel.Height, ValueBar.Height));
    }

    /// <summary>
    /// Label widths are reset from the bar position. With width 180 the bar spans 55 to 125, so the
    /// unit label spans 0 to 45 and the value label 135 to 180.
    /// </summary>
    protected override void LayoutChildren() {
      base.LayoutChildren();
      ValueBar.Center  = Size / 2;
      UnitLabel.Width  = ValueBar.Left - Space;
      UnitLabel.Height = Height;
      UnitLabel.Right  = ValueBar.Left - Space;
      UnitLabel.CenterY = 0.5f * Height;
      ValueLabel.Width  = Width - ValueBar.Right - Space;
      ValueLabel.Height = Height;
      ValueLabel.Left   = ValueBar.Right + Space;
      ValueLabel.CenterY = 0.5f * Height;
    }

    /// <summary>
    /// Outline offset shared by both labels: one unit right and one unit down.
    /// </summary>
    private readonly Vector2 OutlineSize = new Vector2(1, -1);
  }
}
