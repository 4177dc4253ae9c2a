/*
 * Each test builds a fresh Session from OBJ text, drives the app's inputs with Run and reads the
 * scripts' fields by name with Field. The tests check the cross-section cut against hand-built
 * meshes. They cover the six ways a triangle can cross the plane, the thickness window, neighbour
 * links between separate objects, merging objects into one triangle list, and spreading the cut
 * over refresh steps so that no crossed triangle is missed or cut twice.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using Xunit;
using static MeshAnalysisHelper;

/// <summary>
/// The rules under the cut: crossing cases, the thickness window, neighbours, combining and refresh steps.
/// </summary>
public class CrossSectionRuleTests
{
    // The lines of the last finished cut, as the plan draws them.
    private static List<LineInfo> CutLines(Session session) => session.Field<List<LineInfo>>("Visualiser", "lines");

    [Fact]
    public void EachOfTheSixCrossingCasesCutsTheTwoCrossingEdgesAtThePlane()
    {
        // One triangle per case: the lone vertex (first, second or third) below or above the plane at 1.
        StringBuilder obj = new StringBuilder();
        List<Vector3[]> expected = new List<Vector3[]>();
        for (int lone = 0; lone < 3; lone++)
        {
            foreach (bool loneBelow in new[] { true, false })
            {
                // Triangles sit 3 apart on x, and the lone vertex is at y 0 or 2 with the others
                // at the opposite height, so the plane at 1 crosses each edge at its midpoint. For
                // example, case 0 has (0,0,0), (1,2,0) and (0,2,1), and expects (0.5,1,0) and
                // (0,1,0.5).
                float x = expected.Count * 3, loneY = loneBelow ? 0 : 2, otherY = 2 - loneY;
                Vector3 loneVertex = new Vector3(x, loneY, 0);
                Vector3[] others = { new Vector3(x + 1, otherY, 0), new Vector3(x, otherY, 1) };
                List<Vector3> corners = others.ToList();
                // Inserting at index lone makes the lone vertex the first, second or third vertex
                // of the face.
                corners.Insert(lone, loneVertex);
                corners.ForEach(c => obj.Append($"v {c.x} {c.y} {c.z}\n"));
                // OBJ face indexes start at 1, and each case adds three vertices, so case k uses
                // vertices 3k+1 to 3k+3.
                int first = expected.Count * 3 + 1;
                obj.Append($"f {first} {first + 1} {first + 2}\n");
                expected.Add(others.Select(o => (loneVertex + o) * 0.5f).ToArray());
            }
        }
        Session session = new Session();
        session.LoadAndInitialise(obj.ToString());

        // Sorting by x puts line i on case i, since case i spans x 3i to 3i+1; the two ends are
        // sorted as well, because the test does not fix their order.
        List<LineInfo> lines = CutLines(session).OrderBy(l => l.vertices[0].x).ToList();
        Assert.Equal(6, lines.Count);
        for (int i = 0; i < 6; i++)
        {
            Assert.Equal(expected[i].OrderBy(v => v.x).ThenBy(v => v.z), lines[i].vertices.OrderBy(v => v.x).ThenBy(v => v.z));
        }
    }

    [Fact]
    public void TrianglesWhoseAverageHeightLiesOutsideTheThicknessAreSkipped()
    {
        // Both cross the plane at 1; the tall one's average height is 4.
        Session session = new Session();
        // With the plane at 1, the small triangle cuts at (0.5,1,0) and (0,1,0.5), and the tall
        // one at x 5 or more, so after narrowing, the one line left must have x at most 0.5.
        session.LoadAndInitialise("v 0 0 0\nv 1 2 0\nv 0 2 1\nv 5 -1 0\nv 6 9 0\nv 5 9 1\nf 1 2 3\nf 4 5 6\n");
        session.Run("App.inputCrossSectionPositionY 1");
        Assert.Equal(2, CutLines(session).Count);

        session.Run("App.inputCrossSectionThickness 1");
        Assert.All(CutLines(session).Single().vertices, v => Assert.True(v.x <= 0.5f));
    }

    [Fact]
    public void NeighboursAreFoundAcrossSharedEdgesEvenBetweenObjects()
    {
        // a and b share an edge through vertices of their own; c touches b at one corner only.
        Session session = new Session();
        session.LoadAndInitialise("o a\nv 0 0 0\nv 1 0 0\nv 0 1 0\nf 1 2 3\no b\nv 1 0 0\nv 0 1 0\nv 1 1 0.5\nf 4 5 6\n" +
            "o c\nv 1 1 0.5\nv 2 2 1\nv 2 1 1\nf 7 8 9\n");

        TriangleCombinedInfo[] triangles = session.Field<TriangleCombinedInfo[]>("MeshAnalysis", "meshTrianglesByAvgHeight");
        Vector3[] vertices = session.Field<Vector3[]>("MeshAnalysis", "meshVertices");
        // Finds which triangle has a vertex at that position, because the array is ordered by
        // average height rather than by object.
        int With(Vector3 corner) => System.Array.FindIndex(triangles, t => new[] { t.vertexIndexes.x, t.vertexIndexes.y, t.vertexIndexes.z }.Any(i => vertices[i] == corner));
        int a = With(new Vector3(0, 0, 0)), c = With(new Vector3(2, 2, 1));
        // The three indexes are 0, 1 and 2, so they sum to 3 and b is the one left.
        int b = 3 - a - c;
        // a and b share the edge (1,0,0)-(0,1,0) through their own vertex copies, so the match
        // goes by position; c meets b only at the corner (1,1,0.5), which gives no neighbour.
        Assert.Equal(new[] { b }, triangles[a].neighbourIndexes);
        Assert.Equal(new[] { a }, triangles[b].neighbourIndexes);
        Assert.Empty(triangles[c].neighbourIndexes);
    }

    [Fact]
    public void MeshOfTwoObjectsIsCombinedIntoOne()
    {
        Session session = new Session();
        // Negative OBJ indexes count back from the last vertex, so the face is the tower's four
        // vertices, a quad standing from y 2 to y 5.
        string tower = "o tower\nv 5 2 0\nv 6 2 0\nv 6 5 0\nv 5 5 0\nf -4 -3 -2 -1\n";
        string screen = session.LoadAndInitialise(Session.Box + tower);

        // The range ends at 5 only because the tower's top at y 5 counts, which shows the objects
        // are merged; 2.5 lies midway in 0..5.
        Assert.Contains("inputCrossSectionPositionY=2.5 [0..5]", screen);
        Assert.Contains("inputCrossSectionThickness=6 [0..12]", screen);
        Assert.Equal(14, session.Field<TriangleCombinedInfo[]>("MeshAnalysis", "meshTrianglesByAvgHeight").Length);
    }

    [Theory]
    [InlineData(1)]
    [InlineData(3)]
    [InlineData(100)]
    public void RefreshStepsCoverEveryCrossedTriangleOnce(int steps)
    {
        Session session = new Session();
        session.LoadAndInitialise(Session.Box);
        // The test expects 8 crossed triangles, so 3 steps do not divide them evenly and 100 steps
        // outnumber them.
        session.Run("App.inputRefreshStepAmount " + steps, "App.inputCrossSectionPositionY 0.5");

        List<LineInfo> lines = CutLines(session);
        Assert.Equal(8, lines.Count);
        // Distinct end pairs would drop below 8 if a triangle were cut in two refresh steps.
        Assert.Equal(8, lines.Select(l => (l.vertices[0], l.vertices[1])).Distinct().Count());
    }
}
