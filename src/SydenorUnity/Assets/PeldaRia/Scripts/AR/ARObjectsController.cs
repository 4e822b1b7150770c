/*
 * Places augmented-reality objects and a route trajectory mesh over playing route video, updated
 * once per frame. Awake loads the materials, fetches the video player and builds the AR camera and
 * a hidden panorama camera. SetArRoute must then supply the route and video sync, because Update
 * does nothing while Route is null. Each Update derives the route frame from the player and
 * positions either the AR camera or the panorama skybox. It then refreshes ambient lighting,
 * rebuilds the visible trajectory segments and updates each object's visibility. Route positions
 * are shifted by cameraPositionOffset, the camera's route position for the current frame, so the
 * AR camera itself sits at the origin.
 */
using System.Collections.Generic;
using Caliburn.Micro;
using PeldaRia.AR.Objects;
using UnityEngine;
using PeldaRia.Maths;
using PeldaRia.UI.Controller;
using PeldaRia.Utils;
using PeldaRia.Video;

namespace PeldaRia.AR
{
    public abstract class ARObjectsController : MonoBehaviourWithLog
    {
        /// <summary>
        /// Used by Update as the rear visibility whenever no panorama is selected.
        /// </summary>
        public const float MaximumVisibilityDistance = 200f;

        /// <summary>
        /// Every newly created object is moved here, 1000 units above the origin, when it is
        /// parented under this controller.
        /// </summary>
        protected static readonly Vector3 DefaultObjectPosition = new Vector3(0, 1000, 0);

        protected Material matShadow;
        protected Material matModelMask;

        protected IVideoPlayer videoPlayer;
        protected IVideoSync videoSync;

        /// <summary>
        /// Route camera position for the current frame, set in Update. It is subtracted from route
        /// positions and copied into every object by UpdateObjects.
        /// </summary>
        protected Vector3 cameraPositionOffset;

        public Camera UnityCamera { get; protected set; }

        public GameObject BikerFemalePrefab => ARModelLoader.GetBikerFemaleTrainingPrefab();

        public GameObject BikerMalePrefab => ARModelLoader.GetBikerMaleTrainingPrefab();

        public GameObject BikerFakeShadow => ARModelLoader.GetBikerFakeShadowPrefab();

        public GameObject RunnerFemalePrefab => ARModelLoader.GetRunnerFemaleTrainingPrefab();

        public GameObject RunnerMalePrefab => ARModelLoader.GetRunnerMaleTrainingPrefab();

        public ARRoute Route { get; private set; }

        /// <summary>
        /// Route distance for the current frame, taken from the video sync in each Update.
        /// </summary>
        protected float CameraDistance { get; private set; }

        #region Panorama related

        private GameObject panoramaObject;

        private Material panoramaMaterial;
        /// <summary>
        /// Scene skybox saved when the first panorama is shown, and put back by HidePanorama.
        /// </summary>
        private Material skyboxMaterialBackup;

        public ARPanorama SelectedPanorama { get; private set; }
        public Camera PanoramaCamera { get; private set; }

        public bool PassedPanorama { get; set; }

        #endregion Panorama related

        protected List<ARObject> arObjects = new List<ARObject>();
        /// <summary>
        /// Keyed by trajectory segment index; after each UpdateTrajectory it holds exactly the
        /// segments in the visible window.
        /// </summary>
        protected Dictionary<int, Segment> trajectorySegments = new Dictionary<int, Segment>();

        protected GameObject trajectoryObject;

        /// <summary>
        /// Keeps the position the mesh had when it was created, so each frame re-offsets from that
        /// fixed position instead of adding shifts on top of earlier ones.
        /// </summary>
        public class Segment
        {
            public GameObject GameObject;
            public Vector3 Position;

            public Segment(GameObject gameObject, Vector3 position)
            {
                GameObject = gameObject;
                Position = position;
            }
        }

