/*
 * Stores a recorded AR route as per-frame arrays (camera positions and rotations, visibility, SLAM
 * segment starts with their projection parameters, spherical-harmonics lighting) plus keyed curves
 * for light rotation, shadow intensity and lane side offsets. LoadData fills it from the
 * serializable ARRouteData, converting vectors to Unity types. It then derives smoothed positions
 * and trajectory orientations from CameraPositions. ToARRouteData converts it back. Float-frame
 * getters clamp to the first and last entry and blend the two neighbouring frames. Integer "At"
 * getters only clamp. Light and shadow curves are keyed by distance rather than frame.
 */
using System;
using System.Linq;
using UnityEngine;
using PeldaRia.Maths;
using PeldaRia.Utils;
using UnityEngine.Rendering;

namespace PeldaRia.AR
{
    public class ARRoute
    {
        /// <summary>
        /// Width in frames of the projection blend around each SLAM segment boundary, split evenly:
        /// 15 frames before it and 15 after.
        /// </summary>
        private const float ProjectionSmoothFrames = 30f;
        public float RiderScale { get; set; } = 1f;
        /// <summary>
        /// Per-frame integer that GetVisibleSlamSegments adds to the current frame to find how far
        /// ahead segments are looked up.
        /// </summary>
        public int[] Visibility { get; set; }
        public Vector3[] CameraPositions { get; set; }
        public Vector3[] FilteredCameraPositions { get; set; }
        public Quaternion[] CameraRotations { get; set; }
        public Quaternion[] TrajectoryOrientation { get; set; }
        public float[] LightRotationFrames { get; set; }
        public Quaternion[] LightRotations { get; set; }
        public float[] ShadowIntensityFrames { get; set; }
        public float[] ShadowIntensities { get; set; }
        public SphericalHarmonicsL2[] SphericalHarmonics { get; set; }
        /// <summary>
        /// Ascending start frames of SLAM segments. ProjectionParameters is indexed in parallel
        /// with it.
        /// </summary>
        public int[] SlamSegments { get; set; }
        public CameraProjectionParameters[] ProjectionParameters { get; set; }
        public bool LeftHanded { get; set; }
        public int VideoFrameOffset { get; set; }
        public float CameraHeight { get; set; }
        // objects jump between lanes
        // if we don't add some margins
        public float RouteMargin { get; private set; } = 2f;
        /// <summary>
        /// Key frames must be sorted ascending for the binary search in GetLeftSideOffset, and pair
        /// by index with LeftSideOffsets. The right-side arrays follow the same rules.
        /// </summary>
        public int[] LeftSideOffsetFrames;
        public float[] LeftSideOffsets;
        public int[] RightSideOffsetFrames;
        public float[] RightSideOffsets;
        /// <summary>
        /// Both arrays must be set. If either is null, GetLeftSideOffset falls back to
        /// DefaultLeftSideOffset.
        /// </summary>
        public bool HasLeftSideOffsets
        {
            get { return LeftSideOffsetFrames != null && LeftSideOffsets != null; }
        }
        public bool HasRightSideOffsets
        {
            get { return RightSideOffsetFrames != null && RightSideOffsets != null; }
        }
        /// <summary>
        /// Used as the upper bound by the position, rotation and trajectory getters, so those
        /// arrays are expected to have as many entries as CameraPositions.
        /// </summary>
        public int FrameCount
        {
            get { return CameraPositions.Length; }
        }

        /// <summary>
        /// The left side is the near side (offset 0) on left-handed routes and the far side (offset
        /// 4) otherwise. DefaultRightSideOffset is the mirror of this.
        /// </summary>
        private float DefaultLeftSideOffset
        {
            get
            {
                if(LeftHanded)
                {
                    return DefaultNearSideOffset;
                }
                else
                {
                    return DefaultFarSideOffset;
                }
            }
        }

        private float DefaultRightSideOffset
        {
            get
            {
                if(LeftHanded)
                {
                    return DefaultFarSideOffset;
                }
                else
                {
                    return DefaultNearSideOffset;
                }
            }
        }

