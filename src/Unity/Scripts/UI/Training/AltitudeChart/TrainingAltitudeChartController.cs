/*
 * Connects rider data to the training altitude chart view. SetUpdateResolver must be called before
 * UpdateChart. UpdateChart does nothing while the view is inactive; otherwise it refreshes the
 * followed rider pin, then the group leader pin (or clears it), then all cluster pins from the
 * resolver's sorted cluster. Unit system changes are passed on to the view.
 */
using System;
using UnityEngine;

using Sydenor.UI.Common.AltitudeChart;
using Sydenor.Backend.Training;

namespace Sydenor.UI.Training.AltitudeChart
{
	public class TrainingAltitudeChartController : AltitudeChartController
	{
		private RidersUpdateResolver updateResolver;

		public Action<double> MainRiderPositionChangedAction { get; set; }

		/// <summary>
		/// -1 until the first update records an id.
		/// </summary>
		private int followedRiderId = -1;
		private int groupLeaderUserId = -1;
		public bool AllowPinClick { get; set; }
		/// <summary>
		/// Pin dragging starts allowed, and pin clicking starts disallowed.
		/// </summary>
		public bool AllowPinDrag { get; set; } = true;

		public double RouteLength { get; set; }

		/// <summary>
		/// Null if the component is not a TrainingAltitudeChartView.
		/// </summary>
		private TrainingAltitudeChartView View => aly as TrainingAltitudeChartView;
		
		protected override void Awake()
		{
			base.Awake();
			
			aly = GetComponent<TrainingAltitudeChartView>();
		}

		public void SetUpdateResolver(RidersUpdateResolver updateResolver)
		{
			this.updateResolver = updateResolver;
		}

		public void UpdateChart(int followedRiderId, int groupLeaderUserId)
		{
			if (!View.Active)
				return;
			
			UpdateFollowedRider(followedRiderId);
			UpdateGroupRideLeader(groupLeaderUserId);

			View.UpdatePins(updateResolver.SortedCluster);
		}
		
		protected override void UpdateUnitSystem(PeldaRia.Utils.Units.UnitSystem unitSystem)
		{
			base.UpdateUnitSystem(unitSystem);
			View.UpdateUnits();
		}

		private void UpdateFollowedRider(int riderId)
		{
			var followedRider = updateResolver.GetRider(riderId);
			if (riderId != this.followedRiderId)
			{
				this.followedRiderId = riderId;
			}
			View.UpdateFollowedRiderPin(followedRider);
		}

		private void UpdateGroupRideLeader(int userId)
		{
			var groupRideLeader = updateResolver.GetRiderWithUserId(userId);
			if (userId != this.groupLeaderUserId)
			{
				this.groupLeaderUserId = userId;
			}
			// No rider with that user id clears the leader pin instead of leaving a stale one.
			if (groupRideLeader != null)
			{
				View.UpdateGroupLeaderPin(groupRideLeader);
			}
			else
			{
				View.CleanGroupLeader();
			}
		}
	}
}
