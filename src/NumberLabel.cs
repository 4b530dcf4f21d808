/*
 * Text label that shows a number and animates changes to it. SetValue stores a target and, in Auto
 * mode, Play starts a coroutine that moves the shown value linearly from the old value to the
 * target over a given time; SetText jumps straight to a value. Every change is drawn by
 * _SetLabelText as FrontStr, then the value truncated to an int, then BackStr. In Manual mode
 * targets are stored until Play is called.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class NumberLabel : MonoBehaviour {
    public enum PlayMode
    {
        Auto,
        Manual
    }

    /// <summary>
    /// prevValue is where the running change started, currentValue is what is shown, and nextValue
    /// is the target; current and next differ only while a change is pending.
    /// </summary>
    protected double prevValue;
    protected double currentValue;
    protected double nextValue;

    public string FrontStr;
    public string BackStr;

    public PlayMode m_playMode;

    public Text text;

    private Coroutine m_animateCoroutine;

    public double CurrentValue
    {
        get { return currentValue; }
    }

    public double NextValue
    {
        get { return nextValue; }
    }

    public bool isChange
    {
        get { return currentValue != nextValue; }
    }

    /// <summary>
    /// Multiplies the animation clock: a value of 2 finishes a 0.7 s change in 0.35 s.
    /// </summary>
    private float m_prefixPlaySpeed = 1;
    public float PrefixPlaySpeed {
        set
        {
            m_prefixPlaySpeed = value;
        }
    }

    IEnumerator _Animate(float animationTime)
    {
        float animateTimer = 0;
        while (currentValue != nextValue)
        {
            // t is the elapsed fraction, clamped to 1 so the value never overshoots: going from
            // 100 to 200 over 0.7 s, the label shows 150 at 0.35 s.
            double t = animateTimer / animationTime;

            if (t > 1)
            {
                t = 1;
            }

            currentValue = prevValue + (nextValue - prevValue) * t;

            _SetLabelText();
            yield return null;
            // Time advances after the yield, so the first frame always draws the start value.
            animateTimer += Time.deltaTime * m_prefixPlaySpeed;
        }
    }
    public virtual void Play(float animationTime = 0.7f)
    {
        // Coroutines cannot start on an inactive object, so Play and Stop return early in that
        // case.
        if (!gameObject.activeSelf)
        {
            return;
        }
        if (isChange)
        {
            // A running animation is stopped first so that two coroutines never write
            // currentValue.
            Stop();
            m_animateCoroutine = StartCoroutine(_Animate(animationTime));
        }
    }

    public virtual void Stop()
    {
        if (!gameObject.activeSelf)
        {
            return;
        }
        if (m_animateCoroutine != null)
        {
            StopCoroutine(m_animateCoroutine);
        }

        m_animateCoroutine = null;
    }

    void OnDisable()
    {
        // Deactivation halted the coroutine, so its handle goes too and SetValue starts a new one.
        m_animateCoroutine = null;
    }

    /// <summary>
    /// With force set, the text is the bare integer, without FrontStr or BackStr.
    /// </summary>
    public void SetText(double value, bool force = false)
    {
        Stop();
        nextValue = value;
        prevValue = currentValue;
        currentValue = nextValue;

        if (!force)
            _SetLabelText();
        else
            text.text = string.Format("{0}", (int)currentValue);
    }

    public void SetValue(double value, float time = 0.7f)
    {
        // With no animation running, the request is compared with the shown value; during an
        // animation it is compared with the target. Repeating the current target therefore does
        // not restart the animation, while a new target restarts from the value shown now.
        if (m_animateCoroutine == null ? currentValue != value : nextValue != value)
        {
            nextValue = value;
            prevValue = currentValue;

            if (m_playMode == PlayMode.Auto)
            {
                Play(time);
            }
        }
        else
        {
            _SetLabelText();
        }
    }

    public void ResetText()
    {
        Stop();
        prevValue = 0;
        currentValue = 0;
        _SetLabelText();
    }

    protected virtual void _SetLabelText()
    {
        // The cast truncates toward zero, so 149.9 shows as 149.
        text.text = string.Format("{0}{1}{2}", FrontStr, ((int)currentValue).ToString(), BackStr);
    }

}
