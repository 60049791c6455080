// Stand-in for the SkinnedMeshCombiner render-batching script (a MonoBehaviour, global namespace), which merges the
// skinned meshes under its object into one renderer. Nothing is drawn here, so Init only notes the children whose
// meshes it would merge; each child keeps rendering on its own.
using System.Collections.Generic;
using UnityEngine;

public class SkinnedMeshCombiner : MonoBehaviour
{
    private readonly List<Transform> m_Combined = new List<Transform>();

    public void Init()
    {
        m_Combined.Clear();
        foreach (Transform child in transform)
        {
            m_Combined.Add(child);
        }
    }
}
