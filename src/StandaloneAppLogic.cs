/*
 * Loads an OBJ mesh from a typed path under a parent transform and lets the user place, turn and
 * mirror it through UI fields. It also orbits a camera around a target and positions a
 * cross-section whose height and thickness sliders get their ranges from mesh analysis.
 * TryLoadMeshFromInputPath replaces the mesh and resets the controls; InnitializeMesh then
 * analyses it, sets the slider ranges and sets wasMeshInnitialized. That flag lets Update fit the
 * plan camera each frame and lets the plane be shown. While isSetupUnderway is set, the public
 * Adjust methods do nothing, and allowInput blocks camera movement while a dialogue is open.
 */
using Dummiesman;
using System;
using System.Globalization;
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The application logic for the standalone application.
/// </summary>
public class StandaloneAppLogic : MonoBehaviour
{
    [SerializeField]
    protected MeshAnalysisCombined meshAnalysisCombined;
    [SerializeField]
    protected MeshCrossSectionCombined meshCrossSectionCombined;
    [SerializeField]
    protected VisualiseEdges visualiseEdges;

    [Space]
    [SerializeField]
    protected Transform meshParent;
    [SerializeField]
    protected Transform cameraTarget;
    [SerializeField]
    protected GameObject planeModel;

    [Space]
    [SerializeField]
    protected Camera leftViewCamera;
    [SerializeField]
    protected Camera rightViewCamera;
    /// <summary>
    /// Seconds between refreshes of the FPS text.
    /// </summary>
    [SerializeField]
    protected float fpsCounterUpdateInterval = 1f;
    [SerializeField]
    protected Transform moveCameraTransform;

    /// <summary>
    /// Chooses which of the two cameras AdjustPlanCamera centres and sizes over the image bounds;
    /// the other camera is left alone.
    /// </summary>
    [SerializeField]
    protected bool isLeftCameraPlanCamera = false;

    [Space]
    [SerializeField]
    protected TMP_Text fpsCounter;

    [Space]
    [SerializeField]
    protected float inputMoveScaleFactor = 40f;
    [SerializeField]
    protected float inputZoomScaleFactor = 40f;

    /// <summary>
    /// Closest distance the zoom in MoveCamera may bring the camera to the camera target.
    /// </summary>
    [SerializeField]
    protected float minCameraDistanceToMeshCenter = 0.5f;

    [Space]
    [SerializeField]
    protected int CrossSectionMaxHeightInTriangles = 4;

    [Space]
    [SerializeField]
    protected GameObject selectMeshDialogue;
    [SerializeField]
    protected TMP_InputField selectMeshPathInput;
    [SerializeField]
    protected TMP_Text selectMeshInfoOutput;

    [Space]
    [SerializeField]
    protected GameObject configExportDialogue;
    [SerializeField]
    protected TMP_InputField configExportPathInput;
    [SerializeField]
    protected TMP_Text configExportInfoOutput;

    [SerializeField]
    protected Toggle selectMeshPngToggle;
    [SerializeField]
    protected Toggle selectMeshDxfToggle;

    [Space]
    [SerializeField]
    protected GameObject helpDialogue;

    [Space]
    [SerializeField]
    protected TMP_InputField inputMeshPositionX;
    [SerializeField]
    protected TMP_InputField inputMeshPositionY;
    [SerializeField]
    protected TMP_InputField inputMeshPositionZ;
    [SerializeField]
    protected Slider inputMeshRotationY;
    [SerializeField]
    protected TMP_Text inputMeshRotationYText;
    [SerializeField]
    protected Toggle inputFlipMesh;

    [Space]
    [SerializeField]
    protected TMP_InputField inputRefreshStepAmount;

    [Space]
    [SerializeField]
    protected Toggle inputShowPlane;

    [SerializeField]
    protected Slider inputCrossSectionPositionY;
    [SerializeField]
    protected TMP_Text inputCrossSectionPositionYText;
    [SerializeField]
    protected Slider inputCrossSectionThickness;
    [SerializeField]
    protected TMP_Text inputCrossSectionThicknessText;

    /// <summary>
    /// True while both cameras share the screen in halves; SwitchSideView flips it on every call.
    /// </summary>
    protected bool isViewSplit = true;

