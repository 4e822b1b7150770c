/*
 * Renders a 200×70 close-up altitude strip covering 300 m of route around the followed rider, who
 * sits at a fixed 81 px from the left. Each UpdateChart fills a 200×1 texture with one pixel per
 * sample. A pixel's color comes from colorGradient by that spot's slope, and its alpha from the
 * altitude relative to the rider. A gauge shows the current slope as a tinted disk, a rotated
 * foreground and a signed percent label. Slope-change markers are pooled, kept in a dictionary
 * keyed by geometry index, and repositioned on each update. SetRoute and SetSlopeChanges must run
 * before UpdateChart.
 */
using System.Collections.Generic;
using Sydenor.Backend.Route;
using Sydenor.Backend.Route.Detail;
using Sydenor.UI.Common.AltitudeChart;
using PeldaRia.Maths;
using PeldaRia.UI;
using UnityEngine;
using UnityEngine.UI;
using Sydenor.UI.Factories;
using PeldaRia.Utils.Formatters;

namespace Sydenor.UI.Training.AltitudeChart
{
    public class DetailAltitudeChartView : BaseAltitudeChartView
    {
        private const string slopeDetailBackgroundPath = "Images/AltitudeChart/detail_profile_background";
        private const string slopeDetailForegroundPath = "Images/AltitudeChart/detail_profile_foreground";
        private const string slopeMarkerPath = "Images/AltitudeChart/dot_line";

        private const int width = 200;
        private const int height = 70;
        /// <summary>
        /// Meters shown across the strip. With width 200 this makes scale about 0.667 px per meter.
        /// </summary>
        private const double displayedLength = 300;
        private const float slopeAngleMultiplier = 1.5f;
        /// <summary>
        /// Fraction of the width left of the rider. 0.405 × 200 = 81 px, matching
        /// mainRiderOffsetScreen, and 0.405 × 300 = 121.5 m of route behind the rider.
        /// </summary>
        private const double mainRiderOffset = 0.405; // 81 / 200
        private const double scale = (double) width / displayedLength; // pixels per meter
        private const float verticalDifference = 10; // meters
        private const float slopeDetailSize = 45; // meters
        private const int maxChangeMarkers = 10;
        /// <summary>
        /// Alpha at zero altitude difference. NormalizedAltitude ramps from here up to 1 at
        /// verticalDifference meters above the rider.
        /// </summary>
        private const double minimumAlpha = 0.25;
        private const float mainRiderOffsetScreen = 81f;

        private double startDistance;
        private double referenceAltitude;
        private Texture2D altitudeTexture;
        private Sprite slopeMarkerSprite;
        private Color[] colors;
        private UIView slopeChangeMarkersView;
        /// <summary>
        /// Markers currently shown, keyed by geometry point index. Keys outside the visible index
        /// range are dropped on every update.
        /// </summary>
        private Dictionary<int, UIImage> slopeChangeMarkers = new Dictionary<int, UIImage>();
        /// <summary>
        /// Hidden markers kept for reuse, holding at most maxChangeMarkers. Any surplus marker is
        /// destroyed instead.
        /// </summary>
        private readonly List<UIImage> recycledSlopeChangesMarkers = new List<UIImage>();
        private UIRect riderPinsRect;
        private UIImage slopeDetailBackground;
        private UIImage slopeDetailForeground;
        private UILabel slopeDetailPercentSignLabel;
        private UILabel slopeDetailLabel;
        private List<int> slopeChanges;

        public MainRiderPinView MainRiderPin { get; private set; }

        protected override void Awake()
        {
            base.Awake();

            // One texel per horizontal pixel, stretched over the chart height. Clamp keeps edge
            // sampling from wrapping to the opposite end.
            altitudeTexture = new Texture2D(width, 1, TextureFormat.RGBA32, false)
            {
                wrapMode = TextureWrapMode.Clamp,
                filterMode = FilterMode.Trilinear
            };

            slopeMarkerSprite = Resources.Load<Sprite>(slopeMarkerPath);

            // Buffer reused on every update, one color per texel, so nothing is allocated per
            // frame.
            colors = new Color[width];
        }

