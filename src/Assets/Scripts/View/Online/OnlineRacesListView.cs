/*
 * A list view for events, paired with a controller component added in Awake. The controller
 * exposes the EventData list held by the view's EventsDataSource, reloads the view on each
 * assignment and reports row selection through OnlineRaceSelectionChanged. Data casts DataSource,
 * so the view needs an EventsDataSource before Data is used.
 */
using PeldaRia.UI.ListView;
using PeldaRia.UI.Controller;
using Sydenor.UI.Factories;
using Sydenor.Backend.Event;

namespace Sydenor.UI.Dashboard.Event
{
    public class OnlineRacesListView : UIListView
    {
        public OnlineRacesListViewController Controller { get; private set; }
    
        protected override void Awake()
        {
            base.Awake();
            Controller = this.AddComponent<OnlineRacesListViewController>();
        }
    
        protected override void Initialize()
        {
            base.Initialize();
            SetScrollbarThickness(6f);
            ScrollViewFactory.SetStyle(this);
        }
    }
    
    public class OnlineRacesListViewController : ViewController
    {
        public System.Collections.Generic.List<EventData> Data
        {
            get => ((EventsDataSource) view.DataSource).Data;
            set {
                ((EventsDataSource) view.DataSource).Data = value;
                view.ReloadData();
            }
        }

        public System.Action<EventData> OnlineRaceSelectionChanged { get; set; }

        private OnlineRacesListView view;
    
        protected override void Awake()
        {
            base.Awake();
            view = GetComponent<OnlineRacesListView>();
            // The selected row index is read straight from Data. After the callback runs, the
            // visible rows are redrawn so that any selection state the callback changed shows up.
            view.OnItemSelected.AddListener((h, r) => {
                var onlineRace = Data[r];
                OnlineRaceSelectionChanged?.Invoke(onlineRace);
                view.UpdateVisibleItems();
            });
        }
    
        public void AddItem(EventData onlineRace)
        {
            Data.Add(onlineRace);
            // Assigning Data to itself runs the setter, which reloads the view; adding to the list
            // alone would not redraw it.
            Data = Data;
        }
    
        public void RemoveItem(EventData onlineRace)
        {
            Data.Remove(onlineRace);
            // List.Remove drops only the first equal entry and does nothing if there is none, but
            // the view is reloaded either way.
            Data = Data;
        }
    }
}
