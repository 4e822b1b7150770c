/*
 * Base for modal information dialogs with a title, a description and a green OK button; subclasses
 * supply only the two texts. The OK button runs MainButtonClickAction, which Initialize sets to
 * Hide, so a click closes the dialog unless a caller replaces the action.
 */
using PeldaRia.UI;
using Sydenor.UI.Factories;
using Sydenor.UI.Images;
using Sydenor.UI.Training.Dialog;
using UnityEngine;
using UnityEngine.Events;

namespace Sydenor.UI.Device
{
	public abstract class InterfaceInfoDialog : BaseDialog
	{
		private const int width = 368;
		private const int height = 190;
		private const int titleHeight = 36;
		private const int descriptionHeight = 100;

		private UILabel titleLabel;
		private UILabel descriptionLabel;
		
		protected abstract string GetTitleText();
		
		protected abstract string GetDescriptionText();

		protected override UIButton CreateMainButton(Transform parent)
		{
			return ButtonFactory.CreateGreen(parent, "OK");
		}
		
		protected override Vector2 GetDialogSize()
		{
			return new Vector2(width, height);
		}

		protected override void Initialize()
		{
			base.Initialize();

			titleLabel = LabelFactory.Create(transform, GetTitleText(), 19);
			titleLabel.Color = Colors.White;
			titleLabel.Size = new Vector2(width, titleHeight);

			descriptionLabel = LabelFactory.Create(transform, GetDescriptionText());
			descriptionLabel.Color = Colors.White;
			// 368 minus 2 × 10 gives a 348 wide description, leaving 10 on each side of the
			// dialog.
			descriptionLabel.Size = new Vector2(width - 2 * 10, descriptionHeight);

			MainButton = CreateMainButton(transform);
			MainButton.OnClick.AddListener(() =>
				{
					MainButtonClickAction?.Invoke();
					return;
				}
			);

			Modal = true;
			MainButtonClickAction = Hide;
		}
		
		protected override void LayoutChildren()
		{
			base.LayoutChildren();

			titleLabel.Layout(0.5f, 0, 0.5f, 0, 0, 0, 0, 0);
			// The description is placed directly under the 36 high title, and the button is
			// anchored to the bottom with a margin of 10.
			descriptionLabel.Layout(0.5f, 0f, 0.5f, 0f, 0, titleHeight, 0, 0);
			MainButton.Layout(0.5f, 1f, 0.5f, 1f, 0, 0, 0, 10);
		}
	}
}
