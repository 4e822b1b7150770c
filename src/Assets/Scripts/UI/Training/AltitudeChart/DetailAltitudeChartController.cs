/*
 * Feeds the detail altitude chart. SetData stores the route geometry, hands the route and a list
 * of geometry indices where the slope changes to the view, and draws the chart at distance zero.
 * UpdateChart then redraws the chart around the followed rider's route distance, but only while
 * the view is active and a rider is given. In spectator mode it also recolors the rider pin.
 */
using System;
using System.Collections.Generic;
using Sydenor.Backend.Route;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Training.Riders;
using Sydenor.UI.Common.AltitudeChart;
using PeldaRia.Utils.Units;

namespace Sydenor.UI.Training.AltitudeChart
{
    public class DetailAltitudeChartController : AltitudeChartController
    {
        private const double slopeChangeThreshold = 0.1;

        private List<RouteGeometryPointData> geometry;
        
        private DetailAltitudeChartView view => aly as DetailAltitudeChartView;

        public override void SetData(RouteDetailData data, UnitSystem unitSystem, bool timeTrial = false)
        {
            UnitSystem = unitSystem;
            geometry = data.Geometry;
            
            view.SetRoute(data);
            view.SetSlopeChanges(CalculateSlopeChanges());
            view.UpdateChart(0);
        }

        public void UpdateChart(IRouteRider followedRider)
        {
            if (!view.Active)
            {
                return;
            }

            if (followedRider == null)
            {
                return;
            }
            
            view.UpdateChart(followedRider.RouteDistance);

            if (SpectatorMode)
            {
                view.SetFollowedRiderColor(followedRider.UserColor);
            }
        }

        public void HideFollowedRiderPin()
        {
            view.MainRiderPin.Active = false;
        }

        private List<int> CalculateSlopeChanges()
        {
            var slopeChanges = new List<int>();
            var prevSlope = RouteUtils.GetSlopeAtSegment(geometry, 0);

            // Starts at 1 and stops before the last index, so segment 0 serves only as the
            // baseline and the final point is never reported. A geometry with fewer than three
            // points yields an empty list.
            for (var i = 1; i < geometry.Count - 1; i++)
            {
                var newSlope = RouteUtils.GetSlopeAtSegment(geometry, i);
                // Slopes are fractions, so multiplying by 100 gives percentage points. From 0.030
                // to 0.032 is 0.2 points, which meets the 0.1 threshold and records i. From 0.030
                // to 0.0305 is 0.05 points, which is skipped. prevSlope moves only when a change
                // is recorded, so a slow drift builds up until it crosses the threshold.
                var change = Math.Abs(prevSlope - newSlope) * 100;
                
                if (change < slopeChangeThreshold)
                {
                    continue;
                }

                slopeChanges.Add(i);
                prevSlope = newSlope;
            }

            return slopeChanges;
        }
    }
}
