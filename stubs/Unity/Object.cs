// Stand-in for the Unity engine (Object, GameObject, Component, Behaviour, MonoBehaviour, coroutines, Instantiate).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Imitates Unity's object model: a destroyed Object compares equal to null, each GameObject
    /// keeps a list of components with its Transform added first, and MonoBehaviour lifecycle
    /// calls, coroutines and invokes are handed to Host. Messages finds methods by name and
    /// argument count through reflection and caches each lookup per type. Serialization picks the
    /// public and [SerializeField] fields Unity would keep. Cloner copies a GameObject tree, maps
    /// every source object to its copy, and then deep-copies the serialized fields so that
    /// references inside the tree point at the copies.
    /// </summary>
    public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }

    public class Object
    {
        internal string m_Name = "";
        internal bool m_Destroyed;

        public string name
        {
            get { return this is Component c && (object)c.m_GameObject != null ? c.m_GameObject.m_Name : m_Name; }
            set { if (this is Component c && (object)c.m_GameObject != null) c.m_GameObject.m_Name = value; else m_Name = value; }
        }

        static bool IsNull(Object o) { return (object)o == null || o.m_Destroyed; }

        // A destroyed object compares equal to null and converts to false.
        public static bool operator ==(Object x, Object y)
        {
            bool xNull = IsNull(x), yNull = IsNull(y);
            return xNull || yNull ? xNull && yNull : ReferenceEquals(x, y);
        }
        public static bool operator !=(Object x, Object y) { return !(x == y); }
        public static implicit operator bool(Object exists) { return !IsNull(exists); }
        public override bool Equals(object other) { return other is Object o ? this == o : other == null && IsNull(this); }
        public override int GetHashCode() { return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this); }
        public override string ToString() { return name + " (" + GetType().FullName + ")"; }

        public static T Instantiate<T>(T original) where T : Object { return (T)Cloner.Clone(original, null); }
        public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)Cloner.Clone(original, parent); }

        /// <summary>Destroys the object at the end of the frame (a GameObject with its children).</summary>
        public static void Destroy(Object obj) { Host.Destroy(obj, false); }
        public static void DestroyImmediate(Object obj) { Host.Destroy(obj, true); }
        public static void DontDestroyOnLoad(Object target) { } // one scene that is never unloaded

        public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }

        /// <summary>The first object of the type on an active scene object (prefab templates are not in the scene).</summary>
        public static Object FindObjectOfType(Type type)
        {
            foreach (GameObject go in Host.SceneObjects())
            {
                if (type.IsInstanceOfType(go)) return go;
                foreach (Component c in go.m_Components)
                    if (type.IsInstanceOfType(c)) return c;
            }
            return null;
        }
    }

    public class Component : Object
    {
        internal GameObject m_GameObject;

        public GameObject gameObject { get { return m_GameObject; } }
        public Transform transform { get { return m_GameObject.m_Transform; } }
        public string tag { get { return m_GameObject.tag; } set { m_GameObject.tag = value; } }

        public T GetComponent<T>() { return m_GameObject.GetComponent<T>(); }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return m_GameObject.GetComponentsInChildren<T>(includeInactive); }
    }

    public class Behaviour : Component
    {
        [SerializeField] bool m_Enabled = true;

        public bool enabled
        {
            get { return m_Enabled; }
            set
            {
                if (m_Enabled == value) return;
                m_Enabled = value;
                if (this is MonoBehaviour b) Host.EnabledChanged(b);
            }
        }

        public bool isActiveAndEnabled { get { return m_Enabled && !m_Destroyed && m_GameObject.activeInHierarchy; } }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool m_Awoken;    // Awake was called
        internal bool m_OnEnabled; // OnEnable was called without OnDisable since
        internal bool m_Started;

        public Coroutine StartCoroutine(IEnumerator routine) { return Host.StartCoroutine(this, routine, null); }
        public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null); }

        /// <summary>Starts the IEnumerator method of that name (with its one argument), so StopCoroutine(name) can stop it.</summary>
        public Coroutine StartCoroutine(string methodName, object value)
        {
            MethodInfo m = Messages.Find(GetType(), methodName, value == null ? 0 : 1) ?? Messages.Find(GetType(), methodName, value == null ? 1 : 0);
            if (m == null || !typeof(IEnumerator).IsAssignableFrom(m.ReturnType))
            {
                Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
                return null;
            }
            // On an inactive object Host.StartCoroutine only logs, so the method is not called.
            IEnumerator routine = m_GameObject.activeInHierarchy ? (IEnumerator)m.Invoke(this, m.GetParameters().Length == 1 ? new[] { value } : null) : null;
            return Host.StartCoroutine(this, routine, methodName);
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null && routine.m_Owner == this) routine.m_Done = true;
        }
        public void StopCoroutine(string methodName) { Host.StopCoroutines(this, methodName); }

        /// <summary>Calls the method of that name after time seconds of scaled time.</summary>
        public void Invoke(string methodName, float time)
        {
            Host.invokes.Add(new Host.Invocation { owner = this, method = methodName, at = Time.timeAsDouble + time, frame = Time.frameCount });
        }
    }

    public class ScriptableObject : Object
    {
        /// <summary>
        /// Unity's CreateInstance also calls Awake and OnEnable on the new instance, and returns
        /// null with a warning for a type not derived from ScriptableObject; this stub only runs
        /// the constructor, and a wrong type throws at the cast.
        /// </summary>
        public static ScriptableObject CreateInstance(Type type) { return (ScriptableObject)Activator.CreateInstance(type, true); }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_Components = new List<Component>();
        internal Transform m_Transform;
        internal bool m_Active = true;
        internal bool m_InScene; // false for a prefab template
        internal string m_Tag = "Untagged";

        /// <summary>A new active object at the root of the scene.</summary>
        public GameObject(string name) : this(name, true, typeof(Transform))
        {
            Host.roots.Add(m_Transform);
        }

        internal GameObject(string name, bool inScene, Type transformType)
        {
            m_Name = name;
            m_InScene = inScene;
            m_Transform = (Transform)AddRaw(transformType);
        }

        public Transform transform { get { return m_Transform; } }
        /// <summary>
        /// The setter accepts any string here, while Unity throws when the tag is not defined in
        /// the project's tag list.
        /// </summary>
        public string tag { get { return m_Tag; } set { m_Tag = value; } }

        public bool activeSelf { get { return m_Active; } }
        public bool activeInHierarchy
        {
            get { return m_Active && ((object)m_Transform.m_Parent == null || m_Transform.m_Parent.m_GameObject.activeInHierarchy); }
        }

        /// <summary>Activating sends Awake (first time) and OnEnable down the hierarchy; deactivating OnDisable and stops coroutines.</summary>
        public void SetActive(bool value)
        {
            if (m_Active == value) return;
            bool was = activeInHierarchy;
            m_Active = value;
            Host.ActivationChanged(this, was);
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type componentType)
        {
            if (componentType == typeof(RectTransform) && !(m_Transform is RectTransform)) return SwapToRectTransform();
            if (typeof(Transform).IsAssignableFrom(componentType))
                return componentType.IsInstanceOfType(m_Transform) ? m_Transform : null;
            Component c = AddRaw(componentType);
            if (c is MonoBehaviour b && m_InScene && activeInHierarchy) Host.Wake(b);
            return c;
        }

        /// <summary>A RectTransform takes the Transform's place (values, parent, sibling index, children).</summary>
        RectTransform SwapToRectTransform()
        {
            Transform old = m_Transform;
            var rt = (RectTransform)Activator.CreateInstance(typeof(RectTransform), true);
            rt.m_GameObject = this;
            rt.localPosition = old.localPosition;
            rt.localScale = old.localScale;
            rt.m_Parent = old.m_Parent;
            List<Transform> siblings = old.Siblings;
            if (siblings != null) siblings[siblings.IndexOf(old)] = rt;
            foreach (Transform child in old.m_Children)
            {
                child.m_Parent = rt;
                rt.m_Children.Add(child);
            }
            m_Components[m_Components.IndexOf(old)] = rt;
            m_Transform = rt;
            old.m_Destroyed = true;
            return rt;
        }

        internal Component AddRaw(Type type)
        {
            Component c = (Component)Activator.CreateInstance(type, true);
            c.m_GameObject = this;
            m_Components.Add(c);
            return c;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in m_Components)
                if (c is T t) return t;
            return default(T);
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in m_Components)
                if (type.IsInstanceOfType(c)) return c;
            return null;
        }

        public T[] GetComponents<T>()
        {
            var list = new List<T>();
            foreach (Component c in m_Components)
                if (c is T t) list.Add(t);
            return list.ToArray();
        }

        /// <summary>This object's and its descendants' components, in hierarchy order; inactive objects are left out unless asked.</summary>
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            if (includeInactive || activeInHierarchy) Collect(this, includeInactive, list);
            return list.ToArray();
        }

        static void Collect<T>(GameObject go, bool includeInactive, List<T> list)
        {
            foreach (Component c in go.m_Components)
                if (c is T t) list.Add(t);
            foreach (Transform child in go.m_Transform.m_Children)
                if (includeInactive || child.m_GameObject.m_Active) Collect(child.m_GameObject, includeInactive, list);
        }

        /// <summary>Calls the method of that name on every MonoBehaviour of this (active) object.</summary>
        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            if (!activeInHierarchy) return;
            bool received = false;
            foreach (Component c in m_Components.ToArray())
                if (c is MonoBehaviour b && !b.m_Destroyed) received |= Messages.Send(b, methodName, value, true);
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }
        public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }

        /// <summary>The first active scene object of that name.</summary>
        public static GameObject Find(string name)
        {
            // Only exact names match in this stub; Unity also treats a name that contains '/' as a
            // path down the hierarchy.
            foreach (GameObject go in Host.SceneObjects())
                if (go.m_Name == name) return go;
            return null;
        }
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }

    /// <summary>A running coroutine: the handle StartCoroutine returns.</summary>
    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour m_Owner;
        internal IEnumerator m_Routine;
        internal string m_Name;      // set when started by name
        internal bool m_Done;
        internal int m_Frame;        // frame of the last step: it resumes in a later frame
        internal double m_WaitUntil; // WaitForSeconds: scaled time to resume at
        internal Coroutine m_Inner;  // nested coroutine it waits for
        internal Coroutine m_Waiter; // coroutine waiting for this one
    }

    /// <summary>Finds and calls messages (Awake, Update, SendMessage targets...) by name, public or private, cached per type.</summary>
    internal static class Messages
    {
        static readonly Dictionary<(Type, string, int), MethodInfo> s_Cache = new Dictionary<(Type, string, int), MethodInfo>();

        internal static MethodInfo Find(Type type, string name, int argCount)
        {
            if (s_Cache.TryGetValue((type, name, argCount), out MethodInfo m)) return m;
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && m == null; t = t.BaseType)
                foreach (MethodInfo mi in t.GetMethods(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                    if (mi.Name == name && !mi.ContainsGenericParameters && mi.GetParameters().Length == argCount) { m = mi; break; }
            s_Cache[(type, name, argCount)] = m;
            return m;
        }

        /// <summary>Calls m; an exception is logged, as Unity does, and null returned.</summary>
        internal static object Call(MonoBehaviour b, MethodInfo m, object[] args)
        {
            try { return m.Invoke(b, args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
            catch (ArgumentException e) { Debug.LogException(e); }
            return null;
        }

        internal static object Call(MonoBehaviour b, string name)
        {
            MethodInfo m = Find(b.GetType(), name, 0);
            return m == null ? null : Call(b, m, null);
        }

        /// <summary>Calls name(arg) or, failing that, name(); false when b has neither.</summary>
        internal static bool Send(MonoBehaviour b, string name, object arg, bool hasArg)
        {
            MethodInfo m = hasArg ? Find(b.GetType(), name, 1) : null;
            if (m != null) { Call(b, m, new[] { arg }); return true; }
            m = Find(b.GetType(), name, 0);
            if (m == null) return false;
            Call(b, m, null);
            return true;
        }
    }

    /// <summary>Unity's serialization rules: which fields a component keeps, and their deep copy for Instantiate.</summary>
    internal static class Serialization
    {
        static readonly Dictionary<Type, FieldInfo[]> s_Fields = new Dictionary<Type, FieldInfo[]>();

        /// <summary>Public and [SerializeField] fields of serializable types, base classes included.</summary>
        internal static FieldInfo[] Fields(Type type)
        {
            if (s_Fields.TryGetValue(type, out FieldInfo[] fields)) return fields;
            var list = new List<FieldInfo>();
            for (Type t = type; t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                    if (!f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute), false) && (f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && IsSerializable(f.FieldType))
                        list.Add(f);
            return s_Fields[type] = list.ToArray();
        }

        internal static bool IsSerializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            Type e = ElementType(t);
            if (e != null) return ElementType(e) == null && IsSerializable(e);
            return IsCustom(t);
        }

        /// <summary>A [Serializable] class or struct of the game, the engine or an SDK.</summary>
        internal static bool IsCustom(Type t)
        {
            return t.IsDefined(typeof(SerializableAttribute), false) && !t.IsAbstract && !t.IsInterface
                && t.Assembly != typeof(object).Assembly && !typeof(Delegate).IsAssignableFrom(t);
        }

        /// <summary>A new [Serializable] value; a class without a parameterless constructor is made without running one, as Unity does.</summary>
        internal static object New(Type t)
        {
            return t.IsValueType || t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(t, true) : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t);
        }

        /// <summary>The element type of T[] or List&lt;T&gt;, else null.</summary>
        internal static Type ElementType(Type t)
        {
            if (t.IsArray) return t.GetArrayRank() == 1 ? t.GetElementType() : null;
            return t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) ? t.GetGenericArguments()[0] : null;
        }

        internal static void CopyFields(object src, object dst, Dictionary<Object, Object> map)
        {
            foreach (FieldInfo f in Fields(src.GetType()))
                f.SetValue(dst, Copy(f.GetValue(src), f.FieldType, map, 0));
        }

        /// <summary>Deep copy of a serialized value; references to objects in map point at their copies.</summary>
        static object Copy(object v, Type t, Dictionary<Object, Object> map, int depth)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || (t.IsValueType && t.Namespace == "UnityEngine")) return v;
            if (typeof(Object).IsAssignableFrom(t))
                return v != null && map.TryGetValue((Object)v, out Object copy) ? copy : v;
            Type e = ElementType(t);
            if (t.IsArray)
            {
                var src = (Array)v;
                Array a = Array.CreateInstance(e, src == null ? 0 : src.Length);
                for (int i = 0; i < a.Length; i++) a.SetValue(Copy(src.GetValue(i), e, map, depth + 1), i);
                return a;
            }
            if (e != null)
            {
                var list = (IList)Activator.CreateInstance(t);
                if (v != null) foreach (object x in (IList)v) list.Add(Copy(x, e, map, depth + 1));
                return list;
            }
            // A [Serializable] class value is never null after deserialization (nesting is cut off, as in Unity).
            if (depth > 7) return null;
            object obj = New(t);
            if (v != null) CopyFields(v, obj, map);
            return obj;
        }
    }

    /// <summary>Instantiate: copies a hierarchy, its components and their serialized fields.</summary>
    internal static class Cloner
    {
        internal static Object Clone(Object original, Transform parent)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            // Only a GameObject or Component has a tree to copy here; for any other Object, such
            // as a ScriptableObject, src is null and the copy throws, while Unity's Instantiate
            // clones any Object.
            GameObject src = original as GameObject ?? (original as Component)?.m_GameObject;
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            var components = new List<Component>();
            GameObject root = CopyTree(src, map, components);
            foreach (Component c in components) Serialization.CopyFields(c, map[c], map);
            root.m_Name = src.m_Name + "(Clone)";
            root.m_Transform.Link(parent);
            if (root.activeInHierarchy) Host.Activate(root);
            return map[original];
        }

        static GameObject CopyTree(GameObject src, Dictionary<Object, Object> map, List<Component> components)
        {
            var go = new GameObject(src.m_Name, true, src.m_Transform.GetType());
            go.m_Tag = src.m_Tag;
            go.m_Active = src.m_Active;
            map[src] = go;
            map[src.m_Transform] = go.m_Transform;
            components.Add(src.m_Transform);
            foreach (Component c in src.m_Components)
            {
                if (c is Transform) continue;
                map[c] = go.AddRaw(c.GetType());
                components.Add(c);
            }
            foreach (Transform child in src.m_Transform.m_Children)
                CopyTree(child.m_GameObject, map, components).m_Transform.Link(go.m_Transform);
            return go;
        }
    }
}