        const float DefaultNearSideOffset = 0f;
        const float DefaultFarSideOffset = 4f;

        /// <summary>
        /// Clamps out-of-range frames to the first or last entry. A null or empty Visibility gives
        /// 0.
        /// </summary>
        public int GetVisibilityAt(int frame)
        {
            if(Visibility == null || Visibility.Length == 0)
            {
                return 0;
            }

            if (frame <= 0)
                return Visibility[0];

            if (frame >= Visibility.Length)
                return Visibility[Visibility.Length - 1];

            return Visibility[frame];
        }

        /// <summary>
        /// Blends between the two frames around a fractional frame. For frame 3.25, Ceiling gives f
        /// = 4 and t = 3.25 - 3 = 0.25, so the result is 25% of the way from Visibility[3] to
        /// Visibility[4]. An exact frame such as 3.0 gives f = 3 and t = 1, which returns
        /// Visibility[3] itself. Bounds come from Visibility.Length, not FrameCount.
        /// </summary>
        public float GetVisibility(float frame)
        {
            if(Visibility == null || Visibility.Length == 0)
            {
                return 0;
            }

            int f = (int)Math.Ceiling(frame);

            if (f <= 0)
                return Visibility[0];
            if (f >= Visibility.Length)
                return Visibility[Visibility.Length - 1];

            float t = frame - (f - (1));

            return Mathf.Lerp(Visibility[f - 1], Visibility[f], t);
        }

        /// <summary>
        /// Frames below 0 return the first position and frames at or past FrameCount return the
        /// last.
        /// </summary>
        public Vector3 GetCameraPositionAt(int frame)
        {
            if (frame <= 0)
                return CameraPositions[0];

            if (frame >= FrameCount)
                return CameraPositions[CameraPositions.Length - 1];

            return CameraPositions[frame];
        }

        /// <summary>
        /// Uses the same Ceiling-based blend as GetVisibility. With FrameCount 10, frame 9.2 rounds
        /// up to 10 and returns the last position, while frame 8.5 blends positions 8 and 9 at t =
        /// 0.5.
        /// </summary>
        public Vector3 GetCameraPosition(float frame)
        {
            int f = (int)Math.Ceiling(frame);
            if (f <= 0)
                return CameraPositions[0];

            if (f >= FrameCount)
                return CameraPositions[CameraPositions.Length - 1];

            float t = frame - (f - (1));

            return Vector3.Lerp(CameraPositions[f - 1], CameraPositions[f], t);
        }

        /// <summary>
        /// Same clamping as GetCameraPositionAt, applied to the smoothed positions built by
        /// CreateFilteredCameraPositions.
        /// </summary>
        public Vector3 GetFilteredCameraPositionAt(int frame)
        {
            if (frame <= 0)
                return FilteredCameraPositions[0];

            if (frame >= FrameCount)
                return FilteredCameraPositions[FilteredCameraPositions.Length - 1];

            return FilteredCameraPositions[frame];
        }

        /// <summary>
        /// Same blend as GetCameraPosition, over the smoothed positions.
        /// </summary>
        public Vector3 GetFilteredCameraPosition(float frame)
        {
            int f = (int)Math.Ceiling(frame);
            if (f <= 0)
                return FilteredCameraPositions[0];

            if (f >= FrameCount)
                return FilteredCameraPositions[FilteredCameraPositions.Length - 1];

            float t = frame - (f - (1));

            return Vector3.Lerp(FilteredCameraPositions[f - 1], FilteredCameraPositions[f], t);
        }

        public Quaternion GetCameraRotationAt(int frame)
        {
            if (frame <= 0)
                return CameraRotations[0];

            if (frame >= FrameCount)
                return CameraRotations[CameraRotations.Length - 1];

            return CameraRotations[frame];
        }

