/*
 * Boots the game with consent and opens a stage round. It then spawns the StageFail window
 * directly and checks three things: the reason text, the single dropped block, and that Home
 * returns to the title and ends the round.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>The stage round's fail popup through the boot scene (its clear popup is in StageTests).</summary>
public class PopupTests
{
    [Fact]
    public void StageFailShowsTheReasonAndTheDroppedBlockAndHomeGoesToTheTitle()
    {
        Game.Start(consented: true);
        TBGamePlay.GamePlayMode = TBGameMode.stage;
        TBGameController.instance.ChangeMainUI(TBWindowType.GamePlay);
        Host.Run(2f);

        // setScore gets the mode, the reason text and a flag; after it the popup shows that reason
        // and exactly one child under Block.
        TBGameController.instance.SpawnUIScreen(TBWindowType.StageFail, true).GetComponent<StageFail>().setScore(TBGameMode.stage, "No space left!", true);
        Host.Run(0.3f);
        Assert.Equal("No space left!", Host.Find("Canvas/StageFail(Clone)/Reason").GetComponent<Text>().text);
        Assert.Equal(1, Host.Find("Canvas/StageFail(Clone)/Block").transform.childCount);
        Assert.True(Host.Tap("Canvas/StageFail(Clone)/HomeButton"));
        // One 1/30 s frame after the tap is enough for the title window to open and for
        // TBGamePlay.instance to be cleared.
        Host.Step(1f / 30f);
        Assert.NotNull(TBGameController.instance.FindWindow(TBWindowType.Title));
        Assert.Null(TBGamePlay.instance);
    }
}
