using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Base class that combines the loaded meshes into one mesh and holds its vertices and bounds
/// </summary>
public class MeshAnalysisBase : MonoBehaviour
{
    #region Editor variables

    [SerializeField]
    protected Transform meshParent;

    #endregion

    #region Non-editor variables

    protected GameObject combinedMeshObject;
    protected Vector3[] meshVertices;

    // The Vector2 bounds hold world x in x and world z in y.
    protected Vector2 minBoundsCorner;
    protected Vector2 maxBoundsCorner;
    protected Bounds meshBounds;

    #endregion

    /// <summary>
    /// Merges every mesh under meshParent into the one mesh of combinedMeshObject.
    /// </summary>
    protected void CombineMeshes()
    {
        if (meshParent == null)
        {
            return;
        }

        MeshFilter[] meshFilters = meshParent.GetComponentsInChildren<MeshFilter>();
        List<Vector3> combinedVertices = new List<Vector3>();
        List<int> combinedTriangles = new List<int>();

        foreach (MeshFilter meshFilter in meshFilters)
        {
            if (meshFilter.mesh == null)
            {
                continue;
            }

            // The triangles of each mesh point past the vertices that are already combined.
            int vertexOffset = combinedVertices.Count;
            foreach (Vector3 vertex in meshFilter.mesh.vertices)
            {
                combinedVertices.Add(meshFilter.transform.TransformPoint(vertex));
            }
            foreach (int vertexIndex in meshFilter.mesh.triangles)
            {
                combinedTriangles.Add(vertexOffset + vertexIndex);
            }
        }

        if (combinedTriangles.Count == 0)
        {
            return;
        }

        if (combinedMeshObject == null)
        {
            combinedMeshObject = new GameObject("CombinedMesh");
            combinedMeshObject.AddComponent<MeshFilter>();
        }

        // The combined vertices are already in world space, so the object stays at the origin.
        combinedMeshObject.transform.position = Vector3.zero;
        combinedMeshObject.transform.rotation = Quaternion.identity;
        combinedMeshObject.transform.localScale = new Vector3(1, 1, 1);

        Mesh combinedMesh = new Mesh();
        combinedMesh.name = "CombinedMesh";
        combinedMesh.vertices = combinedVertices.ToArray();
        combinedMesh.triangles = combinedTriangles.ToArray();
        combinedMeshObject.GetComponent<MeshFilter>().mesh = combinedMesh;
    }
}
