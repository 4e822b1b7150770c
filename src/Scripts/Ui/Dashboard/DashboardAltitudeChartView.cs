/*
 * Dashboard version of the shared altitude chart: a height of 100, a material loaded from
 * Resources, and a constant chart offset of 0.5.
 */
using UnityEngine;
using Sydenor.UI.Common.AltitudeChart;

namespace Sydenor.UI.Dashboard
{
    public class DashboardAltitudeChartView : AltitudeChartView
    {
        const string AltitudeChartMaterialPath = "Materials/AltitudeChart/TrainingAltitudeChart";

        protected override void Initialize()
        {
            base.Initialize();

            Height = 100;
        }

        protected override Material GetAltitudeChartMaterial()
        {
            // Resources.Load returns null when no material exists at this path.
            return Resources.Load<Material>(AltitudeChartMaterialPath);
        }

        protected override double GetChartOffset()
        {
            return 0.5;
        }
    }
}
