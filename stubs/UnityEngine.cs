// Stand-in for the Unity engine (UnityEngine.dll), with only the members that CasPrepared and the
// example host call. Objects register themselves, so Resources finds the live ones; the host drives
// time, input and the frames; GUI records what each frame draws and answers the host's queued
// click or typed text.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal static readonly List<Object> Live = new List<Object>();

        public string name;

        public Object()
        {
            Live.Add(this);
        }

        /// <summary>Destroying a GameObject takes its components and children with it.</summary>
        public static void Destroy(Object obj)
        {
            // Removal happens at once here, while Unity destroys at the end of the frame; a
            // destroyed component also stays in its GameObject's list, so GetComponent still
            // returns it, unlike Unity.
            Live.Remove(obj);
            GameObject go = obj as GameObject;
            if (go == null)
            {
                return;
            }
            go.components.ForEach(c => Live.Remove(c));
            foreach (Transform child in go.transform.Cast<Transform>().ToList())
            {
                Destroy(child.gameObject);
            }
        }
    }

    public static class Resources
    {
        public static T[] FindObjectsOfTypeAll<T>() where T : Object
        {
            return Object.Live.OfType<T>().ToArray();
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        public readonly Transform transform;
        public bool activeSelf = true;

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
        }

        /// <summary>
        /// Only the object's own flag counts here; in Unity activeInHierarchy is also false when a
        /// parent is inactive.
        /// </summary>
        public bool activeInHierarchy { get { return activeSelf; } }

        /// <summary>Adds the component and calls its Awake, as Unity does.</summary>
        public T AddComponent<T>() where T : Component, new()
        {
            // The component's name is copied once here, while in Unity a component's name is
            // always its GameObject's name.
            T component = new T { gameObject = this, name = name };
            components.Add(component);
            // Awake runs even on an inactive GameObject here, while Unity waits until the object
            // is active; OnEnable and Start are never called.
            MethodInfo awake = typeof(T).GetMethod("Awake", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (awake != null)
            {
                awake.Invoke(component, null);
            }
            return component;
        }

        public T GetComponent<T>() where T : Component
        {
            return components.OfType<T>().FirstOrDefault();
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }
    }

    public class MonoBehaviour : Component
    {
    }

    /// <summary>A position and a parent; enumerating it gives its children.</summary>
    public class Transform : Component, IEnumerable
    {
        private readonly List<Transform> _children = new List<Transform>();
        private Transform _parent;
        /// <summary>
        /// A plain field here: moving a parent does not move its children, as it would in Unity.
        /// </summary>
        public Vector3 position;

        public void SetParent(Transform parent)
        {
            if (_parent != null)
            {
                _parent._children.Remove(this);
            }
            _parent = parent;
            if (parent != null)
            {
                parent._children.Add(this);
            }
        }

        public IEnumerator GetEnumerator()
        {
            return _children.GetEnumerator();
        }
    }

    public struct Vector2
    {
        public float x;
        public float y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public static float Distance(Vector2 a, Vector2 b)
        {
            return (float)Math.Sqrt((a.x - b.x) * (a.x - b.x) + (a.y - b.y) * (a.y - b.y));
        }

        public static implicit operator Vector2(Vector3 v)
        {
            return new Vector2(v.x, v.y);
        }

        public override string ToString()
        {
            return "(" + x.ToString("0.00") + ", " + y.ToString("0.00") + ")";
        }
    }

    public struct Vector3
    {
        public float x;
        public float y;
        public float z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }
    }

    /// <summary>Rotations are not modelled: nothing here turns.</summary>
    public struct Quaternion
    {
        public static Quaternion identity { get { return new Quaternion(); } }
    }

    public struct Rect
    {
        public float x;
        public float y;
        public float width;
        public float height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }

        public float xMax { get { return x + width; } }
        public float yMax { get { return y + height; } }
    }

    public struct Color
    {
        public float r;
        public float g;
        public float b;
        public float a;

        public Color(float r, float g, float b, float a = 1f)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }
    }

    public static class Mathf
    {
        public static float Max(float a, float b)
        {
            return Math.Max(a, b);
        }

        public static int RoundToInt(float f)
        {
            return (int)Math.Round(f);
        }
    }

    /// <summary>Set by the host.</summary>
    public static class Screen
    {
        public static int width = 1920;
        public static int height = 1080;
    }

    /// <summary>Advanced by the host, one frame at a time.</summary>
    public static class Time
    {
        public static float unscaledTime;
        public static float realtimeSinceStartup;
    }

    public enum KeyCode
    {
        None, A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12
    }

    public static class Input
    {
        /// <summary>The keys the host pressed this frame.</summary>
        public static readonly HashSet<KeyCode> Down = new HashSet<KeyCode>();

        public static bool GetKeyDown(KeyCode key)
        {
            return Down.Contains(key);
        }
    }

    public class Texture2D : Object
    {
        private readonly Color[] _pixels;
        private readonly int _width;

        public Texture2D(int width, int height)
        {
            _width = width;
            _pixels = new Color[width * height];
        }

        public void SetPixel(int x, int y, Color color)
        {
            _pixels[y * _width + x] = color;
        }

        /// <summary>There is no graphics card to upload to.</summary>
        public void Apply()
        {
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture;
    }

    public class Font : Object
    {
        public bool dynamic;

        public Font(string name)
        {
            this.name = name;
        }
    }

    public enum TextAnchor
    {
        UpperLeft,
        MiddleLeft,
        MiddleCenter
    }

    public class RectOffset
    {
        public int left;
        public int right;
        public int top;
        public int bottom;

        public RectOffset(int left, int right, int top, int bottom)
        {
            this.left = left;
            this.right = right;
            this.top = top;
            this.bottom = bottom;
        }
    }

    public class GUIStyleState
    {
        public Texture2D background;
        public Color textColor;
    }

    public class GUIStyle
    {
        public GUIStyleState normal = new GUIStyleState();
        public Font font;
        public int fontSize;
        public TextAnchor alignment;
        public RectOffset border;

        public GUIStyle()
        {
        }

        public GUIStyle(GUIStyle other)
        {
            normal = new GUIStyleState { background = other.normal.background, textColor = other.normal.textColor };
            font = other.font;
            fontSize = other.fontSize;
            alignment = other.alignment;
            border = other.border;
        }

        /// <summary>Measured as a fixed-width font, since the host has no glyphs.</summary>
        public Vector2 CalcSize(GUIContent content)
        {
            float size = fontSize > 0 ? fontSize : 13;
            return new Vector2(content.text.Length * size * 0.6f, size * 1.4f);
        }
    }

    public class GUIContent
    {
        public static readonly GUIContent none = new GUIContent("");
        public string text;

        public GUIContent(string text)
        {
            this.text = text;
        }
    }

    public class GUISkin : Object
    {
        public Font font;
        public GUIStyle box = new GUIStyle();
        public GUIStyle button = new GUIStyle();
        public GUIStyle label = new GUIStyle();
        public GUIStyle textField = new GUIStyle();
    }

    /// <summary>
    /// Immediate-mode GUI. Each call adds the control it draws to Drawn. The host queues a click
    /// (the ClickIndex-th button labelled Click) or typed text (into the next text field, which then
    /// has the focus) for one frame.
    /// </summary>
    public static class GUI
    {
        public static readonly List<string> Drawn = new List<string>();
        public static string Click;
        public static int ClickIndex;
        public static string Typed;
        public static GUISkin skin = new GUISkin();
        public static bool enabled = true;
        private static string _nextName;
        private static string _focused = "";

        public static void Box(Rect position, GUIContent content, GUIStyle style)
        {
            Drawn.Add("Box: " + content.text);
        }

        public static void Label(Rect position, string text, GUIStyle style)
        {
            Drawn.Add("Label: " + text);
        }

        public static void DrawTexture(Rect position, Texture2D image)
        {
            Drawn.Add("Image: " + image.name);
        }

        public static bool Button(Rect position, string text, GUIStyle style)
        {
            return Button(position, new GUIContent(text), style);
        }

        public static bool Button(Rect position, GUIContent content, GUIStyle style)
        {
            Drawn.Add("Button: " + content.text + (enabled ? "" : " (off)"));
            if (content.text != Click || --ClickIndex > 0)
            {
                return false;
            }
            // A click takes the focus away from the text field.
            Click = null;
            _focused = "";
            return enabled;
        }

        public static void SetNextControlName(string name)
        {
            _nextName = name;
        }

        public static string GetNameOfFocusedControl()
        {
            return _focused;
        }

        public static string TextField(Rect position, string text)
        {
            if (Typed != null)
            {
                text += Typed;
                Typed = null;
                _focused = _nextName ?? "";
            }
            _nextName = null;
            Drawn.Add("TextField: " + text);
            return text;
        }

        /// <summary>Nothing is clipped: every row inside is drawn.</summary>
        public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect)
        {
            return scrollPosition;
        }

        public static void EndScrollView()
        {
        }
    }
}
