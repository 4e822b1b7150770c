/*
 * Sweeps a 640-wide gradient back and forth across the bar while activity is on. StartActivity
 * puts the gradient just off the left edge at full alpha and starts a loop in which each finished
 * position animation starts the next. StopActivity fades it out over 0.3 seconds and deactivates
 * it at the end, and the loop's next call then returns.
 */
using PeldaRia.UI;
using PeldaRia.Utils.Drawing;
using Sydenor.UI;
using UnityEngine;

public class TopBarActivityIndicatorView : UIView
{
  private const float AnimationDuration = 1.5f;
  private const int IndicatorWidth = 640;
  private UIRawImage gradient;
  private bool isActive;

  protected override void Initialize()
  {
    base.Initialize();
    gradient = UIRect.Create<UIRawImage>(transform, null);
    gradient.Texture = CreateGradientTexture();
    gradient.Width = IndicatorWidth;
    gradient.Hidden = true;
  }

  private Vector2 StartPosition
  {
    // The gradient sits fully left of the view, so the first sweep enters from off-screen.
    get { return new Vector2(-gradient.Width, 0); }
  }

  private Vector2 LeftPosition
  {
    get { return new Vector2(-gradient.Width / 2, 0); }
  }

  private Vector2 RightPosition
  {
    get { return new Vector2(Width - gradient.Width / 2, 0); }
  }

  public void StartActivity()
  {
    if (isActive) return;

    isActive = true;
    gradient.Active = true;
    gradient.StopPositionAnimation();
    gradient.Position = StartPosition;
    gradient.StopAlphaAnimation();
    gradient.Alpha = 1;
    AnimationLoop();
  }

  public void StopActivity()
  {
    if (!isActive) return;

    isActive = false;
    gradient.SetAlphaAnimated(0, 0.3f, () => gradient.Active = false);
  }

  private void AnimationLoop()
  {
    if (!gradient.Active) return;

    // Heads for the side the centre is not on: with Width 1000, a centre of -320 goes to x 680
    // (centre 1000), then back to x -320 (centre 0).
    var position = gradient.CenterX < Width / 2 ? RightPosition : LeftPosition;
    gradient.SetPositionAnimated(position, AnimationDuration, AnimationLoop);
  }

  protected override void LayoutChildren()
  {
    base.LayoutChildren();
    gradient.Height = Height;
  }

  private Texture2D CreateGradientTexture()
  {
    var clear = Colors.Workouts.Jonquil;
    // A transparent copy of the same colour at both ends makes the band fade out at its edges.
    clear.a = 0;

    return Graphics2DUtils.CreateHorizontalLinearGradientTexture(
      IndicatorWidth, 1,
      new Color[] { clear, Colors.Workouts.Jonquil, clear },
      new[] { 0f, 0.5f, 1 },
      0f, 1f);
  }
}