        /// <summary>
        /// Blends with Slerp rather than Lerp so the result stays a unit rotation between the two
        /// neighbouring frames.
        /// </summary>
        public Quaternion GetCameraRotation(float frame)
        {
            int f = (int)Math.Ceiling(frame);
            if (f <= 0)
                return CameraRotations[0];
            if (f >= FrameCount)
                return CameraRotations[CameraRotations.Length - 1];

            float t = frame - (f - (1));

            return Quaternion.Slerp(CameraRotations[f - 1], CameraRotations[f], t);
        }

        /// <summary>
        /// Returns the last segment whose start is at or before the frame. With SlamSegments {0,
        /// 100, 250}, frame 120 stops at i = 2 (250 &gt; 120) and returns 1. Any frame below
        /// SlamSegments[1] returns 0, and any frame at or past the last start returns the last
        /// index. An empty array returns -1.
        /// </summary>
        public int GetSlamSegmentIndex(float frame)
        {
            for (int i = 1; i < SlamSegments.Length; i++)
            {
                if(SlamSegments[i] > frame)
                {
                    return i - 1;
                }
            }

            return SlamSegments.Length - 1;
        }

        /// <summary>
        /// The end is exclusive: it is the next segment's start, or FrameCount for the last
        /// segment. With {0, 100, 250} and 300 frames, index 2 gives 250..300. Out-of-range indexes
        /// are clamped first.
        /// </summary>
        public void GetSlamSegmentRange(int index, out int start, out int end)
        {
            index = Mathf.Clamp(index, 0, SlamSegments.Length - 1);

            start = SlamSegments[index];
            if(index < SlamSegments.Length - 1)
            {
                end = SlamSegments[index + 1];
            }
            else
            {
                end = FrameCount;
            }
        }

        /// <summary>
        /// The visibility at the frame, or the default when that is 0, is treated as a frame
        /// distance. With segments {0, 100, 250}, frame 90 and visibility 30, start is segment 0
        /// and end is the segment at frame 120, which is 1.
        /// </summary>
        public void GetVisibleSlamSegments(int frame, out int start, out int end, float defultVisibility = 0f)
        {
            float ve = GetVisibilityAt(frame);
            if(ve == 0f)
            {
                ve = defultVisibility;
            }
            start = GetSlamSegmentIndex(frame);
            end = GetSlamSegmentIndex(frame + ve);
        }

        /// <summary>
        /// Blends parameters across segment boundaries so the projection does not jump. With
        /// segments {0, 100}, frame 95 is in segment 0 and within 15 frames of 100, so t = 0.5 -
        /// 5/30 ≈ 0.33 toward segment 1. Frame 105 is in segment 1 with t = 0.5 + 5/30 ≈ 0.67. At
        /// frame 100, t = 0.5, so both sides meet. In a segment shorter than 30 frames, the entry
        /// blend is checked first and wins.
        /// </summary>
        public CameraProjectionParameters GetCameraProjectionParameters(float frame)
        {
            int index = GetSlamSegmentIndex(frame);

            index = Mathf.Clamp(index, 0, ProjectionParameters.Length - 1);
            var param = ProjectionParameters[index];
            int segFrame = SlamSegments[index];

            // Smooth out segment transitions
            if (index > 0 && frame < segFrame + (ProjectionSmoothFrames / 2f))
            {
                float t = 0.5f + (frame - segFrame) / ProjectionSmoothFrames;
                return CameraProjectionParameters.Lerp(ProjectionParameters[index - 1], param, t);
            }
            // Blend toward the next segment when the frame is within half the window before its
            // start. The last segment has no next start, so it skips this.
            if (index < SlamSegments.Length - 1)
            {
                int nextSegFrame = SlamSegments[index + 1];
                if (frame > nextSegFrame - (ProjectionSmoothFrames / 2f))
                {
                    float t = 0.5f - (nextSegFrame - frame) / ProjectionSmoothFrames;
                    var next = ProjectionParameters[index + 1];
                    return CameraProjectionParameters.Lerp(param, next, t);
                }
            }
            return param;
        }

