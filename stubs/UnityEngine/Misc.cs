// Stand-in for the Unity engine's services: time, input set by the host, player prefs kept in
// playerprefs.txt, application, debug log, screen, cursor, quality settings, and plain holders for
// rendering and audio state (nothing is drawn or played).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace UnityEngine {
    public static class Time {
        public static float time { get; private set; }
        public static float fixedTime => time;
        /// <summary>
        /// Fixed at 0.02 and added once per frame, unlike Unity, which measures each frame's real
        /// duration; fixedTime simply equals time.
        /// </summary>
        public static float deltaTime => 0.02f;
        public static int frameCount { get; private set; }
        internal static void Advance() { time += deltaTime; frameCount++; }
        internal static void Reset() { time = 0; frameCount = 0; }
    }

    public enum KeyCode {
        None, Space, Escape, Return, LeftShift, RightShift, UpArrow, DownArrow, LeftArrow, RightArrow,
        Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Mouse0, Mouse1, Mouse2
    }

    public static class Input {
        static HashSet<KeyCode> held = new HashSet<KeyCode>(), last = new HashSet<KeyCode>();
        static float scroll;
        public static Vector3 mousePosition { get; set; }

        // For the host: a key (or mouse button) held down or released; the wheel turned for one frame.
        public static void SetKey(KeyCode key, bool down) { if (down) held.Add(key); else held.Remove(key); }
        public static void Scroll(float amount) => scroll = amount;

        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => held.Contains(key) && !last.Contains(key);
        public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonUp(int button) => !held.Contains(KeyCode.Mouse0 + button) && last.Contains(KeyCode.Mouse0 + button);
        /// <summary>
        /// Only "Fire2" is known; any other name gives false here, while Unity throws for a button
        /// its input settings do not define.
        /// </summary>
        public static bool GetButton(string name) => name == "Fire2" && GetKey(KeyCode.Mouse1);

        /// <summary>
        /// Jumps straight to -1, 0 or 1 from the keys, where Unity smooths keyboard axes over time
        /// and throws for an axis name it does not define.
        /// </summary>
        public static float GetAxis(string name) {
            switch (name) {
                case "Horizontal": return Axis(KeyCode.D, KeyCode.RightArrow) - Axis(KeyCode.A, KeyCode.LeftArrow);
                case "Vertical": return Axis(KeyCode.W, KeyCode.UpArrow) - Axis(KeyCode.S, KeyCode.DownArrow);
                case "Mouse ScrollWheel": return scroll;
                default: return 0;
            }
        }

        static float Axis(KeyCode a, KeyCode b) => GetKey(a) || GetKey(b) ? 1 : 0;
        internal static void EndFrame() { last = new HashSet<KeyCode>(held); scroll = 0; }
        internal static void Reset() { held.Clear(); last.Clear(); scroll = 0; mousePosition = Vector3.zero; }
    }

    public static class PlayerPrefs {
        const string File_ = "playerprefs.txt";
        static Dictionary<string, object> prefs = new Dictionary<string, object>();
        static readonly CultureInfo ivc = CultureInfo.InvariantCulture;

        internal static void Load() {
            prefs.Clear();
            if (!File.Exists(File_)) return;
            foreach (string line in File.ReadAllLines(File_)) {
                string[] p = line.Split('\t');
                if (p.Length != 3) continue;
                prefs[p[1]] = p[0] == "int" ? int.Parse(p[2], ivc) : p[0] == "float" ? float.Parse(p[2], ivc) : (object)p[2];
            }
        }

        public static void Save() => File.WriteAllLines(File_, prefs.Select(p =>
            (p.Value is int ? "int" : p.Value is float ? "float" : "string") + "\t" + p.Key + "\t" + Convert.ToString(p.Value, ivc)));

        public static bool HasKey(string key) => prefs.ContainsKey(key);
        public static int GetInt(string key, int defaultValue = 0) => prefs.TryGetValue(key, out object v) && v is int i ? i : defaultValue;
        public static string GetString(string key) => prefs.TryGetValue(key, out object v) && v is string s ? s : "";
        public static void SetInt(string key, int value) => prefs[key] = value;
        public static void SetString(string key, string value) => prefs[key] = value;
    }

    public static class Application {
        public static string dataPath => Path.Combine(Directory.GetCurrentDirectory(), "Data");
        public static void Quit() => Host.Quit();
    }

    public static class Debug {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogException(Exception e) => Console.Error.WriteLine(e);
    }

    public static class SystemInfo {
        /// <summary>
        /// The machine name, unlike Unity's identifier derived from the device hardware.
        /// </summary>
        public static string deviceUniqueIdentifier => Environment.MachineName;
    }

    public static class Screen {
        public static int width => 1920;
        public static int height => 1080;
    }

    public enum CursorLockMode { None, Locked, Confined }

    public static class Cursor {
        public static bool visible { get; set; } = true;
        public static CursorLockMode lockState { get; set; }
    }

    public static class QualitySettings {
        public static string[] names => new[] { "Very Low", "Low", "Medium", "High", "Very High", "Ultra" };
        public static int level { get; private set; } = 3;
        public static void SetQualityLevel(int index, bool applyExpensiveChanges) => level = index;
    }

    public class Material : Object {
        public Material(string name) { this.name = name; }
    }

    public class Renderer : Component {
        public bool enabled = true;
        public Material[] sharedMaterials = new Material[0];
        /// <summary>
        /// Clones only the array, so the Material objects stay shared, unlike Unity, whose
        /// materials and material getters hand back instanced copies of each material.
        /// </summary>
        public Material[] materials { get => (Material[])sharedMaterials.Clone(); set => sharedMaterials = (Material[])value.Clone(); }
        public Material material {
            get => sharedMaterials.FirstOrDefault();
            set { if (sharedMaterials.Length == 0) sharedMaterials = new Material[1]; sharedMaterials[0] = value; }
        }
    }

    public class MeshRenderer : Renderer { }

    public class Light : Behaviour { }

    public class AudioClip : Object { }

    public class AudioSource : Behaviour {
        public AudioClip clip;
        public bool isPlaying { get; private set; }
        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;
    }

    public static class AudioListener {
        public static bool pause { get; set; }
    }

    public class Sprite : Object { }

    public enum FontStyle { Normal, Bold }

    public class GUIStyleState {
        public Color textColor;
    }

    public class GUIStyle {
        public FontStyle fontStyle;
        public GUIStyleState normal = new GUIStyleState();
    }

    public static class GUI {
        public static void Label(Rect position, string text, GUIStyle style) { }
    }

    public class GUIUtility {
        internal static string systemCopyBuffer { get; set; } = "";
    }
}
