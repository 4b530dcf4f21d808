/*
 * Loops a Spine title model: idle for 10 seconds, then the action animation once with an optional
 * sound, waiting out its length before returning to idle.
 */
using Spine.Unity;
using System.Collections;
using UnityEngine;

public class TitleModelAnimte : MonoBehaviour
{
    public SkeletonGraphic target;

    Coroutine _Coroutine;

    public SoundManager.SFXName actionSound = SoundManager.SFXName.none;

    void Start()
    {
        StartAnimate();
    }

    public void StartAnimate()
    {
        // Stops any running loop first, so repeated calls never leave two loops driving track 0.
        if (_Coroutine != null)
        {
            StopCoroutine(_Coroutine);
        }

        _Coroutine = StartCoroutine(_animate());
    }

    IEnumerator _animate()
    {
        while (true)
        {
            target.AnimationState.SetAnimation(0, "title_idle", true);
            yield return new WaitForSeconds(10);
            var track = target.AnimationState.SetAnimation(0, "title_action", false);
            if (actionSound != SoundManager.SFXName.none)
            {
                SoundManager.instance.PlayUISound(SoundManager.SoundType.SFX, actionSound.ToString());
            }
            // Waits track.AnimationEnd seconds, the action's length, so idle restarts only after
            // it finishes.
            yield return new WaitForSeconds(track.AnimationEnd);
        }
    }
}