    /// <summary>
    /// Unscaled time after which the FPS text is refreshed next; starting at 0 makes the first
    /// frame refresh it.
    /// </summary>
    protected float fpsCounterTimer = 0f;
    /// <summary>
    /// Tracked camera pitch in degrees, wrapped into 0 to 360 by MoveCamera, which uses it to stop
    /// the orbit at straight up (90) or straight down (270).
    /// </summary>
    protected float cameraLastRotationX = 0f;

    /// <summary>
    /// Set while the setup methods write values into controls, so any Adjust method that runs
    /// meanwhile returns without touching the scene.
    /// </summary>
    protected bool isSetupUnderway = false;
    /// <summary>
    /// Set only by InnitializeMesh and cleared when a new mesh is loaded; gates plan camera fitting
    /// and plane visibility.
    /// </summary>
    protected bool wasMeshInnitialized = false;

    /// <summary>
    /// Cleared by every Open dialogue method and set by every Close method; MoveCamera reads input
    /// only while it is true.
    /// </summary>
    protected bool allowInput = true;

    /// <summary>
    /// Adjust the rotation of the mash depending on the slider.
    /// </summary>
    public void AdjustMeshRotation()
    {
        if (isSetupUnderway == false)
        {
            // Keeps the current X and Z angles and replaces only the Y angle with the slider
            // value.
            Vector3 newRotation = meshParent.rotation.eulerAngles;

            if (inputMeshRotationY != null)
            {
                newRotation.y = inputMeshRotationY.value;
                // The label shows the slider value rounded to two decimals.
                inputMeshRotationYText.text = Math.Round(inputMeshRotationY.value, 2).ToString();
            }

            meshParent.rotation = Quaternion.Euler(newRotation);
        }
    }

    /// <summary>
    /// Adjust if the mash is flipped depending on the toggle.
    /// </summary>
    public void AdjustMeshFlip()
    {
        if (isSetupUnderway == false && inputFlipMesh != null)
        {
            // The scale is set outright rather than multiplied, so repeated calls do not add up;
            // toggle on gives (1,1,1) and toggle off mirrors X with (-1,1,1).
            if (inputFlipMesh.isOn == true)
            {
                meshParent.localScale = new Vector3(1, 1, 1);
            }
            else
            {
                meshParent.localScale = new Vector3(-1, 1, 1);
            }
        }
    }

    /// <summary>
    /// Adjust the position of the mesh depending on the textboxes.
    /// </summary>
    public void AdjustMeshPosition()
    {
        if (isSetupUnderway == false && inputMeshPositionX != null && inputMeshPositionY != null && inputMeshPositionZ != null)
        {
            float newPositionX = 0f;
            float newPositionY = 0f;
            float newPositionZ = 0f;

            // Parsing uses the current culture with NumberStyles.Any, so decimal and group
            // separators follow the user's locale.
            bool convertedPositionX = float.TryParse(inputMeshPositionX.text, NumberStyles.Any, CultureInfo.CurrentCulture, out newPositionX);
            bool convertedPositionY = float.TryParse(inputMeshPositionY.text, NumberStyles.Any, CultureInfo.CurrentCulture, out newPositionY);
            bool convertedPositionZ = float.TryParse(inputMeshPositionZ.text, NumberStyles.Any, CultureInfo.CurrentCulture, out newPositionZ);

            // The position changes only when all three fields parse; one unreadable field leaves
            // the mesh where it was.
            if (convertedPositionX && convertedPositionY && convertedPositionZ)
            {
                Vector3 newPosition = new Vector3(newPositionX, newPositionY, newPositionZ);

                meshParent.position = newPosition;
            }
        }
    }

    /// <summary>
    /// Adjust the period at which is is checked when the mesh changes the edges.
    /// </summary>
    public void AdjustRefreshStepAmount()
    {
        if (isSetupUnderway == false && inputRefreshStepAmount != null && meshCrossSectionCombined != null)
        {
            int newRefreshStepAmount = -1;

            // Text that does not parse as an integer leaves the current refresh amount in place.
            bool convertedToInt = int.TryParse(inputRefreshStepAmount.text, NumberStyles.Any, CultureInfo.CurrentCulture, out newRefreshStepAmount);

            if (convertedToInt == true)
            {
                meshCrossSectionCombined.SetRefreshStepAmount(newRefreshStepAmount);
            }
        }
    }