        /// <summary>
        /// When alpha is 0 the parameters are treated as absent and the camera's projection is left
        /// unchanged. Both branches below change one extent so that cx / cy ends equal to the
        /// screen aspect.
        /// </summary>
        public void SetCameraProjection(float frame, Camera camera, bool fitInside = false)
        {
            var cp = GetCameraProjectionParameters(frame);

            if(cp.alpha != 0)
            {
                float desiredAspect = cp.cx / cp.cy;
                float currentAspect = (float)Screen.width / Screen.height;

                float cx = cp.cx;
                float cy = cp.cy;

                // fitInside enlarges one extent. With cx 640 and cy 360 (aspect ≈ 1.78) on a 2.0
                // screen, cx grows to 720, so the view covers more than the parameters describe.
                if(fitInside)
                {
                    // Lose some pixels by fitting into parameters
                    if(currentAspect > desiredAspect)
                    {
                        // wider
                        cx = cy * currentAspect;
                    }
                    if(currentAspect < desiredAspect)
                    {
                        // taller
                        cy = cx * (1 / currentAspect);
                    }
                } else
                {
                    if(currentAspect < desiredAspect)
                    {
                        // wider
                        cx = cy * currentAspect;
                    }
                    if(currentAspect > desiredAspect)
                    {
                        // taller
                        cy = cx * (1 / currentAspect);
                    }
                }

                // The near and far planes come from the camera, so only the field of view is
                // replaced.
                camera.projectionMatrix = GetCameraProjectionMatrix(cp.alpha, cp.beta, cx, cy, camera.nearClipPlane, camera.farClipPlane);
            }
        }

        /// <summary>
        /// Builds a symmetric perspective matrix in Unity's camera convention, looking down -z. The
        /// x scale is alpha/cx and the y scale is beta/cy, and there are no off-centre terms.
        /// </summary>
        private Matrix4x4 GetCameraProjectionMatrix(float alpha, float beta, float cx, float cy, float nearClipPlane, float farClipPlane)
        {
            Matrix4x4 projectionMatrix = new Matrix4x4();
            // p and p2 map depth so that z = -near gives clip depth -1 and z = -far gives +1. At z
            // = -n, p·(-n) + p2 = -n, and w = n, so the result is -1.
            float p = -(farClipPlane + nearClipPlane) / (farClipPlane - nearClipPlane);
            float p2 = -(2.0f * farClipPlane * nearClipPlane) / (farClipPlane - nearClipPlane);
            projectionMatrix.SetRow(0, new Vector4(alpha / cx, 0f, 0f, 0f));
            projectionMatrix.SetRow(1, new Vector4(0f, beta / cy, 0f, 0f));
            projectionMatrix.SetRow(2, new Vector4(0f, 0f, p, p2));
            // The -1 copies -z into w to perform the perspective divide.
            projectionMatrix.SetRow(3, new Vector4(0f, 0f, -1f, 0f));
            return projectionMatrix;
        }

        public ARRoute(ARRouteData data)
        {
            LoadData(data);
        }

        /// <summary>
        /// Leaves every array null. A caller must set them and then call
        /// CreateFilteredCameraPositions and CreateTrajectoryOrientations, as LoadData does, before
        /// using the getters that read them.
        /// </summary>
        public ARRoute() { }

        /// <summary>
        /// Copies the positions, then runs three passes of a three-point average over the interior.
        /// The first and last positions stay fixed. Arrays shorter than 3 are only copied.
        /// </summary>
        public void CreateFilteredCameraPositions()
        {
            var filtered = new Vector3[CameraPositions.Length];
            for(int i = 0; i < CameraPositions.Length; i += 1)
            {
                filtered[i] = CameraPositions[i];
            }

            // Each pass updates in place, so filtered[i - 1] is already smoothed when point i is
            // averaged. For x values 0,0,3,0,0, pass one gives 0, 1, 1.333, 0.444, 0.
            for(int r = 0; r < 3; r += 1)  
            {
                for (int i = 1; i < filtered.Length - 1; i += 1)
                {
                    filtered[i] = (filtered[i - 1] + filtered[i] + filtered[i + 1]) / 3f;
                }
            }

            FilteredCameraPositions = filtered;
        }