        protected override void Initialize()
        {
            base.Initialize();

            Size = new Vector2(width, height);

            slopeChangeMarkersView = UIRect.Create<UIView>(transform, "slopeChangeMarkersView");
            slopeChangeMarkersView.Size = Size;
            slopeChangeMarkersView.MaskChildren = true;

            // put sub-views that need to be at the bottom here

            riderPinsRect = UIRect.Create<UIRect>(transform, "riderPinsRect");
            riderPinsRect.Size = Size;

            // Parented under riderPinsRect, which is created after the markers view, so the pin
            // draws above the markers.
            MainRiderPin = UIRect.Create<MainRiderPinView>(riderPinsRect.transform);
            MainRiderPin.SetRiderPositionBarHeight(17);
            
            SetFollowedRiderColor(Colors.Blue);

            // put sub-views that need to be at the top here (otherwise they will be overlapped by riderPinsRect)
            
            slopeDetailBackground = UIRect.Create<UIImage>(transform, "slopeDetailBackground");
            slopeDetailBackground.Size = new Vector2(slopeDetailSize, slopeDetailSize);
            slopeDetailBackground.Sprite = Resources.Load<Sprite>(slopeDetailBackgroundPath);
            slopeDetailBackground.RectTransform.pivot = new Vector2(0.5f, 0.5f);

            slopeDetailForeground = UIRect.Create<UIImage>(transform, "slopeDetailForeground");
            slopeDetailForeground.Size = new Vector2(slopeDetailSize, slopeDetailSize);
            slopeDetailForeground.Sprite = Resources.Load<Sprite>(slopeDetailForegroundPath);
            slopeDetailForeground.RectTransform.pivot = new Vector2(0.5f, 0.5f);
            slopeDetailForeground.Color = Colors.Black;
            
            slopeDetailPercentSignLabel = LabelFactory.Create(slopeDetailBackground.transform, "%", 14, FontTypeFace.Proportional);
            slopeDetailPercentSignLabel.name = "slopeDetailPercentSignLabel";
            slopeDetailPercentSignLabel.Color = Colors.Black;
            slopeDetailPercentSignLabel.Size = new Vector2(slopeDetailSize, 22.5f);
            
            slopeDetailLabel = LabelFactory.Create(this.transform, 14, FontTypeFace.Monospaced);
            slopeDetailLabel.name = "slopeDetailLabel";
            slopeDetailLabel.Color = Colors.White;
            slopeDetailLabel.Size = new Vector2(slopeDetailSize, 19.5f);
            slopeDetailLabel.RectTransform.pivot = new Vector2(0.5f, 1f);
        }
        
        public void SetFollowedRiderColor(Color color)
        {
            MainRiderPin.SetColor(color);
        }
        
        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            
            // x centres the pin on 200 × 0.405 = 81 px, the same spot UpdateChart treats as the
            // rider's distance.
            MainRiderPin.Position = new Vector2((float) (width * mainRiderOffset) - MainRiderPin.Width / 2, 53 - MainRiderPin.Height);
 
            // Background and foreground share a centre pivot at (32.5, 58.5). The label is placed
            // at the same point but uses a top-centre pivot.
            slopeDetailBackground.Position = new Vector2(51 - 18.5f, 58.5f);
            slopeDetailForeground.Position = new Vector2(51 - 18.5f, 58.5f);
            slopeDetailPercentSignLabel.Layout(0.5f, 0.0f, 0.5f, 0.0f, 0.0f, 0.0f, 0.0f, 0.0f);
            slopeDetailLabel.Position = new Vector2(51 - 18.5f, 58.5f);
        }

