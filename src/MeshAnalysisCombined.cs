using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;



/// <summary>
/// Class dealing with loading, analysing and visualising the mesh information
/// </summary>
public class MeshAnalysisCombined : MeshAnalysisBase
{
    #region Editor variables

    [Space(10)]
    [SerializeField]
    protected MeshCrossSectionCombined meshCrossSectionCombined;

    [SerializeField]
    protected VisualiseEdges visualizeEdges;


    [Space(10)]
    [SerializeField]
    protected bool showTrianglesByHeight;
    [SerializeField]
    protected bool useSetHeights;
    [SerializeField]
    protected float showTrianglesSliceHeight = 0.8f;
    [SerializeField]
    protected float showTrianglesAboveHeight = -1;
    [SerializeField]
    protected float showTrianglesBelowHeight = -1;
    [SerializeField]
    protected Color heightVisualisationColour = Color.white;
    [SerializeField]
    protected float heightVisualisationStayDuration = 0.1f;


    [Space(10)]
    [SerializeField]
    protected int showNeighboursAtIndex = -1;
    [SerializeField]
    protected int showNeighboursDepth = 0;
    [SerializeField]
    protected Color[] neighbourVisualizationColours;
    [SerializeField]
    protected float neighbourVisualisationStayDuration = 0.1f;


    [Space(10)]
    [SerializeField]
    protected bool initializeMeshOnStart = true;

    [Space(10)]
    [SerializeField]
    protected bool analyzeNeighbours = true;
    [SerializeField]
    protected bool refreshMesh = false;

    #endregion

    #region Non-editor variables

    protected MeshAnalysisHelper.TriangleCombinedInfo[] meshTrianglesByAvgHeight;
    protected float[] avgHeights;

    protected Dictionary<MeshAnalysisHelper.EdgeInfo, List<int>> triangleEdges;

    protected float biggestTriangleSize;
    protected float lowestYPoint;
    protected float heighestYPoint;

    #endregion

    /// <summary>
    /// Loads the obj file and combines all sub-meshes together.
    /// Parses the mesh.
    /// </summary>
    public void InitializeMeshes()
    {
        CombineMeshes();
        SetupMesh();
    }

    /// <summary>
    /// Returns the biggest triangle size in the mesh
    /// </summary>
    public float GetBiggestTriangleSize()
    {
        return biggestTriangleSize;
    }

    /// <summary>
    /// Returns the lowest y coordinate of any vertex in the mesh
    /// </summary>
    public float GetLowestYPoint()
    {
        return lowestYPoint;
    }

    /// <summary>
    /// Returns the heighest y coordinate of any vertex in the mesh
    /// </summary>
    public float GetHeighestYPoint()
    {
        return heighestYPoint;
    }

    // Use this for initialization
    protected void Start()
    {
        // ShowNeighbours picks colours with depth % Length, so an empty array would divide by
        // zero. The two defaults keep neighbouring depth levels in different colours.
        if (neighbourVisualizationColours.Length < 2)
        {
            neighbourVisualizationColours = new Color[2];
            neighbourVisualizationColours[0] = Color.green;
            neighbourVisualizationColours[1] = Color.blue;
        }

        if (initializeMeshOnStart)
        {
            InitializeMeshes();
        }
    }

    // Update is called once per frame
    protected void Update()
    {
        // Inspector toggle: re-runs the whole setup once, then clears itself so it does not repeat
        // every frame.
        if (refreshMesh)
        {
            InitializeMeshes();
            refreshMesh = false;
        }

        if (showTrianglesByHeight)
        {
            ShowByHeight();
        }

        // Null until SetupMesh has run with a combined mesh object.
        if (meshTrianglesByAvgHeight != null)
        {
            ShowNeighbours();
        }
    }