        /// <summary>
        /// Each interior orientation looks along the chord from the previous to the next smoothed
        /// position, keeping Vector3.up as up. FilteredCameraPositions must be built first.
        /// </summary>
        public void CreateTrajectoryOrientations()
        {
            var orientations = new Quaternion[FilteredCameraPositions.Length];
            for(int i = 1; i < FilteredCameraPositions.Length - 1; i += 1)
            {
                orientations[i] = Quaternion.LookRotation(FilteredCameraPositions[i + 1] - FilteredCameraPositions[i - 1], Vector3.up);
            }

            // The endpoints have only one neighbour, so they copy the orientation next to them.
            orientations[0] = orientations[1];
            orientations[FilteredCameraPositions.Length - 1] = orientations[FilteredCameraPositions.Length - 2];

            TrajectoryOrientation = orientations;
        }

        /// <summary>
        /// The Clamp to 0..FrameCount makes the two checks below the only out-of-range cases.
        /// </summary>
        public Quaternion GetTrajectoryOrientationAt(int frame)
        {
            var f = Mathf.Clamp(frame, 0, FrameCount);
            if (f <= 0)
                return TrajectoryOrientation[0];

            if (f >= FrameCount)
                return TrajectoryOrientation[TrajectoryOrientation.Length - 1];

            return TrajectoryOrientation[f];
        }

        /// <summary>
        /// Same Ceiling-based Slerp as GetCameraRotation, over the trajectory orientations.
        /// </summary>
        public Quaternion GetTrajectoryOrientation(float frame)
        {
            // Figure out what index we're working with
            frame = Mathf.Clamp(frame, 0, FrameCount);
            int f = (int)Math.Ceiling(frame);

            // Handle frames before the first key frame
            if (f <= 0)
                return TrajectoryOrientation[0];

            // Handle frames after the last frame
            if (f >= FrameCount)
                return TrajectoryOrientation[TrajectoryOrientation.Length - 1];

            // Use interpolation in between the two closest key points
            float t = frame - (f - (1));

            return Quaternion.Slerp(TrajectoryOrientation[f - 1], TrajectoryOrientation[f], t);
        }

        /// <summary>
        /// Keyed by distance, not frame. With keys {0, 100, 200}, distance 150 selects key 1, and
        /// InverseLerp gives t = 0.5 between rotations 1 and 2. Distance 250 selects the last key
        /// and returns its rotation. A distance at or below the first key stays on key 0, and t
        /// clamps to 0.
        /// </summary>
        public Quaternion GetLightDirection(float distance)
        {
            if(LightRotations == null || LightRotations.Length == 0) {
                // Fallback when no light keys were loaded: a rotation of 90 degrees about x, which
                // points forward straight down.
                return Quaternion.Euler(new Vector3(90f, 0f, 0f));
            }
            var frame = 0;

            // Finds the last key strictly below the distance. This assumes the keys are ascending
            // and LightRotations has one entry per key.
            for (int i = 0; i < LightRotationFrames.Length; i++)
            {
                if(LightRotationFrames[i] < distance)
                {
                    frame = i;
                }
            }

            if(frame + 1 == LightRotations.Length)
            {
                return LightRotations[LightRotations.Length - 1];
            }

            float frameStart = LightRotationFrames[frame];
            float frameEnd = LightRotationFrames[frame + 1];

            float t = Mathf.InverseLerp(frameStart, frameEnd, distance);

            var rotationStart = LightRotations[frame];
            var rotationEnd = LightRotations[frame + 1];

            return Quaternion.Slerp(rotationStart, rotationEnd, t);
        }

