/*
 * Checks that CatModelLoader, once another cat is selected, puts that cat's skeleton data on the
 * SkeletonGraphic. Track 0 keeps its current non-looping clip, with the queued looping clip still
 * after it.
 */
using Spine.Unity;
using UnityEngine;
using Xunit;

/// <summary>The game's own SDK callers against the stand-ins: Spine.</summary>
public class SdkTests
{
    [Fact]
    public void CatModelLoaderSwapsSkeletonKeepingClipAndQueuedNext()
    {
        Game.NewInstall();
        CatTable.LoadTable();
        var go = new GameObject("Cat");
        var cat = go.AddComponent<SkeletonGraphic>();
        cat.AnimationState.SetAnimation(0, "ingame_action", false);
        cat.AnimationState.AddAnimation(0, "ingame_idle", true, 0f);
        var loader = go.AddComponent<CatModelLoader>();
        loader.target = cat;
        loader.isSelectModel = true;
        // The 0.1 s step lets the loader run its start-up before the selection changes.
        Host.Step(0.1f);

        CatTable.SelectCat(CatTable.catDatas[2]);

        Assert.Same(CatTable.catDatas[2].skeletonData, cat.skeletonDataAsset);
        var current = cat.AnimationState.GetCurrent(0);
        Assert.Equal("ingame_action", current.Animation.Name);
        Assert.False(current.Loop);
        Assert.Equal("ingame_idle", current.Next.Animation.Name);
        Assert.True(current.Next.Loop);
    }
}
