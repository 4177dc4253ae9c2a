using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


public class MeshAnalysisHelper : MonoBehaviour
{

    /// <summary>
    /// Checks if the point is outside of the bounds compared to current minBounds and maxBounds
    /// </summary>
    public static void CheckMinMaxBoundsPoint(Vector3 pointToCheck, Vector2 minBoundsCorner, Vector2 maxBoundsCorner, out Vector2 newMinBoundsCorner, out Vector2 newMaxBoundsCorner)
    {
        // Expects min ≤ max on both axes, which is why else-if suffices: a point cannot be below
        // the minimum and above the maximum at once. World z is tracked in the Vector2's y.
        newMinBoundsCorner = minBoundsCorner;
        newMaxBoundsCorner = maxBoundsCorner;

        if (pointToCheck.x < minBoundsCorner.x)
        {
            newMinBoundsCorner.x = pointToCheck.x;
        }
        else if (pointToCheck.x > maxBoundsCorner.x)
        {
            newMaxBoundsCorner.x = pointToCheck.x;
        }

        if (pointToCheck.z < minBoundsCorner.y)
        {
            newMinBoundsCorner.y = pointToCheck.z;
        }
        else if (pointToCheck.z > maxBoundsCorner.y)
        {
            newMaxBoundsCorner.y = pointToCheck.z;
        }
    }

    /// <summary>
    /// Returns the index of the biggest entry that is still less than or equal to the upperLimit. 
    /// </summary>
    public static int GetBiggestIndexUnderEqualLimit(float[] values, float upperLimit)
    {
        // values must be sorted ascending. On a miss, BinarySearch returns the complement of the
        // first larger entry's index, so ~index - 1 is the last smaller entry; e.g. [1, 2, 4] with
        // limit 3 gives 1, and limit 0 gives -1 (none).
        int index = System.Array.BinarySearch(values, upperLimit);
        if (index < 0)
        {
            index = ~index - 1;
        }
        else
        {
            // A hit may be any of several equal entries: move on to the last of them.
            while (index + 1 < values.Length && values[index + 1] == upperLimit) { index++; }
        }

        if (index >= 0 && index < values.Length)
        {
            return index;
        }
        else { return -1; }
    }


    /// <summary>
    /// Returns the index of the smallest entry that is still larger than the smallest
    /// entry equal to lowerLimit if it exists in any entry
    /// </summary>
    public static int GetSmallestIndexOverLimit(float[] values, float lowerLimit)
    {
        // Same search, but the result is one past the last entry at or below the limit, so an
        // exact match is excluded. E.g. [1, 2, 4]: limit 2 gives 2, limit 0 gives 0, and limit 5
        // gives 3, equal to the length, which callers treat as empty.
        int index = System.Array.BinarySearch(values, lowerLimit);
        if (index < 0)
        {
            index = ~index - 1;
        }
        else
        {
            // A hit may be any of several equal entries: move on to the last of them.
            while (index + 1 < values.Length && values[index + 1] == lowerLimit) { index++; }
        }

        if (index >= -1 && index < values.Length)
        {
            return index + 1;
        }
        else { return -1; }
    }

    /// <summary>
    /// Draws a line with or without looping based on the LineInfo
    /// </summary>
    public static void DrawDebugLine(LineInfo line, Color colour, float duration)
    {
        if (line.vertices.Length > 1)
        {
            if (line.doesLoop)
            {
                //Loop the line by starting at the end point and worsk it way backwards
                int back = line.vertices.Length - 1;
                // back starts at the last vertex, so the first segment closes the loop; with three
                // vertices the segments are 2→0, 0→1, 1→2. Fewer than two vertices draw nothing.
                for (int i = 0; i < line.vertices.Length; i++)
                {
                    Debug.DrawLine(line.vertices[back], line.vertices[i], colour, duration);
                    back = i;
                }
            }
            else
            {
                for (int i = 1; i < line.vertices.Length; i++)
                {
                    Debug.DrawLine(line.vertices[i - 1], line.vertices[i], colour, duration);
                }
            }
        }
    }



    #region Lightweight structures

    /// <summary>
    /// A edge line with two vertices ordered based on hash value
    /// </summary>
    public struct EdgeInfo
    {
        /// <summary>
        /// Stores the line based on the hash value to make sure it is always stored in the same order
        /// </summary>
        public Vector3 vertexA, vertexB;

        public EdgeInfo(Vector3 vertexA, Vector3 vertexB)
        {
            // Ordering by hash makes (A, B) and (B, A) store the same fields, so both give the
            // same dictionary key.
            if (vertexA.GetHashCode() > vertexB.GetHashCode())
            {
                this.vertexA = vertexA;
                this.vertexB = vertexB;
            }
            else
            {
                this.vertexA = vertexB;
                this.vertexB = vertexA;
            }
        }
    }

