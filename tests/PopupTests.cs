using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>The round's end popups through the boot scene: GameOver's leaderboard submission, StageClear and StageFail.</summary>
public class PopupTests
{
    /// <summary>A new install past its first launch (consent given), started as the host starts it, in a round of
    /// that mode. Signing in happens before the boot subscribes to the sign-in, so no server backup is fetched and
    /// nothing goes out to the game server's address.</summary>
    static TBGamePlay StartRound(TBGameMode mode, bool signedIn)
    {
        Game.NewInstall();
        TBVariable.IsShowGDPR = true;
        if (signedIn) UM_GameServiceManager.Instance.Connect();
        Boot.Scene();
        Host.Step(1f / 30f);
        TBGamePlay.GamePlayMode = mode;
        TBGameController.instance.ChangeMainUI(TBWindowType.GamePlay);
        Host.Run(2f);
        return TBGamePlay.instance;
    }

    static string Text(string path) { return Host.Find(path).GetComponent<Text>().text; }

    [Fact]
    public void GameOverSubmitsNewSurvivalBestToLeaderboardAndShowsReason()
    {
        StartRound(TBGameMode.normal, true);
        UM_Leaderboard board = UM_GameServiceManager.Instance.GetLeaderboard("rank_mode_2");
        Assert.Null(board.GetCurrentPlayerScore(UM_TimeSpan.ALL_TIME, UM_CollectionType.GLOBAL));

        TBGameController.instance.SpawnUIScreen(TBWindowType.GameOver, true).GetComponent<GameOverPopup>().setScore(TBGameMode.normal, 1234, "No space left!");
        Host.Run(0.5f);

        Assert.Equal(1, board.GetCurrentPlayerScore(UM_TimeSpan.ALL_TIME, UM_CollectionType.GLOBAL).Rank);
        Assert.Equal("No space left!", Text("Canvas/GameOver(Clone)/Reason/Text"));
    }

    [Fact]
    public void StageClearNextRestartsRoundAndStageFailHomeGoesToTitle()
    {
        TBGamePlay round = StartRound(TBGameMode.stage, false);
        round.Score = 500;

        TBGameController.instance.SpawnUIScreen(TBWindowType.StageClear, true).GetComponent<StageClear>().SetText(3, 150);
        Host.Run(0.3f);
        Assert.Equal("3", Text("Canvas/StageClear(Clone)/Stage"));
        Assert.Equal("150", Text("Canvas/StageClear(Clone)/RewardGold"));
        Assert.True(Host.Tap("Canvas/StageClear(Clone)/NextButton"));
        Host.Step(1f / 30f);
        Assert.Null(Host.Find("Canvas/StageClear(Clone)"));
        Assert.Same(round, TBGamePlay.instance);
        Assert.Equal(TBGameStatus.StartDelay, round.gameStatus);
        Assert.Equal(0, round.Score);

        Host.Run(2f);
        TBGameController.instance.SpawnUIScreen(TBWindowType.StageFail, true).GetComponent<StageFail>().setScore(TBGameMode.stage, "No space left!", true);
        Host.Run(0.3f);
        Assert.Equal("No space left!", Text("Canvas/StageFail(Clone)/Reason"));
        Assert.Equal(1, Host.Find("Canvas/StageFail(Clone)/Block").transform.childCount);
        Assert.True(Host.Tap("Canvas/StageFail(Clone)/HomeButton"));
        Host.Step(1f / 30f);
        Assert.NotNull(TBGameController.instance.FindWindow(TBWindowType.Title));
        Assert.Null(TBGamePlay.instance);
    }
}