        /// <summary>
        /// A null panorama or one without a texture is ignored. The skybox is saved only when no
        /// panorama is selected yet, so switching directly between panoramas still keeps the
        /// scene's own skybox rather than the panorama material.
        /// </summary>
        public virtual void ShowPanorama(ARPanorama panorama)
        {
            if (panorama == null || panorama.Texture == null)
                return;

            if (SelectedPanorama == null)
            {
                skyboxMaterialBackup = RenderSettings.skybox;
                RenderSettings.skybox = panoramaMaterial;
            }

            // At this point the skybox is always panoramaMaterial, so only the texture changes
            // between panoramas.
            RenderSettings.skybox.SetTexture("_MainTex", panorama.Texture);

            SelectedPanorama = panorama;
            panoramaObject.SetActive(true);
            PanoramaCamera.fieldOfView = 60;
            // The panorama's own translation is rotated into route space by the camera rotation at
            // its frame, then added to the camera position at that frame.
            panoramaObject.transform.position = GetCameraPosition(panorama.Frame) + Route.GetCameraRotation(panorama.Frame) * panorama.Matrix.ExtractPosition();
            panoramaObject.transform.rotation = Route.GetCameraRotation(panorama.Frame) * panorama.Matrix.ExtractRotation();

            PassedPanorama = true;
        }

        /// <summary>
        /// Does nothing unless a panorama is shown; otherwise restores the saved skybox and clears
        /// the selection.
        /// </summary>
        public virtual void HidePanorama()
        {
            if (SelectedPanorama == null)
                return;

            panoramaObject.SetActive(false);
            RenderSettings.skybox = skyboxMaterialBackup;
            SelectedPanorama = null;
        }

        private float ambientIntensity;
        private GameObject camGo;

        /// <summary>
        /// ambientIntensity is captured here so Update can later detect a change. Neither camera
        /// setup depends on the route, so both run before SetArRoute.
        /// </summary>
        protected virtual void Awake()
        {
            ambientIntensity = RenderSettings.ambientIntensity;
            matShadow = Resources.Load<Material>("Materials/RouteShadowsDepth");
            matModelMask = Resources.Load<Material>("Materials/ModelDepth");

            videoPlayer = IoC.Get<IVideoPlayer>();

            SetupCamera();
            SetupPanorama();
        }

        protected virtual void SetupCamera()
        {
            camGo = new GameObject("ARCamera");
            camGo.transform.parent = transform;

            UnityCamera = camGo.AddComponent<Camera>();
            // Renders only layer 9, the layer every AR object and trajectory mesh is put on.
            UnityCamera.cullingMask = 1 << 9;

            UnityCamera.clearFlags = CameraClearFlags.Skybox;
            // Depth 1 is below the panorama camera's 99, so the panorama camera draws after this
            // one while its object is active.
            UnityCamera.depth = 1;
        }

        public virtual Quaternion GetPanoramaRotation()
        {
            return SelectedPanorama.Matrix.ExtractRotation();
        }

        public virtual Vector3 GetPanoramaPosition()
        {
            return SelectedPanorama.Matrix.ExtractPosition();
        }

        /// <summary>
        /// The null checks make repeated calls reuse the existing object and material, and the
        /// panorama object is left inactive in every case.
        /// </summary>
        private void SetupPanorama()
        {
            if (panoramaObject == null)
            {
                panoramaObject = new GameObject("Panorama", typeof(ClearWithSkybox));
                PanoramaCamera = panoramaObject.AddComponent<Camera>();
                PanoramaCamera.clearFlags = CameraClearFlags.Skybox;
                PanoramaCamera.depth = 99;
                PanoramaCamera.cullingMask = 1 << 9;

                panoramaObject.transform.SetParent(gameObject.transform);
            }

            panoramaObject.SetActive(false);

            if (panoramaMaterial == null)
                panoramaMaterial = new Material(Shader.Find("Skybox/Panorama"));
        }