    /// <summary>
    /// Fills all the lists with usefull information so they're ready for use
    /// </summary>
    protected void SetupMesh()
    {
        if (combinedMeshObject != null)
        {
            biggestTriangleSize = 0;
            bool isLowestYPointSet = false;
            bool isHeighestYPointSet = false;

            //Get the mesh being shown
            MeshFilter meshInfo = combinedMeshObject.GetComponent<MeshFilter>();
            Vector3[] tempMeshVertices = meshInfo.mesh.vertices;
            //Copy the vertices over and find the bounding box.
            meshVertices = new Vector3[tempMeshVertices.Length];
            // Vertices are stored in world space, so all heights, bounds and drawing below use
            // world coordinates.
            for (int i = 0; i < tempMeshVertices.Length; i++)
            {
                //Set the vertices position to the global position
                meshVertices[i] = combinedMeshObject.transform.TransformPoint(tempMeshVertices[i]);

                //Check to see if these points stretch the bounding box out even further
                if (i != 0)
                {
                    MeshAnalysisHelper.CheckMinMaxBoundsPoint(meshVertices[i], minBoundsCorner, maxBoundsCorner, out minBoundsCorner, out maxBoundsCorner);
                }
                else
                {
                    // The first vertex seeds both corners so the bounds never include a leftover
                    // corner. The Vector2 bounds hold world x in x and world z in y.
                    minBoundsCorner.x = meshVertices[i].x;
                    maxBoundsCorner.x = meshVertices[i].x;

                    minBoundsCorner.y = meshVertices[i].z;
                    maxBoundsCorner.y = meshVertices[i].z;
                }
            }

            int[] meshTriangles = meshInfo.mesh.triangles;
            // Every three entries of the index buffer form one triangle; triangle i uses entries
            // 3i, 3i+1 and 3i+2.
            meshTrianglesByAvgHeight = new MeshAnalysisHelper.TriangleCombinedInfo[meshTriangles.Length / 3];

            //Find the biggest and smaller triangle Y sizes by finding its vertices and checking the smallest lowest and heighest y values
            for (int i = 0; i < meshTrianglesByAvgHeight.Length; i++)
            {
                Vector3Int triangleVertexIndexes = new Vector3Int(meshTriangles[i * 3], meshTriangles[i * 3 + 1], meshTriangles[i * 3 + 2]);

                float minHeight = Mathf.Min(meshVertices[triangleVertexIndexes.x].y, Mathf.Min(meshVertices[triangleVertexIndexes.y].y, meshVertices[triangleVertexIndexes.z].y));
                float maxHeight = Mathf.Max(meshVertices[triangleVertexIndexes.x].y, Mathf.Max(meshVertices[triangleVertexIndexes.y].y, meshVertices[triangleVertexIndexes.z].y));

                // Vertical extent only, e.g. vertex heights 1, 4 and 2 give min 1, max 4 and a
                // size of 3. biggestTriangleSize can start at 0 because a size is never negative.
                float triangleHeightSize = maxHeight - minHeight;

                if (triangleHeightSize > biggestTriangleSize) { biggestTriangleSize = triangleHeightSize; }

                #region Check Lowest/Heighest Y values

                // The extremes are seeded from the first triangle rather than from 0, so a mesh
                // lying wholly above or below zero still reports its true range. With no triangles
                // both keep their previous values.
                if (isLowestYPointSet)
                {
                    if (minHeight < lowestYPoint)
                    {
                        lowestYPoint = minHeight;
                    }
                }
                else
                {
                    lowestYPoint = minHeight;
                    isLowestYPointSet = true;
                }

                if (isHeighestYPointSet)
                {
                    if (maxHeight > heighestYPoint)
                    {
                        heighestYPoint = maxHeight;
                    }
                }
                else
                {
                    heighestYPoint = maxHeight;
                    isHeighestYPointSet = true;
                }

                #endregion

                meshTrianglesByAvgHeight[i] = new MeshAnalysisHelper.TriangleCombinedInfo(triangleVertexIndexes, minHeight, maxHeight);
            }

            //Sort triangles in meshTrianglesByHeight based on their avgHeight and store their avgHeight in avgHeights
            System.Array.Sort(meshTrianglesByAvgHeight, (x, y) => x.avgHeight.CompareTo(y.avgHeight));
            // avgHeights mirrors the sorted array index for index and is ascending, which the
            // binary searches in ShowByHeight rely on.
            avgHeights = new float[meshTrianglesByAvgHeight.Length];
            for (int i = 0; i < meshTrianglesByAvgHeight.Length; i++)
            {
                avgHeights[i] = meshTrianglesByAvgHeight[i].avgHeight;
            }

            // Must run after the sort: neighbour indexes point into the sorted array, and sorting
            // afterwards would make them refer to other triangles. When skipped, every neighbour
            // list stays empty.
            if (analyzeNeighbours)
            {
                SetupNeighbours();
            }

            if (meshCrossSectionCombined != null)
            {
                meshCrossSectionCombined.SetupMeshInfo(meshVertices, meshTrianglesByAvgHeight, avgHeights);
            }

            // The bounds are flat: y centre and y size are 0, and the Vector2 y goes back onto the
            // world z axis.
            Vector2 boundsSize = maxBoundsCorner - minBoundsCorner;
            Vector2 boundsCenter = minBoundsCorner + boundsSize * 0.5f;
            meshBounds = new Bounds(new Vector3(boundsCenter.x, 0, boundsCenter.y), new Vector3(boundsSize.x, 0, boundsSize.y));

            if (visualizeEdges != null)
            {
                visualizeEdges.SetMeshBounds(meshBounds);
            }
        }
    }

