/*
 * Draws an augmented-reality layer of riders, title labels and panoramas over a route video. It
 * keeps a registry of route riders fed by a RidersUpdateResolver, and each Update pushes their
 * distance, speed, power and cadence into lane objects in the scene. UpdateVisibleRiders picks
 * which riders near the camera distance get a full 3D model (within 75), which get only a bare
 * lane object with a title (up to 195), and UpdateRidersVisibility destroys the rest. LateUpdate
 * places world-space name and value labels over those objects, and two repeating invokes refresh
 * label values every 0.5 s and decide label visibility by raycasts every 1 s. Panoramas load from
 * asset bundles by video frame and replace the video, with their camera turned toward the followed
 * rider. Initialize must run before the first Update, and SetUpdateResolver before destruction,
 * because OnDestroy detaches from the resolver.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System;
using Sydenor.UI.AR.RiderTitle;
using PeldaRia;
using PeldaRia.Trajectories;
using Sydenor.Backend.Training;
using Sydenor.Backend.Training.Riders;
using Sydenor.Backend.AR;
using PeldaRia.UI;
using static Sydenor.Utils.Units;
using Sydenor.Backend;
using PeldaRia.AR;
using Sydenor.UI.Video;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Settings;
using Caliburn.Micro;
using PeldaRia.UI.Animations;
using PeldaRia.AR.Objects;
using PeldaRia.Maths;
using Sydenor.UI.AR;
using MPCommon.Messages;

namespace Sydenor.UI.AR
{
	/// <summary>
	/// Receives UserSettingsChangedMessage through the event-aggregator subscription made in Awake.
	/// </summary>
	public class TrainingARController : ARLaneObjectsController, IHandle<UserSettingsChangedMessage>
	{
		/// <summary>
		/// VisibleModelsLimit is clamped to the range set by these two constants and starts at the
		/// minimum.
		/// </summary>
		public const int MinimumVisibleRiderModels = 20;
		public const int MaximumVisibleRiderModels = 100;
		public const int DefaultVisibleModelsLimit = MinimumVisibleRiderModels;
		/// <summary>
		/// Besides hiding value views beyond this distance, the same value widens the panorama
		/// frame window in UpdatePanorama and is the lower field-of-view bound in the panorama
		/// fallback aim.
		/// </summary>
		public const float MaxValueViewVisibleDistance = 30f;
		public const float StandingPedalingPowerThreshold = 1f;
		public const float LockIdleAnimationsInterval = 45f;

		/// <summary>
		/// Every rider reported by the resolver, keyed by rider Id, whether or not it currently has
		/// a scene object; it is the source set for visibility and label values.
		/// </summary>
		Dictionary<int, IRouteRider> riders = new Dictionary<int, IRouteRider>();

		/// <summary>
		/// Holds either a plain UIRect placeholder from CreateRiderTitleObject or a RiderNameView
		/// from CreateRiderTitle once the title has been found visible.
		/// </summary>
		Dictionary<int, UIRect> riderNameViews = new Dictionary<int, UIRect>();

		/// <summary>
		/// Only riders that have a full RiderNameView get an entry here, so lookups use
		/// TryGetValue.
		/// </summary>
		Dictionary<int, RiderValueView> riderValueViews =
			new Dictionary<int, RiderValueView>();

		/// <summary>
		/// Copied from the UI camera in Awake and used as the base scale of every title view.
		/// </summary>
		Vector3 uiScale;
		/// <summary>
		/// Turned off in Start while this controller lives and turned back on in OnDestroy.
		/// </summary>
		Light uiLight;

		ARManager arManager;
		IUserManager userManager;
		IEventAggregator messenger;
		RidersUpdateResolver updateResolver;

		/// <summary>
		/// Jersey textures cached by jersey Id so several riders wearing the same jersey share one
		/// load.
		/// </summary>
		Dictionary<int, ModelTexturesList> loadedModelTextures =
			new Dictionary<int, ModelTexturesList>();

		/// <summary>
		/// Only jersey Ids for which ARManager reported a new load are recorded; the stored count
		/// is how many unloads ReleaseJerseyTextures issues, and it is set to 1 here.
		/// </summary>
		Dictionary<int, int> loadedModelTexturesRefs = new Dictionary<int, int>();

		Light arLight;
		Light arBackLight;
		bool paused;
		/// <summary>
		/// Supplies the slope at each rider's route distance for the cycling animation.
		/// </summary>
		Trajectory trajectory;

		/// <summary>
		/// Kept sorted by frame; an entry is removed when its asset bundle or texture fails to
		/// load, so it is not retried.
		/// </summary>
		List<ARPanoramaData> panoramas = new List<ARPanoramaData>();
		/// <summary>
		/// Bundle of the panorama on screen; unloaded when the panorama is hidden or the controller
		/// is destroyed.
		/// </summary>
		AssetBundle loadedPanoramaAsset;

		Vector3 panoCameraEulerAngles = Vector3.zero;
		private const float panoMouseSensitivityFactor = 1f;
		/// <summary>
		/// One-second rotation blend started when the followed rider changes; panoLastTarget is the
		/// rider the camera aimed at on the previous frame.
		/// </summary>
		QuaternionAnimation panoRatationAnim;
		IRouteRider panoLastTarget;

		/// <summary>
		/// Visible riders frozen while a panorama is shown and the followed rider stays the same;
		/// the pivot Id is that rider's Id, or -1 when there is no snapshot.
		/// </summary>
		List<IRouteRider> panoramaRiders;
		int panoramaRidersPivotId;

		/// <summary>
		/// Set in Update to the first rider found at the finish and not cleared afterwards; drives
		/// the win animation.
		/// </summary>
		IRouteRider firstRiderInFinish;
		SportProfile sportProfile;

		/// <summary>
		/// Setting 150 stores 100 and setting 5 stores 20.
		/// </summary>
		public int VisibleModelsLimit
		{
			get
			{
				return visibleModelsLimit;
			}
			set
			{
				visibleModelsLimit = Mathf.Clamp(value, MinimumVisibleRiderModels, MaximumVisibleRiderModels);
			}
		}
		/// <summary>
		/// Ten more titles than models, so the default limit of 20 allows 30 titles.
		/// </summary>
		public int VisibleRiderTitlesLimit { get { return VisibleModelsLimit + 10; } }
		int visibleModelsLimit = DefaultVisibleModelsLimit;
		/// <summary>
		/// Number of riders given a full model by the last UpdateVisibleRiders pass.
		/// </summary>
		public int VisibleModels { get; private set; }

		public bool OnlineRaceMode { get; set; }
        
		public RouteVideo RouteVideo { get; private set; }
		public RiderCameraDistance RiderCameraDistance { get; set; }
		public PowerUnit PowerUnit { get; set; }

		public bool AllowPanorama { get; set; }
		public bool HasPanorama { get { return panoramas.Count > 0; } }

		public int GroupLeaderUserId { get; set; }
		public bool LockIdleAnimations { get; set; }
		
		/// <summary>
		/// Expects a UIController in the scene, whose scale and light are captured before the
		/// services are resolved from IoC.
		/// </summary>
		protected override void Awake()
		{
			base.Awake();
        
			// A depth of -1 draws the panorama camera before cameras with a higher depth.
			PanoramaCamera.depth = -1;

			UIController uiCamera = FindObjectOfType<UIController>();
			uiScale = uiCamera.transform.localScale;
			uiLight = uiCamera.GetComponentInChildren<Light>();
        
			arManager = IoC.Get<ARManager>();
			userManager = IoC.Get<IUserManager>();
			messenger = IoC.Get<IEventAggregator>();
			// Messages are delivered on the UI thread to Handle.
			messenger.SubscribeBeginOnUIThread(this);			
		}
        
		/// <summary>
		/// Wires this controller to a route video, builds the AR route and objects from arData and
		/// reads the overtaking distance for the selected sport profile.
		/// </summary>
		public void Initialize(
        	RouteVideo routeVideo, ARData arData, Trajectory trajectory)
		{
			if (routeVideo == null) { throw new ArgumentNullException("routeVideo"); }
			if (arData == null) { throw new ArgumentNullException("arData"); }
			if (trajectory == null) { throw new ArgumentNullException("trajectory"); }

			RouteVideo = routeVideo;
			this.trajectory = trajectory;
			videoPlayer = RouteVideo.VideoPlayer;
			UnityCamera = RouteVideo.UnityCamera;
			// The sport profile is read once here; CreateRiderModel and the label code keep using
			// it even if settings change later.
			sportProfile = userManager.GetSettings().SelectedSportProfile;
			
			// SetData reads RouteVideo.VideoPlayerControl, so RouteVideo must be assigned first.
			SetData(arData);
			// Route is only available after SetData has called SetArRoute, hence this order.
			RouteVideo.VideoPlayerControl.VideoFrameOffset = Route.VideoFrameOffset;

			// Handle refreshes this value when user settings change.
			OvertakingThreshold = (float) userManager.GetSettings().GetOvertakingDistance(sportProfile);
		}
        
		/// <summary>
		/// Creates a shadow-casting key light and a shadowless back light on this object's layer,
		/// turns off the UI light and schedules the periodic title updates.
		/// </summary>
		protected override void Start()
		{
			base.Start();

			GameObject arLightGO = new GameObject("ARLight");
			arLightGO.layer = gameObject.layer;
			arLightGO.transform.SetParent(transform);
			arLight = arLightGO.AddComponent<Light>();
			arLight.type = LightType.Directional;
			// Points straight down until UpdateBackLight sets the route's light direction on the
			// next Update.
			arLight.transform.rotation = Quaternion.Euler(90f, 0f, 0f);
			// iOS and tvOS get hard shadows at half strength, other platforms soft full-strength
			// shadows; UpdateBackLight then replaces shadowStrength with the route value every
			// frame.
			if (BuildConfig.IsIOs || BuildConfig.IsTvOs)
			{	
				arLight.shadows = LightShadows.Hard;
				arLight.shadowStrength = 0.5f;
			}
			else
			{
				arLight.shadows = LightShadows.Soft;
				arLight.shadowStrength = 1f;
			}
			arLight.cullingMask = 512;

			GameObject arBackLightGO = new GameObject("ARBackLight");
			arBackLightGO.layer = gameObject.layer;
			arBackLightGO.transform.SetParent(transform);
			arBackLight = arBackLightGO.AddComponent<Light>();
			arBackLight.type = LightType.Directional;
			arBackLight.transform.rotation = Quaternion.Euler(0f, 0f, 0f);
			arBackLight.shadows = LightShadows.None;
			arBackLight.intensity = 0.5f;
			arBackLight.cullingMask = 512;
        
			if (uiLight != null)
			{
				uiLight.enabled = false;
			}

			// InvokeRepeating finds these methods by name, so renaming either method stops the
			// calls without a compile error.
			InvokeRepeating("UpdateRiderTitlesValues", 0f, 0.5f);
			InvokeRepeating("UpdateRiderTitlesVisibility", 0f, 1f);
		}

		/// <summary>
		/// Tears down in reverse of setup: stops messages, releases models, jersey textures and the
		/// panorama bundle, detaches from the resolver and restores the UI light.
		/// </summary>
		void OnDestroy()
		{
			messenger.Unsubscribe(this);
        
			ReleaseCustomModels();
			ReleaseJerseyTextures();
        
			if (loadedPanoramaAsset != null)
			{
				// Unload(true) also unloads the assets taken from the bundle, including the
				// panorama texture.
				loadedPanoramaAsset.Unload(true);
			}

			// Requires SetUpdateResolver to have been called, as updateResolver is dereferenced
			// here.
			updateResolver.RiderAdded -= UpdateResolver_RiderAdded;
			updateResolver.RiderRemoved -= UpdateResolver_RiderRemoved;
        
			if (uiLight != null)
			{
				uiLight.enabled = true;
			}
		}

		/// <summary>
		/// Subscribes before seeding from SortedRiders; AddRider ignores Ids already present, so a
		/// rider arriving through both paths is stored once.
		/// </summary>
		public void SetUpdateResolver(RidersUpdateResolver updateResolver)
		{
			this.updateResolver = updateResolver;
			updateResolver.RiderAdded += UpdateResolver_RiderAdded;
			updateResolver.RiderRemoved += UpdateResolver_RiderRemoved;

			foreach (IRouteRider rider in updateResolver.SortedRiders)
			{
				AddRider(rider);
			}
		}
		
		/// <summary>
		/// Builds the ARRoute for the video sync source, then the AR objects and the panorama list
		/// from arData.
		/// </summary>
		void SetData(ARData arData)
		{
			if (arData == null) { throw new ArgumentNullException("arData"); }
			
			ARRoute route = new ARRoute(arData.Route);
			SetArRoute(route, RouteVideo.VideoPlayerControl.VideoSyncSource);

			if (arData.Objects != null)
			{
				foreach (ARObjectData obj in arData.Objects)
				{
					ARObject arObject = CreateARObject(
						(ARObjectType) obj.ObjectTypeId, obj.Distance,
						obj.PositionOffset.ToUnityVector(), obj.RotationOffset.ToUnityVector(), obj.Scale.ToUnityVector(),
						obj.ManualVisibility, obj.CustomUrl);
					// A null result from CreateARObject is skipped.
					if (arObject == null) { continue; }
					
					arObject.VideoPlayer = videoPlayer;
					// Keyframes are ordered by frame; objects without time data get null.
					arObject.TimeTransforms = obj.TimeData != null ? obj.TimeData
						.Select(
							x => new ARObjectTimeTransform()
							{
								Distance = x.Distance,
								Frame = x.Frame,
								PositionOffset = x.PositionOffset.ToUnityVector(),
								RotationOffset = x.RotationOffset.ToUnityVector(),
								Scale = x.Scale.ToUnityVector()
							}
						).OrderBy( x => x.Frame )
						.ToArray() : null;
				}
			}

			if (arData.Panoramas != null)
			{
				// Sorted so FirstOrDefault in UpdatePanorama picks the earliest panorama whose
				// window contains the current frame.
				panoramas.AddRange(arData.Panoramas.OrderBy(x => x.frame));
			}
		}
		
		/// <summary>
		/// Replaces the base camera setup; the camera comes from RouteVideo in Initialize.
		/// </summary>
		protected override void SetupCamera()
		{
			// do nothing
		}
		
		/// <summary>
		/// Destroys all AR objects, rider scene objects and titles, and forgets every rider.
		/// </summary>
		public void ClearARContent()
		{
			log.Info("Clear AR content");
        	
			// Iterates a copy because arObjects is changed inside the loop.
			foreach (ARObject arObject in arObjects.ToArray())
			{
				arObjects.Remove(arObject);
				Destroy(arObject.gameObject);
			}

			// DestroyRider and DestroyRiderTitle change only the object and title maps, not
			// riders, which is cleared after the loop.
			foreach (int riderId in riders.Keys)
			{
				DestroyRider(riderId);
				DestroyRiderTitle(riderId);
			}
			riders.Clear();
        
			riderObjects.Clear();
			riderNameViews.Clear();
			riderValueViews.Clear();
		}
        
		/// <summary>
		/// The flag pauses animation of riders that are not NetRider and drops the lane offset to 0
		/// in UpdateVisibleRiders.
		/// </summary>
		public void Pause()
		{
			paused = true;
		}

		public void Resume()
		{
			paused = false;
		}

		/// <summary>
		/// Resets collision detection and zeroes speed on every lane object, rider objects
		/// included; Update sets speed again from live values.
		/// </summary>
		public void RideAgain()
		{
			foreach (ARObject arObject in arObjects)
			{
				ARLaneObject arLaneObj = arObject as ARLaneObject;
				if (arLaneObj != null)
				{
					arLaneObj.ResetCollisionDetectionParameters();
					arLaneObj.Speed = 0;
				}
			}
		}

		/// <summary>
		/// Pushes each rider's live values into its scene object, then runs the base update, camera
		/// follow distance, visibility, lights and panorama in that order.
		/// </summary>
		protected override void Update()
		{
			foreach (int riderId in riders.Keys)
			{
				IRouteRider rider = riders[riderId];
				// Riders are visited in dictionary order, so when several reach the finish in one
				// frame the first one visited wins.
				if (rider.IsAtFinish && firstRiderInFinish == null)
				{
					firstRiderInFinish = rider;
				}
				
				ARLaneObject riderObject;
				if (riderObjects.TryGetValue(riderId, out riderObject))
				{
					BaseRenderer baseRenderer = riderObject as BaseRenderer;
					if (baseRenderer != null)
					{
						NetRider netRider = rider as NetRider;
						if (netRider != null)
						{
							// Network riders pause on their own reported status; other riders
							// follow the controller's paused flag.
							baseRenderer.Paused = netRider.Status == RiderStatus.Paused;
						}
						else
						{
							baseRenderer.Paused = paused;
						}
					}
					
					riderObject.FixedCameraLane = IsMainRider(rider);
					riderObject.IsAtFinish = rider.IsAtFinish;
					riderObject.Distance = (float) rider.LapDistance;
					riderObject.RouteDistance = (float) rider.RouteDistance;
					// The rider Id is used as the start position.
					riderObject.StartPosition = riderId;
					
					double speed = rider.GetCurrentValue(SydenorAttribute.Speed);
					// NaN values are turned into 0 so the renderer never receives NaN.
					if (double.IsNaN(speed)) { speed = 0; }
					riderObject.Speed = (float)speed;

					RiderRenderer riderRenderer = riderObject as RiderRenderer;
					if (riderRenderer != null)
					{
						double power = rider.GetCurrentValue(SydenorAttribute.Power);
						if (double.IsNaN(power)) { power = 0; }

						// Cadence rules: missing cadence becomes 80 when power exceeds 50, else 0;
						// a real cadence under 40 with power under 20 becomes 0; otherwise it is
						// raised to at least 40. Examples: NaN with 120 W gives 80, 30 rpm with 10
						// W gives 0, 30 rpm with 150 W gives 40, 90 rpm stays 90.
						double cadence = rider.GetCurrentValue(SydenorAttribute.Cadence);
						if (double.IsNaN(cadence))
						{
							cadence = power > 50 ? 80 : 0;
						}
						else if (cadence < 40 && power < 20)
						{
							cadence = 0;
						}
						else
						{
							cadence = Math.Max(40, cadence);
						}

						// Only in online race mode does the first finisher play the win animation.
						riderRenderer.WinAnimation = rider == firstRiderInFinish && OnlineRaceMode;
						riderRenderer.Weight = (float) rider.Weight;
						riderRenderer.Power = (float) power;
						riderRenderer.Cadence = (float) cadence;
						riderRenderer.Slope = (float)trajectory.GetSlope(rider.RouteDistance);
						riderRenderer.LockIdleAnimations = LockIdleAnimations;

						// With shadows disabled in quality settings, each rider renderer gets a
						// fake shadow instance, created once; with shadows on, an existing one is
						// destroyed.
						if (QualitySettings.shadows == ShadowQuality.Disable)
						{
							if (riderRenderer.FakeShadowRenderer == null)
							{
								riderRenderer.FakeShadowRenderer = 
									Instantiate(BikerFakeShadow, riderRenderer.transform);
							}
						}
						else
						{
							if (riderRenderer.FakeShadowRenderer != null)
							{
								Destroy(riderRenderer.FakeShadowRenderer);
							}
						}
					}
				}
			}

			base.Update();
			UpdateCameraFollowDistance();
			UpdateRidersVisibility();
			UpdateBackLight();
			UpdatePanorama();
		}

		/// <summary>
		/// Runs after every Update, so labels use this frame's rider positions.
		/// </summary>
		protected void LateUpdate()
		{
			UpdateRiderTitles();
		}
		
		/// <summary>
		/// Besides the base hide, shows the video renderer again and unloads the panorama bundle.
		/// </summary>
		public override void HidePanorama()
		{
			base.HidePanorama();
			
			if (videoPlayer != null)
			{
				videoPlayer.VideoRenderer.enabled = true;
			}
			if (loadedPanoramaAsset != null)
			{
				loadedPanoramaAsset.Unload(true);
				loadedPanoramaAsset = null;
			}
		}

		/// <summary>
		/// Chooses, loads and aims the panorama for the current video frame, and hides it when none
		/// applies or panoramas are not allowed.
		/// </summary>
		void UpdatePanorama()
		{
			if (panoramas.Count <= 0) { return; }

			if (!AllowPanorama)
			{
				HidePanorama();
				return;
			}
			
			// A panorama applies while the current frame lies strictly between frame -
			// visibilityRear - 30 and frame + visibilityFront; for frame 1000, rear 100 and front
			// 50 that is frames 871 to 1049.
			ARPanoramaData panoramaToShow = panoramas.FirstOrDefault(x =>
				x.frame - x.visibilityRear - MaxValueViewVisibleDistance < videoPlayer.CurrentFrame &&
				x.frame + x.visibilityFront > videoPlayer.CurrentFrame);
			// On multilap routes the same test is repeated with the current frame shifted by one
			// full video length.
			if (panoramaToShow == null && IsMultilap)
			{
				panoramaToShow = panoramas.FirstOrDefault(x =>
					x.frame - x.visibilityRear - MaxValueViewVisibleDistance < videoPlayer.CurrentFrame + videoSync.LastVideoFrame &&
					x.frame + x.visibilityFront > videoPlayer.CurrentFrame + videoSync.LastVideoFrame);
			}
			
			if (panoramaToShow == null && SelectedPanorama != null)
			{
				HidePanorama();
			}
			// When a different panorama applies, the current one is hidden and the method returns,
			// so the new one loads on the next frame.
			if (panoramaToShow != null && SelectedPanorama != null &&
			    SelectedPanorama.Frame != panoramaToShow.frame)
			{
				HidePanorama();
				return;
			}

			if (panoramaToShow != null && SelectedPanorama == null)
			{
				try
				{
					loadedPanoramaAsset = AssetBundle.LoadFromFile(panoramaToShow.url);
				}
				catch (Exception e)
				{
					log.Error(e, "panorama texture asset file load failed");
					panoramas.Remove(panoramaToShow);
				}
				
				if (loadedPanoramaAsset != null)
				{
					try
					{
						// Takes the first asset in the bundle as the texture; a failing read or
						// cast is caught below, which unloads the bundle and drops the entry.
						Texture2D texture = (Texture2D) loadedPanoramaAsset.LoadAllAssets()[0];

						ARPanorama panorama = new ARPanorama(panoramaToShow, texture);
						ShowPanorama(panorama);
						
						// Clearing these makes the camera snap to its first target instead of
						// blending from the previous panorama.
						panoRatationAnim = null;
						panoLastTarget = null;
						
						if (videoPlayer != null)
						{
							videoPlayer.VideoRenderer.enabled = false;
						}
					}
					catch (Exception e)
					{
						log.Error(e, "Reading texture from loaded asset has failed");
						loadedPanoramaAsset.Unload(false);
						loadedPanoramaAsset = null;

						panoramas.Remove(panoramaToShow);
					}
				}
			}

			// Aims the panorama camera at the followed rider, preferring its placed renderer and
			// otherwise the camera position for its video frame.
			if (SelectedPanorama != null && RouteVideo.Rider != null)
			{
				Vector3 targetPosition = Vector3.zero;
				bool targetFromRenderer = false;
				if (riderObjects.ContainsKey(RouteVideo.Rider.Id) &&
				    riderObjects[RouteVideo.Rider.Id].isActiveAndEnabled)
				{
					BaseRenderer renderer = riderObjects[RouteVideo.Rider.Id] as BaseRenderer;
					// DefaultObjectPosition marks a renderer that has not been placed on the route
					// yet, so it is not used as a target.
					if (renderer != null && renderer.transform.position != ARObjectsController.DefaultObjectPosition)
					{
						renderer.UpdateTransform();
						// Aims 1.85 units above the rider model's position.
						targetPosition = renderer.transform.position + 1.85f * Vector3.up -
						                 PanoramaCamera.transform.position;

						// At the finish the view zooms in by 20 degrees a second down to 20;
						// otherwise it widens by 5 degrees a second up to 60.
						if (renderer.IsAtFinish)
						{
							PanoramaCamera.fieldOfView = Mathf.Clamp(
								PanoramaCamera.fieldOfView - Time.deltaTime * 20f, 20, 60);
						}
						else
						{
							PanoramaCamera.fieldOfView = Mathf.Clamp(
								PanoramaCamera.fieldOfView + Time.deltaTime * 5f, 20, 60);
						}

						targetFromRenderer = true;
					}
				}

				if (!targetFromRenderer)
				{
					float cameraFramePosition = videoSync.GetVideoFrameAtDistance((float) RouteVideo.Rider.LapDistance);
					targetPosition = GetCameraPosition(cameraFramePosition) - PanoramaCamera.transform.position;
					// In this fallback the lower bound is MaxValueViewVisibleDistance, 30, rather
					// than 20.
					PanoramaCamera.fieldOfView = Mathf.Clamp(
						PanoramaCamera.fieldOfView + Time.deltaTime * 5f, MaxValueViewVisibleDistance, 60);
				}
				
				Quaternion panoramaRotation = Quaternion.LookRotation(targetPosition, Vector3.up);
				
				// A change of followed rider starts a one-second blend from the current rotation.
				if (panoLastTarget != null && RouteVideo.Rider != panoLastTarget)
				{
					panoRatationAnim = new QuaternionAnimation(
						PanoramaCamera.transform.rotation, panoramaRotation, 1f);
				}
				
				if (panoRatationAnim != null && !panoRatationAnim.IsFinished)
				{
					// The blend target follows the moving rider until the last 0.1 s, which then
					// finish toward a fixed target.
					if (panoRatationAnim.RemainingTime > 0.1f)
					{
						panoRatationAnim.UpdateTargetValue(panoramaRotation);
					}
					PanoramaCamera.transform.rotation = (Quaternion) panoRatationAnim.GetValue();
				}
				else
				{
					PanoramaCamera.transform.rotation = panoramaRotation;
				}
				
				panoLastTarget = RouteVideo.Rider;
			}
		}

		void UpdateCameraFollowDistance()
		{
			RouteVideo.VideoPlayerControl.CameraFollowDistance = GetCameraFollowDistance(RiderCameraDistance);
		}

		/// <summary>
		/// Maps the camera distance setting to a follow distance: 0, 5 or 10; any other value
		/// throws.
		/// </summary>
		public static float GetCameraFollowDistance(RiderCameraDistance distance)
		{
			switch (distance)
			{
				case RiderCameraDistance.FirstPerson: return 0;
				case RiderCameraDistance.Near: return 5;
				case RiderCameraDistance.Far: return 10;
				default: throw new ArgumentException("Unknown rider's camera distance.");
			}
		}

		/// <summary>
		/// Loads jersey textures once per jersey Id and returns the cached set afterwards; only
		/// loads reported as new are queued for release.
		/// </summary>
		ModelTexturesList GetModelTextures(int jerseyId)
		{
			if (!loadedModelTextures.ContainsKey(jerseyId))
			{
				bool isNew;
				ModelTexturesList textures = arManager.LoadModelTextures(jerseyId, out isNew);
				loadedModelTextures.Add(jerseyId, textures);
				if (isNew) { loadedModelTexturesRefs.Add(jerseyId, 1); }
			}

			return loadedModelTextures[jerseyId];
		}
		
		void ReleaseCustomModels()
		{
			PeldaRia.AR.ARCustomModelLoader.CleanModels();
		}

		/// <summary>
		/// Issues the recorded number of unloads for each jersey Id, then clears both caches.
		/// </summary>
		void ReleaseJerseyTextures()
		{
			foreach (int jerseyId in loadedModelTexturesRefs.Keys)
			{
				int refCount = loadedModelTexturesRefs[jerseyId];
				for (int i = 0; i < refCount; i++)
				{
					arManager.UnloadModelTextures(jerseyId);
				}
			}

			loadedModelTextures.Clear();
			loadedModelTexturesRefs.Clear();
		}
		
		/// <summary>
		/// The back light follows whichever camera is in use, panorama or video, and the key light
		/// takes the route's light direction and shadow strength for the current frame.
		/// </summary>
		void UpdateBackLight()
		{
			if (SelectedPanorama != null)
			{
				arBackLight.transform.position = PanoramaCamera.transform.position;
				arBackLight.transform.rotation = PanoramaCamera.transform.rotation;
			}
			else
			{
				arBackLight.transform.position = UnityCamera.transform.position;
				arBackLight.transform.rotation = UnityCamera.transform.rotation;
			}

			arLight.transform.rotation = Route.GetLightDirection(videoPlayer.CurrentFrame);
			arLight.shadowStrength = Route.GetShadowIntensity(videoPlayer.CurrentFrame);
		}
		
		void UpdateResolver_RiderAdded(IRider rider)
		{
			IRouteRider routeRider = rider as IRouteRider;
			// Riders that are not IRouteRider are ignored.
			if (routeRider != null) { AddRider(routeRider); }
		}

		void UpdateResolver_RiderRemoved(int riderId)
		{
			RemoveRider(riderId);
		}

		/// <summary>
		/// Only registers the rider; its scene object and title are created by
		/// UpdateRidersVisibility once it is in the visible set.
		/// </summary>
		void AddRider(IRouteRider rider)
		{
			if (riders.ContainsKey(rider.Id)) { return; }
			riders.Add(rider.Id, rider);
		}

		/// <summary>
		/// Unknown Ids are ignored; otherwise the rider, its scene object and its title are all
		/// removed.
		/// </summary>
		void RemoveRider(int riderId)
		{
			if (!riders.ContainsKey(riderId)) { return; }

			riders.Remove(riderId);
			DestroyRider(riderId);
			DestroyRiderTitle(riderId);
		}

		/// <summary>
		/// Builds a cycling or running model for the selected sport profile, gendered by rider,
		/// textured from the jersey cache and registered in riderObjects and arObjects; any other
		/// profile returns null and registers nothing. riderObjects.Add throws on an existing Id,
		/// so callers destroy the old object first.
		/// </summary>
		BaseRenderer CreateRiderModel(IRouteRider rider, float lane)
		{
			if (sportProfile == SportProfile.Cycling)
			{
				bool isIronManJersey = arManager.IsIronManJersey(rider.JerseyId);
				bool isTimeTrial = rider.BikeType == BikeType.TimeTrial;
				
				GameObject riderObject;
				RiderRenderer riderRenderer;
				if (rider.Gender == UserGender.Male)
				{
					riderObject = Instantiate(BikerMalePrefab);
					riderObject.name = "RiderMale " + rider.Id;
					riderRenderer = riderObject.AddComponent<RiderRenderer>();
					riderRenderer.Initialize(true, isIronManJersey, isTimeTrial);
				}
				else
				{
					riderObject = Instantiate(BikerFemalePrefab);
					riderObject.name = "RiderFemale " + rider.Id;
					riderRenderer = riderObject.AddComponent<RiderRenderer>();
					riderRenderer.Initialize(false, isIronManJersey, isTimeTrial);
				}
			
				riderObject.transform.parent = transform;
				// Starts at DefaultObjectPosition, which UpdatePanorama reads as not yet placed.
				riderObject.transform.position = DefaultObjectPosition;
				riderObject.layer = 9;

				riderRenderer.Route = Route;
				riderRenderer.VideoSync = videoSync;
				riderRenderer.VideoPlayer = videoPlayer;
				riderRenderer.ColorUser = rider.UserColor;
				riderRenderer.ColorSkin = rider.SkinColor;
				
				ModelTexturesList modelTextures = GetModelTextures(rider.JerseyId);
				riderRenderer.JerseyTexture = modelTextures.JerseyTexture;
				riderRenderer.HelmTexture = modelTextures.HelmTexture;
				riderRenderer.BikeTexture = modelTextures.BikeTexture;
				riderRenderer.FixedCameraLane = IsMainRider(rider);

				// A lane of -1 means no lane was supplied, and the renderer keeps its own.
				if (lane != -1)
				{
					riderRenderer.Lane = lane;
				}
			
				riderObjects.Add(rider.Id, riderRenderer);
				arObjects.Add(riderRenderer);

				return riderRenderer;
			}
			else if (sportProfile == SportProfile.Running)
			{
				GameObject riderObject;
				RunnerRenderer runnerRenderer;
				if (rider.Gender == UserGender.Male)
				{
					riderObject = Instantiate(RunnerMalePrefab);
					riderObject.name = "RunnerMale " + rider.Id;
					runnerRenderer = riderObject.AddComponent<RunnerRenderer>();
					runnerRenderer.Initialize(true);
				}
				else
				{
					riderObject = Instantiate(RunnerFemalePrefab);
					riderObject.name = "RunnerFemale " + rider.Id;
					runnerRenderer = riderObject.AddComponent<RunnerRenderer>();
					runnerRenderer.Initialize(false);
				}
			
				riderObject.transform.parent = transform;
				riderObject.transform.position = DefaultObjectPosition;
				riderObject.layer = 9;

				runnerRenderer.Route = Route;
				runnerRenderer.VideoSync = videoSync;
				runnerRenderer.VideoPlayer = videoPlayer;
				runnerRenderer.ColorUser = rider.UserColor;
				runnerRenderer.ColorSkin = rider.SkinColor;
				
				ModelTexturesList modelTextures = GetModelTextures(rider.JerseyId);
				runnerRenderer.JerseyTexture = modelTextures.JerseyTexture;
				runnerRenderer.FixedCameraLane = IsMainRider(rider);

				if (lane != -1)
				{
					runnerRenderer.Lane = lane;
				}
			
				riderObjects.Add(rider.Id, runnerRenderer);
				arObjects.Add(runnerRenderer);

				return runnerRenderer;
			}
			
			return null;
		}
        
		/// <summary>
		/// Creates a bare lane object with no model, used for riders shown only by their title; it
		/// is registered like a model so the same lookups work.
		/// </summary>
		ARLaneObject CreateRiderObject(IRouteRider rider, float lane)
		{
			GameObject go = new GameObject("RiderObject " + rider.Id);
			go.transform.parent = transform;
			go.layer = 9;

			ARLaneObject riderObject = go.AddComponent<ARLaneObject>();
			riderObject.Route = Route;
			riderObject.VideoSync = videoSync;
			riderObject.VideoPlayer = videoPlayer;
			riderObject.FixedCameraLane = IsMainRider(rider);

			if (lane != -1)
			{
				riderObject.Lane = lane;
			}
        	
			riderObjects.Add(rider.Id, riderObject);
			arObjects.Add(riderObject);
        	
			return riderObject;
		}

		void DestroyRider(int riderId)
		{
			ARLaneObject riderObject;
			if (riderObjects.TryGetValue(riderId, out riderObject))
			{
				arObjects.Remove(riderObject);
				riderObjects.Remove(riderId);
				Destroy(riderObject.gameObject);
			}
		}
        
		/// <summary>
		/// Builds the full name view and value view for a rider, replacing the placeholder from
		/// CreateRiderTitleObject.
		/// </summary>
		void CreateRiderTitle(IRouteRider rider)
		{
			RiderNameView nameView = UIRect.Create<RiderNameView>(transform, "Name " + rider.Id);
			nameView.RectTransform.pivot = new Vector2(0.5f, 0.5f);
			nameView.gameObject.layer = 9;
			nameView.NameLabel.Font = Fonts.WorkSansBlack;
			nameView.SetName(rider.NameShort);
			nameView.SetAvatarUrl(rider.AvatarUrl);
			nameView.SetAvatarColor(rider.UserColor);		
			nameView.SetCornerRadius(float.MaxValue);
			nameView.BackgroundColor = GetRiderTitleBackgroundColor(rider);
			nameView.TrimSize();

			RiderValueView valueView = UIRect.Create<RiderValueView>(transform, "Value " + rider.Id);
			valueView.RectTransform.pivot = new Vector2(0.5f, 0.5f);
			valueView.gameObject.layer = 9;
			valueView.UnitLabel.Font = Fonts.WorkSansBlack;
			valueView.ValueLabel.Font = Fonts.WorkSansBlack;
			
			riderNameViews.Add(rider.Id, nameView);
			riderValueViews.Add(rider.Id, valueView);
		}
        
		/// <summary>
		/// Creates a 150 by 26 world-space placeholder whose BoxCollider matches its size, so the
		/// raycasts in GetVisibleRiderTitles can hit it before a full title exists.
		/// </summary>
		void CreateRiderTitleObject(IRouteRider rider)
		{
			UIRect riderTitleObject = UIRect.Create<UIRect>(transform, "TitleObject " + rider.Id);
			riderTitleObject.Size = new Vector2(150, 26);
			riderTitleObject.RectTransform.pivot = new Vector2(0.5f, 0.5f);
			riderTitleObject.gameObject.layer = 9;
			riderTitleObject.AddComponent<Canvas>().renderMode = RenderMode.WorldSpace;

			BoxCollider boxCollider = riderTitleObject.AddComponent<BoxCollider>();
			boxCollider.size = riderTitleObject.Size;
			
			riderNameViews.Add(rider.Id, riderTitleObject);
		}

		void DestroyRiderTitle(int riderId)
		{
			UIRect nameView;
			if (riderNameViews.TryGetValue(riderId, out nameView))
			{
				riderNameViews.Remove(riderId);
				Destroy(nameView.gameObject);
			}
            
			RiderValueView valueView;
			if (riderValueViews.TryGetValue(riderId, out valueView))
			{
				riderValueViews.Remove(riderId);
				Destroy(valueView.gameObject);
			}
		}
        
		/// <summary>
		/// One candidate from UpdateVisibleRiders: its model distance, signed distance from the
		/// camera (negative is behind), a lane of -1 when an object already exists, and whether it
		/// gets a full model.
		/// </summary>
		class VisibleRiderItem
		{
			public IRouteRider Rider;
			public float ModelDistance;
			public float DeltaDistance;
			public bool ShowModel;
			public float Lane;
		}
		
		/// <summary>
		/// Rebuilt on each UpdateVisibleRiders call and read by UpdateRidersVisibility.
		/// </summary>
		readonly Dictionary<int, VisibleRiderItem> visibleRiders =
			new Dictionary<int, VisibleRiderItem>();
		
		/// <summary>
		/// Collects riders in a distance window around the camera, drops those pushed off the road,
		/// prioritizes the group leader and main rider, and fills visibleRiders with models and
		/// title-only entries.
		/// </summary>
		void UpdateVisibleRiders()
		{
			float currentDistance = CameraDistance;

			// The start region applies while start order is allowed and the camera is under 200
			// along the route; there the forward window shrinks from 200 to 80.
			bool isStartRegion = AllowStartOrder && currentDistance < 200;
			
			float minDistance = isStartRegion ? 80f : 200f;
			float maxDistance = 200f;
			
			float minSecondaryDistance = 1f;
			int modelTitlesCount = VisibleRiderTitlesLimit;
			int maxModels = 5;
			
			// With a panorama the window centres on the followed rider's model, the rear window
			// grows to match the forward one, and the cap on the first list becomes half the title
			// limit.
			if (SelectedPanorama != null && RouteVideo.Rider != null)
			{
				currentDistance = GetModelRouteDistance(
					RouteVideo.Rider.Id, (float) RouteVideo.Rider.LapDistance);
				minSecondaryDistance = isStartRegion ? 80f : 200f;
				maxModels = modelTitlesCount / 2;
			}

			float leftDistance = currentDistance - minSecondaryDistance;
			float rightDistance = currentDistance + minDistance;
			
			// Road width is averaged at both ends of the window, or the fixed start-region width
			// is used.
			float laneWidth;
			if (isStartRegion)
			{
				laneWidth = StartRegionRouteWidth;
			}
			else
			{
				float leftVideoFrame = videoSync.GetVideoFrameAtDistance(leftDistance);
				float rightVideoFrame = videoSync.GetVideoFrameAtDistance(rightDistance);

				float leftWidth = Route.GetLeftSideOffset(leftVideoFrame) + Route.GetRightSideOffset(leftVideoFrame);
				float rightWidth = Route.GetLeftSideOffset(rightVideoFrame) + Route.GetRightSideOffset(rightVideoFrame);
				
				laneWidth = 0.5f * (leftWidth + rightWidth);
			}

			// Number of lanes that fit on the road; a road of 8 with a lane width of 2 gives 4.
			float maxLane = laneWidth / LaneWidth;
			
			// While running, riders placed past maxLane - 0.5 count as off the road; for 4 lanes
			// that is 3.5.
			float laneOffset = paused ? 0 : 0.5f;
			float leftOvertakingLane = Math.Max(0, maxLane - laneOffset);
            
			List<VisibleRiderItem> behindRiders = new List<VisibleRiderItem>();
			List<VisibleRiderItem> aheadRiders = new List<VisibleRiderItem>();
            
			// The panorama snapshot is dropped when no panorama is shown or the followed rider has
			// changed.
			if (SelectedPanorama == null || RouteVideo.Rider == null || RouteVideo.Rider.Id != panoramaRidersPivotId)
			{
				panoramaRiders = null;
				panoramaRidersPivotId = -1;
			}
            
			IEnumerable<IRouteRider> targetRiders = riders.Values;
			if (SelectedPanorama != null && panoramaRiders != null)
			{
				targetRiders = panoramaRiders;
			}
			
			foreach (IRouteRider rider in targetRiders)
			{
				if (rider.IsAtFinish) { continue; }

				float modelDistance = GetModelRouteDistance(rider.Id, (float) rider.LapDistance);
				float deltaRouteDistance = modelDistance - currentDistance;
                
				// On multilap routes a rider is shifted by one lap when that brings it into the
				// window: with lap length 5000, camera at 4950 and model at 20, 5020 lies in the
				// window and the delta becomes 70.
				if (IsMultilap)
				{
					// checking if model distance is within video
					if (modelDistance + lapLength >= leftDistance &&
					    modelDistance + lapLength <= rightDistance)
					{
						deltaRouteDistance = modelDistance + (float)lapLength - currentDistance;
					}
					else
					{
						if (modelDistance - lapLength >= leftDistance &&
						    modelDistance - lapLength <= rightDistance)
						{
							deltaRouteDistance = modelDistance - (float)lapLength - currentDistance;
						}
					}
				}
				
				if (deltaRouteDistance > -minSecondaryDistance &&
					deltaRouteDistance < minDistance)
				{
					float lane = -1;

					ARLaneObject laneObject;
					if (riderObjects.TryGetValue(rider.Id, out laneObject))
					{
						// An existing object beyond the road width is dropped unless it is the
						// main rider or group leader, which are pulled back to the edge.
						if (laneObject.Lane > laneWidth / LaneWidth)
						{
							// removing invisible leading riders
							if (!IsMainRider(rider) && !IsGroupLeader(rider))
							{
								continue;
							}
							else
							{
								laneObject.Lane = laneWidth / LaneWidth;
							}
						}
					}
					else
					{
						// Only riders without an object get a lane computed here; the rest keep
						// their current lane.
						lane = (float) GetLane((float) rider.RouteDistance, modelDistance, -1);
                    	                    	
						// checking if rider is too far from the `road sides`
						// (off-track or too far from the HUD)
						if (lane > leftOvertakingLane)
						{
							if (!IsMainRider(rider) && !IsGroupLeader(rider))
							{
								continue;
							}
							else
							{
								lane = laneWidth / LaneWidth;
							}
						}
					}

					VisibleRiderItem riderItem = new VisibleRiderItem();
					riderItem.Rider = rider;
					riderItem.ModelDistance = modelDistance;
					riderItem.DeltaDistance = deltaRouteDistance;
					riderItem.Lane = lane;
                        
					if (deltaRouteDistance < 0)
					{
						behindRiders.Add(riderItem);
					}
					else
					{
						aheadRiders.Add(riderItem);
					}
				}
			}

			// Both lists are ordered nearest to the camera first.
			behindRiders.Sort((p1, p2) => p2.DeltaDistance.CompareTo(p1.DeltaDistance));
			aheadRiders.Sort((p1, p2) => p1.DeltaDistance.CompareTo(p2.DeltaDistance));

			RemoveRidersOutside(behindRiders, leftOvertakingLane);
			RemoveRidersOutside(aheadRiders, leftOvertakingLane);
        
			// Priorities run leader first, then main rider, so when both are in a list the main
			// rider ends at index 0 and the leader at index 1.
			if (GroupLeaderUserId > 0)
			{
				// priority: group leader
				PrioritizeRider(behindRiders, i => IsGroupLeader(i.Rider));
				PrioritizeRider(aheadRiders, i => IsGroupLeader(i.Rider));
			}

			// priority: user rider
			PrioritizeRider(behindRiders, i => IsMainRider(i.Rider));
			PrioritizeRider(aheadRiders, i => IsMainRider(i.Rider));

			List<VisibleRiderItem> renderList = new List<VisibleRiderItem>();

			// Up to maxModels entries come from behindRiders, and aheadRiders fill the rest of the
			// title limit: with a limit of 30 and 8 riders behind, 5 come from behind and at most
			// 25 from ahead.
			int aheadCount = Mathf.Min(maxModels, behindRiders.Count);
			for (int i = 0; i < aheadCount; i++)
			{
				renderList.Add(behindRiders[i]);
			}

			int behindCount = Mathf.Min(modelTitlesCount - aheadCount, aheadRiders.Count);
			for (int i = 0; i < behindCount; i++)
			{
				renderList.Add(aheadRiders[i]);
			}

			int riderModels = 0;
			visibleRiders.Clear();
			foreach (VisibleRiderItem riderItem in renderList)
			{
				IRouteRider rider = riderItem.Rider;
				float deltaRouteDistance = Mathf.Abs(riderItem.DeltaDistance);

				// Within 75 a rider gets a model while the model limit allows; past the limit such
				// a rider gets no entry at all. Between 75 and 195 it gets a title-only entry up
				// to the title limit.
				if (deltaRouteDistance < 75f)
				{
					if (riderModels < VisibleModelsLimit)
					{
						riderItem.ShowModel = true;
						visibleRiders.Add(rider.Id, riderItem);
						riderModels++;
					}
				}
				else if (deltaRouteDistance < 195f && visibleRiders.Count < VisibleRiderTitlesLimit)
				{
					riderItem.ShowModel = false;
					visibleRiders.Add(rider.Id, riderItem);
				}
			}
			VisibleModels = riderModels;

			// The snapshot is taken on the first pass with a panorama and reused until the
			// followed rider changes.
			if (SelectedPanorama != null && RouteVideo.Rider != null && panoramaRiders == null)
			{
				panoramaRiders = new List<IRouteRider>();
				foreach (VisibleRiderItem visibleItem in visibleRiders.Values)
				{
					panoramaRiders.Add(visibleItem.Rider);
				}
				panoramaRidersPivotId = RouteVideo.Rider.Id;
			}
		}

		/// <summary>
		/// Walks a nearest-first list and shifts each newly placed rider outward by the collision
		/// offset against the previous kept rider; one pushed past maxLane is marked with
		/// float.MaxValue and removed. Riders with lane -1, the main rider and the group leader are
		/// skipped.
		/// </summary>
		void RemoveRidersOutside(List<VisibleRiderItem> sortedList, float maxLane)
		{
			VisibleRiderItem previousItem = null;
			foreach (VisibleRiderItem item in sortedList)
			{
				if (item.Lane == -1f) { continue; }
				if (IsMainRider(item.Rider) || IsGroupLeader(item.Rider)) { continue; }
                    
				if (previousItem == null)
				{
					previousItem = item;
				}
				else
				{
					float previousRouteDistance = (float) previousItem.Rider.RouteDistance;
					float riderRouteDistance = (float)item.Rider.RouteDistance;
					float laneOffset = GetCollisionParameter(
						previousRouteDistance, riderRouteDistance, GetOvertakingThreshold(previousRouteDistance));

					
					item.Lane += laneOffset;
					if (item.Lane > maxLane)
					{
						item.Lane = float.MaxValue;
					}
					else
					{
						previousItem = item;
					}
				}
			}

			sortedList.RemoveAll(i => i.Lane == float.MaxValue);
		}
        
		/// <summary>
		/// Moves the first item matching the predicate to the front and keeps the others in order.
		/// </summary>
		void PrioritizeRider(List<VisibleRiderItem> list, Predicate<VisibleRiderItem> predicate)
		{
			int leaderIndex = list.FindIndex(predicate);
			if (leaderIndex != -1)
			{
				VisibleRiderItem item = list[leaderIndex];
				list.RemoveAt(leaderIndex);
               
				list.Insert(0, item);
			}
		}

		/// <summary>
		/// Applies visibleRiders to the scene: removes riders no longer listed, swaps model and
		/// bare object while keeping the lane, and creates new riders with a placeholder title.
		/// </summary>
		void UpdateRidersVisibility()
		{
			UpdateVisibleRiders();

			// removing riders 
			foreach (int riderId in riderObjects.Keys.ToArray())
			{
				if (!visibleRiders.ContainsKey(riderId))
				{
					ARLaneObject arObject = riderObjects[riderId];
					// A finished rider whose object is still visible is kept so it can fade out.
					if (arObject.IsAtFinish && arObject.VisibilityLevel > 0f)
					{
						continue;
					}
					DestroyRider(riderId);
					DestroyRiderTitle(riderId);
				}
			}
        	
            
			foreach (VisibleRiderItem item in visibleRiders.Values)
			{
				IRouteRider rider = item.Rider;
                
				bool createRiderModel = item.ShowModel;
				ARLaneObject lastLaneObject;
				if (riderObjects.TryGetValue(rider.Id, out lastLaneObject))
				{
					if (lastLaneObject is BaseRenderer)
					{
						// create object
						if (!createRiderModel)
						{
							float lane = lastLaneObject.Lane;

							// Only the scene object is replaced; the title stays, so the title map
							// and object map keep the same Ids.
							DestroyRider(rider.Id);
							CreateRiderObject(rider, lane);
						}
					}
					else
					{
						// create model
						if (createRiderModel)
						{
							float lane = lastLaneObject.Lane;

							DestroyRider(rider.Id);
							CreateRiderModel(rider, lane);
						}
					}
				}
				else
				{
					if (createRiderModel)
					{
						CreateRiderModel(rider, item.Lane);
					}
					else
					{
						CreateRiderObject(rider, item.Lane);
					}
					
					CreateRiderTitleObject(rider);
				}
			}

			UpdateMainRiderVisibility();
		}

		/// <summary>
		/// With a panorama the main rider's object is always shown; in first person it is shown
		/// only when CameraDistanceError exceeds 5; at other follow distances it is shown.
		/// </summary>
		void UpdateMainRiderVisibility()
		{
			if (RouteVideo.Rider == null) { return; }
			ARLaneObject arObject;
			if (!riderObjects.TryGetValue(RouteVideo.Rider.Id, out arObject)) { return; }

			if (SelectedPanorama != null)
			{
				arObject.gameObject.SetActive(true);
			}
			else
			{
				if (RouteVideo.VideoPlayerControl.CameraFollowDistance <= 0)
				{
					bool showArObject = RouteVideo.VideoPlayerControl.CameraDistanceError > 5;
					arObject.gameObject.SetActive(showArObject);
				}
				else
				{
					arObject.gameObject.SetActive(true);
				}
			}
		}
		
		/// <summary>
		/// Runs every second; turns a placeholder into a full title the first time it is visible
		/// and fades name and value canvases in or out over 0.3 s.
		/// </summary>
		void UpdateRiderTitlesVisibility()
		{
			Dictionary<int, bool> visible = GetVisibleRiderTitles();
			foreach (int riderId in visible.Keys)
			{
				bool visibility = visible[riderId];

				UIRect nameView = riderNameViews[riderId];
				if (visibility && !(nameView is RiderNameView))
				{
					DestroyRiderTitle(riderId);
					// Reads riders by Id, so every title Id must still be a registered rider.
					CreateRiderTitle(riders[riderId]);
				}

				Canvas nameCanvas = nameView.GetComponent<Canvas>();
				if (visibility)
				{
					if (!nameCanvas.enabled)
					{
						nameCanvas.enabled = true;
						nameView.SetAlphaAnimated(1, 0.3f);
					}

					RiderValueView valueView;
					if (riderValueViews.TryGetValue(riderId, out valueView) &&
					    !valueView.CanvasComponent.enabled)
					{
						valueView.CanvasComponent.enabled = true;
						valueView.SetAlphaAnimated(1, 0.3f);
					}
				}
				else
				{
					if (nameCanvas.enabled)
					{
						// The canvas is disabled only after the fade-out completes.
						nameView.SetAlphaAnimated(0, 0.3f, () => { nameCanvas.enabled = false; });
					}

					RiderValueView valueView;
					if (riderValueViews.TryGetValue(riderId, out valueView) &&
					    valueView.CanvasComponent.enabled)
					{
						valueView.SetAlphaAnimated(0, 0.3f, () => { valueView.CanvasComponent.enabled = false; });
					}
				}
			}
		}
		
		/// <summary>
		/// Positions, scales and fades every title each frame; it relies on each title Id having a
		/// rider object, which holds because both are created and destroyed together.
		/// </summary>
		void UpdateRiderTitles()
		{
			foreach (int riderId in riderNameViews.Keys)
			{
				ARLaneObject riderObject = riderObjects[riderId];
                
				UIRect nameView = riderNameViews[riderId];
				RiderValueView valueView;
				riderValueViews.TryGetValue(riderId, out valueView);
                
				// Titles hide when the rider object is inactive or more than 200 from the camera
				// along the route; value views show only within 30.
				float distance = (float) Math.Abs(riderObject.Distance - CameraDistance);
				if (!riderObject.gameObject.activeSelf || distance > 200)
				{
					nameView.Active = false;
                    
					if (valueView != null)
					{
						valueView.Active = false;
					}

					continue;
				}
				else
				{
					nameView.Active = true;
                    
					if (valueView != null)
					{
						valueView.Active = distance < MaxValueViewVisibleDistance;
					}
				}

				float nameViewAlpha = GetNameViewAlpha(distance);
				// Alpha is only written when below 1, so at full alpha the value left by the fade
				// animations stands.
				if (nameViewAlpha < 1) { nameView.Alpha = nameViewAlpha; }

				float valueViewAlpha = GetValueViewAlpha(distance);
				if (valueViewAlpha < 1 && valueView != null) { valueView.Alpha = valueViewAlpha; }

				// Running hides the value view and forces the name view into its lower position.
				if (sportProfile == SportProfile.Running)
				{
					// second view is always hidden at running, distance indicator is used instead
					if (valueView != null) { valueView.Active = false; }
					
					// making health/jumbotron indicator always at start position
					valueViewAlpha = 0;
				}
				
				float distanceScale = GetDistanceScale(distance);
				// The scale is floored at 0.1; at distance 5 it is 0.5, and at distance 0.5 it
				// would be 0.05 and becomes 0.1.
				distanceScale = Mathf.Max(0.1f, distanceScale);
				
				Vector3 viewScale = 5 * uiScale * distanceScale;

				Quaternion cameraRotation = UnityCamera.transform.rotation;
				// Labels on riders behind the camera distance are turned 180 degrees about Y so
				// they still face the camera.
				if (riderObject.Distance < CameraDistance)
				{
					cameraRotation *= Quaternion.Euler(0f, 180f, 0f);
				}

				// upper views position
				float inRiderPosition = VTMath.Lerp(75f, 1f, 80f, 0f, distance);
				inRiderPosition = Mathf.Clamp01(inRiderPosition);
				
				const float upSpace = 14f;
				float viewYOffset = Mathf.Lerp(
					-0.5f * Route.RiderScale, 0.6f * Route.RiderScale, inRiderPosition);
				float inRiderViewYOffset = viewYOffset + viewScale.y * (0.5f * nameView.Height);
				float outRiderViewYOffset = viewYOffset + viewScale.y * (upSpace + 0.5f * nameView.Height + 5);
				// The name view rises as the value view's alpha grows, leaving room for the value
				// view beneath it.
				float currentYOffset = Mathf.Lerp(inRiderViewYOffset, outRiderViewYOffset, valueViewAlpha);
				
				const float zOffset = 0;
				// Cancels the rider's vertical position offset, scaled by the route's rider scale.
				float visualYOffset = -Route.RiderScale * riderObject.PositionOffset.y;
				
				nameView.transform.localScale = viewScale;
				nameView.transform.position = riderObject.transform.position +
				                                cameraRotation *
				                                new Vector3(0, currentYOffset + visualYOffset, zOffset);
				nameView.transform.rotation = cameraRotation;
                
				if (valueView != null)
				{
					float newYOffset = viewYOffset + viewScale.y * (0.5f * upSpace);
					valueView.transform.localScale = viewScale;
					valueView.transform.position = riderObject.transform.position +
					                                cameraRotation *
					                                new Vector3(0, newYOffset + visualYOffset, zOffset);
					valueView.transform.rotation = cameraRotation;
				}
			}
		}

		/// <summary>
		/// Runs every half second; fills each shown value view with power as percent of FTP or
		/// watts per kilogram, and sets a progress bar.
		/// </summary>
		void UpdateRiderTitlesValues()
		{
			foreach (int riderId in riderNameViews.Keys)
			{
				RiderValueView valueView;
				if (riderValueViews.TryGetValue(riderId, out valueView))
				{
					if (!valueView.Active || !valueView.CanvasComponent.enabled) { continue; }

					IRouteRider rider = riders[riderId];
					double power = rider.GetCurrentValue(SydenorAttribute.Power);
					if (double.IsNaN(power)) { power = 0; }

					if (PowerUnit == PowerUnit.Ftp)
					{
						valueView.SetUnit("%FTP");
					
						double ftpPercentage = 0;
						if (rider.Ftp > 0)
						{
							// With power 250 and FTP 200 the value is 125; an FTP of 0 leaves it
							// at 0.
							ftpPercentage = 100 * (power / rider.Ftp);
						}
						string value = PercentFormatter.FormatValue(ftpPercentage);
						valueView.SetValue(value);
					}
					else if (PowerUnit == PowerUnit.WattPerKg)
					{
						double wattsKg = 0;
						if (rider.Weight > 0)
						{
							// With power 250 and weight 75 this gives 3.33, split by the formatter
							// into value and unit.
							wattsKg = power / rider.Weight;
						}
						string[] valueParts = WattKgFormatter.FormatParts(wattsKg);
					
						valueView.SetUnit(valueParts[1]);
						valueView.SetValue(valueParts[0]);
					}

					// Progress maps half FTP to 0 and 1.5 FTP to 1: with FTP 200 and 250 W it is
					// 0.75; with FTP 0 both ends are equal and Unity's InverseLerp returns 0. Any
					// other PowerUnit still gets a progress update.
					float progress = Mathf.InverseLerp(0.5f * (float) rider.Ftp, 1.5f * (float) rider.Ftp, (float) power);
					progress = Mathf.Clamp01(progress);
					valueView.SetProgress(progress);
				}
			}
		}
		
		/// <summary>
		/// Casts a ray of up to 200 from the camera to each active title; a title counts as visible
		/// only when its own collider is hit first. The main rider's and group leader's titles are
		/// always visible, and another title is also hidden when it lies in the way of theirs.
		/// </summary>
		Dictionary<int, bool> GetVisibleRiderTitles()
		{
			Dictionary<int, bool> visible = new Dictionary<int, bool>();

			int mainRiderId = RouteVideo.Rider != null ? RouteVideo.Rider.Id : -1;
			UIRect mainRiderName;
			riderNameViews.TryGetValue(mainRiderId, out mainRiderName);

			int groupLeaderId = GetGroupLeaderId();
			UIRect groupLeaderName;
			riderNameViews.TryGetValue(groupLeaderId, out groupLeaderName);

			Vector3 cameraPosition = UnityCamera.transform.position;
			const float viewDistance = 200f;
			
			foreach (int riderId in riderNameViews.Keys)
			{
				UIRect nameView = riderNameViews[riderId];
				if (!nameView.Active) { continue; }

				Vector3 ray = nameView.transform.position - cameraPosition;

				bool visibility = true;
				bool blockedByMainRider = false;
				bool blockedByGroupLeader = false;
				
				if (riderId != mainRiderId && riderId != groupLeaderId)
				{
					RaycastHit riderHit;
					visibility = Physics.Raycast(cameraPosition, ray, out riderHit, viewDistance) &&
								riderHit.transform == nameView.transform;

					if (visibility && mainRiderName != null && mainRiderName.Active)
					{
						ray = mainRiderName.transform.position - cameraPosition;
						blockedByMainRider = Physics.Raycast(cameraPosition, ray, out riderHit, viewDistance) &&
						                    riderHit.transform == nameView.transform;
					}
					
					if (visibility && groupLeaderName != null && groupLeaderName.Active)
					{
						ray = groupLeaderName.transform.position - cameraPosition;
						blockedByGroupLeader = Physics.Raycast(cameraPosition, ray, out riderHit, viewDistance) &&
						                    riderHit.transform == nameView.transform;
					}
				}
				
				visible[riderId] = visibility && !blockedByMainRider && !blockedByGroupLeader;
			}

			return visible;
		}

		bool IsMainRider(IRouteRider rider)
		{
			return RouteVideo.Rider != null && RouteVideo.Rider.Id == rider.Id;
		}

		/// <summary>
		/// Only NetRider or TestRider instances can be group leader, and only while
		/// GroupLeaderUserId is positive.
		/// </summary>
		bool IsGroupLeader(IRouteRider rider)
		{
			if (rider is NetRider || rider is TestRider)
			{
				if (GroupLeaderUserId > 0)
				{
					return rider.UserId == GroupLeaderUserId;
				}
			}
			
			return false;
		}

		/// <summary>
		/// Returns the first registered rider of any type with the leader's user Id, or -1.
		/// </summary>
		int GetGroupLeaderId()
		{
			if (GroupLeaderUserId > 0)
			{
				foreach (IRouteRider rider in riders.Values)
				{
					if (rider.UserId == GroupLeaderUserId)
					{
						return rider.Id;
					}
				}
			}
			
			return -1;
		}
		
		/// <summary>
		/// Main rider first, then group leader, then everyone else.
		/// </summary>
		Color GetRiderTitleBackgroundColor(IRouteRider rider)
		{
			if (IsMainRider(rider)) { return Colors.Blue50; }
			if (IsGroupLeader(rider)) { return Colors.Yellow70; }
			return Colors.Black50;
		}
		
		/// <summary>
		/// All three bands currently scale by a tenth of the distance, each further shaped by its
		/// own VTMath.Lerp factor.
		/// </summary>
		const float Distance1Scale = 1 / 10f;
		const float Distance2Scale = 1 / 10f;
		const float Distance3Scale = 1 / 10f;

		/// <summary>
		/// Below 0 and from 200 on the scale is 0; under 10 it grows linearly, so distance 5 gives
		/// 0.5.
		/// </summary>
		float GetDistanceScale(float riderDistance)
		{
			if (riderDistance < 0) { return 0; }
			if (riderDistance < 10) { return Distance1Scale * riderDistance; }
			if (riderDistance < 80) { return Distance2Scale * riderDistance * VTMath.Lerp(10, 1, 80, 0.5f, riderDistance); }
			if (riderDistance < 200) { return Distance3Scale * riderDistance * VTMath.Lerp(80, 0.5f, 200, 0.1f, riderDistance); }
			return 0;
		}
		
		float GetNameViewAlpha(float riderDistance)
		{
			// Built from the points 195 with alpha 1 and 200 with alpha 0, matching the 195 title
			// cutoff in UpdateVisibleRiders and the 200 hide distance in UpdateRiderTitles, and
			// clamped to 0 to 1.
			float alpha = VTMath.Lerp(195, 1, 200, 0, riderDistance);
			return Mathf.Clamp01(alpha);
		}

		float GetValueViewAlpha(float riderDistance)
		{
			// Built from the points 25 with alpha 1 and MaxValueViewVisibleDistance with alpha 0,
			// clamped to 0 to 1.
			float alpha = VTMath.Lerp(25, 1, MaxValueViewVisibleDistance, 0, riderDistance);
			return Mathf.Clamp01(alpha);
		}

		/// <summary>
		/// Re-reads the overtaking distance for the stored sport profile and hides the panorama at
		/// once when it is switched off.
		/// </summary>
		public void Handle(UserSettingsChangedMessage message)
		{
			UserSettingsData userSettings = userManager.GetSettings();
			OvertakingThreshold = (float) userSettings.GetOvertakingDistance(sportProfile);
			if (AllowPanorama != userSettings.AllowPanorama)
			{
				AllowPanorama = userSettings.AllowPanorama;
				if (!AllowPanorama)
				{
					HidePanorama();
				}
			}
		}
	}
}
