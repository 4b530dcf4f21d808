// Stand-in for the Unity engine (UnityEvent with persistent calls from prefabs and runtime listeners).
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine.Events
{
    public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);

    /// <summary>
    /// There is no Object mode here, unlike Unity's enum, so a prefab call that passes an object
    /// argument cannot be expressed.
    /// </summary>
    public enum PersistentListenerMode { EventDefined = 0, Void = 1, Int = 3, Float = 4, String = 5, Bool = 6 }

    /// <summary>A call wired in a prefab: a public method of the target, with a fixed argument or the event's own.</summary>
    [Serializable]
    internal class PersistentCall
    {
        [SerializeField] internal Object m_Target;
        [SerializeField] internal string m_MethodName;
        [SerializeField] internal PersistentListenerMode m_Mode;
        [SerializeField] internal int m_IntArgument;
        [SerializeField] internal float m_FloatArgument;
        [SerializeField] internal string m_StringArgument;
        [SerializeField] internal bool m_BoolArgument;

        internal void Invoke(object[] eventArgs)
        {
            if (m_Target == null) return;
            object[] args;
            switch (m_Mode)
            {
                case PersistentListenerMode.Int: args = new object[] { m_IntArgument }; break;
                case PersistentListenerMode.Float: args = new object[] { m_FloatArgument }; break;
                case PersistentListenerMode.String: args = new object[] { m_StringArgument }; break;
                case PersistentListenerMode.Bool: args = new object[] { m_BoolArgument }; break;
                case PersistentListenerMode.Void: args = new object[0]; break;
                default: args = eventArgs; break;
            }
            MethodInfo m = Find(m_Target.GetType(), m_MethodName, args);
            if (m == null && m_Mode == PersistentListenerMode.EventDefined) m = Find(m_Target.GetType(), m_MethodName, args = new object[0]);
            if (m == null)
            {
                Debug.LogError("Persistent call " + m_Target.GetType().Name + "." + m_MethodName + " has no matching public method");
                return;
            }
            try { m.Invoke(m_Target, args); }
            catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
        }

        internal static MethodInfo Find(Type type, string name, object[] args)
        {
            foreach (MethodInfo m in type.GetMethods(BindingFlags.Instance | BindingFlags.Public))
            {
                ParameterInfo[] ps = m.GetParameters();
                if (m.Name != name || ps.Length != args.Length || m.ContainsGenericParameters) continue;
                bool fits = true;
                for (int i = 0; i < ps.Length; i++)
                    fits &= args[i] == null ? !ps[i].ParameterType.IsValueType : ps[i].ParameterType.IsInstanceOfType(args[i]);
                if (fits) return m;
            }
            return null;
        }
    }

    [Serializable]
    public abstract class UnityEventBase
    {
        [SerializeField] internal List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();
        internal readonly List<Delegate> m_Listeners = new List<Delegate>();

        /// <summary>Persistent calls first, then the runtime listeners.</summary>
        internal Delegate[] InvokePersistent(params object[] args)
        {
            foreach (PersistentCall call in m_PersistentCalls.ToArray()) call.Invoke(args);
            return m_Listeners.ToArray();
        }
    }

    /// <summary>
    /// UnityEvent and UnityEvent&lt;T0&gt; have no AddListener here, unlike Unity, so only their
    /// persistent calls ever run.
    /// </summary>
    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void Invoke()
        {
            InvokePersistent();
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void Invoke(T0 arg0)
        {
            InvokePersistent(arg0);
        }
    }

    [Serializable]
    public class UnityEvent<T0, T1, T2> : UnityEventBase
    {
        /// <summary>
        /// Only adding is offered; Unity's UnityEvent also has RemoveListener and
        /// RemoveAllListeners.
        /// </summary>
        public void AddListener(UnityAction<T0, T1, T2> call) { m_Listeners.Add(call); }
        public void Invoke(T0 arg0, T1 arg1, T2 arg2)
        {
            foreach (Delegate d in InvokePersistent(arg0, arg1, arg2)) ((UnityAction<T0, T1, T2>)d)(arg0, arg1, arg2);
        }
    }
}
