using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>The title's jobs through the boot scene: the cat shop (J8), the store (J9), sign-in and the leaderboard
/// (J10), reward ads (J13) and the recheck of saved receipts (J21).</summary>
public class TitleTests
{
    const string Title = "Canvas/Title(Clone)/";
    const string Shop = Title + "ShopBody/";

    [Fact]
    public void TheCatShopShowsACatSellsItForGoldEquipsItAndSendsTheInAppCatToBilling()
    {
        Game.Start(true);
        Game.Tap(Title + "CatShopButton");
        Host.Run(0.6f);
        Assert.Equal(new Vector3(0, -290, 0), Host.Find(Title + "ShopBody").transform.localPosition);
        Assert.Equal(new Vector3(870, -100, 0), Host.Find(Title + "CatShopButton").transform.localPosition);
        Game.Tap(Shop + "Content/Cat1");
        Assert.Equal("Goldie", Game.Text(Shop + "Name"));
        Assert.Equal(string.Format(ScriptLocalization.Get("Cat_buff_1"), 10, 0, 0, 0), Game.Text(Shop + "Skill"));
        Assert.Equal(string.Format(ScriptLocalization.Get("Cat_lock_1"), 5, 0), Game.Text(Shop + "Lock/LockText"));
        Assert.Equal("1000", Game.Text(Shop + "BuyButton/GoldPrice/PriceText"));

        // Cat 2 opens at a survival best of 3000, cat 1 at 5 plays of either mode; buying waits for the gold too.
        TBVariable.hasGold = 5000;
        TBVariable.highScore_Survival = 2999;
        Game.Tap(Shop + "Content/Cat2");
        Assert.NotNull(Host.Find(Shop + "Lock"));
        Assert.False(Host.Find(Shop + "BuyButton").GetComponent<Button>().interactable);
        TBVariable.hasGold = 999;
        TBVariable.playCount_Normal = 3;
        TBVariable.playCount_Stage = 2;
        Game.Tap(Shop + "Content/Cat1");
        Assert.Null(Host.Find(Shop + "Lock"));
        Assert.False(Host.Find(Shop + "BuyButton").GetComponent<Button>().interactable);
        TBVariable.hasGold = 1500;
        Game.Tap(Shop + "Content/Cat1");
        Game.Tap(Shop + "BuyButton");
        Assert.Equal(500, TBVariable.hasGold);
        Assert.True(CatTable.catDatas[1].isOwne);
        Assert.Equal(ScriptLocalization.Get("Buy_Success"), Game.Text("Canvas/OkPopup(Clone)/Desc"));
        Game.Tap("Canvas/OkPopup(Clone)/OkButton");
        Assert.Null(Host.Find(Shop + "BuyButton"));
        Game.Tap(Shop + "EquipButton");
        Assert.Equal(1, CatTable.equipCatID);
        Assert.Contains("Title(Clone)/Cat/Model [", Host.Dump().Split('\n').Single(l => l.Contains("SkeletonGraphic(fat_01 title_idle a=1)")));

        // The in-app cat goes through billing: signed out the login prompt comes first, then the unpaid answer.
        Game.Tap(Shop + "Content/Cat3");
        Assert.Equal("USD 3.99", Game.Text(Shop + "BuyButton/InappPrice/InappPriceText"));
        Game.Tap(Shop + "BuyButton");
        Game.Tap("Canvas/YesNoPopup(Clone)/OkButton");
        Assert.True(UM_GameServiceManager.Instance.IsConnected);
        Game.Tap(Shop + "BuyButton");
        Assert.Equal(ScriptLocalization.Get("Buy_Fail"), Game.Text("Canvas/OkPopup(Clone)/Desc"));
        Assert.False(CatTable.catDatas[3].isOwne);

        Game.Tap("Canvas/OkPopup(Clone)/OkButton");
        Game.Tap(Title + "ShopTitle/BackButton");
        Host.Run(0.6f);
        Assert.Equal(new Vector3(0, -1000, 0), Host.Find(Title + "ShopBody").transform.localPosition);
    }

    [Fact]
    public void TheEquippedCatsBuffsActOnClearsFallMovesAndGameOverGold()
    {
        // Row 7 is full but for its first cell; cat 3 (gold and score +5%, fall -10%, moves +3) is equipped.
        Game.SavedRound(0, 0, "0/0/0", (r, c) => r == 7 && c > 0);
        CatTable.catDatas[3].Buy();
        CatTable.EquipCat(CatTable.catDatas[3]);
        Game.Consent();
        Host.Run(5f);

        float fall = TBBlockTrayManager.instance.blockDropTimer;
        Host.Run(1f);
        Assert.InRange(TBBlockTrayManager.instance.blockDropTimer - fall, 0.88f, 0.92f);
        // One line at combo 1: ceil(33 * 1.05) = 35 a cell (33 without the cat).
        Host.Drag(300, 970, 80, 96);
        Host.Run(1f);
        Assert.Equal(35 * 8, TBGamePlay.instance.Score);

        // floor(1000 * 0.02) * 1.05
        int gold = TBVariable.hasGold;
        TBGameController.instance.SpawnUIScreen(TBWindowType.GameOver, true).GetComponent<GameOverPopup>().setScore(TBGameMode.normal, 1000, "");
        Assert.Equal(gold + 21, TBVariable.hasGold);

        TBGamePlay.GamePlayMode = TBGameMode.stage;
        TBGameController.instance.ChangeMainUI(TBWindowType.GamePlay);
        Host.Run(1f);
        Assert.Equal(StageTable.currentStage.actionCount + 3, TBGamePlay.instance.remainMoveCount);
    }

