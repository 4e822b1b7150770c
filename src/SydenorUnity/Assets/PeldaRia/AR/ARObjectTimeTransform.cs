using UnityEngine;

namespace PeldaRia.AR
{
	/// <summary>
	/// Key of an AR object's animation: where the object is (route distance and offsets) at a video frame.
	/// </summary>
	public class ARObjectTimeTransform
	{
		public float Distance { get; set; }
		public float Frame { get; set; }
		public Vector3 PositionOffset { get; set; }
		public Vector3 RotationOffset { get; set; }
		public Vector3 Scale { get; set; }
	}
}
