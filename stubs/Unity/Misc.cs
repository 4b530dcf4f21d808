// Stand-in for the Unity engine (Time, Debug, Application, Screen, SystemInfo, PlayerPrefs, assets, audio, camera, 2D physics, attributes).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
    /// <summary>Frame time, advanced by Host.Step.</summary>
    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        internal static double timeAsDouble { get; set; }
        public static float time { get { return (float)timeAsDouble; } }
        internal static int frameCount { get; set; }
    }

    /// <summary>Logs to stderr, so stdout stays the host's.</summary>
    public static class Debug
    {
        public static void Log(object message) { Console.Error.WriteLine(message); }
        public static void LogWarning(object message) { Console.Error.WriteLine("Warning: " + message); }
        public static void LogError(object message) { Console.Error.WriteLine("Error: " + message); }
        public static void LogException(Exception exception) { Console.Error.WriteLine("Exception: " + exception); }
    }

    /// <summary>
    /// Only these two platforms exist here; Unity's enum has many more, and these two have the same
    /// values there.
    /// </summary>
    public enum RuntimePlatform { IPhonePlayer = 8, Android = 11 }

    public enum SystemLanguage
    {
        Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian, Faroese,
        Finnish, French, German, Greek, Hebrew, Hungarian, Icelandic, Indonesian, Italian, Japanese, Korean, Latvian, Lithuanian,
        Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian, Spanish, Swedish, Thai, Turkish,
        Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown
    }

    /// <summary>The device: platform and language come from UNITY_PLATFORM / UNITY_LANGUAGE and may be set by tests.</summary>
    public static class Application
    {
        /// <summary>
        /// These can be set here, while Unity's platform and systemLanguage are read-only.
        /// </summary>
        public static RuntimePlatform platform { get; set; }
        public static SystemLanguage systemLanguage { get; set; }
        /// <summary>Every URL OpenURL was asked to open, in order.</summary>
        public static readonly List<string> openedURLs = new List<string>();

        static Application() { Init(); }

        internal static void Init()
        {
            platform = Setting("UNITY_PLATFORM", RuntimePlatform.Android);
            systemLanguage = Setting("UNITY_LANGUAGE", SystemLanguage.English);
            openedURLs.Clear();
        }

        static T Setting<T>(string name, T fallback) where T : struct
        {
            return Enum.TryParse(Environment.GetEnvironmentVariable(name), true, out T value) ? value : fallback;
        }

        /// <summary>No browser here: the URL is recorded and shown on stderr.</summary>
        public static void OpenURL(string url)
        {
            openedURLs.Add(url);
            Console.Error.WriteLine("OpenURL: " + url);
        }
    }

    /// <summary>The screen size from UNITY_SCREEN ("720x1280" by default).</summary>
    public static class Screen
    {
        public static int width { get; private set; } = 720;
        public static int height { get; private set; } = 1280;

        static Screen()
        {
            string[] size = (Environment.GetEnvironmentVariable("UNITY_SCREEN") ?? "").Split('x');
            if (size.Length == 2 && int.TryParse(size[0], out int w) && int.TryParse(size[1], out int h)) { width = w; height = h; }
        }
    }

    public static class SystemInfo
    {
        static string s_Id;

        /// <summary>Stable per machine: a hash of the machine id (or host name).</summary>
        public static string deviceUniqueIdentifier
        {
            get
            {
                if (s_Id == null)
                {
                    string machine = File.Exists("/etc/machine-id") ? File.ReadAllText("/etc/machine-id").Trim() : Environment.MachineName;
                    s_Id = Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(machine))).ToLowerInvariant();
                }
                return s_Id;
            }
        }
    }

    /// <summary>Ints and strings kept in a JSON file (UNITY_PREFS, default playerprefs.json), written on every change.</summary>
    public static class PlayerPrefs
    {
        static string s_Path;
        static Dictionary<string, object> s_Values;

        static PlayerPrefs() { Load(null); }

        internal static void Load(string path)
        {
            string setting = Environment.GetEnvironmentVariable("UNITY_PREFS");
            s_Path = path ?? (string.IsNullOrEmpty(setting) ? "playerprefs.json" : setting);
            s_Values = new Dictionary<string, object>();
            if (!File.Exists(s_Path)) return;
            using JsonDocument doc = JsonDocument.Parse(File.ReadAllText(s_Path));
            foreach (JsonProperty p in doc.RootElement.EnumerateObject())
            {
                if (p.Value.ValueKind == JsonValueKind.String) s_Values[p.Name] = p.Value.GetString();
                else if (p.Value.TryGetInt32(out int i)) s_Values[p.Name] = i;
            }
        }

        static void Write()
        {
            using (var stream = new MemoryStream())
            {
                using (var w = new Utf8JsonWriter(stream, new JsonWriterOptions { Indented = true }))
                {
                    w.WriteStartObject();
                    foreach (KeyValuePair<string, object> kv in s_Values)
                    {
                        w.WritePropertyName(kv.Key);
                        if (kv.Value is string s) w.WriteStringValue(s);
                        else w.WriteNumberValue((int)kv.Value);
                    }
                    w.WriteEndObject();
                }
                File.WriteAllBytes(s_Path + ".tmp", stream.ToArray());
            }
            File.Move(s_Path + ".tmp", s_Path, true);
        }

        static T Get<T>(string key, T defaultValue) { return s_Values.TryGetValue(key, out object v) && v is T t ? t : defaultValue; }
        static void Set(string key, object value) { s_Values[key] = value; Write(); }

        /// <summary>
        /// There is no GetFloat, SetFloat, HasKey or DeleteAll here, unlike Unity's PlayerPrefs.
        /// </summary>
        public static int GetInt(string key, int defaultValue = 0) { return Get(key, defaultValue); }
        public static string GetString(string key, string defaultValue = "") { return Get(key, defaultValue); }
        public static void SetInt(string key, int value) { Set(key, value); }
        public static void SetString(string key, string value) { Set(key, value ?? ""); }
        public static void DeleteKey(string key) { if (s_Values.Remove(key)) Write(); }
        public static void Save() { } // every change is already written
    }

    public class TextAsset : Object
    {
        internal byte[] m_Bytes;

        internal TextAsset(byte[] bytes) { m_Bytes = bytes; }

        public byte[] bytes { get { return (byte[])m_Bytes.Clone(); } }
        /// <summary>The bytes as UTF-8, without a byte order mark.</summary>
        public string text { get { return new StreamReader(new MemoryStream(m_Bytes), Encoding.UTF8, true).ReadToEnd(); } }
    }

    public sealed class Sprite : Object
    {
        internal Rect m_Rect;
        public Rect rect { get { return m_Rect; } }
    }

    public sealed class AudioClip : Object
    {
        internal float m_Length;
        public float length { get { return m_Length; } }
    }

    /// <summary>Plays nothing audible: it keeps what plays and for how long (clip length, game time).</summary>
    public sealed class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool loop;
        double m_PlayEnd = -1;
        readonly List<double> m_OneShotEnds = new List<double>();

        static double Now { get { return Time.timeAsDouble; } }

        public bool isPlaying
        {
            get
            {
                m_OneShotEnds.RemoveAll(end => end <= Now);
                return (m_PlayEnd > Now && !m_Destroyed) || m_OneShotEnds.Count > 0;
            }
        }

        public void Play()
        {
            if (clip == null || !isActiveAndEnabled) return;
            m_PlayEnd = loop ? double.MaxValue : Now + clip.length;
        }

        public void Stop()
        {
            m_PlayEnd = -1;
            m_OneShotEnds.Clear();
        }

        public void PlayOneShot(AudioClip clip)
        {
            if (clip == null || !isActiveAndEnabled) return;
            m_OneShotEnds.Add(Now + clip.length);
        }
    }

    public sealed class Camera : Behaviour
    {
        /// <summary>The enabled camera on an active object tagged "MainCamera".</summary>
        public static Camera main
        {
            get
            {
                foreach (GameObject go in Host.SceneObjects())
                {
                    Camera c = go.GetComponent<Camera>();
                    if (c != null && c.enabled && go.m_Tag == "MainCamera") return c;
                }
                return null;
            }
        }

        /// <summary>Screen and world share units and origin.</summary>
        public Vector3 ScreenToWorldPoint(Vector3 position) { return position; }
    }

    public class Collider2D : Behaviour
    {
        [SerializeField] Vector2 m_Offset;
        public Vector2 offset { get { return m_Offset; } set { m_Offset = value; } }
    }

    public sealed class BoxCollider2D : Collider2D
    {
        [SerializeField] Vector2 m_Size = Vector2.one;
        public Vector2 size { get { return m_Size; } set { m_Size = value; } }

        /// <summary>The box in world units: centred on position + offset, both offset and size scaled by the lossy scale.</summary>
        internal Rect worldRect
        {
            get
            {
                Vector3 p = transform.position, s = transform.lossyScale;
                float w = m_Size.x * s.x, h = m_Size.y * s.y;
                return new Rect(p.x + offset.x * s.x - w / 2, p.y + offset.y * s.y - h / 2, w, h);
            }
        }
    }

    public struct RaycastHit2D
    {
        /// <summary>
        /// There is no implicit bool conversion here, unlike Unity's RaycastHit2D, so a miss is
        /// only seen as a null collider.
        /// </summary>
        public Collider2D collider { get; internal set; }
    }

    public static class Physics2D
    {
        /// <summary>The first active BoxCollider2D (hierarchy order) whose box holds the origin. Every caller casts with a
        /// zero direction, so the ray is tested at its origin only.</summary>
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance = float.PositiveInfinity)
        {
            // Unlike Unity, direction and distance are ignored, only BoxCollider2D boxes are
            // tested, and the hit is the first in hierarchy order rather than the nearest along
            // the ray.
            foreach (GameObject go in Host.SceneObjects())
                foreach (Component c in go.m_Components)
                    if (c is BoxCollider2D box && box.enabled && box.worldRect.Contains(origin))
                        return new RaycastHit2D { collider = box };
            return new RaycastHit2D();
        }
    }

    public static class JsonUtility
    {
        public static T FromJson<T>(string json)
        {
            // System.Text.Json with IncludeFields fills public fields and public properties but
            // not private [SerializeField] fields, whereas Unity's JsonUtility fills public and
            // [SerializeField] fields and never properties.
            return JsonSerializer.Deserialize<T>(json, new JsonSerializerOptions { IncludeFields = true });
        }
    }

    /// <summary>The Android side the game calls: GetCountry answers this machine's region; other calls answer default.</summary>
    public class AndroidJavaClass : IDisposable
    {
        /// <summary>
        /// className is ignored here; in Unity the named Java class is bound and CallStatic runs
        /// its static method.
        /// </summary>
        public AndroidJavaClass(string className) { }

        public T CallStatic<T>(string methodName, params object[] args)
        {
            if (methodName == "GetCountry" && typeof(T) == typeof(string))
                return (T)(object)RegionInfo.CurrentRegion.TwoLetterISORegionName;
            return default(T);
        }

        public void Dispose() { }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public sealed class HideInInspector : Attribute { }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public abstract class PropertyAttribute : Attribute { }

    public class HeaderAttribute : PropertyAttribute
    {
        /// <summary>
        /// The header text is dropped; Unity's HeaderAttribute keeps it in a public header field.
        /// </summary>
        public HeaderAttribute(string header) { }
    }

    public sealed class RangeAttribute : PropertyAttribute
    {
        /// <summary>
        /// min and max are dropped; Unity's RangeAttribute keeps them in public min and max fields.
        /// </summary>
        public RangeAttribute(float min, float max) { }
    }

    /// <summary>
    /// Only the parameterless form exists here; Unity's SpaceAttribute also takes a height.
    /// </summary>
    public class SpaceAttribute : PropertyAttribute { }
}
