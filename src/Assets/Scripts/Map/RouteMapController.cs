/*
 * Shows the current route on a 3D tile map through a dedicated camera, with screen-space pins for
 * riders drawn over it. SetData turns the route geometry into a Trajectory and starts map
 * creation. Update polls until the tiles are loaded, then calls InitializeAfterTilesLoaded, which
 * projects the trajectory into world positions and places the finish and split gates. From then
 * on, each frame Update steers the camera and moves the pins. Initialize subscribes to the rider
 * resolver and must run before DeInitialize, which dereferences it. The camera switches between a
 * rotating overview and a close view behind FollowedRider, animating the change.
 */
using PeldaRia.Map;
using System;

using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Sydenor.UI.Map {
    using Assets.Scripts;
    using PeldaRia.Trajectories;
    using PeldaRia.UI;
    using PeldaRia.UI.Animations;
    using PeldaRia.UI.Controller;
    using System.IO;


    public class RouteMapController : MonoBehaviourWithLog {

        /// <summary>
        /// Null until CreateMap runs and again after DestroyMap, so Update does nothing while it is
        /// null.
        /// </summary>
        private MapControl map;
        private const float EffectiveTerrainFactor = 2f;
        /// <summary>
        /// Vertical scale applied to the map. InitializeAfterTilesLoaded sets it to 0 when
        /// elevation data failed, which flattens the terrain.
        /// </summary>
        private float terrainFactor = EffectiveTerrainFactor;

        // public properties  
        public bool ZoomOutMode { get; set; } = false;
        public bool ZoomLevel { get; private set; }
        public float MapRotationSpeed = 2;
        /// <summary>
        /// Starts as true, so the first frame that has a followed rider and is not in ZoomOutMode
        /// animates into the close view.
        /// </summary>
        private bool currentZoomOutMode = true;
        public float ZoomInRotatation = 45;
        public float MapAngleZoomIn = 45;
        public float MapAngleZoomOut = 70;
        public float CameraHeight = 100;
        public float ZoomInFOV = 50;
        public float ZoomOutFOV = 50;

        /// <summary>
        /// Multiplies terrainFactor each frame once the mesh exists; at 1 the map keeps its full
        /// relief and no vertical offset is applied.
        /// </summary>
        public float TerrainSimulation = 1.0f;
        public bool Animating => rotAnimation != null;
        public bool MapLoaded => map != null && map.TilesLoaded;

        // private fields
        private Trajectory trajectory;
        private PeldaRia.Map.MapTrajectoryMesh trajectoryMesh;
        /// <summary>
        /// -1 means no route is loaded; SetData skips rebuilding when it receives the same Id
        /// again.
        /// </summary>
        private int routeID = -1;
        private Sydenor.Backend.Training.RidersUpdateResolver updateResolver;
        public float MapRotation = 0;
        /// <summary>
        /// Holds at most one pin per rider Id. The value is a main, group-leader or ordinary pin,
        /// depending on the rider's role when the pin was created.
        /// </summary>
        private readonly Dictionary<int, PeldaRia.UI.UIRect> riderPins = new Dictionary<int, UIRect>();
        /// <summary>
        /// One world position per trajectory point, in the same index order; it stays empty until
        /// the tiles have loaded.
        /// </summary>
        private List<Vector3> positions = new List<Vector3>();
        public Action MapLoadedAction { get; set; } = null;
        /// <summary>
        /// Blend factor for the close camera. At 0 it uses CameraHeight, the ZoomInRotatation
        /// offset and MapAngleZoomIn; at 1 it uses a height of 15, no offset and an angle of 1.
        /// Mathf.Lerp clamps it to 0..1.
        /// </summary>
        public float ZoomToVideoState;
        public int GroupLeaderUserId { get; set; } = -1;

        public Backend.Training.Riders.IRouteRider FollowedRider {
            get;
            set;
        }

        /// <summary>
        /// All three animations are created and cleared together, and a non-null rotAnimation means
        /// a camera transition is running.
        /// </summary>
        private Vector3Animation rotAnimation;
        private Vector3Animation posAnimation;
        private FloatAnimation zoomAnimation;
        private Bounds mapBounds;

        private PeldaRia.UI.UIRect mapPinsView;

        // map objects
        private GameObject finishGatePrefab;
        private Material matFinishGateUnLit;
        private GameObject splitGatePrefab;
        private Material matSplitGateUnLit;
        private List<GameObject> mapObjects = new List<GameObject>();

        private Backend.Route.Detail.RouteDetailSplitData[] splits;

        public Camera UnityCamera { get; private set; }

        /// <summary>
        /// Layer 8 is the map layer shared by the camera and every map object. A culling mask of 0
        /// shows only the grey background until the tiles load, and depth -1 renders this camera
        /// before cameras with higher depth.
        /// </summary>
        void Awake() {

            var cameraGo = new GameObject("MapCamera");
            cameraGo.transform.parent = transform;
            cameraGo.layer = 8;

            this.UnityCamera = cameraGo.AddComponent<Camera>();
            UnityCamera.orthographic = false;
            UnityCamera.cullingMask = 0;
            UnityCamera.aspect = 1;
            UnityCamera.fieldOfView = 45;
            UnityCamera.clearFlags = CameraClearFlags.SolidColor;
            UnityCamera.backgroundColor = new Color(0.3f, 0.3f, 0.3f);
            UnityCamera.depth = -1;

            finishGatePrefab = Resources.Load<GameObject>("Models/Gate/FinishGate");

            matFinishGateUnLit = new Material(Shader.Find("Unlit/Texture"));
            matFinishGateUnLit.mainTexture = Resources.Load<Texture2D>("Models/Gate/gate01_finish_black_diffuse");

            splitGatePrefab = Resources.Load<GameObject>("Models/Gate/SplitGate");

            matSplitGateUnLit = new Material(Shader.Find("Unlit/Texture"));
            matSplitGateUnLit.mainTexture = Resources.Load<Texture2D>("Models/Gate/gate01_split_black_diffuse");
        }

        /// <summary>
        /// Pins for riders already known are created at once, and riders added later get pins
        /// through the event. Putting the pin container first among its siblings draws it behind
        /// the rest of the training screen.
        /// </summary>
        public void Initialize(Sydenor.Backend.Training.RidersUpdateResolver updateResolver, UIScreen trainingScreen) {
            this.updateResolver = updateResolver;
            this.updateResolver.RiderAdded += UpdateResolver_RiderAdded;
            this.updateResolver.RiderRemoved += UpdateResolver_RiderRemoved;

            this.mapPinsView = UIRect.Create<UIRect>(trainingScreen.transform, "MapPins");
            mapPinsView.Position = new Vector2(0, 0);
            mapPinsView.SetAsFirstSibling();

            foreach (var rider in this.updateResolver.SortedRiders) {
                this.CreateRiderPin(rider);
            }
        }

        /// <summary>
        /// Destroying the container also removes the pin objects under it, so the dictionary is
        /// only cleared, not walked.
        /// </summary>
        public void DeInitialize() {
            if (mapPinsView != null) {
                Destroy(mapPinsView.gameObject);
            }
            this.FollowedRider = null;
            riderPins.Clear();
            this.updateResolver.RiderAdded -= UpdateResolver_RiderAdded;
            this.updateResolver.RiderRemoved -= UpdateResolver_RiderRemoved;
        }

        /// <summary>
        /// Only riders that implement IRouteRider get a map pin.
        /// </summary>
        private void UpdateResolver_RiderAdded(Backend.Training.Riders.IRider rider) {
            if (rider is Backend.Training.Riders.IRouteRider riderWithRoute) {
                this.CreateRiderPin(riderWithRoute);
            }
        }

        /// <summary>
        /// Clearing FollowedRider here sends the camera back to the overview on the next Update.
        /// </summary>
        private void UpdateResolver_RiderRemoved(int riderId) {
            if (riderPins.TryGetValue(riderId, out var riderPin)) {
                riderPins.Remove(riderId);
                if (riderPin != null) {
                    Destroy(riderPin.gameObject);
                }
            }
            if (this.FollowedRider != null && this.FollowedRider.Id == riderId) {
                this.FollowedRider = null;
            }
        }

        /// <summary>
        /// Returns null and adds nothing when the rider already has a pin. The followed rider takes
        /// precedence over the group leader, and the followed check compares references with
        /// FollowedRider.
        /// </summary>
        private UIRect CreateRiderPin(Backend.Training.Riders.IRouteRider rider) {
            if (riderPins.ContainsKey(rider.Id)) {
                return null;
            }

            var pin = rider == FollowedRider ? this.CreateMainRiderPin(rider) : (rider.UserId == GroupLeaderUserId) ? this.CreateGroupRideLeaderPin(rider) : this.CreateRouteRiderPin(rider);
            riderPins.Add(rider.Id, pin);

            return pin;
        }

        private UIRect CreateGroupRideLeaderPin(Backend.Training.Riders.IRouteRider rider) {
            var pin = UIRect.Create<Sydenor.UI.Training.AltitudeChart.GroupRideLeaderPinView>(mapPinsView.transform);
            pin.SetColor(rider.UserColor);
            return pin;
        }

        /// <summary>
        /// The 3 by 50 bar sits at y = -50, so its bottom edge marks the anchor point. The name
        /// label sits above the bar, shifted 16 units to the left.
        /// </summary>
        private UIRect CreateMainRiderPin(Backend.Training.Riders.IRouteRider rider) {
            var main = UIRect.Create<UIRect>(mapPinsView.transform, "MainRiderPin " + rider.Id);

            var pin = UIRect.Create<UIView>(main.transform);
            pin.Size = new Vector2(3, 50);
            pin.Position = new Vector2(0, - pin.Height);
            pin.BackgroundColor = new Color(0, 0, 0, 0.5f);

            var label = UIRect.Create<Sydenor.UI.AR.RiderTitle.RiderNameView>(main.transform);
            label.Position = new Vector2(-16, -pin.Height - label.Height);
            label.NameLabel.Font = Fonts.WorkSansBlack;
            label.BackgroundColor = Colors.Blue50;
            label.SetName(rider.NameShort);
            label.SetAvatarUrl(rider.AvatarUrl);
            label.SetAvatarColor(rider.UserColor);
            label.TrimSize();
            label.SetCornerRadius(float.MaxValue);

            return main;
        }

        private UIRect CreateRouteRiderPin(Backend.Training.Riders.IRouteRider rider) {
            var pin = UIRect.Create<Sydenor.UI.Training.AltitudeChart.RiderPinView>(mapPinsView.transform, "RiderPin " + rider.Id);
            pin.SetColor(rider.UserColor);
            return pin;
        }

        /// <summary>
        /// Null input clears the map and resets routeID, and the same route Id returns early.
        /// Otherwise each geometry point supplies one GeoPoint and its cumulative distance to the
        /// Trajectory. Splits become null when the route has none.
        /// </summary>
        public void SetData(Sydenor.Backend.Route.Detail.RouteDetailData routeData) {

            if (routeData == null) {
                this.DestroyMap();
                routeID = -1;
                return;
            }

            if (routeData.Id == routeID) {
                return;
            }
            routeID = routeData.Id;

            var trajectory = new Trajectory();
            var geoPoints = new List<PeldaRia.GeoMaths.GeoPoint>();
            var distances = new List<double>();

            foreach (var pt in routeData.Geometry) {
                geoPoints.Add(new PeldaRia.GeoMaths.GeoPoint(pt.Latitude, pt.Longitude, pt.Altitude));
                distances.Add(pt.Distance);
            }
            trajectory.Load(geoPoints, distances);

            this.splits = routeData.Splits?.ToArray();

            this.trajectory = trajectory;
            CreateMap();
        }

        /// <summary>
        /// Only acts when a map exists. It empties positions so that Update stops steering the
        /// camera, and a culling mask of 0 hides what is left.
        /// </summary>
        void DestroyMap() {
            if (map != null) {
                Destroy(map.gameObject);
                positions.Clear();
                if (trajectoryMesh != null) {
                    Destroy(trajectoryMesh.gameObject);
                }
                // Removes the finish and split gates one by one until the list is empty.
                while (mapObjects.Count > 0) {
                    Destroy(mapObjects[0]);
                    mapObjects.RemoveAt(0);
                }

                UnityCamera.cullingMask = 0;
                map = null;
            }
        }

        /// <summary>
        /// Tiles arrive asynchronously, so this only starts loading; Update finishes setup once
        /// map.TilesLoaded is true. The 0.0001 floor keeps the Y scale from reaching zero.
        /// </summary>
        void CreateMap() {
            this.DestroyMap();
            terrainFactor = EffectiveTerrainFactor;

            map = MapControl.Create();
            this.map.transform.localScale = new Vector3(1, Math.Max(terrainFactor, 0.0001f), 1);
            this.map.transform.parent = transform;
            var options = new TrajectoryTileProviderOptions() {
                CachePath = Path.Combine(Backend.Settings.AppConfig.DataDir, "MapCache"),
                CacheId = 0,
                trajectory = trajectory,
                mode = MapMode.BoundingBox,
                MapStyle = "mapbox://styles/mapbox/satellite-streets-v10",
                dilation = 0,
                Colliders = true,

            };
            map.Initialize(options, -1);
        }

        /// <summary>
        /// Runs once per map, triggered from Update while trajectoryMesh is null. It ends by
        /// invoking MapLoadedAction.
        /// </summary>
        void InitializeAfterTilesLoaded() {
            if (map.ElevationError) {
                terrainFactor = 0;
            } else {
                terrainFactor = EffectiveTerrainFactor;
            }
            this.map.transform.localScale = new Vector3(1, Math.Max(terrainFactor, 0.0001f), 1);

            this.mapBounds = new Bounds();
            var colliders = map.GetComponentsInChildren<MeshCollider>();

            // mapBounds is the union of every terrain collider's bounds. It is flattened to y = 0
            // when the terrain is flat. With no colliders it stays an empty Bounds at the origin.
            if (colliders.Length > 0) {
                this.mapBounds = colliders[0].bounds;

                foreach (var collider in colliders) {
                    this.mapBounds.Encapsulate(collider.bounds);
                }

                if (terrainFactor == 0) {
                    this.mapBounds.min = new Vector3(this.mapBounds.min.x, 0, this.mapBounds.min.z);
                    this.mapBounds.max = new Vector3(this.mapBounds.max.x, 0, this.mapBounds.max.z);
                }
            }

            // Each point is placed on the terrain 0.2 above the sampled height. A height of
            // float.MinValue means no sample, and then the Y from GetWorldPosition is kept. On
            // flat terrain the height is 0.
            for (int i = 0; i < trajectory.PointCount; i++) {
                var gp = trajectory.GetPointAt(i);
                var pos = map.GetWorldPosition(gp.latLon);
                var height = terrainFactor != 0 ? map.GetMapYForPoint(pos) : 0;
                if (height != float.MinValue) {
                    pos.y = height + 0.2f;
                }
                positions.Add(pos);
            }

            // Now that content exists, the camera renders the map layer.
            UnityCamera.cullingMask = 1 << 8;

            // trajectory
            var obj = new GameObject("TrajectoryMesh");
            obj.transform.parent = map.transform.parent;
            obj.layer = 8;

            trajectoryMesh = obj.AddComponent<PeldaRia.Map.MapTrajectoryMesh>();
            trajectoryMesh.transform.position = new Vector3(0, 0.5f, 0);
            // On flat terrain the mesh copies the map's squashed scale so that it lines up with
            // the map.
            if (terrainFactor == 0) {
                trajectoryMesh.transform.localScale = map.transform.localScale;
            } else {
                trajectoryMesh.transform.localScale = Vector3.one;
            }

            // finishGate

            var go = Instantiate(finishGatePrefab);
            // The finish gate stands at the route length truncated to whole units (for example
            // 1234.7 becomes 1234). It faces the bearing at the second-to-last point, which needs
            // at least two points.
            var mapPt = GetMapPoint((float)(int)trajectory.Length);
            var bearing = (float)trajectory.GetBearingAt(trajectory.PointCount - 2);

            go.GetComponent<MeshRenderer>().material = matFinishGateUnLit;
            go.layer = 8;
            go.transform.SetParent(map.transform.parent);
            go.transform.localRotation = Quaternion.Euler(-90, bearing, 0);
            go.transform.position = mapPt;
            // Dividing by the map's zoom coefficient keeps the gate's size steady across zoom
            // levels.
            go.transform.localScale = Vector3.one * (2 / map.GetZoomCoeficient());

            mapObjects.Add(go);

            // splits

            if (this.splits != null) {
                foreach (var split in splits) {

                    go = Instantiate(splitGatePrefab);
                    // Split gates use the smoothed bearing at the split distance instead of a
                    // point bearing.
                    mapPt = GetMapPoint((float)(int)split.Distance);
                    bearing = (float)trajectory.GetBearingSmooth(split.Distance);

                    go.GetComponent<MeshRenderer>().material = matSplitGateUnLit;
                    go.layer = 8;
                    go.transform.SetParent(map.transform.parent);
                    go.transform.localRotation = Quaternion.Euler(-90, bearing, 0);
                    go.transform.position = mapPt;
                    go.transform.localScale = Vector3.one * (2 / map.GetZoomCoeficient());

                    mapObjects.Add(go);
                }
            }

            this.MapLoadedAction?.Invoke();
        }

        /// <summary>
        /// Finds the segment by searching the trajectory from its start.
        /// </summary>
        private Vector3 GetMapPoint(float dist) {
            var firstIndex = trajectory.GetIndex((double)dist);
            return this.GetMapPoint(dist, firstIndex);
        }

        /// <summary>
        /// Searches from a cached start index and returns the found index, so per-frame pin lookups
        /// can continue where the last one ended.
        /// </summary>
        private Vector3 GetMapPointFast(float dist, int start, out int index) {
            index = this.trajectory.GetIndex((double)dist, start);
            return this.GetMapPoint(dist, index);
        }

        /// <summary>
        /// Index 0 clamps to the first position and PointCount clamps to the last. Otherwise the
        /// result is interpolated by distance between points index-1 and index. For example, with
        /// distances 100 and 200, dist 150 gives ratio 0.5, the midpoint. InverseLerp clamps the
        /// ratio to 0..1.
        /// </summary>
        private Vector3 GetMapPoint(float dist, int index) {
            if (index == 0) {
                return this.positions[index];
            }
            if (index == this.trajectory.PointCount) {
                return this.positions[index - 1];
            }

            var start = (float)this.trajectory.GetDistanceAt(index - 1);
            var end = (float)this.trajectory.GetDistanceAt(index);

            var ratio = Mathf.InverseLerp(start, end, dist);

            var pos = Vector3.Lerp(this.positions[index - 1], this.positions[index], ratio);
            return pos;
        }

        void Update() {
            if (map == null) {
                return;
            }
            if (trajectoryMesh == null && map.TilesLoaded) {
                InitializeAfterTilesLoaded();
            }

            if (UnityCamera == null || this.positions == null || this.positions.Count == 0) {
                return;
            }

            if (mapPinsView != null) {
                mapPinsView.Active = UnityCamera.enabled;
            }

            if (trajectoryMesh != null) {
                // For example, with terrainFactor 2 and TerrainSimulation 0.5 the Y scale becomes
                // 1, and the map shifts by half the mesh's minimum Y. Values below 0.001 are
                // raised to 0.001 for the scale.
                var f = Math.Max(0.001f, TerrainSimulation);
                map.transform.localScale = new Vector3(1, (terrainFactor * f), 1);
                map.transform.position = Vector3.up * this.trajectoryMesh.MapBounds.min.y * (1 - TerrainSimulation);

                if (this.UnityCamera.enabled) {
                    this.UpdateRiderPins();
                }
            }

            // While a transition runs, the animations alone drive the camera, and the early return
            // stops the mode updates below from overriding them.
            if (this.rotAnimation != null) {
                UnityCamera.transform.position = (Vector3)posAnimation.GetValue();
                UnityCamera.transform.rotation = Quaternion.Euler((Vector3)rotAnimation.GetValue());
                this.UnityCamera.fieldOfView = (float)this.zoomAnimation.GetValue();
                if (rotAnimation.IsFinished) {
                    rotAnimation = posAnimation = null;
                    zoomAnimation = null;
                }
                return;
            }

            var zoomOutMode = ZoomOutMode || FollowedRider == null;
            // On a mode change, the update method for the new mode runs once only to compute the
            // target pose. The old pose is then restored and animated toward that target over a
            // duration of 1.0.
            if (zoomOutMode != currentZoomOutMode) {
                var rot = UnityCamera.transform.rotation.eulerAngles;
                var pos = UnityCamera.transform.position;
                var fov = UnityCamera.fieldOfView;

                if (zoomOutMode) {
                    UpdateZoomOutCamera();
                } else {
                    UpdateZoomInCamera();
                }

                rotAnimation = new Vector3Animation(rot, UnityCamera.transform.rotation.eulerAngles, 1.0f);
                posAnimation = new Vector3Animation(pos, UnityCamera.transform.position, 1.0f);
                zoomAnimation = new FloatAnimation(fov, UnityCamera.fieldOfView, 1.0f);
                UnityCamera.transform.rotation = Quaternion.Euler(rot);
                UnityCamera.transform.position = pos;
                UnityCamera.fieldOfView = fov;

                currentZoomOutMode = zoomOutMode;

            } else if (zoomOutMode) {
                UpdateZoomOutCamera();
            } else {
                UpdateZoomInCamera();
            }
        }

        void UpdateRiderPins() {
            if (this.mapPinsView == null) {
                return;
            }

            this.PositionRiderPins();
        }

        private void PositionRiderPins() {
            var screenSize = this.mapPinsView.ParentSize;
            // Walks the riders in reverse sorted order. Each visible pin is moved last among its
            // siblings, so the first rider in SortedRiders is drawn on top.
            foreach (var rider in ((IEnumerable<Backend.Training.Riders.IRouteRider>)this.updateResolver.SortedRiders).Reverse()) {
                if (!this.riderPins.TryGetValue(rider.Id, out var pin)) {
                    continue;
                }

                pin = this.HandleFollowedRiderChange(pin, rider);
                if (pin != null) {
                    this.UpdateRiderPin(rider, pin, screenSize);
                }
            }
        }

        /// <summary>
        /// Recreates the pin when its kind no longer matches: a RiderPinView for the followed
        /// rider, or a different pin type for a rider who is not followed.
        /// </summary>
        private UIRect HandleFollowedRiderChange(UIRect pin, Backend.Training.Riders.IRouteRider rider) {
            var followedRiderId = this.FollowedRider?.Id ?? -1;
            if (pin is Sydenor.UI.Training.AltitudeChart.RiderPinView _) {
                if (rider.Id == followedRiderId) {
                    return this.RecreateRiderPin(pin, rider);
                }
            } else {
                if (rider.Id != followedRiderId) {
                    return this.RecreateRiderPin(pin, rider);
                }
            }
            return pin;
        }

        /// <summary>
        /// Converts viewport Y (up) to UI Y (down) and anchors the pin's bottom centre on the
        /// point. For example, viewport (0.5, 0.25) on an 800x600 screen with a 20x40 pin gives a
        /// position of (390, 410). Pins outside the viewport are hidden.
        /// </summary>
        private void UpdateRiderPin(Backend.Training.Riders.IRouteRider rider, UIRect pin, Vector2 screenSize) {
            if (rider.IsAtFinish) {
                pin.Active = false;
                return;
            }

            Vector3 mapPoint;
            var dist = (float)rider.LapDistance;
            // Only RiderPinView keeps an index, so only it uses the incremental search.
            if (pin is Sydenor.UI.Training.AltitudeChart.RiderPinView rpv) {
                var index = rpv.Index;
                mapPoint = this.GetMapPointFast(dist, index, out var resultIndex);
                rpv.Index = resultIndex;
            }
            else {
                mapPoint = GetMapPoint(dist);
            }

            Vector3 vector = UnityCamera.WorldToViewportPoint(mapPoint);

            var onScreen = vector.x > 0f && vector.x < 1f && vector.y > 0f && vector.y < 1f;
            pin.Active = onScreen;
            if (onScreen) {
                var pinSize = pin.Size;
                vector.x = (vector.x * screenSize.x) - pinSize.x / 2;
                vector.y = (1 - vector.y) * screenSize.y - pinSize.y;
                pin.Position = vector;
                pin.SetAsLastSibling();
            }
        }

        /// <summary>
        /// The old entry is removed first because CreateRiderPin returns null for an Id it already
        /// holds. The new pin type follows the current FollowedRider.
        /// </summary>
        private UIRect RecreateRiderPin(UIRect pin, Backend.Training.Riders.IRouteRider rider) {
            Destroy(pin.gameObject);
            this.riderPins.Remove(rider.Id);

            return this.CreateRiderPin(rider);
        }

        /// <summary>
        /// Aims at a point 50 distance units behind the followed rider along the route. Any
        /// exception is swallowed, leaving the camera pose as far as it had been set in this frame.
        /// </summary>
        protected virtual void UpdateZoomInCamera() {
            try {
                var anim = GetMapPoint((float)FollowedRider.LapDistance - 50);

                var pos = anim;
                pos.y += Mathf.Lerp(CameraHeight / map.GetZoomCoeficient(), 15 / map.GetZoomCoeficient(), ZoomToVideoState);

                var bearing = trajectory.GetBearingSmooth(FollowedRider.LapDistance);
                var normal = Vector3.Cross(Quaternion.Euler(0, (float)bearing + Mathf.Lerp(ZoomInRotatation, 0, ZoomToVideoState), 0) * Vector3.forward, Vector3.up);

                UnityCamera.fieldOfView = ZoomInFOV;
                UnityCamera.transform.position = pos;
                var angle = Mathf.Lerp(MapAngleZoomIn, 1f, ZoomToVideoState);
                // RotateAround tilts the camera position about an axis at right angles to the
                // heading. LookAt then sets the final orientation toward the target.
                UnityCamera.transform.RotateAround(anim, normal, 90 - angle);
                UnityCamera.transform.position += Vector3.up * ZoomToVideoState;
                UnityCamera.transform.rotation = Quaternion.Euler(90 - angle, (float)bearing, 0);
                UnityCamera.transform.LookAt(anim);
            } catch (Exception) {
            }
        }
        /// <summary>
        /// MapRotation grows by MapRotationSpeed per second of frame time. The camera orbits the
        /// map centre, or the followed rider when there is one, at a height of half the map's X
        /// extent.
        /// </summary>
        protected virtual void UpdateZoomOutCamera() {
            MapRotation += Time.deltaTime * MapRotationSpeed;

            var anim = this.mapBounds.center;
            if (FollowedRider != null) {
                anim = this.GetMapPoint((float)FollowedRider.LapDistance);
            }
            var pos = anim;
            pos.y += mapBounds.size.x * 0.5f;

            var normal = Vector3.Cross(Quaternion.Euler(0, MapRotation, 0) * Vector3.forward, Vector3.up);
            UnityCamera.fieldOfView = ZoomOutFOV;
            UnityCamera.transform.position = pos;
            UnityCamera.transform.RotateAround(anim, normal, 90 - MapAngleZoomOut);
            UnityCamera.transform.rotation = Quaternion.Euler(90 - MapAngleZoomOut, MapRotation, 0);
            UnityCamera.transform.LookAt(anim);
        }

    }
}