    /// <summary>
    /// Change the height of the cross section plane and the plan.
    /// </summary>
    public void AdjustCrossSection()
    {
        if (isSetupUnderway == false && inputCrossSectionPositionY != null && inputCrossSectionThickness != null && meshCrossSectionCombined != null)
        {
            float newCrossSectionHeight = inputCrossSectionPositionY.value;
            float newCrossSectionThickness = inputCrossSectionThickness.value;

            // Labels show the slider values rounded to two decimals, while the unrounded values go
            // to the cross-section.
            inputCrossSectionPositionYText.text = Math.Round(newCrossSectionHeight, 2).ToString();
            inputCrossSectionThicknessText.text = Math.Round(newCrossSectionThickness, 2).ToString();

            meshCrossSectionCombined.SetupCrossSectionPlane(newCrossSectionHeight, newCrossSectionThickness);
        }
    }

    /// <summary>
    /// Change if the plan is visble on screen.
    /// </summary>
    public void AdjustPlaneVisibility()
    {
        if (isSetupUnderway == false && planeModel != null && inputShowPlane != null)
        {
            bool isVisible = false;

            // Before a mesh is initialised, the toggle is forced off and the plane stays hidden
            // whatever the user picked.
            if (wasMeshInnitialized == true)
            {
                isVisible = inputShowPlane.isOn;
            }
            else
            {
                inputShowPlane.isOn = isVisible;
            }

            planeModel.SetActive(isVisible);
        }
    }

    /// <summary>
    /// Open the dialogue for the selecting of the mesh.
    /// </summary>
    public void OpenMeshPathSelectDialogue()
    {
        if (selectMeshDialogue != null)
        {
            selectMeshDialogue.SetActive(true);
        }

        if (selectMeshInfoOutput != null)
        {
            selectMeshInfoOutput.text = "";
        }

        // Blocks camera movement so typing a path does not also orbit or zoom.
        allowInput = false;
    }

    /// <summary>
    /// Close the dialogue for the selecting of the mesh.
    /// </summary>
    public void CloseMeshPathSelectDialogue()
    {
        if (selectMeshDialogue != null)
        {
            selectMeshDialogue.SetActive(false);
        }

        // Input is re-enabled even if another dialogue is still open.
        allowInput = true;
    }

    /// <summary>
    /// Oprn the dialogue for the export of the files.
    /// </summary>
    public void OpenConfigExportDialogue()
    {
        if (configExportDialogue != null)
        {
            configExportDialogue.SetActive(true);
        }

        if (configExportInfoOutput != null)
        {
            configExportInfoOutput.text = "";
        }

        allowInput = false;
    }

    /// <summary>
    /// Close the dialogue for the export of the files.
    /// </summary>
    public void CloseConfigExportDialogue()
    {
        if (configExportDialogue != null)
        {
            configExportDialogue.SetActive(false);
        }

        allowInput = true;
    }

    /// <summary>
    /// Open the help dialogue for the user.
    /// </summary>
    public void OpenHelpDialogue()
    {
        if (helpDialogue != null)
        {
            helpDialogue.SetActive(true);
        }

        allowInput = false;
    }

    /// <summary>
    /// Close the help dialogue for the user.
    /// </summary>
    public void CloseHelpDialogue()
    {
        if (helpDialogue != null)
        {
            helpDialogue.SetActive(false);
        }

        allowInput = true;
    }

    /// <summary>
    /// Switch the displayed view between split screen and the top or bottom view.
    /// </summary>
    /// <param name="rightSide">If <c>true</c> on split screen on the right</param>
    public void SwitchSideView(bool rightSide)
    {
        if (leftViewCamera  != null && rightViewCamera != null)
        {
            // From the split view the chosen camera takes the whole screen and the other gets a
            // zero-size viewport; from the single view both return to the left and right halves,
            // and rightSide is ignored.
            if(isViewSplit == true)
            {
                if(rightSide == true)
                {
                    rightViewCamera.rect = new Rect(0, 0, 1, 1);
                    leftViewCamera.rect = new Rect(0, 0, 0, 0);
                }
                else
                {
                    leftViewCamera.rect = new Rect(0, 0, 1, 1);
                    rightViewCamera.rect = new Rect(0, 0, 0, 0);
                }
            }
            else
            {
                leftViewCamera.rect = new Rect(0, 0, 0.5f, 1);
                rightViewCamera.rect = new Rect(0.5f, 0, 0.5f, 1);
            }
        }

        // The flag flips even when a camera is missing, so it can go out of step with the
        // viewports.
        isViewSplit = !isViewSplit;
    }

