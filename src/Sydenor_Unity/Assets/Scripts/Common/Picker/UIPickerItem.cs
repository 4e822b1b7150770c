/*
 * Base for picker items: a button drawn as a white 50-unit circle with a centred Foreground circle
 * inset by a 3-unit border, so the white shows as a ring.
 */
using System;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Common.Picker {
	public abstract class UIPickerItem<T> : UIButton {

		private const int size = 50;
		private const int borderWidth = 3;

		public Action<T> ItemClickedAction { get; set; }

		public UIView Foreground { get; private set; }

		public abstract void SetItem(T item);

		protected override void Initialize() {
			base.Initialize();

			this.Foreground = Create<UIView>(this.transform);
			this.SetSizes(size, borderWidth);
			this.BackgroundColor = Colors.White;
			this.AddComponent<MouseOverPointer>();
		}

		private void SetSizes(int diameter, int borderWidth) {
			Size = new Vector2(diameter, diameter);
			// With diameter 50 and border 3 the foreground is 44 across, and corner radii of 25
			// and 22 make both shapes circles.
			Foreground.Size = new Vector2(diameter - 2 * borderWidth, diameter - 2 * borderWidth);

			SetCornerRadius(diameter / 2);
			Foreground.SetCornerRadius((diameter - 2 * borderWidth) / 2);
		}

		protected override void LayoutChildren() {
			base.LayoutChildren();

			Foreground.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0, 0, 0, 0);
		}
	}
}
