/*
 * Turns edge polylines into a flat drawing in the world x–z plane. Each frame it frames an
 * orthographic render camera around mesh or edge bounds, draws the edges with pooled
 * LineRenderers, and places a labelled scale bar inside the export area. Callers supply data
 * through SetLines and SetMeshBounds. Update then runs LimitValues, SetImageBounds, AdjustScale
 * and DrawImageBounds in that order, because each step reads values the previous one wrote, such
 * as imageSize, imagePixelsPerUnit and exportBounds. The SaveImage coroutine writes a DXF at once
 * from the current edges, scale bar and bounds, and a PNG from the render camera at the end of the
 * frame. Start must run before SetLines so that the drawing parent and the renderer list exist.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.IO;
using netDxf;
using netDxf.Entities;
using TMPro;
using UnityEngine.UI;
using Vector2 = UnityEngine.Vector2;
using Vector3 = UnityEngine.Vector3;
using Text = netDxf.Entities.Text;

/// <summary>
/// Script that visualises the edges of an object
/// That are acquired from a mesh.
/// </summary>
public class VisualiseEdges : MonoBehaviour
{
    #region Variables

    #region Inspector - Drawing

    /// <summary>
    /// Layer given to every generated line, every scale object and the scale text canvas; when left
    /// empty, the generated objects keep their default layer.
    /// </summary>
    [Space]
    [SerializeField] protected string drawingLayerName = "";

    /// <summary>
    /// Chooses which of imageSize and imagePixelsPerUnit is the input. With SetImageSize the pixel
    /// size is fixed and SetImageBounds derives pixels per unit. With SetImageResolution pixels per
    /// unit is fixed and the pixel size is derived from the cropped bounds.
    /// </summary>
    [SerializeField] protected ImageSizeType imageSizeType = ImageSizeType.SetImageResolution;
    [SerializeField] protected int imagePixelsPerUnit = 100;
    /// <summary>
    /// Kept at 1 or more by LimitValues because it is used as a divisor and as the render texture
    /// size.
    /// </summary>
    [SerializeField] protected Vector2Int imageSize = Vector2Int.one;
    /// <summary>
    /// x is the top margin and y the bottom margin, in world units added outside the chosen bounds
    /// along z.
    /// </summary>
    [SerializeField] protected Vector2 imageMarginTopBottom = Vector2.one;
    /// <summary>
    /// x is the left margin and y the right margin, in world units added outside the chosen bounds
    /// along x.
    /// </summary>
    [SerializeField] protected Vector2 imageMarginLeftRight = Vector2.one;

    /// <summary>
    /// FormatEdgeLineRenderer turns the pixel width into world units, so edges keep the same pixel
    /// thickness in the PNG.
    /// </summary>
    [Space]
    [SerializeField] protected Color edgeLineColour = Color.black;
    /// <summary>
    /// Colour of the export rectangle written to the DXF when addBoundsToDXF is set.
    /// </summary>
    [SerializeField] protected Color boundsColourDXF = Color.black;
    [SerializeField] protected float edgeLinePixelWidth = 1;
    /// <summary>
    /// Used for both the cap and the corner vertices of each edge LineRenderer.
    /// </summary>
    [SerializeField] protected int edgeLineCapVertexAmount = 4;

    /// <summary>
    /// None hides the scale bar and its text; Vertical and Horizontal pick the axis (z or x) the
    /// bar runs along.
    /// </summary>
    [Space]
    [SerializeField] protected ScaleType scaleType = ScaleType.Horizontal;
    [SerializeField] protected Color scaleColour = Color.black;
    [SerializeField] protected float scaleTextHeight = 0.5f;
    [SerializeField] protected bool changeScaleTextSide = true;
    [SerializeField] protected float scaleLinePixelWidth = 1;
    /// <summary>
    /// Length of the bar in world units; FormatScale also prints it as the label, so 1 shows as
    /// "1.00 m".
    /// </summary>
    [SerializeField] protected float scaleLineLength = 1;
    /// <summary>
    /// Length of each end cap, measured across the bar.
    /// </summary>
    [SerializeField] protected float scaleLineCapLength = 0.1f;
    [SerializeField] private VerticalAlignment scaleVerticalAlignment = VerticalAlignment.Bottom;
    [SerializeField] private HorizontalAlignment scaleHorizontalAlignment = HorizontalAlignment.Right;
    /// <summary>
    /// Same x/y layout as the image margins, measured inward from the export bounds edge named by
    /// the alignment.
    /// </summary>
    [SerializeField] protected Vector2 scaleMarginTopBottom = Vector2.one;
    [SerializeField] protected Vector2 scaleMarginLeftRight = Vector2.one;
    
    #endregion Inspector

    #region Inspector - Export

    /// <summary>
    /// Used only when saveImage is ticked in the inspector; the directory is created if it does not
    /// exist.
    /// </summary>
    [Space]
    [SerializeField] protected string filePath = "C:/";
    [SerializeField] protected string fileName = "export";
    [SerializeField] protected bool addTimestampToName = true;
    [SerializeField] protected bool addBoundsToDXF = true;

    #endregion Inspector

    #region Inspector - Debug

    [Space]
    // Show a visual indicator of where the cross-section bounds are at in the scene.
    // If none of these are defined, they will ignore what ZoomImageToEdges has been flagged to.
    [SerializeField] protected bool drawImageDefaultBorder = true;
    [SerializeField] protected bool drawImageCroppedBorder = true;
    [SerializeField] protected bool drawImageExportBorder = true;

    [Space]
    [SerializeField] protected Color imageBorderDefaultColour = Color.red;
    [SerializeField] protected Color imageBorderCroppedColour = Color.blue;
    [SerializeField] protected Color imageBorderExportColour = Color.green;
    [SerializeField] protected Color crossSectionDebugLinesColour = Color.white;

    /// <summary>
    /// Passed as the duration to every debug-line call in this class.
    /// </summary>
    [Space]
    [SerializeField] protected float debugLineStayDuration = 0.1f;

    #endregion Inspector

    /// <summary>
    /// Required: SetImageBounds switches it to orthographic and moves it every frame without a null
    /// check, and line widths read its orthographic size.
    /// </summary>
    [SerializeField] protected Camera renderCamera;

    /// <summary>
    /// Expected to hold a TextMeshProUGUI, and optionally a Canvas, somewhere in its children;
    /// without it no scale text object is created.
    /// </summary>
    [SerializeField] protected GameObject scaleTextPrefab;
    [SerializeField] protected Material drawingLineMaterial;

    // Overrides the edge and meshes bounds with the image bounds.
    // Rather than cropping, it will zoom into the edges only.
    [Space]
    [SerializeField] protected bool zoomImageToEdges;
    // Distance of the text from its scale line.
    [SerializeField] protected float scaleTextDistance;
    // (0, 2, 3, 4, 5, etc.) 0 is none, anything above 1 is fine.
    // A higher number will make the caps more smooth, useful when many points are close together.
    // 3 is good for small amount of points though.
    [SerializeField] protected int scaleLineCapVertexAmount;
    /// <summary>
    /// Where the end caps sit relative to the bar: centred on it, on one side, or on the opposite
    /// side (see AdjustScale).
    /// </summary>
    [SerializeField] protected ScaleLineCapType scaleLineCapType;

    /// <summary>
    /// Inspector toggle: Update starts one PNG and DXF export with the inspector path settings.
    /// </summary>
    [SerializeField] protected bool saveImage;
    [SerializeField] protected bool drawEdgeDebugLines;

    /// <summary>
    /// Edge polylines supplied through SetLines; CreateDXF and the debug drawing read them
    /// directly.
    /// </summary>
    protected List<MeshAnalysisHelper.LineInfo> lines;
    /// <summary>
    /// Pool of edge renderers; entry i draws lines[i], and any extras beyond lines.Count are
    /// deactivated rather than destroyed.
    /// </summary>
    protected List<LineRenderer> edgeLineRenderers;

    #region Scale

    protected Transform drawingParent;
    protected LineRenderer scaleLineLengthRenderer;
    protected LineRenderer scaleLineCapARenderer;
    protected LineRenderer scaleLineCapBRenderer;
    /// <summary>
    /// World-space endpoints copied from the scale renderers by AdjustScale, so CreateDXF can write
    /// the bar without reading the renderers.
    /// </summary>
    protected Vector3[] scaleLineLengthPositions;
    protected Vector3[] scaleLineCapAPositions;
    protected Vector3[] scaleLineCapBPositions;
    protected Transform scaleTextTransform;
    protected TextMeshProUGUI scaleText;
    protected enum ScaleLineCapType
    {
        BothSides,
        OneSide,
        OneSideFlipped
    }
    protected enum ScaleType
    {
        None,
        Vertical,
        Horizontal
    }
    protected enum VerticalAlignment
    {
        Top,
        Middle,
        Bottom
    }
    protected enum HorizontalAlignment
    {
        Left,
        Center,
        Right
    }

    #endregion Scale

    #region Additional Info

    protected enum ImageSizeType
    {
        SetImageSize,
        SetImageResolution
    }

    /// <summary>
    /// meshBounds and edgeBounds are inputs. croppedBounds is the chosen input plus margins, and
    /// exportBounds is croppedBounds widened along one axis to the output aspect ratio. Both
    /// derived bounds have a y size of 0.
    /// </summary>
    protected Bounds meshBounds;
    protected Bounds edgeBounds;
    protected Bounds croppedBounds;
    protected Bounds exportBounds;
    /// <summary>
    /// Set once the matching bounds have arrived; until one is set, SetImageBounds and
    /// DrawImageBounds return early.
    /// </summary>
    protected bool wereMeshBoundsSetup;
    protected bool wereEdgeBoundsSetup;
    /// <summary>
    /// Lets OnValidate skip formatting before Start has created the renderer list.
    /// </summary>
    protected bool wasSetupCompleted;

    #endregion Additional Info
    #endregion Variables

    #region Set Methods

    /// <summary>
    /// Responsible for setting any required variables!
    /// </summary>
    public void SetLines(List<MeshAnalysisHelper.LineInfo> newLines, Bounds newBounds)
    {
        // Ignored while the component is inactive. A null list keeps the previous lines and
        // renderers but still replaces the edge bounds. Start must already have run, since
        // SetupEdgeLineRenderers adds to the list that Start creates.
        if (isActiveAndEnabled)
        {
            if (newLines != null)
            {
                this.lines = newLines;
                SetupEdgeLineRenderers();
            }

            edgeBounds = newBounds;
            wereEdgeBoundsSetup = true;
        }
    }

    /// <summary>
    /// This is used to tell the renderer what the width and height of the object is.
    /// </summary>
    /// <param name="newBounds"></param>
    public void SetMeshBounds(Bounds newBounds)
    {
        // Mesh bounds are the default framing, used whenever zoomImageToEdges is off or no edge
        // bounds have been set.
        if (isActiveAndEnabled)
        {
            meshBounds = newBounds;
            wereMeshBoundsSetup = true;
        }
    }

    /// <summary>
    /// Will allow other components to trigger image saving.
    /// </summary>
    public void StartSaveImage (bool exportPNG, bool exportDXF, string filePath, string fileName, bool addTimestampToName)
    {
        // The coroutine runs on this component, so it stops if the object is deactivated or
        // destroyed before the PNG step.
        StartCoroutine(SaveImage(exportPNG, exportDXF, filePath, fileName, addTimestampToName));
    }

    /// <summary>
    /// Returns the framed area including margins, not the wider export area; the value only
    /// reflects the inputs after SetImageBounds has run with bounds set.
    /// </summary>
    public Bounds GetImageBounds()
    {
        return croppedBounds;
    }

    #endregion Set Methods

    #region Unity

    protected void Start ()
    {
        // Parent for every generated drawing object; SetupScale relies on it existing.
        drawingParent = new GameObject("Drawing").transform;
        edgeLineRenderers = new List<LineRenderer>();
        SetupScale();
        wasSetupCompleted = true;
    }

    protected void Update ()
    {
        // Order matters. Values are clamped first, then the camera and exportBounds are set, and
        // only then is the scale bar placed inside those fresh bounds, before the debug rectangles
        // are drawn.
        LimitValues();
        SetImageBounds();
        AdjustScale();
        DrawImageBounds();

        if (saveImage)
        {
            StartSaveImage(true, true, filePath, fileName, addTimestampToName);
            // Cleared so that one tick produces one export.
            saveImage = false;
        }

        if (drawEdgeDebugLines)
        {
            DrawEdgeDebugLines();
        }
    }

    /// <summary>
    /// Reapplies colours and widths to the existing edge renderers after inspector edits. New
    /// renderers are formatted when they are created, and scale renderers are reformatted every
    /// frame in AdjustScale.
    /// </summary>
    protected void OnValidate()
    {
        if (wasSetupCompleted)
        {
            FormatEdgeLineRenderers();
        }
    }

    #endregion Unity

    #region Helper

    /// <summary>
    /// Clamps inspector values each frame before anything reads them. Image size stays at least 1
    /// because it divides widths and sizes the render texture; the other values only refuse
    /// negatives, so zero is still allowed.
    /// </summary>
    protected void LimitValues()
    {
        if (imageSize.x <= 0)
        {
            imageSize.x = 1;
        }
        if (imageSize.y <= 0)
        {
            imageSize.y = 1;
        }
        if (imagePixelsPerUnit < 0)
        {
            imagePixelsPerUnit = 0;
        }
        if (edgeLinePixelWidth < 0)
        {
            edgeLinePixelWidth = 0;
        }
        if (edgeLineCapVertexAmount < 0)
        {
            edgeLineCapVertexAmount = 0;
        }
        if (scaleLinePixelWidth < 0)
        {
            scaleLinePixelWidth = 0;
        }
        if (scaleLineCapVertexAmount < 0)
        {
            scaleLineCapVertexAmount = 0;
        }
        if (scaleTextHeight < 0)
        {
            scaleTextHeight = 0;
        }
        if (scaleTextDistance < 0)
        {
            scaleTextDistance = 0;
        }
        if (scaleLineLength < 0)
        {
            scaleLineLength = 0;
        }
        if (scaleLineCapLength < 0)
        {
            scaleLineCapLength = 0;
        }
        if (debugLineStayDuration < 0)
        {
            debugLineStayDuration = 0;
        }
    }

    #endregion Helper

    #region Edge Lines

    protected void SetupEdgeLineRenderers()
    {
        for (int i = 0; i < lines.Count; i++)
        {
            LineRenderer currentEdgeLine;
            if (edgeLineRenderers.Count > i)
            {
                currentEdgeLine = edgeLineRenderers[i];
            }
            else
            {
                GameObject newEdgeLine = new GameObject("Line " + i);

                if (drawingParent != null)
                {
                    newEdgeLine.transform.parent = drawingParent;
                }

                if (drawingLayerName != "")
                {
                    newEdgeLine.layer = LayerMask.NameToLayer(drawingLayerName);
                }
                
                currentEdgeLine = newEdgeLine.AddComponent<LineRenderer>();
                
                edgeLineRenderers.Add(currentEdgeLine);
                FormatEdgeLineRenderer(currentEdgeLine);
            }

            // Copies every vertex of the polyline; for closed lines, loop joins the last vertex
            // back to the first.
            currentEdgeLine.positionCount = lines[i].vertices.Length;
            for (int j = 0; j < currentEdgeLine.positionCount; j++)
            {
                currentEdgeLine.SetPosition(j, lines[i].vertices[j]);
            }

            currentEdgeLine.loop = lines[i].doesLoop;
            // Reactivates renderers that an earlier, shorter list had hidden.
            currentEdgeLine.gameObject.SetActive(true);
        }
        DisableRedundantEdgeLineRenderers();
    }

    protected void DisableRedundantEdgeLineRenderers()
    {
        for (int i = lines.Count; i < edgeLineRenderers.Count; i++)
        {
            edgeLineRenderers[i].gameObject.SetActive(false);
        }
    }

    protected void FormatEdgeLineRenderers()
    {
        if (edgeLineRenderers != null)
        {
            for (int i = 0; i < edgeLineRenderers.Count; i++)
            {
                FormatEdgeLineRenderer(edgeLineRenderers[i]);
            }
        }
    }

    /// <summary>
    /// Converts the pixel width into world units. With SetImageSize, view height over pixel height
    /// gives units per pixel: width 2, orthographic size 2 (4 units tall) and 100 px high give
    /// 2*4/100 = 0.08. With SetImageResolution, 2 px at 100 px per unit give 0.02.
    /// </summary>
    protected void FormatEdgeLineRenderer(LineRenderer edgeLineRenderer)
    {
        if (drawingLineMaterial != null)
        {
            edgeLineRenderer.material = drawingLineMaterial;
        }
        edgeLineRenderer.startColor = edgeLineColour;
        edgeLineRenderer.endColor = edgeLineColour;

        edgeLineRenderer.numCapVertices = edgeLineCapVertexAmount;
        edgeLineRenderer.numCornerVertices = edgeLineCapVertexAmount;

        float edgeLineWidth = 1;
        switch(imageSizeType)
        {
            case ImageSizeType.SetImageSize:
                edgeLineWidth = edgeLinePixelWidth * renderCamera.orthographicSize * 2 / imageSize.y;
                break;
            case ImageSizeType.SetImageResolution:
                edgeLineWidth = edgeLinePixelWidth / imagePixelsPerUnit;
                break;
        }

        // The widths are set directly, so the multiplier is reset to 1 to keep them from being
        // scaled.
        edgeLineRenderer.widthMultiplier = 1;
        edgeLineRenderer.startWidth = edgeLineWidth;
        edgeLineRenderer.endWidth = edgeLineWidth;
    }

    /// <summary>
    /// Draws every edge polyline through MeshAnalysisHelper, using the debug colour and stay
    /// duration.
    /// </summary>
    protected void DrawEdgeDebugLines()
    {
        if (lines != null)
        {
            foreach (MeshAnalysisHelper.LineInfo lineInfo in lines)
            {
                MeshAnalysisHelper.DrawDebugLine(lineInfo, crossSectionDebugLinesColour, debugLineStayDuration);
            }
        }
    }

    #endregion Edge Lines

    #region Image

    /// <summary>
    /// Uses the same bounds choice as SetImageBounds, so the default rectangle shows what the
    /// cropped and export rectangles were built from.
    /// </summary>
    protected void DrawImageBounds()
    {
        Bounds drawBounds;
        if (zoomImageToEdges && wereEdgeBoundsSetup)
        {
            drawBounds = edgeBounds;
        }
        else if (wereMeshBoundsSetup)
        {
            drawBounds = meshBounds;
        }
        else
        {
            return;
        }
        
        if (drawImageDefaultBorder)
        {
            DrawBounds(drawBounds, imageBorderDefaultColour, debugLineStayDuration);
        }
        if (drawImageCroppedBorder)
        {
            DrawBounds(croppedBounds, imageBorderCroppedColour, debugLineStayDuration);
        }
        if (drawImageExportBorder)
        {
            DrawBounds(exportBounds, imageBorderExportColour, debugLineStayDuration);
        }
    }

    /// <summary>
    /// Draws the rectangle flat at this object's height: two rays from the min corner along +x and
    /// +z, and two from the max corner along -x and -z. The bounds' own y is ignored.
    /// </summary>
    protected void DrawBounds(Bounds bounds, Color colour, float stayTime)
    {
        Vector3 minPoint = new Vector3(bounds.min.x, transform.position.y, bounds.min.z);
        Vector3 maxPoint = new Vector3(bounds.max.x, transform.position.y, bounds.max.z);

        Debug.DrawRay(minPoint, Vector3.right * bounds.size.x, colour, stayTime);
        Debug.DrawRay(minPoint, Vector3.forward * bounds.size.z, colour, stayTime);
        Debug.DrawRay(maxPoint, Vector3.left * bounds.size.x, colour, stayTime);
        Debug.DrawRay(maxPoint, Vector3.back * bounds.size.z, colour, stayTime);
    }

    /// <summary>
    /// The Dxf save works weird, because it renders a coroutine.
    /// It seems the scene update may occur before a dxf is created,
    /// which will interfere with the scale text.
    /// To avoid the scale text changing before the dxf is created,
    /// I start rendering the dxf here.
    /// </summary>
    protected IEnumerator SaveImage(bool savePNG, bool saveDXF, string filePath, string fileName, bool addTimestampToName)
    {
        // Creates the folder, including any missing parent folders, so the later writes do not
        // fail on a new path.
        if (!Directory.Exists(filePath))
        {
            Directory.CreateDirectory(filePath);
        }

        // With a timestamp, the name becomes fileName + "_" + the formatted local time down to
        // milliseconds, so exports made within the same second still get separate names; ".dxf"
        // and ".png" are appended later.
        string fullPath = filePath + Path.DirectorySeparatorChar + fileName;
        if (addTimestampToName)
        {
            fullPath += "_" + DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss_fff");
        }
        Debug.Log("Export path: " + fullPath);

        // Built and saved before the first yield, so the DXF uses the scale bar and bounds of the
        // current frame.
        if (saveDXF)
        {
            DxfDocument document = CreateDXF();
            document.Save(fullPath + ".dxf");
        }

        if (savePNG && renderCamera != null)
        {
            // Waits until the frame has rendered, then renders the camera once more into an
            // off-screen texture of imageSize pixels with a 24-bit depth buffer.
            yield return new WaitForEndOfFrame();
            RenderTexture renderTexture = new RenderTexture(imageSize.x, imageSize.y, 24);
            renderCamera.targetTexture = renderTexture;
            renderCamera.Render();

            // ReadPixels copies from the active render texture, so that texture is made active
            // only for the read. The camera target and the active texture are then reset so that
            // normal rendering resumes.
            RenderTexture.active = renderTexture;
            Texture2D texture = new Texture2D(renderTexture.width, renderTexture.height);
            texture.ReadPixels(new Rect(0, 0, renderTexture.width, renderTexture.height), 0, 0);

            renderCamera.targetTexture = null;
            RenderTexture.active = null;

            byte[] bytes = texture.EncodeToPNG();
            File.WriteAllBytes(fullPath + ".png", bytes);

            // Both textures are created for each export and destroyed here.
            Destroy(texture);
            Destroy(renderTexture);
        }
    }

    /// <summary>
    /// Used by the Save method.
    /// </summary>
    protected DxfDocument CreateDXF()
    {
        // All coordinates are made relative to the export centre and flattened by dropping y. The
        // centre of the export rectangle becomes the DXF origin, world x maps to DXF X, and world
        // z maps to DXF Y.
        DxfDocument document = new DxfDocument();
        List<Line> lines = new List<Line>();
        Vector3 origin = exportBounds.center;

        if (this.lines != null && this.lines.Count > 0)
        {
            ConvertLineInfosToLines(this.lines, origin, lines);
        }

        // Passes the red, green and blue of the Unity colour to AciColor; alpha is dropped.
        AciColor scaleLineColour = new AciColor(scaleColour.r, scaleColour.g, scaleColour.b);
        // Uses the endpoints that AdjustScale last stored, so these lines follow the most recent
        // frame in which the scale was shown.
        AddVectorLineToList(scaleLineLengthPositions[0] - origin, scaleLineLengthPositions[1] - origin, lines, scaleLineColour);
        AddVectorLineToList(scaleLineCapAPositions[0] - origin, scaleLineCapAPositions[1] - origin, lines, scaleLineColour);
        AddVectorLineToList(scaleLineCapBPositions[0] - origin, scaleLineCapBPositions[1] - origin, lines, scaleLineColour);

        if (addBoundsToDXF)
        {
            AciColor boundsColour = new AciColor(boundsColourDXF.r, boundsColourDXF.g, boundsColourDXF.b);
            // The four edges of the same rectangle that the export debug border draws in the
            // scene.
            AddVectorLineToList(exportBounds.min - origin, exportBounds.min + Vector3.right * exportBounds.size.x - origin, lines, boundsColour);
            AddVectorLineToList(exportBounds.min - origin, exportBounds.min + Vector3.forward * exportBounds.size.z - origin, lines, boundsColour);
            AddVectorLineToList(exportBounds.max - origin, exportBounds.max + Vector3.left * exportBounds.size.x - origin, lines, boundsColour);
            AddVectorLineToList(exportBounds.max - origin, exportBounds.max + Vector3.back * exportBounds.size.z - origin, lines, boundsColour);
        }

        FillDocument(document, lines);

        // The text goes at the x/z of the scale text object, centred, with height scaleTextHeight
        // and the scale colour; its string is whatever FormatScale last wrote.
        Text scaleText = new Text(this.scaleText.text, new netDxf.Vector2(scaleTextTransform.position.x - origin.x, scaleTextTransform.position.z - origin.z), scaleTextHeight);
        scaleText.Alignment = netDxf.Entities.TextAlignment.MiddleCenter;
        scaleText.Color = scaleLineColour;
        document.AddEntity(scaleText);


        return document;
    }

    /// <summary>
    /// Used by the CreateDXF method.
    /// </summary>
    protected void ConvertLineInfosToLines(List<MeshAnalysisHelper.LineInfo> lineInfos, Vector3 origin, List<Line> outputLines)
    {
        // Turns each polyline into separate two-point DXF lines. A closed line with 4 vertices
        // gives 4 segments (3→0, 0→1, 1→2, 2→3), while an open one gives 3. Lines with fewer than
        // 2 vertices are skipped.
        AciColor edgeLineColour = new AciColor(this.edgeLineColour.r, this.edgeLineColour.g, this.edgeLineColour.b);

        foreach (MeshAnalysisHelper.LineInfo line in lineInfos)
        {
            if (line.vertices.Length > 1)
            {
                if (line.doesLoop == true)
                {
                    int previousVertexIndex = line.vertices.Length - 1;
                    
                    for (int i = 0; i < line.vertices.Length; i++)
                    {
                        Vector3 vertexA = line.vertices[previousVertexIndex] - origin;
                        Vector3 vertexB = line.vertices[i] - origin;
                        AddVectorLineToList(vertexA, vertexB, outputLines, edgeLineColour);

                        previousVertexIndex = i;
                    }
                }
                else
                {
                    for (int i = 1; i < line.vertices.Length; i++)
                    {
                        Vector3 vertexA = line.vertices[i - 1] - origin;
                        Vector3 vertexB = line.vertices[i] - origin;
                        AddVectorLineToList(vertexA, vertexB, outputLines, edgeLineColour);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Used by the CreateDXF method.
    /// </summary>
    protected void AddVectorLineToList(Vector3 vertexA, Vector3 vertexB, List<Line> outputLines, AciColor lineColour)
    {
        // Only x and z are kept; dropping y makes the DXF a plan view of the x–z plane.
        Line newLine = new Line(new netDxf.Vector2(vertexA.x, vertexA.z), new netDxf.Vector2(vertexB.x, vertexB.z));
        newLine.Color = lineColour;
        outputLines.Add(newLine);
    }

    /// <summary>
    /// Used by the CreateDXF method.
    /// </summary>
    protected void FillDocument(DxfDocument document, List<Line> lines)
    {
        // Adds the lines in list order: edges, then the scale bar and caps, then the bounds
        // rectangle.
        for (int i = 0; i < lines.Count; i++)
        {
            document.AddEntity(lines[i]);
        }
    }

    /// <summary>
    /// Sets the position and scale of the image/camera.
    /// </summary>
    protected void SetImageBounds ()
    {
        // Forced to orthographic every frame, since orthographicSize below sets the framed height.
        renderCamera.orthographic = true;

        Bounds cropBounds;
        if (zoomImageToEdges && wereEdgeBoundsSetup)
        {
            cropBounds = edgeBounds;
        }
        else if (wereMeshBoundsSetup)
        {
            cropBounds = meshBounds;
        }
        else
        {
            return;
        }

        // Margins widen the bounds and shift the centre toward the larger margin. Example: left 1
        // and right 3 on bounds 10 wide centred at x=0 give a width of 14 centred at x=1, spanning
        // -6 to 8. The y comes from the camera.
        croppedBounds.center = new Vector3(cropBounds.center.x + (imageMarginLeftRight.y - imageMarginLeftRight.x) * 0.5f,
                                           renderCamera.transform.position.y,
                                           cropBounds.center.z + (imageMarginTopBottom.x - imageMarginTopBottom.y) * 0.5f);
        croppedBounds.size = new Vector3(cropBounds.size.x + imageMarginLeftRight.x + imageMarginLeftRight.y,
                                         0,
                                         cropBounds.size.z + imageMarginTopBottom.x + imageMarginTopBottom.y);

        // imageRatio is height over width (z over x). In SetImageResolution the output keeps the
        // crop's shape, and the pixel size is the crop size times pixels per unit, truncated:
        // 4.237 by 2 at 100 px per unit gives 423 by 200.
        float imageRatio = croppedBounds.size.z / croppedBounds.size.x;
        float exportRatio = imageRatio;

        switch(imageSizeType)
        {
            case ImageSizeType.SetImageSize:
                exportRatio = (float)imageSize.y / imageSize.x;
                break;
            case ImageSizeType.SetImageResolution:
                imageSize.x = (int)(croppedBounds.size.x * imagePixelsPerUnit);
                imageSize.y = (int)(croppedBounds.size.z * imagePixelsPerUnit);
                break;
        }

        // Export bounds grow the crop along one axis to match the output ratio while still
        // containing it. For a crop 4 wide and 2 tall (ratio 0.5), a 100×100 image (ratio 1) gives
        // drawSize 4 and an export of 4×4; a 400×100 image (ratio 0.25) gives drawSize 2 and an
        // export of 8×2.
        float drawSize;
        if (exportRatio > imageRatio)
        {
            drawSize = croppedBounds.size.x * exportRatio;
        }
        else
        {
            drawSize = croppedBounds.size.z;
        }

        exportBounds.center = croppedBounds.center;
        exportBounds.size = new Vector3(drawSize / exportRatio, 0, drawSize);

        // Image height in pixels over the framed height: 100 px over 4 units gives 25, which is
        // then used for scale-bar widths.
        if (imageSizeType == ImageSizeType.SetImageSize)
        {
            imagePixelsPerUnit = Mathf.RoundToInt(imageSize.y / drawSize);
        }

        // Uses the same centre as croppedBounds; orthographicSize is half the camera's vertical
        // view, so the vertical view becomes drawSize.
        renderCamera.transform.position = new Vector3(cropBounds.center.x + (imageMarginLeftRight.y - imageMarginLeftRight.x) * 0.5f,
                                                      renderCamera.transform.position.y,
                                                      cropBounds.center.z + (imageMarginTopBottom.x - imageMarginTopBottom.y) * 0.5f);
        renderCamera.orthographicSize = drawSize * 0.5f;
    }

    #endregion Image

    #region Scale

    /// <summary>
    /// Creates the three scale-bar renderers and the text object under the drawing parent, on the
    /// drawing layer when one is named, and allocates the two-point arrays that CreateDXF reads.
    /// Called from Start after the drawing parent exists.
    /// </summary>
    protected void SetupScale()
    {
        GameObject scaleLineLengthGameObject = new GameObject("ScaleLineLength");

        if (drawingParent != null)
        {
            scaleLineLengthGameObject.transform.parent = drawingParent;
        }

        if (drawingLayerName != "")
        {
            scaleLineLengthGameObject.layer = LayerMask.NameToLayer(drawingLayerName);
        }

        scaleLineLengthRenderer = scaleLineLengthGameObject.AddComponent<LineRenderer>();
        
        GameObject scaleLineCapAGameObject = new GameObject("ScaleLineCapA");

        if (drawingParent != null)
        {
            scaleLineCapAGameObject.transform.parent = drawingParent;
        }

        if (drawingLayerName != "")
        {
            scaleLineCapAGameObject.layer = LayerMask.NameToLayer(drawingLayerName);
        }

        scaleLineCapARenderer = scaleLineCapAGameObject.AddComponent<LineRenderer>();

        GameObject scaleLineCapBGameObject = new GameObject("ScaleLineCapB");

        if (drawingParent != null)
        {
            scaleLineCapBGameObject.transform.parent = drawingParent;
        }

        if (drawingLayerName != "")
        {
            scaleLineCapBGameObject.layer = LayerMask.NameToLayer(drawingLayerName);
        }

        scaleLineCapBRenderer = scaleLineCapBGameObject.AddComponent<LineRenderer>();

        if (scaleTextPrefab != null)
        {
            GameObject scaleTextGameObject = Instantiate(scaleTextPrefab, Vector3.zero, Quaternion.identity, drawingParent);
            scaleTextGameObject.name = "ScaleText";
            scaleTextTransform = scaleTextGameObject.transform;
            // The text and canvas are searched for in children, so the prefab root need not hold
            // them; the canvas is pointed at the main camera, not at renderCamera.
            scaleText = scaleTextGameObject.GetComponentInChildren<TextMeshProUGUI>();

            Canvas scaleTextCanvas = scaleTextGameObject.GetComponentInChildren<Canvas>();
            if (scaleTextCanvas != null)
            {
                scaleTextCanvas.worldCamera = Camera.main;

                if (drawingLayerName != "")
                {
                    scaleTextCanvas.gameObject.layer = LayerMask.NameToLayer(drawingLayerName);
                }
            }
        }

        scaleLineLengthPositions = new Vector3[2];
        scaleLineCapAPositions = new Vector3[2];
        scaleLineCapBPositions = new Vector3[2];

        FormatScale();
    }

    /// <summary>
    /// Places the scale bar inside exportBounds each frame. It first sizes the bar's footprint
    /// (bar, caps and label), then uses the alignment and margins to find the footprint centre, and
    /// then offsets the bar and label within it and draws the caps according to scaleLineCapType.
    /// </summary>
    protected void AdjustScale ()
    {
        if (scaleType != ScaleType.None)
        {
            scaleLineLengthRenderer.gameObject.SetActive(true);
            scaleLineCapARenderer.gameObject.SetActive(true);
            scaleLineCapBRenderer.gameObject.SetActive(true);
            scaleTextTransform.gameObject.SetActive(true);
            FormatScale();

            float scaleSizeX = 0;
            float scaleSizeZ = 0;
            // Bar thickness in world units. In SetImageSize mode pixels per unit is the rounded
            // value from SetImageBounds, so this can differ slightly from the renderer width: 100
            // px over 3 units gives 1/33 ≈ 0.0303 here but 0.03 on the renderer.
            float scaleWidthInUnits = scaleLinePixelWidth / imagePixelsPerUnit;
            Vector3 scaleLineCapPosMultiplier = Vector3.zero;

            // Current laid-out width of the label, added directly to the world-unit footprint.
            float textWidth = scaleText.renderedWidth;

            // For a horizontal bar, the footprint width is its length plus one thickness (caps
            // centred on its ends reach half a thickness beyond each end), or the label width if
            // that is larger. Its height is cap length plus label height plus gap, plus one
            // thickness when caps are rounded, since round ends reach half a thickness beyond each
            // end. Vertical swaps x and z.
            switch (scaleType)
            {
                case ScaleType.Vertical:
                    scaleSizeX = scaleLineCapLength + textWidth + scaleTextDistance;
                    scaleSizeZ = Mathf.Max(scaleLineLength + scaleWidthInUnits, scaleTextHeight);

                    if (scaleLineCapVertexAmount > 0)
                    {
                        scaleSizeX += scaleWidthInUnits;
                    }
                    // Unit vector across the bar; caps are drawn and offset along it.
                    scaleLineCapPosMultiplier = Vector3.right;
                    break;

                case ScaleType.Horizontal:
                    scaleSizeX = Mathf.Max(scaleLineLength + scaleWidthInUnits, textWidth);
                    scaleSizeZ = scaleLineCapLength + scaleTextHeight + scaleTextDistance;

                    if (scaleLineCapVertexAmount > 0)
                    {
                        scaleSizeZ += scaleWidthInUnits;
                    }
                    scaleLineCapPosMultiplier = Vector3.forward;
                    break;

                default:
                    Debug.Log("Invalid scale type!");
                    break;
            }
            
            // Finds the footprint centre. Left and Bottom measure from the export min edge, Right
            // and Top from the max edge, each adding half the footprint so it stays inside; Center
            // and Middle shift by the difference of the two margins. Example: export x from -4 to
            // 4, a footprint 2 wide and a right margin of 1 give centre x = 4 - 1 - 1 = 2.
            Vector3 scaleCenter = Vector3.zero;
            scaleCenter.y = transform.position.y;
            // x min, z min - left, bottom
            switch (scaleHorizontalAlignment)
            {
                case HorizontalAlignment.Left:
                    scaleCenter.x = exportBounds.min.x + scaleSizeX * 0.5f + scaleMarginLeftRight.x;
                    break;
                case HorizontalAlignment.Right:
                    scaleCenter.x = exportBounds.max.x - scaleSizeX * 0.5f - scaleMarginLeftRight.y;
                    break;
                case HorizontalAlignment.Center:
                    scaleCenter.x = exportBounds.center.x + scaleMarginLeftRight.x - scaleMarginLeftRight.y;
                    break;
            }

            switch (scaleVerticalAlignment)
            {
                case VerticalAlignment.Bottom:
                    scaleCenter.z = exportBounds.min.z + scaleSizeZ * 0.5f + scaleMarginTopBottom.y;
                    break;
                case VerticalAlignment.Top:
                    scaleCenter.z = exportBounds.max.z - scaleSizeZ * 0.5f - scaleMarginTopBottom.x;
                    break;
                case VerticalAlignment.Middle:
                    scaleCenter.z = exportBounds.center.z + scaleMarginTopBottom.y - scaleMarginTopBottom.x;
                    break;
            }

            // The bar is centred on the footprint along its own axis, then pushed sideways by half
            // the label size plus half the gap, while the label goes to the opposite edge.
            // Horizontal: with changeScaleTextSide off the bar moves toward +z and the label sits
            // at the low-z edge; on reverses this. Vertical: off moves the bar toward -x and puts
            // the label at the high-x edge.
            Vector3 scaleStartPos = scaleCenter;
            Vector3 scaleEndPos = scaleCenter;
            switch (scaleType)
            {
                case ScaleType.Vertical:
                    scaleStartPos.z -= scaleLineLength * 0.5f;
                    scaleEndPos.z += scaleLineLength * 0.5f;

                    if (changeScaleTextSide == false)
                    {
                        scaleStartPos.x -= textWidth * 0.5f + scaleTextDistance * 0.5f;
                        scaleEndPos.x -= textWidth * 0.5f + scaleTextDistance * 0.5f;
                        scaleTextTransform.position = scaleCenter + Vector3.right * scaleSizeX * 0.5f - Vector3.right * textWidth * 0.5f;
                    }
                    else
                    {
                        scaleStartPos.x += textWidth * 0.5f + scaleTextDistance * 0.5f;
                        scaleEndPos.x += textWidth * 0.5f + scaleTextDistance * 0.5f;
                        scaleTextTransform.position = scaleCenter - Vector3.right * scaleSizeX * 0.5f + Vector3.right * textWidth * 0.5f;
                    }
                    break;

                case ScaleType.Horizontal:
                    scaleStartPos.x -= scaleLineLength * 0.5f;
                    scaleEndPos.x += scaleLineLength * 0.5f;

                    if (changeScaleTextSide == false)
                    {
                        scaleStartPos.z += scaleTextHeight * 0.5f + scaleTextDistance * 0.5f;
                        scaleEndPos.z += scaleTextHeight * 0.5f + scaleTextDistance * 0.5f;
                        scaleTextTransform.position = scaleCenter - Vector3.forward * scaleSizeZ * 0.5f + Vector3.forward * scaleTextHeight * 0.5f;
                    }
                    else
                    {
                        scaleStartPos.z -= scaleTextHeight * 0.5f + scaleTextDistance * 0.5f;
                        scaleEndPos.z -= scaleTextHeight * 0.5f + scaleTextDistance * 0.5f;
                        scaleTextTransform.position = scaleCenter + Vector3.forward * scaleSizeZ * 0.5f - Vector3.forward * scaleTextHeight * 0.5f;
                    }
                    break;

                default:
                    Debug.Log("Invalid scale type!");
                    break;
            }

            // Both caps are two-point lines; their positions depend on the cap type below.
            scaleLineCapARenderer.positionCount = 2;
            scaleLineCapBRenderer.positionCount = 2;

            float additionalCapLengthHalf = 0;
            Vector3 capMoveVector = Vector3.zero;

            // OneSide shifts the bar back by half a cap length, and each cap runs forward across
            // it. With square ends (0 cap vertices), that shift is reduced by half a thickness,
            // and each cap starts half a thickness further back and is that much longer, so its
            // flat end lines up with the bar's outer edge. Example: with cap length 0.1 and
            // thickness 0.02 on a horizontal bar, the bar sits at -0.04 and the cap spans -0.05 to
            // +0.06 in z. OneSideFlipped mirrors this.
            switch (scaleLineCapType)
            {
                case ScaleLineCapType.OneSide:
                    if (scaleLineCapVertexAmount == 0)
                    {
                        additionalCapLengthHalf = scaleWidthInUnits * 0.5f;
                        capMoveVector = scaleLineCapPosMultiplier * additionalCapLengthHalf;
                    }

                    scaleStartPos -= scaleLineCapPosMultiplier * (scaleLineCapLength * 0.5f - additionalCapLengthHalf);
                    scaleEndPos -= scaleLineCapPosMultiplier * (scaleLineCapLength * 0.5f - additionalCapLengthHalf);

                    scaleLineCapARenderer.SetPosition(0, scaleStartPos - capMoveVector);
                    scaleLineCapARenderer.SetPosition(1, (scaleStartPos - capMoveVector) + scaleLineCapPosMultiplier * (scaleLineCapLength + additionalCapLengthHalf));
                    scaleLineCapBRenderer.SetPosition(0, scaleEndPos - capMoveVector);
                    scaleLineCapBRenderer.SetPosition(1, (scaleEndPos - capMoveVector) + scaleLineCapPosMultiplier * (scaleLineCapLength + additionalCapLengthHalf));
                    break;
                case ScaleLineCapType.OneSideFlipped:
                    if (scaleLineCapVertexAmount == 0)
                    {
                        additionalCapLengthHalf = scaleWidthInUnits * 0.5f;
                        capMoveVector = -scaleLineCapPosMultiplier * additionalCapLengthHalf;
                    }

                    scaleStartPos += scaleLineCapPosMultiplier * (scaleLineCapLength * 0.5f - additionalCapLengthHalf);
                    scaleEndPos += scaleLineCapPosMultiplier * (scaleLineCapLength * 0.5f - additionalCapLengthHalf);

                    scaleLineCapARenderer.SetPosition(0, scaleStartPos - capMoveVector);
                    scaleLineCapARenderer.SetPosition(1, (scaleStartPos - capMoveVector) - scaleLineCapPosMultiplier * (scaleLineCapLength + additionalCapLengthHalf));
                    scaleLineCapBRenderer.SetPosition(0, scaleEndPos - capMoveVector);
                    scaleLineCapBRenderer.SetPosition(1, (scaleEndPos - capMoveVector) - scaleLineCapPosMultiplier * (scaleLineCapLength + additionalCapLengthHalf));
                    break;
                // Each cap is centred on a bar end and reaches half a cap length each way; cap B
                // lists its points in the opposite order to cap A.
                case ScaleLineCapType.BothSides:
                    scaleLineCapARenderer.SetPosition(0, scaleStartPos - scaleLineCapPosMultiplier * scaleLineCapLength * 0.5f);
                    scaleLineCapARenderer.SetPosition(1, scaleStartPos + scaleLineCapPosMultiplier * scaleLineCapLength * 0.5f);
                    scaleLineCapBRenderer.SetPosition(0, scaleEndPos + scaleLineCapPosMultiplier * scaleLineCapLength * 0.5f);
                    scaleLineCapBRenderer.SetPosition(1, scaleEndPos - scaleLineCapPosMultiplier * scaleLineCapLength * 0.5f);
                    break;
            }

            scaleLineLengthRenderer.positionCount = 2;
            scaleLineLengthRenderer.SetPosition(0, scaleStartPos);
            scaleLineLengthRenderer.SetPosition(1, scaleEndPos);

            // Copies for CreateDXF. Adding capMoveVector back moves each cap's stored first point
            // onto the bar's endpoint, undoing the square-end offset.
            scaleLineLengthPositions[0] = scaleStartPos;
            scaleLineLengthPositions[1] = scaleEndPos;

            scaleLineCapAPositions[0] = scaleLineCapARenderer.GetPosition(0) + capMoveVector;
            scaleLineCapAPositions[1] = scaleLineCapARenderer.GetPosition(1);
            scaleLineCapBPositions[0] = scaleLineCapBRenderer.GetPosition(0) + capMoveVector;
            scaleLineCapBPositions[1] = scaleLineCapBRenderer.GetPosition(1);
        }
        else
        {
            // With no scale, the bar and label are hidden, but the stored endpoint arrays keep
            // their last values.
            scaleLineLengthRenderer.gameObject.SetActive(false);
            scaleLineCapARenderer.gameObject.SetActive(false);
            scaleLineCapBRenderer.gameObject.SetActive(false);
            scaleTextTransform.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Called every frame while the scale is shown, so inspector changes apply without OnValidate.
    /// The label rectangle is 20 times as wide as it is tall, and "0.00" gives two decimals: 2.5
    /// becomes "2.50 m".
    /// </summary>
    protected void FormatScale()
    {
        FormatScaleLineRenderer (scaleLineLengthRenderer);
        FormatScaleLineRenderer (scaleLineCapARenderer);
        FormatScaleLineRenderer (scaleLineCapBRenderer);

        if (scaleText != null)
        {
            scaleText.color = scaleColour;
            scaleText.rectTransform.sizeDelta = new Vector2(scaleTextHeight * 20, scaleTextHeight);
            scaleText.text = scaleLineLength.ToString("0.00") + " m";
        }
    }

    /// <summary>
    /// Same pixel-to-world width conversion as FormatEdgeLineRenderer, using the scale pixel width
    /// and the scale cap vertex count.
    /// </summary>
    protected void FormatScaleLineRenderer(LineRenderer lineRenderer)
    {
        if (drawingLineMaterial != null)
        {
            lineRenderer.material = drawingLineMaterial;
        }
        lineRenderer.startColor = scaleColour;
        lineRenderer.endColor = scaleColour;

        lineRenderer.numCapVertices = scaleLineCapVertexAmount;
        lineRenderer.numCornerVertices = scaleLineCapVertexAmount;

        float scaleLineWidth = 1;

        switch(imageSizeType)
        {
            case ImageSizeType.SetImageSize:
                scaleLineWidth = scaleLinePixelWidth * renderCamera.orthographicSize * 2 / imageSize.y;
                break;
            case ImageSizeType.SetImageResolution:
                scaleLineWidth = scaleLinePixelWidth / imagePixelsPerUnit;
                break;
        }

        lineRenderer.widthMultiplier = 1;
        lineRenderer.startWidth = scaleLineWidth;
        lineRenderer.endWidth = scaleLineWidth;
    }

    #endregion Scale
}