    /// <summary>
    /// Initialise the mesh.
    /// </summary>
    public void InnitializeMesh()
    {
        if(meshAnalysisCombined != null)
        {
            // Analysis has to run before the slider setup, which reads the lowest and highest Y
            // and the biggest triangle size from it.
            meshAnalysisCombined.InitializeMeshes();

            AdjustInputUIValuesProcessedMeshRelated();

            wasMeshInnitialized = true;
        }
    }

    /// <summary>
    /// Try to load the at the path of the textbox specified mesh and only destroy the current if it was able to do so.
    /// </summary>
    public void TryLoadMeshFromInputPath()
    {
        if (selectMeshPathInput != null)
        {
            bool didFindFile = false;

            string text = selectMeshPathInput.text;

            // Tries the path as typed first, then with ".obj" appended, so "models/part" also
            // finds "models/part.obj".
            if (System.IO.File.Exists(text) == true)
            {
                didFindFile = true;
            }
            else
            {
                text += ".obj";

                if (System.IO.File.Exists(text) == true)
                {
                    didFindFile = true;
                }
            }

            if (didFindFile == true)
            {
                // Old children are destroyed only once a file was found, so a bad path keeps the
                // current mesh.
                foreach (Transform meshChild in meshParent)
                {
                    Destroy(meshChild.gameObject);
                }

                OBJLoader loader = new OBJLoader();
                // Passing false to SetParent keeps the loaded object's local transform, placing it
                // relative to the parent.
                loader.Load(text).transform.SetParent(meshParent, false);
                // The parent returns to the origin with no rotation so the position and rotation
                // fields reset next match it.
                meshParent.position = Vector3.zero;
                meshParent.rotation = Quaternion.identity;

                // The new mesh needs InnitializeMesh again; until then plan camera fitting stops
                // and the plane is hidden.
                wasMeshInnitialized = false;

                AdjustInputUIValuesStandard();

                CloseMeshPathSelectDialogue();
            }
            else
            {
                if (selectMeshInfoOutput != null)
                {
                    selectMeshInfoOutput.text = "Dateipfad ist ungültig.";
                }
            }
        }
    }

    /// <summary>
    /// Try to start the export with the specified settings.
    /// </summary>
    public void TryStartExport()
    {
        if (configExportPathInput != null)
        {
            // The typed text must name an existing directory; otherwise an error message is
            // written and the dialogue stays open.
            if (Directory.Exists(configExportPathInput.text) == true)
            {
                // Each format defaults to exported when its toggle is not assigned.
                bool exportPng = true;
                bool exportDxf = true;

                string path = "";

                if (selectMeshPngToggle != null)
                {
                    exportPng = selectMeshPngToggle.isOn;
                }

                if (selectMeshDxfToggle != null)
                {
                    exportDxf = selectMeshDxfToggle.isOn;
                }

                if(configExportPathInput != null)
                {
                    path = configExportPathInput.text;
                }

                // Forwards the chosen formats and the directory to the edge visualiser, which
                // carries out the export.
                visualiseEdges.StartSaveImage(exportPng, exportDxf, path, "CrossSection", true);

                CloseConfigExportDialogue();
            }
            else
            {
                if (configExportInfoOutput != null)
                {
                    configExportInfoOutput.text = "Dateipfad ist ungültig.";
                }
            }
        }
    }

