using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Small tween engine. Each tween is one EGTween component on its target: it waits its "delay",
/// then moves, scales or counts a value over "time" and removes itself when done. Arguments come
/// in a Hash whose keys are case-insensitive, so "time" and "Time" are the same key.
/// </summary>
public class EGTween : MonoBehaviour
{
    public enum EaseType
    {
        linear,
        easeInBack,
        easeOutBack
    }

    internal enum TweenType
    {
        Move,
        MoveFrom,
        Scale,
        Value
    }

    private TweenType m_type;
    private Hashtable m_args;
    private float m_time;
    private float m_delay;
    private float m_elapsed;
    private bool m_isLocal;
    private bool m_ignoreTimeScale;
    private EaseType m_easeType;
    private Vector3 m_from;
    private Vector3 m_to;
    private bool m_started = false;
    private Action m_onComplete;

    /// <summary>
    /// Pairs of key and value: Hash("x", 600, "time", 0.5f).
    /// </summary>
    public static Hashtable Hash(params object[] args)
    {
        Hashtable res = new Hashtable(StringComparer.OrdinalIgnoreCase);
        for (int i = 0; i + 1 < args.Length; i += 2)
        {
            res[args[i].ToString()] = args[i + 1];
        }
        return res;
    }

    /// <summary>
    /// Scales the local scale to "x" / "y" / "z"; axes not given keep their value.
    /// </summary>
    public static void ScaleTo(GameObject target, Hashtable args)
    {
        Launch(target, args, TweenType.Scale, null);
    }

    /// <summary>
    /// Removes every tween running on the target, leaving it where it is.
    /// </summary>
    public static void Stop(GameObject target)
    {
        foreach (EGTween tween in target.GetComponents<EGTween>())
        {
            tween.enabled = false;
            Destroy(tween);
        }
    }

    internal static void Launch(GameObject target, Hashtable args, TweenType type, Action onComplete)
    {
        EGTween tween = target.AddComponent<EGTween>();
        tween.m_type = type;
        tween.m_args = args;
        tween.m_onComplete = onComplete;
        tween.m_time = args.Contains("time") ? Convert.ToSingle(args["time"]) : 1f;
        tween.m_delay = args.Contains("delay") ? Convert.ToSingle(args["delay"]) : 0f;
        tween.m_isLocal = args.Contains("islocal") && (bool)args["islocal"];
        tween.m_ignoreTimeScale = args.Contains("ignoretimescale") && (bool)args["ignoretimescale"];
        tween.m_easeType = args.Contains("easetype") ? (EaseType)args["easetype"] : EaseType.linear;

        // MoveFrom puts the target at the given place at once and moves it back to where it was.
        if (type == TweenType.MoveFrom)
        {
            tween.m_to = tween.GetPosition();
            tween.m_from = tween.ArgsVector(tween.m_to, "position");
            tween.SetPosition(tween.m_from);
            tween.m_started = true;
        }
    }

    void Update()
    {
        float deltaTime = m_ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;

        if (m_delay > 0f)
        {
            m_delay -= deltaTime;
            return;
        }

        if (!m_started)
        {
            Begin();
        }

        m_elapsed += deltaTime;
        float t = m_time > 0f ? Mathf.Clamp01(m_elapsed / m_time) : 1f;
        Apply(Ease(m_easeType, t));

        if (t >= 1f)
        {
            enabled = false;
            Destroy(this);

            if (m_onComplete != null)
            {
                m_onComplete();
            }
        }
    }

    /// <summary>
    /// Start values are read when the delay is over, so a delayed tween starts from where the
    /// target is then.
    /// </summary>
    private void Begin()
    {
        m_started = true;

        switch (m_type)
        {
            case TweenType.Move:
                m_from = GetPosition();
                m_to = ArgsVector(m_from, "position");
                break;
            case TweenType.Scale:
                m_from = transform.localScale;
                m_to = ArgsVector(m_from, "scale");
                break;
            case TweenType.Value:
                m_from = new Vector3(Convert.ToSingle(m_args["from"]), 0f);
                m_to = new Vector3(Convert.ToSingle(m_args["to"]), 0f);
                break;
        }
    }

    private void Apply(float ease)
    {
        Vector3 value = new Vector3(
            m_from.x + (m_to.x - m_from.x) * ease,
            m_from.y + (m_to.y - m_from.y) * ease,
            m_from.z + (m_to.z - m_from.z) * ease);

        switch (m_type)
        {
            case TweenType.Move:
            case TweenType.MoveFrom:
                SetPosition(value);
                break;
            case TweenType.Scale:
                transform.localScale = value;
                break;
            case TweenType.Value:
                // The value goes by name to "onupdatetarget" (the target itself if not given).
                GameObject receiver = m_args.Contains("onupdatetarget") ? (GameObject)m_args["onupdatetarget"] : gameObject;
                if (receiver != null && m_args.Contains("onupdate"))
                {
                    receiver.SendMessage((string)m_args["onupdate"], value.x, SendMessageOptions.DontRequireReceiver);
                }
                break;
        }
    }

    /// <summary>
    /// The whole vector under vectorKey, or else current with the axes given as "x", "y", "z".
    /// </summary>
    private Vector3 ArgsVector(Vector3 current, string vectorKey)
    {
        if (m_args.Contains(vectorKey))
        {
            return (Vector3)m_args[vectorKey];
        }

        Vector3 res = current;
        if (m_args.Contains("x")) res.x = Convert.ToSingle(m_args["x"]);
        if (m_args.Contains("y")) res.y = Convert.ToSingle(m_args["y"]);
        if (m_args.Contains("z")) res.z = Convert.ToSingle(m_args["z"]);
        return res;
    }

    private Vector3 GetPosition()
    {
        return m_isLocal ? transform.localPosition : transform.position;
    }

    private void SetPosition(Vector3 position)
    {
        if (m_isLocal)
        {
            transform.localPosition = position;
        }
        else
        {
            transform.position = position;
        }
    }

    private static float Ease(EaseType type, float t)
    {
        const float s = 1.70158f;

        switch (type)
        {
            case EaseType.easeInBack:
                return t * t * ((s + 1f) * t - s);
            case EaseType.easeOutBack:
                t -= 1f;
                return t * t * ((s + 1f) * t + s) + 1f;
            default:
                return t;
        }
    }
}
