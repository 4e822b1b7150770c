/*
 * Supplies the rows of the activity list and keeps them in step with import and send progress. On
 * Start it loads every activity the manager reports as not imported into a local list, reloads the
 * view and raises ActivitiesUpdated. The list-view callbacks then read rows from that list, and
 * the two message handlers match rows by LocalId, patch or re-render a single row, and raise
 * ActivityUpdated. The activities list is shared state that a delete replaces wholesale, so row
 * indexes are only valid until the next reload.
 */
using System.Collections.Generic;
using Sydenor.Backend.Activity;
using Caliburn.Micro;
using PeldaRia.UI;
using PeldaRia.UI.Controller;
using PeldaRia.UI.ListView;
using System.Linq;

namespace Sydenor.UI.Menu.Activity
{
    public class ActivitiesListViewController: ViewController, IListViewDataSource,
        IHandle<ActivityImportRefreshedMessage>, IHandle<ActivitySendRefreshedMessage>
    {
        private ActivitiesListView view;
        private IActivityManager activityManager;
        /// <summary>
        /// Starts empty, so GetRowCount returns 0 if the view asks before Start has loaded data.
        /// </summary>
        private List<ActivityData> activities = new List<ActivityData>();
        private const string ListItemRecycleId = "ActivityView";

        protected override void Awake()
        {
            base.Awake();

            view = GetComponent<ActivitiesListView>();
            activityManager = IoC.Get<IActivityManager>();
        }
        protected override void Start()
        {
            base.Start();

            LoadActivities();
        }

        /// <summary>
        /// Replaces the whole list, so any row index taken earlier is stale afterwards; ReloadData
        /// follows so the view re-reads counts and rows.
        /// </summary>
        private void LoadActivities()
        {
            activities = activityManager.GetAllNotImported().ToList();
            view.ReloadData();
            view.ActivitiesUpdated?.Invoke(activities);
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
            if (listView.IsDestroyed())
                return null;

            // Only section 0 exists, so the row indexes the list directly.
            ActivityData activity = activities[row];

            var view = (ActivityView)listView.GetRecycledItem(ListItemRecycleId);
            if (view == null)
            {
                view = UIRect.Create<ActivityView>(listView.transform);
                view.RecycleId = ListItemRecycleId;
            }
            // Odd rows are transparent and even rows get Black25, e.g. row 0 is dark and row 1 is
            // clear.
            view.BackgroundColor = row % 2 == 1 ? Colors.Clear : Colors.Black25;
            // Listeners are cleared before adding because a recycled view still holds closures
            // bound to the activity it last showed; without this one click would act on several
            // activities.
            view.UploadAgainButton.OnClick.RemoveAllListeners();
            view.UploadAgainButton.OnClick.AddListener(() => activityManager.StartImport(activity));
            view.DeleteButton.OnClick.RemoveAllListeners();
            // Deleting reloads the full list so the row count and indexes match the manager again.
            view.DeleteButton.OnClick.AddListener(() => 
            {
                activityManager.DeleteActivity(activity);
                LoadActivities();
            });

            UpdateView(view, activity);

            return view;
        }
        public float GetItemHeight(UIListView listView, int section, int row)
        {
            return 80;
        }
        public int GetRowCount(UIListView listView, int section)
        {
            return activities.Count;
        }
        public int GetSectionCount(UIListView listView)
        {
            return 1;
        }
        public void UpdateItem(UIListView listView, int section, int row)
        {
            if (listView.IsDestroyed())
                return;

            ActivityView view = listView.GetVisibleItem(new ListViewPath(section, row)) as ActivityView;
            if (view == null)
                return;

            ActivityData activity = activities[row];

            UpdateView(view, activity);
        }

        private void UpdateView(ActivityView view, ActivityData activity)
        {
            if (view == null)
                return;

            view.SetName(activity.Name);
            view.SetDate(activity.StartTimeUtc);
            // State comes from the import record when one exists; otherwise an in-progress send
            // shows as Importing and anything else as Error.
            if (activity.Import != null)
            {
                view.SetImportState(activity.Import.State);
            }
            else
            {
                if (activityManager.IsSending(activity.LocalId))
                {
                    view.SetImportState(ActivityImportState.Importing);
                }
                else
                {
                    view.SetImportState(ActivityImportState.Error);
                }
            }
        }

        public void Handle(ActivityImportRefreshedMessage message)
        {
            // Messages whose LocalId is not in the current list are ignored.
            int index = activities.FindIndex((a) => a.LocalId == message.LocalId);
            if (index == -1)
            {
                return;
            }
            
            ActivityData activity = activities[index];
            // Stores the new import on the cached activity so UpdateView shows its state.
            activity.Import = message.Import;
            view.UpdateItem(new ListViewPath(0, index));
            
            view.ActivityUpdated?.Invoke(activity);
        }
        public void Handle(ActivitySendRefreshedMessage message)
        {
            int index = activities.FindIndex((a) => a.LocalId == message.LocalId);
            if (index == -1)
            {
                return;
            } 
            
            ActivityData activity = activities[index];
            // The data is not changed here; re-rendering makes UpdateView ask IsSending again.
            view.UpdateItem(new ListViewPath(0, index));
            
            view.ActivityUpdated?.Invoke(activity);
        }

    }
}
