/*
 * Every frame, replaces each material on the listed skeleton parts renderers with a mask material
 * whose name contains that material's name, once Unity's " (Instance)" suffix is removed.
 */
using System.Collections.Generic;
using UnityEngine;
using Spine.Unity.Modules;

public class MaterialSwapper : MonoBehaviour
{
    [SerializeField]
    private List<Material> m_MaskMaterials;
    [SerializeField]
    private List<SkeletonPartsRenderer> m_MeshRenderer;

    private void Update()
    {
        foreach (SkeletonPartsRenderer mr in m_MeshRenderer)
        {
            var mats = mr.MeshRenderer.materials;
            for (int i = 0; i < m_MaskMaterials.Count; i++)
            {
                for (int j = 0; j < mr.MeshRenderer.materials.Length; j++)
                {
                    // For example, an instance named "Body (Instance)" becomes "Body" and matches
                    // a mask named "Body_Mask".
                    if (m_MaskMaterials[i].name.Contains(mats[j].name.Replace(" (Instance)", "")))
                    {
                        mats[j] = m_MaskMaterials[i];
                    }
                }
            }
            // The edited array is assigned back because Renderer.materials returns a copy.
            mr.MeshRenderer.materials = mats;
        }
    }
}
