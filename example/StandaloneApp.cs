// The engine's part of the standalone app, which the engine's scene file and player would do: builds the
// scene in code and wires it, runs Awake, Start and the frame loop, and takes the user's clicks, keys and
// inspector edits as typed commands, one a line, printing the screen after each.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class StandaloneApp
{
    /// <summary>
    /// Instance fields and methods of any access, as the inspector shows private serialized fields;
    /// FindField adds DeclaredOnly to this, and Set uses it to find a non-public OnValidate.
    /// </summary>
    private const BindingFlags AnyInstance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

    // The control fields of StandaloneAppLogic whose change event the scene wires to a handler.
    private static readonly Dictionary<string, string> controlHandlers = new Dictionary<string, string>
    {
        { "inputMeshPositionX", "AdjustMeshPosition" },
        { "inputMeshPositionY", "AdjustMeshPosition" },
        { "inputMeshPositionZ", "AdjustMeshPosition" },
        { "inputMeshRotationY", "AdjustMeshRotation" },
        { "inputFlipMesh", "AdjustMeshFlip" },
        { "inputRefreshStepAmount", "AdjustRefreshStepAmount" },
        { "inputShowPlane", "AdjustPlaneVisibility" },
        { "inputCrossSectionPositionY", "AdjustCrossSection" },
        { "inputCrossSectionThickness", "AdjustCrossSection" },
    };

    /// <summary>
    /// Every object made through Add, under the name it was given. The indexer and the
    /// "Object.member" commands look objects up here, so PlaneModel, ScaleTextPrefab and its Text
    /// child, which are made with new GameObject directly, cannot be reached by a command.
    /// </summary>
    private readonly Dictionary<string, GameObject> objects = new Dictionary<string, GameObject>();
    /// <summary>
    /// The logic component that the constructor fills and Screen reads field by field.
    /// </summary>
    private readonly StandaloneAppLogic app;
    /// <summary>
    /// Kept so that Screen can count the visualiser's edge lines.
    /// </summary>
    private readonly VisualiseEdges visualiser;

    /// <summary>
    /// Builds and wires the scene, then runs Awake and Start on every script.
    /// </summary>
    public StandaloneApp()
    {
        // Any parse or format that uses the current culture, such as the interpolated numbers in
        // Screen or bool.TryParse, then reads and writes a dot decimal point whatever the
        // machine's settings are.
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        EngineHost.Reset();

        // Each object made by Add is registered under its name, and that name is the prefix a
        // typed command uses, as in "CrossSection.<member> <value>".
        app = Add("App").AddComponent<StandaloneAppLogic>();
        MeshAnalysisCombined meshAnalysis = Add("MeshAnalysis").AddComponent<MeshAnalysisCombined>();
        MeshCrossSectionCombined crossSection = Add("CrossSection").AddComponent<MeshCrossSectionCombined>();
        visualiser = Add("Visualiser").AddComponent<VisualiseEdges>();
        Transform meshParent = Add("MeshParent").transform;

        // The plan model is a child of the cross-section, which moves it with the cut.
        GameObject planeModel = new GameObject("PlaneModel");
        // With worldPositionStays false the model keeps a local position of zero, so it starts at
        // the cross-section's origin.
        planeModel.transform.SetParent(crossSection.transform, false);

        // The left view is a perspective camera at (0, 5, -10) on the left half of the window. The
        // right view and the render camera are orthographic and look straight down from 50 up, the
        // right one over the right half and the render camera over the whole window.
        Camera leftCamera = AddCamera("LeftViewCamera", new Vector3(0, 5, -10), false, new Rect(0, 0, 0.5f, 1));
        // Code that finds the main camera by this tag gets the left view.
        leftCamera.gameObject.tag = "MainCamera";
        Camera rightCamera = AddCamera("RightViewCamera", new Vector3(0, 50, 0), true, new Rect(0.5f, 0, 0.5f, 1));
        Camera renderCamera = AddCamera("RenderCamera", new Vector3(0, 50, 0), true, new Rect(0, 0, 1, 1));

        // A prefab is not part of the scene; Instantiate copies it.
        GameObject scaleTextPrefab = new GameObject("ScaleTextPrefab");
        scaleTextPrefab.AddComponent<Canvas>();
        GameObject scaleText = new GameObject("Text");
        scaleText.AddComponent<TextMeshProUGUI>();
        scaleText.transform.SetParent(scaleTextPrefab.transform, false);

        // Wire stands in for the scene file's references by setting serialized fields by name. A
        // name that no field has makes FindField return null, so the constructor throws a
        // NullReferenceException.
        Wire(meshAnalysis, "meshCrossSectionCombined", crossSection);
        Wire(meshAnalysis, "visualizeEdges", visualiser);
        Wire(meshAnalysis, "meshParent", meshParent);
        Wire(crossSection, "visualizeEdges", visualiser);
        Wire(visualiser, "renderCamera", renderCamera);
        Wire(visualiser, "scaleTextPrefab", scaleTextPrefab);
        Wire(visualiser, "drawingLineMaterial", new Material());

        Wire(app, "meshAnalysisCombined", meshAnalysis);
        Wire(app, "meshCrossSectionCombined", crossSection);
        Wire(app, "visualiseEdges", visualiser);
        Wire(app, "meshParent", meshParent);
        Wire(app, "cameraTarget", Add("CameraTarget").transform);
        Wire(app, "planeModel", planeModel);
        Wire(app, "leftViewCamera", leftCamera);
        Wire(app, "rightViewCamera", rightCamera);
        // The orbiting transform is the left camera's own, which is why Screen's "orbit camera"
        // line shows the left camera's position.
        Wire(app, "moveCameraTransform", leftCamera.transform);

        // One object a dialogue and a UI control for every control field of the app logic.
        foreach (FieldInfo field in typeof(StandaloneAppLogic).GetFields(AnyInstance))
        {
            // Each Dialogue field gets an empty object of its own. Screen later lists the dialogue
            // as open while that object is active.
            if (field.FieldType == typeof(GameObject) && field.Name.EndsWith("Dialogue"))
            {
                field.SetValue(app, Add(field.Name));
            }
            else if (field.FieldType.Namespace == "TMPro" || field.FieldType.Namespace == "UnityEngine.UI")
            {
                // AddComponent<T> is called through reflection with T set to the field's own type,
                // so a Slider field gets a Slider and a TMP_Text field a TMP_Text. Each component
                // sits on its own object, registered under the field's name.
                Component control = (Component)typeof(GameObject).GetMethod("AddComponent").MakeGenericMethod(field.FieldType).Invoke(Add(field.Name), null);
                field.SetValue(app, control);
                // Only controls that are named in controlHandlers get a listener. The listener
                // ignores the new value and calls the handler by name through reflection each
                // time, so a handler reads the controls itself; that is how X, Y and Z can share
                // AdjustMeshPosition.
                if (controlHandlers.TryGetValue(field.Name, out string handler))
                {
                    Action call = () => typeof(StandaloneAppLogic).GetMethod(handler).Invoke(app, null);
                    (control as TMP_InputField)?.onValueChanged.AddListener(_ => call());
                    (control as Slider)?.onValueChanged.AddListener(_ => call());
                    (control as Toggle)?.onValueChanged.AddListener(_ => call());
                }
            }
        }
        ((Slider)Field(app, "inputMeshRotationY")).maxValue = 360;
        ((Toggle)Field(app, "selectMeshPngToggle")).isOn = true;
        ((Toggle)Field(app, "selectMeshDxfToggle")).isOn = true;

        // The constructor's summary has Awake and Start run here, after every reference and
        // control is set, so they see the scene fully wired, as a loaded scene would be.
        EngineHost.StartScene();
    }

    /// <summary>
    /// A named object of the scene: App, MeshAnalysis, CrossSection, Visualiser and the others.
    /// </summary>
    public GameObject this[string name] => objects[name];

    public static void Main()
    {
        // UTF-8 output lets any non-ASCII text in labels or input fields print unchanged.
        Console.OutputEncoding = Encoding.UTF8;
        StandaloneApp standaloneApp = new StandaloneApp();
        Console.WriteLine(standaloneApp.Screen());
        string line;
        // ReadLine gives null at end of input, so a piped script of commands runs to its end and
        // the program exits.
        while ((line = Console.ReadLine()) != null)
        {
            // Blank lines and lines whose first non-space character is # are skipped without
            // running frames, so a command script can carry its own comments.
            if (line.Trim().Length > 0 && !line.TrimStart().StartsWith("#"))
            {
                Console.WriteLine("> " + line.Trim());
                Console.WriteLine(standaloneApp.Execute(line));
            }
        }
    }

    /// <summary>
    /// Carries out one typed command, runs frames for half a second and returns the screen.
    /// </summary>
    public string Execute(string line)
    {
        // The line splits into at most two parts, the command and the rest: "drag 30 -10 15" gives
        // "drag" and "30 -10 15". Execute needs at least one non-space character, because words[0]
        // does not exist otherwise; Main filters out such lines.
        string[] words = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
        // The remainder may keep leading spaces after the split, so it is trimmed. A line of one
        // word gives a null argument.
        string argument = words.Length > 1 ? words[1].Trim() : null;
        try
        {
            // Carry returns null on success or a message. A message returns at once without
            // running frames, so a rejected command leaves the scene as it was.
            string error = Carry(words[0], argument);
            if (error != null)
            {
                return error;
            }
        }
        catch (TargetInvocationException exception)
        {
            // A script method that throws while called through reflection arrives wrapped in
            // TargetInvocationException. Its inner exception is printed, and the frames and screen
            // still follow. Exceptions of any other type leave Execute.
            Console.WriteLine(exception.InnerException);
        }
        // This is the half second of the summary: 30 frames.
        RunFrames(30);
        return Screen();
    }

    /// <summary>
    /// The four built-in commands are tried first. Any other command must be "Object.member", split
    /// at its first dot.
    /// </summary>
    private string Carry(string command, string argument)
    {
        // A missing argument gives no values, so each numeric command answers with its usage
        // message.
        string[] values = argument?.Split(' ', StringSplitOptions.RemoveEmptyEntries) ?? new string[0];
        switch (command)
        {
            case "frames":
                // The count is truncated, so "frames 2.7" runs 2 frames. A count below 1 runs
                // none, because WithNumbers checks the last number only when there are two or
                // more.
                return WithNumbers(values, 1, n => RunFrames((int)n[0]));
            case "scroll":
                return WithNumbers(values, 1, n => Input.Scroll(n[0]));
            case "drag":
                return WithNumbers(values, 3, n =>
                {
                    // The total drag is spread evenly over the frames: "drag 30 -10 15" moves (2,
                    // -0.667) in each of 15 frames. WithNumbers rejects a frame count below 1, so
                    // the division never divides by zero. These frames run before Execute's own
                    // 30.
                    Input.SetRightMouseDrag(true, new Vector2(n[0] / n[2], n[1] / n[2]));
                    RunFrames((int)n[2]);
                    Input.SetRightMouseDrag(false, Vector2.zero);
                });
            case "hold":
                // Enum.TryParse is case-sensitive here, so the key name must be written as the
                // KeyCode member is.
                if (values.Length != 2 || !Enum.TryParse(values[0], out KeyCode key))
                {
                    return "usage: hold <W|A|S|D|Q|E|LeftArrow|RightArrow|UpArrow|DownArrow> <frames>";
                }
                // Only the frame count is passed on. The key is down for that many frames and
                // released before Execute's 30 frames run.
                return WithNumbers(values.Skip(1).ToArray(), 1, n =>
                {
                    Input.SetKey(key, true);
                    RunFrames((int)n[0]);
                    Input.SetKey(key, false);
                });
        }

        int dot = command.IndexOf('.');
        // A name with no dot, or a prefix that Add never registered, ends here.
        if (dot < 0 || !objects.TryGetValue(command.Substring(0, dot), out GameObject target))
        {
            return "unknown object or command: " + command;
        }
        string member = command.Substring(dot + 1);
        // The search covers the target's components and those of its children, in that order. On
        // each component a public method wins over a field, and the first component that has
        // either is the one used.
        foreach (Component component in target.GetComponentsInChildren<MonoBehaviour>())
        {
            // Only public instance methods can be called, so private engine callbacks such as
            // Awake cannot be called this way.
            MethodInfo method = component.GetType().GetMethod(member, BindingFlags.Instance | BindingFlags.Public);
            if (method != null)
            {
                ParameterInfo[] parameters = method.GetParameters();
                object[] arguments = new object[parameters.Length];
                // Only the first parameter is read, from the whole argument. Any further ones are
                // passed as null, which reflection turns into the default value for a value type.
                // A method without parameters ignores the argument.
                if (parameters.Length > 0 && !TryParse(argument, parameters[0].ParameterType, out arguments[0]))
                {
                    return $"cannot read '{argument}' as {parameters[0].ParameterType.Name} for {command}";
                }
                method.Invoke(component, arguments);
                return null;
            }
            // Fields of any access, base classes included, can be set, just as private serialized
            // fields show in the inspector.
            FieldInfo field = FindField(component.GetType(), member);
            if (field != null)
            {
                // A field without an argument gets the empty text, which empties an input field
                // and is rejected for numbers.
                return Set(component, field, argument ?? "");
            }
        }
        return "no method or field " + member + " on " + target.name;
    }

    /// <summary>
    /// Types, slides or ticks a UI control, or sets a serialized field as the inspector does.
    /// </summary>
    private static string Set(Component component, FieldInfo field, string text)
    {
        object current = field.GetValue(component);
        // A control field is read as the type of the control's value, not of the field: a Slider
        // takes "0.5" as a float, and a Toggle takes "true".
        Type type = current is TMP_InputField ? typeof(string) : current is Slider ? typeof(float) : current is Toggle ? typeof(bool) : field.FieldType;
        if (!TryParse(text, type, out object value))
        {
            return $"cannot read '{text}' as {type.Name} for {field.Name}";
        }
        // Controls are changed through their own text, value or isOn rather than by replacing the
        // component, so the listeners wired in the constructor stay attached.
        if (current is TMP_InputField input) input.text = (string)value;
        else if (current is Slider slider) slider.value = (float)value;
        else if (current is Toggle toggle) toggle.isOn = (bool)value;
        else
        {
            // Other fields are replaced whole and then OnValidate is called if the component's
            // type has one, as the editor does after an inspector edit.
            field.SetValue(component, value);
            component.GetType().GetMethod("OnValidate", AnyInstance)?.Invoke(component, null);
        }
        return null;
    }

    private static bool TryParse(string text, Type type, out object value)
    {
        value = null;
        // A missing argument parses as nothing, not even as the empty string.
        if (text == null) return false;
        // Comma-separated parts feed the vector types: "1,2,3" gives Vector3(1, 2, 3). Spaces
        // around the parts are allowed by NumberStyles.Float.
        float[] numbers = Numbers(text.Split(','));
        bool numeric = !numbers.Any(float.IsNaN);
        if (type == typeof(string)) value = text;
        else if (type == typeof(bool) && bool.TryParse(text, out bool flag)) value = flag;
        else if (type == typeof(int) && int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out int whole)) value = whole;
        else if (type == typeof(float) && numeric && numbers.Length == 1) value = numbers[0];
        else if (type.IsEnum && Enum.GetNames(type).Contains(text)) value = Enum.Parse(type, text);
        else if (type == typeof(Vector2) && numeric && numbers.Length == 2) value = new Vector2(numbers[0], numbers[1]);
        else if (type == typeof(Vector2Int) && numeric && numbers.Length == 2 && numbers.All(n => n % 1 == 0)) value = new Vector2Int((int)numbers[0], (int)numbers[1]);
        else if (type == typeof(Vector3) && numeric && numbers.Length == 3) value = new Vector3(numbers[0], numbers[1], numbers[2]);
        // Every type not listed above leaves value null and so fails.
        return value != null;
    }

    private static string WithNumbers(string[] values, int count, Action<float[]> action)
    {
        float[] numbers = Numbers(values);
        // Exactly count numbers are needed. With two or more numbers, the last one is a frame
        // count and must be at least 1.
        if (numbers.Length != count || numbers.Any(float.IsNaN) || (count > 1 && numbers[count - 1] < 1))
        {
            return $"expected {count} number(s), got '{string.Join(" ", values)}'";
        }
        action(numbers);
        return null;
    }

    // Each word as a number, NaN where it is none.
    private static float[] Numbers(string[] words) =>
        words.Select(w => float.TryParse(w, NumberStyles.Float, CultureInfo.InvariantCulture, out float f) ? f : float.NaN).ToArray();

    private static void RunFrames(int count)
    {
        // A count of zero or below runs no frame.
        for (int i = 0; i < count; i++)
        {
            EngineHost.RunFrame();
        }
    }

    /// <summary>
    /// What the window shows: open dialogues, info texts and controls, the plan, the views and the cameras.
    /// </summary>
    public string Screen()
    {
        StringBuilder screen = new StringBuilder();
        List<string> open = new List<string>();
        List<string> controls = new List<string>();
        // Every field of the logic is read again on each call, so the screen always shows the
        // current state.
        foreach (FieldInfo field in typeof(StandaloneAppLogic).GetFields(AnyInstance))
        {
            object value = field.GetValue(app);
            if (value is GameObject dialogue && field.Name.EndsWith("Dialogue") && dialogue.activeSelf) open.Add(field.Name);
            else if (value is TMP_InputField input) controls.Add($"{field.Name}=\"{input.text}\"");
            else if (value is Toggle toggle) controls.Add($"{field.Name}={toggle.isOn}");
            else if (value is Slider slider) controls.Add($"{field.Name}={slider.value:0.###} [{slider.minValue:0.###}..{slider.maxValue:0.###}]");
            else if (value is TMP_Text text) controls.Add($"{field.Name}=\"{text.text}\"");
        }
        screen.AppendLine("dialogues open: " + (open.Count > 0 ? string.Join(", ", open) : "none"));
        screen.AppendLine("controls: " + string.Join(", ", controls));

        List<LineRenderer> edgeLines = (List<LineRenderer>)Field(visualiser, "edgeLineRenderers");
        // Only edge lines whose object is active are counted.
        screen.AppendLine($"plan: {edgeLines.Count(l => l.gameObject.activeSelf)} edge lines");
        Camera left = (Camera)Field(app, "leftViewCamera"), right = (Camera)Field(app, "rightViewCamera");
        // Either view can be the plan camera. Because the plan camera looks down, its centre is
        // given as x and z.
        Camera plan = (bool)Field(app, "isLeftCameraPlanCamera") ? left : right;
        screen.AppendLine($"views: left {left.rect}, right {right.rect}");
        screen.AppendLine($"plan camera: centre ({plan.transform.position.x:0.###}, {plan.transform.position.z:0.###}), size {plan.orthographicSize:0.###}");
        screen.AppendLine($"orbit camera: {((Transform)Field(app, "moveCameraTransform")).position}");
        screen.Append($"debug lines: {Debug.linesLastFrame}");
        return screen.ToString();
    }

    private GameObject Add(string name)
    {
        // A name that is used again replaces the entry. The earlier object stays in the scene but
        // can no longer be reached by name.
        objects[name] = new GameObject(name);
        return objects[name];
    }

    private Camera AddCamera(string name, Vector3 position, bool lookingDown, Rect rect)
    {
        Camera camera = Add(name).AddComponent<Camera>();
        camera.transform.position = position;
        // An x angle of 90 turns the forward axis (0, 0, 1) into (0, -1, 0), so the camera looks
        // straight down. Otherwise it faces +z.
        camera.transform.eulerAngles = lookingDown ? new Vector3(90, 0, 0) : Vector3.zero;
        camera.orthographic = lookingDown;
        // The rect is a fraction of the window: x, y, width and height, each from 0 to 1.
        camera.rect = rect;
        return camera;
    }

    /// <summary>
    /// The field of that name, of any access, declared by the type or a base type.
    /// </summary>
    public static FieldInfo FindField(Type type, string name)
    {
        for (; type != null; type = type.BaseType)
        {
            // GetField on a derived type does not return private fields declared by a base class,
            // so each type in the chain is asked alone. The most derived declaration of a name
            // wins.
            FieldInfo field = type.GetField(name, AnyInstance | BindingFlags.DeclaredOnly);
            if (field != null) return field;
        }
        return null;
    }

    /// <summary>
    /// A name that no field has makes FindField return null, and this throws a
    /// NullReferenceException.
    /// </summary>
    private static object Field(object component, string name) => FindField(component.GetType(), name).GetValue(component);

    private static void Wire(object component, string name, object value) => FindField(component.GetType(), name).SetValue(component, value);
}
