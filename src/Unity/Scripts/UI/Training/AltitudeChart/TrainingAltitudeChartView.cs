/*
 * Draws rider pins over the inherited altitude profile: one pin per rider cluster, a pin for the
 * followed rider, and an optional group-leader pin. All pins are children of a pins rect that
 * LayoutChildren keeps at the chart's size. Route distance maps linearly onto x across Width, and
 * the normalized altitude sets y, so each pin sits on the profile line. Cluster pins are created
 * as needed and then reused. The controller's flags decide whether pins can be clicked and whether
 * the followed pin can be dragged. Distance edits made through the pin are passed to the
 * controller's action rather than applied here.
 */
using System.Collections.Generic;
using PeldaRia.UI;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Training;
using Sydenor.Backend.Training.Riders;
using Sydenor.UI.Common;
using Sydenor.UI.Common.AltitudeChart;
using UnityEngine;

namespace Sydenor.UI.Training.AltitudeChart
{
	/// <summary>
	/// Altitude profile of the whole route during a ride, with a pin per cluster of riders, the pin of the followed
	/// rider (draggable along the route when allowed) and the pin of the group ride leader.
	/// </summary>
	public class TrainingAltitudeChartView : AltitudeChartView
	{
		private UIRect pinsRect;
		private readonly List<RiderPinView> riderPins = new List<RiderPinView>();
		private GroupRideLeaderPinView groupLeaderPin;
		/// <summary>
		/// double.MinValue means no followed-rider distance is known yet; UpdateUnits and
		/// MoveMainRider do nothing until UpdateFollowedRiderPin stores a real value.
		/// </summary>
		private double mainRiderDistance = double.MinValue;

		public MainRiderPinWithDistanceInfoView MainRiderPin { get; private set; }

		public bool MainRiderAtFinish { get; private set; }

		public bool MainRiderDragging { get; set; }

		private TrainingAltitudeChartController TrainingController => Controller as TrainingAltitudeChartController;

		protected override void Initialize()
		{
			base.Initialize();

			pinsRect = UIRect.Create<UIRect>(transform, "pinsRect");

			MainRiderPin = UIRect.Create<MainRiderPinWithDistanceInfoView>(pinsRect.transform, "MainRiderPin");
			MainRiderPin.Active = false;
			// Distance edits made on the followed pin come back through MoveMainRider, so they are
			// subject to its drag and finish checks.
			MainRiderPin.GetComponent<MainRiderPinController>().PerformDistanceChangeAction = MoveMainRider;
		}

		protected override IAltitudeChartController CreateController()
		{
			return AddComponent<TrainingAltitudeChartController>();
		}

		public override void SetRoute(RouteDetailData route, bool timeTrial = false)
		{
			base.SetRoute(route, timeTrial);
			NeedsLayoutChildren = true;
		}

		public double PositionToDistance(float x)
		{
			// Clamps x to the chart width first. For example, with Width 400 and a 20000 m route,
			// x 100 gives 5000 m and x -10 gives 0; a zero width gives 0.
			return Width > 0 ? Mathf.Clamp01(x / Width) * routeLength : 0;
		}

		private float DistanceToPosition(double distance)
		{
			// Inverse of PositionToDistance but without clamping, so distances beyond the route
			// length land past the right edge.
			return routeLength > 0 ? (float) (distance / routeLength) * Width : 0;
		}

		private Vector2 PinPosition(RiderPinViewBase pin, double distance)
		{
			float altitude = geometry == null ? 0 : NormalizedAltitudeFast(distance);
			// x centres the pin on the distance. A higher altitude gives a smaller y, and
			// subtracting pin.Height puts the pin's bottom edge on the profile. For example,
			// Height 100, altitude 0.25 and pin height 20 give y 55.
			return new Vector2(DistanceToPosition(distance) - pin.Width / 2, Height * (1 - altitude) - pin.Height);
		}

