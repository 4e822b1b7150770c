/*
 * Draws a route's altitude profile as a 1024×1 texture: each pixel's color comes from the slope
 * gradient and its alpha holds the normalized altitude at that point. SetRoute caches the
 * geometry, length and altitude range, then GenerateChart samples the route at evenly spaced
 * distances. It also stores the same altitude values in an array for quick lookups by distance.
 * The view also owns a small right-aligned caption label that the controller fills with the route
 * hash.
 */
using System;
using PeldaRia.Utils.Extensions;
using PeldaRia.UI;
using UnityEngine;
using UnityEngine.UI;
using Sydenor.Backend.Route;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Route.Extensions;
using Sydenor.UI.Factories;
using Math = System.Math;

namespace Sydenor.UI.Common.AltitudeChart
{
    public class AltitudeChartView : BaseAltitudeChartView
    {
        /// <summary>
        /// Number of samples along the route, one per texture pixel.
        /// </summary>
        private const int TextureWidth = 1024;
        /// <summary>
        /// Smallest altitude range used for scaling, so a route with little relief is drawn against
        /// a 500 range instead of being stretched to full height.
        /// </summary>
        private const double ShrinkThreshold = 500;
        
        protected UILabel routeHashLabel;

        protected double minAltitude;
        protected double maxAltitude;
        protected double routeClimb;
        protected double routeLength;

        /// <summary>
        /// One normalized altitude per texture pixel; null until SetRoute has run once.
        /// </summary>
        private float[] normalizedAltitudes;

        protected override void Initialize()
        {
            base.Initialize();
            
            Height = 70;

            routeHashLabel = LabelFactory.Create(transform, fontSize: 12, fontTypeFace: FontTypeFace.Proportional);
            routeHashLabel.name = nameof(routeHashLabel);
            routeHashLabel.Color = Colors.White;
            routeHashLabel.Alignment = TextAnchor.MiddleRight;
            routeHashLabel.FontStyle = FontStyle.Normal;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            routeHashLabel.Layout(1, 1, 1, 1, 0, 0, 5, 5);
            routeHashLabel.Height = 35;
            routeHashLabel.Bottom = Height;
        } 
        
        /// <summary>
        /// The route must be non-null; the controller only calls this after its own null check.
        /// timeTrial is not used here. The altitude range is set before GenerateChart because the
        /// normalization reads it.
        /// </summary>
        public override void SetRoute(RouteDetailData route, bool timeTrial = false)
        {
            geometry = route.Geometry;
            routeLength = route.RouteInfo.Length;
            routeClimb = route.RouteInfo.Upclimb;
            
            minAltitude = RouteUtils.MinAltitude(route.Geometry);
            maxAltitude = RouteUtils.MaxAltitude(route.Geometry);
            
            GenerateChart();
        }

        private void GenerateChart()
        {
            var width = TextureWidth;
            normalizedAltitudes = new float[width];

            var matrix = new Texture2D(width, 1, TextureFormat.RGBA32, false);
            matrix.wrapMode = TextureWrapMode.Clamp;

            // Dividing by width - 1 puts pixel 0 at distance 0 and pixel 1023 exactly at
            // routeLength; a 10,230 m route gives a 10 m step.
            var step = routeLength / (width - 1);
            
            for (var i = 0; i < width; i++)
            {
                var distance = i * step;
                
                var slope = RouteUtils.GetSlope(geometry, distance);
                // Maps slope onto the gradient: -0.2 gives 0, 0 gives 0.5, 0.2 gives 1, and
                // steeper values clamp to the ends.
                var color = colorGradient.GetPixelBilinear(Mathf.Clamp01((float)((slope * 5 + 1) / 2)), 0);
                
                var normalizedAltitude = (float)NormalizedAltitude(distance);
                
                // Alpha carries the altitude, so one texture holds both the slope color and the
                // profile height.
                color.a = normalizedAltitude;
                matrix.SetPixel(i, 0, color);
                
                normalizedAltitudes[i] = normalizedAltitude;
            }
            
            // Apply uploads the SetPixel writes to the GPU; without it the texture would not show
            // the new pixels.
            matrix.Apply();

            Texture = matrix;
        }

        protected virtual double GetChartOffset()
        {
            // Lowest point of the route maps to this value, so the chart never drops to zero
            // height.
            return 0.25;
        }

        /// <summary>
        /// Returns 0 when no geometry is set. Otherwise it maps altitude into offset..1. For
        /// example, min 100 and max 200 give a range of 500 (the threshold), so altitude 200 gives
        /// 0.2 and 0.25 + 0.75 × 0.2 = 0.4.
        /// </summary>
        public double NormalizedAltitude(double distance)
        {
            if (geometry == null)
                return 0;

            var altitude = RouteUtils.GetAltitude(geometry, distance);
            
            var offset = GetChartOffset();
            var range = Math.Max(maxAltitude - minAltitude, ShrinkThreshold);
            
            var altitudeValue = Math.Abs(range) > double.Epsilon ? (altitude - minAltitude) / range : 0;
            return offset + (1 - offset) * altitudeValue;
        }
        
        /// <summary>
        /// Looks up the precomputed sample at or below the distance instead of querying the
        /// geometry. With a 10,000 m route, 5,000 m gives 0.5 × 1023 = 511.5, truncated to index
        /// 511. Distances outside the route clamp to the first or last sample. Needs SetRoute to
        /// have run, since the array is null before that.
        /// </summary>
        public float NormalizedAltitudeFast(double distance)
        {
            var normalizedIndex = (int)(Mathf.Clamp((float) (distance / routeLength) * (normalizedAltitudes.Length - 1), 0, normalizedAltitudes.Length - 1));
            return normalizedAltitudes[normalizedIndex];
        }

        protected override IAltitudeChartController CreateController()
        {
            // Adds the controller to this same object, which is where the controller's Awake looks
            // for its view.
            return this.AddComponent<AltitudeChartController>();
        }
        
        /// <summary>
        /// Null or empty hides the caption. Other text is shown and passed to TrimSize with a third
        /// of the chart width. In both cases a relayout is requested.
        /// </summary>
        public void SetRouteHash(string hash)
        {
            if(hash.IsNullOrEmpty())
            {
                routeHashLabel.Hidden = true;
            }
            else
            {
                routeHashLabel.Hidden = false;
                routeHashLabel.Text = hash;
                routeHashLabel.TrimSize(Width/3);
            }

            NeedsLayoutChildren = true;
        }
    }
}