        /// <summary>
        /// Same key search and clamping as GetLightDirection, blending scalars. With no keys,
        /// intensity is 1.
        /// </summary>
        public float GetShadowIntensity(float distance)
        {
            if(ShadowIntensities == null || ShadowIntensities.Length == 0) {
                return 1f;
            }
            var frame = 0;

            for (int i = 0; i < ShadowIntensityFrames.Length; i++)
            {
                if(ShadowIntensityFrames[i] < distance)
                {
                    frame = i;
                }
            }

            if(frame + 1 == ShadowIntensities.Length)
            {
                return ShadowIntensities[ShadowIntensities.Length - 1];
            }

            float frameStart = ShadowIntensityFrames[frame];
            float frameEnd = ShadowIntensityFrames[frame + 1];

            float t = Mathf.InverseLerp(frameStart, frameEnd, distance);

            var intensityStart = ShadowIntensities[frame];
            var intensityEnd = ShadowIntensities[frame + 1];

            return Mathf.Lerp(intensityStart, intensityEnd, t);
        }

        /// <summary>
        /// Interpolates keyed offsets. With frames {10, 20, 30} and offsets {1, 2, 4}, frame 14.3
        /// rounds up to 15. BinarySearch returns ~1, giving index 1, and t = InverseLerp(10, 20,
        /// 14.3) = 0.43, so the result is 1.43. Frame 9.5 rounds to 10, matches index 0 and returns
        /// 1. Frame 31 gives index 3 and returns 4.
        /// </summary>
        public float GetLeftSideOffset(float frame)
        {
            if(!HasLeftSideOffsets)
            {
                return DefaultLeftSideOffset;
            }

            // Find the closest key frame
            int intFrame = (int)Math.Ceiling(frame);
            // A match returns its index, and a miss returns the complement of the first larger
            // key's position. Either way, index ends as the first key at or above intFrame.
            int index = Array.BinarySearch(LeftSideOffsetFrames, intFrame);

            // Convert bitmask to insert position
            if(index < 0)
            {
                index = ~index;
            }

            // Handle frames before / after the first and last key frame
            if(index == 0)
            {
                return LeftSideOffsets[0];
            }
            // The frame is past every key, so the last offset holds.
            if(index == LeftSideOffsetFrames.Length)
            {
                return LeftSideOffsets[LeftSideOffsetFrames.Length - 1];
            }

            // Use interpolation in between the two closest key points
            float t = Mathf.InverseLerp(LeftSideOffsetFrames[index - 1], LeftSideOffsetFrames[index], frame);
            return Mathf.Lerp(LeftSideOffsets[index - 1], LeftSideOffsets[index], t);
        }

        /// <summary>
        /// Mirror of GetLeftSideOffset over the right-side arrays.
        /// </summary>
        public float GetRightSideOffset(float frame)
        {
            if(!HasRightSideOffsets)
            {
                return DefaultRightSideOffset;
            }

            // Find the closest key frame
            int intFrame = (int)Math.Ceiling(frame);
            int index = Array.BinarySearch(RightSideOffsetFrames, intFrame);

            // Convert bitmask to insert position
            if(index < 0)
            {
                index = ~index;
            }

            // Handle frames before / after the first and last key frame
            if(index == 0)
            {
                return RightSideOffsets[0];
            }
            if(index == RightSideOffsetFrames.Length)
            {
                return RightSideOffsets[RightSideOffsetFrames.Length - 1];
            }

            // Use interpolation in between the two closest key points
            float t = Mathf.InverseLerp(RightSideOffsetFrames[index - 1], RightSideOffsetFrames[index], frame);
            return Mathf.Lerp(RightSideOffsets[index - 1], RightSideOffsets[index], t);
        }

