/*
 * Builds the shared GDPR consent screen: a text label, an input field holding a no/yes toggle bar,
 * and a continue button. Awake attaches the controller before Initialize creates the widgets, and
 * subclasses position the widgets in LayoutChildren. Pressing continue disables the button and
 * sends the choice through the controller. On success it logs the user in and moves on. A failure
 * shows a six-second error flash at the bottom of the screen.
 */
using System;
using PeldaRia.UI;
using Sydenor.Backend.Api;
using Sydenor.UI.Factories;
using PeldaRia.UI.ToggleBar;

namespace Sydenor.UI.Login.SignUp
{
  public class GdprScreenBase : BaseSignUpScreen
  {
    public GdprScreenController Controller { get; private set; }
    public UIButton ContinueButton { get; private set; }

    protected UILabel gdprLabel;
    protected UIInputField agreeInputField;
    protected UIToggleBar agreeToggleBar;

    protected override void Awake()
    {
      base.Awake();
      Controller = AddComponent<GdprScreenController>();
    }

    protected override void Initialize()
    {
      base.Initialize();

      gdprLabel = LabelFactory.Create(transform, 14);
      gdprLabel.Text = I18n.Other.Get("gdprText");

      agreeInputField = InputFieldFactory.Create(transform, InputFieldSize.Plain);
      agreeInputField.name = "agreeInputField";

      agreeInputField.PlaceholderText = I18n.Other.Get("gdprDoYouAgree");
      // With raycasting off, the field does not take pointer input and only acts as the parent
      // frame of the toggle bar created inside its transform.
      agreeInputField.RaycastTarget = false;

      agreeInputField.Height = 48;

      agreeToggleBar = ToggleBarFactory.Create(agreeInputField.transform,
          I18n.General.Get("noButton"), I18n.General.Get("yesButton"));
      agreeToggleBar.name = "agreeToggleBar";
      SetToggleBarStyle(agreeToggleBar);
      // The options are passed as no, then yes, so index 1 selects yes by default.
      agreeToggleBar.SelectedIndex = 1;

      ContinueButton = CreateContinueButton(transform);
      ContinueButton.OnClick.AddListener(OnContinueButtonClick);
    }

    //-----------------------------------------------------------------------------
    // Event handlers
    //-----------------------------------------------------------------------------

    protected async void OnContinueButtonClick()
    {
      // The button stays disabled while the request is in flight, which blocks a second submission
      // from repeated clicks.
      ContinueButton.Interactable = false;

      // Index 1 is the yes option, so any other selection sends a refusal.
      var isYes = agreeToggleBar.SelectedIndex == 1;

      try
      {
        await Controller.ApproveGdpr(isYes);
        // The screen can be destroyed while the request is awaited, so login and navigation are
        // skipped in that case.
        if (IsDestroyed())
        {
          return;
        }

        Controller.LoginAndShowSportProfileSelection();
      }
      catch (ApiErrorException ex)
      {
        FlashMessageFactory.CreateError(ex.Error.Message, PeldaRia.UI.FlashMessage.FlashMessageLocation.Bottom, 6).Show();
      }
      catch (Exception ex)
      {
        FlashMessageFactory.CreateError(ex.Message, PeldaRia.UI.FlashMessage.FlashMessageLocation.Bottom, 6).Show();
      }
      finally
      {
        // The button is re-enabled after both success and failure, but not on a destroyed screen,
        // where its components may no longer exist.
        if (!IsDestroyed())
        {
          ContinueButton.Interactable = true;
        }
      }
    }
  }
}
