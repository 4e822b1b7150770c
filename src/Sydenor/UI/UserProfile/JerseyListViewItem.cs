/*
 * Holds one list row of jersey buttons and lays them out side by side across the row, with Space
 * between them. JerseyListView adds, trims and fills the buttons; this class only parents and
 * positions them.
 */
using System.Collections.Generic;
using PeldaRia.UI;
using PeldaRia.UI.ListView;
using UnityEngine;

namespace Sydenor.UI.UserProfile
{
    public class JerseyListViewItem : UIListViewItem
    {
        private readonly List<JerseyButton> items = new List<JerseyButton>();

        public int Space { get; set; }

        public int Count => items.Count;

        public void Add(JerseyButton item)
        {
            // Parenting under the row keeps the button moving and recycling with it.
            item.Parent = transform;
            items.Add(item);
        }

        public void Remove(JerseyButton item)
        {
            // Only forgets the button; destroying it is left to the caller.
            items.Remove(item);
        }
        
        public JerseyButton Get(int index)
        {
            return items[index];
        }

        public JerseyButton GetLast()
        {
            // Returns null for an empty row instead of throwing.
            if (items.Count <= 0)
            {
                return null;
            }

            return items[items.Count - 1];
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            HorizontalLayout.LayoutGroup(items, new Rect(0, 0, Width, Height), Space);
        }
    }
}
