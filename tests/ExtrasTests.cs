/*
 * Runs the title screen's side features end to end: the Japanese-language gold grant and the share
 * reward, rating and more-games links, the settings panels, analytics and ad-library call logs,
 * the ad sample screen, animated screen parts, the web request queue and the product button. Most
 * tests start with consent already given, so the title is up at once. Library calls are checked
 * through the call strings they record. Log captures Console.Error for the length of one action,
 * so Debug.Log output can be asserted on.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using I2.Loc;
using IgaworksUnityAOS;
using Toast.Analytics;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Title rewards (J15), links (J16), settings (J17), analytics (J22), the ad SDK sample (J23), screen parts
/// (J25) and library calls (J26).</summary>
public class ExtrasTests
{
    /// <summary>
    /// Prefixes for title and OK-popup controls. Each tap path appends a child name.
    /// </summary>
    const string Title = "Canvas/Title(Clone)/";
    const string Ok = "Canvas/OkPopup(Clone)/";
    const float Frame = 1f / 30f;

    /// <summary>What Debug.Log writes while the action runs.</summary>
    static string Log(Action action)
    {
        // The previous writer is restored in finally, so an action that throws never leaves later
        // output going into this StringWriter.
        TextWriter err = Console.Error;
        var log = new StringWriter();
        Console.SetError(log);
        try { action(); }
        finally { Console.SetError(err); }
        return log.ToString();
    }

    [Fact]
    public void JapaneseGoldComesOnceWhenSignedInAndTheFacebookShareRewardsOnTheReturn()
    {
        Game.Start(consented: true);
        // The language is set after start and before the tap, so the check happens when ranking is
        // pressed.
        Application.systemLanguage = SystemLanguage.Japanese;
        Game.Tap(Title + "BasicTitle/RankingButton");
        Assert.Equal(ScriptLocalization.Get("Japan_Need"), Game.Text(Ok + "Desc"));
        // The first ranking tap under Japanese shows the sign-in notice and grants the gold once.
        Assert.Equal(20500, TBVariable.hasGold);
        Game.Tap(Ok + "OkButton");

        // Yes on the share popup adds 2000 at once, taking 20500 to 22500, and opens one URL. The
        // reward popup only appears after a pause and resume, and by then the share button is
        // gone.
        Game.Tap(Title + "FacebookButton");
        Game.Tap("Canvas/YesNoPopup(Clone)/OkButton");
        Assert.Equal(22500, TBVariable.hasGold);
        Assert.StartsWith("https://twitter.com/intent/tweet", Assert.Single(Application.openedURLs));
        Assert.Null(Host.Find("Canvas/FaceBookRewardPopup(Clone)"));
        Host.Pause(true);
        Host.Pause(false);
        Game.Settle();
        Assert.NotNull(Host.Find("Canvas/FaceBookRewardPopup(Clone)"));
        Assert.Null(Host.Find(Title + "FacebookButton"));

        // After a restart the grant is not repeated: no notice appears and the gold stays at
        // 22500.
        Game.Restart();
        Application.systemLanguage = SystemLanguage.Japanese;
        Game.Tap(Title + "BasicTitle/RankingButton");
        Assert.Null(Host.Find(Ok + "Desc"));
        Assert.Equal(22500, TBVariable.hasGold);
    }

    [Fact]
    public void RateOpensThePlatformsStorePageAndMoreGamesItsPage()
    {
        Game.Start(consented: true);
        Game.Tap(Title + "RateButton");
        Game.Tap(Title + "MoreGamesButton");
        // Switching the platform after two taps makes the third Rate open AppStoreURL instead of
        // PlayStoreURL.
        Application.platform = RuntimePlatform.IPhonePlayer;
        Game.Tap(Title + "RateButton");
        Assert.Equal(new[] { TBVariable.PlayStoreURL, "http://games.example/games.html", TBVariable.AppStoreURL }, Application.openedURLs);
    }

    [Fact]
    public void SettingsShowTheCouponAndCreditPanelsAndEachCloseShutsThePopup()
    {
        Game.Start(consented: true);
        const string Panel = "Canvas/SettingPopup(Clone)/Panel/";
        // The empty part shuts the popup from its main close button. The others open a panel first
        // and must shut the whole popup from that panel's own close button.
        foreach (string part in new[] { "Coupon", "Credit", "" })
        {
            Game.Tap(Title + "BasicTitle/SettingButton");
            if (part != "")
            {
                Game.Tap(Panel + part + "Button");
                Assert.NotNull(Host.Find(Panel + part + "Panel"));
            }
            Game.Tap(Panel + (part != "" ? part + "Panel/" : "") + "CloseButton");
            Assert.Null(Host.Find("Canvas/SettingPopup(Clone)"));
        }
    }

    [Fact]
    public void AnalyticsRecordActivationPausesTheTitlesPopupCleanupAndAStageClear()
    {
        Game.Start(consented: true);
        Host.Pause(true);
        Host.Pause(false);
        // Start initializes the SDK and traces activation. A pause and resume then add
        // deactivation followed by activation.
        Assert.Equal(new[] { "initializeSdk(YOUR_APP_KEY, YOUR_COMPANY_ID, 1.0, False)", "traceActivation()", "traceDeactivation()", "traceActivation()" }, GameAnalytics.calls);

        Game.Tap(Title + "StageButton");
        // Opening a stage first destroys all popups on the live-ops side.
        Assert.Equal(new[] { "destroyAllPopups()" }, IgaworksUnityPluginAOS.LiveOps.calls);
        Game.Tap("Canvas/TutorialPopup_2(Clone)/NextButton");
        Game.Tap("Canvas/TutorialPopup_2(Clone)/NextButton");
        // The stage's colour goals are met, so the next piece placed clears it.
        TBGamePlay.instance.remainBlockCount = new int[3];
        // Drags from (300,970) to (320,416) to place a piece. The 3 s run gives the clear screen
        // time to appear.
        Host.Drag(300, 970, 320, 416);
        Host.Run(3f);
        Assert.NotNull(Host.Find("Canvas/StageClear(Clone)"));
        // Stage 1's clear is reported under its number padded to three digits, once as a
        // first-time event and once as retention.
        Assert.Equal(new[] { "firstTimeExperience(StageClear_001)", "retention(StageClear_001)" }, IgaworksUnityPluginAOS.Adbrix.calls);
    }

    [Fact]
    public void TheSampleScreenLoadsThenShowsTheVideoWithItsRewardTextAndLogsTheRewardOnClose()
    {
        const string Sample = "Canvas/rewardwallBridge/";
        Game.NewInstall();
        // The show button starts disabled. Loading enables it, showing disables it again, and
        // closing the video logs the reward name.
        Boot.Sample();
        Host.Step(Frame);
        Assert.False(Host.Find(Sample + "ShowButton").GetComponent<Button>().interactable);
        string log = Log(() =>
        {
            Assert.True(Host.Tap(Sample + "LoadButton"));
            Assert.True(Host.Find(Sample + "ShowButton").GetComponent<Button>().interactable);
            Assert.True(Host.Tap(Sample + "ShowButton"));
        });
        Assert.Equal("잘했어요! 이것저것 줄거에요", Game.Text(Sample + "Result"));
        Assert.False(Host.Find(Sample + "ShowButton").GetComponent<Button>().interactable);
        Assert.Contains("RewardWallOnVideoAdClosed:Virtual Item", log);
    }

    [Fact]
    public void ScreenPartsMoveAsTheirScriptsSay()
    {
        Game.Start(consented: true);
        Host.Step(Frame);
        CanvasScaler scaler = Host.Find("Canvas").GetComponent<CanvasScaler>();
        // A value of 1 matches the canvas to the screen's height.
        Assert.Equal(1f, scaler.matchWidthOrHeight);
        // Taps on pixels below 0.1 alpha miss the cat shop button.
        Assert.Equal(0.1f, Host.Find(Title + "CatShopButton").GetComponent<Image>().alphaHitTestMinimumThreshold);
        var play = Host.Find(Title + "PlayButton").GetComponent<RaycastFilter>();
        // At the same x, the filter accepts y 360 and rejects y 300.
        Assert.True(play.IsRaycastLocationValid(new Vector2(360, 360), null));
        Assert.False(play.IsRaycastLocationValid(new Vector2(360, 300), null));

        // The logo bobs up by its power (6) at half its 2 s loop; the play button's glow pulses to 0.4 and back.
        Transform logo = Host.Find(Title + "BasicTitle/Logo").transform;
        Image glow = Host.Find(Title + "PlayButton/Glow").GetComponent<Image>();
        // At 0.75 s the glow is near its 0.4 peak. At 1 s the logo sits 6 above 330, at 1.5 s the
        // glow is back near 0, and at 2 s the logo is home.
        Host.Run(0.75f);
        Assert.InRange(glow.color.a, 0.35f, 0.4f);
        Host.Run(0.25f);
        Assert.Equal(336f, logo.localPosition.y, 0);
        Host.Run(0.5f);
        Assert.InRange(glow.color.a, 0f, 0.05f);
        Host.Run(0.5f);
        Assert.Equal(330f, logo.localPosition.y, 0);
        // A part set off the plane and with only a y curve moves on y alone.
        var part = new GameObject("Part").AddComponent<AutoMoveAnimate>();
        // A flat curve at 1 puts y at 20 + 6 = 26 by 0.5 s, while x and the off-plane z of 5 stay
        // put.
        part.SetOriginalPosition(new Vector3(10, 20, 5));
        part.curveY = new AnimationCurve(new Keyframe(0, 1), new Keyframe(1, 1));
        part.curveYLength = 1;
        Host.Run(0.5f);
        Assert.Equal(new Vector3(10, 26, 5), part.transform.localPosition);

        // The title cat idles for 10 s, then plays its action once.
        var cat = Host.Find(Title + "Cat/Model").GetComponent<Spine.Unity.SkeletonGraphic>();
        Assert.Equal("title_idle", cat.AnimationState.GetCurrent(0).Animation.Name);
        // The 2.5 s already run plus 8.1 s passes the 10 s idle, so the action is playing.
        Host.Run(8.1f);
        Assert.Contains("Title(Clone)/Cat/Model [210,530 300x300] SkeletonGraphic(fat_00 title_action a=1)", Host.Dump());

        Game.Tap(Title + "StageButton");
        // Stage mode gives the play screen the stage sky. Normal mode, switched in directly, gives
        // the normal sky.
        Assert.Equal("sky_stage", Host.Find("Canvas/GamePlay(Clone)").GetComponent<Image>().sprite.name);
        Game.Tap("Canvas/TutorialPopup_2(Clone)/NextButton");
        Game.Tap("Canvas/TutorialPopup_2(Clone)/NextButton");
        // The drag's begin handler writes through Debug.Log, which Log captures.
        Assert.Contains("OnBeginDrag : ", Log(() => Host.Drag(300, 970, 320, 416)));

        TBGamePlay.GamePlayMode = TBGameMode.normal;
        TBGameController.instance.ChangeMainUI(TBWindowType.GamePlay);
        Host.Step(Frame);
        Assert.Equal("sky_normal", Host.Find("Canvas/GamePlay(Clone)").GetComponent<Image>().sprite.name);
        // Against a 1080x1920 reference, the screen's height matched gives the canvas scale 2/3 and the reference's size.
        scaler.referenceResolution = new Vector2(1080, 1920);
        Host.Step(Frame);
        // With height matched, the scale is screen height over 1920. A scale of 2/3 means a
        // 1280-high screen, and the canvas then takes the reference's 1920 height.
        Assert.Equal(2f / 3f, scaler.transform.localScale.x, 4);
        Assert.Equal(1920f, ((RectTransform)scaler.transform).sizeDelta.y, 2);
    }

    [Fact]
    public void AsyncWebRequestRunsItsQueueInOrderAndTakesTheStatusFromTheError()
    {
        Game.NewInstall();
        // The listener answers exactly three requests. /ok gets 200 and any other path 404, and
        // each body echoes the method, query and request body.
        string url = Game.FreeLoopbackUrl();
        var listener = new HttpListener();
        listener.Prefixes.Add(url);
        listener.Start();
        var server = new Thread(() =>
        {
            for (int i = 0; i < 3; i++)
            {
                HttpListenerContext c = listener.GetContext();
                c.Response.StatusCode = c.Request.Url.AbsolutePath == "/ok" ? 200 : 404;
                byte[] body = System.Text.Encoding.UTF8.GetBytes(c.Request.HttpMethod + c.Request.Url.Query + " " + new StreamReader(c.Request.InputStream).ReadToEnd());
                c.Response.OutputStream.Write(body, 0, body.Length);
                c.Response.Close();
            }
        });
        server.Start();

        // A server whose certificate is self-signed, for 127.0.0.1.
        var request = new CertificateRequest("CN=127.0.0.1", RSA.Create(2048), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        var names = new SubjectAlternativeNameBuilder();
        names.AddIpAddress(IPAddress.Loopback);
        request.CertificateExtensions.Add(names.Build());
        X509Certificate2 certificate = request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddDays(1));
        var tls = new TcpListener(IPAddress.Loopback, 0);
        tls.Start();
        new Thread(() =>
        {
            using (TcpClient client = tls.AcceptTcpClient())
            using (var stream = new SslStream(client.GetStream()))
            {
                try
                {
                    // Handshake or write exceptions are swallowed on this background thread. The
                    // request sent to it is expected to come back Unknown.
                    stream.AuthenticateAsServer(certificate);
                    stream.Write(System.Text.Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: 2\r\nConnection: close\r\n\r\nhi"));
                }
                catch (Exception) { }
            }
        }) { IsBackground = true }.Start();

        var results = new List<string>();
        // The five requests queue and finish in order. A space becomes %20 in the POST body and &
        // becomes %26 in the GET query. The 404 maps to NotFound even though its callback throws,
        // and the port 9 and TLS requests give Unknown.
        AsyncWebRequest.Post(url + "ok", new Dictionary<string, string> { { "id", "a b" }, { "n", "1" } }, (status, data) => results.Add(status + " " + data));
        AsyncWebRequest.Get(url + "ok", new Dictionary<string, string> { { "id", "a&b" } }, (status, data) => results.Add(status + " " + data));
        AsyncWebRequest.Get(url + "missing", null, (status, data) => { results.Add(status + " " + data); throw new InvalidOperationException(); });
        AsyncWebRequest.Post("http://127.0.0.1:9/", new Dictionary<string, string> { { "n", "1" } }, (status, data) => results.Add(status + " " + data));
        AsyncWebRequest.Get("https://127.0.0.1:" + ((IPEndPoint)tls.LocalEndpoint).Port + "/", null, (status, data) => results.Add(status + " " + data));
        Game.Until(() => results.Count == 5);
        // One more frame lets the queue's object go, so no object named TAG remains.
        Host.Step(Frame);
        listener.Stop();
        tls.Stop();
        Assert.Equal(new[] { "Ok POST id=a%20b&n=1", "Ok GET?id=a%26b ", "NotFound ", "Unknown ", "Unknown " }, results);
        Assert.Null(GameObject.Find(AsyncWebRequest.TAG));
    }

    [Fact]
    public void ProductButtonShowsThePriceAndPassesTheBillingAnswerOnAndTheOtherLibraryCallsAnswer()
    {
        Game.Start(consented: true);
        UM_GameServiceManager.Instance.Connect();
        string key = ProductTable.products.Keys.First();
        var go = new GameObject("Product");
        // The object stays inactive while the fields are assigned, so the button's enable step
        // runs only once productID, txt_price and buyAction are set.
        go.SetActive(false);
        var button = go.AddComponent<ProductButton>();
        button.productID = key;
        button.txt_price = go.AddComponent<Text>();
        button.buyAction = new ProductButton.BuyCallBack();
        var answers = new List<string>();
        button.buyAction.AddListener((id, success, message) => answers.Add(id + " " + success + " " + message));
        go.SetActive(true);
        // The currency is shown at size 22 and the amount at size 30.
        Assert.Equal("<size=22>USD</size><size=30>0.99</size>", button.txt_price.text);
        button.OnClickButton();
        // A failed purchase reaches the listener as the id, false and the message.
        Assert.Equal(new[] { key + " False error" }, answers);

        Singleton<AnalyticsManager>.Instance.TraceEvent("purchase", key, "fail", "", 0.99, 1);
        // The call is recorded with its arguments in order, and the empty label stays empty.
        Assert.Equal("traceEvent(purchase, " + key + ", fail, , 0.99, 1)", GameAnalytics.calls.Last());
    }
}
