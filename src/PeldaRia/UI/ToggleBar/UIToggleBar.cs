using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace PeldaRia.UI.ToggleBar
{
    /// <summary>
    /// Row of items of which one is selected, like a segmented control.
    /// </summary>
    public class UIToggleBar : UIView, ISubmitHandler
    {
        [Serializable]
        public class ValueChangedEvent : UnityEvent<int> { }

        [Serializable]
        public class ItemAddedEvent : UnityEvent<UIToggleBarItem> { }

        private readonly List<UIToggleBarItem> items = new List<UIToggleBarItem>();
        private int selectedIndex;

        /// <summary>
        /// Called with the new index when the selection changes.
        /// </summary>
        public ValueChangedEvent OnValueChanged { get; } = new ValueChangedEvent();

        /// <summary>
        /// Called when an item has been added, to style it.
        /// </summary>
        public ItemAddedEvent OnItemAdded { get; } = new ItemAddedEvent();

        /// <summary>
        /// Gets the selectable used by the key navigation; submit selects the next item.
        /// </summary>
        public Selectable SelectableComponent { get; private set; }

        /// <summary>
        /// Gets or sets the horizontal inset of each item's content.
        /// </summary>
        public float Inset { get; set; }

        /// <summary>
        /// Gets the number of items.
        /// </summary>
        public int ItemCount
        {
            get { return items.Count; }
        }

        /// <summary>
        /// Gets or sets the index of the selected item.
        /// </summary>
        public int SelectedIndex
        {
            get
            {
                return selectedIndex;
            }

            set
            {
                if (selectedIndex == value)
                {
                    return;
                }

                selectedIndex = value;
                UpdateSelection();
                OnValueChanged.Invoke(value);
            }
        }

        /// <summary>
        /// Gets the item at the index.
        /// </summary>
        public UIToggleBarItem GetItem(int index)
        {
            return items[index];
        }

        /// <summary>
        /// Adds a text item for each text.
        /// </summary>
        public void AddTextItems(params string[] texts)
        {
            foreach (var text in texts)
            {
                var item = Create<UIToggleBarTextItem>(transform);
                item.Text = text;
                AddItem(item);
            }
        }

        /// <summary>
        /// Sets the width so that every item fits its content with the insets.
        /// </summary>
        public void SetPreferredWidth()
        {
            float itemWidth = 0;
            foreach (var item in items)
            {
                itemWidth = Mathf.Max(itemWidth, item.ContentWidth + 2 * Inset);
            }

            Width = itemWidth * items.Count;
            NeedsLayoutChildren = true;
        }

        public void OnSubmit(BaseEventData eventData)
        {
            if (items.Count > 0)
            {
                SelectedIndex = (SelectedIndex + 1) % items.Count;
            }
        }

        protected override void Initialize()
        {
            base.Initialize();
            SelectableComponent = AddComponent<Selectable>();
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            if (items.Count == 0)
            {
                return;
            }

            float itemWidth = Width / items.Count;
            for (int i = 0; i < items.Count; i++)
            {
                items[i].Size = new Vector2(itemWidth, Height);
                items[i].Position = new Vector2(i * itemWidth, 0);
                items[i].NeedsLayoutChildren = true;
            }
        }

        private void AddItem(UIToggleBarItem item)
        {
            items.Add(item);
            item.ButtonComponent.onClick.AddListener(() => SelectedIndex = items.IndexOf(item));
            item.Selected = items.Count - 1 == selectedIndex;
            OnItemAdded.Invoke(item);
            NeedsLayoutChildren = true;
        }

        private void UpdateSelection()
        {
            for (int i = 0; i < items.Count; i++)
            {
                items[i].Selected = i == selectedIndex;
            }
        }
    }
}
