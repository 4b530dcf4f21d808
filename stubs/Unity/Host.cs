// Stand-in for the Unity engine (the player loop - lifecycle, coroutines, invokes, destruction - and its driver for the host and tests).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine
{
    /// <summary>Drives the engine: frames, application events, input and a text dump of the screen.</summary>
    public static class Host
    {
        internal static readonly List<Transform> roots = new List<Transform>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>(); // awoken, in wake order
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<Invocation> invokes = new List<Invocation>();
        static readonly List<Object> s_ToDestroy = new List<Object>();
        const double Epsilon = 1e-5;
        const float FrameTime = 1f / 30f;

        internal class Invocation
        {
            internal MonoBehaviour owner;
            internal string method;
            internal double at;
            internal int frame;
        }

        /// <summary>A new install: every scene object destroyed at once (no messages), coroutines, invokes and input cleared,
        /// time 0, PlayerPrefs reloaded from prefsPath (or the UNITY_PREFS setting), assets and device settings reloaded.</summary>
        public static void Reset(string prefsPath = null)
        {
            foreach (Transform t in roots) MarkDestroyed(t.m_GameObject);
            roots.Clear();
            behaviours.Clear();
            coroutines.Clear();
            invokes.Clear();
            s_ToDestroy.Clear();
            EventSystem.s_Pointer = null;
            Time.frameCount = 0;
            Time.deltaTime = Time.unscaledDeltaTime = 0f;
            Time.timeAsDouble = 0;
            PlayerPrefs.Load(prefsPath);
            Resources.Clear();
            Application.Init();
        }

        /// <summary>One frame: Start (once, before the first Update), Update, due invokes, coroutines, layout,
        /// then the objects destroyed during the frame.</summary>
        public static void Step(float dt)
        {
            Time.frameCount++;
            Time.unscaledDeltaTime = dt;
            Time.deltaTime = dt;
            Time.timeAsDouble += Time.deltaTime;

            MonoBehaviour[] all = behaviours.ToArray();
            RunStarts(all);
            foreach (MonoBehaviour b in all)
                if (b.m_Started && Live(b)) Messages.Call(b, "Update");
            RunInvokes();
            RunCoroutines();
            Layout();
            while (s_ToDestroy.Count > 0)
            {
                Object[] list = s_ToDestroy.ToArray();
                s_ToDestroy.Clear();
                foreach (Object o in list) DestroyNow(o);
            }
            behaviours.RemoveAll(b => b.m_Destroyed);
        }

        static void RunStarts(MonoBehaviour[] all)
        {
            foreach (MonoBehaviour b in all)
            {
                if (b.m_Started || !Live(b)) continue;
                b.m_Started = true;
                if (Messages.Call(b, "Start") is IEnumerator routine) b.StartCoroutine(routine);
            }
        }

        /// <summary>Frames of dt until seconds have passed.</summary>
        public static void Run(float seconds, float dt = FrameTime)
        {
            int frames = (int)Math.Ceiling(seconds / dt - 1e-4);
            for (int i = 0; i < frames; i++) Step(dt);
        }

        public static void Pause(bool paused) { Broadcast("OnApplicationPause", paused); }
        public static void Focus(bool focused) { Broadcast("OnApplicationFocus", focused); }

        /// <summary>OnApplicationQuit to every live behaviour, then every scene object is destroyed (OnDisable, OnDestroy).</summary>
        public static void Quit()
        {
            Broadcast("OnApplicationQuit", null);
            foreach (Transform t in roots.ToArray()) DestroyNow(t.m_GameObject);
        }

        static void Broadcast(string message, object arg)
        {
            foreach (MonoBehaviour b in behaviours.ToArray())
            {
                if (b.m_Destroyed) continue;
                var m = Messages.Find(b.GetType(), message, arg == null ? 0 : 1);
                if (m != null) Messages.Call(b, m, arg == null ? null : new[] { arg });
            }
        }

        /// <summary>The active object at a path from a scene root, e.g. "Canvas/Title(Clone)/Play".</summary>
        public static GameObject Find(string path)
        {
            string[] names = path.Split('/');
            foreach (Transform root in roots)
            {
                if (!root.m_GameObject.m_Active || root.m_GameObject.m_Name != names[0]) continue;
                Transform t = FindPath(root, names, 1, true);
                if ((object)t != null) return t.m_GameObject;
            }
            return null;
        }

        /// <summary>Pointer down, up and click at the centre of the object's screen rect; false (and nothing sent) when
        /// the object is missing or something else is on top there. As input reaches the scene in a frame's Update,
        /// the objects not yet started start first.</summary>
        public static bool Tap(string path)
        {
            RunStarts(behaviours.ToArray());
            GameObject go = Find(path);
            if (go == null || !(go.m_Transform is RectTransform rt)) return false;
            Layout();
            Vector2 point = rt.screenRect.center;
            GameObject hit = EventSystem.Raycast(point);
            if (hit == null || !hit.m_Transform.IsChildOf(rt)) return false;
            EventSystem.Down(point);
            EventSystem.Up(point);
            return true;
        }

        /// <summary>Types text into the active, interactable InputField at path.</summary>
        public static bool Type(string path, string text)
        {
            GameObject go = Find(path);
            InputField field = go == null ? null : go.GetComponent<InputField>();
            if (field == null || !field.IsActive() || !field.IsInteractable()) return false;
            field.text = text;
            return true;
        }

        /// <summary>Presses at (x1, y1), moves to (x2, y2) in ten steps with a frame after each, and releases there.</summary>
        public static void Drag(float x1, float y1, float x2, float y2)
        {
            const int steps = 10;
            RunStarts(behaviours.ToArray());
            Layout();
            EventSystem.Down(new Vector2(x1, y1));
            Step(FrameTime);
            for (int i = 1; i <= steps; i++)
            {
                float t = (float)i / steps;
                EventSystem.Move(new Vector2(x1 + (x2 - x1) * t, y1 + (y2 - y1) * t));
                Step(FrameTime);
            }
            EventSystem.Up(new Vector2(x2, y2));
        }

        /// <summary>One line per active object with a Graphic, Button, Toggle or InputField, in draw order:
        /// path [x,y wxh] then e.g. Image(sprite a=1) Text("..." a=1) Button(on|off) Toggle(checked|unchecked) InputField("...").
        /// The rect is the screen rect (origin bottom left); alpha includes the enclosing CanvasGroups. The objects not yet
        /// started start first, as before a frame is drawn.</summary>
        public static string Dump()
        {
            RunStarts(behaviours.ToArray());
            Layout();
            var sb = new StringBuilder();
            foreach (GameObject go in SceneObjects())
            {
                var parts = new StringBuilder();
                foreach (Component c in go.m_Components)
                {
                    if (c is Graphic g && g.enabled) parts.Append(' ').Append(g.Describe());
                    else if (c is Button b) parts.Append(b.IsInteractable() ? " Button(on)" : " Button(off)");
                    else if (c is Toggle t) parts.Append(t.isOn ? " Toggle(checked" : " Toggle(unchecked").Append(t.IsInteractable() ? ")" : " off)");
                    else if (c is InputField f) parts.Append(" InputField(\"").Append(f.text).Append("\")");
                }
                if (parts.Length == 0) continue;
                Rect r = go.m_Transform is RectTransform rt ? rt.screenRect : new Rect(go.m_Transform.position.x, go.m_Transform.position.y, 0, 0);
                sb.Append(PathOf(go.m_Transform)).Append(string.Format(CultureInfo.InvariantCulture, " [{0:0},{1:0} {2:0}x{3:0}]", r.x, r.y, r.width, r.height))
                  .Append(parts).Append('\n');
            }
            return sb.ToString();
        }

        static string PathOf(Transform t)
        {
            return (object)t.m_Parent == null ? t.m_GameObject.m_Name : PathOf(t.m_Parent) + "/" + t.m_GameObject.m_Name;
        }

        // ---- the scene ----

        /// <summary>The active scene objects, depth first in hierarchy (draw) order.</summary>
        internal static List<GameObject> SceneObjects()
        {
            var list = new List<GameObject>();
            foreach (Transform t in roots) Collect(t, list);
            return list;
        }

        static void Collect(Transform t, List<GameObject> list)
        {
            if (!t.m_GameObject.m_Active) return;
            list.Add(t.m_GameObject);
            foreach (Transform child in t.m_Children) Collect(child, list);
        }

        internal static Transform FindPath(Transform t, string[] names, int i, bool activeOnly)
        {
            if (i == names.Length) return t;
            foreach (Transform child in t.m_Children)
            {
                if (child.m_GameObject.m_Name != names[i] || (activeOnly && !child.m_GameObject.m_Active)) continue;
                Transform found = FindPath(child, names, i + 1, activeOnly);
                if ((object)found != null) return found;
            }
            return null;
        }

        static void Layout()
        {
            foreach (GameObject go in SceneObjects())
            {
                GridLayoutGroup grid = go.GetComponent<GridLayoutGroup>();
                if (grid != null && grid.enabled) grid.Layout();
            }
        }

        static bool Live(MonoBehaviour b) { return !b.m_Destroyed && b.enabled && b.m_GameObject.activeInHierarchy; }

        // ---- lifecycle ----

        internal static void ActivationChanged(GameObject go, bool wasActive)
        {
            if (!go.m_InScene || go.m_Destroyed) return;
            bool active = go.activeInHierarchy;
            if (active && !wasActive) Activate(go);
            else if (!active && wasActive) Deactivate(go);
        }

        /// <summary>Awake (first time) and OnEnable for each behaviour, object by object down the hierarchy.</summary>
        internal static void Activate(GameObject go)
        {
            foreach (Component c in go.m_Components.ToArray())
            {
                if (!go.activeInHierarchy || go.m_Destroyed) return;
                if (c is MonoBehaviour b && !b.m_Destroyed) Wake(b);
            }
            foreach (Transform child in go.m_Transform.m_Children.ToArray())
                if (child.m_GameObject.m_Active && go.activeInHierarchy) Activate(child.m_GameObject);
        }

        internal static void Wake(MonoBehaviour b)
        {
            if (!b.m_Awoken)
            {
                b.m_Awoken = true;
                behaviours.Add(b);
                Messages.Call(b, "Awake");
            }
            if (b.enabled && !b.m_OnEnabled && !b.m_Destroyed && b.m_GameObject.activeInHierarchy)
            {
                b.m_OnEnabled = true;
                Messages.Call(b, "OnEnable");
            }
        }

        /// <summary>OnDisable for each enabled behaviour down the hierarchy; their coroutines stop.</summary>
        internal static void Deactivate(GameObject go)
        {
            foreach (Component c in go.m_Components.ToArray())
            {
                if (!(c is MonoBehaviour b)) continue;
                StopCoroutines(b, null);
                if (b.m_OnEnabled)
                {
                    b.m_OnEnabled = false;
                    Messages.Call(b, "OnDisable");
                }
            }
            foreach (Transform child in go.m_Transform.m_Children.ToArray())
                if (child.m_GameObject.m_Active) Deactivate(child.m_GameObject);
        }

        internal static void EnabledChanged(MonoBehaviour b)
        {
            if (!b.m_GameObject.m_InScene || b.m_Destroyed || !b.m_Awoken || !b.m_GameObject.activeInHierarchy) return;
            if (b.enabled && !b.m_OnEnabled)
            {
                b.m_OnEnabled = true;
                Messages.Call(b, "OnEnable");
            }
            else if (!b.enabled && b.m_OnEnabled)
            {
                b.m_OnEnabled = false;
                Messages.Call(b, "OnDisable");
            }
        }

        internal static void Destroy(Object obj, bool immediate)
        {
            if (obj == null) return;
            GameObject go = obj as GameObject ?? (obj as Component)?.m_GameObject;
            if ((object)go != null && !go.m_InScene)
            {
                Debug.LogError("Destroying assets is not permitted to avoid data loss: " + obj.name);
                return;
            }
            if (obj is Transform)
            {
                Debug.LogError("Can't destroy Transform component of '" + obj.name + "'.");
                return;
            }
            if (immediate) DestroyNow(obj);
            else if (!s_ToDestroy.Contains(obj)) s_ToDestroy.Add(obj);
        }

        /// <summary>OnDisable (if enabled and active), OnDestroy for the whole hierarchy, then it leaves its parent.</summary>
        static void DestroyNow(Object obj)
        {
            if (obj.m_Destroyed) return;
            if (obj is GameObject go)
            {
                if (go.activeInHierarchy) Deactivate(go);
                SendDestroy(go);
                go.m_Transform.Unlink();
                MarkDestroyed(go);
            }
            else if (obj is Component c)
            {
                if (c is MonoBehaviour b)
                {
                    StopCoroutines(b, null);
                    if (b.m_OnEnabled)
                    {
                        b.m_OnEnabled = false;
                        Messages.Call(b, "OnDisable");
                    }
                    if (b.m_Awoken) Messages.Call(b, "OnDestroy");
                }
                c.m_GameObject.m_Components.Remove(c);
                c.m_Destroyed = true;
            }
            else obj.m_Destroyed = true;
        }

        static void SendDestroy(GameObject go)
        {
            foreach (Component c in go.m_Components.ToArray())
            {
                if (!(c is MonoBehaviour b) || !b.m_Awoken || b.m_Destroyed) continue;
                StopCoroutines(b, null);
                Messages.Call(b, "OnDestroy");
            }
            foreach (Transform child in go.m_Transform.m_Children.ToArray()) SendDestroy(child.m_GameObject);
        }

        static void MarkDestroyed(GameObject go)
        {
            go.m_Destroyed = true;
            foreach (Component c in go.m_Components) c.m_Destroyed = true;
            foreach (Transform child in go.m_Transform.m_Children) MarkDestroyed(child.m_GameObject);
        }

        // ---- invokes and coroutines ----

        static void RunInvokes()
        {
            double now = Time.timeAsDouble + Epsilon;
            foreach (Invocation i in invokes.Where(i => i.frame < Time.frameCount && i.at <= now).OrderBy(i => i.at).ToList())
            {
                if (!invokes.Remove(i) || i.owner.m_Destroyed) continue;
                if (!Messages.Send(i.owner, i.method, null, false))
                    Debug.LogError("Trying to Invoke method: " + i.owner.GetType().Name + "." + i.method + " couldn't be called.");
            }
        }

        /// <summary>Starts a coroutine on an active object and runs it to its first yield.</summary>
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string name)
        {
            if (owner.m_Destroyed || !owner.m_GameObject.m_InScene || !owner.m_GameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            if (routine == null) throw new NullReferenceException("routine is null");
            var c = new Coroutine { m_Owner = owner, m_Routine = routine, m_Name = name };
            coroutines.Add(c);
            Advance(c);
            return c;
        }

        internal static void StopCoroutines(MonoBehaviour owner, string name)
        {
            foreach (Coroutine c in coroutines)
                if (c.m_Owner == owner && (name == null || c.m_Name == name)) c.m_Done = true;
        }

        /// <summary>Resumes each coroutine whose wait is over: yield null after one frame, WaitForSeconds after that much scaled
        /// time, a nested coroutine when it has finished.</summary>
        static void RunCoroutines()
        {
            foreach (Coroutine c in coroutines.ToArray())
            {
                if (c.m_Owner.m_Destroyed) c.m_Done = true;
                if (c.m_Done || (c.m_Inner != null && !c.m_Inner.m_Done) || c.m_Frame >= Time.frameCount) continue;
                if (c.m_WaitUntil > Time.timeAsDouble + Epsilon) continue;
                Advance(c);
            }
            coroutines.RemoveAll(c => c.m_Done);
        }

        static void Advance(Coroutine c)
        {
            bool more;
            try { more = c.m_Routine.MoveNext(); }
            catch (Exception e) { Debug.LogException(e); more = false; }
            if (c.m_Done) return;
            if (!more)
            {
                c.m_Done = true;
                Coroutine waiter = c.m_Waiter;
                if (waiter != null && !waiter.m_Done && waiter.m_Inner == c)
                {
                    waiter.m_Inner = null;
                    Advance(waiter);
                }
                return;
            }
            object yielded = c.m_Routine.Current;
            c.m_Frame = Time.frameCount;
            c.m_WaitUntil = 0;
            c.m_Inner = null;
            if (yielded is WaitForSeconds wait) c.m_WaitUntil = Time.timeAsDouble + wait.m_Seconds;
            Coroutine inner = yielded is IEnumerator nested ? StartCoroutine(c.m_Owner, nested, null) : yielded as Coroutine;
            if (inner != null && !inner.m_Done)
            {
                c.m_Inner = inner;
                inner.m_Waiter = c;
            }
        }
    }
}
