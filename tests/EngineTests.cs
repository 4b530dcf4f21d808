/*
 * Builds bare UI objects carrying the game's animated components and advances them frame by frame
 * through Host. Each test checks what a component shows partway through and after it settles: the
 * loading overlay, a counting number label, the combo message, a shake, a wrapping cloud and a
 * pulsing block. Make adds a RectTransform before the component, so the component finds one when
 * it is added. RunUntil steps until a condition holds and fails the test past a time limit.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>The game's own animated components, run by the engine stand-in's frame loop.</summary>
public class EngineTests
{
    /// <summary>
    /// One step at 30 frames per second, shared by RunUntil and the single Host.Step calls.
    /// </summary>
    const float Frame = 1f / 30f;

    static T Make<T>(string name, Transform parent = null) where T : Component
    {
        var go = new GameObject(name);
        go.AddComponent<RectTransform>();
        // Passing false keeps the child's local position and size instead of preserving its world
        // placement.
        if (parent != null) go.transform.SetParent(parent, false);
        return go.AddComponent<T>();
    }

    static void RunUntil(Func<bool> done, float maxSeconds = 3f)
    {
        // The condition is checked before each step, so a condition already met takes no frames.
        // The 3 s default allows about 90 steps.
        for (float t = 0; !done(); t += Frame)
        {
            Assert.True(t < maxSeconds, "timed out");
            Host.Step(Frame);
        }
    }

    [Fact]
    public void LoadingShowsItsPrefabWhileAnyKeyIsOnThenScalesOutAndGoes()
    {
        Game.NewInstall();
        // Two keys hold the overlay. It stays enabled until both are disabled.
        Loading.Enable("net");
        Loading.Enable("save");
        Assert.True(Loading.isEnable);
        Assert.Contains("Loading(Clone)/Panel", Host.Dump());

        Loading.Disable("net");
        Assert.True(Loading.isEnable);
        Loading.Disable("save");
        Assert.False(Loading.isEnable);

        // At 0.1 s the panel is partway through scaling out. By 0.3 s both the instance and its
        // object are gone.
        Host.Step(0.1f);
        Assert.InRange(Loading.Instance.loadingPanel.localScale.x, 0.01f, 0.99f);
        Host.Run(0.2f);
        Assert.True(Loading.Instance == null);
        Assert.Null(Host.Find("Loading(Clone)"));
    }

    [Fact]
    public void NumberLabelCountsUpToTheNewValueOverPointSevenSeconds()
    {
        Game.NewInstall();
        var label = Make<NumberLabel>("Score");
        label.text = label.gameObject.AddComponent<Text>();
        // Counting 0 to 100 over 0.7 s puts the label near 50 at 0.35 s, hence the 30 to 70
        // window.
        label.SetValue(100);

        Host.Run(0.35f);
        Assert.InRange(int.Parse(label.text.text), 30, 70);
        // isChange stays true while counting and turns false once the target is shown.
        Assert.True(label.isChange);

        Host.Run(0.4f);
        Assert.Equal("100", label.text.text);
        Assert.False(label.isChange);

        // Hidden mid-count, shown again and given the same target, it counts on to it.
        label.SetValue(200);
        Host.Run(0.35f);
        label.gameObject.SetActive(false);
        label.gameObject.SetActive(true);
        label.SetValue(200);
        Host.Run(0.75f);
        Assert.Equal("200", label.text.text);
    }

    [Fact]
    public void ComboMessageFadesInWaitsFadesOutAndHidesAndASecondComboOnlyPulsesTheNumber()
    {
        Game.NewInstall();
        var combo = Make<TBComboMessage>("Combo");
        combo.img_combo = combo.gameObject.AddComponent<Image>();
        combo.txt_number = Make<Text>("Number", combo.transform);
        combo.txt_dummyNumer = Make<Text>("Dummy", combo.transform);
        // Starts inactive, so ShowMessage must activate the object itself.
        combo.gameObject.SetActive(false);

        combo.ShowMessage(3);
        Assert.True(combo.gameObject.activeSelf);
        Assert.Equal(TBComboMessage.AnimStep.fadeIn, combo.currentAnimStep);
        RunUntil(() => combo.currentAnimStep == TBComboMessage.AnimStep.waiting);
        Assert.Equal(1f, combo.img_combo.color.a);
        Assert.Equal(Vector3.one, combo.transform.localScale);

        // A second combo during the wait skips the fade and only scales the number. The image
        // therefore stays fully opaque.
        combo.ShowMessage(4);
        Assert.Equal(TBComboMessage.AnimStep.txtScaleAnim, combo.currentAnimStep);
        Assert.Equal("4", combo.txt_number.text);
        Host.Step(Frame);
        Assert.True(combo.txt_number.transform.localScale.x > 1f);
        Assert.Equal(1f, combo.img_combo.color.a);

        RunUntil(() => combo.currentAnimStep == TBComboMessage.AnimStep.fadeOut);
        RunUntil(() => !combo.gameObject.activeSelf);
        Assert.Equal(0f, combo.img_combo.color.a);
    }

    [Fact]
    public void ShakeObjectReturnsToItsStartPosition()
    {
        Game.NewInstall();
        var shake = Make<ShakeObject>("Shake");
        var start = new Vector3(10, 20, 0);
        shake.transform.localPosition = start;
        // One frame runs before the shake, and the position must come back to exactly this start
        // once the shake ends.
        Host.Step(Frame);

        shake.shakeWithDuration(0.5f);
        Host.Run(0.2f);
        Assert.NotEqual(start, shake.transform.localPosition);
        // Partway through the shake, x stays within shakeRange of the start.
        Assert.InRange(shake.transform.localPosition.x, start.x - shake.shakeRange, start.x + shake.shakeRange);

        Host.Run(0.5f);
        Assert.Equal(start, shake.transform.localPosition);
    }

    [Fact]
    public void CloudWrapsToTheLeftCarryingItsOvershoot()
    {
        Game.NewInstall();
        var cloud = Make<CloudObject>("Cloud");
        cloud.speed = 600;
        cloud.transform.localPosition = new Vector3(2190, 50, 0);

        // At 600 per second, one frame of 1/30 s moves 20. From 2190 the cloud lands at -1090, and
        // the next frame moves it by 20 to -1070. y is untouched.
        Host.Step(Frame);
        Assert.Equal(-1090f, cloud.cachedRectTransform.anchoredPosition3D.x, 2);
        Assert.Equal(50f, cloud.cachedRectTransform.anchoredPosition3D.y);
        Host.Step(Frame);
        Assert.Equal(-1070f, cloud.cachedRectTransform.anchoredPosition3D.x, 2);
    }

    [Fact]
    public void BlockSelectPulseStopsWhenAnotherStatusIsSet()
    {
        Game.NewInstall();
        var block = Make<TBBlock>("Block");
        block.block = Make<Image>("Tile", block.transform);

        // Select starts an alpha pulse. Setting Filled must stop it and leave alpha at 1.
        block.SetBlockStatus(TBBlockStatus.Select);
        Host.Run(0.25f);
        Assert.InRange(block.block.color.a, 0.01f, 0.99f);

        block.SetBlockStatus(TBBlockStatus.Filled);
        Host.Run(0.5f);
        Assert.Equal(1f, block.block.color.a);
    }
}
