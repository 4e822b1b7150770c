/*
 * Holds references, set on the component, to a character rig's body and dress renderers, root
 * bone, bone list, LOD group and front and rear wheel bones.
 */
using UnityEngine;

namespace PeldaRia.AR.Characters
{
	public class CharacterMainSkeleton : MonoBehaviour
	{
		public Renderer[] bodyRenderer;
		public Renderer[] dressRenderer;
		public Transform rootBone;
		public Transform[] bonesCharacter;
		public LODGroup lodGroup;
		public Transform frontWheelBone;
		public Transform rearWheelBone;
	}
}
