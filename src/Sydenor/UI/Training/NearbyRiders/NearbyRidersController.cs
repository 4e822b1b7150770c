/*
 * Decides which nearby riders the panel shows and in what order. UpdateList takes the resolver's
 * SortedRiders and drops those at the finish. It hides the panel when the followed rider is
 * missing or is the only rider. GetOffset then picks a window of DisplayLimit riders around the
 * followed rider, and UpdateListOfVisibleRiders fills the parallel toUpdateTmp and orderTmp lists
 * with those riders and their row indexes. A group ride leader outside the window is swapped in,
 * and each remaining rider goes to the view with its distance gap and a power or speed value.
 * SetUpdateResolver must be called before the first UpdateList, because the resolver is used
 * without a null check.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Caliburn.Micro;
using Sydenor.Backend;
using Sydenor.Backend.Training;
using Sydenor.Backend.Training.Riders;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Settings;
using Sydenor.UI.Common;
using PeldaRia.UI.Controller;
using PeldaRia.Utils.Units;
using UnityEngine;

namespace Sydenor.UI.Training.NearbyRiders
{
    public class NearbyRidersController : ViewController
    {
        private IUserManager userManager;
        private UserSettingsData settings;
        /// <summary>
        /// Set through SetVisibility and applied only by the next UpdateList that gets past the
        /// hide checks.
        /// </summary>
        private bool visibility;
        private RidersUpdateResolver updateResolver;
        /// <summary>
        /// These scratch lists are cleared and refilled on every UpdateList rather than
        /// reallocated. toUpdateTmp and orderTmp stay index-aligned, holding one row order per
        /// rider.
        /// </summary>
        private readonly List<IRouteRider> ridersTmp = new List<IRouteRider>();
        private readonly List<IRouteRider> toUpdateTmp = new List<IRouteRider>();
        private readonly List<int> orderTmp = new List<int>();
        protected NearbyRidersViewBase view;

        public UnitSystem UnitSystem => userManager.GetUser().UnitSystem;
        public bool SpectatorMode { get; set; }
        public bool OnlineRaceMode { get; set; }
        public Action<int> RiderViewClickedAction { get; set; }
        public Func<int, int, GenderFilter, int> GetOnlineRaceRiderRankFunc { get; set; }
        public PowerUnit PowerUnit => settings.PowerUnit;

        protected override void Awake()
        {
            base.Awake();
            // The view base adds this controller in its own Awake, so the view is found on the
            // same object. The panel starts hidden until UpdateList shows it.
            view = GetComponent<NearbyRidersViewBase>();
            userManager = IoC.Get<IUserManager>();
            settings = userManager.GetSettings();
            view.Hide();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            if (updateResolver != null)
            {
                updateResolver.RiderRemoved -= UpdateResolver_RiderRemoved;
            }
        }

        /// <summary>
        /// Subscribes so that riders the resolver drops also leave the view; OnDestroy removes the
        /// handler again.
        /// </summary>
        public void SetUpdateResolver(RidersUpdateResolver updateResolver)
        {
            this.updateResolver = updateResolver;
            updateResolver.RiderRemoved += UpdateResolver_RiderRemoved;
        }

        public void FollowedRiderChanged()
        {
            // The frame is found by name anywhere in the scene. Destroying it lets the view create
            // a fresh frame on the newly followed rider's row.
            GameObject highlight = view.GetHighlightFrameGameObject();
            if (highlight != null)
            {
                Destroy(highlight);
            }
        }

        /// <summary>
        /// Example: the desktop view at UI scale 1 gives 9, plus 2 when neither spectator mode nor
        /// altitude detail is on, so 11 rows.
        /// </summary>
        public int DisplayLimit => view.GetItemDisplayLimit(settings.UIScale) + (SpectatorMode || settings.ShowAltitudeDetail ? 0 : 2);

        public void UpdateList(int followedRiderId, int groupLeaderUserId)
        {
            ridersTmp.Clear();

            foreach (var rider in updateResolver.SortedRiders)
            {
                // Finished riders are removed from the view and kept out of the window.
                if (rider.IsAtFinish)
                {
                    RemoveRider(rider.Id);
                    continue;
                }

                ridersTmp.Add(rider);
            }

            // All is true on an empty list, so having no riders also hides the panel.
            if (ridersTmp.Count == 1 || ridersTmp.All(r => r.Id != followedRiderId))
            {
                view.Hide();
                return;
            }

            if (visibility)
            {
                view.Show();
            }
            else
            {
                view.Hide();
            }

            var mainRiderIndex = ridersTmp.FindIndex(r => r.Id == followedRiderId);
            if (mainRiderIndex == -1)
            {
                return;
            }

            var mainRider = ridersTmp[mainRiderIndex];
            UpdateListOfVisibleRiders(GetOffset(mainRiderIndex));
            CheckGroupRideLeaderVisibility(groupLeaderUserId, mainRider);

            // Each rider gets the order slot stored in orderTmp, and a swapped-in group leader
            // takes the slot of the rider it replaced. The distance argument is the followed
            // rider's route distance minus this rider's, so a rider with a larger route distance
            // gets a negative value.
            for (var i = 0; i < toUpdateTmp.Count; i++)
            {
                var rider = toUpdateTmp[i];
                var index = orderTmp[i];

                view.AddOrUpdateRider(rider.Id, index,
                    rider.AvatarUrl, rider.UserColor, rider.NameShort,
                    mainRider.RouteDistance - rider.RouteDistance,
                    GetValue(rider), GetValueAttribute(),
                    rider.Id == followedRiderId, rider.UserId == groupLeaderUserId);
            }
        }

        /// <summary>
        /// Returns how many riders to skip before the window starts; with DisplayLimit riders or
        /// fewer it is 0. Example with DisplayLimit 11 (half 5, remainder 1) and 20 riders:
        /// followed index 10 gives 10 - 5 - 1 = 4, so the window is 4..14. Index 3 is near the
        /// start and gives offset 0. Index 17 has 3 riders from it to the end, counting itself, so
        /// 17 - 5 - (5 - 3) - 1 = 9, and the window 9..19 ends on the last rider.
        /// </summary>
        private int GetOffset(int mainRiderIndex)
        {
            int offset = 0;

            if (ridersTmp.Count > DisplayLimit)
            {
                var halfLimit = DisplayLimit / 2;

                var mainRiderBelow = mainRiderIndex;
                var mainRiderAbove = ridersTmp.Count - mainRiderIndex;
                var remainder = DisplayLimit % 2;

                if (mainRiderBelow > halfLimit && mainRiderAbove >= halfLimit)
                {
                    offset = mainRiderIndex - halfLimit - remainder;
                } // in the middle of the list
                else if (mainRiderBelow <= halfLimit)
                {
                    offset = mainRiderIndex - mainRiderBelow;
                } // at the beginning of the list
                else if (mainRiderAbove <= halfLimit)
                {
                    offset = mainRiderIndex - halfLimit - (halfLimit - mainRiderAbove) - remainder;
                } // at the end of the list
            }

            return offset;
        }

        private void UpdateListOfVisibleRiders(int offset)
        {
            toUpdateTmp.Clear();
            orderTmp.Clear();

            // Keeps riders whose index minus offset falls in 0..DisplayLimit-1 and removes every
            // other rider's row from the view.
            for (var i = 0; i < ridersTmp.Count; i++)
            {
                var rider = ridersTmp[i];
                var index = i - offset;

                if (index < 0 || index + 1 > DisplayLimit)
                {
                    view.RemoveRider(rider.Id);
                    continue;
                }

                toUpdateTmp.Add(rider);
                orderTmp.Add(index);
            }
        }

        /// <summary>
        /// In group rides you should always see the group ride leader. If the leader is not in the visible riders list,
        /// one of the top or bottom riders will be replaced by the leader.
        /// </summary>
        private void CheckGroupRideLeaderVisibility(int groupLeaderUserId, IRouteRider followedRider)
        {
            // A negative leader id means there is no group ride leader.
            if (groupLeaderUserId < 0)
            {
                return;
            }

            if (!toUpdateTmp.Any(r => r.UserId == groupLeaderUserId))
            {
                var groupLeader = ridersTmp.FirstOrDefault(r => r.UserId == groupLeaderUserId);
                if (groupLeader == null)
                {
                    return;
                }

                IRouteRider toBeReplaced;

                if (groupLeader.RouteDistance > followedRider.RouteDistance)
                {
                    toBeReplaced = toUpdateTmp.First(); // riders ahead of me
                }
                else
                {
                    toBeReplaced = toUpdateTmp.Last(); // riders behind me
                }

                // The replaced rider's row is removed, and the leader takes over that rider's
                // entry while orderTmp stays unchanged.
                view.RemoveRider(toBeReplaced.Id);
                var index = toUpdateTmp.IndexOf(toBeReplaced);
                toUpdateTmp[index] = groupLeader;
            }
        }

        private void UpdateResolver_RiderRemoved(int riderId)
        {
            RemoveRider(riderId);
        }

        private void RemoveRider(int riderId)
        {
            view.RemoveRider(riderId);
        }

        /// <summary>
        /// For biking, this returns power, for running, it returns speed
        /// </summary>
        private double GetValue(IRouteRider rider)
        {
            if (settings.SelectedSportProfile == SportProfile.Cycling)
            {
                return GetPowerValue(rider);
            }

            return rider.GetCurrentValue(SydenorAttribute.Speed);
        }

        /// <summary>
        /// Passed to the view alongside the value from GetValue; both choose by the same sport
        /// profile.
        /// </summary>
        private SydenorAttribute GetValueAttribute()
        {
            if (settings.SelectedSportProfile == SportProfile.Cycling)
            {
                return SydenorAttribute.Power;
            }

            return SydenorAttribute.Speed;
        }

        /// <summary>
        /// Watts per kilogram divides by the rider's weight. FTP mode gives a percentage: for
        /// example, 250 W with an FTP of 200 gives 125.
        /// </summary>
        private double GetPowerValue(IRouteRider rider)
        {
            var power = rider.GetCurrentValue(SydenorAttribute.Power);
            switch (PowerUnit)
            {
                case PowerUnit.WattPerKg:
                    return power / rider.Weight;
                case PowerUnit.Ftp:
                    return power / rider.Ftp * 100;
                default:
                    return power;
            }
        }

        /// <summary>
        /// Only stores the flag; the panel changes on the next UpdateList.
        /// </summary>
        public void SetVisibility(bool visibility)
        {
            this.visibility = visibility;
        }
    }
}
