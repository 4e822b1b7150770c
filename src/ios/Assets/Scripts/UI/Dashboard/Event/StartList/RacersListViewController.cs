/*
 * Feeds a RacersListView with riders: SetItems installs a fresh RacersDataSource carrying the
 * current leader id and external flag, copies the riders in, reloads, and asks the view to restore
 * its selection.
 */
using System.Collections.Generic;
using Sydenor.Backend.Event;
using PeldaRia.UI.Controller;

namespace Sydenor.UI.Dashboard.Event.StartList
{
	public class RacersListViewController : ViewController
	{
		public const int PageSize = 10;
		
		RacersListView view;
		public int GroupRideLeaderId { get; set; } = -1;
		
		public bool IsExternal { get; set; } = false;
		
		/// <summary>
		/// Proxies the current data source's list; it is valid only once view.DataSource is a
		/// RacersDataSource, as SetItems ensures.
		/// </summary>
		public List<EventRiderData> Data
		{
			get => ((RacersDataSource) view.DataSource).Data;
			set => ((RacersDataSource) view.DataSource).Data = value;
		}
		
		protected override void Awake()
		{
			base.Awake();
			view = GetComponent<RacersListView>();
		}

		public void SetItems(IEnumerable<EventRiderData> racers)
		{
			// A new source picks up GroupRideLeaderId and IsExternal, so those must be set before
			// calling SetItems.
			view.DataSource = new RacersDataSource(GroupRideLeaderId, IsExternal);
			Data.Clear();
			Data.AddRange(racers);
			view.ReloadData();
			// The reselect runs on the view's next Update, after reload.
			view.NeedReselectLastItem = true;
		}
	}
}
