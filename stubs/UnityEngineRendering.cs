// Stand-in for the game engine's meshes, cameras, line renderers, textures, UI controls and text
// (UnityEngine, UnityEngine.UI, TMPro). No renderer is rebuilt: a camera draws nothing, so a texture read
// from it stays blank; the parts hold their values, and UI controls call their listeners when a value
// changes, as the engine's do. The PNG encoding is real, through the StbImageWriteSharp package.
using System;
using System.Collections.Generic;
using System.IO;
using StbImageWriteSharp;

namespace UnityEngine
{
    public class Mesh : Object
    {
        /// <summary>
        /// Reading this field gives the array itself, unlike the engine's Mesh.vertices, which
        /// returns a copy on each read.
        /// </summary>
        public Vector3[] vertices = new Vector3[0];
        public int[] triangles = new int[0];
    }

    public class MeshFilter : Component
    {
        /// <summary>
        /// A plain field; the engine's MeshFilter.mesh getter makes its own instance of the shared
        /// mesh on first read.
        /// </summary>
        public Mesh mesh;
    }

    public class Material : Object { }

    public class LineRenderer : Component
    {
        private Vector3[] positions = new Vector3[0];

        public bool loop;
        public Material material;
        public Color startColor, endColor;
        public int numCapVertices, numCornerVertices;
        public float widthMultiplier = 1, startWidth = 1, endWidth = 1;

        public int positionCount
        {
            get => positions.Length;
            set => Array.Resize(ref positions, value);
        }

        public void SetPosition(int index, Vector3 position) { positions[index] = position; }

        public Vector3 GetPosition(int index) => positions[index];
    }

    public class Camera : Behaviour
    {
        public Rect rect = new Rect(0, 0, 1, 1);
        public bool orthographic;
        public float orthographicSize = 5;
        public RenderTexture targetTexture;

        /// <summary>
        /// The enabled camera of an active object tagged MainCamera.
        /// </summary>
        public static Camera main
        {
            get
            {
                foreach (GameObject gameObject in GameObject.all)
                {
                    Camera camera = gameObject.GetComponent<Camera>();
                    if (gameObject.tag == "MainCamera" && camera != null && camera.isActiveAndEnabled)
                    {
                        return camera;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Draws nothing: no renderer is rebuilt.
        /// </summary>
        public void Render() { }
    }

    public class Canvas : Behaviour
    {
        public Camera worldCamera;
    }

    public class RectTransform
    {
        public Vector2 sizeDelta;
    }

    public class RenderTexture : Object
    {
        public static RenderTexture active;

        public int width { get; }
        public int height { get; }

        public RenderTexture(int width, int height, int depth)
        {
            this.width = width;
            this.height = height;
        }
    }

    public class Texture2D : Object
    {
        private readonly int width, height;
        private readonly byte[] pixels;

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
            pixels = new byte[width * height * 4];
        }

        /// <summary>
        /// Reads the active render texture, which nothing draws into: the pixels stay blank.
        /// </summary>
        public void ReadPixels(Rect source, int destX, int destY) { }

        public byte[] EncodeToPNG()
        {
            using (MemoryStream stream = new MemoryStream())
            {
                new ImageWriter().WritePng(pixels, width, height, ColorComponents.RedGreenBlueAlpha, stream);
                return stream.ToArray();
            }
        }
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction<T0>(T0 arg0);

    public class UnityEvent<T0>
    {
        private readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call) { listeners.Add(call); }

        public void Invoke(T0 arg0)
        {
            foreach (UnityAction<T0> listener in listeners.ToArray())
            {
                listener(arg0);
            }
        }
    }
}

namespace UnityEngine.UI
{
    using UnityEngine.Events;

    public class Selectable : Behaviour
    {
        public bool interactable = true;
    }

    public class Slider : Selectable
    {
        private float minimum, maximum = 1, current;

        public UnityEvent<float> onValueChanged = new UnityEvent<float>();

        public float minValue
        {
            get => minimum;
            set { minimum = value; this.value = current; }
        }

        public float maxValue
        {
            get => maximum;
            set { maximum = value; this.value = current; }
        }

        /// <summary>
        /// Kept within minValue..maxValue; a change calls the listeners.
        /// </summary>
        public float value
        {
            get => current;
            set
            {
                float clamped = value < minimum ? minimum : value > maximum ? maximum : value;
                if (clamped != current)
                {
                    current = clamped;
                    onValueChanged.Invoke(current);
                }
            }
        }
    }

    public class Toggle : Selectable
    {
        private bool on;

        public UnityEvent<bool> onValueChanged = new UnityEvent<bool>();

        public bool isOn
        {
            get => on;
            set
            {
                if (value != on)
                {
                    on = value;
                    onValueChanged.Invoke(on);
                }
            }
        }
    }
}

namespace TMPro
{
    using UnityEngine;
    using UnityEngine.Events;

    public class TMP_Text : Behaviour
    {
        public string text = "";
        public Color color = Color.white;
        public RectTransform rectTransform = new RectTransform();

        internal override Component Copy()
        {
            TMP_Text copy = (TMP_Text)base.Copy();
            copy.rectTransform = new RectTransform { sizeDelta = rectTransform.sizeDelta };
            return copy;
        }
    }

    public class TextMeshProUGUI : TMP_Text
    {
        /// <summary>
        /// A plain estimate: each character half as wide as the text's height.
        /// </summary>
        public float renderedWidth => text.Length * rectTransform.sizeDelta.y * 0.5f;
    }

    public class TMP_InputField : UnityEngine.UI.Selectable
    {
        private string current = "";

        public UnityEvent<string> onValueChanged = new UnityEvent<string>();

        public string text
        {
            get => current;
            set
            {
                if (value != current)
                {
                    current = value ?? "";
                    onValueChanged.Invoke(current);
                }
            }
        }
    }
}
