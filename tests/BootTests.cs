/*
 * Drives the first launch through taps and timed runs. The consent popup keeps the title hidden
 * until its box is ticked, and its link opens one URL. A restart skips the popup and counts a
 * second launch.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>J1: the boot scene as the host builds it, driven by taps.</summary>
public class BootTests
{
    /// <summary>
    /// Every consent control is reached by appending its child name to this prefix.
    /// </summary>
    const string Gdpr = "Canvas/GDPRPopup(Clone)/Panel/";

    [Fact]
    public void FirstLaunchAsksConsentAndOkWorksOnlyOnceTickedThenTheTitleShowsTheStage()
    {
        Game.Start();
        Host.Run(0.5f);
        Assert.Null(Host.Find("Canvas/Title(Clone)"));

        // True here only shows the button was reached. With the box unticked, the popup must stay
        // and the title must not appear.
        Assert.True(Host.Tap(Gdpr + "OkButton"));
        Host.Run(0.5f);
        Assert.NotNull(Host.Find("Canvas/GDPRPopup(Clone)"));
        Assert.Null(Host.Find("Canvas/Title(Clone)"));

        Assert.True(Host.Tap(Gdpr + "LinkButton"));
        Assert.Equal("https://cdn.example/studio/privacy_eu.txt", Assert.Single(Application.openedURLs));
        Host.Run(0.2f);

        Assert.True(Host.Tap(Gdpr + "CheckBox"));
        Assert.True(Host.Tap(Gdpr + "OkButton"));
        Host.Run(0.5f);
        Assert.Null(Host.Find("Canvas/GDPRPopup(Clone)"));
        Assert.Equal("Stage 1", Host.Find("Canvas/Title(Clone)/StageButton/StageText").GetComponent<Text>().text);
        Assert.Contains("Canvas/Title(Clone)/PlayButton [", Host.Dump());

        // Consent is kept across the restart, so the title shows at once and the launch counter
        // reads 2.
        Game.Restart();
        Host.Run(0.5f);
        Assert.Null(Host.Find("Canvas/GDPRPopup(Clone)"));
        Assert.NotNull(Host.Find("Canvas/Title(Clone)"));
        Assert.Equal(2, TBVariable.lounchCount);
    }
}