        protected virtual GameObject GetCustomModelFromURL(string assetUrl)
        {
            return ARCustomModelLoader.GetModelForUrl(assetUrl);
        }

        /// <summary>
        /// No offsets, unit scale and zero manual visibility.
        /// </summary>
        protected virtual ARObject CreateARObject(ARObjectType objType, string customUrl, float distance = 0)
        {
            return CreateARObject(objType, distance, Vector3.zero, Vector3.zero, Vector3.one, 0, customUrl);
        }

        /// <summary>
        /// Instantiates the model for the type, puts it and all its children on layer 9 and parents
        /// it here. It binds the current route and video sync and registers it for per-frame
        /// updates. A scale of exactly Vector3.one counts as "not given", so custom models keep the
        /// prefab's own scale. A Custom type whose model cannot be loaded returns null and
        /// registers nothing.
        /// </summary>
        protected virtual ARObject CreateARObject(ARObjectType objType, float distance, Vector3 positionOffset, Vector3 rotationOffset, Vector3 scale, float manualVisibility, string customUrl)
        {
            GameObject go = null;
            ARObject current = null;
            switch (objType)
            {
                case ARObjectType.Sign:
                    go = GameObject.Instantiate(Resources.Load<GameObject>("Models/RouteSign/RouteSign"));
                    current = go.AddComponent<SimpleRendererObject>();
                    break;

                case ARObjectType.SplitGate:
                    if (!string.IsNullOrEmpty(customUrl))
                    {
                        // A custom gate model replaces the built-in gate. If it cannot be loaded,
                        // the built-in gate is used and the caller's offsets and scale are
                        // overridden.
                        var prefab = GetCustomModelFromURL(customUrl);
                        if (prefab == null)
                        {
                            go = GameObject.Instantiate(Resources.Load<GameObject>("Models/Gate/SplitGate"));
                            current = go.AddComponent<SimpleRendererObject>();
                            // With a CameraHeight of 1.6 this gives (0, -1.6, 0), lowering the
                            // gate by the camera height.
                            positionOffset = Vector3.up * Route.CameraHeight * -1f;
                            rotationOffset = new Vector3(-90f, 0, 0);
                            scale = Vector3.one;
                        }
                        else
                        {
                            go = GameObject.Instantiate(prefab);
                            current = go.AddComponent<SimpleRendererObject>();
                            current.CustomUrl = customUrl;
                            if (scale == Vector3.one)
                                scale = prefab.transform.localScale;
                        }
                    }
                    else
                    {
                        go = GameObject.Instantiate(Resources.Load<GameObject>("Models/Gate/SplitGate"));
                        current = go.AddComponent<SimpleRendererObject>();
                    }
                    break;

                case ARObjectType.FinishGate:
                    if (!string.IsNullOrEmpty(customUrl))
                    {
                        var prefab = GetCustomModelFromURL(customUrl);
                        if (prefab == null)
                        {
                            go = GameObject.Instantiate(Resources.Load<GameObject>("Models/Gate/FinishGate"));
                            current = go.AddComponent<SimpleRendererObject>();
                            positionOffset = Vector3.up * Route.CameraHeight * -1f;
                            rotationOffset = new Vector3(-90f, 0, 0);
                            scale = Vector3.one;
                        }
                        else
                        {
                            go = GameObject.Instantiate(prefab);
                            current = go.AddComponent<SimpleRendererObject>();
                            current.CustomUrl = customUrl;
                            if (scale == Vector3.one)
                                scale = prefab.transform.localScale;
                        }
                    }
                    else
                    {
                        go = GameObject.Instantiate(Resources.Load<GameObject>("Models/Gate/FinishGate"));
                        current = go.AddComponent<SimpleRendererObject>();
                    }
                    break;

                case ARObjectType.Bariccade:
                    go = GameObject.Instantiate(Resources.Load<GameObject>("Models/Barricade/Barricade"));
                    current = go.AddComponent<SimpleRendererObject>();
                    break;

                case ARObjectType.Sphere:
                    // Box and Sphere get the shadow material with shadow casting and receiving
                    // turned off. UpdateObjects hides them while a panorama is shown.
                    go = GameObject.CreatePrimitive(PrimitiveType.Sphere);
                    var mat = matShadow;
                    go.GetComponent<MeshRenderer>().material = mat;
                    go.GetComponent<MeshRenderer>().shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                    go.GetComponent<MeshRenderer>().receiveShadows = false;
                    current = go.AddComponent<SimpleRendererObject>();
                    break;

                case ARObjectType.Box:
                    go = GameObject.CreatePrimitive(PrimitiveType.Cube);
                    var material = matShadow;
                    go.GetComponent<MeshRenderer>().material = material;
                    go.GetComponent<MeshRenderer>().shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                    go.GetComponent<MeshRenderer>().receiveShadows = false;
                    current = go.AddComponent<SimpleRendererObject>();
                    break;

                case ARObjectType.Custom:
                    var customPrefab = GetCustomModelFromURL(customUrl);
                    if (customPrefab == null)
                        return null;
                    go = GameObject.Instantiate(customPrefab);
                    current = go.AddComponent<SimpleRendererObject>();
                    current.CustomUrl = customUrl;
                    if (scale == Vector3.one)
                        scale = go.transform.localScale;
                    break;
            }

            current.PositionOffset = positionOffset;
            current.RotationOffset = rotationOffset;
            current.Scale = scale;
            current.ManualVisibility = manualVisibility;
            current.ObjectType = objType;

            go.layer = 9;

            // GetComponentsInChildren includes the root, so every nested part also lands on layer
            // 9; parts left on another layer would be culled by both cameras.
            foreach (var tr in current.GetComponentsInChildren<Transform>())
            {
                tr.gameObject.layer = 9;
            }

            go.transform.parent = transform;
            go.transform.position = DefaultObjectPosition;

            current.Route = Route;
            current.VideoSync = videoSync;
            current.Distance = distance;

            // Registration lets UpdateObjects, SetArRoute and ambient refreshes reach the object.
            arObjects.Add(current);
            // Runs after Route, VideoSync and Distance are set, because the lighting lookup reads
            // all three.
            SetObjectAmbientLighting(current);
            return current;
        }

