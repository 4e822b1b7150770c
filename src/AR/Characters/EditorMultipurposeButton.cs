/*
 * Defines a MonoBehaviour with no members of its own.
 */
using UnityEngine;

namespace PeldaRia.AR.Characters
{
	public class EditorMultipurposeButton : MonoBehaviour
	{
			
	}
}