    protected void Awake()
    {
        // Fallback transforms are created when none are assigned, so later code can use meshParent
        // and cameraTarget without null checks.
        if(meshParent == null)
        {
            meshParent = new GameObject("MeshParent").transform;
        }

        meshParent.position = Vector3.zero;
        meshParent.rotation = Quaternion.identity;

        if(cameraTarget == null)
        {
            cameraTarget = new GameObject("CameraTarget").transform;
        }

        cameraTarget.position = Vector3.zero;
        cameraTarget.rotation = Quaternion.identity;

        if(cameraTarget != null && moveCameraTransform != null)
        {
            // Aiming the camera at the target first lets the tracked pitch start from its real
            // angle, which the clamping in MoveCamera depends on.
            moveCameraTransform.LookAt(cameraTarget);

            cameraLastRotationX = moveCameraTransform.rotation.eulerAngles.x;
        }

        AdjustInputUIValuesStandard();

        // Closing every dialogue hides them all and resets allowInput; the help dialogue then
        // opens at startup and blocks camera input until it is closed.
        CloseConfigExportDialogue();
        CloseMeshPathSelectDialogue();
        CloseHelpDialogue();

        OpenHelpDialogue();
    }

    protected void Update()
    {
        UpdateFpsCounter();

        MoveCamera();

        // Runs every frame so the plan camera follows changes in the image bounds and in the
        // viewport size from SwitchSideView.
        AdjustPlanCamera();
    }

    /// <summary>
    /// Update the fps counter.
    /// </summary>
    protected void UpdateFpsCounter()
    {
        if(fpsCounter != null && Time.unscaledTime > fpsCounterTimer)
        {
            // Shows the rate of the last frame only, not an average, e.g. a 0.016 s frame shows
            // 62.
            fpsCounter.text = "" + (int)(1f / Time.unscaledDeltaTime);
            fpsCounterTimer = Time.unscaledTime + fpsCounterUpdateInterval;
        }
    }

    /// <summary>
    /// Move the camera and use the wasd and arrow keys to rotate and zoom the either orbit the object at a fix distance
    /// and to zoom in or out respectively.
    /// </summary>
    protected void MoveCamera()
    {
        if(allowInput == true && moveCameraTransform != null)
        {
            Vector2 rotationAxis = Vector2.zero;
            float zoomAxis = 0;

            // Holding the right mouse button rotates with the negated mouse movement; otherwise
            // the Horizontal and Vertical axes rotate.
            if (Input.GetMouseButton(1))
            {
                rotationAxis = new Vector2(-Input.GetAxis("Mouse X"), -Input.GetAxis("Mouse Y"));
            }
            else
            {
                rotationAxis = new Vector2(Input.GetAxis("Horizontal"), Input.GetAxis("Vertical"));
            }

            // The scroll wheel takes priority over the keys; Q and E pressed together cancel. Q
            // gives +1, which moves the camera away from the target, and scrolling up moves it
            // closer.
            if (Input.mouseScrollDelta.y != 0)
            {
                zoomAxis = -Input.mouseScrollDelta.y;
            }
            else if (Input.GetKey(KeyCode.Q) != Input.GetKey(KeyCode.E))
            {
                zoomAxis = Input.GetKey(KeyCode.Q) ? 1f : -1f;
            }

            // The horizontal axis turns the camera about the world up axis and the vertical axis
            // changes the pitch, both in degrees scaled by the factor and the frame time.
            float newRotationY = -rotationAxis.x * inputMoveScaleFactor * Time.deltaTime;
            float newRotationX = rotationAxis.y * inputMoveScaleFactor * Time.deltaTime;
            float summedRotationX = cameraLastRotationX + newRotationX;

            // A pitch that would pass 90 snaps the camera directly above the target at the same
            // distance, e.g. 85 plus 10 gives 95, which becomes 90; the yaw for that frame is not
            // applied.
            if(summedRotationX > 90 && summedRotationX <= 180)
            {
                summedRotationX = 90;

                moveCameraTransform.eulerAngles = new Vector3(summedRotationX, moveCameraTransform.eulerAngles.y, moveCameraTransform.eulerAngles.z);
                moveCameraTransform.position = cameraTarget.position + (cameraTarget.position - moveCameraTransform.position).magnitude * Vector3.up;

                cameraLastRotationX = summedRotationX;
            }
            else if(summedRotationX > 180 && summedRotationX < 270)
            {
                // A pitch between 180 and 270 snaps to 270, directly below the target, in the same
                // way.
                summedRotationX = 270;

                moveCameraTransform.eulerAngles = new Vector3(summedRotationX, moveCameraTransform.eulerAngles.y, moveCameraTransform.eulerAngles.z);
                moveCameraTransform.position = cameraTarget.position + (cameraTarget.position - moveCameraTransform.position).magnitude * Vector3.down;

                cameraLastRotationX = summedRotationX;
            }
            else
            {
                // Yaw around the world up axis through the target, then pitch around the camera's
                // own right axis; both keep the distance to the target.
                moveCameraTransform.RotateAround(cameraTarget.position, Vector3.up, newRotationY);
                moveCameraTransform.RotateAround(cameraTarget.position, moveCameraTransform.right, newRotationX);

                cameraLastRotationX += newRotationX;
            }

            // Re-aims the camera at the target after any of the three branches, which also fixes
            // the orientation after a snap.
            moveCameraTransform.LookAt(cameraTarget);

            // Wraps the tracked pitch into 0 to 360 so the range checks above keep working after
            // several turns.
            while(cameraLastRotationX > 360)
            {
                cameraLastRotationX -= 360;
            }

            while(cameraLastRotationX < 0)
            {
                cameraLastRotationX += 360;
            }

            if (zoomAxis != 0)
            {
                // Direction from the target to the camera, so a positive zoom moves the camera
                // outward.
                Vector3 normalizedForwardVector = (moveCameraTransform.position - cameraTarget.position).normalized;
                Vector3 newCameraPosition = moveCameraTransform.position + normalizedForwardVector * zoomAxis * inputZoomScaleFactor * Time.deltaTime;

                // If the step would cross the target (the direction flips) or end closer than the
                // minimum, the camera is set at the minimum distance, e.g. a 1.0 distance with a
                // -0.7 step gives 0.3, which becomes 0.5.
                if ((newCameraPosition - cameraTarget.position).normalized != normalizedForwardVector || (newCameraPosition - cameraTarget.position).magnitude < minCameraDistanceToMeshCenter)
                {
                    newCameraPosition = cameraTarget.position + normalizedForwardVector * minCameraDistanceToMeshCenter;
                }

                moveCameraTransform.position = newCameraPosition;
            }
        }
    }

