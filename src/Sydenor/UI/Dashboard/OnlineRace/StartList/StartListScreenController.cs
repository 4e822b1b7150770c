/*
 * Loads one online race's details and turns its racer list into what the start list shows. Start
 * begins a load, and Update starts another when more than 300 seconds have passed since the last
 * attempt. The sort field, direction and name filter are kept here. Each setter, and each
 * successful load, runs UpdateRacerList on the cached race: it copies the racers, sorts, filters,
 * and passes the result to the list controller, which then restores the selection.
 */
using Sydenor.Backend.Event;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using Sydenor.Backend.OnlineRace;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Settings;
using Sydenor.UI.Common.Screens;
using PeldaRia.Utils.Clocks;

namespace Sydenor.UI.Dashboard.OnlineRace.StartList
{
	public class StartListScreenController : BaseScreenController
	{
		public enum RacersOrderDirection
		{
			Ascending,
			Descending
		}

		public enum RacersOrderType
		{
			Name,
			Ftp
		}

		/// <summary>
		/// In seconds, compared with Clock.SecondsSince.
		/// </summary>
		private const float AutoRefreshInterval = 300f;

		/// <summary>
		/// Default values Name and Ascending match the filter bar's first highlight.
		/// </summary>
		private RacersOrderType orderType;

		private RacersOrderDirection orderDirection;

		private TimeSpan lastLoadDataAttempt;

		private string userNameFilter = string.Empty;

		private StartListScreenBase screen;

		private EventData onlineRace;

		private OnlineRaceManager onlineRaceManager;
		
		public int RaceId { get; set; }
		
		public RacersListViewController RacersListViewController { get; set; }
		
		public SportProfile CurrentSportProfile { get; private set; }

		protected override void Awake()
		{
			base.Awake();
			onlineRaceManager = IoC.Get<OnlineRaceManager>();
			screen = GetComponent<StartListScreenBase>();
			CurrentSportProfile = IoC.Get<IUserManager>().GetSettings().SelectedSportProfile;
		}

		protected override void Start()
		{
			base.Start();
			// Started without being awaited; the task runs on its own.
			_ = LoadData();
		}
		
		protected void Update()
		{
			if (Clock.SecondsSince(lastLoadDataAttempt) > AutoRefreshInterval)
			{
				_ = LoadData();
			}
		}

		public void Search(string userName)
		{
			userNameFilter = userName;
			UpdateRacerList();
		}

		public void SetOrderType(RacersOrderType orderType)
		{
			this.orderType = orderType;
			UpdateRacerList();
		}

		public void SetOrder(RacersOrderDirection order)
		{
			orderDirection = order;
			UpdateRacerList();
		}
		
		private async Task LoadData()
		{
			screen.ShowLoading(true);
			// The time is stamped before the await, so Update does not start another load while
			// this request is pending.
			lastLoadDataAttempt = Clock.Now;
			onlineRace = await onlineRaceManager.GetOnlineRaceDetailFromApi(RaceId, CurrentSportProfile, CancellationToken.None);
			// The component can be destroyed while the request is running; returning here avoids
			// touching the screen afterwards.
			if (IsDestroyed)
			{
				return;
			}
			if (onlineRace != null)
			{
				UpdateRacerList();
			}
			else
			{
				// A failed load leaves onlineRace null, so sorting and searching do nothing until
				// a later load succeeds, and the list keeps its last items.
				log.Error("Online race detail download failed");
			}
			screen.ShowLoading(false);
		}

		private void UpdateRacerList()
		{
			if (onlineRace == null)
			{
				return;
			}

			// Sorts a copy, so the race's own Racers order stays unchanged.
			var racerList = onlineRace.Racers.ToList();
			
			switch (orderType)
			{
				case RacersOrderType.Ftp:
					// Descending negates the comparison. For example, FTP 200 against 250 gives −1
					// ascending (200 first) and +1 descending (250 first).
					racerList.Sort((EventRiderData a, EventRiderData b) => (orderDirection == RacersOrderDirection.Ascending) ? a.Ftp.CompareTo(b.Ftp) : (-a.Ftp.CompareTo(b.Ftp)));
					break;
				case RacersOrderType.Name:
					racerList.Sort((EventRiderData a, EventRiderData b) => (orderDirection == RacersOrderDirection.Ascending) ? a.Name.CompareTo(b.Name) : (-a.Name.CompareTo(b.Name)));
					break;
			}

			// An empty or whitespace-only filter shows every racer.
			if (!string.IsNullOrWhiteSpace(userNameFilter))
			{
				// Runs after the sort, and Where keeps the sorted order. The match is a
				// case-insensitive substring test, so "ann" matches "Joanna".
				racerList = racerList.Where(a => a.Name.ToLower().Contains(userNameFilter.ToLower())).ToList();
			}

			RacersListViewController.SetItems(racerList);
		}
	}
}
