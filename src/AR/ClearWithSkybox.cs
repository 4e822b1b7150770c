/*
 * Before the attached camera renders, clears its target with the skybox, clearing depth too when
 * clearDepth is set.
 */
using UnityEngine;

namespace PeldaRia.AR
{
	public class ClearWithSkybox : MonoBehaviour
	{
		public bool clearDepth = true;

		private void OnPreRender()
		{
            GL.ClearWithSkybox(clearDepth, Camera.current);
		}
	}

}