        /// <summary>
        /// Finds the video frame at the object's distance, truncates it to an index (for example
        /// 1234.7 becomes 1234) and writes that frame's spherical harmonics, scaled by the current
        /// ambient intensity, into a property block. Only renderers on the object's own GameObject
        /// get the block, not those on its children. Nothing happens before a route with harmonics
        /// is set.
        /// </summary>
        private void SetObjectAmbientLighting(ARObject arObj)
        {
            if (Route != null && Route.SphericalHarmonics != null)
            {
                var frame = (int)arObj.VideoSync.GetVideoFrameAtDistance(arObj.Distance);
                var renderers = arObj.GetComponents<Renderer>();
                var block = new MaterialPropertyBlock();
                SHUtils.SetSHCoefficientsToPropertyBlock(Route.SphericalHarmonics[frame], block, RenderSettings.ambientIntensity);
                foreach (Renderer rend in renderers)
                {
                    rend.SetPropertyBlock(block);
                }
            }
        }

        /// <summary>
        /// Route and video sync are stored even when null; a null route stops here and leaves
        /// Update idle. Objects created earlier are rebound and relit. Each non-null call creates a
        /// new trajectory parent.
        /// </summary>
        public virtual void SetArRoute(ARRoute route, IVideoSync videoSync)
        {
            Route = route;
            this.videoSync = videoSync;

            if (route == null)
                return;

            foreach (var arObj in arObjects)
            {
                arObj.VideoSync = videoSync;
                arObj.Route = route;
               SetObjectAmbientLighting(arObj);
            }

            trajectoryObject = new GameObject("TrajectoryMesh");
            trajectoryObject.transform.parent = transform;
            trajectoryObject.layer = 9;
        }

