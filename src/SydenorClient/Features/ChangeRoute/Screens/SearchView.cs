/*
 * Search bar with a large left-aligned input field, a cancel button on the right and a 2 px
 * underline along the bottom. Text edits and cancel clicks are forwarded to the ValueChanged and
 * CancelClicked delegates, which the owner assigns and which may be left null.
 */
using PeldaRia.UI;
using Sydenor.UI.Factories;
using System;
using UnityEngine;

namespace Sydenor.UI.ChangeRoute
{
	public class SearchView : UIRect
	{
		private const float Inset = 0;
		private const float Space = 20;

		public UIInputField InputField { get; private set; }
		public UIButton CancelButton { get; private set; }

		public Action<string> ValueChanged;
		public Action CancelClicked;

		private UIImage underline;
		
		protected override void Initialize()
		{
		    base.Initialize();

		    InputField = InputFieldFactory.Create(transform, InputFieldSize.Large, TextAnchor.MiddleLeft);
		    InputField.Label.Color = Colors.White;
		    InputField.BackgroundColor = Colors.Clear;
		    InputField.Label.FontSize = 54;
		    
		    InputField.OnValueChanged.AddListener(OnValueChanged);
		    
		    CancelButton = ButtonFactory.CreateOrange(transform, I18n.General.Get("cancelButton"), null, ButtonSize.Plain, ButtonStyle.Plain);
		    CancelButton.OnClick.AddListener(OnCancelClicked);

		    underline = Create<UIImage>(transform);
	    }

		protected override void LayoutChildren()
		{
		    base.LayoutChildren();
	        
		    // The field takes the width left over after the cancel button, inset and spacing, so
		    // Width 890 with a 150-wide button gives 720.
		    InputField.Width = Width - (CancelButton.Width + Inset + Space);
		    InputField.Height = Height;
		    InputField.Layout(0, 0.5f, 0, 0.5f, 0, 0, 0, 0);

		    CancelButton.Layout(1, 0.5f, 1, 0.5f, 1, 0, 0, 0);

		    underline.Width = Width;
		    underline.Height = 2;
		    underline.Layout(0.5f, 1f, 0.5f, 1f, 0, 0, 0, 0);
		}
		
		/// <summary>
		/// Reads the field's current text on each access.
		/// </summary>
		public string Text => InputField.Text;

		protected virtual void OnValueChanged(string text)
		{
		    ValueChanged?.Invoke(text);
		}
		
		protected virtual void OnCancelClicked() 
		{
		    CancelClicked?.Invoke();
		}
	}
}