        public void UpdateChart(double distance)
        {
            MainRiderPin.Active = true;
            
            // Slope at the rider's own distance drives the gauge. The loop below reuses this
            // variable for per-sample slopes.
            var slope = RouteUtils.GetSlope(geometry, distance);
            SetCurrentSlopeText(slope);
            
            const float min = -0.2f; // -20%
            const float max = 0.2f; // 20%

            // Maps a slope of −0.2…0.2 onto 0…1 of the gradient. For example, 0.05 gives (0.05 +
            // 0.2) / 0.4 = 0.625. Anything beyond ±20 % clamps to the end colors.
            var color = colorGradient.GetPixelBilinear(Mathf.Clamp01(((float)slope - min) / (max - min)), 0);
            
            slopeDetailBackground.Color = color;
            // Rotates the foreground by percent × 1.5 degrees, so a 6 % climb tilts it 9°.
            slopeDetailForeground.RectTransform.rotation = Quaternion.Euler(0, 0, (float) slope * 100 * slopeAngleMultiplier);

            // Sample spacing is 300 / 199 ≈ 1.5075 m, so the first and last texels fall exactly on
            // the two ends of the window.
            var joinBy = displayedLength / (colors.Length - 1);
            // The window starts 121.5 m behind the rider, which is negative within the route's
            // first 121.5 m.
            startDistance = distance - displayedLength * mainRiderOffset; // For every pixel: 1.5075m
            referenceAltitude = RouteUtils.GetAltitude(geometry, distance);

            UpdateSlopeChanges(distance);

            // geometryIndex only moves forward because sample distances increase, so the whole
            // window costs one pass over the points in it. It stops at the first point at or
            // beyond pointDistance, or at Count past the route end.
            var geometryIndex = RouteUtils.IndexOfPointForDistance(geometry, startDistance);
            var lastSlope = double.MinValue;

            for (var p = 0; p < colors.Length; p++)
            {
                // Samples before the route start are clamped to distance 0.
                var pointDistance = System.Math.Max(startDistance + p * joinBy, 0);
                
                while (geometryIndex < geometry.Count && pointDistance > geometry[geometryIndex].Distance)
                {
                    geometryIndex++;
                }

                double altitude;
                
                // At or before the first point: use the first altitude and draw flat.
                if (geometryIndex == 0)
                {
                    altitude = (float) geometry[0].Altitude;
                    slope = 0;
                }
                else if (geometryIndex == geometry.Count)
                {
                    // Past the last point: hold the last altitude and draw flat.
                    altitude = (float) geometry[geometry.Count - 1].Altitude;
                    slope = 0;
                }
                else
                {
                    var p0 = geometry[geometryIndex - 1];
                    var p1 = geometry[geometryIndex];
                    
                    altitude = VTMath.Lerp(p0.Distance, p0.Altitude, p1.Distance, p1.Altitude, pointDistance);
                    // Slope of the segment from point geometryIndex − 1 to point geometryIndex,
                    // the two points that bracket the sample.
                    slope = RouteUtils.GetSlopeAtSegment(geometry, geometryIndex - 1);
                }

                // The gradient is looked up only when the slope differs from the previous sample.
                // lastSlope starts at MinValue, so the first sample always does a lookup.
                if (slope != lastSlope)
                {
                    color = colorGradient.GetPixelBilinear(Mathf.Clamp01(((float)slope - min) / (max - min)), 0);
                    lastSlope = slope;
                }

                // Terrain 4 m above the rider gives 0.25 + 0.75 × 0.4 = 0.55. Terrain 10 m or more
                // above gives 1.
                color.a = (float) NormalizedAltitude(altitude, referenceAltitude);

                colors[p] = color;
            }

            altitudeTexture.SetPixels(colors);
            // Apply uploads the pixels. Without it, the SetPixels changes are not shown.
            altitudeTexture.Apply();

            Texture = altitudeTexture;
        }

