/*
 * Turns a pointer click or submit on this row into a selection in the nearest parent UIListView,
 * which then fires OnItemSelected with the row's section and row. This happens only while the
 * row's Selectable is active and interactable. AutoDestroy defaults to true, so the list recycles
 * or destroys the view once it scrolls out. The bottom separator line exists only after Separator
 * is first read.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace PeldaRia.UI.ListView
{
	public class UIListViewItem : UIView, IPointerClickHandler, ISubmitHandler
	{
		public static float DefaultSeparatorHeight = 1.0f;

		private UIView separator;
		public UIView Separator {
			get {
				if (separator == null) {
					separator = CreateSeparator(transform);
				}
				return separator;
			}
		}

		public virtual Selectable SelectableComponent { get; private set; }

		public string RecycleId { get; set; }
		public bool AutoDestroy { get; set; }

		public bool Interactable {
			get {
				return SelectableComponent.interactable;
			}

			set {
				SelectableComponent.interactable = value;
			}
		}

		protected override void Initialize ()
		{
			base.Initialize ();
			AutoDestroy = true;
			SelectableComponent = AddComponent<Selectable>();
		}

		protected override void LayoutChildren()
		{
			base.LayoutChildren();
			if (separator != null) {
				Separator.Width = Width;
				Separator.Layout(0.5f, 1, 0.5f, 1, 0, 0, 0, 0);
			}
		}

		public void OnPointerClick (PointerEventData eventData)
		{
			Select();
		}

		public void OnSubmit (BaseEventData eventData)
		{
			Select();
		}

		private void Select()
		{
			if (!SelectableComponent.IsActive() || !Interactable) {
				return;
            }

			UIListView listView = GetComponentInParent<UIListView>();
			if (listView != null) {
				ListViewPath path = listView.GetPath(this);
				// A sentinel path means the list is not tracking this view, so the view is not
				// selected.
				if (path != ListViewPath.MinValue && path != ListViewPath.MaxValue) {
					listView.SelectItem(path);
					listView.OnItemSelected.Invoke(path.section, path.row);
				}
			}
		}

		private UIView CreateSeparator(Transform parent)
		{
			var separator = Create<UIView>(parent);
			separator.name = "Separator";
			separator.BackgroundColor = Color.grey;
			separator.Height = DefaultSeparatorHeight;
			return separator;
		}
	}
}
