/*
 * Places an AR object in a lane beside the camera each frame, shifting it sideways by lane and
 * tilting it with a rate-limited lean driven by DeltaLane.
 */
using UnityEngine;

namespace PeldaRia.AR
{
	public class ARLaneObject : ARObject
	{
		private const float MaxLean = 8;
		private const float MaxLeanChange = 30;

		private float lean = 0;

		public int StartPosition { get; set; }

		public bool IsAtFinish { get; set; }

		public float RouteDistance { get; set; }

		public float Lane { get; set; }

		public float BaseLaneOffset { get; set; }

		public float DeltaLane { get; set; }

		public float LaneWidth { get; set; }

		public float Speed { get; set; }

		public float LaneCamera { get; set; }

		public bool FixedCameraLane { get; set; }

		public float DistanceSort { get; set; }

		/// <summary>
		/// RouteDistance, Speed, IsAtFinish and BaseLaneOffset keep their values.
		/// </summary>
		public void ResetCollisionDetectionParameters()
		{
			StartPosition = 0;
			lean = 0;
			Lane = 0;
			DeltaLane = 0;
			LaneWidth = 0;
			LaneCamera = 0;
			FixedCameraLane = false;
			DistanceSort = 0;
		}

		public override void UpdateTransform()
		{
			UpdateLean();
			
			var cameraRotation = GetCameraRotation(frame);
			var cameraPosition = GetFilteredCameraPosition(frame);
			var handedSign = route.LeftHanded ? -1f : 1f;
			var roadOffset = FixedCameraLane ? 0 : LaneCamera;
			// Example: LaneWidth 2, Lane 1, LaneCamera 0.5 and BaseLaneOffset 1 give 2*(1+0.5)-1 =
			// 2 units to the camera's left, or to its right on a left-handed route.
			var laneOffset = Vector3.left * handedSign * (LaneWidth * (Lane + roadOffset) - BaseLaneOffset);
			transform.position = cameraPosition + cameraRotation * (laneOffset + PositionOffset);
			transform.rotation = cameraRotation * Quaternion.Euler(RotationOffset) * Quaternion.Euler(lean, 0, 0);
			transform.localScale = Scale;
		}

		/// <summary>
		/// Lean moves toward DeltaLane by at most 30 degrees per second and stays within ±8. From
		/// 0, with DeltaLane 20 and 0.1 s frames, it becomes 3, then 6, then 8.
		/// </summary>
		private void UpdateLean()
		{
			var newLean = DeltaLane;
			
			//check since last frame we are within limits
			newLean = Mathf.Clamp(newLean, 
				lean - MaxLeanChange * Time.deltaTime, 
				lean + MaxLeanChange * Time.deltaTime);
			
			lean = Mathf.Clamp(newLean, -MaxLean, MaxLean);
		}
	}
}
