/*
 * Drives the standalone app through Session's typed commands and checks the printed screen,
 * written files and scene objects. The tests cover help and dialogues blocking camera keys, mesh
 * loading and path rejection, placement inputs, slider ranges, cut thickness and refresh steps,
 * the plane, view switching, orbit camera limits and export. Each test starts its own session. A
 * mesh is usually loaded and then passed to InnitializeMesh before anything is checked, because
 * loading alone leaves the height slider at [0..0] until initialisation.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Loading, placing, cutting, viewing and exporting, run through the start as a user runs them.
/// </summary>
public class StartJobTests
{
    /// <summary>
    /// A one-unit-high box spanning x 3 to 4 and z 0 to 2, away from the origin, so its plan centre
    /// (3.5, 1) shows whether the view follows the mesh.
    /// </summary>
    private static readonly string OffsetBox = Session.Prism(0, 1, 3, 0, 4, 0, 4, 2, 3, 2);
    /// <summary>
    /// The orbit camera's starting position. If the screen still shows it after holding W, the key
    /// was blocked.
    /// </summary>
    private const string StartCamera = "orbit camera: (0.00, 5.00, -10.00)";

    [Fact]
    public void StartOpensHelpAndDialoguesBlockKeys()
    {
        Session session = new Session();
        Assert.Contains("dialogues open: helpDialogue", session.Screen);
        // The help dialogue is open at startup, so W does nothing. The same holds for each other
        // dialogue, until none is open.
        Assert.Contains(StartCamera, session.Run("hold W 10"));

        Assert.Contains("dialogues open: none", session.Run("App.CloseHelpDialogue"));
        Assert.Contains("dialogues open: selectMeshDialogue", session.Run("App.OpenMeshPathSelectDialogue"));
        Assert.Contains(StartCamera, session.Run("hold W 10"));
        session.Run("App.CloseMeshPathSelectDialogue");
        Assert.Contains("dialogues open: configExportDialogue", session.Run("App.OpenConfigExportDialogue"));
        Assert.Contains(StartCamera, session.Run("hold W 10"));
        Assert.Contains("dialogues open: none", session.Run("App.CloseConfigExportDialogue"));
        Assert.DoesNotContain(StartCamera, session.Run("hold W 10"));
    }

    [Fact]
    public void LoadRejectsWrongPathAndNewMeshReplacesPlacedOne()
    {
        Session session = new Session();
        // A path in the temp folder with no file behind it. Loading fails with the message below
        // and leaves the dialogue open.
        session.Run("App.CloseHelpDialogue", "App.OpenMeshPathSelectDialogue", "App.selectMeshPathInput " + session.Folder + "/none");
        string screen = session.Run("App.TryLoadMeshFromInputPath");
        Assert.Contains("selectMeshInfoOutput=\"Dateipfad ist ungültig.\"", screen);
        Assert.Contains("dialogues open: selectMeshDialogue", screen);

        session.Run("App.selectMeshPathInput " + session.Mesh("box", Session.Box));
        Assert.Contains("dialogues open: none", session.Run("App.TryLoadMeshFromInputPath"));
        session.Run("App.InnitializeMesh", "App.inputShowPlane true", "App.inputMeshPositionX 2", "App.inputMeshRotationY 90", "App.inputFlipMesh true");

        // The offset mesh is given with its .obj extension, while the box above was given without
        // one. Loading it resets the placement inputs and the slider before InnitializeMesh.
        session.Run("App.OpenMeshPathSelectDialogue", "App.selectMeshPathInput " + session.Mesh("offset", OffsetBox) + ".obj");
        screen = session.Run("App.TryLoadMeshFromInputPath");
        Assert.Contains("inputMeshPositionX=\"0\"", screen);
        Assert.Contains("inputMeshRotationY=0 [0..360]", screen);
        Assert.Contains("inputFlipMesh=False", screen);
        Assert.Contains("inputCrossSectionPositionY=0 [0..0]", screen);
        Assert.Contains("inputShowPlane=False", screen);
        // Only the new mesh, where its file puts it.
        screen = session.Run("App.InnitializeMesh");
        // The offset box is 1 high, so the slider runs from 0 to 1 with the cut in the middle at
        // 0.5.
        Assert.Contains("inputCrossSectionPositionY=0.5 [0..1]", screen);
        Assert.Contains("plan camera: centre (3.5, 1)", screen);
    }

    [Fact]
    public void PlacementMovesRotatesAndFlipsTheMesh()
    {
        Session session = new Session();
        Assert.Contains("plan camera: centre (3.5, 1)", session.LoadAndInitialise(OffsetBox));

        // Raising the mesh by 1 moves the range to [1..2] with 1.5 as its middle. The x offset of
        // 2 moves the centre from 3.5 to 5.5.
        Assert.Contains("inputCrossSectionPositionY=1.5 [1..2]", session.Run("App.inputMeshPositionX 2", "App.inputMeshPositionY 1", "App.InnitializeMesh"));
        Assert.Contains("plan camera: centre (5.5, 1)", session.Screen);
        // Text that is not a number is ignored.
        Assert.Contains("plan camera: centre (5.5, 1)", session.Run("App.inputMeshPositionX abc", "App.InnitializeMesh"));

        // A 90 degree turn about y takes the centre (3.5, 1) to (1, -3.5), and the x offset of 2
        // gives (3, -3.5). Flipping then mirrors z to 3.5.
        Assert.Contains("plan camera: centre (3, -3.5)", session.Run("App.inputMeshPositionX 2", "App.inputMeshRotationY 90", "App.InnitializeMesh"));
        Assert.Contains("plan camera: centre (3, 3.5)", session.Run("App.inputFlipMesh true", "App.InnitializeMesh"));
    }

    [Fact]
    public void InitialiseSetsTheSliderRangesFromTheMesh()
    {
        Session session = new Session();
        string screen = session.LoadAndInitialise(Session.Box);

        // Heights 0 to 2; the largest triangle is 2 high, and the thickness goes up to four of them.
        Assert.Contains("inputCrossSectionPositionY=1 [0..2]", screen);
        Assert.Contains("inputCrossSectionThickness=4 [0..8]", screen);
        Assert.Contains("inputCrossSectionPositionYText=\"1\"", screen);

        // A smaller mesh initialised while the box's cut is under way, a step a frame, is cut in its turn.
        session.Run("App.inputRefreshStepAmount 100", "frames 1", "App.OpenMeshPathSelectDialogue", "App.selectMeshPathInput " + session.Mesh("triangle", "v 0 0 0\nv 1 2 0\nv 0 2 1\nf 1 2 3\n"), "App.TryLoadMeshFromInputPath");
        // The triangle's corners lie at heights 0, 2 and 2, so the cut at 1 crosses two of its
        // edges and gives one line.
        Assert.Contains("plan: 1 edge lines", session.Run("App.InnitializeMesh"));
    }

    [Fact]
    public void CrossSectionFollowsHeightThicknessAndRefreshSteps()
    {
        Session session = new Session();
        // The cut at height 1 crosses the box's four sides, each made of two triangles, giving 8
        // edge lines.
        Assert.Contains("plan: 8 edge lines", session.LoadAndInitialise(Session.Box));

        session.Run("App.inputCrossSectionPositionY 0.5");
        // Every vertex of every cut line lies at the chosen height.
        Assert.All(session.Field<System.Collections.Generic.List<MeshAnalysisHelper.LineInfo>>("Visualiser", "lines"),
            line => Assert.All(line.vertices, v => Assert.Equal(0.5f, v.y, 4)));
        Assert.Contains("plan: 0 edge lines", session.Run("App.inputCrossSectionThickness 0"));
        Assert.Contains("plan: 8 edge lines", session.Run("App.inputCrossSectionThickness 2"));
        // The window reaches up to 1, the height of every side triangle.
        Assert.Contains("plan: 8 edge lines", session.Run("App.inputCrossSectionThickness 1"));

        Assert.Contains("inputRefreshStepAmount=\"3\"", session.Run("App.inputRefreshStepAmount 3"));
        // The typed input and the component's step amount must agree.
        Assert.Equal(3, session.App["CrossSection"].GetComponent<MeshCrossSectionCombined>().GetRefreshStepAmount());
    }

    [Fact]
    public void PlaneShowsOnlyAfterInitialising()
    {
        Session session = new Session();
        // The plane is the cross-section object's only child.
        GameObject plane = session.App["CrossSection"].transform.Cast<Transform>().Single().gameObject;
        // Before a mesh is initialised, the toggle falls back to False and the plane stays hidden.
        Assert.Contains("inputShowPlane=False", session.Run("App.CloseHelpDialogue", "App.inputShowPlane true"));
        Assert.False(plane.activeSelf);

        session.LoadAndInitialise(Session.Box);
        Assert.Contains("inputShowPlane=True", session.Run("App.inputShowPlane true"));
        Assert.True(plane.activeSelf);
        // The plane sits at the cut height 1, the middle of the box's 0 to 2.
        Assert.Equal(1f, plane.transform.position.y);
        session.Run("App.inputShowPlane false");
        Assert.False(plane.activeSelf);
    }

    [Fact]
    public void ViewsSwitchAndThePlanCameraFitsTheImage()
    {
        Session session = new Session();
        Assert.Contains("plan camera: centre (0, 0), size 2.25", session.LoadAndInitialise(Session.Box));

        // From the start, a first true shows only the right view, a second true splits the two
        // halves, and false goes back to the left view alone.
        string screen = session.Run("App.SwitchSideView true");
        Assert.Contains("left (x:0.00, y:0.00, width:0.00, height:0.00), right (x:0.00, y:0.00, width:1.00, height:1.00)", screen);
        Assert.Contains("size 2\n", screen);
        Assert.Contains("left (x:0.00, y:0.00, width:0.50, height:1.00), right (x:0.50, y:0.00, width:0.50, height:1.00)", session.Run("App.SwitchSideView true"));
        Assert.Contains("left (x:0.00, y:0.00, width:1.00, height:1.00), right (x:0.00, y:0.00, width:0.00, height:0.00)", session.Run("App.SwitchSideView false"));
    }

    // The orbit camera's distance from its target at the origin, unrounded.
    private static float Distance(Session session) => session.App["LeftViewCamera"].transform.position.magnitude;

    [Fact]
    public void CameraOrbitsStopsAtThePolesAndZoomsNoCloserThanTheMinimum()
    {
        Session session = new Session();
        session.Run("App.CloseHelpDialogue");
        // The start position (0, 5, -10) is sqrt(125), about 11.18, from the target. Holding W
        // orbits up to the pole directly above it, and holding S goes down to the pole below.
        Assert.Contains("orbit camera: (0.00, 11.18, 0.00)", session.Run("hold W 200"));
        // The rate of one recent frame; frames are paced to 60 a second.
        Assert.InRange(int.Parse(session.Screen.Split("fpsCounter=\"")[1].Split('"')[0]), 1, 70);
        Assert.Contains("orbit camera: (0.00, -11.18, 0.00)", session.Run("hold S 400"));
        string before = session.Run("hold W 30");
        // Dragging changes the screen but keeps the distance.
        Assert.NotEqual(before, session.Run("drag 100 0 10"));
        Assert.Equal(11.18f, Distance(session), 2);

        session.Run("hold E 300");
        // Holding E zooms in until the distance stops at 0.5. Scrolling and then holding Q move
        // the camera back out.
        Assert.Equal(0.5f, Distance(session), 2);
        session.Run("scroll -3");
        Assert.True(Distance(session) > 0.5f);
        session.Run("hold Q 10");
        Assert.True(Distance(session) > 2f);
    }

    [Fact]
    public void ExportWritesTheCutAsDxfAndPng()
    {
        Session session = new Session();
        session.LoadAndInitialise(Session.Box);
        session.Run("App.inputCrossSectionPositionY 0.5", "App.OpenConfigExportDialogue", "App.configExportPathInput " + session.Folder + "/none");
        // A folder path that does not exist is rejected with the same invalid-path message as the
        // mesh dialogue.
        Assert.Contains("configExportInfoOutput=\"Dateipfad ist ungültig.\"", session.Run("App.TryStartExport"));

        session.Run("App.configExportPathInput " + session.Folder, "App.TryStartExport");
        string dxf = Directory.GetFiles(session.Folder, "CrossSection_*.dxf").Single();
        // Each export writes exactly one DXF and one PNG, both named with the CrossSection_
        // prefix. In a PNG, bytes 16 to 23 hold the big-endian width and height, and 0, 0, 1, 144
        // is 400 pixels.
        byte[] png = File.ReadAllBytes(Directory.GetFiles(session.Folder, "CrossSection_*.png").Single());

        // 8 cut lines, the scale bar and its two caps, the four sides of the bounds, and the scale text.
        (float[][] lines, float[][] texts) = Session.ReadDxf(dxf);
        Assert.Equal(15, lines.Length);
        Assert.Contains("\n1.00 m\n", File.ReadAllText(dxf));
        Assert.Single(texts);
        // The cut runs round the box's square, from -1 to 1 about the image centre; the bounds are 4 by 4.
        Assert.All(lines.Take(8), l => Assert.Equal((1f, 1f), (Math.Max(Math.Abs(l[0]), Math.Abs(l[1])), Math.Max(Math.Abs(l[2]), Math.Abs(l[3])))));
        // After the 8 cut lines and the 3 scale lines, index 11 is the first bounds side: the
        // bottom edge from (-2, -2) to (2, -2).
        Assert.Equal(new[] { -2f, -2f, 2f, -2f }, lines[11]);
        // The image is the bounds with their margins, 4 by 4 units at 100 pixels a unit.
        Assert.Equal(new byte[] { 0, 0, 1, 144, 0, 0, 1, 144 }, png.Skip(16).Take(8).ToArray());
    }
}
