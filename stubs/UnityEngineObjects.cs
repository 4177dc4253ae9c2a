// Stand-in for the game engine's objects, components, transform hierarchy, frame loop, input and time
// (UnityEngine). The engine is a host that these machines lack: this plain stand-in lets the project's
// scripts run. It renders nothing; the members that the project calls keep their values as the engine's do.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class SpaceAttribute : Attribute
    {
        public SpaceAttribute(float height = 8) { }
    }

    public class Object
    {
        public string name;

        /// <summary>
        /// Removes the object at once and sends no OnDisable or OnDestroy, unlike the engine, which
        /// sends them and delays the actual destruction until after the current Update loop.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (obj is GameObject gameObject)
            {
                gameObject.transform.SetParent(null, true);
                gameObject.Forget();
            }
            else if (obj is Component component && component.gameObject != null)
            {
                component.gameObject.components.Remove(component);
            }
        }

        /// <summary>
        /// Copies the object with its children and components, placed at a world position and rotation under parent.
        /// </summary>
        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation, Transform parent)
        {
            // Scripts on the copy get no Awake or OnEnable here and never get Start, unlike the
            // engine, which calls Awake and OnEnable during Instantiate of an active object and
            // Start before its first Update.
            GameObject copy = original.Copy();
            copy.name = original.name + "(Clone)";
            copy.transform.SetParent(parent, false);
            copy.transform.position = position;
            copy.transform.rotation = rotation;
            return copy;
        }
    }

    public class GameObject : Object
    {
        internal static readonly List<GameObject> all = new List<GameObject>();

        internal readonly List<Component> components = new List<Component>();
        public int layer;
        public string tag = "Untagged";
        public bool activeSelf { get; private set; } = true;
        public Transform transform { get; }

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform();
            Attach(transform);
            all.Add(this);
        }

        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        /// <summary>
        /// As the engine does: going inactive ends the coroutines of the scripts here and below; going active calls
        /// their OnEnable.
        /// </summary>
        public void SetActive(bool value)
        {
            bool wasActive = activeInHierarchy;
            // Going inactive sends no OnDisable here, unlike the engine, which calls it on each
            // enabled script that goes inactive.
            if (wasActive && !value)
            {
                foreach (MonoBehaviour behaviour in GetComponentsInChildren<MonoBehaviour>())
                {
                    behaviour.coroutines.ToList().ForEach(behaviour.StopCoroutine);
                }
            }
            activeSelf = value;
            if (!wasActive && activeInHierarchy)
            {
                Array.ForEach(GetComponentsInChildren<MonoBehaviour>(), behaviour => EngineHost.Send(behaviour, "OnEnable"));
            }
        }

        public T AddComponent<T>() where T : Component, new()
        {
            // The new component gets no Awake or OnEnable, unlike the engine's AddComponent, which
            // calls them at once on an active object.
            T component = new T();
            FillSerializedDefaults(component);
            Attach(component);
            return component;
        }

        public T GetComponent<T>() where T : class => components.OfType<T>().FirstOrDefault();

        public T GetComponentInChildren<T>() where T : class => GetComponentsInChildren<T>().FirstOrDefault();

        /// <summary>
        /// Components of active objects, this one first, then its children depth first.
        /// </summary>
        public T[] GetComponentsInChildren<T>() where T : class
        {
            List<T> found = new List<T>();
            if (activeInHierarchy)
            {
                found.AddRange(components.OfType<T>());
                foreach (Transform child in transform)
                {
                    found.AddRange(child.gameObject.GetComponentsInChildren<T>());
                }
            }
            return found.ToArray();
        }

        private void Attach(Component component)
        {
            component.gameObject = this;
            components.Add(component);
        }

        internal void Forget()
        {
            all.Remove(this);
            foreach (Transform child in transform)
            {
                child.gameObject.Forget();
            }
        }

        internal GameObject Copy()
        {
            GameObject copy = new GameObject(name) { layer = layer, tag = tag, activeSelf = activeSelf };
            copy.transform.localPosition = transform.localPosition;
            copy.transform.localRotation = transform.localRotation;
            copy.transform.localScale = transform.localScale;
            foreach (Component component in components.Where(c => c != transform))
            {
                copy.Attach(component.Copy());
            }
            foreach (Transform child in transform)
            {
                child.gameObject.Copy().transform.SetParent(copy.transform, false);
            }
            return copy;
        }

        // As the engine's loader does: serialized array, list and string fields left null start empty.
        private static void FillSerializedDefaults(object component)
        {
            for (Type type = component.GetType(); type != typeof(Component); type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    bool serialized = (field.IsPublic || field.IsDefined(typeof(SerializeField)));
                    if (!serialized || field.GetValue(component) != null)
                    {
                        continue;
                    }
                    Type fieldType = field.FieldType;
                    if (fieldType == typeof(string))
                    {
                        field.SetValue(component, "");
                    }
                    else if (fieldType.IsArray)
                    {
                        field.SetValue(component, Array.CreateInstance(fieldType.GetElementType(), 0));
                    }
                    else if (fieldType.IsGenericType && fieldType.GetGenericTypeDefinition() == typeof(List<>))
                    {
                        field.SetValue(component, Activator.CreateInstance(fieldType));
                    }
                }
            }
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public T[] GetComponentsInChildren<T>() where T : class => gameObject.GetComponentsInChildren<T>();

        /// <summary>
        /// A shallow copy: arrays, lists and references are shared with the original, unlike the
        /// engine's Instantiate, which copies serialized arrays and lists and points references
        /// inside the copied hierarchy at the copies.
        /// </summary>
        internal virtual Component Copy() => (Component)MemberwiseClone();
    }

    public class Transform : Component, IEnumerable
    {
        private Transform parentTransform;
        private readonly List<Transform> children = new List<Transform>();

        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = new Vector3(1, 1, 1);

        public Transform parent
        {
            get => parentTransform;
            set => SetParent(value, true);
        }

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            Vector3 worldPosition = position;
            Quaternion worldRotation = rotation;
            Vector3 worldScale = lossyScale;
            parentTransform?.children.Remove(this);
            parentTransform = newParent;
            newParent?.children.Add(this);
            if (worldPositionStays)
            {
                position = worldPosition;
                rotation = worldRotation;
                localScale = newParent == null ? worldScale : Divide(worldScale, newParent.lossyScale);
            }
        }

        public Vector3 position
        {
            get => parentTransform == null ? localPosition : parentTransform.TransformPoint(localPosition);
            set => localPosition = parentTransform == null ? value : parentTransform.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => parentTransform == null ? localRotation : parentTransform.rotation * localRotation;
            set => localRotation = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value;
        }

        public Vector3 eulerAngles
        {
            get => rotation.eulerAngles;
            set => rotation = Quaternion.Euler(value);
        }

        public Vector3 lossyScale => parentTransform == null ? localScale : Multiply(parentTransform.lossyScale, localScale);

        public Vector3 right => rotation * Vector3.right;
        public Vector3 up => rotation * Vector3.up;

        public Vector3 TransformPoint(Vector3 point)
        {
            Vector3 local = localPosition + localRotation * Multiply(localScale, point);
            return parentTransform == null ? local : parentTransform.TransformPoint(local);
        }

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            Vector3 local = parentTransform == null ? point : parentTransform.InverseTransformPoint(point);
            return Divide(Quaternion.Inverse(localRotation) * (local - localPosition), localScale);
        }

        /// <summary>
        /// Turns the forward axis to the target, keeping the up axis as close to world up as it can.
        /// </summary>
        public void LookAt(Transform target)
        {
            Vector3 newForward = (target.position - position).normalized;
            if (newForward == Vector3.zero)
            {
                return;
            }
            Vector3 newRight = Vector3.Cross(Vector3.up, newForward);
            if (newRight.sqrMagnitude < 1e-8f)
            {
                // Looking straight up or down: keep the current right axis.
                newRight = right - newForward * Vector3.Dot(right, newForward);
            }
            newRight = newRight.normalized;
            rotation = Quaternion.FromAxes(newRight, Vector3.Cross(newForward, newRight), newForward);
        }

        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            Quaternion turn = Quaternion.AngleAxis(angle, axis);
            position = point + turn * (position - point);
            rotation = turn * rotation;
        }

        public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();

        private static Vector3 Multiply(Vector3 a, Vector3 b) => new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
        private static Vector3 Divide(Vector3 a, Vector3 b) => new Vector3(a.x / b.x, a.y / b.y, a.z / b.z);
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
        public bool isActiveAndEnabled => enabled && gameObject != null && gameObject.activeInHierarchy;
    }

    public sealed class Coroutine
    {
        internal IEnumerator routine;
        internal int startFrame;
        internal bool stopped;
    }

    public sealed class WaitForEndOfFrame { }

    public class MonoBehaviour : Behaviour
    {
        internal readonly List<Coroutine> coroutines = new List<Coroutine>();

        /// <summary>
        /// Runs the routine up to its first yield now; the frame loop resumes it once a frame.
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            // Yielded values are ignored, and the routine resumes once each frame, so
            // WaitForEndOfFrame or a nested routine waits one frame here, unlike the engine, which
            // honours them.
            Coroutine coroutine = new Coroutine { routine = routine, startFrame = Time.frameCount };
            if (routine.MoveNext())
            {
                coroutines.Add(coroutine);
            }
            return coroutine;
        }

        public void StopCoroutine(Coroutine coroutine)
        {
            coroutine.stopped = true;
            coroutines.Remove(coroutine);
        }
    }

    /// <summary>
    /// The engine's part that the host drives: Awake and Start on every script of the built scene, then frames.
    /// </summary>
    public static class EngineHost
    {
        private static readonly Stopwatch clock = Stopwatch.StartNew();
        private static double lastFrameTime;

        /// <summary>
        /// Forgets the scene, input and times, so that a new scene can be built.
        /// </summary>
        public static void Reset()
        {
            GameObject.all.Clear();
            Input.Release();
            Time.frameCount = 0;
            Time.unscaledTime = 0;
            Debug.linesLastFrame = 0;
        }

        public static void StartScene()
        {
            Call("Awake");
            Call("OnEnable");
            // Scripts added or enabled after this never get Start, unlike the engine, which sends
            // Start before a script's first Update.
            Call("Start");
            lastFrameTime = clock.Elapsed.TotalSeconds;
        }

        /// <summary>
        /// One frame, paced to 60 a second: Update on every active script, then the coroutines resume.
        /// </summary>
        public static void RunFrame()
        {
            double wait = lastFrameTime + 1.0 / 60 - clock.Elapsed.TotalSeconds;
            if (wait > 0)
            {
                Thread.Sleep(TimeSpan.FromSeconds(wait));
            }
            double now = clock.Elapsed.TotalSeconds;
            // Not capped at Time.maximumDeltaTime, as the engine's deltaTime is, so a long stall
            // gives one large step.
            Time.deltaTime = (float)(now - lastFrameTime);
            Time.unscaledTime += Time.deltaTime;
            lastFrameTime = now;
            Time.frameCount++;
            Debug.linesThisFrame = 0;

            // No FixedUpdate or LateUpdate is sent, unlike the engine's frame.
            Call("Update");
            foreach (MonoBehaviour behaviour in ActiveBehaviours())
            {
                foreach (Coroutine coroutine in behaviour.coroutines.ToArray())
                {
                    if (!coroutine.stopped && coroutine.startFrame < Time.frameCount && !Logged(() => coroutine.routine.MoveNext()))
                    {
                        behaviour.coroutines.Remove(coroutine);
                    }
                }
            }
            Debug.linesLastFrame = Debug.linesThisFrame;
            Input.EndFrame();
        }

        /// <summary>
        /// The coroutines of a disabled script pause here, because only active and enabled scripts
        /// are resumed; the engine keeps running them.
        /// </summary>
        private static IEnumerable<MonoBehaviour> ActiveBehaviours() =>
            GameObject.all.ToArray().SelectMany(g => g.components.OfType<MonoBehaviour>().ToArray()).Where(b => b.isActiveAndEnabled);

        private static void Call(string message)
        {
            foreach (MonoBehaviour behaviour in ActiveBehaviours())
            {
                Send(behaviour, message);
            }
        }

        /// <summary>
        /// Calls the script's method of that name, if it is enabled and has one.
        /// </summary>
        internal static void Send(MonoBehaviour behaviour, string message)
        {
            MethodInfo method = behaviour.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes);
            // A Start that returns IEnumerator is called, but its routine never runs, unlike the
            // engine, which runs it as a coroutine.
            Logged(() => behaviour.enabled && method?.Invoke(behaviour, null) != null);
        }

        // As the engine does, an exception in a script is logged and the other scripts go on.
        private static bool Logged(Func<bool> step)
        {
            try
            {
                return step();
            }
            catch (Exception exception)
            {
                Debug.Log((exception as TargetInvocationException)?.InnerException ?? exception);
                return false;
            }
        }
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; } = 1f / 60;
        public static float unscaledDeltaTime => deltaTime;
        public static float unscaledTime { get; internal set; }
        public static int frameCount { get; internal set; }
    }

    public enum KeyCode
    {
        A, D, E, Q, S, W, LeftArrow, RightArrow, UpArrow, DownArrow
    }

    /// <summary>
    /// Input state that the host sets; the axes follow the engine's default input settings.
    /// </summary>
    public static class Input
    {
        private static readonly HashSet<KeyCode> keysHeld = new HashSet<KeyCode>();
        private static bool rightMouseButton;
        private static Vector2 mouseDelta;

        public static Vector2 mouseScrollDelta { get; private set; }

        public static bool GetKey(KeyCode key) => keysHeld.Contains(key);

        public static bool GetMouseButton(int button) => button == 1 && rightMouseButton;

        public static float GetAxis(string axisName)
        {
            switch (axisName)
            {
                // Keys give -1, 0 or 1 at once, as GetAxisRaw would, unlike the engine's smoothed
                // default axes.
                case "Horizontal": return KeyAxis(KeyCode.D, KeyCode.RightArrow) - KeyAxis(KeyCode.A, KeyCode.LeftArrow);
                case "Vertical": return KeyAxis(KeyCode.W, KeyCode.UpArrow) - KeyAxis(KeyCode.S, KeyCode.DownArrow);
                case "Mouse X": return mouseDelta.x * 0.1f;
                case "Mouse Y": return mouseDelta.y * 0.1f;
                default: throw new ArgumentException("Input Axis " + axisName + " is not setup.");
            }
        }

        private static float KeyAxis(KeyCode key, KeyCode alternative) => GetKey(key) || GetKey(alternative) ? 1f : 0f;

        public static void SetKey(KeyCode key, bool held)
        {
            if (held) keysHeld.Add(key); else keysHeld.Remove(key);
        }

        /// <summary>
        /// Holds or releases the right mouse button, moved by the given pixels each frame.
        /// </summary>
        public static void SetRightMouseDrag(bool held, Vector2 deltaPerFrame)
        {
            rightMouseButton = held;
            mouseDelta = deltaPerFrame;
        }

        /// <summary>
        /// Turns the wheel for the next frame.
        /// </summary>
        public static void Scroll(float y) { mouseScrollDelta = new Vector2(0, y); }

        internal static void EndFrame() { mouseScrollDelta = Vector2.zero; }

        internal static void Release()
        {
            keysHeld.Clear();
            SetRightMouseDrag(false, Vector2.zero);
            EndFrame();
        }
    }

    public static class Screen
    {
        public static int width => 1920;
        public static int height => 1080;
    }

    public static class LayerMask
    {
        private static readonly string[] builtInLayers = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI" };

        /// <summary>
        /// Only built-in names resolve; a layer named in the project's settings gives -1 here.
        /// </summary>
        public static int NameToLayer(string layerName) => layerName == "" ? -1 : Array.IndexOf(builtInLayers, layerName);
    }

    public static class Debug
    {
        internal static int linesThisFrame;

        /// <summary>
        /// How many debug lines the last frame drew; nothing is drawn.
        /// </summary>
        public static int linesLastFrame { get; internal set; }

        public static void Log(object message) { Console.WriteLine(message); }

        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { linesThisFrame++; }

        public static void DrawRay(Vector3 start, Vector3 direction, Color color, float duration) { linesThisFrame++; }
    }
}
