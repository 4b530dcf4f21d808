// Stand-in for the Unity engine (Resources.Load from <output>/Resources and the JSON prefab loader).
//
// Resources.Load(path) looks for a file under <AppContext.BaseDirectory>/Resources (src/Resources in the repo) whose path
// without extension is `path` (case-insensitive): .prefab -> GameObject template, .txt/.bytes -> TextAsset,
// .png -> Sprite (name = file name, rect = image size), .wav -> AudioClip (length from the header), .asset -> a
// ScriptableObject of the requested type with its JSON fields applied as below. Missing -> null. An asset loads once.
//
// Prefab format (src/Resources/<Path>.prefab), JSON mirroring Unity's serialization (comments and trailing commas allowed):
//   { "name": "Title", "tag": "Untagged", "active": true,       // tag and active are optional (Untagged, true)
//     "rect": [x, y, w, h],      // RectTransform: anchoredPosition (relative to the parent's pivot) and sizeDelta;
//                                // without "rect" the object has a plain Transform placed by "pos": [x, y, z]
//     "pivot": [0.5, 0.5], "scale": [1, 1, 1],                     // optional
//     "components": [ { "type": "Image", "sprite": "res:Sprites/blank", "color": [1, 1, 1, 1] },
//                     { "type": "TBTitle", "cat": "Body/Cat", "stageText": "Body/StageText" },
//                     { "type": "Button", "onClick": [ { "target": "", "component": "TBTitle",
//                                                         "method": "OnPlayNormalButtonPressed" } ] } ],
//     "children": [ { ...same form... } ] }
// - "type" is the short class name of a component from the game or the stubs.
// - Other keys set the component's serialized members by C# name: public fields, [SerializeField] fields, and the engine's
//   own serialized properties (Image.sprite, Text.text, Graphic.color/raycastTarget, Behaviour.enabled,
//   Button.interactable/onClick, Toggle.isOn/onValueChanged, InputField.text, CanvasGroup.alpha/..., BoxCollider2D.size/offset,
//   GridLayoutGroup.cellSize/spacing, ...: the field "m_" + Name behind them).
// - Values by member type: numbers, bools, strings, enums (name or number), Vector2/Vector3 [x, y(, z)], Color [r, g, b(, a)],
//   Rect [x, y, w, h], LayerMask number, AnimationCurve [[time, value], ...], arrays and lists as JSON arrays,
//   [Serializable] classes as JSON objects, null.
// - References: an object inside the prefab = its path from the prefab root ("" = the root, "Body/Cat"); a member typed as a
//   component gets the first component of that type on that object. An asset = "res:<Resources path>" (Sprite, AudioClip,
//   TextAsset, SkeletonDataAsset, a GameObject prefab, or a component on that prefab's root).
// - UnityEvent members (onClick, onValueChanged, ...): [ { "target": path, "component": TypeName or "GameObject",
//   "method": public method name, "arg": optional bool/int/float/string } ]; without "arg" the method gets the event's
//   own arguments, or none.
// A loaded prefab is a template outside the scene (no messages, not found by Find); Instantiate brings a live copy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.Json;
using UnityEngine.Events;

namespace UnityEngine
{
    public static class Resources
    {
        static Dictionary<string, List<string>> s_Index; // lower-case path without extension -> files
        static readonly Dictionary<(string, Type), Object> s_Loaded = new Dictionary<(string, Type), Object>();

        internal static void Clear()
        {
            s_Index = null;
            s_Loaded.Clear();
        }

        public static Object Load(string path) { return Load(path, typeof(Object)); }
        public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }

        public static Object Load(string path, Type systemTypeInstance)
        {
            if (s_Index == null) BuildIndex();
            if (!s_Index.TryGetValue(path.ToLowerInvariant(), out List<string> files)) return null;
            foreach (string file in files)
            {
                Type type = AssetType(file, systemTypeInstance);
                if (type == null) continue;
                if (s_Loaded.TryGetValue((file, type), out Object asset)) return Pick(asset, systemTypeInstance);
                if (type == typeof(GameObject)) return Pick(new PrefabReader(file).Load(go => s_Loaded[(file, type)] = go), systemTypeInstance);
                asset = LoadFile(file, type);
                asset.m_Name = Path.GetFileNameWithoutExtension(file);
                return s_Loaded[(file, type)] = asset;
            }
            return null;
        }

