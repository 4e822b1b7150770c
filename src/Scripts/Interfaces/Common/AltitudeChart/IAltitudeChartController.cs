/*
 * Drives an altitude chart from route detail data and a unit system, toggles visibility and
 * spectator mode, and reports rider pin clicks through a callback taking an int.
 */
using System;
using Sydenor.Backend.Route.Detail;
using PeldaRia.Utils.Units;

namespace Sydenor.UI.Common.AltitudeChart
{
    public interface IAltitudeChartController
    {
        UnitSystem UnitSystem { get; set; }
        bool SpectatorMode { get; set; }
        
        void SetData(RouteDetailData data, UnitSystem unitSystem, bool timeTrial = false);
        void SetVisibility(bool visible);

        Action<int> RiderPinClickedAction { get; set; }
    }
}
