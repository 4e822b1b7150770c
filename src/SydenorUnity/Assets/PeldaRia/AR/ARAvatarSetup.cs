/*
 * Assembles an avatar from swappable part prefabs on a shared skeleton component, and lets callers
 * recolor or retexture it. Init must run first: it caches the skeleton and the renderers already
 * under this object. SetupModels replaces one part at a time. It binds the part's renderers to the
 * skeleton's bones and LOD group, then rebuilds the flat material list. The color and texture
 * setters act on the skeleton's renderers or on the renderers recorded for each part.
 */
using System;
using PeldaRia.AR.Characters;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace PeldaRia.AR
{
	public class ARAvatarSetup : MonoBehaviour
	{
		private CharacterMainSkeleton mainSkeleton;

		public List<Renderer> AllRenderers => allRenderers;
		public List<Material> AllMaterials => allMaterials;

		private List<Renderer> allRenderers = new List<Renderer>();
		private List<Material> allMaterials = new List<Material>();

		/// <summary>
		/// For each part type, this records the renderers that part brought in, so the next
		/// SetupModels call for that type can destroy them. It also records the renderers whose
		/// materials SetOtherPartTexture may retexture.
		/// </summary>
		private Dictionary<CharacterPartData.PartType, RenderersHolder> usedParts
			= new Dictionary<CharacterPartData.PartType, RenderersHolder>();

		private struct RenderersHolder
		{
			public Renderer[] allRenderers;
			public Renderer[] changableRenderers;
		}

		public void Init()
		{
			mainSkeleton = gameObject.GetComponent<CharacterMainSkeleton>();
			allRenderers.AddRange(gameObject.GetComponentsInChildren<Renderer>());
		}

		public void SetupModels(GameObject source, CharacterPartData.PartType partType)
		{
			// Replacing a part first destroys every renderer the previous part of that type added,
			// so a null source just removes the part.
			if (usedParts.TryGetValue(partType, out RenderersHolder holder))
			{
				foreach (var toRemove in holder.allRenderers)
				{
					allRenderers.Remove(toRemove);
					Destroy(toRemove.gameObject);
				}
				
				usedParts.Remove(partType);
			}

			if (source == null)
			{
				return;
			}

			var modelParent = Instantiate(source);
			
			// The copy is parented here with an identity local transform, so its renderers start
			// in the avatar's space before they are moved.
			modelParent.transform.SetParent(transform);
			modelParent.transform.localScale = Vector3.one;
			modelParent.transform.localEulerAngles = Vector3.zero;
			modelParent.transform.localPosition = Vector3.zero;

			var partData = modelParent.GetComponent<CharacterPartData>();

			holder = new RenderersHolder();

			List<Renderer> bodyRenderers = new List<Renderer>();

			// With a LOD group, prefab LOD entry i (from 1) is merged into skeleton LOD i-1 and
			// entry 0 is ignored; without one, only entry 0 is used. Example: a part with three
			// entries adds entry 1 to LOD 0 and entry 2 to LOD 1.
			if (mainSkeleton.lodGroup)
			{
				var list = mainSkeleton.lodGroup.GetLODs();

				for (int i = 1; i < partData.lodLevels.Length; i++)
				{
					foreach (Renderer r in partData.lodLevels[i].lodRenderers)
					{
						if (!allRenderers.Contains(r))
						{
							allRenderers.Add(r);
						}
					}

					var rendererAll = list[i - 1].renderers.ToList();
					rendererAll.AddRange(partData.lodLevels[i].lodRenderers);
					list[i - 1].renderers = rendererAll.ToArray();
				}
				
				// The edited LOD array only takes effect once it is passed back through SetLODs.
				mainSkeleton.lodGroup.SetLODs(list);

				for (int i = 1; i < partData.lodLevels.Length; i++)
				{
					var level = partData.lodLevels[i];

					foreach (var skinnedMeshs in level.skinnedMeshRenderers)
					{
						skinnedMeshs.skinnedMeshRenderer.transform.parent = this.transform;
						skinnedMeshs.skinnedMeshRenderer.rootBone = mainSkeleton.rootBone;
						// The remap keeps the renderer's bone count; slot j takes
						// bonesCharacter[indexes[j]], and any slots past indexes.Length stay null.
						var remap = new Transform[skinnedMeshs.skinnedMeshRenderer.bones.Length];

						for (int j = 0; j < skinnedMeshs.indexes.Length; j++)
						{
							remap[j] = mainSkeleton.bonesCharacter[skinnedMeshs.indexes[j]];
						}

						skinnedMeshs.skinnedMeshRenderer.bones = remap;
						bodyRenderers.Add(skinnedMeshs.skinnedMeshRenderer);
					}

					for (int j = 0; j < level.meshRenderersIndexes.Count; j++)
					{
						// Rigid meshes are attached directly to a skeleton bone and keep their
						// local pose, because worldPositionStays is false.
						level.meshRenderers[j].transform.SetParent(
							mainSkeleton.bonesCharacter[level.meshRenderersIndexes[j]], false);
						
						bodyRenderers.Add(level.meshRenderers[j]);
					}
				}
			}
			else
			{
				var level = partData.lodLevels[0];

				foreach (var lodRenderer in level.lodRenderers)
				{
					if (!allRenderers.Contains(lodRenderer))
					{
						allRenderers.Add(lodRenderer);
					}
				}

				foreach (var skinnedMeshs in level.skinnedMeshRenderers)
				{
					skinnedMeshs.skinnedMeshRenderer.transform.parent = this.transform;
					skinnedMeshs.skinnedMeshRenderer.rootBone = mainSkeleton.rootBone;
					var remap = new Transform[skinnedMeshs.skinnedMeshRenderer.bones.Length];

					for (int j = 0; j < skinnedMeshs.indexes.Length; j++)
					{
						remap[j] = mainSkeleton.bonesCharacter[skinnedMeshs.indexes[j]];
					}

					skinnedMeshs.skinnedMeshRenderer.bones = remap;
					bodyRenderers.Add(skinnedMeshs.skinnedMeshRenderer);
				}

				for (int j = 0; j < level.meshRenderersIndexes.Count; j++)
				{
					level.meshRenderers[j].transform.SetParent(
						mainSkeleton.bonesCharacter[level.meshRenderersIndexes[j]], false);
					
					bodyRenderers.Add(level.meshRenderers[j]);
				}
			}

			// The holder is stored under the modelPart the prefab's own CharacterPartData
			// declares.
			holder.changableRenderers = partData.changableMaterialRenderers;
			holder.allRenderers = bodyRenderers.ToArray();
			usedParts.Add(partData.modelPart, holder);
			
			// The kept renderers were reparented out of the copy above, so destroying it removes
			// only what was left under it.
			Destroy(modelParent);

			// The list is rebuilt from scratch after every change. renderer.materials returns
			// per-renderer instances whose names carry Unity's " (Instance)" suffix, which is why
			// the excluded name includes it.
			allMaterials.Clear();

			foreach (var renderer in allRenderers)
			{
				allMaterials.AddRange(renderer.materials.Where(x => x.name.CompareTo("gears (Instance)") != 0));
			}
		}
		
		public void GetWheels(ref Transform frontWheel, ref Transform rearWheel) 
		{
			frontWheel = mainSkeleton.frontWheelBone;
			rearWheel = mainSkeleton.rearWheelBone;
		}

		/// <summary>
		/// Renderer.material gives each dress renderer its own material instance, so only this
		/// avatar changes; missing or destroyed entries are skipped.
		/// </summary>
		public void SetTextureJersey(int shaderIDTexture, Texture2D texture)
		{
			for (int i = 0; i < mainSkeleton.dressRenderer.Length; i++)
			{
				if (mainSkeleton.dressRenderer[i])
				{
					mainSkeleton.dressRenderer[i].material.SetTexture(shaderIDTexture, texture);
				}
			}
		}

		public void SetJerseyColor(int shaderIDColor, Color color)
		{
			for (int i = 0; i < mainSkeleton.dressRenderer.Length; i++)
			{
				if (mainSkeleton.dressRenderer[i])
				{
					mainSkeleton.dressRenderer[i].material.SetColor(shaderIDColor, color);
				}
			}
		}

		public void SetBodyColor(int shaderID, Color color)
		{
			for (int i = 0; i < mainSkeleton.bodyRenderer.Length; i++)
			{
				if (mainSkeleton.bodyRenderer[i])
				{
					mainSkeleton.bodyRenderer[i].material.SetColor(shaderID, color);
				}
			}
		}

		/// <summary>
		/// Does nothing if no part of that type is loaded; otherwise every material on each
		/// changeable renderer gets the same main texture.
		/// </summary>
		public void SetOtherPartTexture(CharacterPartData.PartType bodyPart, Texture2D texture)
		{
			if (usedParts.TryGetValue(bodyPart, out RenderersHolder holder))
			{
				for (int i = 0; i < holder.changableRenderers.Length; i++)
				{
					if (holder.changableRenderers[i])
					{
						foreach (var material in holder.changableRenderers[i].materials)
						{
							material.mainTexture = texture;
						}
					}
				}
			}
		}
	}
}
