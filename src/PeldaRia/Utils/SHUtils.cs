/*
 * Pushes a Unity L2 spherical-harmonics probe into a MaterialPropertyBlock under the unity_SHA*,
 * unity_SHB* and unity_SHC shader properties, so one renderer can get its own diffuse ambient
 * lighting. The coefficients can first be rescaled by an intensity factor. Because
 * SphericalHarmonicsL2 is a struct passed by value, that rescaling changes only the local copy,
 * never the caller's probe.
 */
using UnityEngine;
using UnityEngine.Rendering;

namespace PeldaRia.Utils
{
    public class SHUtils
    {
        /// <summary>
        /// Property IDs are resolved once, in static initializers, and indexed by colour channel: 0
        /// is red, 1 is green and 2 is blue.
        /// </summary>
        private struct ShaderID
        {
            public static int[] unity_SHA = new int[]
            {
            Shader.PropertyToID("unity_SHAr"),
            Shader.PropertyToID("unity_SHAg"),
            Shader.PropertyToID("unity_SHAb")
            };

            public static int[] unity_SHB = new int[]
            {
            Shader.PropertyToID("unity_SHBr"),
            Shader.PropertyToID("unity_SHBg"),
            Shader.PropertyToID("unity_SHBb")
            };

            public static int unity_SHC = Shader.PropertyToID("unity_SHC");
        }

        /// <summary>
        /// Set the diffuse SH coefficients to the SH property block.
        /// </summary>
        /// <param name="sh">SH data</param>
        /// <param name="targetPropertyBlock">Targrt shader</param>
        /// <param name="intensity">Intensity</param>
        public static void SetSHCoefficientsToPropertyBlock(SphericalHarmonicsL2 sh, MaterialPropertyBlock targetPropertyBlock, float intensity = 1f)
        {
            // Skipped at the default intensity 1. Otherwise each of the 9 coefficients per channel
            // is moved to gamma space, multiplied there, and converted back to linear.
            if (intensity != 1f)
            {
                for (int i = 0; i < 9; i++)
                {
                    var c = new Color(sh[0, i], sh[1, i], sh[2, i]);
                    c = (c.gamma * intensity).linear;
                    sh[0, i] = c.r;
                    sh[1, i] = c.g;
                    sh[2, i] = c.b;
                }
            }

            // Row i is one colour channel. The xyz parts take coefficients 3, 1 and 2, and w takes
            // coefficient 0 with coefficient 6 subtracted.
            for (int i = 0; i < 3; i++)
            {
                targetPropertyBlock.SetVector(ShaderID.unity_SHA[i],
                new Vector4(sh[i, 3], sh[i, 1], sh[i, 2], sh[i, 0] - sh[i, 6]));
            }

            // Coefficient 6 is multiplied by 3 here, matching the term subtracted above.
            for (int i = 0; i < 3; i++)
            {
                targetPropertyBlock.SetVector(ShaderID.unity_SHB[i],
                new Vector4(sh[i, 4], sh[i, 5], sh[i, 6] * 3, sh[i, 7]));
            }

            // Coefficient 8 of all three channels shares one vector, with w fixed at 1.
            targetPropertyBlock.SetVector(ShaderID.unity_SHC, new Vector4(sh[0, 8], sh[1, 8], sh[2, 8], 1));
        }
    }
}
