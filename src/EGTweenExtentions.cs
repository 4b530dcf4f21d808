using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// GameObject forms of the EGTween calls, and the open and close animations of windows.
/// </summary>
public static class EGTweenExtentions
{
    /// <summary>
    /// Windows set up with Init are kept for reuse: OnWindowRemove hides them instead of leaving
    /// them to be destroyed.
    /// </summary>
    static HashSet<GameObject> s_keptWindows = new HashSet<GameObject>();

    /// <summary>
    /// Sets the target up as a reusable window and clears tweens left on it, so an open animation
    /// started next is not undone by an earlier close.
    /// </summary>
    public static void Init(GameObject target)
    {
        EGTween.Stop(target);
        s_keptWindows.Add(target);
    }

    public static void MoveTo(this GameObject target, Hashtable args)
    {
        EGTween.Launch(target, args, EGTween.TweenType.Move, null);
    }

    /// <summary>
    /// Moves the local position to position over time seconds.
    /// </summary>
    public static void MoveTo(this GameObject target, Vector3 position, float time)
    {
        EGTween.Launch(target, EGTween.Hash("position", position, "time", time, "islocal", true), EGTween.TweenType.Move, null);
    }

    public static void MoveFrom(this GameObject target, Hashtable args)
    {
        EGTween.Launch(target, args, EGTween.TweenType.MoveFrom, null);
    }

    /// <summary>
    /// Counts from "from" to "to" and sends each value to the "onupdate" method of
    /// "onupdatetarget".
    /// </summary>
    public static void ValueTo(GameObject target, Hashtable args)
    {
        EGTween.Launch(target, args, EGTween.TweenType.Value, null);
    }

    /// <summary>
    /// Open animation: the window grows from 80% to its scale in 0.2 s of real time, then gets the
    /// open-end messages its scripts wait for: AddTranstionEnd (open sound), PlayAnimation
    /// (GameOverPopup's count-up) and ShowList (the list popups).
    /// </summary>
    public static void OnWindowLoad(this GameObject window)
    {
        Vector3 scale = window.transform.localScale;
        window.transform.localScale = scale * 0.8f;

        EGTween.Launch(window, EGTween.Hash("x", scale.x, "y", scale.y, "time", 0.2f, "easeType", EGTween.EaseType.easeOutBack, "ignoretimescale", true), EGTween.TweenType.Scale, () =>
        {
            window.SendMessage("AddTranstionEnd", SendMessageOptions.DontRequireReceiver);
            window.SendMessage("PlayAnimation", SendMessageOptions.DontRequireReceiver);
            window.SendMessage("ShowList", SendMessageOptions.DontRequireReceiver);
        });
    }

    /// <summary>
    /// Returns true when it hides the window itself: a window set up with Init shrinks away and is
    /// deactivated, keeping its scale for the next open. Any other window is left as it is and
    /// false tells the caller to destroy it.
    /// </summary>
    public static bool OnWindowRemove(this GameObject window)
    {
        if (!s_keptWindows.Contains(window))
        {
            return false;
        }

        if (window.activeSelf)
        {
            Vector3 scale = window.transform.localScale;

            EGTween.Launch(window, EGTween.Hash("x", 0, "y", 0, "time", 0.15f, "easeType", EGTween.EaseType.easeInBack, "ignoretimescale", true), EGTween.TweenType.Scale, () =>
            {
                window.SetActive(false);
                window.transform.localScale = scale;
            });
        }

        return true;
    }
}