    /// <summary>
    /// A line including its vertexes and information about wether or not it loops
    /// </summary>
    public struct LineInfo
    {
        public Vector3[] vertices;
        public bool doesLoop;

        public LineInfo(Vector3[] vertices, bool doLoop)
        {
            this.vertices = vertices;
            doesLoop = doLoop;
        }
    }

    /// <summary>
    /// Height Information of a triangle
    /// </summary>
    public struct TriangleHeightInfo
    {
        public Vector3Int vertexIndexes;
        public float maxHeight;
        public float minHeight;
        public float avgHeight;

        public TriangleHeightInfo(Vector3Int vertexIndexes, float minHeight, float maxHeight)
        {
            this.vertexIndexes = vertexIndexes;
            this.minHeight = minHeight;
            this.maxHeight = maxHeight;
            this.avgHeight = (maxHeight + minHeight) * 0.5f;
        }
    }

    /// <summary>
    /// Keeps track of neighbour indexes for a triangle by their index
    /// </summary>
    public struct TriangleNeighbourInfo
    {
        public Vector3Int vertexIndexes;
        public List<int> neighbourIndexes;

        public TriangleNeighbourInfo(Vector3Int vertexIndexes)
        {
            this.vertexIndexes = vertexIndexes;
            this.neighbourIndexes = new List<int>();
        }
    }

    /// <summary>
    /// Keeps track of neighbour indexes for a triangle by their index
    /// </summary>
    public struct TriangleCombinedInfo
    {
        public Vector3Int vertexIndexes;
        public List<int> neighbourIndexes;
        public float maxHeight;
        public float minHeight;
        public float avgHeight;

        public TriangleCombinedInfo(Vector3Int vertexIndexes, float minHeight, float maxHeight)
        {
            this.vertexIndexes = vertexIndexes;
            // The list is a reference inside a value type, so every copy of the struct shares and
            // updates the same neighbour list.
            this.neighbourIndexes = new List<int>();

            this.minHeight = minHeight;
            this.maxHeight = maxHeight;
            // The midpoint of the extremes, not the mean of the three vertices: heights 1, 1 and 4
            // give 2.5.
            this.avgHeight = (maxHeight + minHeight) * 0.5f;
        }
    }

    /// <summary>
    /// Contains all information needed about a section
    /// </summary>
    public struct SectionInfo
    {
        public System.Collections.Generic.List<LineInfo> lines;
        public Vector3 startPoint;
        public Vector3 endPoint;

        public SectionInfo(System.Collections.Generic.LinkedList<LineInfo> linkedLines)
        {
            this.lines = linkedLines.ToList();

            if (linkedLines.Count > 1)
            {
                LineInfo secondLine = linkedLines.ElementAt(1);
                LineInfo beforeEndLine = linkedLines.ElementAt(linkedLines.Count - 2);

                // The start is the end of the first line not shared with the second line; for
                // lines (A, B) then (B, C) the start is A. Needs at least one line, each with two
                // vertices.
                if (linkedLines.First.Value.vertices[0] == secondLine.vertices[0] || linkedLines.First.Value.vertices[0] == secondLine.vertices[1])
                {
                    startPoint = linkedLines.First.Value.vertices[1];
                }
                else
                {
                    startPoint = linkedLines.First.Value.vertices[0];
                }

                // Mirrors the start point, using the second-to-last line.
                if (linkedLines.Last.Value.vertices[0] == beforeEndLine.vertices[0] || linkedLines.Last.Value.vertices[0] == beforeEndLine.vertices[1])
                {
                    endPoint = linkedLines.Last.Value.vertices[1];
                }
                else
                {
                    endPoint = linkedLines.Last.Value.vertices[0];
                }
            }
            else
            {
                //There is only one line so no need to find a match
                this.startPoint = linkedLines.First.Value.vertices[0];
                this.endPoint = linkedLines.First.Value.vertices[1];
            }
        }
    }

    public struct SectionClusterInfo
    {
        public SectionInfo[] sections;
        public bool[] sectionBackwardsInfo;

        public bool doesLoop;

        public SectionClusterInfo(LinkedList<SectionInfo> sections, LinkedList<bool> sectionBackwardsInfo, bool doesLoop)
        {
            this.sections = sections.ToArray();
            this.sectionBackwardsInfo = sectionBackwardsInfo.ToArray();
            this.doesLoop = doesLoop;
        }
    }

    /// <summary>
    /// A collection of all the corners the lines would intersect with if they extended outside the cluster
    /// </summary>
    public struct SectionClusterCornersInfo
    {
        public Vector3[] cornerPoints;
        public bool doesLoop;

        public SectionClusterCornersInfo(List<Vector3> cornerPoints, bool doesLoop)
        {
            this.cornerPoints = cornerPoints.ToArray();
            this.doesLoop = doesLoop;
        }
    }

    #endregion
}
