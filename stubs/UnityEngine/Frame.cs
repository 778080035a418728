// Stand-in for Unity's frame: Time, Screen, Input and immediate-mode GUI (host: the Unity engine is
// not rebuilt). EngineLoop is the stand-in's own: the host calls RunFrame to run Start, Update and
// OnGUI on the live behaviours with the input it pressed for that frame. GUI draws nothing; it
// records each frame's labels and textures so that a run can read them.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Mouse0 = 323, Mouse1, Mouse2,
    }

    public enum FontStyle { Normal, Bold }
    public enum TextAnchor { MiddleLeft = 3, MiddleCenter = 4, MiddleRight = 5 }
    public enum ScaleMode { StretchToFill, ScaleAndCrop, ScaleToFit }

    public static class Time
    {
        public static float unscaledDeltaTime { get; internal set; }
        public static float unscaledTime { get; internal set; }
    }

    public static class Screen
    {
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> Pressed = new HashSet<KeyCode>();
        static readonly Dictionary<string, float> Axes = new Dictionary<string, float>();

        public static Vector2 mouseScrollDelta { get; set; }
        public static bool GetKeyDown(KeyCode key) => Pressed.Contains(key);
        public static bool GetMouseButtonDown(int button) => Pressed.Contains(KeyCode.Mouse0 + button);
        public static float GetAxis(string axisName) => Axes.TryGetValue(axisName, out var v) ? v : 0f;

        /// <summary>Stand-in: the key or mouse button goes down in the next frame.</summary>
        public static void Press(KeyCode key) => Pressed.Add(key);

        /// <summary>Stand-in: the axis reads this value in the next frame.</summary>
        public static void SetAxis(string axisName, float value) => Axes[axisName] = value;

        internal static void Clear()
        {
            Pressed.Clear();
            Axes.Clear();
            mouseScrollDelta = default;
        }
    }

    public sealed class GUIStyleState
    {
        public Color textColor { get; set; }
    }

    public sealed class GUIStyle
    {
        public GUIStyle() { }

        public GUIStyle(GUIStyle other)
        {
            font = other.font;
            fontSize = other.fontSize;
            fontStyle = other.fontStyle;
            alignment = other.alignment;
            wordWrap = other.wordWrap;
            normal.textColor = other.normal.textColor;
        }

        public Font font { get; set; }
        public int fontSize { get; set; }
        public FontStyle fontStyle { get; set; }
        public TextAnchor alignment { get; set; }
        public bool wordWrap { get; set; }
        public GUIStyleState normal { get; } = new GUIStyleState();
    }

    public sealed class GUISkin
    {
        public GUIStyle label { get; } = new GUIStyle();
    }

    public static class GUI
    {
        /// <summary>Stand-in record of this frame's labels, with the style's text colour.</summary>
        public static readonly List<(Rect rect, string text, Color color)> Labels = new List<(Rect, string, Color)>();
        /// <summary>Stand-in record of this frame's textures, with the GUI colour that tinted them.</summary>
        public static readonly List<(Rect rect, Texture texture, Color color)> Textures = new List<(Rect, Texture, Color)>();

        public static Color color { get; set; } = Color.white;
        public static GUISkin skin { get; } = new GUISkin();

        public static void Label(Rect position, string text, GUIStyle style) => Labels.Add((position, text, style.normal.textColor));
        public static void DrawTexture(Rect position, Texture image) => Textures.Add((position, image, color));
        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode, bool alphaBlend) => DrawTexture(position, image);
        public static void DrawTextureWithTexCoords(Rect position, Texture image, Rect texCoords) => DrawTexture(position, image);
    }

    /// <summary>The stand-in's frame loop and scene, driven by the host program.</summary>
    public static class EngineLoop
    {
        public static void RunFrame(float deltaTime)
        {
            Time.unscaledDeltaTime = deltaTime;
            Time.unscaledTime += deltaTime;
            var behaviours = Object.FindObjectsByType<MonoBehaviour>(FindObjectsSortMode.None);
            foreach (var b in behaviours.Where(b => b && !b.started))
            {
                b.started = true;
                b.SendMessage("Start");
            }
            foreach (var b in behaviours.Where(b => b)) b.SendMessage("Update");
            GUI.Labels.Clear();
            GUI.Textures.Clear();
            foreach (var b in behaviours.Where(b => b)) b.SendMessage("OnGUI");
            Input.Clear();
        }

        /// <summary>Loads a new scene: every root object not kept by DontDestroyOnLoad goes.</summary>
        public static void LoadScene()
        {
            foreach (var go in Object.FindObjectsByType<GameObject>(FindObjectsSortMode.None))
                if (go && go.transform.parent == null && !go.keptAcrossScenes) Object.Destroy(go);
        }

        /// <summary>Destroys every object and starts time and input afresh.</summary>
        public static void Reset()
        {
            foreach (var o in Object.Live.OrderBy(o => o is GameObject ? 0 : 1).ToArray()) Object.Destroy(o);
            Time.unscaledDeltaTime = 0f;
            Time.unscaledTime = 0f;
            Input.Clear();
            GUI.Labels.Clear();
            GUI.Textures.Clear();
        }
    }
}
