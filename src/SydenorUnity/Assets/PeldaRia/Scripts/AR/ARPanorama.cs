/*
 * Holds panorama data read from serialized form together with its loaded texture.
 * ARObjectsController uses the frame, visibility counts, matrix and texture to show the panorama
 * as a skybox.
 */
using System;
using UnityEngine;

namespace PeldaRia.AR
{
    [Serializable]
    public class ARPanoramaData
    {
        public string name;
        public string url;
        public float frame;
        public int visibilityRear;
        public int visibilityFront;
        public float[] matrix;
    }

    /// <summary>
    /// Read-only apart from Frame.
    /// </summary>
    public class ARPanorama
    {
        public string Name { get; private set; }
        public float Frame { get; set; }
        public Matrix4x4 Matrix { get; private set; }

        public int VisibilityFramesRear { get; private set; }
        public int VisibilityFramesFront { get; private set; }
        public Texture2D Texture { get; private set; }

        /// <summary>
        /// Matrix values are read row by row: elements 0–3 become row 0, 4–7 row 1, and so on. An
        /// array with fewer than 16 values throws IndexOutOfRangeException.
        /// </summary>
        public ARPanorama(ARPanoramaData data, Texture2D texture)
        {
            Name = data.name;
            Frame = data.frame;
            VisibilityFramesRear = data.visibilityRear;
            VisibilityFramesFront = data.visibilityFront;
            var m = Matrix4x4.identity;
            Texture = texture;

            for (int i = 0; i < 4; i++)
            {
                float a = data.matrix[i * 4];
                float b = data.matrix[i * 4 + 1];
                float c = data.matrix[i * 4 + 2];
                float d = data.matrix[i * 4 + 3];
                Vector4 row = new Vector4(a, b, c, d);
                m.SetRow(i, row);
            }

            Matrix = m;
        }
    }
}
