/*
 * Cuts a mesh with a horizontal plane, turning each crossing triangle into a line segment, and can
 * then chain segments into sections, sections into clusters and clusters into corner points.
 * SetupMeshInfo supplies vertices, triangles with neighbour lists and a height per triangle at the
 * same index. UpdateCoroutine repeats a pass that slices the triangles whose heights fall in a
 * band around the plane, one batch per frame, then hands the lines and their XZ bounds to
 * visualizeEdges. Inspector flags read in Update start the later stages, which depend on each
 * other in order: sections on a finished pass's crossed-triangle map, clusters on sections,
 * corners on clusters.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using static MeshAnalysisHelper;

public class MeshCrossSectionCombined : MonoBehaviour
{
    /// <summary>
    /// Optional target for the result lines; when null, each pass still computes lines and bounds
    /// but hands them to nothing.
    /// </summary>
    [SerializeField]
    protected VisualiseEdges visualizeEdges;
    /// <summary>
    /// Roughly the number of batches, one per frame, that each pass splits its triangles into;
    /// values of zero or below are raised to 1 when a pass starts.
    /// </summary>
    [Space]
    [SerializeField] protected int refreshStepAmount = 8; // between 8 and 32 recommended
    // triggers
    [Space]
    [SerializeField]
    protected Transform planeTransform;
    /// <summary>
    /// getSections, getSectionClusters and extractCorners act as one-shot buttons: Update clears
    /// each one as soon as it sees it set. drawCornerPoints is never cleared and redraws every
    /// frame while on.
    /// </summary>
    [Space]
    [SerializeField]
    protected bool getSections;
    [SerializeField]
    protected bool getSectionClusters;
    [SerializeField]
    protected bool extractCorners;
    [SerializeField]
    protected bool drawCornerPoints;

    /// <summary>
    /// Height of the band around the plane used to pick candidate triangles by their stored height;
    /// with the plane at y 2 and a thickness of 0.8 the band runs from 1.6 to 2.4. The slicing
    /// itself still tests each vertex against the plane's exact height.
    /// </summary>
    [SerializeField]
    protected float crossSectionThickness = 0.8f;

    /// <summary>
    /// When set and cornerClusters holds at least one cluster, the visualised outline joins corner
    /// points instead of showing every sliced line.
    /// </summary>
    [Space]
    [SerializeField]
    protected bool useCornersToSimplify;

    // get mesh info from a script at the same object
    protected Vector3[] meshVertices;
    /// <summary>
    /// Each triangle holds three indexes into meshVertices and a list of neighbouring triangles
    /// given as indexes into this same array.
    /// </summary>
    protected TriangleCombinedInfo[] meshTriangles;
    /// <summary>
    /// Read at the same index as meshTriangles; a pass slices every triangle between the two
    /// indexes found in it.
    /// </summary>
    protected float[] meshTriangleHeights;

    //calculated stuff
    private Dictionary<int, LineInfo> crossedTriangles;
    /// <summary>
    /// Lines of the latest pass; emptied at each pass's first batch, so while a pass runs it holds
    /// only the batches done so far.
    /// </summary>
    protected List<LineInfo> crossSectionLines;

    /// <summary>
    /// Handle of the running pass loop, kept so StopAutoUpdate and RestartAutoUpdate can end it.
    /// </summary>
    protected Coroutine updateCoroutine;

    /// <summary>
    /// Both keeps StartAutoUpdate from launching a second loop and serves as the loop's own
    /// keep-going condition.
    /// </summary>
    protected bool doUpdate = false;
    /// <summary>
    /// Corners of the cut lines' footprint, with world x stored in .x and world z in .y.
    /// </summary>
    protected Vector2 minBoundsCorner = Vector2.zero, maxBoundsCorner = Vector2.zero;

    /// <summary>
    /// Flat box in the XZ plane built from the two corners after each pass, with zero height.
    /// </summary>
    protected Bounds edgeBounds;

    /// <summary>
    /// Set at the start of each pass so the first line point seeds both corners instead of being
    /// merged with the previous pass's extent.
    /// </summary>
    protected bool resetBoundsCorners;
    /// <summary>
    /// Band limits computed once at the start of each pass from the plane position and
    /// crossSectionThickness.
    /// </summary>
    protected float minHeight, maxHeight;

    /// <summary>
    /// Index into sectionInfos drawn each frame; a negative value or one past the end of the list
    /// draws nothing.
    /// </summary>
    [SerializeField]
    protected int showSectionAtIndex = -1;
    [SerializeField]
    protected Color sectionLineColour = Color.cyan;
    /// <summary>
    /// Two section ends closer than sectionClusterMaxDistance count as touching, both when joining
    /// sections into a cluster and when deciding whether a cluster closes into a loop.
    /// </summary>
    [Space]
    [SerializeField]
    protected float sectionClusterMaxDistance = 0.2f; // distance for sections to be joined

    /// <summary>
    /// Index into sectionClusterInfos drawn each frame; a negative value or one past the end of the
    /// list draws nothing.
    /// </summary>
    [SerializeField]
    protected int showSectionClusterAtIndex = -1;
    [SerializeField]
    protected Color sectionClusterLineColour = Color.magenta;
    /// <summary>
    /// A shared point is a corner when the angle between its two lines, both measured pointing away
    /// from it, is at most this; a straight run gives 180 degrees and a right-angle turn gives 90.
    /// </summary>
    [Space]
    [SerializeField]
    protected float maxCornerAngle = 90;

    /// <summary>
    /// One entry per section cluster, produced by ExtractCorners and kept until it runs again.
    /// </summary>
    protected List<SectionClusterCornersInfo> cornerClusters;

    [Space]
    [SerializeField]
    protected Color cornerLineColour = Color.yellow;
    /// <summary>
    /// Half-extent of each X drawn by DrawPointAsX along both world x and world z.
    /// </summary>
    [SerializeField]
    protected float cornerLineLength = 0.2f;
    /// <summary>
    /// Seconds each debug line stays visible; Update redraws every frame, so short values keep the
    /// picture current.
    /// </summary>
    [Space]
    [SerializeField]
    protected float debugLineStayDuration = 0.1f;

    /// <summary>
    /// Set by the getSections button and consumed at the end of a completed pass, so GetSections
    /// reads a fully filled crossed-triangle map.
    /// </summary>
    protected bool isSectionExtractionScheduled;
    /// <summary>
    /// Each section is a chain of lines from triangles linked through their neighbour lists, kept
    /// in chain order.
    /// </summary>
    protected List<SectionInfo> sectionInfos;

    /// <summary>
    /// Built by GetSectionClusters from sectionInfos; ShowSelectedSectionCluster and ExtractCorners
    /// read it.
    /// </summary>
    protected List<SectionClusterInfo> sectionClusterInfos;

    /// <summary>
    /// Moves the plane only along y and keeps its x and z; the new height and thickness set the
    /// band that the next pass starts with.
    /// </summary>
    public void SetupCrossSectionPlane(float yPosition, float thickness)
    {
        // setup plane
        planeTransform.position = new Vector3(planeTransform.position.x, yPosition, planeTransform.position.z);
        crossSectionThickness = thickness;
    }
    /// <summary>
    /// Takes effect at the next pass start, where values of zero or below are raised to 1.
    /// </summary>
    public void SetRefreshStepAmount(int newAmount)
    {
        refreshStepAmount = newAmount;
    }
    /// <summary>
    /// The doUpdate guard stops repeat calls from starting a second loop; any stored handle is
    /// stopped before the new loop starts.
    /// </summary>
    public void StartAutoUpdate()
    {
        if (!doUpdate)
        {
            doUpdate = true;
            if (updateCoroutine != null)
            {
                StopCoroutine(updateCoroutine);
            }
            updateCoroutine = StartCoroutine(UpdateCoroutine());
        }
    }
    /// <summary>
    /// Clearing doUpdate alone would end the loop only at its next check; stopping the coroutine
    /// ends it at once and drops any half-finished pass.
    /// </summary>
    public void StopAutoUpdate()
    {
        if (doUpdate)
        {
            doUpdate = false;
            if (updateCoroutine != null)
            {
                StopCoroutine(updateCoroutine);
            }
        }
    }
    /// <summary>
    /// Does nothing while auto update is off. Stopping first is needed because StartAutoUpdate
    /// skips all of its work while doUpdate is still true.
    /// </summary>
    protected void RestartAutoUpdate()
    {
        if (doUpdate)
        {
            StopAutoUpdate();
            StartAutoUpdate();
        }
    }

    /// <summary>
    /// The arrays are stored as given, and meshTriangleHeights has to line up index for index with
    /// meshTriangles.
    /// </summary>
    public void SetupMeshInfo(Vector3[] vertices, TriangleCombinedInfo[] triangles, float[] heights)
    {
        meshVertices = vertices;
        meshTriangles = triangles;
        meshTriangleHeights = heights;

        // a pass under way still counts the old triangles: start it again on the new ones
        RestartAutoUpdate();
    }

    public int GetRefreshStepAmount()
    {
        return refreshStepAmount;
    }

    /// <summary>
    /// Without an assigned plane, the object's own transform serves as the cutting plane.
    /// </summary>
    protected void Awake()
    {
        if (planeTransform == null)
        {
            planeTransform = transform;
        }
    }

    /// <summary>
    /// On the first enable OnEnable runs before Start while doUpdate is still false, so its restart
    /// does nothing and the loop first begins here.
    /// </summary>
    protected void Start()
    {
        StartAutoUpdate();
    }

    protected void OnEnable()
    {
        // the engine ends the update coroutine when the object is switched off: start it again
        RestartAutoUpdate();
    }

    /// <summary>
    /// getSections only schedules its work for the end of a pass, while clusters and corners are
    /// built at once from whatever the earlier stage last produced.
    /// </summary>
    protected void Update()
    {
        if (getSections)
        {
            getSections = false;
            isSectionExtractionScheduled = true;
        }
        if (getSectionClusters)
        {
            getSectionClusters = false;
            GetSectionClusters();
        }
        if (extractCorners)
        {
            extractCorners = false;
            ExtractCorners();
        }
        // Each selection display runs only once its stage has produced a list.
        if (sectionInfos != null)
        {
            ShowSelectedSection();
        }
        if (sectionClusterInfos != null)
        {
            ShowSelectedSectionCluster();
        }
        if (drawCornerPoints)
        {
            DrawCornerPoints();
        }
    }

    /// <summary>
    /// Runs one full pass after another while doUpdate is set. Each pass spreads its slicing over
    /// several frames, and one more frame is yielded between passes, so a skipped pass (inactive
    /// object or missing mesh) does not spin.
    /// </summary>
    protected IEnumerator UpdateCoroutine()
    {
        while (doUpdate)
        {
            // only do this there is something to update
            if (isActiveAndEnabled && meshTriangles != null && meshVertices != null)
            {
                // Kept at least 1 so the division that sizes the batches never divides by zero.
                if(refreshStepAmount <= 0)
                {
                    refreshStepAmount = 1;
                }

                // A fresh map for each pass, keyed by mesh triangle index.
                crossedTriangles = new Dictionary<int, LineInfo>();
                resetBoundsCorners = true;

                maxHeight = planeTransform.position.y + crossSectionThickness * 0.5f;
                minHeight = planeTransform.position.y - crossSectionThickness * 0.5f;
                // Both searches give a negative index when no triangle qualifies; otherwise every
                // index from minIndex through maxIndex is sliced.
                int minIndex = GetSmallestIndexOverLimit(meshTriangleHeights, minHeight);
                int maxIndex = GetBiggestIndexUnderEqualLimit(meshTriangleHeights, maxHeight);

                int triangleAmount = 0;
                if (minIndex >= 0 && maxIndex >= 0)
                {
                    // have at least one triangle inside the searchrange: calculate amount
                    triangleAmount = maxIndex - minIndex + 1;
                }

                if (refreshStepAmount <= 0)
                {
                    refreshStepAmount = 1;
                }
                // With nothing in range GetEdges never runs, so the line list is emptied here
                // instead.
                if (triangleAmount == 0)
                {
                    crossSectionLines = new List<LineInfo>();
                }

                // Example: 20 triangles and 8 steps give 3 per step; a batch closes when i passes
                // 3, 6, 9 and so on, so the batches hold triangles 0 to 4, 5 to 7, 8 to 10, 11 to
                // 13, 14 to 16 and 17 to 19 (the last closed by i == 19), six frames in all.
                int trianglesPerRefreshStep = Mathf.CeilToInt((float)triangleAmount / refreshStepAmount);
                int refreshStepNumber = 1;
                List<TriangleCombinedInfo> stepTriangles = new List<TriangleCombinedInfo>();
                for (int i = 0; i < triangleAmount; i++)
                {
                    // meshTriangles is read at i + minIndex, the same index as the height range.
                    stepTriangles.Add(meshTriangles[i + minIndex]);

                    if (i > trianglesPerRefreshStep * refreshStepNumber || i == triangleAmount - 1)
                    {
                        // do this in steps
                        if (refreshStepNumber > 1)
                        {
                            // only reset line list at first step
                            GetEdges(stepTriangles, false, (i + minIndex) - stepTriangles.Count + 1);
                        }
                        else
                        {
                            // The first batch clears the old lines. In both calls the third
                            // argument is the mesh index of the batch's first triangle: with
                            // minIndex 0 and the batch 5 to 7 closing at i 7, it is 7 - 3 + 1 = 5.
                            GetEdges(stepTriangles, true, (i + minIndex) - stepTriangles.Count + 1);
                        }
                        refreshStepNumber++;
                        // Cleared only after GetEdges has read it, so the next batch starts empty.
                        stepTriangles.Clear();
                        // Hands control back until the next frame, so a pass takes as many frames
                        // as it has batches.
                        yield return null;
                    }
                }

                // Example: corners (1,2) and (3,6) give size (2,4) and centre (2,4), stored as a
                // box centred at (2,0,4) with size (2,0,4).
                Vector2 boundSize = maxBoundsCorner - minBoundsCorner;
                Vector2 boundCenter = minBoundsCorner + (boundSize * 0.5f);
                edgeBounds = new Bounds(new Vector3(boundCenter.x, 0, boundCenter.y), new Vector3(boundSize.x, 0, boundSize.y));

                // show result lines
                if (visualizeEdges != null)
                {
                    // Falls back to the raw lines when simplification is off or ExtractCorners has
                    // not produced any clusters yet.
                    if (!useCornersToSimplify || cornerClusters == null || cornerClusters.Count <= 0)
                    {
                        visualizeEdges.SetLines(crossSectionLines, edgeBounds);
                    }
                    else
                    {
                        // visualize simplified corners
                        List<LineInfo> cornerLines = new List<LineInfo>();
                        foreach(SectionClusterCornersInfo cornerCluster in cornerClusters)
                        {
                            // A cluster with fewer than two corner points adds no segment. For n
                            // points an open cluster adds n - 1 segments and a loop adds n, the
                            // extra one joining the last point to the first.
                            if(cornerCluster.cornerPoints.Length > 1)
                            {
                                if (cornerCluster.doesLoop)
                                {
                                    // connect first and last point
                                    cornerLines.Add(new LineInfo(new Vector3[] { cornerCluster.cornerPoints[cornerCluster.cornerPoints.Length - 1], cornerCluster.cornerPoints[0] }, false));
                                }
                                for(int i = 1; i < cornerCluster.cornerPoints.Length; i++)
                                {
                                    cornerLines.Add(new LineInfo(new Vector3[] { cornerCluster.cornerPoints[i - 1], cornerCluster.cornerPoints[i] }, false));
                                }
                            }
                        }
                        visualizeEdges.SetLines(cornerLines, edgeBounds);
                    }
                }

                // schedule secion extraction
                if (isSectionExtractionScheduled)
                {
                    // Cleared before GetSections runs, so one request gives one extraction, taken
                    // from the pass just completed.
                    isSectionExtractionScheduled = false;
                    GetSections();
                }
            }
            // One frame gap between passes, also when the pass was skipped.
            yield return null;
        }
    }

    /// <summary>
    /// Slices each triangle of a batch at the plane's height: a triangle gives a line only when one
    /// vertex lies on the other side from the two others, and the line joins the points where the
    /// two edges from that lone vertex cross the plane. Each line is added to crossSectionLines,
    /// widens the bounds and is stored in crossedTriangles under startIndex + i, the triangle's
    /// mesh index.
    /// </summary>
    protected void GetEdges(List<TriangleCombinedInfo> triangles, bool resetLineList, int startIndex)
    {
        if (resetLineList)
        {
            crossSectionLines = new List<LineInfo>();
        }
        // Holds the latest line; the added flag makes sure that only a line made for this triangle
        // is stored.
        LineInfo lineInfo = new LineInfo();
        for (int i = 0; i < triangles.Count; i++)
        {
            Vector3Int indexes = triangles[i].vertexIndexes;
            bool added = false;
            Vector3 v1 = meshVertices[indexes.x];
            Vector3 v2 = meshVertices[indexes.y];
            Vector3 v3 = meshVertices[indexes.z];

            // A vertex exactly at the plane's height counts as above because the test is strict:
            // with y values 0, 1 and 2 and the plane at 1, only v1 is below, and the v1 branch
            // runs with one end of the line landing on v2 itself.
            bool v1Below = false, v2Below = false, v3Below = false;
            if (v1.y < planeTransform.position.y)
            {
                v1Below = true;
            }
            if (v2.y < planeTransform.position.y)
            {
                v2Below = true;
            }
            if (v3.y < planeTransform.position.y)
            {
                v3Below = true;
            }
            // When the vertices split two to one, exactly one of the three branches matches; when
            // all three lie on the same side none matches and the triangle gives no line.
            if (v1Below == v2Below && v1Below != v3Below)
            {
                if (v3Below)
                {
                    //add line between v3_1 and v3_2
                    lineInfo = new LineInfo(new Vector3[] { GetIntersection(v3, v1), GetIntersection(v3, v2) }, false);
                    crossSectionLines.Add(lineInfo);
                    added = true;
                }
                else
                {
                    // line between v1_3 and v2_3
                    lineInfo = new LineInfo(new Vector3[] { GetIntersection(v1, v3), GetIntersection(v2, v3) }, false);
                    crossSectionLines.Add(lineInfo);
                    added = true;
                }
            }
            else if (v2Below == v3Below && v2Below != v1Below)
            {
                if (v1Below)
                {
                    //add line between v1_2 and v1_3
                    lineInfo = new LineInfo(new Vector3[] { GetIntersection(v1, v2), GetIntersection(v1, v3) }, false);
                    crossSectionLines.Add(lineInfo);
                    added = true;
                }
                else
                {
                    // line between v2_1 and v3_1
                    lineInfo = new LineInfo(new Vector3[] { GetIntersection(v2, v1), GetIntersection(v3, v1) }, false);
                    crossSectionLines.Add(lineInfo);
                    added = true;
                }
            }
            else if (v3Below == v1Below && v3Below != v2Below)
            {
                // GetIntersection gives the same point whichever end is passed first, so the
                // argument order in these calls need not follow its below-then-above parameter
                // names.
                if (v2Below)
                {
                    // line between v2_3 and v1_2
                    lineInfo = new LineInfo(new Vector3[] { GetIntersection(v2, v3), GetIntersection(v1, v2) }, false);
                    crossSectionLines.Add(lineInfo);
                    added = true;
                }
                else
                {
                    //  line between v3_2 and v1_2
                    lineInfo = new LineInfo(new Vector3[] { GetIntersection(v3, v2), GetIntersection(v1, v2) }, false);
                    crossSectionLines.Add(lineInfo);
                    added = true;
                }
            }
            if (added)
            {
                CheckBounds(lineInfo);
                // Add throws on a repeated key; each pass starts with a new map and each batch
                // covers its own index range, so each triangle enters once per pass.
                crossedTriangles.Add(startIndex + i, lineInfo);
            }
        }
    }

    /// <summary>
    /// Only x and z are tracked. The first point after a reset sets both corners to itself; later
    /// points go to CheckMinMaxBoundsPoint together with the current corners, and its outputs
    /// replace them.
    /// </summary>
    protected void CheckBounds(LineInfo line)
    {
        foreach (Vector3 p in line.vertices)
        {
            if (!resetBoundsCorners)
            {
                CheckMinMaxBoundsPoint(p, minBoundsCorner, maxBoundsCorner, out minBoundsCorner, out maxBoundsCorner);
            }
            else
            {
                minBoundsCorner.x = p.x;
                maxBoundsCorner.x = p.x;
                minBoundsCorner.y = p.z;
                maxBoundsCorner.y = p.z;
                resetBoundsCorners = false;
            }
        }
    }

    /// <summary>
    /// Finds the fraction t along the edge at which the signed distance to the plane, measured
    /// along the plane's up, reaches zero. Example: (0,0,0) and (0,2,0) with the plane at y 0.5 and
    /// up (0,1,0) give 0.5 / 2 = 0.25, so the point (0,0.5,0); swapping the vertices gives t 0.75
    /// from (0,2,0), the same point.
    /// </summary>
    protected Vector3 GetIntersection(Vector3 vertexBelow, Vector3 vertexAbove)
    {
        float planeHeight = Vector3.Dot(planeTransform.position - vertexBelow, planeTransform.up);
        float edgeHeight = Vector3.Dot(vertexAbove - vertexBelow, planeTransform.up);
        float t = planeHeight / edgeHeight;
        return vertexBelow + t * (vertexAbove - vertexBelow);
    }

    /// <summary>
    /// Groups crossed triangles into chains by following neighbour links: each triangle not yet
    /// used links one unused neighbour, then the chain grows at its front and afterwards at its
    /// back until no unused neighbour remains, and the chain becomes a section of lines in that
    /// order. Each step takes the first unused neighbour listed, so other crossed neighbours of a
    /// middle triangle may be left for later sections.
    /// </summary>
    protected void GetSections()
    {
        int amountOfSections = 0;
        if (crossedTriangles != null)
        {
            Dictionary<int, LineInfo> todo = new Dictionary<int, LineInfo>(crossedTriangles);

            sectionInfos = new List<SectionInfo>();
            foreach(KeyValuePair<int, LineInfo> dictionaryEntry in crossedTriangles)
            {
                if (todo.ContainsKey(dictionaryEntry.Key))
                {
                    amountOfSections++;
                    int triangleIndex = dictionaryEntry.Key;
                    todo.Remove(triangleIndex);

                    LinkedList<int> indexes = new LinkedList<int>();
                    indexes.AddFirst(triangleIndex);
                    bool searchForNeighbour = true;
                    bool buildForwards = true;
                    int nextIndex = GetFirstValidNeighbour(triangleIndex, todo);
                    // A triangle with no unused neighbour becomes a one-line section, and both
                    // growth loops are skipped.
                    if (nextIndex >= 0)
                    {
                        indexes.AddLast(nextIndex);
                        todo.Remove(nextIndex);
                    }
                    else
                    {
                        // no neighbour found
                        searchForNeighbour = false;
                        buildForwards = false;
                    }
                    // Grows the chain from its front, one neighbour per round, until the front
                    // triangle has no unused neighbour left.
                    while(searchForNeighbour)
                    {
                        searchForNeighbour = false;
                        int firstValue = indexes.First.Value;
                        nextIndex = GetFirstValidNeighbour(firstValue, todo);
                        if (nextIndex >= 0)
                        {
                            // crossed neighbour found: add to beginning of list
                            indexes.AddFirst(nextIndex);
                            todo.Remove(nextIndex);
                            searchForNeighbour = true;
                        }
                    }
                    while (buildForwards)
                    {
                        buildForwards = false;
                        int lastValue = indexes.Last.Value;
                        nextIndex = GetFirstValidNeighbour(lastValue, todo);
                        if(nextIndex >= 0)
                        {
                            // crossed neighbour found: add to end of list
                            indexes.AddLast(nextIndex);
                            todo.Remove(nextIndex);
                            buildForwards = true;
                        }
                    }
                    LinkedList<LineInfo> foundLines = new LinkedList<LineInfo>();
                    foreach(int index in indexes)
                    {
                        foundLines.AddLast(crossedTriangles[index]);
                    }
                    sectionInfos.Add(new SectionInfo(foundLines));
                }
            }
        }
        Debug.Log("amount of segements:" +  amountOfSections);
    }

    /// <summary>
    /// Returns the first entry of the triangle's neighbour list that is still a key of
    /// validNeighbours, or -1 if none is; only the keys are checked, not the line values.
    /// </summary>
    protected int GetFirstValidNeighbour(int triangleIndex, Dictionary<int, LineInfo> validNeighbours)
    {
        TriangleCombinedInfo triangle = meshTriangles[triangleIndex];
        for (int i = 0; i < triangle.neighbourIndexes.Count; i++)
        {
            if (validNeighbours.ContainsKey(triangle.neighbourIndexes[i]))
            {
                return triangle.neighbourIndexes[i];
            }
        }
        return -1; // no neighbour found
    }

    /// <summary>
    /// Joins sections whose ends lie within sectionClusterMaxDistance into ordered clusters. From
    /// each unassigned section it first attaches one touching section at either end, then keeps
    /// attaching sections that touch the cluster's current first or last point. For each section it
    /// records whether the section runs backwards, from its end point towards its start point in
    /// cluster order. A cluster whose outer points end up within the same distance is marked as a
    /// loop.
    /// </summary>
    protected void GetSectionClusters()
    {
        int amountOfClusters = 0;
        
        // reset results
        sectionClusterInfos = new List<SectionClusterInfo>();
        if(sectionInfos != null)
        {
            // create local list of sections
            Dictionary<SectionInfo, bool> todo = new Dictionary<SectionInfo, bool>(); // keeps track if section is already assigned to new cluster
            foreach (SectionInfo section in sectionInfos)
            {
                todo.Add(section, true);
            }
            // start building new clusters from first section
            foreach (SectionInfo section in sectionInfos)
            {
                if (todo.ContainsKey(section))
                {
                    amountOfClusters++;
                    todo.Remove(section);

                    // start new cluster
                    LinkedList<SectionInfo> sections = new LinkedList<SectionInfo>();
                    LinkedList<bool> sectionBackwardsInfo = new LinkedList<bool>();
                    sections.AddFirst(section);
                    sectionBackwardsInfo.AddFirst(false);

                    bool nextFound = false;

                    // first search in both directions around first section
                    foreach(KeyValuePair<SectionInfo, bool> unassignedEntry in todo)
                    {
                        SectionInfo checkSection = unassignedEntry.Key;
                        if (Vector3.Distance(section.startPoint, checkSection.startPoint) < sectionClusterMaxDistance)
                        {
                            // add at beginning
                            sections.AddFirst(checkSection);
                            sectionBackwardsInfo.AddFirst(true);

                            todo.Remove(checkSection);
                            nextFound = true;
                            break;
                        }
                        else if (Vector3.Distance(section.startPoint, checkSection.endPoint) < sectionClusterMaxDistance)
                        {
                            // add at beginning
                            sections.AddFirst(checkSection);
                            sectionBackwardsInfo.AddFirst(false);

                            todo.Remove(checkSection);
                            nextFound = true;
                            break;
                        }
                        else if (Vector3.Distance(section.endPoint, checkSection.startPoint) < sectionClusterMaxDistance)
                        {
                            // add at end
                            sections.AddLast(checkSection);
                            sectionBackwardsInfo.AddLast(false);

                            todo.Remove(checkSection);
                            nextFound = true;
                            break;
                        }
                        else if (Vector3.Distance(section.endPoint, checkSection.endPoint) < sectionClusterMaxDistance)
                        {
                            // add at end
                            sections.AddLast(checkSection);
                            sectionBackwardsInfo.AddLast(true);

                            todo.Remove(checkSection);
                            nextFound = true;
                            break;
                        }
                    }

                    // now determine current outer points
                    SectionInfo firstSection = sections.First.Value;
                    SectionInfo lastSection = sections.Last.Value;

                    bool firstBackwards = sectionBackwardsInfo.First.Value;
                    bool lastBackwards = sectionBackwardsInfo.Last.Value;

                    Vector3 firstPoint = firstSection.startPoint;
                    if (firstBackwards) firstPoint = firstSection.endPoint;

                    Vector3 lastPoint = lastSection.endPoint;
                    if (lastBackwards) lastPoint = lastSection.startPoint;

                    // continue searching next section until one is found
                    while(nextFound)
                    {
                        nextFound = false;

                        // find closest start-start or start-end or end-start or end-end
                        foreach (KeyValuePair<SectionInfo, bool> unassignedEntry in todo)
                        {
                            SectionInfo checkSection = unassignedEntry.Key;
                            // Example: a section whose start lies within range of firstPoint goes
                            // in front running backwards, so its end point becomes the new
                            // firstPoint.
                            if (Vector3.Distance(firstPoint, checkSection.startPoint) < sectionClusterMaxDistance)
                            {
                                // add at beginning
                                sections.AddFirst(checkSection);
                                sectionBackwardsInfo.AddFirst(true);

                                todo.Remove(checkSection);
                                nextFound = true;
                                firstPoint = checkSection.endPoint;
                                break;
                            }
                            else if (Vector3.Distance(firstPoint, checkSection.endPoint) < sectionClusterMaxDistance)
                            {
                                // add at beginning
                                sections.AddFirst(checkSection);
                                sectionBackwardsInfo.AddFirst(false);

                                todo.Remove(checkSection);
                                nextFound = true;
                                firstPoint = checkSection.startPoint;
                                break;
                            }
                            else if (Vector3.Distance(lastPoint, checkSection.startPoint) < sectionClusterMaxDistance)
                            {
                                // add at end
                                sections.AddLast(checkSection);
                                sectionBackwardsInfo.AddLast(false);

                                todo.Remove(checkSection);
                                nextFound = true;
                                lastPoint = checkSection.endPoint;
                                break;
                            }
                            else if (Vector3.Distance(lastPoint, checkSection.endPoint) < sectionClusterMaxDistance)
                            {
                                // add at end
                                sections.AddLast(checkSection);
                                sectionBackwardsInfo.AddLast(true);

                                todo.Remove(checkSection);
                                nextFound = true;
                                lastPoint = checkSection.startPoint;
                                break;
                            }
                        }
                    }

                    // cluster done
                    bool wasLoop = false;
                    // A single section whose own start and end are close together also counts as a
                    // loop.
                    if (Vector3.Distance(firstPoint, lastPoint) < sectionClusterMaxDistance)
                    {
                        wasLoop = true;
                    }
                    SectionClusterInfo foundCluster = new SectionClusterInfo(sections, sectionBackwardsInfo, wasLoop);
                    sectionClusterInfos.Add(foundCluster);
                }
            }
            Debug.Log("amount of clusters:" + amountOfClusters);
        }
    }

    /// <summary>
    /// Walks each cluster's lines in trace order and compares each line with the one before it,
    /// keeping the point they share as a corner when the angle between them is at most
    /// maxCornerAngle. A loop begins with its very last line as the previous line, so the seam
    /// where the ring closes is tested too. An open cluster begins with its first line and tests
    /// from the second, so its two free ends are never corners.
    /// </summary>
    protected void ExtractCorners()
    {
        int amountOfPoints = 0;

        // reset results
        if (sectionClusterInfos != null)
        {
            cornerClusters = new List<SectionClusterCornersInfo>();
            // iterate through clusters
            foreach(SectionClusterInfo sectionClusterInfo in sectionClusterInfos)
            {
                List<Vector3> cornerPoints = new List<Vector3>();
                LineInfo lastLine;
                int startIndex = 0;
                // a backwards section is traced from its last line to its first
                bool[] backwards = sectionClusterInfo.sectionBackwardsInfo;
                int sectionIndex = 0;
                if (sectionClusterInfo.doesLoop)
                {
                    // start with last section (is a loop) and last line to close rift
                    SectionInfo startSection = sectionClusterInfo.sections[sectionClusterInfo.sections.Length - 1];
                    lastLine = GetLineInTraceOrder(startSection, backwards[backwards.Length - 1], startSection.lines.Count - 1);
                }
                else
                {
                    // start with first section and line
                    lastLine = GetLineInTraceOrder(sectionClusterInfo.sections[0], backwards[0], 0);
                    startIndex = 1;
                }
                // trace all lines
                foreach(SectionInfo section in sectionClusterInfo.sections)
                {
                    // sectionIndex keeps the backwards flag in step with the section being walked.
                    for(int i = startIndex; i < section.lines.Count; i++)
                    {
                        LineInfo currentLine = GetLineInTraceOrder(section, backwards[sectionIndex], i);

                        // determine shared point and use last lines direction as overall direction
                        float distance1 = Vector3.Distance(currentLine.vertices[0], lastLine.vertices[0]);
                        float distance2 = Vector3.Distance(currentLine.vertices[0], lastLine.vertices[1]);
                        float distance3 = Vector3.Distance(currentLine.vertices[1], lastLine.vertices[0]);
                        float distance4 = Vector3.Distance(currentLine.vertices[1], lastLine.vertices[1]);

                        Vector3 referenceDirection;
                        Vector3 outerLineDirection;
                        Vector3 referencePoint;
                        // Ties fall to later pairings because every test is strict; when all four
                        // distances are equal, the distance 4 case is used.
                        if (distance1 < distance2)
                        {
                            if (distance1 < distance3)
                            {
                                if(distance1 < distance4)
                                {
                                    // distance 1 is smallest
                                    outerLineDirection = currentLine.vertices[1] - currentLine.vertices[0];
                                    referenceDirection = lastLine.vertices[1] - lastLine.vertices[0];
                                    referencePoint = currentLine.vertices[0];
                                }
                                else
                                {
                                    // distance 4 is smallest
                                    outerLineDirection = currentLine.vertices[0] - currentLine.vertices[1];
                                    referenceDirection = lastLine.vertices[0] - lastLine.vertices[1];
                                    referencePoint = currentLine.vertices[1];
                                }
                            }
                            else if (distance3 < distance4)
                            {
                                // distance 3 is smallest
                                outerLineDirection = currentLine.vertices[0] - currentLine.vertices[1];
                                referenceDirection = lastLine.vertices[1] - lastLine.vertices[0];
                                referencePoint = currentLine.vertices[1];
                            }
                            else
                            {
                                // distance 4 is smallest
                                outerLineDirection = currentLine.vertices[0] - currentLine.vertices[1];
                                referenceDirection = lastLine.vertices[0] - lastLine.vertices[1];
                                referencePoint = currentLine.vertices[1];
                            }
                        }
                        else if (distance2 < distance3)
                        {
                            if (distance2 < distance4)
                            {
                                // distance 2 is smallest
                                outerLineDirection = currentLine.vertices[1] - currentLine.vertices[0];
                                referenceDirection = lastLine.vertices[0] - lastLine.vertices[1];
                                referencePoint = currentLine.vertices[0];
                            }
                            else
                            {
                                // distance 4 is smallest
                                outerLineDirection = currentLine.vertices[0] - currentLine.vertices[1];
                                referenceDirection = lastLine.vertices[0] - lastLine.vertices[1];
                                referencePoint = currentLine.vertices[1];
                            }
                        }
                        else if (distance3 < distance4)
                        {
                            // distance 3 is smallest
                            outerLineDirection = currentLine.vertices[0] - currentLine.vertices[1];
                            referenceDirection = lastLine.vertices[1] - lastLine.vertices[0];
                            referencePoint = currentLine.vertices[1];
                        }
                        else
                        {
                            // distance 4 is smallest
                            outerLineDirection = currentLine.vertices[0] - currentLine.vertices[1];
                            referenceDirection = lastLine.vertices[0] - lastLine.vertices[1];
                            referencePoint = currentLine.vertices[1];
                        }

                        // Example: previous line (0,0,0) to (1,0,0) and current line (1,0,0) to
                        // (1,0,1) make distance 2 the smallest, giving directions (0,0,1) and
                        // (-1,0,0) and an angle of 90, so with the default limit (1,0,0) becomes a
                        // corner.
                        float pointAngle = Vector3.Angle(outerLineDirection, referenceDirection);
                        if (pointAngle <= maxCornerAngle)
                        {
                            // The point kept is the current line's vertex at the join, which
                            // across two sections can sit up to the cluster distance away from the
                            // previous line's vertex.
                            cornerPoints.Add(referencePoint);
                            amountOfPoints++;
                        }

                        // use this for reference in next round
                        lastLine = currentLine;
                    }
                    // skip only the first line of the cluster, also when its first section holds no other
                    startIndex = 0;
                    sectionIndex++;
                }
                // The loop flag is passed on so the display can close the outline from the last
                // corner to the first.
                cornerClusters.Add(new SectionClusterCornersInfo(cornerPoints, sectionClusterInfo.doesLoop));
            }
            Debug.Log("amount of points: " + amountOfPoints);
        }
    }

    protected static LineInfo GetLineInTraceOrder(SectionInfo section, bool backwards, int index)
    {
        return section.lines[backwards ? section.lines.Count - 1 - index : index];
    }

    /// <summary>
    /// Called each frame from Update once sections exist, and draws every line of the chosen
    /// section.
    /// </summary>
    protected void ShowSelectedSection()
    {
        if (showSectionAtIndex < 0)
        {
            // show None
            return;
        }

        if (showSectionAtIndex >= sectionInfos.Count)
        {
            // index out of bounds
            return;
        }

        foreach (LineInfo line in sectionInfos[showSectionAtIndex].lines)
        {
            DrawDebugLine(line, sectionLineColour, debugLineStayDuration);
        }
    }

    /// <summary>
    /// Draws every line of every section in the chosen cluster; the backwards flags are not read,
    /// since only the lines themselves are shown.
    /// </summary>
    protected void ShowSelectedSectionCluster()
    {
        if (showSectionClusterAtIndex < 0)
        {
            // show None
            return;
        }

        if (showSectionClusterAtIndex >= sectionClusterInfos.Count)
        {
            // index out of bounds
            return;
        }

        SectionInfo[] clusterSections = sectionClusterInfos[showSectionClusterAtIndex].sections;
        for (int i = 0; i < clusterSections.Length; i++)
        {
            foreach (LineInfo line in clusterSections[i].lines)
            {
                DrawDebugLine(line, sectionClusterLineColour, debugLineStayDuration);
            }
        }
    }

    /// <summary>
    /// Draws an X at every corner point of every cluster, each frame while drawCornerPoints is set.
    /// </summary>
    protected void DrawCornerPoints()
    {
        if (cornerClusters != null && cornerClusters.Count > 0)
        {
            for (int s = 0; s < cornerClusters.Count; s++)
            {
                for (int p = 0; p < cornerClusters[s].cornerPoints.Length; p++)
                {
                    DrawPointAsX(cornerClusters[s].cornerPoints[p], cornerLineColour, debugLineStayDuration);
                }
            }
        }
    }

    /// <summary>
    /// Both diagonals lie in the horizontal plane through the point: with cornerLineLength 0.2,
    /// relative to the point the first runs from (-0.2, 0, -0.2) to (0.2, 0, 0.2) and the second
    /// from (-0.2, 0, 0.2) to (0.2, 0, -0.2).
    /// </summary>
    protected void DrawPointAsX(Vector3 point, Color colour, float duration)
    {
        Debug.DrawLine(point - (Vector3.right * cornerLineLength) - (Vector3.forward * cornerLineLength), point + (Vector3.right * cornerLineLength) + (Vector3.forward * cornerLineLength), colour, duration);
        Debug.DrawLine(point - (Vector3.right * cornerLineLength) + (Vector3.forward * cornerLineLength), point + (Vector3.right * cornerLineLength) - (Vector3.forward * cornerLineLength), colour, duration);
    }
}