    /// <summary>
    /// Adjust the camera placements to fit the plan with the right aspect ratio for the image.
    /// </summary>
    protected void AdjustPlanCamera()
    {
        if(wasMeshInnitialized == true)
        {
            Bounds imageBounds = visualiseEdges.GetImageBounds();
            Camera calculateCamera = null;

            if (isLeftCameraPlanCamera == true)
            {
                calculateCamera = leftViewCamera;
            }
            else
            {
                calculateCamera = rightViewCamera;
            }

            // Centres the plan camera over the bounds in X and Z and keeps its height.
            calculateCamera.transform.position = new Vector3(imageBounds.center.x, calculateCamera.transform.position.y, imageBounds.center.z);

            // Compares the width-to-depth ratio of the bounds with the pixel aspect ratio of the
            // camera's viewport to decide which side limits the fit.
            float aspectRatio = imageBounds.size.x / imageBounds.size.z;
            float viewPortRatio = (Screen.width * calculateCamera.rect.width) / (Screen.height * calculateCamera.rect.height);

            float orthographicSize = 1f;

            // The orthographic size is half the visible height. Wider bounds fit by width: 4 by 2
            // bounds in a 1.5 viewport give 2 / 1.5 ≈ 1.33, which shows 2.67 by 4. Otherwise the
            // size is half the depth.
            if (aspectRatio > viewPortRatio)
            {
                orthographicSize = imageBounds.size.x * 0.5f / viewPortRatio;
            }
            else
            {
                orthographicSize = imageBounds.size.z * 0.5f;
            }

            // A size of zero or less, such as from empty bounds, leaves the last size in place.
            if (orthographicSize > 0f)
            {
                calculateCamera.orthographicSize = orthographicSize;
            }
        }
    }

