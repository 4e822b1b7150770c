/*
 * Loads an event's participants and keeps the list view's contents filtered and sorted. Start
 * loads once, and Update reloads once more than 300 seconds have passed since the last attempt.
 * Each load fetches race or group ride details, toggles the screen's loading indicator and
 * rebuilds the list. Search, SetOrderType and SetOrder only change the stored filter state and
 * re-sort the cached event data, so they need no network call.
 */
using System;
using System.Threading.Tasks;
using Sydenor.Backend.Event;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Settings;
using Sydenor.UI.Common.Screens;
using PeldaRia.Utils.Clocks;
using Caliburn.Micro;
using System.Threading;
using System.Linq;

namespace Sydenor.UI.Dashboard.Event.StartList
{
    public class StartListScreenController : BaseScreenController
    {
        public int Id { get; set; }
        public EventType EventType { get; set; }
        public RacersListViewController RacersListViewController { get; set; }
        /// <summary>
        /// False until event details have loaded.
        /// </summary>
        public bool IsExternalEvent => eventDetail != null && eventDetail.IsExternal();

        /// <summary>
        /// Seconds between automatic reloads.
        /// </summary>
        private const float AutoRefreshInterval = 300f;
        private RacersOrderType orderType;
        private RacersOrderDirection orderDirection;
        private TimeSpan lastLoadDataAttempt;
        private StartListScreenBase screen;
        private EventData eventDetail;
        private EventManager eventManager;
        private string userNameFilter = string.Empty;

        protected override void Awake()
        {
            base.Awake();
            eventManager = IoC.Get<EventManager>();
            screen = GetComponent<StartListScreenBase>();
            CurrentSportProfile = IoC.Get<IUserManager>().GetSettings().SelectedSportProfile;
        }

        protected override void Start()
        {
            base.Start();
            LoadData();
        }

        protected void Update()
        {
            // The timestamp is taken when a load starts, so a slow or failed load is not retried
            // until 300 seconds after it began.
            if (Clock.SecondsSince(lastLoadDataAttempt) > AutoRefreshInterval)
            {
                LoadData();
            }
        }

        public SportProfile CurrentSportProfile { get; private set; }
        
        /// <summary>
        /// The filter persists across automatic reloads, because UpdateRacerList reads it each
        /// time.
        /// </summary>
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

        public enum RacersOrderDirection
        {
            Ascending = 0,
            Descending,
        }

        public enum RacersOrderType
        {
            Name,
            Ftp,
        }

        private async Task LoadData()
        {
            screen.ShowLoading(true);
            lastLoadDataAttempt = Clock.Now;
            if (EventType == EventType.Race)
            {
                // Event types other than race and group ride fetch nothing and keep any earlier
                // details.
                eventDetail = await eventManager.GetOnlineRaceDetailFromApi(Id, CurrentSportProfile, CancellationToken.None);
            }
            else if (EventType == EventType.GroupRide)
            {
                eventDetail = await eventManager.GetGroupRideDetailFromApi(Id, CancellationToken.None);
                if (eventDetail != null)
                {
                    // The leader id lets UpdateRacerList put the group ride leader first.
                    RacersListViewController.GroupRideLeaderId = (eventDetail as GroupRideData).LeaderId;
                }
            }
            RacersListViewController.IsExternal = IsExternalEvent;
            
            if (IsDestroyed) { return; }      // closed during data load        
            if (eventDetail != null)
            {
                UpdateRacerList();
            }
            else
            {
                // A failed download keeps the previous list and only logs a warning.
                log.Warn("Online race detail download failed");
            }
            screen.ShowLoading(false);
        }

        private void UpdateRacerList()
        {
            if (eventDetail == null) { return; }
            var data = eventDetail.Racers;
            if (!string.IsNullOrWhiteSpace(userNameFilter))
            {
                // Case-insensitive substring match on Name; an empty or whitespace-only filter
                // keeps every racer.
                data = data.Where(a => a.Name.ToLower().Contains(userNameFilter.ToLower())).ToList();
            }
            // Sorting on this boolean in descending order puts the racer whose UserId equals the
            // leader id first. The rest then sort by Ftp or by Name in the chosen direction, which
            // is Name ascending while the fields keep their defaults.
            var ordered = data.OrderByDescending(r => r.UserId == RacersListViewController.GroupRideLeaderId);
            if (orderType == RacersOrderType.Ftp)
            {
                ordered = orderDirection == RacersOrderDirection.Ascending ? ordered.ThenBy(r => r.Ftp) : ordered.ThenByDescending(r => r.Ftp);
            }
            else
            {
                ordered = orderDirection == RacersOrderDirection.Ascending ? ordered.ThenBy(r => r.Name) : ordered.ThenByDescending(r => r.Name);
            }
            RacersListViewController.SetItems(ordered);
        }
    }
}
