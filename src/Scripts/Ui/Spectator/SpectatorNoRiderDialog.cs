/*
 * Dialog with a single orange quit button whose click action the caller assigns. The title uses
 * rider or runner wording depending on the sport profile.
 */
using System;
using PeldaRia.UI;
using Sydenor.Backend.User.Settings;
using UnityEngine;
using Sydenor.UI.Dialog;
using Sydenor.UI.Factories;

namespace Sydenor.UI.Spectator
{
	public class SpectatorNoRiderDialog : TwoButtonDialog
	{
		protected override UIButton CreateMainButton(Transform parent)
		{
			return ButtonFactory.CreateOrange(parent, I18n.Other.Get("menuQuit"), null, ButtonSize.Plain, ButtonStyle.Plain);
		}

		protected override UIButton CreateRightButton(Transform parent)
		{
			return null;
		}

		protected override string GetDialogTitle()
		{
			switch (EnvironmentSettings.SportProfile)
			{
				case SportProfile.Cycling:
					return I18n.Training.Get("spectatorNoRiderDialogTitle");
				case SportProfile.Running:
					return I18n.Training.Get("spectatorNoRunnerDialogTitle");
				default:
					// Any profile other than cycling or running throws while the title is being
					// built.
					throw new ArgumentOutOfRangeException();
			}
		}
	}
}