    /// <summary>
    /// Adjust the ui input elements of the meshes before processing.
    /// </summary>
    protected void AdjustInputUIValuesStandard()
    {
        isSetupUnderway = true;

        if (inputRefreshStepAmount != null)
        {
            // Shows the refresh amount that meshCrossSectionCombined currently holds, not a fixed
            // default.
            inputRefreshStepAmount.text = meshCrossSectionCombined.GetRefreshStepAmount().ToString();
        }

        if (inputMeshRotationY != null)
        {
            inputMeshRotationY.value = 0;
            inputMeshRotationYText.text = Math.Round(inputMeshRotationY.value, 2).ToString();
        }

        if (inputMeshPositionX != null)
        {
            // The position fields show the parent's current position rounded to two decimals.
            inputMeshPositionX.text = Math.Round(meshParent.position.x, 2).ToString();
        }

        if (inputMeshPositionY != null)
        {
            inputMeshPositionY.text = Math.Round(meshParent.position.y, 2).ToString();
        }

        if (inputMeshPositionZ != null)
        {
            inputMeshPositionZ.text = Math.Round(meshParent.position.z, 2).ToString();
        }

        if (inputFlipMesh != null)
        {
            inputFlipMesh.isOn = false;
        }

        // Before initialisation both sliders collapse to 0..0, so they cannot be moved until the
        // mesh has been analysed.
        if (wasMeshInnitialized == false)
        {
            if (inputCrossSectionPositionY != null)
            {
                inputCrossSectionPositionY.minValue = 0;
                inputCrossSectionPositionY.maxValue = 0;
                inputCrossSectionPositionY.value = 0;
            }

            if (inputCrossSectionPositionYText != null)
            {
                inputCrossSectionPositionYText.text = 0.ToString();
            }

            if (inputCrossSectionThickness != null)
            {
                inputCrossSectionThickness.minValue = 0;
                inputCrossSectionThickness.maxValue = 0;
                inputCrossSectionThickness.value = 0;
            }

            if (inputCrossSectionThicknessText != null)
            {
                inputCrossSectionThicknessText.text = 0.ToString();
            }

            if (inputShowPlane != null)
            {
                inputShowPlane.isOn = false;
            }

            if (planeModel != null)
            {
                planeModel.SetActive(false);
            }
        }

        // The flag is cleared first so AdjustMeshFlip runs and applies the toggle, which was just
        // turned off, to the scale.
        isSetupUnderway = false;

        AdjustMeshFlip();
    }

    /// <summary>
    /// Adjust the ui input elements of the meshes after processing.
    /// </summary>
    protected void AdjustInputUIValuesProcessedMeshRelated()
    {
        isSetupUnderway = true;

        if (inputCrossSectionPositionY != null)
        {
            float lowestYPoint = meshAnalysisCombined.GetLowestYPoint();
            float heighestYPoint = meshAnalysisCombined.GetHeighestYPoint();

            inputCrossSectionPositionY.minValue = lowestYPoint;
            inputCrossSectionPositionY.maxValue = heighestYPoint;
            // The height slider spans the mesh's lowest to highest Y and starts halfway, e.g. -1
            // and 3 give a starting height of 1.
            inputCrossSectionPositionY.value = lowestYPoint + 0.5f * (heighestYPoint - lowestYPoint);
            inputCrossSectionPositionYText.text = Math.Round(inputCrossSectionPositionY.value, 2).ToString();
        }

        if (inputCrossSectionThickness != null)
        {
            float biggestTriangleSize = meshAnalysisCombined.GetBiggestTriangleSize();
            // The maximum thickness is the biggest triangle size times the multiplier, and the
            // slider starts at half of it.
            float crossSectionThicknessMax = biggestTriangleSize * CrossSectionMaxHeightInTriangles;

            inputCrossSectionThickness.minValue = 0;
            inputCrossSectionThickness.maxValue = crossSectionThicknessMax;
            inputCrossSectionThickness.value = crossSectionThicknessMax * 0.5f;
            inputCrossSectionThicknessText.text = Math.Round(inputCrossSectionThickness.value, 2).ToString();
        }

        if(inputShowPlane != null)
        {
            inputShowPlane.interactable = true;
        }

        // Clearing the flag before AdjustCrossSection lets it run once, applying the new slider
        // values to the cross-section.
        isSetupUnderway = false;

        AdjustCrossSection();
    }
}
