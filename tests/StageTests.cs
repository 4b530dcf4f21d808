/*
 * Plays stage rounds from the boot scene: goals and moves with a cat equipped, running out of
 * moves, the last stage, pause and store freezing the round, tutorials and help, and the review
 * prompt. Boot starts a consented install at a chosen stage and play count. PlayStage taps Stage
 * and saves forty single red pieces before the round's first frames. Fill then paints the board
 * rows so that one more drop at (7,0) completes them.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>The stage round (J5), pause and the in-round store (J7), tutorials and help (J18) and the review prompt (J19),
/// through the boot scene as a player starts them. Board geometry as in SurvivalTests: cell (r, c) has its centre at
/// (80 + 80c, 736 - 80r); the falling piece lies in the lane around (300, 970).</summary>
public class StageTests
{
    const string Play = "Canvas/GamePlay(Clone)/";
    const string Panel = Play + "StageHolder/StagePanel/";

    /// <summary>A new install past its first launch at that stage; plays: stage rounds already played (the first one
    /// shows the tutorial).</summary>
    static void Boot(int stage = 1, int plays = 1)
    {
        Game.Start(consented: true);
        TBVariable.currentStageID = stage;
        // A play count of 0 makes the round open the stage tutorial first.
        TBVariable.playCount_Stage = plays;
    }

    /// <summary>Title: stage; the round's piece order is saved as single red blocks (pool index 0) before it starts.</summary>
    static void PlayStage()
    {
        Assert.True(Host.Tap("Canvas/Title(Clone)/StageButton"));
        // Saved right after the tap and before any time runs, so the round draws from these
        // singles.
        TBGameDataManager.instance.SaveSuggestedObject(string.Join("/", Enumerable.Repeat(0, 40)));
        Host.Run(2f);
    }

    /// <summary>Fills rows from..7 but cell (7, 0), cycling through the colours.</summary>
    static void Fill(int from, params TBBlockColorName[] colours)
    {
        int i = 0;
        // rowId*8+columnId is 56 only for (7,0), which stays empty for the completing drop;
        // colours cycle by order, so with three colours the k-th cell gets colour k mod 3.
        foreach (TBBlock b in TBBlockManager.instance.BlockList.Where(b => b.blockData.rowId >= from && b.blockData.rowId * 8 + b.blockData.columnId != 56))
            b.SetBlockStatus(colours[i++ % colours.Length], TBBlockStatus.Filled);
    }

    [Fact]
    public void AStageShowsItsGoalsClearedColoursCountDownAndAClearPaysWithTheCatBuffThenNextPlaysTheNextStage()
    {
        Boot(2);
        // Cat 3: gold +5%, moves +3.
        CatTable.AddOwneCat(CatTable.catDatas[3]);
        CatTable.EquipCat(CatTable.catDatas[3]);
        PlayStage();
        // Stage 2 shows 23 moves, the stage's 20 plus the cat's 3, and a goal of 5 yellow.
        Assert.Equal(new[] { "2", "23", "5" }, new[] { Game.Text(Panel + "Level"), Game.Text(Panel + "Moves"), Game.Text(Panel + "Goal0/Count") });
        Assert.Equal("block_yellow", Host.Find(Panel + "Goal0").GetComponent<Image>().sprite.name);
        Assert.Null(Host.Find(Panel + "Goal1"));

        // Row 7: three yellow and four blue blocks, then the red single; only yellow is a goal.
        Fill(7, TBBlockColorName.YELLOW, TBBlockColorName.YELLOW, TBBlockColorName.YELLOW, TBBlockColorName.BLUE, TBBlockColorName.BLUE, TBBlockColorName.BLUE, TBBlockColorName.BLUE);
        // Clearing row 7 takes its 3 yellow off the goal, 5 down to 2, and uses one move.
        Game.DropOn(7, 0, 1f);
        Assert.Equal(new[] { "22", "2" }, new[] { Game.Text(Panel + "Moves"), Game.Text(Panel + "Goal0/Count") });
        Assert.Null(Host.Find("Canvas/StageClear(Clone)"));

        Fill(7, TBBlockColorName.YELLOW);
        Game.DropOn(7, 0, 1f);
        Assert.Equal("2", Game.Text("Canvas/StageClear(Clone)/Stage"));
        // The popup shows 70 gold while the 5% buff pays 73: 70 × 1.05 is 73.5, and 73 is added.
        Assert.Equal("70", Game.Text("Canvas/StageClear(Clone)/RewardGold"));
        Assert.Equal(500 + 73, TBVariable.hasGold);
        Assert.Equal(3, TBVariable.currentStageID);

        Assert.True(Host.Tap("Canvas/StageClear(Clone)/NextButton"));
        Host.Run(2f);
        Assert.Null(Host.Find("Canvas/StageClear(Clone)"));
        // Stage 3 shows 24 moves with the buff and a goal of 5 green.
        Assert.Equal(new[] { "3", "24", "5" }, new[] { Game.Text(Panel + "Level"), Game.Text(Panel + "Moves"), Game.Text(Panel + "Goal0/Count") });
        Assert.Equal("block_green", Host.Find(Panel + "Goal0").GetComponent<Image>().sprite.name);
    }

    [Fact]
    public void TheTutorialsGoToStagePlaysTheStageAndRunningOutOfMovesEndsInStageFailThenRetryPlaysItAgain()
    {
        Boot(1, 0);
        PlayStage();
        Assert.True(Host.Tap("Canvas/TutorialPopup_2(Clone)/NextButton"));
        Host.Run(1f);
        // GoToStage closes the tutorial and starts stage 1, with 20 moves and a goal of 4.
        Assert.True(Host.Tap("Canvas/TutorialPopup_2(Clone)/Page2/GoToStageButton"));
        Host.Run(2f);
        Assert.Null(Host.Find("Canvas/TutorialPopup_2(Clone)"));
        Assert.Equal(new[] { "1", "20", "4" }, new[] { Game.Text(Panel + "Level"), Game.Text(Panel + "Moves"), Game.Text(Panel + "Goal0/Count") });
        // Stage 1 allows 20 moves; 20 singles that fill no line.
        for (int i = 0; i < 20; i++)
        {
            Assert.Null(Host.Find("Canvas/StageFail(Clone)"));
            // Cells i/4, i%4 fill columns 0 to 3 of rows 0 to 4, so no row is ever completed.
            Game.DropOn(i / 4, i % 4, 1f);
        }
        Assert.Equal("Out of moves!", Game.Text("Canvas/StageFail(Clone)/Reason"));
        // A failed stage leaves currentStageID at 1.
        Assert.Equal(1, TBVariable.currentStageID);

        Assert.True(Host.Tap("Canvas/StageFail(Clone)/RetryButton"));
        Host.Run(2f);
        Assert.Equal(new[] { "1", "20", "4" }, new[] { Game.Text(Panel + "Level"), Game.Text(Panel + "Moves"), Game.Text(Panel + "Goal0/Count") });
        // Retry starts stage 1 again on an empty board.
        Assert.DoesNotContain(TBBlockManager.instance.BlockList, b => b.isFilled);
    }

    [Fact]
    public void ClearingTheLastStageGoesHomeWhereTheStageButtonShowsStageComplete()
    {
        Boot(30);
        TBVariable.IsReviewWrite = 1;
        PlayStage();
        Assert.Equal(new[] { "block_green", "block_mint", "block_blue" }, new[] { 0, 1, 2 }.Select(i => Host.Find(Panel + "Goal" + i).GetComponent<Image>().sprite.name));
        Assert.Equal(new[] { "19", "19", "19" }, new[] { 0, 1, 2 }.Select(i => Game.Text(Panel + "Goal" + i + "/Count")));
        // Stage 30: 19 each of green, mint and blue; the whole board is cleared (21 of each).
        Fill(0, TBBlockColorName.GREEN, TBBlockColorName.MINT, TBBlockColorName.BLUE);
        Game.DropOn(7, 0, 1f);
        Assert.Equal("30", Game.Text("Canvas/StageClear(Clone)/Stage"));
        // Stage 30 pays 350 gold; no cat is equipped here.
        Assert.Equal(500 + 350, TBVariable.hasGold);

        Assert.True(Host.Tap("Canvas/StageClear(Clone)/NextButton"));
        Host.Run(1f);
        // Next after the last stage goes home instead of starting a round; the Stage button then
        // reads All stages clear! and opens StageComplete rather than a round.
        Assert.Null(TBGamePlay.instance);
        Assert.Equal("All stages clear!", Game.Text("Canvas/Title(Clone)/StageButton/StageText"));
        Assert.True(Host.Tap("Canvas/Title(Clone)/StageButton"));
        Host.Run(1f);
        Assert.Null(TBGamePlay.instance);
        Assert.True(Host.Tap("Canvas/StageComplete(Clone)/OkButton"));
        Host.Run(1f);
        Assert.Null(Host.Find("Canvas/StageComplete(Clone)"));
    }

    [Fact]
    public void PauseAndTheStoreOverARoundStopTheTimerAndTheFallUntilClosed()
    {
        Game.Start(consented: true);
        TBVariable.playCount_Normal = 1;
        Assert.True(Host.Tap("Canvas/Title(Clone)/PlayButton"));
        Host.Run(3f);
        TBGamePlay round = TBGamePlay.instance;
        foreach (string open in new[] { "Top/PauseButton", "Top/PlusButton" })
        {
            Assert.True(Host.Tap(Play + open));
            Host.Run(0.5f);
            // Both values are read 0.5 s after the popup opens, and 3 more seconds leave them
            // unchanged.
            float timer = round.TimerValue, fall = TBBlockTrayManager.instance.blockDropTimer;
            Host.Run(3f);
            Assert.Equal(timer, round.TimerValue);
            Assert.Equal(fall, TBBlockTrayManager.instance.blockDropTimer);

            Assert.True(Host.Tap(open == "Top/PauseButton" ? "Canvas/PausePopup(Clone)/ResumeButton" : "Canvas/StorePopup(Clone)/Panel/CloseButton"));
            Host.Run(1f);
            // After closing, one second of play moves each value by about 1, with TimerValue
            // counting down and blockDropTimer counting up.
            Assert.InRange(timer - round.TimerValue, 0.9f, 1.1f);
            Assert.InRange(TBBlockTrayManager.instance.blockDropTimer - fall, 0.9f, 1.1f);
        }
    }

    [Fact]
    public void TheFirstSurvivalAndStageRoundsShowTheirTutorialsAndLaterSurvivalRoundsTheHelp()
    {
        Game.Start(consented: true);
        Assert.True(Host.Tap("Canvas/Title(Clone)/PlayButton"));
        Host.Run(1f);
        for (int page = 1; page <= 3; page++)
        {
            // Each page slides to x 0 and the previous one to x 1000; the round's timer stands
            // still while the tutorial is open.
            Assert.Equal(0f, Host.Find("Canvas/TutorialPopup_3(Clone)/Page" + page).transform.localPosition.x);
            if (page > 1) Assert.Equal(1000f, Host.Find("Canvas/TutorialPopup_3(Clone)/Page" + (page - 1)).transform.localPosition.x);
            float timer = TBGamePlay.instance.TimerValue;
            Host.Run(1f);
            Assert.Equal(timer, TBGamePlay.instance.TimerValue);
            Assert.True(Host.Tap("Canvas/TutorialPopup_3(Clone)/NextButton"));
            Host.Run(1f);
        }
        Assert.Null(Host.Find("Canvas/TutorialPopup_3(Clone)"));

        // Restart keeps the install, so Stage now shows its two-page tutorial.
        Game.Restart();
        Assert.True(Host.Tap("Canvas/Title(Clone)/StageButton"));
        Host.Run(1f);
        Assert.True(Host.Tap("Canvas/TutorialPopup_2(Clone)/NextButton"));
        Host.Run(1f);
        Assert.Equal(0f, Host.Find("Canvas/TutorialPopup_2(Clone)/Page2").transform.localPosition.x);
        Assert.True(Host.Tap("Canvas/TutorialPopup_2(Clone)/NextButton"));
        Host.Run(1f);
        Assert.Null(Host.Find("Canvas/TutorialPopup_2(Clone)"));

        // A later survival round shows SuvivorHelp instead of the tutorial, and the help is gone a
        // second after that.
        Game.Restart();
        Assert.True(Host.Tap("Canvas/Title(Clone)/PlayButton"));
        Host.Run(1f);
        Assert.NotNull(Host.Find("Canvas/SuvivorHelp(Clone)"));
        Assert.Null(Host.Find("Canvas/TutorialPopup_3(Clone)"));
        Host.Run(1f);
        Assert.Null(Host.Find("Canvas/SuvivorHelp(Clone)"));
    }

    [Fact]
    public void TheReviewPromptComesOnceAndYesOpensTheStorePage()
    {
        Boot(5);
        PlayStage();
        // The prompt appears as stage 5 starts; OK opens TBVariable.PlayStoreURL and nothing else.
        Assert.Equal("Do you enjoy the game? Please leave a review!", Game.Text("Canvas/YesNoPopup(Clone)/Desc"));
        Assert.True(Host.Tap("Canvas/YesNoPopup(Clone)/OkButton"));
        Assert.Equal(new[] { TBVariable.PlayStoreURL }, Application.openedURLs);

        // After a restart the round starts and the prompt does not come back.
        Game.Restart();
        PlayStage();
        Assert.NotNull(TBGamePlay.instance);
        Assert.Null(Host.Find("Canvas/YesNoPopup(Clone)"));
    }
}
