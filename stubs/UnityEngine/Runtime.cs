// Stand-in for the Unity engine: vectors, Mathf, Time, Input, Debug, Application, PlayerPrefs
// (kept in a file), Resources (data files and blank placeholder prefabs) and WWW.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public static implicit operator Vector3(Vector2 v) { return new Vector3(v.x, v.y, 0); }
        public static implicit operator Vector2(Vector3 v) { return new Vector2(v.x, v.y); }
        public override string ToString() { return "(" + x + ", " + y + ")"; }
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public Vector3(float x, float y) : this(x, y, 0) { }
        public static Vector3 zero { get { return new Vector3(0, 0, 0); } }
        public static Vector3 one { get { return new Vector3(1, 1, 1); } }
        public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
        public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
        public static Vector3 operator *(Vector3 a, float d) { return new Vector3(a.x * d, a.y * d, a.z * d); }
        public static Vector3 operator *(float d, Vector3 a) { return a * d; }
        /// <summary>
        /// Compares components exactly, unlike Unity, whose == treats vectors within a tiny
        /// tolerance as equal.
        /// </summary>
        public static bool operator ==(Vector3 a, Vector3 b) { return a.x == b.x && a.y == b.y && a.z == b.z; }
        public static bool operator !=(Vector3 a, Vector3 b) { return !(a == b); }
        public static Vector3 Lerp(Vector3 a, Vector3 b, float t) { t = Mathf.Clamp01(t); return a + (b - a) * t; }
        public override bool Equals(object o) { return o is Vector3 && (Vector3)o == this; }
        public override int GetHashCode() { return x.GetHashCode() ^ y.GetHashCode() ^ z.GetHashCode(); }
        public override string ToString() { return "(" + x + ", " + y + ", " + z + ")"; }
    }

    public struct Vector4
    {
        public float x, y, z, w;
        public Vector4(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
    }

    public static class Mathf
    {
        public static int RoundToInt(float f) { return (int)Math.Round(f, MidpointRounding.ToEven); }
        public static float Clamp01(float f) { return f < 0 ? 0 : (f > 1 ? 1 : f); }
        public static float Lerp(float a, float b, float t) { return a + (b - a) * Clamp01(t); }
    }

    public static class Time
    {
        private static readonly Stopwatch s_Clock = Stopwatch.StartNew();
        /// <summary>Each frame of the loop advances the game clock by this much.</summary>
        public static float deltaTime = 1f / 30f;
        public static float time { get; private set; }
        public static float realtimeSinceStartup { get { return (float)s_Clock.Elapsed.TotalSeconds; } }
        internal static void BeginFrame() { time += deltaTime; }
    }

    public enum KeyCode { None, Escape, Return, Space, Backspace, Home, Menu, A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z }

    public static class Input
    {
        private static readonly HashSet<KeyCode> s_Down = new HashSet<KeyCode>();
        /// <summary>The host presses a key: it reads as held and as pressed for the next frame.</summary>
        public static void PressKey(KeyCode key) { s_Down.Add(key); }
        /// <summary>
        /// GetKey reads the same set as GetKeyDown, which EndFrame empties, so a key counts as held
        /// for one frame only. Unity's GetKey stays true for as long as the key is held down.
        /// </summary>
        public static bool GetKey(KeyCode key) { return s_Down.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return s_Down.Contains(key); }
        internal static void EndFrame() { s_Down.Clear(); }
    }

    public static class Debug
    {
        public static void Log(object message) { Console.WriteLine("[log] " + message); }
        public static void LogError(object message) { Console.WriteLine("[error] " + message); }
    }

    public static class Application
    {
        /// <summary>The folder the game's data ships in (its Resources folder lies below it).</summary>
        public static string dataPath { get { return AppContext.BaseDirectory.TrimEnd('/', '\\'); } }
        /// <summary>
        /// Only prints the address; Unity opens it in the browser.
        /// </summary>
        public static void OpenURL(string url) { Console.WriteLine("[OpenURL] " + url); }
    }

    /// <summary>Kept in a plain file, one "key\ttype\tvalue" line a key.</summary>
    public static class PlayerPrefs
    {
        /// <summary>The file the preferences live in; the host or a test may point it elsewhere.</summary>
        public static string FilePath = "PlayerPrefs.txt";
        private static Dictionary<string, string> s_Values;
        private static string s_LoadedFrom;

        private static Dictionary<string, string> Values
        {
            get
            {
                if (s_Values != null && s_LoadedFrom == FilePath) return s_Values;
                s_Values = new Dictionary<string, string>();
                s_LoadedFrom = FilePath;
                if (File.Exists(FilePath))
                    foreach (string line in File.ReadAllLines(FilePath))
                    {
                        int tab = line.IndexOf('\t');
                        if (tab > 0) s_Values[line.Substring(0, tab)] = Uri.UnescapeDataString(line.Substring(tab + 1));
                    }
                return s_Values;
            }
        }

        public static string GetString(string key) { return GetString(key, string.Empty); }
        public static string GetString(string key, string defaultValue) { string v; return Values.TryGetValue(key, out v) ? v : defaultValue; }
        public static int GetInt(string key) { return GetInt(key, 0); }
        public static int GetInt(string key, int defaultValue) { string v; return Values.TryGetValue(key, out v) ? int.Parse(v, CultureInfo.InvariantCulture) : defaultValue; }
        /// <summary>
        /// Every set rewrites the whole file at once, whereas Unity writes preferences on Save or
        /// when the application quits.
        /// </summary>
        public static void SetString(string key, string value) { Values[key] = value ?? string.Empty; Save(); }
        public static void SetInt(string key, int value) { Values[key] = value.ToString(CultureInfo.InvariantCulture); Save(); }

        public static void Save()
        {
            List<string> lines = new List<string>();
            foreach (KeyValuePair<string, string> kv in Values) lines.Add(kv.Key + "\t" + Uri.EscapeDataString(kv.Value));
            File.WriteAllLines(FilePath, lines);
        }
    }

    public static class Resources
    {
        /// <summary>Where the game's Resources folder is.</summary>
        public static string Root { get { return Path.Combine(Application.dataPath, "Resources"); } }

        /// <summary>
        /// A data file under Resources (name.json or name.txt) comes back as a TextAsset; any other
        /// name is a prefab, and gives a blank placeholder named after it.
        /// </summary>
        public static Object Load(string path)
        {
            foreach (string ext in new[] { ".json", ".txt" })
            {
                string file = Path.Combine(Root, path + ext);
                if (File.Exists(file)) return new TextAsset { name = Path.GetFileName(path), text = File.ReadAllText(file) };
            }
            // Unity's Resources.Load gives null when nothing lies at the path; this stub never
            // does, so a missing prefab turns up as an empty object rather than a null.
            GameObject prefab = new GameObject(Path.GetFileName(path.TrimEnd('/')), true);
            prefab.m_Placeholder = true;
            return prefab;
        }
    }

    /// <summary>Reads file:// addresses from disk and http:// ones over the network, in the background.</summary>
    public class WWW
    {
        private static readonly HttpClient s_Http = new HttpClient();
        private readonly Task<string> m_Task;
        public string url;

        public WWW(string url)
        {
            this.url = url;
            if (url.StartsWith("file://")) m_Task = Task.Run(() => File.ReadAllText(new Uri(url).LocalPath));
            else m_Task = s_Http.GetStringAsync(url);
        }

        public bool isDone { get { return m_Task.IsCompleted; } }
        public string text { get { return m_Task.IsCompletedSuccessfully ? m_Task.Result : string.Empty; } }
    }
}
