/*
 * Shows the filtered jerseys as a scrolling grid with three buttons per list row, and acts as its
 * own list data source. UpdateView copies the incoming jerseys and reloads the list. The list then
 * calls GetRowCount and GetItem, which fills or recycles a row item and maps each shown jersey id
 * to the button showing it. That map lets SetJerseyViewActive highlight the selected jersey, and
 * activeJerseyId lets rows built later pick up the same highlight. Clicks go out through
 * JerseySelected with the jersey id, and ItemsAdded fires whenever the id map grows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.AR;
using Sydenor.UI.Common;
using PeldaRia.UI;
using PeldaRia.UI.ListView;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.UserProfile
{
    public class JerseyListView : UIListView, IListViewDataSource
    {
        public const int JerseyViewWidth = 100;
        public const int JerseyViewHeight = 140;

        /// <summary>
        /// Every row item shares this recycle id, so any recycled row can be reused for any row
        /// index.
        /// </summary>
        private const string ItemRecycleId = "RecycleId";
        
        private const int HorizontalSpacing = 40;
        private const int VerticalSpacing = 30;
        private const int ColumnCount = 3;

        /// <summary>
        /// Maps jersey id to the button currently showing it. A button sits under at most one id,
        /// because GetItem clears its old entries before adding the new one.
        /// </summary>
        private readonly Dictionary<int, JerseyButton> jerseysViews = new Dictionary<int, JerseyButton>();
        
        private List<ARJerseyData> jerseys;
        private UIWaitingIndicatorView waitingIndicatorView;
        /// <summary>
        /// Size of jerseysViews after the previous GetItem, used to detect when new buttons have
        /// been mapped.
        /// </summary>
        private int itemCount = 0;
        /// <summary>
        /// Null until a jersey is made active; comparing null with an int id gives false, so no
        /// button is highlighted.
        /// </summary>
        private int? activeJerseyId;

        public Action<int> JerseySelected { get; set; } 
        public Action ItemsAdded { get; set; }
        public JerseyListViewController Controller { get; private set; }

        protected override void Awake()
        {
            base.Awake();
            // The controller loads and filters the jerseys and pushes them back through UpdateView
            // and ShowWaitingIndicator.
            Controller = this.AddComponent<JerseyListViewController>();
        }
        
        protected override void Initialize()
        {
            base.Initialize();

            DataSource = this;
            ListViewFactory.SetStyle(this);
            
            waitingIndicatorView = Create<UIWaitingIndicatorView>(transform);
            waitingIndicatorView.SetTarget(this);
        }

        public void ShowWaitingIndicator(bool show)
        {
            if (show)
            {
                waitingIndicatorView.Show();
            }
            else
            {
                waitingIndicatorView.Hide();
            }
        }
        
        public void UpdateView(IEnumerable<ARJerseyData> jerseys)
        {
            if (jerseys != null)
            {
                // A copy is taken so later changes to the caller's sequence cannot shift the
                // offsets that GetItem indexes into.
                this.jerseys = new List<ARJerseyData>(jerseys);
            }
            else
            {
                // Null yields zero rows through GetRowCount.
                this.jerseys = null;
            }
            
            ReloadData();
        }

        public UIRect GetHeader(UIListView listView, int section, out bool autoDestroy)
        {
            autoDestroy = true;
            return null;
        }

        public float GetHeaderHeight(UIListView listView, int section)
        {
            return 0;
        }

        public UIListViewItem GetItem(UIListView listView, int section, int row)
        {
            JerseyListViewItem item = GetRecycledItem(ItemRecycleId) as JerseyListViewItem;
            if (item == null)
            {
                item = Create<JerseyListViewItem>();
                item.RecycleId = ItemRecycleId;
                item.AutoDestroy = true;
                item.Space = HorizontalSpacing;
            }

            // A recycled or new item is topped up or trimmed to exactly ColumnCount buttons before
            // being filled, so item.Get(i) below stays in range.
            while (item.Count < ColumnCount)
            {
                JerseyButton jersey = Create<JerseyButton>();
                jersey.Size = new Vector2(JerseyViewWidth, JerseyViewHeight);
                
                item.Add(jersey);
                item.NeedsLayoutChildren = true;
            }
            
            while (item.Count > ColumnCount)
            {
                JerseyButton jersey = item.GetLast();
                Destroy(jersey.gameObject);
                
                // Remove only drops the button from the item's list; its game object is destroyed
                // just above.
                item.Remove(jersey);
                item.NeedsLayoutChildren = true;
            }
            
            for (int i = 0; i < ColumnCount; ++i)
            {
                // Worked example: with 7 jerseys, row 2 gives offsets 6, 7 and 8. Only 6 is in
                // range, so the last two buttons are hidden and unmapped.
                int offset = row * ColumnCount + i;
                
                JerseyButton jersey = item.Get(i);
                
                if (offset < jerseys.Count)
                {
                    jersey.Hidden = false;
                    
                    // Listeners are cleared first because a recycled button still carries the
                    // handler for the jersey it showed before.
                    jersey.GetComponent<Button>().onClick.RemoveAllListeners();
                    // The lambda captures offset and reads jerseys at click time, so it indexes
                    // whatever list is set when the click happens.
                    jersey.GetComponent<Button>().onClick.AddListener(() => JerseySelected?.Invoke(jerseys[offset].Id));
                    
                    jersey.Set(jerseys[offset].ImageUrl, jerseys[offset].Name);
                    // Drops any id still pointing at this reused button, so a stale id cannot
                    // highlight a button that now shows another jersey.
                    RemoveJerseyView(jersey);
                    jerseysViews[jerseys[offset].Id] = jersey;
                    jersey.SetActiveJersey(jerseys[offset].Id == activeJerseyId);
                }
                else
                {
                    RemoveJerseyView(jersey);
                    jersey.SetActiveJersey(false);
                    jersey.Hidden = true;
                }
            }

            // Fires only when the map grew, letting the screen re-apply the active jersey to newly
            // built buttons; an equal or smaller count does not fire.
            if (itemCount < jerseysViews.Count)
            {
                ItemsAdded?.Invoke();
            }
            itemCount = jerseysViews.Count;

            return item;
        }

        public int GetColumnCount()
        {
            return ColumnCount;
        }

        public float GetItemHeight(UIListView listView, int section, int row)
        {
            // Each row is 170 tall: the 140 button height plus 30 spacing.
            return JerseyViewHeight + VerticalSpacing;
        }

        public int GetRowCount(UIListView listView, int section)
        {
            if (jerseys == null)
            {
                return 0;
            }
            
            // Rounds up so a partial last row still shows. For example, 7 jerseys / 3 = 2.33,
            // which becomes 3 rows; 0 jerseys gives 0 rows.
            return (int) Math.Ceiling(jerseys.Count / (float) ColumnCount);
        }

        public int GetSectionCount(UIListView listView)
        {
            return 1;
        }

        public void UpdateItem(UIListView listView, int section, int row)
        {
        }

        public void SetJerseyViewActive(int id)
        {
            // Stored before highlighting so that rows built later in GetItem highlight this id
            // too.
            activeJerseyId = id;
            SetAllJerseyViewsNotActive();
            // The id may not be mapped yet if its row has not been built; GetItem then applies the
            // highlight through activeJerseyId.
            if (jerseysViews.ContainsKey(id))
            {
                jerseysViews[id].SetActiveJersey(true);
            }
        }

        private void RemoveJerseyView(JerseyButton jersey)
        {
            var staleIds = jerseysViews.Where(pair => pair.Value == jersey).Select(pair => pair.Key).ToList();
            foreach (var staleId in staleIds)
            {
                jerseysViews.Remove(staleId);
            }
        }

        private void SetAllJerseyViewsNotActive()
        {
            foreach (var jersey in jerseysViews)
            {
                jersey.Value.SetActiveJersey(false);
            }
        }
    }
}
