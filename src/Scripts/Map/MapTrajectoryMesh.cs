/*
 * Builds, once in Start, a ribbon mesh that follows the map's trajectory over the terrain and is
 * coloured by slope through a gradient texture sampled by the U coordinate. Awake finds the
 * MapControl among the parent's children. The map's mesh colliders give the point heights by
 * raycast and the bounds used for the ribbon's walls. Each kept trajectory point gives a
 * four-vertex cross-section, and consecutive sections are joined by a side wall, a top and a
 * second side wall.
 */
using System.Collections.Generic;
using PeldaRia.Trajectories;
using PeldaRia.UI.Controller;
using UnityEngine;

namespace PeldaRia.Map
{
    public class MapTrajectoryMesh : MonoBehaviourWithLog
    {
        /// <summary>
        /// Sets half the ribbon width before the zoom coefficient is applied, and also the skirt
        /// depth and the heading blend factor.
        /// </summary>
        private const float HorizontalOffset = 0.5f;
        private Mesh mesh;
        public MapControl Map { get; private set; }
        public Bounds MapBounds { get; private set; }
        /// <summary>
        /// When true, the ribbon's sides reach down to the bottom of MapBounds instead of ending in
        /// a short skirt.
        /// </summary>
        public bool MeshElevation { get; set; }

        private void Awake() => Map = transform.parent.GetComponentInChildren<MapControl>();

        private void Start() => ReloadMesh();

