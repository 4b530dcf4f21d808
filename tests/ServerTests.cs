/*
 * Runs the server-backed features from the boot scene against a GameServer that each test starts
 * on a temporary JSON file. Boot starts the game, then starts or reuses the server with a clock
 * offset, points RalvarenWebRequest.url at it and gives consent. Dispose stops the server after
 * each test. Several tests tap the title's Ranking button before using signed-in features.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>The server jobs (mailbox, coupons, backup and restore, hot time, the loading overlay) from the boot
/// scene, against the game server stand-in on 127.0.0.1.</summary>
public class ServerTests : IDisposable
{
    const string Title = "Canvas/Title(Clone)/";
    const string Mail = "Canvas/MessagePopup(Clone)/Panel/Scroll/Content/Message0";
    const string Coupon = "Canvas/SettingPopup(Clone)/Panel/CouponPanel/";
    const string Ok = "Canvas/OkPopup(Clone)/";

    /// <summary>
    /// Held in a field so that Dispose can stop it and a later Boot with newServer false can reuse
    /// it together with its saved data.
    /// </summary>
    GameServer server;

    public void Dispose()
    {
        server?.Stop();
    }

    /// <summary>A new install with the GDPR popup accepted, on a server whose clock reads hour:30 (the client's hours).</summary>
    void Boot(int hour = 10, bool newServer = true)
    {
        Game.Start();
        if (newServer)
        {
            // The client's hours are UTC+9, and the offset runs from now to today's hour:30 in
            // those hours; at 14:00 with hour 10 it is −3.5 h.
            DateTime now = DateTime.UtcNow.AddHours(9);
            server = GameServer.Start(Path.Combine(Path.GetTempPath(), "server-" + Guid.NewGuid().ToString("N") + ".json"), now.Date.AddHours(hour + 0.5) - now);
        }
        // Set only after the server exists, so a second boot on the same server keeps the same
        // URL.
        RalvarenWebRequest.url = server.Url;
        Game.Consent();
    }

    [Fact]
    public void MailAsksForSignInThenComesFromTheServerAndEachRewardIsGrantedOnce()
    {
        Boot();
        Game.Tap(Title + "BasicTitle/MailButton");
        // Mail needs sign-in first: the yes/no popup shows the localized warning, and there is no
        // badge yet.
        Assert.Equal(I2.Loc.ScriptLocalization.Get("LoginWarningPopup"), Game.Text("Canvas/YesNoPopup(Clone)/Desc"));
        Assert.Null(Host.Find(Title + "BasicTitle/MailButton/Badge"));

        // Accepting signs in and fetches the mail, which puts the badge on the button.
        Game.Tap("Canvas/YesNoPopup(Clone)/OkButton");
        Assert.NotNull(Host.Find(Title + "BasicTitle/MailButton/Badge"));
        Game.Tap(Title + "BasicTitle/MailButton");
        Assert.Equal("Welcome! Here is 1000 gold.", Game.Text(Mail + "/Message"));

        TBMessage welcome = RalvarenWebRequest.messageList[0];
        Game.Tap(Mail + "/AcceptButton");
        // The starting 500 plus the welcome's 1000; four messages are left.
        Assert.Equal(1500, TBVariable.hasGold);
        Assert.Equal(4, RalvarenWebRequest.messageList.Count);

        // Confirmed again, the server refuses it and the gold does not come twice.
        bool again = true;
        // Confirming the same message again directly gives a false callback.
        welcome.confirm(success => again = success);
        Game.Settle();
        Assert.False(again);
        Assert.Equal(1500, TBVariable.hasGold);

        for (int i = 0; i < 4; i++)
        {
            Game.Tap(Mail + "/AcceptButton");
        }
        // The four remaining rewards bring 300 and 3000 gold, cats 2 and 3 and ad removal; the
        // list then empties, and closing the popup clears the badge.
        Assert.Equal(1500 + 300 + 3000, TBVariable.hasGold);
        Assert.True(CatTable.catDatas[2].isOwne && CatTable.catDatas[3].isOwne && TBVariable.IsRemoveAD);
        Assert.Null(Host.Find(Mail));

        Game.Tap("Canvas/MessagePopup(Clone)/Panel/CloseButton");
        Assert.Null(Host.Find(Title + "BasicTitle/MailButton/Badge"));
    }

    [Fact]
    public void ACouponAsksForSignInAndAGoodCodeIsRedeemedOnceWhileAWrongOneStaysToEdit()
    {
        Boot();
        Game.Tap(Title + "BasicTitle/SettingButton");
        Game.Tap("Canvas/SettingPopup(Clone)/Panel/CouponButton");
        // The typed code stays in the field while the sign-in prompt is accepted, and the second
        // OK redeems it.
        Assert.True(Host.Type(Coupon + "Input", "GOLD1000"));
        Game.Tap(Coupon + "OkButton");
        Assert.Equal(I2.Loc.ScriptLocalization.Get("LoginWarningPopup"), Game.Text("Canvas/YesNoPopup(Clone)/Desc"));
        Game.Tap("Canvas/YesNoPopup(Clone)/OkButton");

        Game.Tap(Coupon + "OkButton");
        Assert.Equal("Coupon accepted!\nGold: 1000", Game.Text(Ok + "Desc"));
        Assert.Equal(1500, TBVariable.hasGold);
        // A redeemed code empties the input.
        Assert.Equal("", Host.Find(Coupon + "Input").GetComponent<InputField>().text);
        Game.Tap(Ok + "OkButton");

        foreach (string code in new[] { "GOLD1000", "NOPE" })
        {
            Host.Type(Coupon + "Input", code);
            Game.Tap(Coupon + "OkButton");
            // A repeat of GOLD1000 shows Coupon_Input_2 and an unknown code shows Coupon_Input_1;
            // both keep the text in the field and add no gold.
            Assert.Equal(I2.Loc.ScriptLocalization.Get(code == "NOPE" ? "Coupon_Input_1" : "Coupon_Input_2"), Game.Text(Ok + "Desc"));
            Assert.Equal(code, Host.Find(Coupon + "Input").GetComponent<InputField>().text);
            Game.Tap(Ok + "OkButton");
        }
        Assert.Equal(1500, TBVariable.hasGold);
    }

    [Fact]
    public void ARewardIsBackedUpAndSigningInOnANewInstallImportsIt()
    {
        Boot();
        Game.Tap(Title + "BasicTitle/RankingButton");
        Game.Tap(Title + "BasicTitle/MailButton");
        Game.Tap("Canvas/MessagePopup(Clone)/Panel/Scroll/Content/Message2/AcceptButton");
        Game.Tap("Canvas/MessagePopup(Clone)/Panel/CloseButton");
        Assert.True(CatTable.catDatas[2].isOwne);

        // The Facebook share's reward is granted on the return to the game and exported (a mail reward is not); the
        // share's popup and gold are ExtrasTests'. The values below go with it; only the survival (normal) best is kept.
        TBVariable.playCount_Normal = 7;
        TBVariable.currentStageID = 12;
        TBVariable.IsRemoveAD = TBVariable.IsGetJapan = true;
        TBVariable.SetHighScore(TBGameMode.normal, 900);
        TBVariable.SetHighScore(TBGameMode.stage, 5000);
        Game.Tap(Title + "FacebookButton");
        Game.Tap("Canvas/YesNoPopup(Clone)/OkButton");
        // Pausing and then resuming the host is the return to the game that grants the reward and
        // exports the data.
        Host.Pause(true);
        Host.Pause(false);
        Game.Settle();

        // A new install on the same server: the cat is not owned until sign-in imports the export,
        // which brings back only the normal high score, 900.
        Boot(newServer: false);
        Assert.False(CatTable.catDatas[2].isOwne);
        Game.Tap(Title + "BasicTitle/RankingButton");
        Assert.Equal(new[] { 2500, 900, 7, 12 }, new[] { TBVariable.hasGold, TBVariable.highScore_Survival, TBVariable.playCount_Normal, TBVariable.currentStageID });
        Assert.True(CatTable.catDatas[2].isOwne);
        Assert.True(TBVariable.isClickFaceBookClick && TBVariable.IsRemoveAD && TBVariable.IsGetJapan);
        Assert.Null(Host.Find(Title + "FacebookButton"));
    }

    [Fact]
    public void HotTimeGivesItsGoldOncePerWindowWhenSignedIn()
    {
        // At hour 13 nothing shows before sign-in; signing in shows HotTime_Need and adds 500 to
        // the starting 500.
        Boot(13);
        Assert.Null(Host.Find(Ok + "Desc"));
        Game.Tap(Title + "BasicTitle/RankingButton");
        Assert.Equal(I2.Loc.ScriptLocalization.Get("HotTime_Need"), Game.Text(Ok + "Desc"));
        Assert.Equal(1000, TBVariable.hasGold);
        Game.Tap(Ok + "OkButton");

        // Past the one-minute pause between checks, the same window gives nothing again.
        Host.Find("Canvas/Title(Clone)").GetComponent<TBTitle>().hotTimeCheckTime = DateTime.MinValue;
        Game.Tap(Title + "BasicTitle/MailButton");
        Game.Tap("Canvas/MessagePopup(Clone)/Panel/CloseButton");
        Assert.Null(Host.Find(Ok + "Desc"));
        Assert.Equal(1000, TBVariable.hasGold);
    }

    [Fact]
    public void TheLoadingOverlayShowsWhileARequestRuns()
    {
        Boot();
        Assert.Null(Host.Find("Loading(Clone)"));
        Assert.True(Host.Tap(Title + "BasicTitle/RankingButton"));
        // While the request is pending the overlay's panel is present; Settle lets the request
        // finish, and the overlay is removed.
        Assert.NotNull(Host.Find("Loading(Clone)/Panel"));
        Game.Settle();
        Assert.Null(Host.Find("Loading(Clone)"));
    }

    [Fact]
    public void WithTheServerDownEachCallbackGetsItsFailureAndTheGameGoesOn()
    {
        Boot();
        server.Stop();
        Game.Tap(Title + "BasicTitle/RankingButton");
        Assert.Null(Host.Find(Ok + "Desc"));

        string results = "";
        // The first callback throws, yet the others still run and each gets false: the time falls
        // back to year 1970, the coupon to code 0 with a null item, and import to an empty detail.
        RalvarenWebRequest.GetMailList(success => throw new InvalidOperationException("a callback fails"));
        RalvarenWebRequest.GetCurrentTime((success, time) => results += success + " " + time.Year + ",");
        RalvarenWebRequest.GetMailList(success => results += success + ",");
        RalvarenWebRequest.ConfirmMail("welcome", success => results += success + ",");
        RalvarenWebRequest.ConfirmCoupon("GOLD1000", (success, code, item) => results += success + " " + code + " " + (item == null) + ",");
        RalvarenWebRequest.ExportUserData("{}", (success, info) => results += success + ",");
        RalvarenWebRequest.ImportUserData((success, info, detail) => results += success + " " + detail.Length);
        Game.Settle();
        Assert.Equal("False 1970,False,False,False 0 True,False,False 0", results);

        // Mail still opens, with no messages in it.
        Game.Tap(Title + "BasicTitle/MailButton");
        Assert.NotNull(Host.Find("Canvas/MessagePopup(Clone)"));
        Assert.Null(Host.Find(Mail));
    }
}
