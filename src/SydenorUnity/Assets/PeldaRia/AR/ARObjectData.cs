using System;
using PeldaRia.Maths;

namespace PeldaRia.AR
{
	/// <summary>
	/// An object of the AR file (sign, gate, barricade, custom model...) placed at a route distance.
	/// </summary>
	[Serializable]
	public class ARObjectData
	{
		/// <summary>
		/// An <see cref="ARObjectType"/>.
		/// </summary>
		public int ObjectTypeId;
		public float Distance;
		public VectorData PositionOffset;
		public VectorData RotationOffset;
		public VectorData Scale;

		/// <summary>
		/// Frames ahead of the camera from which the object shows, 0 for the route's visibility.
		/// </summary>
		public float ManualVisibility;
		public string CustomUrl;

		/// <summary>
		/// Keys of the object's animation, null for a still object.
		/// </summary>
		public TimeTransformData[] TimeData;

		[Serializable]
		public class TimeTransformData
		{
			public float Distance;
			public float Frame;
			public VectorData PositionOffset;
			public VectorData RotationOffset;
			public VectorData Scale;
		}
	}
}
