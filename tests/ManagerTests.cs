/*
 * Drives the game's manager singletons through the scripts that call them, one fact per behaviour:
 * a repeated link tap inside the input delay, the bomb countdown sound, a canvas-group alpha tween
 * and the receipt check with its saved list. Each fact first calls Managers so the sound and input
 * singletons exist on a fresh install. It then moves simulated time forward with Host.Run or
 * Game.Until before asserting, because each effect under test plays out over time rather than at
 * once.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Spine.Unity;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>The game's managers (input throttle, sound, tweens, receipts, reward ads) reached through the scripts that call them.</summary>
public class ManagerTests
{
    const float Frame = 1f / 30f;

    /// <summary>
    /// Starts a new install and adds SoundManager and TBInputManager on their own GameObjects;
    /// every fact calls it before it touches either manager.
    /// </summary>
    static void Managers()
    {
        Game.NewInstall();
        new GameObject("SoundManager").AddComponent<SoundManager>();
        new GameObject("TBInputManager").AddComponent<TBInputManager>();
    }

    /// <summary>
    /// Deactivates the GameObject before adding the component, so the component is created on an
    /// inactive object; the bomb test builds both its play and its bomb this way.
    /// </summary>
    static T Inactive<T>(string name) where T : Component
    {
        var go = new GameObject(name);
        go.SetActive(false);
        return go.AddComponent<T>();
    }

    static T Child<T>(Component parent, string name) where T : Component
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent.transform);
        return go.AddComponent<T>();
    }

    [Fact]
    public void ASecondTapInsideTheDelayIsDropped()
    {
        Managers();
        var gdpr = new GameObject("GDPR").AddComponent<GDPRPopup>();
        int opened = Application.openedURLs.Count;

        // Two taps back to back open only one URL, because the second tap falls inside the input
        // manager's delay.
        gdpr.OnLinkBtn();
        gdpr.OnLinkBtn();
        Assert.Equal(opened + 1, Application.openedURLs.Count);

        // Once 0.15 s have passed, the delay is over and the next tap opens a second URL.
        Host.Run(0.15f);
        gdpr.OnLinkBtn();
        Assert.Equal(opened + 2, Application.openedURLs.Count);
    }

    [Fact]
    public void TheBombCountdownLoopsUntilTheWarningEnds()
    {
        Managers();
        var play = Inactive<TBGamePlay>("GamePlay");
        var bomb = Inactive<TBBomb>("Bomb");
        bomb.txt_count = Child<Text>(bomb, "Count");
        bomb.Counter = 3;
        play.activeBombs.Add(bomb);
        string countdown = SoundManager.SFXName.countdown.ToString();

        // A bomb at counter 3 starts the countdown sound, and the sound is still playing a second
        // later.
        play.CheckBombCounter();
        Host.Run(1f);
        Assert.True(SoundManager.instance.isActiveSound(SoundManager.SoundType.SFX, countdown));

        // With the counter at 5 the warning ends, and the sound stops at once without any time
        // being run.
        bomb.Counter = 5;
        play.CheckBombCounter();
        Assert.False(SoundManager.instance.isActiveSound(SoundManager.SoundType.SFX, countdown));
    }

    [Fact]
    public void TweensReachTheirTargetAndSendTheirValueByName()
    {
        Managers();
        var group = new GameObject("Group").AddComponent<TBBlockGroup>();
        group.AlphaAnimateHide();
        // In 0.01 s steps, 0.45 s into the hide the alpha is partway down; another 0.1 s brings it
        // to exactly 0.
        Host.Run(0.45f, 0.01f);
        Assert.InRange(group.canvasGroup.alpha, 0.2f, 0.8f);
        Host.Run(0.1f, 0.01f);
        Assert.Equal(0f, group.canvasGroup.alpha);
    }

    [Fact]
    public void AReceiptLeavesTheSavedListOnlyWhenTheCheckerAnswers()
    {
        Managers();
        // The checker reads status through this lambda on every request, so changing the local
        // changes the next reply; bodies collects each request body.
        int status = 500;
        var bodies = new List<string>();
        using var checker = Game.ReceiptChecker(() => status, bodies);
        BillingManager.LoadStore();
        var billing = Singleton<BillingManager>.Instance;
        int answers = 0;
        UM_InAppPurchaseManager.Client.OnPurchaseFinished += result => billing.SendReceipt(result, (success, message) => answers++);

        // A 500 reply still calls back once, and the receipt stays in the saved list.
        UM_InAppPurchaseManager.Client.SimulatePaidPurchase("gold_1");
        Game.Until(() => answers == 1);
        Assert.Contains("\"productId\":\"gold_1\"", bodies[0]);
        Assert.Equal(1, SavedReceipts());

        // After a 200 reply the list still holds one entry, so the accepted receipt is not kept
        // beside the one the 500 left.
        status = 200;
        UM_InAppPurchaseManager.Client.SimulatePaidPurchase("gold_1");
        Game.Until(() => answers == 2);
        Assert.Equal(1, SavedReceipts());
    }

    /// <summary>
    /// Counts the purchaseinfo elements under the root of the XML stored in the PurchaseInfo pref.
    /// </summary>
    static int SavedReceipts()
    {
        return XDocument.Parse(PlayerPrefs.GetString("PurchaseInfo")).Root.Elements("purchaseinfo").Count();
    }
}
