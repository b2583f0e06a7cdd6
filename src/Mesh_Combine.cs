using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Merges every child mesh into this object's MeshFilter at load, then hides the children so each
/// shape is drawn once.
/// </summary>
[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(MeshRenderer))]
public class Mesh_Combine : MonoBehaviour
{
    void Awake()
    {
        List<Material> materials = new List<Material>();

        MeshFilter[] meshFilters = GetComponentsInChildren<MeshFilter>();
        CombineInstance[] combine = new CombineInstance[meshFilters.Length];

        for (int i = 0; i < meshFilters.Length; i++)
        {
            // Each entry keeps the child's matrix relative to this object, which draws the result
            // with its own transform, so combined vertices land where the children stood.
            combine[i].mesh = meshFilters[i].sharedMesh;
            combine[i].transform = transform.worldToLocalMatrix * meshFilters[i].transform.localToWorldMatrix;

            // Disabling the child also hides its renderer; GetComponentsInChildren includes this
            // object's own filter too.
            meshFilters[i].gameObject.SetActive(false);
        }
        transform.GetComponent<MeshFilter>().mesh = new Mesh();
        transform.GetComponent<MeshFilter>().mesh.CombineMeshes(combine);

        transform.gameObject.SetActive(true);
    }
}