    [Fact]
    public void TheStoreListsTheUnpurchasedProductsAndBillingAnswersUnpaid()
    {
        Game.Start(true);
        Game.Tap(Title + "BasicTitle/StoreButton");
        const string Store = "Canvas/StorePopup(Clone)/Panel/";
        const string Row = Store + "Scroll/Content/Product0/";
        Assert.Equal(new[] { "Gold 1,000 USD 0.99", "Gold 5,000 USD 1.99", "Gold 12,000 USD 2.99" }, Rows());
        Game.Tap(Store + "CatTab");
        Assert.Equal(new[] { "Mochi USD 3.99" }, Rows());
        Game.Tap(Store + "SpecialTab");
        Assert.Equal(new[] { "Remove ads USD 4.99" }, Rows());

        // Bought elsewhere while its row still shows (a mail gift): the fail popup at once, without billing and so
        // without the sign-in it asks for.
        TBVariable.IsRemoveAD = true;
        Game.Tap(Row + "BuyButton");
        Assert.Null(Host.Find("Canvas/YesNoPopup(Clone)"));
        Assert.Equal(ScriptLocalization.Get("Buy_Fail"), Game.Text("Canvas/OkPopup(Clone)/Desc"));
        Game.Tap("Canvas/OkPopup(Clone)/OkButton");

        // Signed out, buying asks to sign in first; then billing answers unpaid and nothing is granted.
        Game.Tap(Store + "GoldTab");
        int gold = TBVariable.hasGold;
        Game.Tap(Row + "BuyButton");
        Game.Tap("Canvas/YesNoPopup(Clone)/OkButton");
        Assert.True(UM_GameServiceManager.Instance.IsConnected);
        Game.Tap(Row + "BuyButton");
        Assert.Equal(ScriptLocalization.Get("Buy_Fail"), Game.Text("Canvas/OkPopup(Clone)/Desc"));
        Assert.Equal(gold, TBVariable.hasGold);
        Game.Tap("Canvas/OkPopup(Clone)/OkButton");

        // Restore does nothing on Android; on iOS it restores through the store and draws the list again.
        Game.Tap(Store + "CatTab");
        CatTable.catDatas[3].Buy();
        Game.Tap(Store + "RestoreButton");
        Assert.Single(Rows());
        Application.platform = RuntimePlatform.IPhonePlayer;
        Game.Tap(Store + "RestoreButton");
        Assert.Empty(Rows());
        Game.Tap(Store + "CloseButton");

        // The store opens over a round too.
        TBVariable.playCount_Normal = 2;
        Game.Tap(Title + "PlayButton");
        Host.Run(2f);
        Game.Tap("Canvas/GamePlay(Clone)/Top/PlusButton");
        Assert.Equal(new[] { "Gold 1,000 USD 0.99", "Gold 5,000 USD 1.99", "Gold 12,000 USD 2.99" }, Rows());
    }

    static string[] Rows()
    {
        var rows = new List<string>();
        for (int i = 0; Host.Find("Canvas/StorePopup(Clone)/Panel/Scroll/Content/Product" + i) != null; i++)
        {
            string row = "Canvas/StorePopup(Clone)/Panel/Scroll/Content/Product" + i + "/";
            rows.Add(Game.Text(row + "Name") + " " + Game.Text(row + "BuyButton/Price"));
        }
        return rows.ToArray();
    }

    [Fact]
    public void TheLeaderboardButtonSignsInThenShowsTheBoardAndANewBestGivesTheTitleItsRank()
    {
        Game.Start(true);
        Game.Tap(Title + "BasicTitle/RankingButton");
        Assert.True(UM_GameServiceManager.Instance.IsConnected);
        Assert.Empty(UM_GameServiceManager.Instance.shownLeaderboards);
        Assert.Null(Host.Find(Title + "BasicTitle/Rank"));
        Game.Tap(Title + "BasicTitle/RankingButton");
        Assert.Equal(new[] { "rank_mode_2" }, UM_GameServiceManager.Instance.shownLeaderboards);

        TBVariable.playCount_Normal = 2;
        Game.Tap(Title + "PlayButton");
        Host.Run(2f);
        TBGameController.instance.SpawnUIScreen(TBWindowType.GameOver, true).GetComponent<GameOverPopup>().setScore(TBGameMode.normal, 1234, "");
        Host.Run(4f);
        Game.Tap("Canvas/GameOver(Clone)/Buttons/HomeButton");
        Assert.Equal(string.Format(ScriptLocalization.Get("Title_Rank_Message"), 1), Game.Text(Title + "BasicTitle/Rank/RankText"));
    }

