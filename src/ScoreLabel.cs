/*
 * Number label that loops the leaf's "action" animation on track 0 while playing and switches it
 * to a looping "idle" on stop.
 */
using UnityEngine;
using Spine.Unity;

public class ScoreLabel : NumberLabel
{
    public SkeletonGraphic leafObj;

    public override void Play(float animationTime = 0.7F)
    {
        leafObj.AnimationState.SetAnimation(0, "action", true);

        base.Play(animationTime);
    }

    public override void Stop()
    {
        leafObj.AnimationState.SetAnimation(0, "idle", true);

        base.Stop();
    }
}
