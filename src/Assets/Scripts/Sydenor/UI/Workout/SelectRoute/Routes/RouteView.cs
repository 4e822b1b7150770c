/*
 * Renders one route as a selectable tile: a rounded 213-high preview image, the route name, length
 * and climb values with their units, and a country flag. The same view also serves as a faded
 * placeholder when no route is given. Initialize builds every child once. Set fills them and
 * switches between the two modes. Set then flags a relayout, and LayoutChildren positions only the
 * children of the active mode. Pointer enter and exit show or hide the green selection overlay on
 * the image, but only for real routes.
 */
using Sydenor.UI.Common;
using Sydenor.UI.Factories;
using static Sydenor.Utils.Units;
using PeldaRia.UI;
using PeldaRia.Utils.Units;
using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Sydenor.UI.Workout.SelectRoute.Routes
{
  /// <summary>
  /// A tile whose content is swapped by repeated Set calls; isPlaceholder decides which children
  /// are active, laid out and hover-reactive.
  /// </summary>
  public class RouteView : UIButton
  {
    /// <summary>
    /// Added in Initialize and disabled by Set for placeholders, so empty tiles give no hover
    /// feedback.
    /// </summary>
    private MouseOverPointer mouseOverPointer;
    private UILabel nameLabel;
    private UIImageLabel lengthLabel;
    private UILabel lengthUnitLabel;
    private UIImageLabel climbLabel;
    private UILabel climbUnitLabel;
    private CountryFlagImage flagImage;
    private UICachedRawImageView backgroundImageView;
    private UIView overlayBack;
    private UILabel overlayText;
    /// <summary>
    /// Grey bars and a dot standing in for the name line and the stats row while no route is shown.
    /// </summary>
    private UIView placeholderText1;
    private UIView placeholderText2;
    private UIView placeholderCircle;
    /// <summary>
    /// Written only by Set; read by LayoutChildren and the pointer handlers to pick their branch.
    /// </summary>
    private bool isPlaceholder;
    public const int DefaultViewWidth = 382;
    public const int DefaultViewHeight = 313;
    private const string IconsPathFormat = "Images/Icons/{0}";
    private const float Inset = 16f;
    private const float VerticalSpace = 29f;
    /// <summary>
    /// Cap on the wrapped name's height so long names truncate instead of pushing the stats row
    /// down.
    /// </summary>
    private const int MaxNameLabelHeight = 58;

    private Color PlaceholderColor => Colors.Workouts.Surface;

    protected override void Initialize()
    {
      base.Initialize();
      this.Size = new Vector2(DefaultViewWidth, DefaultViewHeight);
      this.mouseOverPointer = this.AddComponent<MouseOverPointer>();
      // The placeholder shapes are created first and share the placeholder surface colour; Set
      // later replaces their colour with a faded copy.
      this.placeholderText1 = UIRect.Create<UIView>(this.transform);
      this.placeholderText1.Size = new Vector2(296f, 24f);
      this.placeholderText1.SetCornerRadius(2f);
      this.placeholderText1.BackgroundColor = this.PlaceholderColor;
      this.placeholderText2 = UIRect.Create<UIView>(this.transform);
      this.placeholderText2.Size = new Vector2(72f, 16f);
      this.placeholderText2.SetCornerRadius(2f);
      this.placeholderText2.BackgroundColor = this.PlaceholderColor;
      this.placeholderCircle = UIRect.Create<UIView>(this.transform);
      this.placeholderCircle.Size = new Vector2(16f, 16f);
      this.placeholderCircle.SetCornerRadius(8f);
      this.placeholderCircle.BackgroundColor = this.PlaceholderColor;
      // The tile itself stays transparent; only the image area and its sibling labels are visible.
      this.BackgroundColor = Color.clear;
      this.backgroundImageView = UIRect.Create<UICachedRawImageView>(this.transform, "backgroundImageView");
      // The image starts tinted with the placeholder colour so an unloaded image reads as an empty
      // surface.
      this.backgroundImageView.Color = this.PlaceholderColor;
      this.backgroundImageView.SetCornerRadius(16f);
      // Masking clips the overlay child to the image's 16-radius rounded corners.
      this.backgroundImageView.MaskChildren = true;
      // Once the image finishes loading, the tint is reset to white so the picture shows in its
      // own colours.
      this.backgroundImageView.Loaded = () => this.backgroundImageView.Color = Color.white;
      // Parented to the image rather than the tile, so its centring in LayoutChildren is relative
      // to the image.
      this.overlayBack = UIRect.Create<UIView>(this.backgroundImageView.transform);
      this.overlayBack.BackgroundColor = Colors.Workouts.Malachite;
      this.overlayBack.SetCornerRadius(8f);
      this.overlayBack.Hidden = true;
      this.overlayText = LabelFactory.Create(this.overlayBack.transform, I18n.Workout.Get("selectThisRoute"), 24, Fonts.Workouts.Roboto700);
      this.overlayText.Color = Colors.Workouts.Black;
      this.nameLabel = LabelFactory.Create(this.transform, 24, Fonts.Workouts.Roboto700);
      this.nameLabel.name = nameof (nameLabel);
      this.nameLabel.Color = Colors.White;
      this.nameLabel.HorizontalOverflow = HorizontalWrapMode.Wrap;
      this.nameLabel.VerticalOverflow = VerticalWrapMode.Truncate;
      this.nameLabel.Alignment = TextAnchor.UpperLeft;
      this.lengthLabel = ImageLabelFactory.Create(this.transform, 14, Fonts.Workouts.Roboto700);
      this.lengthLabel.name = nameof (lengthLabel);
      // The icon sprites are loaded from Resources through the "Images/Icons/{0}" path pattern.
      this.lengthLabel.Sprite = Resources.Load<Sprite>(string.Format(IconsPathFormat, "icon-mainrider"));
      this.lengthLabel.Image.Size = new Vector2(16f, 13.87f);
      this.lengthLabel.Image.Color = Colors.White70;
      this.lengthLabel.Space = 5f;
      this.lengthUnitLabel = LabelFactory.Create(this.transform, 12, Fonts.Workouts.Roboto700);
      this.lengthUnitLabel.name = nameof (lengthUnitLabel);
      this.climbLabel = ImageLabelFactory.Create(this.transform, 14, Fonts.Workouts.Roboto700);
      this.climbLabel.name = nameof (climbLabel);
      this.climbLabel.Sprite = Resources.Load<Sprite>(string.Format(IconsPathFormat, "icon-climb-new"));
      this.climbLabel.Image.Size = new Vector2(13.33f, 8f);
      this.climbLabel.Image.Color = Colors.White50;
      this.climbLabel.Space = 5f;
      this.climbUnitLabel = LabelFactory.Create(this.transform, 12, Fonts.Workouts.Roboto700);
      this.climbUnitLabel.name = nameof (climbUnitLabel);
      this.flagImage = UIRect.Create<CountryFlagImage>(this.transform, "flagImage");
      this.flagImage.Size = new Vector2(24f, 16f);
    }

    /// <summary>
    /// Passing a null route turns the tile into a placeholder, and index only affects that case.
    /// For real routes, the texts are filled, the flag and image URL are set, and the tint follows
    /// whether the image is already loaded. Both paths end by toggling child visibility and
    /// requesting a relayout.
    /// </summary>
    public void Set(
      Sydenor.Backend.Route.Info.RouteInfoData route,
      UnitSystem unitSystem,
      int index)
    {
      this.isPlaceholder = route == null;
      if (this.isPlaceholder)
      {
        this.backgroundImageView.Url = null;
        this.backgroundImageView.Texture = null;
        Color placeholderColor = this.PlaceholderColor;
        // Placeholders fade by 0.15 alpha per index: index 0 is opaque, index 2 gives 0.7, index 6
        // gives 0.1, and from index 7 on the value 1 - 1.05 clamps to 0.
        placeholderColor.a = Mathf.Clamp01(1f - index * 0.15f);
        this.backgroundImageView.Color = placeholderColor;
        this.placeholderText1.BackgroundColor = placeholderColor;
        this.placeholderText2.BackgroundColor = placeholderColor;
        this.placeholderCircle.BackgroundColor = placeholderColor;
      }
      else
      {
        this.nameLabel.Text = route.Name;
        // Each formatter returns the number at [0] and the unit text at [1]; the two go to
        // separate labels so they can have different font sizes.
        string[] lengthParts = Sydenor.Utils.Units.FormatDistanceParts(route.Length, unitSystem);
        this.lengthLabel.Text = lengthParts[0];
        this.lengthUnitLabel.Text = lengthParts[1];
        string[] climbParts = Sydenor.Utils.Units.FormatClimbParts(route.Upclimb, unitSystem);
        this.climbLabel.Text = climbParts[0];
        this.climbUnitLabel.Text = climbParts[1];
        this.flagImage.CountryCode = route.CountryCode;
        this.backgroundImageView.Url = route.VideoScreen;
        // If the image for this URL is already loaded, it is shown white at once. Otherwise the
        // earlier texture is cleared and the placeholder tint restored until the Loaded callback
        // fires.
        if (this.backgroundImageView.IsLoaded)
        {
          this.backgroundImageView.Color = Color.white;
        }
        else
        {
          this.backgroundImageView.Texture = null;
          this.backgroundImageView.Color = this.PlaceholderColor;
        }
      }
      // Null-checked before use.
      if (this.mouseOverPointer != null)
        this.mouseOverPointer.enabled = !this.isPlaceholder;
      this.placeholderText1.Active = this.isPlaceholder;
      this.placeholderText2.Active = this.isPlaceholder;
      this.placeholderCircle.Active = this.isPlaceholder;
      this.nameLabel.Active = !this.isPlaceholder;
      this.lengthLabel.Active = !this.isPlaceholder;
      this.lengthUnitLabel.Active = !this.isPlaceholder;
      this.climbLabel.Active = !this.isPlaceholder;
      this.climbUnitLabel.Active = !this.isPlaceholder;
      this.flagImage.Active = !this.isPlaceholder;
      // Layout must rerun because the set of active children and the text sizes have changed.
      this.NeedsLayoutChildren = true;
    }

    /// <summary>
    /// The image always spans the full width at height 213, leaving 100 of the default 313 height
    /// for text. Placeholder shapes are centred 29 and 58 below the image. The real layout chains
    /// the name, then the stats row: length, its unit 2 to the right, climb 16 further, its unit,
    /// and the flag 16 further.
    /// </summary>
    protected override void LayoutChildren()
    {
      base.LayoutChildren();
      this.backgroundImageView.Size = new Vector2(this.Width, 213f);
      if (this.isPlaceholder)
      {
        this.placeholderText1.Left = 0.0f;
        this.placeholderText1.CenterY = this.backgroundImageView.Bottom + 29f;
        this.placeholderCircle.Left = 0.0f;
        this.placeholderCircle.CenterY = this.backgroundImageView.Bottom + 58f;
        this.placeholderText2.Left = this.placeholderCircle.Right + 8f;
        this.placeholderText2.CenterY = this.backgroundImageView.Bottom + 58f;
      }
      else
      {
        this.overlayBack.Size = new Vector2(225f, 56f);
        // Centre and Size are in the image's local space, so half its size puts the overlay in the
        // middle of the picture.
        this.overlayBack.Center = this.backgroundImageView.Size * 0.5f;
        this.overlayText.Center = this.overlayBack.Size * 0.5f;
        // The name wraps within the tile width, and its height is capped at MaxNameLabelHeight.
        this.nameLabel.TrimSize(this.Width);
        if ((double) this.nameLabel.Height > MaxNameLabelHeight)
          this.nameLabel.Height = MaxNameLabelHeight;
        this.nameLabel.Top = this.backgroundImageView.Bottom + 15f;
        this.nameLabel.Left = 0.0f;
        this.lengthLabel.TrimSize();
        this.lengthLabel.Left = 0.0f;
        this.lengthLabel.Top = this.nameLabel.Bottom + 8f;
        this.lengthUnitLabel.TrimSize();
        this.lengthUnitLabel.Left = this.lengthLabel.Right + 2f;
        // Unit labels are bottom-aligned with their 14-size numbers so the smaller 12-size text
        // shares a baseline-like edge. For example, if the length number ends at x 60 and its unit
        // is 20 wide, the unit spans 62 to 82 and the climb label starts at 98.
        this.lengthUnitLabel.Bottom = this.lengthLabel.Bottom;
        this.climbLabel.TrimSize();
        this.climbLabel.Left = this.lengthUnitLabel.Right + 16f;
        this.climbLabel.CenterY = this.lengthLabel.CenterY;
        this.climbUnitLabel.TrimSize();
        this.climbUnitLabel.Left = this.climbLabel.Right + 2f;
        this.climbUnitLabel.Bottom = this.climbLabel.Bottom;
        this.flagImage.Left = this.climbUnitLabel.Right + 16f;
        this.flagImage.CenterY = this.climbUnitLabel.CenterY;
      }
    }

    /// <summary>
    /// Hover only toggles the overlay's visibility; placeholders ignore it even if a pointer event
    /// still arrives.
    /// </summary>
    public override void OnPointerEnter(PointerEventData eventData)
    {
      if (this.isPlaceholder)
        return;
      this.overlayBack.Hidden = false;
    }

    public override void OnPointerExit(PointerEventData eventData)
    {
      if (this.isPlaceholder)
        return;
      this.overlayBack.Hidden = true;
    }
  }
}