        private void UpdateSlopeChanges(double distance)
        {
            // Same window as UpdateChart. endIndex is one less than the point found for the window
            // end.
            var startDistance = distance - displayedLength * mainRiderOffset;
            var endDistance = startDistance + displayedLength;
            var startIndex = RouteUtils.IndexOfPointForDistance(geometry, startDistance);
            var endIndex = RouteUtils.IndexOfPointForDistance(geometry, endDistance) - 1;
            var removeList = new List<int>();

            // Keys are collected first because removing from a Dictionary while enumerating it
            // throws.
            foreach (var key in slopeChangeMarkers.Keys)
            {
                if (key >= startIndex && key <= endIndex)
                {
                    continue;
                }

                removeList.Add(key);
            }
            
            foreach (var key in removeList)
            {
                var marker = slopeChangeMarkers[key];

                slopeChangeMarkers.Remove(key);

                if (recycledSlopeChangesMarkers.Count < maxChangeMarkers)
                {
                    recycledSlopeChangesMarkers.Add(marker);
                    marker.Active = false;
                }
                else
                {
                    Destroy(marker.gameObject);
                }
            }

            // The binary search finds the first change at or after startIndex, so earlier changes
            // are never visited. This relies on slopeChanges being ascending, which
            // CalculateSlopeChanges produces.
            var j = IndexOfSlopeChange(startIndex);

            for (var i = j; i < slopeChanges.Count; i++)
            {
                var pointIndex = slopeChanges[i];

                if (pointIndex > endIndex)
                {
                    break;
                }

                // Indices that already have a marker keep their existing object.
                if (pointIndex < startIndex || pointIndex > endIndex || slopeChangeMarkers.ContainsKey(pointIndex))
                {
                    continue;
                }

                UIImage marker;

                if (recycledSlopeChangesMarkers.Count > 0)
                {
                    marker = recycledSlopeChangesMarkers[0];
                    marker.Active = true;
                    // Always takes the pool's first element.
                    recycledSlopeChangesMarkers.Remove(marker);
                }
                else
                {
                    marker = UIRect.Create<UIImage>(slopeChangeMarkersView.transform);
                    marker.Sprite = slopeMarkerSprite;
                    marker.Color = Colors.Black;
                    marker.Size = new Vector2(2, height);
                }
                
                slopeChangeMarkers.Add(pointIndex, marker);
            }

            // Every marker that remains, reused or new, is repositioned against the new distance.
            UpdateSlopeChangesMarkers(distance);
        }

        private void SetCurrentSlopeText(double currentSlope)
        {
            // A slope of zero reads as "+".
            var sign = currentSlope < 0 ? "-" : "+";
            
            slopeDetailLabel.Text = $"{sign}{GetSlopeText(currentSlope * 100)}";
        }
        
        private string GetSlopeText(double slope)
        {
            slope = System.Math.Abs(slope);

            // Values above 9.9 drop the decimal: 12.34 gives "12" and 4.56 gives "4.6".
            return slope > 9.9f ? slope.ToString("0") : slope.ToString("0.0");
        }

        private void UpdateSlopeChangesMarkers(double distance)
        {
            foreach (var kvp in slopeChangeMarkers)
            {
                var index = kvp.Key;
                var geometryDistance = geometry[index].Distance;
                var altitude = geometry[index].Altitude;
                var normalizedAltitude = (float) NormalizedAltitude(altitude, referenceAltitude);
                // x = (point distance − rider distance) × scale + 81. A point 30 m ahead lands at
                // 20 + 81 = 101 px.
                var uiX = (float) (geometryDistance * scale) + mainRiderOffsetScreen - (float) (distance * scale);
                // A normalized altitude of 1 maps to y 0, and 0.55 maps to 70 × 0.45 = 31.5.
                var uiY = height * (1 - normalizedAltitude); // it's on the top of the chart
                    
                kvp.Value.Position = new Vector2(uiX, uiY);
            }
        }

        private int IndexOfSlopeChange(int pointIndex)
        {
            var index = slopeChanges.BinarySearch(pointIndex);
            
            // On a miss, ~index is the insertion point. Searching 7 in [3, 9, 15] returns ~1,
            // which gives 1, the change at 9.
            return index >= 0 ? index : ~index;
        }

        private double NormalizedAltitude(double altitude, double refAlt)
        {
            // Positive when the terrain is above the rider's altitude. Below minimumAlpha only
            // when the terrain is lower.
            var diff = altitude - refAlt;

            if (diff >= verticalDifference)
            {
                return 1;
            }

            var fraction = diff / verticalDifference;

            return minimumAlpha + (1 - minimumAlpha) * fraction;
        }

        public override void SetRoute(RouteDetailData route, bool timeTrial = false)
        {
            // Only the geometry is kept. UpdateChart and the marker code read it.
            geometry = route.Geometry;
        }

        public void SetSlopeChanges(List<int> slopeChanges)
        {
            this.slopeChanges = slopeChanges;
        }

        protected override IAltitudeChartController CreateController()
        {
            // Adds the detail controller as a component on this view.
            return AddComponent<DetailAltitudeChartController>();
        }

        protected override void Update()
        {
            // Re-sorted every frame so the pin stays last among its siblings and draws on top.
            MainRiderPin.SetAsLastSibling();
        }
    }
}
