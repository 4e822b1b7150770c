/*
 * A dropdown control built on a button. Clicking it opens a scroll view of toggle items, together
 * with a transparent blocker button that closes the list when clicked. While open, both are moved
 * under the nearest UIScreen (or the dropdown's own parent) and raised to the end of the sibling
 * order. On close they move back under the dropdown. Every item's change event funnels into
 * OnItemValueChanged, which keeps exactly one item on, closes the list, copies the chosen text to
 * the button label and raises OnValueChanged. Layout puts the list just below the button, or above
 * it when it would run past the bottom of its parent.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

using PeldaRia;
using PeldaRia.UI.Events;

namespace PeldaRia.UI.Dropdown
{
    public class UIDropdown : UIButton, IEscapeHandler
    {
        /// <summary>
        /// Used both as the row height of each item and as the dropdown's default height.
        /// </summary>
        public const float DefaultItemHeight = 30;
        /// <summary>
        /// Gap between the button's edge and the list, below it or above it when flipped.
        /// </summary>
        public const float DefaultItemsViewInset = 2;

        /// <summary>
        /// Raised with the new SelectedIndex only when an item is switched on, not when the
        /// selected item is clicked again.
        /// </summary>
        public DropdownEvent OnValueChanged = new DropdownEvent();
        /// <summary>
        /// Raised after each item is created, named and registered, so listeners can adjust it
        /// before the next layout pass.
        /// </summary>
        public UIDropdownItem.DropdownItemEvent OnItemAdded = new UIDropdownItem.DropdownItemEvent();

        private readonly List<UIDropdownItem> items = new List<UIDropdownItem>();
        private UIImage border;

        /// <summary>
        /// While open it is sized to its parent, so a click anywhere outside the list lands on it
        /// and calls HideItems.
        /// </summary>
        private UIButton blockerButton;

        public UIScrollView ItemsView { get; protected set; }
        public int ItemCount { get { return items.Count; } }
        /// <summary>
        /// The getter returns the first item whose toggle is on, or -1 when none is. The setter
        /// goes through the toggle, so its change event reaches OnItemValueChanged, which switches
        /// the others off, closes the list, updates the label and raises OnValueChanged. An
        /// out-of-range index throws from the List indexer.
        /// </summary>
        public int SelectedIndex
        {
            get { return items.FindIndex(x => x.IsOn); }
            set { items[value].IsOn = true; }
        }
        /// <summary>
        /// Setting uses SetIsOnWithoutNotify, so no item event fires: other items keep their state,
        /// the label text is not updated and OnValueChanged is not raised.
        /// </summary>
        public int SelectedIndexWithoutNotify
        {
            get { return items.FindIndex(x => x.IsOn); }
            set { items[value].ToggleComponent.SetIsOnWithoutNotify(true); }
        }
        public float MaxHeight { get; set; }
        public float ItemHeight { get; set; }

        /// <summary>
        /// True while the item list is shown, so the dropdown claims escape handling only while
        /// open.
        /// </summary>
        public bool BlockEscape
        {
            get { return !ItemsView.Hidden; }
        }

        /// <summary>
        /// Does nothing when the list is already open or there are no items to show.
        /// </summary>
        public void ShowItems()
        {
            if (!ItemsView.Hidden)
            {
                return;
            }

            if (items.Count == 0)
            {
                return;
            }

            ItemsView.Hidden = false;
            blockerButton.Hidden = false;

            // Parenting to the screen lets the blocker, sized to ParentSize in LayoutChildren,
            // cover the whole screen instead of just the dropdown's container.
            UIScreen screen = GetComponentInParent<UIScreen>();
            if (screen != null)
            {
                ItemsView.Parent = screen.transform;
                blockerButton.Parent = screen.transform;
            }
            else
            {
                ItemsView.Parent = Parent;
                blockerButton.Parent = Parent;
            }

            // The blocker is raised first and the list second, so the list ends up above the
            // blocker and still gets clicks while the blocker covers everything else.
            blockerButton.SetAsLastSibling();
            ItemsView.SetAsLastSibling();
            // Positioning happens in the next layout pass, where LayoutItemsView and the blocker
            // sizing run because both are now visible.
            NeedsLayoutChildren = true;

            // add support of button navigation
            for (int i = 0; i < items.Count; ++i)
            {
                UIDropdownItem curItem = items[i];
                UIDropdownItem prevItem = i > 0 ? items[i - 1] : null;
                UIDropdownItem nextItem = i < ItemCount - 1 ? items[i + 1] : null;

                Navigation nav = curItem.ToggleComponent.navigation;
                nav.mode = Navigation.Mode.Explicit;
                nav.selectOnUp = prevItem != null ? prevItem.ToggleComponent : null;
                nav.selectOnDown = nextItem != null ? nextItem.ToggleComponent : null;
                curItem.ToggleComponent.navigation = nav;
            }

            if (items.Count > 0)
            {
                // Focus starts on the selected item, or on the first item when none is selected.
                UIDropdownItem UIDropdownItem = items.Find(x => x.IsOn);
                if (UIDropdownItem == null)
                {
                    UIDropdownItem = items[0];
                }
                EventSystem.current?.SetSelectedGameObject(UIDropdownItem.gameObject);
            }
        }

        /// <summary>
        /// Does nothing when already closed. Otherwise selection returns to the dropdown itself and
        /// both views move back under it until the next ShowItems.
        /// </summary>
        public void HideItems()
        {
            if (ItemsView.Hidden)
            {
                return;
            }
            ItemsView.Hidden = true;
            blockerButton.Hidden = true;

            EventSystem.current?.SetSelectedGameObject(gameObject);
            ItemsView.Parent = transform;
            blockerButton.Parent = transform;
        }

        public void AddItem(string text)
        {
            // Items are parented into the scroll view's content and named by their 1-based
            // position, so the third item becomes "Item 3".
            UIDropdownItem item = Create<UIDropdownItem>(ItemsView.Content.transform, "Item " + (ItemCount + 1));
            item.Text = text;
	    item.OnValueChanged.AddListener(OnItemValueChanged);

            items.Add(item);

            OnItemAdded.Invoke(item);

            NeedsLayoutChildren = true;
        }

	/// <summary>
	/// Adds the texts in order through AddItem, so OnItemAdded fires once per text.
	/// </summary>
	public void AddItems(params string[] texts)
	{
		foreach (string text in texts)
		{
			AddItem(text);
		}
	}

	/// <summary>
	/// Replaces the whole list; the selection is lost because the new items start off.
	/// </summary>
	public void SetItems(params string[] texts)
	{
		ClearItems();
		AddItems(texts);
	}

        /// <summary>
        /// Destroy is deferred by Unity until the end of the frame, but the list is cleared at
        /// once, so ItemCount is 0 immediately after the call.
        /// </summary>
        public void ClearItems()
        {
            foreach (UIDropdownItem item in items)
            {
                Destroy(item.gameObject);
            }
            items.Clear();
        }

        public UIDropdownItem GetItem(int index)
        {
            return items[index];
        }

        /// <summary>
        /// Builds the list view and blocker once as hidden children. With both scrollbars removed,
        /// zero elasticity and clamped movement, the content scrolls without bars and without
        /// overshooting its edges.
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize();

            BackgroundColor = Color.white;

            OnClick.AddListener(OnClicked);

            Label.Alignment = TextAnchor.MiddleLeft;
            Label.HorizontalOverflow = HorizontalWrapMode.Wrap;
            Label.VerticalOverflow = VerticalWrapMode.Truncate;

            ItemsView = Create<UIScrollView>(transform, "ItemsView");
            Destroy(ItemsView.VerticalScrollBar.gameObject);
            Destroy(ItemsView.HorizontalScrollBar.gameObject);
            ItemsView.Elasticity = 0;
            ItemsView.MovementType = ScrollRect.MovementType.Clamped;
            ItemsView.Hidden = true;

            blockerButton = Create<UIButton>(transform, "blockerButton");
            blockerButton.BackgroundColor = Color.clear;
            blockerButton.OnClick.AddListener(HideItems);
            blockerButton.Hidden = true;

            // These insets set the label's left offset and trimmed width in LayoutChildren.
            LeftInset = 15;
            RightInset = 15;

            // setup defalut size
            ItemHeight = UIDropdown.DefaultItemHeight;
            // The default size is 160 by 30.
            Size = new Vector2(160, UIDropdown.DefaultItemHeight);
        }

        /// <summary>
        /// The label spans the width minus both insets and is vertically centred at the left inset.
        /// An image, if present, is right-aligned at the right inset.
        /// </summary>
        protected override void LayoutChildren()
        {
            NeedsLayoutChildren = false;

            Label.TrimSize();
            Label.Width = Width - (LeftInset + RightInset);
            Label.Layout(0, 0.5f, 0, 0.5f, LeftInset, 0, 0, 0);

            if (HasImage)
            {
                Image.Layout(1, 0.5f, 1, 0.5f, 0, 0, RightInset, 0);
            }

            // layout all components
            if (!ItemsView.Hidden)
            {
                LayoutItemsView();
            }
            if (!blockerButton.Hidden)
            {
                // Fills its parent, which is the screen when ShowItems found one.
                blockerButton.Position = new Vector2(0, 0);
                blockerButton.Size = blockerButton.ParentSize;
            }
        }

        /// <summary>
        /// The view height is ItemCount × ItemHeight, capped by MaxHeight unless MaxHeight is 0.
        /// The content keeps the full height so the excess scrolls. For example, 10 items × 30 =
        /// 300 with MaxHeight 200 gives a 200-high view and 300-high content.
        /// </summary>
        private void SetItemsViewSize()
        {
            ItemsView.Width = Width;
            float height = ItemCount * ItemHeight;
            if (MaxHeight == 0 || height <= MaxHeight)
            {
                ItemsView.Height = height;
            }
            else
            {
                ItemsView.Height = MaxHeight;
            }
            ItemsView.Content.Height = height;
            ItemsView.Viewport.Size = ItemsView.Size;
        }

        protected void LayoutItemsView()
        {
            SetItemsViewSize();
            for (int i = 0; i < ItemCount; ++i)
            {
                UIDropdownItem item = items[i];
                item.Width = ItemsView.Width;
                item.Height = ItemHeight;
                // Rows stack downward at y = 0, 30, 60 … for the default height.
                item.Position = new Vector2(0, i * ItemHeight);
            }
            UIRect parentRect = ItemsView.ParentRect;
            // The dropdown's position in the list's parent space; zero is used when it can't be
            // resolved.
            if (!TryGetPositionInParent(parentRect, out Vector2 parentPosition))
            {
                parentPosition = Vector2.zero;
            }
            // The list is centred on the dropdown with its top just below the button. A dropdown
            // at y 100 and 30 high gives Top = 132.
            ItemsView.CenterX = parentPosition.x + 0.5f * Width;
            ItemsView.Top = parentPosition.y + Height + UIDropdown.DefaultItemsViewInset;

            // check for out of view
            if (ItemsView.CenterY > 0.5f * parentRect.Height && ItemsView.Bottom > parentRect.Height)
            {
                ItemsView.Bottom = parentPosition.y - UIDropdown.DefaultItemsViewInset;
            }
        }

        protected void OnClicked()
        {
            if (ItemsView.Hidden)
            {
                ShowItems();
            }
            else
            {
                HideItems();
            }
        }

        public void OnEscape()
        {
            HideItems();
        }

        /// <summary>
        /// Listeners are detached first, so setting IsOn on other items here doesn't re-enter this
        /// method. An item switched on turns all others off. An item switched off is turned back on
        /// if nothing else is selected, so clicking the selected item leaves it selected.
        /// </summary>
        protected void OnItemValueChanged(UIDropdownItem item)
        {
            foreach (UIDropdownItem it in items)
            {
                it.OnValueChanged.RemoveListener(OnItemValueChanged);
            }

            bool isChanged = false;
            if (item.IsOn)
            {
                foreach (UIDropdownItem it in items)
                {
                    it.IsOn = false;
                }
                item.IsOn = true;
                isChanged = true;
            }
            else if (SelectedIndex == -1)
            {
                item.IsOn = true;
            }
            foreach (UIDropdownItem it in items)
            {
                it.OnValueChanged.AddListener(OnItemValueChanged);
            }

            // Closes the list after every item change, including the re-selection case.
            HideItems();

            Text = items[SelectedIndex].Text;

            if (isChanged)
            {
                OnValueChanged.Invoke(SelectedIndex);
            }
        }

        /// <summary>
        /// The preferred content width is the label's width, or 0 when the button has no label.
        /// </summary>
        protected override float GetContentWidth()
        {
            if (!HasLabel)
            {
                return 0;
            }

            return Label.Width;
        }

        /// <summary>
        /// Carries the newly selected index.
        /// </summary>
        public class DropdownEvent : UnityEvent<int>
        {
        }
    }
}
