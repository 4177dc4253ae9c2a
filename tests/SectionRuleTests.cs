using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using static MeshAnalysisHelper;

/// <summary>
/// The rules under the section tools: sections, clusters, loops and corners.
/// </summary>
public class SectionRuleTests
{
    /// <summary>
    /// Reaches the cross-section's section tools with sections of its own.
    /// </summary>
    public class SectionProbe : MeshCrossSectionCombined
    {
        public List<SectionClusterInfo> Cluster(params SectionInfo[] sections)
        {
            sectionInfos = sections.ToList();
            GetSectionClusters();
            return sectionClusterInfos;
        }

        public List<SectionClusterCornersInfo> Corners(float maxAngle, params SectionInfo[] sections)
        {
            maxCornerAngle = maxAngle;
            Cluster(sections);
            ExtractCorners();
            return cornerClusters;
        }
    }

    private static SectionProbe Probe() => new GameObject("Probe").AddComponent<SectionProbe>();

    private static SectionInfo Section(params Vector3[] points) => new SectionInfo(new LinkedList<LineInfo>(
        points.Skip(1).Select((p, i) => new LineInfo(new[] { points[i], p }, false))));

    private static SectionInfo Along(float fromX, float toX) => Section(new Vector3(fromX, 0, 0), new Vector3(toX, 0, 0));

    [Fact]
    public void SectionsFollowNeighboursInBothDirections()
    {
        // A strip of six triangles; the lowered vertex at x 2 makes a middle triangle the first one found.
        Session session = new Session();
        session.LoadAndInitialise("v 0 0 0\nv 1 0 0\nv 2 -0.5 0\nv 3 0 0\nv 0.5 2 0\nv 1.5 2 0\nv 2.5 2 0\nv 3.5 2 0\n" +
            "f 1 5 2\nf 5 2 6\nf 2 6 3\nf 6 3 7\nf 3 7 4\nf 7 4 8\n");
        session.Run("CrossSection.getSections true");

        SectionInfo section = session.Field<List<SectionInfo>>("CrossSection", "sectionInfos").Single();
        Assert.Equal(6, section.lines.Count);
        // The plane at 0.75 cuts the strip's two end edges at x 0.1875 and 3.1875.
        Assert.Equal(new[] { 0.1875f, 3.1875f }, new[] { section.startPoint.x, section.endPoint.x }.OrderBy(x => x));
    }

    [Theory]
    [InlineData(-0.1f, -1f, -1.1f, -2f, "-1.1 -0.1 0", "True True False")] // start to start
    [InlineData(-1f, -0.1f, -2f, -1.1f, "-2 -1 0", "False False False")]   // start to end
    [InlineData(1.1f, 2f, 2.1f, 3f, "0 1.1 2.1", "False False False")]     // end to start
    [InlineData(2f, 1.1f, 3f, 2.1f, "0 2 3", "False True True")]           // end to end
    public void ClustersJoinSectionsWhoseEndsAreNear(float from1, float to1, float from2, float to2, string starts, string backwards)
    {
        // The first section runs from 0 to 1; the last lies too far away to join.
        List<SectionClusterInfo> clusters = Probe().Cluster(Along(0, 1), Along(from1, to1), Along(from2, to2), Along(1.5f, 9));

        Assert.Equal(2, clusters.Count);
        Assert.Equal(starts, string.Join(" ", clusters[0].sections.Select(s => s.startPoint.x.ToString("0.#"))));
        Assert.Equal(backwards, string.Join(" ", clusters[0].sectionBackwardsInfo));
        Assert.False(clusters[0].doesLoop);
    }

    [Fact]
    public void ClosedOutlineIsALoop()
    {
        Vector3 a = new Vector3(0, 0, 0), b = new Vector3(1, 0, 0), c = new Vector3(1, 0, 1);
        SectionClusterInfo cluster = Probe().Cluster(Section(a, b), Section(b, c), Section(c, a + new Vector3(0, 0, 0.1f))).Single();

        Assert.True(cluster.doesLoop);
        Assert.Equal(3, cluster.sections.Length);
    }

    [Theory]
    [InlineData(45f, "")]
    [InlineData(90f, "2 0")]
    [InlineData(120f, "2 0, 2 1")]
    public void CornersAreKeptOnlyAtAnglesWithinTheMaximum(float maxAngle, string corners)
    {
        // Straight on at x 1 (180 degrees), a right angle at (2, 0), about 101 degrees at (2, 1).
        SectionInfo section = Section(new Vector3(0, 0, 0), new Vector3(1, 0, 0), new Vector3(2, 0, 0), new Vector3(2, 0, 1), new Vector3(1, 0, 1.2f));
        SectionClusterCornersInfo found = Probe().Corners(maxAngle, section).Single();

        Assert.Equal(corners, string.Join(", ", found.cornerPoints.Select(p => $"{p.x} {p.z}")));
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void OpenOutlineStartingWithASectionOfOneLineKeepsTheCornerAtItsEnd(bool backwards)
    {
        // One line from x 0 to 1, then a section that turns there and runs on straight, stored either way round.
        Vector3[] points = { new Vector3(1, 0, 0), new Vector3(1, 0, 1), new Vector3(1, 0, 2) };
        SectionInfo turn = Section(backwards ? points.Reverse().ToArray() : points);
        SectionClusterCornersInfo found = Probe().Corners(90, Along(0, 1), turn).Single();

        Assert.Equal("1 0", string.Join(", ", found.cornerPoints.Select(p => $"{p.x} {p.z}")));
    }
}
