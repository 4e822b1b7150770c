/*
 * Reads rotation, position and scale back out of a Matrix4x4. Element mRC is row R, column C, so
 * column 3 holds the translation and columns 0 to 2 hold the scaled axes.
 */
using UnityEngine;

namespace PeldaRia.Maths
{
    public static class MatrixExtensions
    {
        /// <summary>
        /// Column 2 is used as forward and column 1 as up, and LookRotation turns them into the
        /// orientation.
        /// </summary>
        public static Quaternion ExtractRotation(this Matrix4x4 matrix)
        {
            Vector3 forward;
            forward.x = matrix.m02;
            forward.y = matrix.m12;
            forward.z = matrix.m22;

            Vector3 upwards;
            upwards.x = matrix.m01;
            upwards.y = matrix.m11;
            upwards.z = matrix.m21;

            return Quaternion.LookRotation(forward, upwards);
        }

        public static Vector3 ExtractPosition(this Matrix4x4 matrix)
        {
            Vector3 position;
            position.x = matrix.m03;
            position.y = matrix.m13;
            position.z = matrix.m23;
            return position;
        }

        public static Vector3 ExtractScale(this Matrix4x4 matrix)
        {
            Vector3 scale;
            // Each scale component is the length of its column, for example 2 for column 0 of a
            // matrix built with scale (2, 1, 1).
            scale.x = new Vector4(matrix.m00, matrix.m10, matrix.m20, matrix.m30).magnitude;
            scale.y = new Vector4(matrix.m01, matrix.m11, matrix.m21, matrix.m31).magnitude;
            scale.z = new Vector4(matrix.m02, matrix.m12, matrix.m22, matrix.m32).magnitude;
            return scale;
        }
    }
}
