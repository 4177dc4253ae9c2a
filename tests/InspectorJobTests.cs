using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using static MeshAnalysisHelper;

/// <summary>
/// The analysis, section and visualiser tools, switched in the inspector.
/// </summary>
public class InspectorJobTests
{
    private static readonly string LPrism = Session.Prism(0, 1, 0, 0, 2, 0, 2, 1, 1, 1, 1, 2, 0, 2);
    private const string Pyramid = "v -1 0 -1\nv 1 0 -1\nv 1 0 1\nv -1 0 1\nv 0 2 0\nf 1 2 3 4\nf 1 5 2\nf 2 5 3\nf 3 5 4\nf 4 5 1\n";

    [Fact]
    public void AnalysisViewsDrawTheChosenTriangles()
    {
        // The visualiser's three image borders are 12 debug lines; each triangle adds 3.
        Session session = new Session();
        Assert.Contains("debug lines: 12", session.LoadAndInitialise(Session.Box));

        // A slice of 0.8 around the analysis object's height 0 holds the two bottom triangles.
        Assert.Contains("debug lines: 18", session.Run("MeshAnalysis.showTrianglesByHeight true"));
        Assert.Contains("debug lines: 36", session.Run("MeshAnalysis.useSetHeights true", "MeshAnalysis.showTrianglesAboveHeight 0.5", "MeshAnalysis.showTrianglesBelowHeight 1.5"));
        // Limits equal to repeated heights: the eight sides lie at 1, the two top triangles at 2.
        Assert.Contains("debug lines: 36", session.Run("MeshAnalysis.showTrianglesAboveHeight 0", "MeshAnalysis.showTrianglesBelowHeight 1"));
        Assert.Contains("debug lines: 18", session.Run("MeshAnalysis.showTrianglesAboveHeight 1", "MeshAnalysis.showTrianglesBelowHeight 2"));
        Assert.Contains("debug lines: 12", session.Run("MeshAnalysis.showTrianglesByHeight false"));

        // A bottom triangle, then with its three neighbours.
        Assert.Contains("debug lines: 15", session.Run("MeshAnalysis.showNeighboursAtIndex 0"));
        Assert.Contains("debug lines: 24", session.Run("MeshAnalysis.showNeighboursDepth 1"));
    }

    private static string Round(Vector3 v) => $"{v.x:0.##} {v.y:0.##} {v.z:0.##}";

    [Fact]
    public void SectionToolsFindTheOutlineAndSimplifyItToTheCorners()
    {
        Session session = new Session();
        session.LoadAndInitialise(LPrism);
        session.Run("CrossSection.getSections true", "CrossSection.getSectionClusters true", "CrossSection.extractCorners true");
        Assert.Contains("amount of segements:1", session.Log.ToString());
        Assert.Contains("amount of clusters:1", session.Log.ToString());
        Assert.Contains("amount of points: 6", session.Log.ToString());
        SectionClusterCornersInfo corners = session.Field<List<SectionClusterCornersInfo>>("CrossSection", "cornerClusters").Single();
        Assert.Equal(new[] { "0 0.5 0", "0 0.5 2", "1 0.5 1", "1 0.5 2", "2 0.5 0", "2 0.5 1" }, corners.cornerPoints.Select(Round).OrderBy(p => p));

        // Two crossed lines a corner point; the L's cut has 12 lines.
        Assert.Contains("debug lines: 24", session.Run("CrossSection.drawCornerPoints true"));
        Assert.Contains("debug lines: 24", session.Run("CrossSection.drawCornerPoints false", "CrossSection.showSectionAtIndex 0"));
        Assert.Contains("debug lines: 24", session.Run("CrossSection.showSectionAtIndex -1", "CrossSection.showSectionClusterAtIndex 0"));

        Assert.Contains("plan: 6 edge lines", session.Run("CrossSection.useCornersToSimplify true"));
        session.Run("App.OpenConfigExportDialogue", "App.configExportPathInput " + session.Folder, "App.TryStartExport");
        float[][] cut = Session.ReadDxf(Directory.GetFiles(session.Folder, "*.dxf").Single()).lines.Take(6).ToArray();
        // About the image centre (1, 1): the corners of the L.
        Assert.Equal(new[] { "-1 -1", "-1 1", "0 0", "0 1", "1 -1", "1 0" },
            cut.SelectMany(l => new[] { $"{l[0]:0.##} {l[1]:0.##}", $"{l[2]:0.##} {l[3]:0.##}" }).Distinct().OrderBy(p => p));

        Assert.Contains("plan: 6 edge lines", session.Run("CrossSection.StopAutoUpdate", "CrossSection.useCornersToSimplify false"));
        Assert.Contains("plan: 12 edge lines", session.Run("CrossSection.StartAutoUpdate"));
        // Switched off and on again, the cross-section updates the plan once more.
        session.App["CrossSection"].SetActive(false);
        session.App["CrossSection"].SetActive(true);
        Assert.Contains("plan: 6 edge lines", session.Run("CrossSection.StartAutoUpdate", "CrossSection.useCornersToSimplify true"));

        // A box beside a second box: two closed outlines of four corners each.
        session.Run("App.OpenMeshPathSelectDialogue", "App.selectMeshPathInput " + session.Mesh("two", Session.Box + Session.Prism(0, 2, 2, -1, 4, -1, 4, 1, 2, 1)));
        session.Run("App.TryLoadMeshFromInputPath", "App.InnitializeMesh", "CrossSection.getSections true", "CrossSection.getSectionClusters true", "CrossSection.extractCorners true");
        Assert.Contains("amount of segements:2", session.Log.ToString());
        Assert.Contains("amount of clusters:2", session.Log.ToString());
        Assert.Contains("amount of points: 8", session.Log.ToString());
    }