    /// <summary>
    /// Sets up the neighbours for each triangle
    /// </summary>
    protected void SetupNeighbours()
    {
        if (meshTrianglesByAvgHeight != null)
        {

            //Setup empty dictionary and add every possible edge
            triangleEdges = new Dictionary<MeshAnalysisHelper.EdgeInfo, List<int>>();

            // Edges are keyed by vertex positions, not indexes, so triangles that touch through
            // separate vertices at the same position still count as neighbours. Positions must
            // match exactly.
            for (int i = 0; i < meshTrianglesByAvgHeight.Length; i++)
            {
                // EdgeInfo orders its two points, so an edge walked A to B by one triangle and B
                // to A by the other gives the same key.
                MeshAnalysisHelper.EdgeInfo[] edgeInfos = {
                                new MeshAnalysisHelper.EdgeInfo(meshVertices[meshTrianglesByAvgHeight[i].vertexIndexes.x], meshVertices[meshTrianglesByAvgHeight[i].vertexIndexes.y]),
                                new MeshAnalysisHelper.EdgeInfo(meshVertices[meshTrianglesByAvgHeight[i].vertexIndexes.y], meshVertices[meshTrianglesByAvgHeight[i].vertexIndexes.z]),
                                new MeshAnalysisHelper.EdgeInfo(meshVertices[meshTrianglesByAvgHeight[i].vertexIndexes.z], meshVertices[meshTrianglesByAvgHeight[i].vertexIndexes.x])
                };

                for (int listIndex = 0; listIndex < edgeInfos.Length; listIndex++)
                {
                    if (!triangleEdges.ContainsKey(edgeInfos[listIndex]))
                    {
                        triangleEdges.Add(edgeInfos[listIndex], new List<int>());

                    }
                    else
                    {
                        //If the edge already exists in the dictionary, add the neighbour
                        for (int existingEdgeTrianglesIndex = 0; existingEdgeTrianglesIndex < triangleEdges[edgeInfos[listIndex]].Count; existingEdgeTrianglesIndex++)
                        {
                            // Links both ways with every earlier triangle on this edge, so an edge
                            // shared by three triangles links all three pairs. Triangles sharing
                            // more than one edge are listed more than once.
                            meshTrianglesByAvgHeight[i].neighbourIndexes.Add(triangleEdges[edgeInfos[listIndex]][existingEdgeTrianglesIndex]);
                            meshTrianglesByAvgHeight[triangleEdges[edgeInfos[listIndex]][existingEdgeTrianglesIndex]].neighbourIndexes.Add(i);
                        }
                    }

                    // Added after linking, so a triangle is never recorded as its own neighbour.
                    triangleEdges[edgeInfos[listIndex]].Add(i);
                }
            }
        }
    }

