using System.Linq;
using System.Xml.Linq;
using UnityEngine;
using Xunit;

/// <summary>The survival round (J3) and its end (J4), played through the boot scene as a player does: taps, drags and time.
/// Board geometry of GamePlay.prefab: cell (r, c) has its centre at (80 + 80c, 736 - 80r); the falling piece lies in the
/// lane around (300, 970); a dragged piece's anchor cell (its bottom-left one) sits 80 above the finger.</summary>
public class SurvivalTests
{
    const string Play = "Canvas/GamePlay(Clone)/";

    /// <summary>A new install, consent given. Not the first survival round, so the help popup comes instead of the
    /// tutorial.</summary>
    static void Boot()
    {
        Game.Start();
        TBVariable.playCount_Normal = 2;
        Game.Consent();
    }

    /// <summary>The saved board: "row,column:colour" of each cell whose colour is not NONE.</summary>
    static string[] SavedFilled()
    {
        return XDocument.Parse(PlayerPrefs.GetString("GameData")).Root.Elements("block")
            .Select(b => b.Attribute("row").Value + "," + b.Attribute("col").Value + ":" + b.Element("color").Attribute("name").Value)
            .Where(s => !s.EndsWith(":NONE")).OrderBy(s => s).ToArray();
    }

    [Fact]
    public void PlayShowsTheHelpThenADragFillsExactlyTheShapesCellsAndSavesTheBoard()
    {
        Boot();
        Assert.True(Host.Tap("Canvas/Title(Clone)/PlayButton"));
        Host.Run(1f);
        Assert.NotNull(Host.Find("Canvas/SuvivorHelp(Clone)"));
        Host.Run(1f);
        Assert.Null(Host.Find("Canvas/SuvivorHelp(Clone)"));
        Assert.Null(Host.Find("Canvas/Title(Clone)"));

        TBBlockGroup piece = TBBlockTrayManager.instance.dropBlock;
        Assert.Same(Host.Find(Play + "Lane").transform, piece.transform.parent);
        string[] shape = piece.ObjectDetails.objectBlocksids.Select(o => (5 + o.rowID) + "," + (2 + o.columnId) + ":" + piece.thisBlockColorName).OrderBy(s => s).ToArray();
        Game.DropOn(5, 2, 0.1f);

        Assert.Equal(shape, Game.Filled());
        Assert.Equal(shape, SavedFilled());
        Assert.NotSame(piece, TBBlockTrayManager.instance.dropBlock);
    }

    [Fact]
    public void AFullRowAndColumnClearWithTheRulesScoreComboAndBonusSeconds()
    {
        // Row 7 and column 0 are full but for their crossing; the pieces are all singles (pool index 0).
        Game.SavedRound(100, 2, "0/0/0", (r, c) => (r == 7) != (c == 0));
        Game.Consent();
        Host.Run(5f);
        float before = TBGamePlay.instance.TimerValue;
        Game.DropOn(7, 0, 0.1f);

        // Two lines at combo 3: ceil(30 * 2 * (1.1 + 0.02)) = 68 a cell, the 16 cells of both lines (the crossing twice).
        Assert.Empty(Game.Filled());
        Assert.Equal(3, TBGamePlay.instance.Combo);
        Assert.Equal("3", Game.Text(Play + "ComboMessage/Number"));
        Assert.Equal("<color=#00ff1c>+2 sec</color>", Game.Text(Play + "Top/Timer/IncreaseTime"));
        Assert.InRange(TBGamePlay.instance.TimerValue - before, 2f - 0.6f, 2f - 0.4f);
        Host.Run(1f);
        Assert.Equal("1188", Game.Text(Play + "Top/Score"));
        Assert.Empty(SavedFilled());
        Assert.Equal(1188, TBGameDataManager.instance.currentScore);
    }

    [Fact]
    public void APieceLeftToFallHitsWithARandomBlockAndCostsFiveSeconds()
    {
        Boot();
        Assert.True(Host.Tap("Canvas/Title(Clone)/PlayButton"));
        Host.Run(1.7f + 7.3f);
        TBBlockGroup piece = TBBlockTrayManager.instance.dropBlock;
        float before = TBGamePlay.instance.TimerValue;
        Assert.Empty(Game.Filled());

        // The piece reaches the bottom 8 s after the help has gone.
        Host.Run(1.2f);
        Assert.Single(Game.Filled());
        Assert.Equal(Game.Filled(), SavedFilled());
        Assert.Equal("<color=#ff001c>-5 sec</color>", Game.Text(Play + "Top/Timer/IncreaseTime"));
        Assert.InRange(before - TBGamePlay.instance.TimerValue, 6.1f, 6.3f);
        Assert.NotSame(piece, TBBlockTrayManager.instance.dropBlock);
        Assert.NotNull(TBBlockTrayManager.instance.dropBlock);
    }

    [Theory]
    [InlineData("RetryButton")]
    [InlineData("HomeButton")]
    public void ABoardWithNoRoomEndsInGameOverThenRetryOrHome(string button)
    {
        // Every other cell is filled (no full line), so the saved piece, a horizontal pair (pool index 1), has no room.
        Game.SavedRound(1234, 0, "1/1/1", (r, c) => (r + c) % 2 == 1);
        TBVariable.highScore_Survival = 1000;
        Game.Consent();
        Host.Run(2.5f);
        Assert.NotNull(Host.Find("Canvas/GameOver(Clone)"));
        Host.Run(6f);

        // Gold: floor(1234 * 0.02) with the starting cat's 0% buff; the best rises from 1000 to 1234 and is saved.
        Assert.Equal("1234", Game.Text("Canvas/GameOver(Clone)/Score/Value"));
        Assert.Equal("24", Game.Text("Canvas/GameOver(Clone)/Gold/Value"));
        Assert.Equal("1234", Game.Text("Canvas/GameOver(Clone)/Best/Value"));
        Assert.Equal(524, PlayerPrefs.GetInt("hasGold"));
        Assert.Equal(1234, PlayerPrefs.GetInt("highScore_Survival"));

        Assert.True(Host.Tap("Canvas/GameOver(Clone)/Buttons/" + button));
        Host.Run(2f);
        Assert.Null(Host.Find("Canvas/GameOver(Clone)"));
        if (button == "HomeButton")
        {
            Assert.NotNull(Host.Find("Canvas/Title(Clone)"));
            Assert.Null(Host.Find("Canvas/GamePlay(Clone)"));
            return;
        }
        Assert.Empty(Game.Filled());
        Assert.Equal(TBGameStatus.Idle, TBGamePlay.instance.gameStatus);
        Assert.Equal("0", Game.Text(Play + "Top/Score"));
        Assert.Equal("Best 1234", Game.Text(Play + "Top/Best"));
        Assert.InRange(TBGamePlay.instance.TimerValue, 119f, 120f);
    }

    [Fact]
    public void TimeRunningOutEndsTheRoundInTimeOver()
    {
        Boot();
        Assert.True(Host.Tap("Canvas/Title(Clone)/PlayButton"));
        Host.Run(70f, 0.1f);
        Assert.Null(Host.Find("Canvas/TimeOver(Clone)"));
        Host.Run(15f, 0.1f);
        Assert.NotNull(Host.Find("Canvas/TimeOver(Clone)"));
        Assert.Null(Host.Find("Canvas/GameOver(Clone)"));
        Assert.Equal(TBGameStatus.GameOver, TBGamePlay.instance.gameStatus);
        Assert.True(TBGamePlay.instance.TimerValue <= 0f);
    }
}
