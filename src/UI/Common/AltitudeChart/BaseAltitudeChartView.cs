/*
 * Abstract base for altitude chart images. In Awake it creates its controller through the
 * subclass's CreateController and loads the slope color gradient. In Initialize it puts the chart
 * material on the raw image. Subclasses implement SetRoute and read geometry and colorGradient to
 * build the chart.
 */
using System.Collections.Generic;
using PeldaRia.UI;
using UnityEngine;
using Sydenor.Backend.Route;
using Sydenor.Backend.Route.Detail;

namespace Sydenor.UI.Common.AltitudeChart
{
    public abstract class BaseAltitudeChartView : UIRawImage
    {
        private const string AltitudeChartMaterialPath = "Materials/AltitudeChart/AltitudeChart";
        private const string ColorGradient = "Images/AltitudeChart/SlopeGradient";

        /// <summary>
        /// Loaded from Resources in Awake; it is null if the asset is missing.
        /// </summary>
        protected Texture2D colorGradient;
        
        protected List<RouteGeometryPointData> geometry;
        public IAltitudeChartController Controller { get; private set; }
        
        public abstract void SetRoute(RouteDetailData route, bool timeTrial = false);
        protected abstract IAltitudeChartController CreateController();

        protected override void Awake()
        {
            base.Awake();
            
            Controller = CreateController();
            colorGradient = Resources.Load<Texture2D>(ColorGradient);
        }

        protected override void Initialize()
        {
            base.Initialize();
            
            RawImageComponent.material = GetAltitudeChartMaterial();
        }

        /// <summary>
        /// Virtual so a subclass can supply a different chart material.
        /// </summary>
        protected virtual Material GetAltitudeChartMaterial() =>
            Resources.Load<Material>(AltitudeChartMaterialPath);
    }
}
