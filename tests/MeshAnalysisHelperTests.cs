/*
 * Calls the static helpers of MeshAnalysisHelper directly, with no running app, and checks their
 * results on small inputs built in each test. The helpers covered are two index searches over
 * ascending heights, a min/max bounds update from 3D points, edge keys that ignore vertex order,
 * and how a SectionInfo picks its start and end points from a chain of lines.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;
using static MeshAnalysisHelper;

public class MeshAnalysisHelperTests
{
    /// <summary>
    /// Ascending heights with gaps, so a limit can hit an entry, fall between two entries, or lie
    /// below or above them all.
    /// </summary>
    private static readonly float[] heights = { 1, 2, 4 };

    /// <summary>
    /// Yields the last index whose height is at most the limit. For example, 3 stops after the 2 at
    /// index 1, and 0 gives -1 because no entry qualifies.
    /// </summary>
    [Theory]
    [InlineData(2f, 1)]  // hit
    [InlineData(3f, 1)]  // miss between entries
    [InlineData(0f, -1)] // below all
    [InlineData(5f, 2)]  // above all
    public void BiggestIndexUnderEqualLimit(float limit, int expected)
    {
        Assert.Equal(expected, GetBiggestIndexUnderEqualLimit(heights, limit));
    }

    /// <summary>
    /// Yields the first index whose height is strictly above the limit. A limit of 5 gives 3, the
    /// array length, so a loop starting there runs zero times.
    /// </summary>
    [Theory]
    [InlineData(2f, 2)] // hit: the equal entry is excluded
    [InlineData(3f, 2)] // miss between entries
    [InlineData(0f, 0)] // below all
    [InlineData(5f, 3)] // above all: the length, an empty range
    public void SmallestIndexOverLimit(float limit, int expected)
    {
        Assert.Equal(expected, GetSmallestIndexOverLimit(heights, limit));
    }

    [Fact]
    public void BoundsGrowOnEachSideAndKeepInnerPoints()
    {
        Vector2 min = new Vector2(0, 0), max = new Vector2(1, 1);
        // Bounds use each point's x and z, and its y of 9 is ignored. The first point lowers min x
        // to -2 and raises max y to 3, the second raises max x to 4 and lowers min y to -5, and
        // the inner third point changes nothing.
        CheckMinMaxBoundsPoint(new Vector3(-2, 9, 3), min, max, out min, out max);
        CheckMinMaxBoundsPoint(new Vector3(4, 9, -5), min, max, out min, out max);
        CheckMinMaxBoundsPoint(new Vector3(0.5f, 9, 0.5f), min, max, out min, out max);

        Assert.Equal((-2f, -5f), (min.x, min.y));
        Assert.Equal((4f, 3f), (max.x, max.y));
    }

    [Fact]
    public void EdgeInfoIsOneKeyForBothOrders()
    {
        Vector3 a = new Vector3(1, 2, 3), b = new Vector3(-4, 0.5f, 7);
        Dictionary<EdgeInfo, int> edges = new Dictionary<EdgeInfo, int> { { new EdgeInfo(a, b), 1 } };

        // Swapping the two ends finds the same key, while moving one coordinate by 0.001 makes a
        // different key.
        Assert.True(edges.ContainsKey(new EdgeInfo(b, a)));
        Assert.False(edges.ContainsKey(new EdgeInfo(a, new Vector3(-4, 0.5f, 7.001f))));
    }

    private static LineInfo Line(Vector3 from, Vector3 to) => new LineInfo(new[] { from, to }, false);

    [Fact]
    public void SectionOfOneLineRunsFromItsFirstToItsSecondVertex()
    {
        Vector3 a = new Vector3(0, 0, 0), b = new Vector3(1, 0, 0);
        // With only one line there is no neighbour to compare, so the line's first and second
        // vertices become the start and end.
        SectionInfo section = new SectionInfo(new LinkedList<LineInfo>(new[] { Line(a, b) }));

        Assert.Equal((a, b), (section.startPoint, section.endPoint));
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void SectionOfSeveralLinesEndsAtTheUnsharedPoints(bool reversed)
    {
        Vector3 a = new Vector3(0, 0, 0), b = new Vector3(1, 0, 0), c = new Vector3(1, 0, 1), d = new Vector3(2, 0, 1);
        // The reversed case stores every line backwards, yet the ends still come out as a and d.
        // The ends are therefore the points each end line does not share with its neighbour, not
        // the vertex order.
        LineInfo[] lines = reversed
            ? new[] { Line(b, a), Line(c, b), Line(d, c) }
            : new[] { Line(a, b), Line(b, c), Line(c, d) };
        SectionInfo section = new SectionInfo(new LinkedList<LineInfo>(lines));

        Assert.Equal((a, d), (section.startPoint, section.endPoint));
        Assert.Equal(3, section.lines.Count);
    }
}