        private void ReloadMesh()
        {
            // Stays an empty bounds at the origin when the map has no mesh colliders.
            MapBounds = new Bounds();
            var colliders = Map.GetComponentsInChildren<MeshCollider>();
            if (colliders.Length != 0)
            {
                var bounds = colliders[0].bounds;

                foreach (var collider in colliders)
                    bounds.Encapsulate(collider.bounds);

                MapBounds = bounds;
            }

            var trajectory = Map.Trajectory;
            var vertices = new List<Vector3>();
            var uvs = new List<Vector2>();
            var triangles = new List<int>();
            var pos = Map.GetWorldPositionAt(0);
            var mapY = Map.GetMapYForPoint(pos);

            // Pokud ok, tak posuneme pod mapu
            if (mapY != float.MinValue) pos.y = mapY;

            var hprewDir = (Map.GetWorldPositionAt(1) - pos);
            hprewDir.y = 0;
            // A horizontal perpendicular to the heading, 0.5 long at zoom 17 and 0.5 / 3 at zoom
            // 12; each section spans twice this. Needs at least two trajectory points.
            var offsetDirection = Vector3.Normalize(Vector3.Cross(hprewDir, Vector3.up)) * HorizontalOffset / Map.GetZoomCoeficient();
            pos += offsetDirection; // Posuneme o PointOffset doprava (pro natoceni do cesty)
            var nextPos = pos - offsetDirection * 2;
            // Vertex order in each section: bottom and top on the offset side, then top and bottom
            // on the opposite side.
            vertices.Add(!MeshElevation ? pos + Vector3.down * (HorizontalOffset / Map.GetZoomCoeficient()) : new Vector3(pos.x, MapBounds.min.y, pos.z));
            vertices.Add(pos);
            vertices.Add(nextPos);
            vertices.Add(!MeshElevation ? nextPos + Vector3.down * (HorizontalOffset / Map.GetZoomCoeficient()) : new Vector3(nextPos.x, MapBounds.min.y, nextPos.z));
            var uv = new Vector2((float)((Trajectory)trajectory).GetSlopeAtSegment(0) / 0.1f, 0);
            uvs.Add(uv);
            uvs.Add(uv);
            uvs.Add(uv);
            uvs.Add(uv);
            var terrainPointsDilutedStart = 0;
            var lastDistance = 0f;
            for (var i = 1; i < trajectory.PointCount; i++)
            {
                var distance = (float)trajectory.GetDistanceAt(i);
                // Points less than 10 from the last kept point in trajectory distance are skipped,
                // except the final point.
                if (distance - lastDistance < 10 && i != trajectory.PointCount - 1) continue;

                pos = Map.GetWorldPositionAt(i);
                mapY = Map.GetMapYForPoint(pos);

                // Pokud ok, tak posuneme pod mapu
                if (mapY != float.MinValue) pos.y = mapY;

                hprewDir = (pos - Map.GetWorldPositionAt(terrainPointsDilutedStart));
                hprewDir.y = 0;
                hprewDir.Normalize();

                if (i < trajectory.PointCount - 1)
                {
                    var nextDir = (Map.GetWorldPositionAt(i + 1) - pos);
                    nextDir.y = 0;
                    nextDir.Normalize();
                    // Blends the incoming heading from the last kept point with the outgoing
                    // heading to the next raw point, so the section bisects the corner.
                    hprewDir = Vector3.Lerp(hprewDir, nextDir, HorizontalOffset);
                }

                offsetDirection = Vector3.Normalize(Vector3.Cross(hprewDir, Vector3.up)) * (HorizontalOffset / Map.GetZoomCoeficient());

                pos += offsetDirection; // Posuneme o PointOffset doprava (pro natoceni do cesty)
                nextPos = pos - offsetDirection * 2;

                vertices.Add(!MeshElevation ? pos + Vector3.down * (HorizontalOffset / Map.GetZoomCoeficient()) : new Vector3(pos.x, MapBounds.min.y, pos.z));
                vertices.Add(pos);
                vertices.Add(nextPos);
                vertices.Add(!MeshElevation ? nextPos + Vector3.down * (HorizontalOffset / Map.GetZoomCoeficient()) : new Vector3(nextPos.x, MapBounds.min.y, nextPos.z));

                // Maps slope onto the gradient: 0 gives 0.5, 0.1 gives 0.75, and -0.2 or below
                // gives 0. The cast requires the trajectory to be a Trajectory instance.
                uv = new Vector2(Mathf.Clamp01((float)((((Trajectory)trajectory).GetSlopeAtSegment(i - 1) * 5 + 1) / 2)), 0);
                uvs.Add(uv);
                uvs.Add(uv);
                uvs.Add(uv);
                uvs.Add(uv);

                // Offsets -8 to -5 are the previous section and -4 to -1 are this one, in the
                // vertex order above; the three pairs of triangles form the offset-side wall, the
                // top and the opposite wall.
                triangles.Add(vertices.Count - 8);
                triangles.Add(vertices.Count - 4);
                triangles.Add(vertices.Count - 3);
                triangles.Add(vertices.Count - 8);
                triangles.Add(vertices.Count - 3);
                triangles.Add(vertices.Count - 7);

                triangles.Add(vertices.Count - 7);
                triangles.Add(vertices.Count - 3);
                triangles.Add(vertices.Count - 2);
                triangles.Add(vertices.Count - 7);
                triangles.Add(vertices.Count - 2);
                triangles.Add(vertices.Count - 6);

                triangles.Add(vertices.Count - 6);
                triangles.Add(vertices.Count - 2);
                triangles.Add(vertices.Count - 1);
                triangles.Add(vertices.Count - 6);
                triangles.Add(vertices.Count - 1);
                triangles.Add(vertices.Count - 5);
                lastDistance = distance;
                terrainPointsDilutedStart = i;
            }

            mesh = new Mesh();
            mesh.SetVertices(vertices);
            mesh.SetIndices(triangles.ToArray(), MeshTopology.Triangles, 0);
            mesh.SetUVs(0, uvs);
            mesh.RecalculateTangents();
            mesh.RecalculateNormals();
            var meshFilter = gameObject.AddComponent<MeshFilter>();
            meshFilter.mesh = mesh;

            var meshRenderer = gameObject.AddComponent<MeshRenderer>();
            meshRenderer.material = new Material(Shader.Find("Unlit/Texture"));
            // The slope gradient texture comes from Resources, and U across it selects the colour.
            meshRenderer.material.mainTexture = Resources.Load<Texture2D>("Images/AltitudeChart/SlopeGradient");
            meshRenderer.material.color = Color.white;
        }
    }
}
