using PeldaRia.Video;
using UnityEngine;

namespace PeldaRia.AR
{
	/// <summary>
	/// An object of the AR scene drawn over the route video: it stands at a route distance, placed from the camera
	/// path of the video at the frame of that distance, and shows while that frame is near the current one.
	/// </summary>
	public class ARObject : MonoBehaviour
	{
		/// <summary>
		/// Frames over which an object fades in at the far end of its visibility.
		/// </summary>
		private const float FadeFrames = 10f;

		protected ARRoute route;
		protected float frame;

		public ARRoute Route
		{
			get => route;
			set => route = value;
		}

		public IVideoSync VideoSync { get; set; }

		public IVideoPlayer VideoPlayer { get; set; }

		/// <summary>
		/// Route distance of the object, in metres.
		/// </summary>
		public float Distance { get; set; }

		public string CustomUrl { get; set; }

		public ARObjectType ObjectType { get; set; }

		public Vector3 PositionOffset { get; set; }

		public Vector3 RotationOffset { get; set; }

		public Vector3 Scale { get; set; } = Vector3.one;

		/// <summary>
		/// Frames ahead of the camera from which the object shows, 0 for the route's visibility.
		/// </summary>
		public float ManualVisibility { get; set; }

		/// <summary>
		/// Position of the camera that the scene is drawn around (the scene is moved to keep numbers small).
		/// </summary>
		public Vector3 CameraPositionOffset { get; set; }

		/// <summary>
		/// Keys of the object's animation, sorted by frame; null for a still object.
		/// </summary>
		public ARObjectTimeTransform[] TimeTransforms { get; set; }

		/// <summary>
		/// 0 hidden, 1 fully visible.
		/// </summary>
		public float VisibilityLevel { get; private set; }

		protected virtual void Awake()
		{
		}

		protected virtual void Update()
		{
			if (route == null || VideoSync == null)
			{
				return;
			}

			frame = VideoSync.GetVideoFrameAtDistance(Distance);
			UpdateTransform();
		}

		public virtual void UpdateTransform()
		{
			var cameraRotation = GetCameraRotation(frame);
			transform.position = GetCameraPosition(frame) + cameraRotation * PositionOffset;
			transform.rotation = cameraRotation * Quaternion.Euler(RotationOffset);
			transform.localScale = Scale;
		}

		/// <summary>
		/// Moves the object along its animation keys to the video frame.
		/// </summary>
		public void UpdateByTimeDefinitions(float videoFrame)
		{
			var keys = TimeTransforms;
			if (keys == null || keys.Length == 0)
			{
				return;
			}

			int next = 0;
			while (next < keys.Length && keys[next].Frame < videoFrame)
			{
				next++;
			}

			ARObjectTimeTransform from;
			ARObjectTimeTransform to;
			if (next == 0)
			{
				from = to = keys[0];
			}
			else if (next == keys.Length)
			{
				from = to = keys[keys.Length - 1];
			}
			else
			{
				from = keys[next - 1];
				to = keys[next];
			}

			float t = to.Frame > from.Frame ? Mathf.Clamp01((videoFrame - from.Frame) / (to.Frame - from.Frame)) : 0f;
			Distance = Mathf.Lerp(from.Distance, to.Distance, t);
			PositionOffset = Vector3.Lerp(from.PositionOffset, to.PositionOffset, t);
			RotationOffset = Vector3.Lerp(from.RotationOffset, to.RotationOffset, t);
			Scale = Vector3.Lerp(from.Scale, to.Scale, t);
		}

		/// <summary>
		/// Computes <see cref="VisibilityLevel"/>: the object shows from <paramref name="visibilityRear"/> frames behind
		/// the camera to <paramref name="visibilityFront"/> frames ahead of it (on any lap in multi-lap rides).
		/// </summary>
		public void UpdateVisibility(float videoFrame, float visibilityRear, float visibilityFront, bool isMultilap)
		{
			if (VideoSync == null)
			{
				VisibilityLevel = 0;
				return;
			}

			frame = VideoSync.GetVideoFrameAtDistance(Distance);
			float front = ManualVisibility > 0 ? ManualVisibility : visibilityFront;

			float level = GetVisibilityLevel(frame - videoFrame, visibilityRear, front);
			if (isMultilap)
			{
				float lapFrames = VideoSync.LastVideoFrame;
				level = Mathf.Max(level, GetVisibilityLevel(frame + lapFrames - videoFrame, visibilityRear, front));
				level = Mathf.Max(level, GetVisibilityLevel(frame - lapFrames - videoFrame, visibilityRear, front));
			}

			VisibilityLevel = level;
		}

		private static float GetVisibilityLevel(float deltaFrames, float rear, float front)
		{
			if (deltaFrames < -rear || deltaFrames > front)
			{
				return 0;
			}

			return Mathf.Clamp01((front - deltaFrames) / FadeFrames);
		}

		protected Quaternion GetCameraRotation(float videoFrame)
		{
			return route.GetCameraRotation(videoFrame);
		}

		protected Vector3 GetCameraPosition(float videoFrame)
		{
			return route.GetCameraPosition(videoFrame) - CameraPositionOffset;
		}

		protected Vector3 GetFilteredCameraPosition(float videoFrame)
		{
			return route.GetFilteredCameraPosition(videoFrame) - CameraPositionOffset;
		}
	}
}