        /// <summary>
        /// Arrays without conversion are assigned by reference rather than copied. The derived
        /// arrays are rebuilt at the end.
        /// </summary>
        public void LoadData(ARRouteData data)
        {
            this.Visibility = data.Visibility;
            // -1 in VideoFrameOffsetMac means it is unset, so VideoFrameOffset is used.
            this.VideoFrameOffset = data.VideoFrameOffsetMac != -1 ? data.VideoFrameOffsetMac : data.VideoFrameOffset;
            this.LeftHanded = data.LeftHanded;
            this.SlamSegments = data.SlamSegments;
            this.CameraHeight = data.CameraHeight;
            // A zero scale is replaced by 1.
            this.RiderScale = data.RiderScale != 0 ? data.RiderScale : 1;
            this.CameraPositions = data.CameraPositions.Select(x => x.ToUnityVector()).ToArray();
            this.ProjectionParameters = data.CameraProjectionParameters;
            this.CameraRotations = data.CameraRotations.Select(x => Quaternion.Euler(x.ToUnityVector())).ToArray();
            this.LeftSideOffsetFrames = data.LeftSideOffsetFrames;
            this.LeftSideOffsets = data.LeftSideOffsets;
            this.RightSideOffsetFrames = data.RightSideOffsetFrames;
            this.RightSideOffsets = data.RightSideOffsets;

            // Missing light keys become empty arrays, so GetLightDirection returns its downward
            // fallback. When keys exist, LightRotations is read as well.
            if(data.LightRotationFrames == null || data.LightRotationFrames.Length == 0) {
                this.LightRotationFrames = new float[] {};
                this.LightRotations = new Quaternion[] {};
            } else {
                this.LightRotations = data.LightRotations.Select(x => Quaternion.Euler(x.ToUnityVector())).ToArray();
                this.LightRotationFrames = data.LightRotationFrames;
            }

            if(data.ShadowIntensityFrames == null || data.ShadowIntensityFrames.Length == 0) {
                this.ShadowIntensityFrames = new float[] {};
                this.ShadowIntensities = new float[] {};
            } else {
                this.ShadowIntensities = data.ShadowIntensities;
                this.ShadowIntensityFrames = data.ShadowIntensityFrames;
            }

            SphericalHarmonics = LoadSphericalHarmonics(data.SphericalHarmonics);

            // These read CameraPositions, so they must run after it is assigned. The filtered
            // positions feed the orientations, so they must run in this order.
            CreateFilteredCameraPositions();
            CreateTrajectoryOrientations();
        }

        /// <summary>
        /// Reverses LoadData. The smoothed positions and trajectory orientations are not stored,
        /// because LoadData rebuilds them.
        /// </summary>
        public ARRouteData ToARRouteData()
        {
            var data = new ARRouteData();
            data.Visibility = this.Visibility;
            // VideoFrameOffsetMac keeps its default of -1, so reloading this data reads
            // VideoFrameOffset.
            data.VideoFrameOffset = this.VideoFrameOffset;
            data.LeftHanded = this.LeftHanded;
            data.SlamSegments = this.SlamSegments;
            data.CameraHeight = this.CameraHeight;
            data.RiderScale = this.RiderScale != 0 ? this.RiderScale : 1;
            data.CameraPositions = this.CameraPositions.Select(x => new VectorData(x)).ToArray();
            data.CameraProjectionParameters = ProjectionParameters;
            // Rotations are stored as Euler angles. LoadData turns them back with
            // Quaternion.Euler.
            data.CameraRotations = this.CameraRotations.Select(x => new VectorData(x.eulerAngles)).ToArray();
            data.LeftSideOffsetFrames = this.LeftSideOffsetFrames;
            data.LeftSideOffsets = this.LeftSideOffsets;
            data.RightSideOffsetFrames = this.RightSideOffsetFrames;
            data.RightSideOffsets = this.RightSideOffsets;
            if(LightRotationFrames == null || LightRotationFrames.Length == 0)
            {
                data.LightRotationFrames = new float[] {};
                data.LightRotations = (new Quaternion[] {}).Select(x => new VectorData(x.eulerAngles)).ToArray();
            } else
            {
                data.LightRotations = this.LightRotations.Select(x => new VectorData(x.eulerAngles)).ToArray();
                data.LightRotationFrames = this.LightRotationFrames;
            }

            if(ShadowIntensityFrames == null || ShadowIntensityFrames.Length == 0)
            {
                // Empty shadow data is written as one key at 0 with intensity 1. After loading,
                // GetShadowIntensity sees frame + 1 == 1 and returns 1, the same as the empty
                // default.
                data.ShadowIntensityFrames = new float[] {0};
                data.ShadowIntensities = new float[] {1f};
            }
            else
            {
                data.ShadowIntensities = this.ShadowIntensities;
                data.ShadowIntensityFrames = this.ShadowIntensityFrames;
            }

            data.SphericalHarmonics = StoreSphericalHarmonics(SphericalHarmonics);
            return data;
        }