        /// <summary>A prefab asked for as one of its root's components gives that component.</summary>
        static Object Pick(Object asset, Type wanted)
        {
            return asset is GameObject go && typeof(Component).IsAssignableFrom(wanted) ? go.GetComponent(wanted) : asset;
        }

        static void BuildIndex()
        {
            s_Index = new Dictionary<string, List<string>>();
            string root = Path.Combine(AppContext.BaseDirectory, "Resources");
            if (!Directory.Exists(root)) return;
            foreach (string file in Directory.EnumerateFiles(root, "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal))
            {
                string rel = Path.GetRelativePath(root, file).Replace('\\', '/');
                string key = rel.Substring(0, rel.Length - Path.GetExtension(rel).Length).ToLowerInvariant();
                if (!s_Index.TryGetValue(key, out List<string> list)) s_Index[key] = list = new List<string>();
                list.Add(file);
            }
        }

        /// <summary>What the file loads as, when that suits the requested type; else null.</summary>
        static Type AssetType(string file, Type wanted)
        {
            Type type;
            switch (Path.GetExtension(file).ToLowerInvariant())
            {
                case ".prefab": type = typeof(GameObject); break;
                case ".txt": case ".bytes": type = typeof(TextAsset); break;
                case ".png": type = typeof(Sprite); break;
                case ".wav": type = typeof(AudioClip); break;
                case ".asset": return typeof(ScriptableObject).IsAssignableFrom(wanted) && !wanted.IsAbstract ? wanted : null;
                default: return null;
            }
            return wanted.IsAssignableFrom(type) || (type == typeof(GameObject) && typeof(Component).IsAssignableFrom(wanted)) ? type : null;
        }

        static Object LoadFile(string file, Type type)
        {
            byte[] bytes = File.ReadAllBytes(file);
            if (type == typeof(TextAsset)) return new TextAsset(bytes);
            if (type == typeof(Sprite)) return new Sprite { m_Rect = new Rect(0, 0, ImageSize(bytes, 16), ImageSize(bytes, 20)) };
            if (type == typeof(AudioClip)) return new AudioClip { m_Length = WavLength(bytes) };
            var asset = ScriptableObject.CreateInstance(type);
            new PrefabReader(file).ApplyAsset(asset);
            return asset;
        }

        /// <summary>PNG width (offset 16) or height (offset 20) from the IHDR chunk; 0 for other images.</summary>
        static int ImageSize(byte[] png, int offset)
        {
            if (png.Length < 24 || png[1] != 'P' || png[2] != 'N' || png[3] != 'G') return 0;
            return (png[offset] << 24) | (png[offset + 1] << 16) | (png[offset + 2] << 8) | png[offset + 3];
        }

        /// <summary>Seconds of sound: the "data" chunk size over the byte rate of the "fmt " chunk.</summary>
        static float WavLength(byte[] wav)
        {
            int byteRate = 0, dataSize = 0;
            for (int i = 12; i + 8 <= wav.Length;)
            {
                string id = Encoding.ASCII.GetString(wav, i, 4);
                int size = BitConverter.ToInt32(wav, i + 4);
                if (id == "fmt " && i + 20 <= wav.Length) byteRate = BitConverter.ToInt32(wav, i + 16);
                else if (id == "data") dataSize = size;
                if (size < 0) break;
                i += 8 + size + (size & 1);
            }
            return byteRate > 0 ? (float)dataSize / byteRate : 0f;
        }
    }

    /// <summary>Reads one prefab (or .asset) file in the format described at the top of this file.</summary>
    internal sealed class PrefabReader
    {
        static Dictionary<string, Type> s_Types;
        readonly string m_File;
        Transform m_Root;

        internal PrefabReader(string file) { m_File = file; }

        JsonDocument Parse()
        {
            var options = new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true };
            return JsonDocument.Parse(File.ReadAllText(m_File), options);
        }

        /// <summary>Builds the template; loaded gets it before the fields are set, so the prefab may refer to itself.</summary>
        internal GameObject Load(Action<GameObject> loaded)
        {
            using JsonDocument doc = Parse();
            var pending = new List<(Component, JsonElement)>();
            GameObject root = Build(doc.RootElement, null, pending);
            m_Root = root.m_Transform;
            loaded(root);
            foreach ((Component component, JsonElement json) in pending) Apply(component, json);
            return root;
        }

        internal void ApplyAsset(Object asset)
        {
            using JsonDocument doc = Parse();
            Apply(asset, doc.RootElement);
        }

        GameObject Build(JsonElement e, Transform parent, List<(Component, JsonElement)> pending)
        {
            bool hasRect = e.TryGetProperty("rect", out JsonElement rect);
            var go = new GameObject(e.TryGetProperty("name", out JsonElement n) ? n.GetString() : "GameObject", false,
                hasRect ? typeof(RectTransform) : typeof(Transform));
            if (e.TryGetProperty("tag", out JsonElement tag)) go.m_Tag = tag.GetString();
            if (e.TryGetProperty("active", out JsonElement active)) go.m_Active = active.GetBoolean();
            Transform t = go.m_Transform;
            if (hasRect)
            {
                var rt = (RectTransform)t;
                rt.anchoredPosition = new Vector2(F(rect, 0), F(rect, 1));
                rt.sizeDelta = new Vector2(F(rect, 2), F(rect, 3));
                if (e.TryGetProperty("pivot", out JsonElement pivot)) rt.pivot = (Vector2)Value(pivot, typeof(Vector2), null);
            }
            else if (e.TryGetProperty("pos", out JsonElement pos)) t.localPosition = (Vector3)Value(pos, typeof(Vector3), null);
            if (e.TryGetProperty("scale", out JsonElement scale)) t.localScale = (Vector3)Value(scale, typeof(Vector3), null);
            t.Link(parent);
            if (e.TryGetProperty("components", out JsonElement components))
            {
                foreach (JsonElement c in components.EnumerateArray())
                {
                    string typeName = c.GetProperty("type").GetString();
                    Type type = ComponentType(typeName);
                    if (type == null) Error("no component type " + typeName);
                    else pending.Add((go.AddComponent(type), c));
                }
            }
            if (e.TryGetProperty("children", out JsonElement children))
                foreach (JsonElement child in children.EnumerateArray()) Build(child, t, pending);
            return go;
        }

        void Error(string message) { Debug.LogError(Path.GetFileName(m_File) + ": " + message); }

        static float F(JsonElement array, int i) { return array.GetArrayLength() > i ? array[i].GetSingle() : 0f; }

        /// <summary>The component class with that short name, from any loaded assembly (the game's, the stubs').</summary>
        internal static Type ComponentType(string name)
        {
            if (s_Types == null)
            {
                s_Types = new Dictionary<string, Type>();
                // The player's scripts assemblies: those the program references, loaded or not yet.
                foreach (AssemblyName n in Assembly.GetEntryAssembly()?.GetReferencedAssemblies() ?? new AssemblyName[0]) Assembly.Load(n);
                foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
                {
                    Type[] types;
                    try { types = a.GetTypes(); }
                    catch (ReflectionTypeLoadException e) { types = e.Types.Where(x => x != null).ToArray(); }
                    foreach (Type t in types)
                        if (typeof(Component).IsAssignableFrom(t) && !t.IsAbstract && !s_Types.ContainsKey(t.Name)) s_Types[t.Name] = t;
                }
            }
            if (s_Types.TryGetValue(name, out Type type)) return type;
            s_Types = null; // an assembly may have loaded since
            return null;
        }

        void Apply(object target, JsonElement e)
        {
            foreach (JsonProperty p in e.EnumerateObject())
                if (p.Name != "type") Set(target, p.Name, p.Value);
        }

        /// <summary>Sets the serialized member name (or the m_Name field behind an engine property) from JSON.</summary>
        void Set(object target, string name, JsonElement json)
        {
            Type type = target.GetType();
            FieldInfo f = Field(type, name) ?? Field(type, "m_" + char.ToUpperInvariant(name[0]) + name.Substring(1));
            if (f != null)
            {
                f.SetValue(target, Value(json, f.FieldType, f.GetValue(target)));
                return;
            }
            PropertyInfo p = type.GetProperty(name, BindingFlags.Instance | BindingFlags.Public);
            if (p != null && p.CanWrite) p.SetValue(target, Value(json, p.PropertyType, p.CanRead ? p.GetValue(target) : null));
            else Error(type.Name + " has no serialized member " + name);
        }

        static FieldInfo Field(Type type, string name)
        {
            for (Type t = type; t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(name, BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (f != null) return f;
            }
            return null;
        }

        object Value(JsonElement v, Type t, object current)
        {
            if (v.ValueKind == JsonValueKind.Null) return t.IsValueType ? Activator.CreateInstance(t) : null;
            if (t == typeof(string)) return v.ValueKind == JsonValueKind.String ? v.GetString() : v.GetRawText();
            if (t == typeof(bool)) return v.GetBoolean();
            if (t.IsEnum) return v.ValueKind == JsonValueKind.String ? Enum.Parse(t, v.GetString(), true) : Enum.ToObject(t, v.GetInt64());
            if (t.IsPrimitive) return Convert.ChangeType(v.GetDouble(), t, CultureInfo.InvariantCulture);
            if (t == typeof(Vector2)) return new Vector2(F(v, 0), F(v, 1));
            if (t == typeof(Vector3)) return new Vector3(F(v, 0), F(v, 1), F(v, 2));
            if (t == typeof(Color)) return new Color(F(v, 0), F(v, 1), F(v, 2), v.GetArrayLength() > 3 ? F(v, 3) : 1f);
            if (t == typeof(Rect)) return new Rect(F(v, 0), F(v, 1), F(v, 2), F(v, 3));
            if (t == typeof(LayerMask)) return (LayerMask)v.GetInt32();
            if (t == typeof(AnimationCurve)) return new AnimationCurve(v.EnumerateArray().Select(k => new Keyframe(F(k, 0), F(k, 1))).ToArray());
            if (typeof(UnityEventBase).IsAssignableFrom(t)) return Event(v, (UnityEventBase)(current ?? Activator.CreateInstance(t, true)));
            if (typeof(Object).IsAssignableFrom(t)) return Reference(v.GetString(), t);
            Type element = Serialization.ElementType(t);
            if (element != null)
            {
                IList items = t.IsArray ? Array.CreateInstance(element, v.GetArrayLength()) : (IList)Activator.CreateInstance(t);
                int i = 0;
                foreach (JsonElement x in v.EnumerateArray())
                {
                    object item = Value(x, element, null);
                    if (t.IsArray) items[i++] = item; else items.Add(item);
                }
                return items;
            }
            object obj = current ?? Serialization.New(t);
            Apply(obj, v);
            return obj;
        }

        Object Reference(string path, Type t)
        {
            if (path.StartsWith("res:"))
            {
                Object asset = Resources.Load(path.Substring(4), t);
                if (asset == null) Error("no " + t.Name + " asset " + path);
                return asset;
            }
            Transform target = m_Root == null ? null : path == "" ? m_Root : m_Root.Find(path);
            if (target == null)
            {
                Error("no object at " + path);
                return null;
            }
            if (t == typeof(GameObject) || t == typeof(Object)) return target.m_GameObject;
            Component c = target.m_GameObject.GetComponent(t);
            if (c == null) Error("no " + t.Name + " on " + path);
            return c;
        }

        UnityEventBase Event(JsonElement calls, UnityEventBase e)
        {
            e.m_PersistentCalls.Clear();
            foreach (JsonElement c in calls.EnumerateArray())
            {
                string component = c.GetProperty("component").GetString();
                Object target = component == "GameObject" ? Reference(c.GetProperty("target").GetString(), typeof(GameObject))
                    : ComponentType(component) is Type type ? Reference(c.GetProperty("target").GetString(), type) : null;
                if (target == null)
                {
                    Error("no call target " + component);
                    continue;
                }
                var call = new PersistentCall { m_Target = target, m_MethodName = c.GetProperty("method").GetString() };
                if (c.TryGetProperty("arg", out JsonElement arg))
                {
                    switch (arg.ValueKind)
                    {
                        case JsonValueKind.True:
                        case JsonValueKind.False: call.m_Mode = PersistentListenerMode.Bool; call.m_BoolArgument = arg.GetBoolean(); break;
                        case JsonValueKind.String: call.m_Mode = PersistentListenerMode.String; call.m_StringArgument = arg.GetString(); break;
                        default:
                            bool takesInt = PersistentCall.Find(target.GetType(), call.m_MethodName, new object[] { 0 }) != null;
                            call.m_Mode = takesInt ? PersistentListenerMode.Int : PersistentListenerMode.Float;
                            call.m_IntArgument = takesInt ? arg.GetInt32() : 0;
                            call.m_FloatArgument = arg.GetSingle();
                            break;
                    }
                }
                e.m_PersistentCalls.Add(call);
            }
            return e;
        }
    }
}