		public void UpdatePins(IReadOnlyList<RidersCluster> clusters)
		{
			int count = clusters?.Count ?? 0;

			// Pins only ever grow in number; surplus pins are hidden below rather than destroyed,
			// and null clusters hide them all.
			while (riderPins.Count < count)
			{
				var pin = UIRect.Create<RiderPinView>(pinsRect.transform, "riderPin");
				// Keeps cluster pins behind the followed rider's pin, which UpdateFollowedRiderPin
				// moves to the last sibling.
				pin.SetAsFirstSibling();
				// AllowPinClick is read only when a pin is created, so later changes do not add or
				// remove buttons on existing pins.
				if (TrainingController.AllowPinClick)
				{
					var button = pin.AddComponent<UnityEngine.UI.Button>();
					var clickedPin = pin;
					// Index is read at click time, and it is reassigned on every update, so a
					// click reports the cluster's current first rider.
					button.onClick.AddListener(() => Controller.RiderPinClickedAction?.Invoke(clickedPin.Index));
				}
				riderPins.Add(pin);
			}

			for (int i = 0; i < riderPins.Count; i++)
			{
				var pin = riderPins[i];
				pin.Active = i < count;
				if (i >= count)
				{
					continue;
				}

				var cluster = clusters[i];
				pin.Index = cluster.FirstRiderID;
				if (cluster.RidersCount > 1)
				{
					pin.SetTextContent(cluster.RidersCount);
				}
				else
				{
					pin.SetIconContent(cluster.FirstRiderColor);
				}

				// A group pin marks the cluster's centre, while a lone rider's pin marks that
				// rider's own distance.
				double distance = cluster.RidersCount > 1 ? cluster.CenterDistance : cluster.MaxDistance;
				pin.Position = PinPosition(pin, distance);
			}
		}

		public void UpdateFollowedRiderPin(IRouteRider rider)
		{
			MainRiderPin.Active = rider != null;
			if (rider == null)
			{
				return;
			}

			MainRiderAtFinish = rider.IsAtFinish;
			MainRiderPin.PinColor = rider.UserColor;
			// Drag permission is refreshed before the dragging check so that flag changes take
			// effect even mid-drag.
			UpdateMainRiderDragger();

			// While dragging, the live rider distance must not overwrite the pin position or the
			// stored distance.
			if (MainRiderDragging)
			{
				return;
			}

			mainRiderDistance = rider.RouteDistance;
			MainRiderPin.Position = PinPosition(MainRiderPin, mainRiderDistance);
			MainRiderPin.UpdateValues(mainRiderDistance);
			MainRiderPin.SetAsLastSibling();
		}

		public void UpdateGroupLeaderPin(IRouteRider leader)
		{
			if (groupLeaderPin == null)
			{
				groupLeaderPin = UIRect.Create<GroupRideLeaderPinView>(pinsRect.transform, "groupLeaderPin");
			}

			groupLeaderPin.SetColor(leader.UserColor);
			// leader must not be null; the pin is created on first use and moved on every call.
			groupLeaderPin.Position = PinPosition(groupLeaderPin, leader.RouteDistance);
		}

		public void CleanGroupLeader()
		{
			if (groupLeaderPin != null)
			{
				Destroy(groupLeaderPin.gameObject);
				groupLeaderPin = null;
			}
		}

		public void UpdateUnits()
		{
			if (mainRiderDistance != double.MinValue)
			{
				// Refreshes the distance text for the last known position, for example after the
				// distance units change.
				MainRiderPin.UpdateValues(mainRiderDistance);
			}
		}

		private void UpdateMainRiderDragger()
		{
			var dragger = MainRiderPin.GetComponent<MainRiderPositionDragger>();
			// Spectator mode forbids dragging even when AllowPinDrag is set.
			bool allowDrag = TrainingController.AllowPinDrag && !TrainingController.SpectatorMode;
			if (allowDrag && dragger == null)
			{
				MainRiderPin.AddComponent<MainRiderPositionDragger>().AltitudeChart = this;
			}
			else if (!allowDrag && dragger != null)
			{
				Destroy(dragger);
			}
		}

		/// <summary>
		/// Moves the main rider by a part of the route length (keyboard or remote control edit of the pin).
		/// </summary>
		private void MoveMainRider(float routeFraction)
		{
			if (!TrainingController.AllowPinDrag || MainRiderAtFinish || mainRiderDistance == double.MinValue)
			{
				return;
			}

			// Clamped to the route. For example, on a 10000 m route at 9800 m, a fraction of 0.05
			// gives 10300, which becomes 10000. mainRiderDistance is left unchanged here and
			// follows on the next UpdateFollowedRiderPin.
			double distance = System.Math.Max(0, System.Math.Min(routeLength, mainRiderDistance + routeFraction * routeLength));
			TrainingController.MainRiderPositionChangedAction?.Invoke(distance);
		}

		protected override void LayoutChildren()
		{
			base.LayoutChildren();
			// The pins rect must match the chart, since pin positions are computed from the
			// chart's own Width and Height.
			pinsRect.Size = Size;
		}
	}
}