        /// <summary>
        /// Moves the panorama camera to the panorama's offset position and passes the combined
        /// rotation to the skybox's _Matrix property, with an extra -90° yaw applied after the
        /// route and panorama rotation.
        /// </summary>
        private void RenderPanorama()
        {
            PanoramaCamera.transform.position = GetCameraPosition(SelectedPanorama.Frame) + Route.GetCameraRotation(SelectedPanorama.Frame) * GetPanoramaPosition();

            Quaternion rot = GetPanoramaRotation();
            Matrix4x4 panoramaTransformation = Matrix4x4.Rotate(Route.GetCameraRotation(SelectedPanorama.Frame) * rot) * Matrix4x4.Rotate(Quaternion.Euler(0, -90, 0));
            RenderSettings.skybox.SetMatrix("_Matrix", panoramaTransformation);
        }
  

        /// <summary>
        /// While a panorama is shown, Box and Sphere objects are deactivated and skipped.
        /// Time-based transforms run only when there are at least two entries, and each remaining
        /// object stays active only while its VisibilityLevel is above zero.
        /// </summary>
        protected virtual void UpdateObjects(float videoFrame, float visibilityRear, float visibilityFront)
        {
            foreach (var entry in arObjects)
            {
                entry.CameraPositionOffset = cameraPositionOffset;
                if (SelectedPanorama != null)
                {
                    if (entry.ObjectType == ARObjectType.Box || entry.ObjectType == ARObjectType.Sphere)
                    {
                        // We don't show the debug boxes anymore when the panorama plays.
                        entry.gameObject.SetActive(false);
                        continue;
                    }
                }

                if (entry.TimeTransforms != null && entry.TimeTransforms.Length > 1)
                {
                    entry.UpdateByTimeDefinitions(videoFrame);
                }

                entry.UpdateVisibility(videoFrame, visibilityRear, visibilityFront, IsMultilap);
                entry.gameObject.SetActive(entry.VisibilityLevel > 0);
            }
        }

        /// <summary>
        /// The mesh is parented under trajectoryObject, so this needs SetArRoute to have run with a
        /// non-null route.
        /// </summary>
        protected virtual GameObject CreateTrajectory(int segment, float lOffset, float rOffset, float margin = float.NaN)
        {
            var trajectoryGo = ARMeshFactory.CreateTrajectory(Route, segment, lOffset, rOffset, margin);
            trajectoryGo.transform.parent = trajectoryObject.transform;
            trajectoryGo.layer = 9;
            trajectoryGo.GetComponent<MeshRenderer>().shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            trajectoryGo.GetComponent<MeshRenderer>().material = GetTrajectoryMaterial();
            return trajectoryGo;
        }

        protected virtual Material GetTrajectoryMaterial()
        {
            return matShadow;
        }

        protected int lapCount = 1;
        protected double lapLength;

        /// <summary>
        /// A lapCount above 1 makes IsMultilap true, and UpdateObjects passes that on to every
        /// object's visibility update.
        /// </summary>
        public void SetMultiLap(int lapCount, double lapLength)
        {
            this.lapCount = lapCount;
            this.lapLength = lapLength;
        }

