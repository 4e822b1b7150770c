/*
 * Confirmation dialog for deleting a video, with a localized title, a blue No main button and an
 * orange Yes right button, and Escape blocked.
 */
using UnityEngine;
using PeldaRia.UI;
using Sydenor;
using Sydenor.UI.Factories;
using Sydenor.UI.Dialog;

public class DeleteVideoDialog : TwoButtonDialog
{
  protected override void Initialize()
  {
    base.Initialize();
    BlockEscape = true;
  }

  protected override UIButton CreateMainButton(Transform parent)
  {
    // No is the main button and Yes the right one, both with plain size and style.
    return ButtonFactory.CreateBlue(parent, I18n.General.Get("noButton"), null, ButtonSize.Plain, ButtonStyle.Plain);
  }

  protected override UIButton CreateRightButton(Transform parent)
  {
    return ButtonFactory.CreateOrange(parent, I18n.General.Get("yesButton"), null, ButtonSize.Plain, ButtonStyle.Plain);
  }

  protected override string GetDialogTitle()
  {
    return I18n.Other.Get("videoDeleteVideoDialogTitle");
  }
}
