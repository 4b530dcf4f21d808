using System;
using AssemblyCSharpMVpass;
using UnityEngine;
using UnityEngine.Advertisements;

/// <summary>
/// Ads. The reward video goes through Mobvista, whose SDK answers by SendMessage to the object
/// named "rewardwallBridge", so this object takes that name. Interstitials and the banner go
/// through Unity Ads and stop once ads are removed (TBVariable.IsRemoveAD). Every callback is
/// called, whether an ad was shown or not.
/// </summary>
public class ADManager : Singleton<ADManager>
{
    private const string MVSDKAppIDForAndroid = "YOUR_ANDROID_APP_ID";
    private const string MVSDKApiKey = "YOUR_MVSDK_API_KEY";
    private const string RewardUnitID = "YOUR_ANDROID_REWARD_UNIT_ID";

    private const string UnityAdsGameID = "YOUR_UNITY_ADS_GAME_ID";
    private const string InterstitialPlacement = "video";
    private const string BannerPlacement = "banner";

    private Action<bool> m_rewardCallback = null;

    void Awake()
    {
        DontDestroyOnLoad(gameObject);
        this.name = "rewardwallBridge";

        MVUnity.InitMVSDKInUnity(MVSDKAppIDForAndroid, MVSDKApiKey, string.Empty);
        MVRewardAdsUnity.sharedInstanceForAndroid(RewardUnitID);

        Advertisement.Initialize(UnityAdsGameID);
    }

    #region Reward
    public void LoadMTGRewardVideo()
    {
        MVRewardAdsUnity.LoadVideoInUnity(RewardUnitID);
    }

    /// <summary>
    /// callback(true) when the video was watched to the end; false when it was not loaded, failed
    /// or was closed early.
    /// </summary>
    public void ShowRewardAD(Action<bool> callback)
    {
        m_rewardCallback = callback;
        MVRewardAdsUnity.ShowVideoInUnity(RewardUnitID, string.Empty, TBVariable.userId);
    }

    void onShowFail(string errorMessage)
    {
        RewardFinished(false);
    }

    /// <summary>
    /// The next video is loaded as soon as one closes, because a shown video cannot be shown again.
    /// </summary>
    void onAdClose(string message)
    {
        MVRewardAdInfo rewardAdInfo = JsonUtility.FromJson<MVRewardAdInfo>(message);
        RewardFinished(rewardAdInfo != null && rewardAdInfo.converted);
        LoadMTGRewardVideo();
    }

    private void RewardFinished(bool success)
    {
        // Cleared before the call, so a callback may ask for another ad.
        var callback = m_rewardCallback;
        m_rewardCallback = null;

        if (callback != null)
        {
            callback(success);
        }
    }
    #endregion

    #region Interstitial
    public bool IsInterstisialsAdReady
    {
        get { return Advertisement.IsReady(InterstitialPlacement); }
    }

    public void RequestInterstitial()
    {
        if (!Advertisement.isInitialized)
        {
            Advertisement.Initialize(UnityAdsGameID);
        }
    }

    public void ShowInterstitialAd(Action callback = null)
    {
        if (TBVariable.IsRemoveAD || !IsInterstisialsAdReady)
        {
            if (callback != null)
            {
                callback();
            }
            return;
        }

        ShowOptions options = new ShowOptions();
        options.resultCallback = (result) =>
        {
            if (callback != null)
            {
                callback();
            }
        };
        Advertisement.Show(InterstitialPlacement, options);
    }
    #endregion

    #region Banner
    public void ShowBanner()
    {
        if (!TBVariable.IsRemoveAD)
        {
            Advertisement.Banner.Show(BannerPlacement);
        }
    }

    public void HideBanner()
    {
        Advertisement.Banner.Hide();
    }
    #endregion
}
