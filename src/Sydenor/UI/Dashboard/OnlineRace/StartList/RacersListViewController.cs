/*
 * Component that RacersListView adds to itself and that holds the list's data source. In Start it
 * creates a RacersDataSource, and Data reads and writes that source's list, so Data and SetItems
 * can only be used after Start. SetItems replaces the list contents in place, reloads the view and
 * flags it to restore the previous selection.
 */
using System.Collections.Generic;
using Sydenor.Backend.Event;
using Sydenor.Backend.User.Settings;
using PeldaRia.UI.Controller;

namespace Sydenor.UI.Dashboard.OnlineRace.StartList
{
	public class RacersListViewController : ViewController
	{
		public const int PageSize = 10;
		
		private RacersListView view;
		
		public PowerUnit PowerUnit { get; private set; }
		
		public List<EventRiderData> Data
		{
			get
			{ 
				return ((RacersDataSource)view.DataSource).Data;
			}
			set
			{
				((RacersDataSource)view.DataSource).Data = value;
			}
		}

		protected override void Awake()
		{
			base.Awake();
			view = GetComponent<RacersListView>();
		}

		protected override void Start()
		{
			base.Start();
			var testRacingDataSource = new RacersDataSource(PowerUnit);
			view.DataSource = testRacingDataSource;
		}
		
		public void SetItems(IEnumerable<EventRiderData> racers)
		{
			// Clears and refills the existing list instead of replacing it, so the data source
			// keeps the same list instance.
			Data.Clear();
			Data.AddRange(racers);
			view.ReloadData();
			view.NeedReselectLastItem = true;
		}
	}
}
