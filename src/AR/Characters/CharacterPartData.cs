/*
 * Describes one character part, such as a helmet, bike, shoes or glasses, for a given skeleton
 * type. It lists renderers whose materials can change and per-LOD renderer data. Each LOD level
 * keeps skinned renderers paired with indexes into the main skeleton's bones, and plain mesh
 * renderers paired with indexes into the part's renderers. Four LOD slots are allocated by
 * default.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace PeldaRia.AR.Characters
{
	public class CharacterPartData : MonoBehaviour
	{
		public enum PartType
		{
			Helmet = 0,
			Bike = 1,
			Shoes = 2,
			Glasses = 3,
		};
		
		[Serializable]
		public class SkinnedMeshIndexedRenderer
		{
			public SkinnedMeshRenderer skinnedMeshRenderer; //lod0 
			/// <summary>
			/// Maps each bone of this skinned renderer to a position in the main skeleton's bone
			/// list.
			/// </summary>
			public int[] indexes; //index to bone in the main skeleton
		}
		
		
		[Serializable]
		public class LodData
		{
			public List<Renderer> lodRenderers = new List<Renderer>(); //lod 0 all renderers e.g 

			//for skinnedrenderer for each lod level switch 
			public List<SkinnedMeshIndexedRenderer> skinnedMeshRenderers = new List<SkinnedMeshIndexedRenderer>();
			public List<MeshRenderer> meshRenderers = new List<MeshRenderer>();
			public List<int> meshRenderersIndexes = new List<int>();//index to PartData renderers

			public bool ContainSkinnedMesh(SkinnedMeshRenderer rendererToCompare)
			{
                foreach (var renderer in skinnedMeshRenderers) {
                    if(renderer.skinnedMeshRenderer == rendererToCompare) 
						return true;
                }
                
				return false; //not found
			}

            //get index in
            public int GetIndexOfSkinnedMeshRendererFromList(SkinnedMeshRenderer rendererToCompare, List<SkinnedMeshIndexedRenderer> cachedList) 
            {
				// Searches the given list rather than skinnedMeshRenderers. It returns -1 and logs
				// an error when the renderer is absent.
				for (int i = 0; i < cachedList.Count; i++)
				{
					if (cachedList[i].skinnedMeshRenderer == rendererToCompare)                        
						return i;
				}

                Debug.LogError("Bone not found in "+ rendererToCompare.name);

				return -1; //not found
			}
        }


		public PartType modelPart;

		public SkeletonSource skeletonType;

		public Renderer[] changableMaterialRenderers;

		/// <summary>
		/// Allocates four slots, which start null until assigned.
		/// </summary>
		public LodData[] lodLevels = new LodData[4];

		public enum SkeletonSource
		{
			MaleBiker = 0,
			FemaleBiker = 1,
			MaleRunner = 2,
			FemaleRunner = 3
		}
	}
}
