// Stand-in for the Unity engine (UnityEngine.dll), not the engine itself: only the members that
// src/Plugin.cs calls, and what the engine does for a plug-in. It keeps the live objects, sends
// Awake, Update, OnGUI and OnDestroy, keeps the frame clock and one key's state, and its IMGUI draws
// nothing: it records the text of each box, label and button. EngineHost is the host's side.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal static readonly List<Object> Live = new List<Object>();
        public string name { get; set; }
        public Object() { Live.Add(this); }
        /// <summary>Like the engine's, a destroyed object compares equal to null.</summary>
        public static bool operator ==(Object a, Object b) => a is null || b is null ? !Live.Contains(a ?? b) : ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => base.Equals(other);
        public override int GetHashCode() => base.GetHashCode();
        public static Object FindObjectOfType(Type type) => Live.FirstOrDefault(type.IsInstanceOfType);
        public static Object[] FindObjectsOfType(Type type) => Live.Where(type.IsInstanceOfType).ToArray();
        /// <summary>Destroys at once: a GameObject takes its components with it, and each
        /// MonoBehaviour gets OnDestroy.</summary>
        public static void Destroy(Object obj)
        {
            if (obj == null || !Live.Remove(obj)) return;
            if (obj is GameObject g) foreach (var c in g.components.ToArray()) Destroy(c);
            if (obj is Component component) component.gameObject.components.Remove(component);
            if (obj is MonoBehaviour) Send(obj, "OnDestroy");
        }
        internal static void Send(Object target, string message) =>
            target.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null)?.Invoke(target, null);
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        public GameObject(string name) { this.name = name; }
        public bool activeInHierarchy { get; private set; } = true;
        public void SetActive(bool value) { activeInHierarchy = value; }
        /// <summary>Like the engine, runs the new component's Awake before returning it.</summary>
        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this, name = name };
            components.Add(component);
            if (component is MonoBehaviour) Send(component, "Awake");
            return component;
        }
    }

    public class Component : Object { public GameObject gameObject { get; internal set; } }
    public class MonoBehaviour : Component { }

    public static class Time
    {
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float timeScale { get; set; } = 1f;
        internal static void Advance(float seconds) { unscaledDeltaTime = seconds; deltaTime = seconds * timeScale; time += deltaTime; }
    }

    public enum KeyCode { Return = 13 }
    public static class Input
    {
        internal static readonly HashSet<KeyCode> Pressed = new HashSet<KeyCode>(), Down = new HashSet<KeyCode>();
        public static bool GetKeyDown(KeyCode key) => Down.Contains(key);
    }

    public static class Screen
    {
        public static int width { get; } = 1920;
        public static int height { get; } = 1080;
    }

    public static class Mathf
    {
        public static float Min(float a, float b) => a < b ? a : b;
        public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1f) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color white => new Color(1f, 1f, 1f);
    }
    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
    }
    public struct Vector2 { public float x, y; }

    public class Texture2D : Object
    {
        readonly int width;
        readonly Color[] pixels;
        public Texture2D(int width, int height) { this.width = width; pixels = new Color[width * height]; }
        public void SetPixel(int x, int y, Color color) { pixels[y * width + x] = color; }
        /// <summary>The engine uploads the pixels to the GPU here; there is none.</summary>
        public void Apply() { }
    }

    public enum FontStyle { Normal, Bold }
    public enum TextAnchor { UpperLeft, MiddleCenter }
    public class RectOffset
    {
        public int left, right, top, bottom;
        public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }
    }
    public class GUIStyleState
    {
        public Texture2D background;
        public Color textColor;
        internal GUIStyleState Copy() => (GUIStyleState)MemberwiseClone();
    }
    public class GUIStyle
    {
        public GUIStyleState normal = new GUIStyleState(), hover = new GUIStyleState(), active = new GUIStyleState();
        public RectOffset padding, margin;
        public int fontSize;
        public FontStyle fontStyle;
        public bool wordWrap;
        public TextAnchor alignment;
        public GUIStyle() { }
        public GUIStyle(GUIStyle other)
        {
            normal = other.normal.Copy(); hover = other.hover.Copy(); active = other.active.Copy();
            padding = other.padding; margin = other.margin; fontSize = other.fontSize;
            fontStyle = other.fontStyle; wordWrap = other.wordWrap; alignment = other.alignment;
        }
    }
    public class GUISkin { public GUIStyle box = new GUIStyle(), label = new GUIStyle(), button = new GUIStyle(); }

    public static class GUI
    {
        public delegate void WindowFunction(int id);
        public static GUISkin skin { get; } = new GUISkin();
        public static int depth { get; set; }
        public static void Box(Rect position, string text, GUIStyle style) => EngineHost.Draw(text);
        public static void Label(Rect position, string text, GUIStyle style) => EngineHost.Draw(text);
        public static bool Button(Rect position, string text, GUIStyle style) => EngineHost.Button(text);
        public static Rect Window(int id, Rect clientRect, WindowFunction func, string text, GUIStyle style) { func(id); return clientRect; }
        public static void DragWindow(Rect position) { }
    }

    /// <summary>Layout calls place nothing: the text is recorded in the order drawn.</summary>
    public static class GUILayout
    {
        public static void Label(string text, GUIStyle style) => EngineHost.Draw(text);
        public static bool Button(string text, GUIStyle style) => EngineHost.Button(text);
        public static void BeginVertical(GUIStyle style) { }
        public static void EndVertical() { }
        public static void BeginHorizontal() { }
        public static void EndHorizontal() { }
        public static void FlexibleSpace() { }
        public static void Space(float pixels) { }
        public static void BeginArea(Rect screenRect) { }
        public static void EndArea() { }
        public static Vector2 BeginScrollView(Vector2 scrollPosition) => scrollPosition;
        public static void EndScrollView() { }
    }

    /// <summary>
    /// The host's side, shared by the example and the tests: runs a frame as the engine's player
    /// loop does, presses a key, clicks a button by its number and reads what the last OnGUI pass
    /// drew, one line a box, label or button, the buttons numbered from 1.
    /// </summary>
    public static class EngineHost
    {
        static readonly List<string> drawing = new List<string>();
        static int buttons, click;
        public static IReadOnlyList<string> LastScreen { get; private set; } = new string[0];
        /// <summary>GetKeyDown is true for this key during the next frame.</summary>
        public static void Press(KeyCode key) => Input.Pressed.Add(key);
        /// <summary>Button number <paramref name="button"/> returns true in the next OnGUI pass.</summary>
        public static void Click(int button) => click = button;
        public static void RunFrame(float seconds)
        {
            Time.Advance(seconds);
            Input.Down.UnionWith(Input.Pressed);
            Input.Pressed.Clear();
            var behaviours = Object.Live.OfType<MonoBehaviour>().ToArray();
            foreach (var b in behaviours) if (Object.Live.Contains(b)) Object.Send(b, "Update");
            drawing.Clear();
            buttons = 0;
            foreach (var b in behaviours) if (Object.Live.Contains(b)) Object.Send(b, "OnGUI");
            LastScreen = drawing.ToArray();
            click = 0;
            Input.Down.Clear();
        }
        internal static void Draw(string text) { if (text.Length > 0) drawing.Add(text); }
        internal static bool Button(string text) { drawing.Add("[" + ++buttons + "] " + text); return buttons == click; }
    }
}