    /// <summary>
    /// Shows the triangle at showNeighboursAtIndex and its neighbours with a depth of showNeighbourDepth
    /// </summary>
    protected void ShowNeighbours()
    {
        // Runs every frame. A depth of 0 draws only the chosen triangle.
        if (showNeighboursAtIndex >= 0 && showNeighboursAtIndex < meshTrianglesByAvgHeight.Length && showNeighboursDepth >= 0)
        {
            //Setup collection of all triangles at the depth level starting at showNeigboursAtIndex
            //Keep track of all visited triangles in visitedTriangles
            Dictionary<MeshAnalysisHelper.TriangleCombinedInfo, bool> visitedTriangles = new Dictionary<MeshAnalysisHelper.TriangleCombinedInfo, bool>();
            List<MeshAnalysisHelper.TriangleCombinedInfo>[] trianglesAtDepth = new List<MeshAnalysisHelper.TriangleCombinedInfo>[showNeighboursDepth + 1];

            trianglesAtDepth[0] = new List<MeshAnalysisHelper.TriangleCombinedInfo>();
            trianglesAtDepth[0].Add(meshTrianglesByAvgHeight[showNeighboursAtIndex]);

            // Level i holds the neighbours of level i-1. A triangle's neighbours are expanded only
            // the first time it is met, but it can still appear in several levels and be drawn
            // more than once.
            for (int i = 1; i < showNeighboursDepth + 1; i++)
            {
                trianglesAtDepth[i] = new List<MeshAnalysisHelper.TriangleCombinedInfo>();

                foreach (MeshAnalysisHelper.TriangleCombinedInfo triangle in trianglesAtDepth[i - 1])
                {
                    if (!visitedTriangles.ContainsKey(triangle))
                    {
                        visitedTriangles.Add(triangle, true);

                        foreach (int neighbourIndex in triangle.neighbourIndexes)
                        {
                            trianglesAtDepth[i].Add(meshTrianglesByAvgHeight[neighbourIndex]);
                        }
                    }
                }
            }

            //Draw the depth by using each unique colour in neighbourVisualisationColours
            for (int i = trianglesAtDepth.Length - 1; i >= 0; i--)
            {
                // Colours repeat by depth, e.g. with green and blue, depth 0 is green, 1 blue, 2
                // green. Levels are drawn deepest first, so the start triangle is drawn last.
                int colourIndex = i % neighbourVisualizationColours.Length;
                foreach (MeshAnalysisHelper.TriangleCombinedInfo triangle in trianglesAtDepth[i])
                {
                    DrawTriangle(triangle, neighbourVisualizationColours[colourIndex], neighbourVisualisationStayDuration);
                }
            }
        }
    }

    /// <summary>
    /// Shows all the triangles in the mesh that falls inside the set height boundries.
    /// </summary>
    protected void ShowByHeight()
    {
        int lowerBoudaryIndex = -1, upperBoundaryIndex = -1;

        // The slice is centred on this object's height, e.g. y 2 with slice 0.8 covers averages
        // above 1.6 up to 2.4.
        if (!useSetHeights)
        {
            //Self-Centered on the object that the script is attached to      
            lowerBoudaryIndex = MeshAnalysisHelper.GetSmallestIndexOverLimit(avgHeights, transform.position.y - showTrianglesSliceHeight * 0.5f);
            upperBoundaryIndex = MeshAnalysisHelper.GetBiggestIndexUnderEqualLimit(avgHeights, transform.position.y + showTrianglesSliceHeight * 0.5f);
        }
        else if (showTrianglesAboveHeight <= showTrianglesBelowHeight)
        {
            // With set heights, nothing is drawn when the above limit exceeds the below limit. The
            // default -1 for both covers averages above -1 up to -1, which is none.
            lowerBoudaryIndex = MeshAnalysisHelper.GetSmallestIndexOverLimit(avgHeights, showTrianglesAboveHeight);
            upperBoundaryIndex = MeshAnalysisHelper.GetBiggestIndexUnderEqualLimit(avgHeights, showTrianglesBelowHeight);
        }

        // The lower index can equal the array length or pass the upper index when no average falls
        // inside; the loop then draws nothing.
        if (lowerBoudaryIndex >= 0 && upperBoundaryIndex >= 0)
        {
            for (int i = lowerBoudaryIndex; i <= upperBoundaryIndex; i++)
            {
                DrawTriangle(meshTrianglesByAvgHeight[i], heightVisualisationColour, heightVisualisationStayDuration);
            }
        }

    }

    /// <summary>
    /// Draws a triangle
    /// </summary>
    protected void DrawTriangle(MeshAnalysisHelper.TriangleCombinedInfo triangle, Color colour, float duration)
    {
        Debug.DrawLine(meshVertices[triangle.vertexIndexes.x], meshVertices[triangle.vertexIndexes.y], colour, duration);
        Debug.DrawLine(meshVertices[triangle.vertexIndexes.y], meshVertices[triangle.vertexIndexes.z], colour, duration);
        Debug.DrawLine(meshVertices[triangle.vertexIndexes.z], meshVertices[triangle.vertexIndexes.x], colour, duration);
    }
}
