/*
 * Generic dropdown picker in which the main Item button toggles a hidden grid palette of
 * UIPickerItems. Picking one closes the palette, shows the choice on Item and raises
 * ItemChangedAction. Subclasses supply Item, SetItem and GetSelectedItemIndex, and fill
 * paletteGrid in Set after calling the base. One frame after each toggle, layout is refreshed, and
 * an open palette gets explicit keyboard navigation with the current value focused. The palette
 * also closes on Escape or on a mouse press outside both the palette and Item.
 */
using System;
using System.Collections;
using System.Linq;
using Sydenor.Backend.User;
using PeldaRia;
using PeldaRia.UI;
using PeldaRia.UI.Events;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Sydenor.UI.Common.Picker {
	public abstract class UIPicker<T> : UIView, IEscapeHandler {

		private const int maxColumnCount = 5;

		/// <summary>
		/// Names from different sides share the numbers 0, 1 and 2, so RightCenter equals TopCenter
		/// and takes the same layout branch; any value equal to 0 reaches the throwing default in
		/// LayoutChildren.
		/// </summary>
		public enum PaletteAlignmentEnum {
			TopLeft = 0, TopCenter = 1, TopRight = 2,
			RightTop = 0, RightCenter = 1, RightBottom = 2,
			BottomLeft = 0, BottomCenter = 1, BottomRight = 2,
			LeftTop = 0, LeftCenter = 1, LeftBottom = 2,
		}

		protected UIView paletteGrid;
		private GridLayoutGroup paletteLayout;
		private PaletteAlignmentEnum palleteAlignment = PaletteAlignmentEnum.TopRight;

		public Action<T> ItemChangedAction { get; set; }

		public abstract UIPickerItem<T> Item { get; }

		public PaletteAlignmentEnum PalleteAlignment {
			get { return this.palleteAlignment; }
			set {
				this.palleteAlignment = value;
				this.NeedsLayoutChildren = true;
			}
		}

		protected int ItemCount { get { return paletteGrid.transform.childCount; ; } }

		private int ColumnCount { get { return paletteGrid.GetComponent<GridLayoutGroup>().constraintCount; ; } }

		public bool BlockEscape { get { return paletteGrid.Active; } }

		protected override void Initialize() {
			base.Initialize();

			paletteGrid = Create<UIView>(transform);

			paletteGrid.BackgroundColor = Colors.White15;
			paletteGrid.SetCornerRadius(16);

			ContentSizeFitter fitter = paletteGrid.AddComponent<ContentSizeFitter>();
			fitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
			fitter.horizontalFit = ContentSizeFitter.FitMode.PreferredSize;

			paletteLayout = paletteGrid.AddComponent<GridLayoutGroup>();
			paletteLayout.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
			// Starts at five columns; Set lowers this when fewer items are given.
			paletteLayout.constraintCount = maxColumnCount;
			paletteLayout.cellSize = new Vector2(50, 50);
			paletteLayout.spacing = new Vector2(10, 10);
			paletteLayout.padding = new RectOffset(10, 10, 10, 10);

			paletteGrid.Active = false;

			// Reading Item here creates it, so a subclass's lazy Item getter must work during
			// Initialize.
			Item.ButtonComponent.onClick.AddListener(PickerClicked);

			this.BackgroundColor = Colors.Clear;
		}

		protected override void Update() {
			base.Update();

			this.HideOnOutsideClick();
		}

		public void PickerClicked() {
			paletteGrid.Active = !paletteGrid.Active;

			if(paletteGrid.Active) {
				// Sets the palette's z to 1000 less than the parent's and leaves x and y
				// unchanged.
				paletteGrid.RectTransform.localPosition = new Vector3(paletteGrid.RectTransform.localPosition.x,
					paletteGrid.RectTransform.localPosition.y, this.Parent.localPosition.z - 1000);
			}
			else {
				EventSystem.current?.SetSelectedGameObject(Item.gameObject);
			}

			this.StartCoroutine(this.SetLayoutInCoroutine());
		}

		private IEnumerator SetLayoutInCoroutine() {
			yield return null;
			this.NeedsLayoutChildren = true;

			if(paletteGrid.Active) {
				this.SetupNavigation();
			}
		}

		protected virtual void SetupNavigation() {
			// Neighbours follow row-major child order: left and right are the previous and next
			// child, even across row ends, and up and down step by ColumnCount, so with 5 columns
			// the left neighbour of index 5 is index 4.
			for(int i = 0; i < paletteGrid.transform.childCount; i++) {
				UIPickerItem<T> item = this.GetPickerItem(i);
				UIPickerItem<T> left = this.GetPickerItemLeft(i);
				UIPickerItem<T> right = this.GetPickerItemRight(i);
				UIPickerItem<T> top = this.GetPickerItemAbove(i);
				UIPickerItem<T> bottom = this.GetPickerItemBelow(i);

				UnityEngine.UI.Navigation nav = item.ButtonComponent.navigation;
				nav.mode = UnityEngine.UI.Navigation.Mode.Explicit;

				nav.selectOnLeft = left != null ? left.ButtonComponent : null;
				nav.selectOnRight = right != null ? right.ButtonComponent : null;
				nav.selectOnUp = top != null ? top.ButtonComponent : null;
				nav.selectOnDown = bottom != null ? bottom.ButtonComponent : null;

				item.ButtonComponent.navigation = nav;
			}

			EventSystem.current?.SetSelectedGameObject(this.GetPickerItem(GetSelectedItemIndex()).gameObject);
		}

		protected abstract int GetSelectedItemIndex();

		private UIPickerItem<T> GetPickerItemLeft(int currentItemIndex) {
			if(currentItemIndex != 0) {
				return this.GetPickerItem(currentItemIndex - 1);
			}

			return null;
		}

		private UIPickerItem<T> GetPickerItemRight(int currentItemIndex) {
			if(currentItemIndex < ItemCount - 1) {
				return GetPickerItem(currentItemIndex + 1);
			}

			return null;
		}

		private UIPickerItem<T> GetPickerItemAbove(int currentItemIndex) {
			if(currentItemIndex >= ColumnCount) {
				// For example, with 5 columns index 7 goes up to index 2; items in the first row
				// get no upward neighbour.
				return GetPickerItem(Math.Max(currentItemIndex - ColumnCount, 0));
			}

			return null;
		}

		private UIPickerItem<T> GetPickerItemBelow(int currentItemIndex) {
			// Clamps to the last item, so with 7 items and 5 columns index 3 goes down to 6, and
			// every last-row item points at the final item, which for that item is itself.
			return GetPickerItem(Math.Min(currentItemIndex + ColumnCount, ItemCount - 1));
		}

		protected UIPickerItem<T> GetPickerItem(int index) {
			return paletteGrid.transform.GetChild(index).GetComponent<UIPickerItem<T>>();
		}

		private void HideOnOutsideClick() {
			if(!paletteGrid.Active) {
				return;
			}

			// Runs every frame while the palette is open; a held left button outside both the
			// palette and Item closes it.
			if(Input.GetMouseButton(0) && !RectTransformUtility.RectangleContainsScreenPoint(paletteGrid.RectTransform, Input.mousePosition, Camera.main)
				&& !RectTransformUtility.RectangleContainsScreenPoint(Item.transform as RectTransform, Input.mousePosition, Camera.main)) {
				this.paletteGrid.Active = false;
			}
		}

		public virtual void Set(T currentSelectedItem, params T[] allItems) {
			// Fewer than five items shrink the column count to the item count, so two items form
			// one row of two; five or more keep the current count.
			if(allItems.Length < maxColumnCount) {
				this.paletteLayout.constraintCount = allItems.Length;
			}
		}

		public abstract void SetItem(T item);

		protected void ItemSelected(T item) {
			// The palette is open whenever a palette item is clicked, so this toggle closes it
			// before the new value is shown and reported.
			this.PickerClicked();

			this.SetItem(item);

			this.ItemChangedAction?.Invoke(item);
		}

		protected override void LayoutChildren() {
			base.LayoutChildren();

			this.Size = Item.Size;

			Item.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0, 0, 0, 0);

			switch(this.palleteAlignment) {
				case PaletteAlignmentEnum.TopCenter:
					this.paletteGrid.CenterY = Item.CenterY;
					this.paletteGrid.Right = Item.Left - 10;
					break;

				case PaletteAlignmentEnum.TopRight:
					this.paletteGrid.Top = Item.Bottom + 10;
					this.paletteGrid.Left = Item.Left - 10;
					break;

				default:
					throw new Exception("not implemented");
			}
		}

		public void OnEscape() {
			if(paletteGrid.Active) {
				paletteGrid.Active = false;
				EventSystem.current?.SetSelectedGameObject(Item.gameObject);
			};
		}
	}
}
