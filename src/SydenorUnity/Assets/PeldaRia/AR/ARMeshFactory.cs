using System.Collections.Generic;
using UnityEngine;

namespace PeldaRia.AR
{
	public static class ARMeshFactory
	{
		/// <summary>
		/// Builds the road surface of a SLAM segment of the route: a strip on the ground below the camera path,
		/// from the left to the right side of the road (widened by the offsets and the margin). The object stands at
		/// the ground point of the segment's first frame.
		/// </summary>
		/// <param name="margin">Extra width on both sides, NaN for the route's margin.</param>
		public static GameObject CreateTrajectory(ARRoute route, int segment, float lOffset, float rOffset, float margin = float.NaN)
		{
			route.GetSlamSegmentRange(segment, out int start, out int end);
			end = Mathf.Min(end, route.FrameCount - 1);
			if (float.IsNaN(margin))
			{
				margin = route.RouteMargin;
			}

			float handedSign = route.LeftHanded ? -1f : 1f;
			Vector3 origin = GroundPoint(route, start);

			var vertices = new List<Vector3>();
			var uvs = new List<Vector2>();
			var triangles = new List<int>();
			for (int frame = start; frame <= end; frame++)
			{
				Quaternion rotation = route.GetCameraRotationAt(frame);
				Vector3 ground = GroundPoint(route, frame) - origin;
				float left = route.GetLeftSideOffset(frame) + lOffset + margin;
				float right = route.GetRightSideOffset(frame) + rOffset + margin;

				vertices.Add(ground + rotation * (Vector3.left * handedSign * left));
				vertices.Add(ground + rotation * (Vector3.right * handedSign * right));
				float v = end > start ? (float) (frame - start) / (end - start) : 0f;
				uvs.Add(new Vector2(0, v));
				uvs.Add(new Vector2(1, v));

				if (frame > start)
				{
					int i = vertices.Count - 4;
					triangles.AddRange(new[] { i, i + 2, i + 1, i + 1, i + 2, i + 3 });
				}
			}

			var mesh = new Mesh { name = "Trajectory " + segment };
			mesh.SetVertices(vertices);
			mesh.SetUVs(0, uvs);
			mesh.SetTriangles(triangles, 0);
			mesh.RecalculateNormals();

			var gameObject = new GameObject("Trajectory " + segment);
			gameObject.AddComponent<MeshFilter>().mesh = mesh;
			gameObject.AddComponent<MeshRenderer>();
			gameObject.transform.position = origin;
			return gameObject;
		}

		private static Vector3 GroundPoint(ARRoute route, int frame)
		{
			return route.GetCameraPositionAt(frame) + route.GetCameraRotationAt(frame) * (Vector3.down * route.CameraHeight);
		}
	}
}
