/*
 * Plays rounds from the boot scene: item buttons and their rising prices, the Remove item in a
 * stage round, prices carried over on resume, column marking, resuming a saved stage round, and
 * bomb mode. StartRound enters a round through the title, while Resume writes a saved round into
 * GameData and restarts. Fill, Cell, TapCell and TapItem then drive the board by cell name. Marked
 * and Prices read back the selected cells and the item buttons' price labels for the asserts.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using UnityEngine;
using Xunit;

/// <summary>Items in a round (J6), resuming a round left by quitting (J2) and the bomb round (J24), through the boot scene.
/// Board geometry as in SurvivalTests: cell (r, c) has its centre at (80 + 80c, 736 - 80r); the falling piece lies in the
/// lane around (300, 970).</summary>
public class RoundTests
{
    const string Play = "Canvas/GamePlay(Clone)/";
    const string Items = Play + "Items/";

    /// <summary>A new install past its first launch with that gold; title: that button (PlayButton or StageButton), the
    /// round's piece order (pool indices) saved before it starts. Its start is left to the caller.</summary>
    static void StartRound(string button, string pieces, int gold = 500)
    {
        Game.Start(consented: true);
        TBVariable.hasGold = gold;
        TBVariable.playCount_Normal = TBVariable.playCount_Stage = 1;
        Assert.True(Host.Tap("Canvas/Title(Clone)/" + button));
        // The order is saved after the title tap but before the frame step, so the round that
        // starts on that step draws these pool indices.
        TBGameDataManager.instance.SaveSuggestedObject(pieces);
        Host.Step(1f / 30f);
    }

    /// <summary>A round of that mode saved on the install (one move made, single red pieces), then the game started
    /// again: it comes back at once.</summary>
    static void Resume(TBGameMode mode, Action<TBGameDataManager> board)
    {
        Game.Start(consented: true);
        TBGameDataManager data = TBGameDataManager.instance;
        // totalMove 1 together with the mode id on currentMode make the data a round in progress;
        // board adds its cells or bombs before the whole document goes into the GameData pref and
        // the game restarts.
        data.totalMove = 1;
        data.GameDoc.Root.Element("currentMode").SetAttributeValue("modeId", (int)mode);
        data.SaveSuggestedObject("0/0/0/0/0/0");
        board(data);
        PlayerPrefs.SetString("GameData", data.GameDoc.ToString());
        Game.Restart();
        Host.Run(2f);
    }

    static void Fill(TBBlockColorName colour, params int[] cells)
    {
        // Each cell is written as row*10+column, so 53 means row 5, column 3 and 22 means row 2,
        // column 2.
        foreach (int i in cells) Cell(i / 10, i % 10).SetBlockStatus(colour, TBBlockStatus.Filled);
    }

    /// <summary>
    /// Looks a cell up by its GameObject name Block_row_column, and returns null when no cell has
    /// that name.
    /// </summary>
    static TBBlock Cell(int row, int column) { return TBBlockManager.instance.BlockList.Find(b => b.name == "Block_" + row + "_" + column); }

    static void TapCell(int row, int column)
    {
        Assert.True(Host.Tap(Play + "Board/Block_" + row + "_" + column));
        // Runs 0.3 s after the tap so that marking, clearing and price changes have finished
        // before the next assert.
        Host.Run(0.3f);
    }

    static void TapItem(string button)
    {
        Assert.True(Host.Tap(Items + button));
        Host.Run(0.3f);
    }

    static string[] Marked()
    {
        // Names of the cells in Select status, sorted so that an assert can compare them as an
        // array.
        return TBBlockManager.instance.BlockList.Where(b => b.blockStatus == TBBlockStatus.Select).Select(b => b.name).OrderBy(s => s).ToArray();
    }

    static string Prices()
    {
        // Joins the price labels of the visible item buttons with spaces, adding -off where the
        // button is not interactable; four enabled buttons read, for example, 100 100 150 200.
        return string.Join(" ", TBGamePlay.instance.itemButtons.Where(b => b.gameObject.activeSelf)
            .Select(b => b.priceText.text + (b.button.interactable ? "" : "-off")));
    }

    [Fact]
    public void ItemsMarkOnAFirstTapClearOnASecondSlowTheFallTakeTheRisingPriceAndCancelOnASecondItemTap()
    {
        // 450 gold and four single red pieces: the items start disabled and turn on after 2 s, and
        // a survival round has no Remove button.
        StartRound("PlayButton", "0/0/0/0", 450);
        Assert.Equal("100-off 100-off 150-off 200-off", Prices());
        Host.Run(2f);
        Assert.Equal("100 100 150 200", Prices());
        Assert.Null(Host.Find(Items + "RemoveButton"));
        Fill(TBBlockColorName.BLUE, 50, 51, 52, 53);
        Fill(TBBlockColorName.RED, 22, 66);

        // A second tap on the same item cancels it: the status returns to Idle and the Select
        // marker goes away.
        TapItem("EraserColButton");
        Assert.Equal("Tap a block to clear its column.", Game.Text(Play + "HintHolder/ItemHint/Text"));
        Assert.NotNull(Host.Find(Items + "EraserColButton/Select"));
        TapItem("EraserColButton");
        Assert.Equal(TBGameStatus.Idle, TBGamePlay.instance.gameStatus);
        Assert.Null(Host.Find(Items + "EraserColButton/Select"));

        TapItem("EraserRowButton");
        // The row eraser's first tap on (5,1) only marks row 5's filled cells and costs nothing; a
        // tap at (5,6) in the same row clears them, leaving the two reds, and takes 100 gold,
        // raising the first price from 100 to 150.
        TapCell(5, 1);
        Assert.Equal(new[] { "Block_5_0", "Block_5_1", "Block_5_2", "Block_5_3" }, Marked());
        Assert.NotNull(Host.Find(Play + "Effects/SelectLine"));
        Assert.Equal(450, TBVariable.hasGold);
        TapCell(5, 6);
        Assert.Equal(new[] { "2,2:RED", "6,6:RED" }, Game.Filled());
        Assert.Equal("150 100 150 200", Prices());

        // Paint marks every cell of the tapped cell's colour, here both reds; confirming clears
        // them, removes the hint and takes 150 gold, so the third price rises to 200 and 200 gold
        // is left.
        TapItem("PaintButton");
        TapCell(2, 2);
        Assert.Equal(new[] { "Block_2_2", "Block_6_6" }, Marked());
        TapCell(6, 6);
        Assert.Empty(Game.Filled());
        Assert.Null(Host.Find(Play + "HintHolder/ItemHint"));
        Assert.Equal("150 100 200 200", Prices());

        // The clock halves the fall for 30 s; the last 200 gold leaves every item out of reach.
        TBBlockTrayManager tray = TBBlockTrayManager.instance;
        float fallen = tray.blockDropTimer;
        // Paying 200 for the clock leaves 0 gold, which is also written to the hasGold pref; in
        // the slowed second, blockDropTimer grows by only 0.6 to 0.7.
        TapItem("ClockButton");
        Host.Run(1f);
        Assert.InRange(tray.blockDropTimer - fallen, 0.6f, 0.7f);
        Assert.Equal("150-off 100-off 200-off 300-off", Prices());
        Assert.Equal(0, PlayerPrefs.GetInt("hasGold"));
        // The Slow marker is still on the tray at 29.5 s and is gone by 30 s.
        Host.Run(28.5f);
        Assert.NotNull(Host.Find(Play + "Tray/Slow"));
        Host.Run(0.5f);
        Assert.Null(Host.Find(Play + "Tray/Slow"));
    }

    [Fact]
    public void RemoveSkipsTheFallingPieceInAStageRoundWithoutSpendingAMove()
    {
        // In a stage round only two items show: the clock at 200 and Remove at 300.
        StartRound("StageButton", "1/2/3/0/0");
        Host.Run(2f);
        Assert.Null(Host.Find(Items + "EraserRowButton"));
        Assert.Equal("200 300", Prices());
        TBBlockTrayManager tray = TBBlockTrayManager.instance;
        TBBlockGroup next = tray.nextBlock;
        // Remove turns the queued piece into the falling one and draws the third piece, a Line3H
        // with groupType 3; 500 − 300 leaves 200 gold, Remove rises to 400 and is disabled, and
        // the stage's 20 moves stay untouched.
        TapItem("RemoveButton");
        Assert.Same(next, tray.dropBlock);
        Assert.Equal("Line3H(Clone)", tray.nextBlock.name);
        Assert.Equal(3, tray.nextBlock.groupType);
        Assert.Equal("200 400-off", Prices());
        Assert.Equal(20, TBGamePlay.instance.remainMoveCount);
    }

    [Fact]
    public void APriceRisesWithEachUseStaysWithTheResumedRoundAndIsBackAtItsBaseInTheNextRound()
    {
        StartRound("PlayButton", string.Join("/", Enumerable.Repeat(0, 40)), 1000);
        Host.Run(2f);
        // Two clocks cost 200 and then 300, which leaves 1000 − 500 = 500 gold and the clock price
        // at 400.
        TapItem("ClockButton");
        TapItem("ClockButton");
        Assert.Equal("100 100 150 400", Prices());
        Assert.Equal(500, TBVariable.hasGold);
        // After one drop and a restart, the resumed round shows the same four prices.
        Game.DropOn(7, 0, 0.5f);
        Game.Restart();
        Host.Run(2f);
        Assert.Equal("100 100 150 400", Prices());
        // 130 s in 0.1 s steps runs the timer out to TimeOver; a new round started from the title
        // has the clock back at 200.
        Host.Run(130f, 0.1f);
        Assert.True(Host.Tap("Canvas/TimeOver(Clone)/Buttons/HomeButton"));
        Host.Run(0.5f);
        Assert.True(Host.Tap("Canvas/Title(Clone)/PlayButton"));
        Host.Run(2f);
        Assert.Equal("100 100 150 200", Prices());
    }

    [Fact]
    public void ASecondTapOffTheMarkedColumnMarksThatColumnInsteadAndAnEmptyOneDoesNothing()
    {
        StartRound("PlayButton", "0/0/0/0");
        Host.Run(2f);
        Fill(TBBlockColorName.RED, 10, 11, 30, 32);
        TapItem("EraserColButton");
        // (1,0) marks the filled cells of column 0, which are rows 1 and 3.
        TapCell(1, 0);
        Assert.Equal(new[] { "Block_1_0", "Block_3_0" }, Marked());
        // Tapping the empty cell (4,2) changes nothing, even though (3,2) in that column is
        // filled.
        TapCell(4, 2);
        Assert.Equal(new[] { "Block_1_0", "Block_3_0" }, Marked());
        // The filled cell (1,1) lies in another column, so column 1 is marked instead and no gold
        // is spent yet.
        TapCell(1, 1);
        Assert.Equal(new[] { "Block_1_1" }, Marked());
        Assert.Equal(4, Game.Filled().Length);
        Assert.Equal(500, TBVariable.hasGold);
        // (6,1) is empty but lies in the marked column, so this tap clears column 1, leaves three
        // cells and costs 100.
        TapCell(6, 1);
        Assert.Equal(new[] { "1,0:RED", "3,0:RED", "3,2:RED" }, Game.Filled());
        Assert.Equal(400, TBVariable.hasGold);
    }

    [Fact]
    public void ARoundLeftByQuittingComesBackWithItsBoardScoreComboMovesGoalsPiecesAndFall()
    {
        // Stage 1 (goal: 4 red). Pieces: a 2x2 square, two red singles, two 3-long bars, a 2-long bar each way.
        StartRound("StageButton", "9/0/0/3/3/1/2/0");
        Host.Run(2f);
        TapItem("ClockButton");
        Game.DropOn(1, 0, 0.5f);
        Game.DropOn(7, 0, 0.5f);
        Game.DropOn(7, 1, 0.5f);
        Game.DropOn(7, 2, 0.5f);
        Game.DropOn(7, 5, 0.5f);
        TBGamePlay round = TBGamePlay.instance;
        TBBlockTrayManager tray = TBBlockTrayManager.instance;
        // Row 7 cleared with 2 red in it: 8 cells at ceil(30 * 1.1) = 33; five moves of the 20 spent, 0.04 s faster each.
        string[] board = Game.Filled();
        Assert.Equal(4, board.Length);
        // Score 264 is 8 × 33; remainBlockCount[0] of 2 is the goal of 4 red less the 2 cleared;
        // 7.8 after five moves at 0.04 each puts the starting fall at 8.
        object[] left = { round.Score, round.Combo, round.TotalMove, round.remainMoveCount, round.remainBlockCount[0], tray.dropBlock.name, tray.nextBlock.name, tray.blockDropTime };
        Assert.Equal(new object[] { 264, 1, 5, 15, 2, "Line2H(Clone)", "Line2V(Clone)", 7.8f }, left);

        Game.Restart();
        Host.Run(2f);
        round = TBGamePlay.instance;
        tray = TBBlockTrayManager.instance;
        Assert.Equal(TBGameMode.stage, TBGamePlay.GamePlayMode);
        Assert.Equal(board, Game.Filled());
        // After the restart all eight values come back, as do the panel's moves and goal texts;
        // the clock's slowTimer is restored with 24 to 27 s of its 30 s left.
        Assert.Equal(left, new object[] { round.Score, round.Combo, round.TotalMove, round.remainMoveCount, round.remainBlockCount[0], tray.dropBlock.name, tray.nextBlock.name, tray.blockDropTime });
        Assert.Equal("15", Game.Text(Play + "StageHolder/StagePanel/Moves"));
        Assert.Equal("2", Game.Text(Play + "StageHolder/StagePanel/Goal0/Count"));
        Assert.InRange(tray.slowTimer, 24f, 27f);
        Assert.NotNull(Host.Find(Play + "Tray/Slow"));
    }

    /// <summary>
    /// Name of the animation playing on track 0 of the bomb's skeleton.
    /// </summary>
    static string Animation(TBBomb bomb) { return bomb.img_bomb.AnimationState.GetCurrent(0).Animation.Name; }

    [Fact]
    public void ABombRoundComesBackWithItsBombsCountsThemDownWarnsUnderFourAndEndsInGameOverAtZero()
    {
        Resume(TBGameMode.bomb, data =>
        {
            // Each bomb sits on a filled cell: red (2,2) with count 5 and blue (4,4) with count 2.
            data.createBlockElement(2, 2, TBBlockColorName.RED);
            data.createBombElement(2, 2, 5);
            data.createBlockElement(4, 4, TBBlockColorName.BLUE);
            data.createBombElement(4, 4, 2);
        });
        Assert.Equal(TBGameMode.bomb, TBGamePlay.GamePlayMode);
        // Sorting by counter puts the 2-count bomb at (4,4) at index 0; its transform sits on its
        // cell's position.
        TBBomb[] bombs = TBGamePlay.instance.activeBombs.OrderBy(b => b.Counter).ToArray();
        Assert.Equal(new[] { "Block_4_4", "Block_2_2" }, bombs.Select(b => b.parentBlock.name));
        Assert.Equal(Cell(4, 4).transform.position, bombs[0].transform.position);
        // A count under four is wrapped in a colour tag and plays warning, while a higher one is
        // plain and plays basic.
        Assert.Equal(new[] { "<color=#ff0000ff>2</color>", "5" }, bombs.Select(b => b.txt_count.text));
        Assert.Equal(new[] { "warning", "basic" }, bombs.Select(Animation));

        // Each drop counts every bomb down by one and saves the new numbers in GameData's bomb
        // elements, in the order the bombs were created.
        Game.DropOn(0, 0, 0.5f);
        Assert.Equal(new[] { "<color=#ff0000ff>1</color>", "4" }, bombs.Select(b => b.txt_count.text));
        Assert.Equal(new[] { "4", "1" }, XDocument.Parse(PlayerPrefs.GetString("GameData")).Root.Elements("bomb").Select(b => b.Attribute("number").Value));

        // The second drop takes the 1 down to 0, which means game over and Boom! as the reason
        // once 1.5 s have passed.
        Game.DropOn(0, 1, 0.5f);
        Assert.Equal(TBGameStatus.GameOver, TBGamePlay.instance.gameStatus);
        Host.Run(1.5f);
        Assert.Equal("Boom!", Game.Text("Canvas/GameOver(Clone)/Reason/Text"));
    }

    [Fact]
    public void ABombOnTheLineAMoveClearsBreaksInsteadOfGoingOff()
    {
        Resume(TBGameMode.bomb, data =>
        {
            // Row 7 is full except column 0, with a bomb at (7,3) that has 1 left; a second bomb
            // with 2 sits at (0,7).
            for (int c = 1; c < 8; c++) data.createBlockElement(7, c, TBBlockColorName.RED);
            data.createBombElement(7, 3, 1);
            data.createBlockElement(0, 7, TBBlockColorName.BLUE);
            data.createBombElement(0, 7, 2);
        });
        // The drop at (7,0) completes row 7, so that bomb is removed rather than going off; the
        // game stays Idle and only the (0,7) bomb, now at 1, remains and is saved.
        Game.DropOn(7, 0, 0.5f);
        Host.Run(1.5f);
        Assert.Equal(TBGameStatus.Idle, TBGamePlay.instance.gameStatus);
        Assert.Equal(new[] { "Block_0_7" }, TBGamePlay.instance.activeBombs.Select(b => b.parentBlock.name));
        Assert.Equal(new[] { "0,7:1" }, XDocument.Parse(PlayerPrefs.GetString("GameData")).Root.Elements("bomb")
            .Select(b => b.Attribute("row").Value + "," + b.Attribute("col").Value + ":" + b.Attribute("number").Value));
    }
}