        /// <summary>
        /// The order matters. The frame and cameraPositionOffset are set first, then camera
        /// placement, distance, visibility and lighting, and the trajectory and objects last,
        /// because both read the new offset.
        /// </summary>
        protected virtual void Update()
        {
            if (Route == null)
                return;

            // Route-relative frame. It can be fractional, and negative while the video is before
            // the route's frame offset.
            var frame = (videoPlayer.CurrentFrame - Route.VideoFrameOffset);
   
            if (SelectedPanorama != null)
            {
                // While a panorama is selected the frame stays at the panorama's frame, so the
                // scene holds still regardless of playback.
                frame = SelectedPanorama.Frame;
                cameraPositionOffset = (Route.GetCameraPosition(frame));

                RenderPanorama();
            }
            else
            {
                cameraPositionOffset = (Route.GetCameraPosition(frame));

                // The camera stays at the origin and only rotates, because all content is already
                // shifted by cameraPositionOffset.
                UnityCamera.transform.position = Vector3.zero;
                UnityCamera.transform.rotation = Route.GetCameraRotation(frame);
                Route.SetCameraProjection(frame, UnityCamera, false);
            }

            CameraDistance = videoSync.GetDistanceForVideoFrame(frame);

            float visibilityFrames = Route.GetVisibility(frame);
            visibilityFrames = Mathf.Min(float.MaxValue, visibilityFrames);
            var visibilityFront = SelectedPanorama != null ? SelectedPanorama.VisibilityFramesFront : visibilityFrames;
            // With a panorama, its own front and rear frame counts are used; otherwise the route
            // visibility and MaximumVisibilityDistance are used.
            var visibilityRear = SelectedPanorama != null ? SelectedPanorama.VisibilityFramesRear : ARObjectsController.MaximumVisibilityDistance;
            // A front visibility of 0, for example from a panorama with visibilityFront 0, becomes
            // 600.
            if (visibilityFront == 0)
                visibilityFront = 600f;

            // Negative frames map to index 0; for example CurrentFrame 10 with a VideoFrameOffset
            // of 25 gives -15, which reads entry 0.
            int f = Mathf.Max(0, (int)frame);
            if (Route.SphericalHarmonics != null && f < Route.SphericalHarmonics.Length)
            {
                RenderSettings.ambientProbe = Route.SphericalHarmonics[f];
                // Each object's property block holds the intensity from when it was set, so all
                // blocks are rewritten only when the intensity has changed since the last check.
                if (ambientIntensity != RenderSettings.ambientIntensity)
                {
                    ambientIntensity = RenderSettings.ambientIntensity;
                    foreach (var arObj in arObjects)
                    {
                        SetObjectAmbientLighting(arObj);
                    }
                }
            }

            UpdateTrajectory(frame, visibilityFront);
            UpdateObjects(frame, visibilityRear, visibilityFront);
        }

        public bool IsMultilap => lapCount > 1;

        protected Vector3 GetCameraPosition(float frame)
        {
            return (Route.GetCameraPosition(frame) - cameraPositionOffset);
        }

        /// <summary>
        /// Keeps one mesh for each segment in the visible window. For example, with segments 2 to 4
        /// loaded and a new window of 3 to 5, segment 2 is destroyed, 5 is created and 3 and 4 are
        /// kept. All remaining meshes are then re-offset.
        /// </summary>
        private void UpdateTrajectory(float frame, float defaultVisibility)
        {
            Route.GetVisibleSlamSegments((int)frame, out var segmentFrom, out var segmentTo, defaultVisibility);

            // Removals are collected first because the dictionary cannot change while its keys are
            // being enumerated.
            var toRemove = new List<int>();
            foreach (var id in trajectorySegments.Keys)
            {
                if (id < segmentFrom || id > segmentTo)
                {
                    toRemove.Add(id);
                }
            }

            foreach (var id in toRemove)
            {
                Destroy(trajectorySegments[id].GameObject);
                trajectorySegments.Remove(id);
            }

            for (int id = segmentFrom; id <= segmentTo; id++)
            {
                if (!trajectorySegments.ContainsKey(id))
                {
                    var go = CreateTrajectory(id, 0, 0, float.NaN);
                    var segment = new Segment(go, go.transform.position);
                    trajectorySegments.Add(id, segment);
                }
            }

            // Runs every frame because cameraPositionOffset changes even when the set of segments
            // does not.
            foreach (var id in trajectorySegments.Keys)
            {
                var segment = trajectorySegments[id];
                segment.GameObject.transform.position = ((segment.Position - cameraPositionOffset));
            }
        }
    }
}