        /// <summary>
        /// Each SphericalHarmonicsL2 holds 9 coefficients for each of 3 colour channels, so 27
        /// floats per entry, read channel by channel. 54 floats give 2 entries. Null or empty input
        /// gives null, which makes BaseRenderer skip ambient updates.
        /// </summary>
        private SphericalHarmonicsL2[] LoadSphericalHarmonics(float[] coefficients)
        {
            if (coefficients == null || coefficients.Length == 0)
            {
                // Don't change anything
                return null;
            }

            if(coefficients.Length % 27 != 0)
            {
                throw new ArgumentException("An array of SH coefficients must be divisible by 27.");
            }

            int c = 0;
            var shData = new SphericalHarmonicsL2[coefficients.Length / 27];
            for(int i = 0; i < coefficients.Length / 27; i++)
            {
                for(int ch = 0; ch < 3; ch++)
                {
                    for(int co = 0; co < 9; co++)
                    {
                        shData[i][ch, co] = coefficients[c++];
                    }
                }
            }
            return shData;
        }

        /// <summary>
        /// Writes the same 27-per-entry, channel-major layout that LoadSphericalHarmonics reads.
        /// </summary>
        private float[] StoreSphericalHarmonics(SphericalHarmonicsL2[] sphericalHarmonics)
        {
            if (sphericalHarmonics == null || sphericalHarmonics.Length == 0)
            {
                // Don't change anything
                return null;
            }

            int c = 0;
            var coefficients = new float[sphericalHarmonics.Length * 27];
            for(int i = 0; i < sphericalHarmonics.Length; i++)
            {
                for(int ch = 0; ch < 3; ch++)
                {
                    for(int co = 0; co < 9; co++)
                    {
                        coefficients[c++] = sphericalHarmonics[i][ch, co];
                    }
                }
            }
            return coefficients;
        }
    }


    /// <summary>
    /// Serializable form of ARRoute. Vectors are VectorData, and rotations are Euler angles.
    /// </summary>
    [Serializable]
    public class ARRouteData
    {
        public int[] Visibility;
        public VectorData[] CameraPositions;
        public VectorData[] CameraRotations;
        public float[] LightRotationFrames;
        public VectorData[] LightRotations;
        public float[] ShadowIntensityFrames;
        public float[] ShadowIntensities;
        public float[] SphericalHarmonics;
        public int[] SlamSegments;
        public CameraProjectionParameters[] CameraProjectionParameters;
        public bool LeftHanded;
        public int VideoFrameOffset;
        /// <summary>
        /// -1 marks this as unset for LoadData.
        /// </summary>
        public int VideoFrameOffsetMac = -1;
        // meters above the ground
        public float CameraHeight;
        public float RiderScale = 1f;
        public int[] LeftSideOffsetFrames;
        public float[] LeftSideOffsets;
        public int[] RightSideOffsetFrames;
        public float[] RightSideOffsets;
    }

    [Serializable()]
    public class CameraProjectionParameters
    {
        /// <summary>
        /// alpha and beta are divided by cx and cy to give the x and y scales of the projection
        /// matrix.
        /// </summary>
        public float alpha, beta, cx, cy;

        public CameraProjectionParameters Clone()
        {
            return new CameraProjectionParameters { alpha = alpha, beta = beta, cx = cx, cy = cy };
        }

        /// <summary>
        /// Blends each field linearly into a new instance, so the stored parameters are never
        /// modified.
        /// </summary>
        public static CameraProjectionParameters Lerp(CameraProjectionParameters a, CameraProjectionParameters b, float t)
        {
            return new CameraProjectionParameters
            {
                alpha = Mathf.Lerp(a.alpha, b.alpha, t),
                beta = Mathf.Lerp(a.beta, b.beta, t),
                cx = Mathf.Lerp(a.cx, b.cx, t),
                cy = Mathf.Lerp(a.cy, b.cy, t)
            };
        }
    }
}