    private static byte[] PngSize(string path) => File.ReadAllBytes(path).Skip(16).Take(8).ToArray();

    [Fact]
    public void VisualiserSettingsShapeTheExport()
    {
        Session session = new Session();
        session.LoadAndInitialise(Pyramid);
        string path = Path.Combine(session.Folder, "out");
        session.Run("Visualiser.filePath " + path, "Visualiser.fileName plain", "Visualiser.addTimestampToName false", "Visualiser.saveImage true");
        // The mesh bounds 2 by 2 with margins of 1, at 100 pixels a unit; the cut at height 1 is 1 by 1.
        Assert.Equal(new byte[] { 0, 0, 1, 144, 0, 0, 1, 144 }, PngSize(path + "/plain.png"));
        (float[][] lines, float[][] texts) = Session.ReadDxf(path + "/plain.dxf");
        Assert.Equal(4 + 3 + 4, lines.Length);
        // Horizontal scale at the bottom right, caps across it on both sides, the text above it.
        float[] bar = lines[4], cap = lines[5];
        Assert.Equal((bar[1], bar[0] + 1), (bar[3], bar[2]));
        Assert.True(bar[0] > -1 && bar[1] < 0 && texts[0][1] > bar[1]);
        Assert.Equal((bar[1] - 0.05f, bar[1] + 0.05f), (cap[1], cap[3]));

        session.Run("Visualiser.zoomImageToEdges true", "Visualiser.fileName zoom", "Visualiser.saveImage true");
        Assert.Equal(new byte[] { 0, 0, 1, 44, 0, 0, 1, 44 }, PngSize(path + "/zoom.png"));
        session.Run("Visualiser.imageSizeType SetImageSize", "Visualiser.imageSize 300,200", "Visualiser.fileName sized", "Visualiser.saveImage true");
        Assert.Equal(new byte[] { 0, 0, 1, 44, 0, 0, 0, 200 }, PngSize(path + "/sized.png"));

        session.Run("Visualiser.imageSizeType SetImageResolution", "Visualiser.imagePixelsPerUnit 100", "Visualiser.addBoundsToDXF false", "Visualiser.scaleType Vertical", "Visualiser.scaleHorizontalAlignment Left",
            "Visualiser.scaleVerticalAlignment Top", "Visualiser.scaleLineCapType OneSide", "Visualiser.scaleMarginLeftRight 0,0", "Visualiser.scaleMarginTopBottom 0,0", "Visualiser.fileName vertical", "Visualiser.saveImage true");
        (lines, texts) = Session.ReadDxf(path + "/vertical.dxf");
        Assert.Equal(4 + 3, lines.Length);
        bar = lines[4];
        cap = lines[5];
        // Vertical scale in the top left corner of the 3 by 3 image: the text 1.5 wide at its left edge, the bar
        // (0.01 wide) reaching the top; the caps reach out to one side.
        Assert.Equal((bar[0], bar[1] + 1), (bar[2], bar[3]));
        Assert.Equal((-1.5f, 1.5f), (texts[0][0] - 0.75f, bar[3] + 0.005f), new ToleranceComparer());
        Assert.True(texts[0][0] < bar[0]);
        Assert.Equal((bar[0], bar[0] + 0.1f), (cap[0], cap[2]), new ToleranceComparer());

        session.Run("Visualiser.scaleType None");
        Assert.False(session.Field<LineRenderer>("Visualiser", "scaleLineLengthRenderer").gameObject.activeSelf);

        Assert.Contains("debug lines: 8", session.Run("Visualiser.drawImageDefaultBorder false"));
        Assert.Contains("debug lines: 12", session.Run("Visualiser.drawEdgeDebugLines true"));
    }

    private class ToleranceComparer : IEqualityComparer<(float, float)>
    {
        public bool Equals((float, float) a, (float, float) b) => System.Math.Abs(a.Item1 - b.Item1) < 1e-4 && System.Math.Abs(a.Item2 - b.Item2) < 1e-4;
        public int GetHashCode((float, float) value) => 0;
    }

    [Fact]
    public void ScaleTextKeepsItsDistanceFromTheBar()
    {
        Session session = new Session();
        session.LoadAndInitialise(Pyramid);
        session.Run("Visualiser.filePath " + session.Folder, "Visualiser.addTimestampToName false", "Visualiser.scaleTextDistance 0.5",
            "Visualiser.fileName above", "Visualiser.saveImage true");
        (float[][] lines, float[][] texts) = Session.ReadDxf(Path.Combine(session.Folder, "above.dxf"));
        // Half the cap (0.1) and half the text (0.5 high) apart, and the distance between them.
        Assert.Equal(0.3f + 0.5f, texts[0][1] - lines[4][1], 4);

        session.Run("Visualiser.scaleType Vertical", "Visualiser.changeScaleTextSide false", "Visualiser.fileName right", "Visualiser.saveImage true");
        (lines, texts) = Session.ReadDxf(Path.Combine(session.Folder, "right.dxf"));
        // The text "1.00 m" is estimated 1.5 wide.
        Assert.Equal(0.8f + 0.5f, texts[0][0] - lines[4][0], 4);
    }
}