    [Fact]
    public void AnAdRewardPaysOnceItsCountdownHasRunOutAndTheGameOverAdPaysTwiceTheRoundsGoldOnce()
    {
        Game.Start(true);
        const string Ad = Title + "ADReward/";
        ADProduct next = ADProductTable.products[1];
        Assert.Equal("+50", Game.Text(Ad + "GetButton/Reward"));
        Assert.Equal(ScriptLocalization.Get("Accept_Reward"), Game.Text(Ad + "GetButton/Time"));
        int gold = TBVariable.hasGold;
        Game.Tap(Ad + "GetButton");
        Assert.Equal(gold + 50, TBVariable.hasGold);
        Assert.Equal("+" + next.rewardItem.reward_value, Game.Text(Ad + "GetButton/Reward"));
        Assert.Contains(Game.Text(Ad + "GetButton/Time"), new[] { Countdown(next.delay_time), Countdown(next.delay_time - 1) });

        // The next one waits for its countdown.
        Game.Tap(Ad + "GetButton");
        Assert.Equal(gold + 50, TBVariable.hasGold);

        // The device's Thai Buddhist calendar leaves the saved time as it was over a restart.
        CultureInfo culture = CultureInfo.CurrentCulture;
        CultureInfo.CurrentCulture = new CultureInfo("th-TH");
        TBVariable.adShowTime = TBVariable.adShowTime.AddSeconds(-next.delay_time);
        Game.Restart();
        CultureInfo.CurrentCulture = culture;
        Game.Tap(Ad + "GetButton");
        Assert.Equal(gold + 50 + next.rewardItem.reward_value, TBVariable.hasGold);

        Game.Tap(Ad + "ListButton");
        Assert.Equal(new[] { "blank", "blank", "block_yellow" }, new[] { 0, 1, 2 }.Select(i => Host.Find("Canvas/ADRewardList(Clone)/Panel/Reward" + i).GetComponent<Image>().sprite.name));

        // A round of 1234 ends for want of room: 24 gold, and the ad adds twice that, once.
        Game.SavedRound(1234, 0, "1/1/1", (r, c) => (r + c) % 2 == 1);
        Game.Consent();
        Host.Run(6f);
        gold = TBVariable.hasGold;
        Game.Tap("Canvas/GameOver(Clone)/AdButton");
        Assert.Equal(gold + 48, TBVariable.hasGold);
        Assert.Null(Host.Find("Canvas/GameOver(Clone)/AdButton"));
    }

    static string Countdown(int seconds) { return string.Format("{0:00}:{1:00}", seconds / 60, seconds % 60); }

    [Fact]
    public void TheDaysAdRewardsEndAfterTwoRoundsAndComeBackOnAnotherDay()
    {
        Game.Start(true);
        const string Ad = Title + "ADReward/GetButton";
        int gold = TBVariable.hasGold;
        TBVariable.adShowTime = Timef.time;
        // The second round goes through the products again.
        TBVariable.adShowCount = ADProductTable.products.Count + 1;
        Host.Run(1f);
        Assert.Equal("+" + ADProductTable.products[1].rewardItem.reward_value, Game.Text(Ad + "/Reward"));
        TBVariable.adShowCount = 2 * ADProductTable.products.Count;
        Host.Run(1f);
        Assert.Equal("Complete", Game.Text(Ad + "/Time"));

        // The same day of another month is another day.
        TBVariable.adShowTime = Timef.time.AddMonths(-1);
        Host.Run(1f);
        Assert.Equal(ScriptLocalization.Get("Accept_Reward"), Game.Text(Ad + "/Time"));
        Game.Tap(Ad);
        Assert.Equal(gold + 50, TBVariable.hasGold);
    }

    [Fact]
    public void TheBootSendsTheReceiptsLeftUncheckedAgain()
    {
        // A new install as Game.Start makes it, but with a paid purchase whose receipt the checker never confirmed, and
        // the checker listening on 127.0.0.1.
        Game.NewInstall();
        PlayerPrefs.SetString("PurchaseInfo", "<resources><purchaseinfo id=\"gp_gold_1000\" token=\"token-1\" receipt=\"GPA.1\" /></resources>");
        var bodies = new List<string>();
        using var checker = Game.ReceiptChecker(() => 200, bodies);
        TBVariable.IsShowGDPR = true;
        Boot.Scene();

        Game.Until(() => !PlayerPrefs.GetString("PurchaseInfo").Contains("purchaseinfo"));
        Assert.Contains("\"productId\":\"gp_gold_1000\",\"token\":\"token-1\"", bodies[0]);
    }
}
