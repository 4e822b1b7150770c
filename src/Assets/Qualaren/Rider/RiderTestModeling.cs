/*
 * Watches a public prefab field every frame and, when it changes, destroys the old copy,
 * instantiates the new prefab under this object and rebinds its skinned meshes to an existing rig
 * child. Awake first fills a map from GameObject name to Transform for that rig, and Update later
 * uses it to remap each renderer's bones and root bone by name. A helper method also instantiates
 * a prefab and merges its LOD-suffixed children into this object's LODGroup.
 */
using UnityEngine;
using System.Collections.Generic;

public class RiderTestModeling : MonoBehaviour
{
    public GameObject universalPrefab;
    /// <summary>
    /// Keys are GameObject names, and Dictionary.Add throws on a duplicate, so every transform
    /// under the rig needs a unique name.
    /// </summary>
    Dictionary<string, Transform> boneMap = new Dictionary<string, Transform>();
    /// <summary>
    /// Records which prefab the current copy came from, so Update can tell when the field has
    /// changed.
    /// </summary>
    GameObject universalLoaded;
    GameObject universal;

    LODGroup lodGroup;

    void Awake()
    {
        lodGroup = GetComponent<LODGroup>();

        foreach(var t in transform.Find("RIG_Male").GetComponentsInChildren<Transform>())
        {
            boneMap.Add(t.gameObject.name, t);
        }
    }
    void Update()
    {
        // Both fields start null, so nothing is built until a prefab is assigned, and clearing the
        // field destroys the current copy.
        if (universalPrefab != universalLoaded)
        {
            if (universal != null)
            {
                Destroy(universal);
            }
            if (universalPrefab != null)
            {
                universal = Instantiate(universalPrefab);
                universal.transform.SetParent(transform);

                foreach (var mr in universal.GetComponentsInChildren<SkinnedMeshRenderer>())
                {
                    var transforms = mr.bones;
                    var t_mod = new Transform[transforms.Length];
                    // Bones with no match become null slots, so the array keeps its length and the
                    // mesh's bone indices still line up.
                    for (int j = 0; j < transforms.Length; ++j)
                    {
                        var t = transforms[j];
                        if (boneMap.ContainsKey(t.gameObject.name))
                        {
                            t_mod[j] = boneMap[t.gameObject.name];
                        }
                        else
                        {
                            t_mod[j] = null;
                        }
                    }
                    mr.bones = t_mod;
                    if (boneMap.ContainsKey(mr.rootBone.gameObject.name))
                    {
                        mr.rootBone = boneMap[mr.rootBone.gameObject.name];
                    }
                    else
                    {
                        mr.rootBone = null;
                    }
                }
            }
            // Recorded even when the prefab is null, so the rebuild runs once per change and not
            // every frame.
            universalLoaded = universalPrefab;
        }
    }

    private GameObject ReloadModel(GameObject prefab, string baseName)
    {
        GameObject modeling = Instantiate(prefab);
        modeling.transform.SetParent(transform);

        var smr = transform.Find(baseName).GetComponent<SkinnedMeshRenderer>();

        int childCount = modeling.transform.childCount;

        // Iterate through weapon LOD-s
        for (int i = 0; i < 4; i++)
        {
            // Iterate throgh children (LOD-s and attachments)
            for (int j = 0; j < childCount; j++)
            {
                var child = modeling.transform.GetChild(j);

                // Add weapon LOD-s to player skeleton LOD-s
                if (child.name.EndsWith($"LOD{i}"))
                {
                    // LOD i is rebuilt with the same transition height plus the child's renderer
                    // and then written back with SetLODs.
                    var lods = new List<LOD>(lodGroup.GetLODs());
                    var lod = lods[i];
                    var renderers = new List<Renderer>(lodGroup.GetLODs()[i].renderers);
                    renderers.Add(child.GetComponent<Renderer>());
                    LOD replacement = new LOD(lod.screenRelativeTransitionHeight, renderers.ToArray());

                    lods.RemoveAt(i);
                    lods.Insert(i, replacement);

                    lodGroup.SetLODs(lods.ToArray());
                    lodGroup.RecalculateBounds();
                }

                // Assign skinned attachments to player skeleton
                var skr = child.GetComponent<SkinnedMeshRenderer>();
                if (skr != null)
                {
                    // Skinned attachments reuse the named renderer's bone array and root bone.
                    skr.bones = smr.bones;
                    skr.rootBone = smr.rootBone;
                }
            }
        }
        return modeling;
    }
}
