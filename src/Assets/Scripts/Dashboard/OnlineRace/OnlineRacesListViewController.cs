/*
 * Sits beside OnlineRacesListView and exposes its data source's race list as Data. Assigning Data
 * reloads the list. Selecting a row reports that race through OnlineRaceSelectionChanged and then
 * refreshes the visible rows. The view's DataSource must already be an OnlineRacesDataSource, or
 * the casts fail.
 */
using Sydenor.Backend.Event;
using System;
using System.Collections.Generic;
using Sydenor.Backend.OnlineRace;
using PeldaRia.UI.Controller;

namespace Sydenor.UI.Dashboard.OnlineRace
{
    public class OnlineRacesListViewController : ViewController
    {
        private OnlineRacesListView view;

        public Action<EventData> OnlineRaceSelectionChanged { get; set; }

        public List<EventData> Data
        {
            get => ((OnlineRacesDataSource)view.DataSource).Data;
            set
            {
                ((OnlineRacesDataSource)view.DataSource).Data = value;
                view.ReloadData();
            }
        }

        protected override void Awake()
        {
            base.Awake();
            view = GetComponent<OnlineRacesListView>();

            // The row index r indexes Data directly, since the list has one section. The visible
            // rows are redrawn after the callback so their colours can reflect the new selection.
            view.OnItemSelected.AddListener((_, r) =>
            {
                var data = Data[r];
                OnlineRaceSelectionChanged?.Invoke(data);
                
                view.UpdateVisibleItems();
            });
        }

        /// <summary>
        /// Adds to the live list, then reassigns it to itself only so the setter runs ReloadData.
        /// Duplicates are allowed.
        /// </summary>
        public void AddItem(EventData onlineRace)
        {
            Data.Add(onlineRace);
            Data = Data;
        }

        public void RemoveItem(EventData onlineRace)
        {
            // List.Remove drops only the first equal entry and does nothing if the race is absent;
            // the list reloads either way.
            Data.Remove(onlineRace);
            Data = Data;
        }
    }
}
