/*
 * Builds a world-space card with a half-transparent black background, a bordered avatar on the
 * left and a white name to its right. TrimSize sizes the card from the avatar and the trimmed
 * name. LayoutChildren centers both children vertically and shrinks the box collider to three
 * quarters of the card.
 */
using AiUnity.Common.Extensions;
using Sydenor.UI.Common.Avatar;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.AR.RiderTitle {
  public class RiderNameView : UIView {
    private const   float AvatarSize   = 30;
    private const   float AvatarBorder = 2;
    private const   float AvatarInset  = 2;
    private const   float RightInset   = 15;
    private const   float Space        = 10;
    public Canvas      CanvasComponent    { get; private set; }
    public BoxCollider BoxColliderComponent  { get; private set; }
    public AvatarView  AvatarView         { get; private set; }
    public UILabel     NameLabel          { get; private set; }

    protected override void Initialize() {
      base.Initialize();
      CanvasComponent   = AddComponent<Canvas>();
      CanvasComponent.renderMode = RenderMode.WorldSpace;
      BoxColliderComponent = AddComponent<BoxCollider>();
      BackgroundColor      = new Color(0, 0, 0, 0.5f);
      AvatarView           = Create<AvatarView>(transform);
      AvatarView.BorderWidth    = AvatarBorder;
      AvatarView.Size           = new Vector2(AvatarSize, AvatarSize);
      NameLabel            = Create<UILabel>(transform, nameof(NameLabel));
      NameLabel.Color      = Color.white;
      NameLabel.FontSize   = 18;
      // SetName does not call TrimSize, so the card keeps this width until TrimSize runs again.
      TrimSize();
    }

    public void SetAvatarUrl(string url) {
      AvatarView.Url = url;
    }

    /// <summary>
    /// Border and background get the same color.
    /// </summary>
    public void SetAvatarColor(Color color) {
      AvatarView.BorderColor     = color;
      AvatarView.BackgroundColor = color;
    }

    public void SetName(string name) {
      NameLabel.Text = name;
    }

    public void TrimSize() {
      NameLabel.TrimSize();
      // For example, with the avatar at its set 30 by 30 and an 80-wide name, width is
      // 2+30+10+80+15 = 137 and height is 2*2+30 = 34.
      Width  = AvatarInset + AvatarView.Width + Space + NameLabel.Width + RightInset;
      Height = 2 * AvatarInset + AvatarView.Height;
    }

    protected override void LayoutChildren() {
      base.LayoutChildren();
      BoxColliderComponent.size          = new Vector3(0.75f * Width, 0.75f * Height, 0); // NOTE: make collider smaller than the card
      AvatarView.Left         = AvatarInset;
      AvatarView.CenterY      = 0.5f * Height;
      NameLabel.Left          = AvatarView.Right + Space;
      NameLabel.CenterY       = 0.5f * Height;
    }
  }
}
