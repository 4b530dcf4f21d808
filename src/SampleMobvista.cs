/*
 * Runs a rewarded-video ad demo on the Mobvista SDK, reading IDs from an assigned MobvistaInfo
 * asset. Awake initializes the SDK, Start resets the UI and registers the Android reward unit, and
 * the public LoadAds and ShowAds load and play a video. The on* handlers each take a message
 * string, log it, and update the buttons or result text, with button state going through
 * setPreload.
 */
using UnityEngine;
using UnityEngine.UI;
using AssemblyCSharpMVpass;
using DrareTor;

public class SampleMobvista: MonoBehaviour
{
    private const string MVSDKApplicationIdForAndroid = "";
    public DrareTor.MobvistaInfo _mobvistaInfo;

    private bool _preload=false;

    public Button _showButton;
    public Button _loadButton;
    public Text _resultText;

    public string _userId = "Your UserId";

    /// <summary>
    /// Unity runs Awake before Start, so the SDK is initialized before Start creates the reward
    /// unit instance.
    /// </summary>
    void Awake()
    {   InitMVSDK();
    }

    void InitMVSDK()
    {
        string appIDForAndroid      = _mobvistaInfo.MVSDKAppIDForAndroid;
        string apiKey               = _mobvistaInfo.MVSDKApiKey;
        string rewardAdUnitIdForiOS = string.Empty;

        MVUnity.InitMVSDKInUnity(appIDForAndroid,apiKey,rewardAdUnitIdForiOS);//SDK初始化
    }

    // Use this for initialization
    void Start()
    {   initUi();

        this.name = "rewardwallBridge";
        string unitId = _mobvistaInfo.KRewardUnitIDForAndroid;

        MVRewardAdsUnity.sharedInstanceForAndroid(unitId);
    }

    /// <summary>
    /// True means a video is loaded, so show is enabled and load is disabled; false reverses both,
    /// so exactly one button is usable.
    /// </summary>
    void setPreload(bool preload)
    {
        _preload = preload;
        if (_preload)
        {
            _showButton.interactable = true;
            _loadButton.interactable = false;
        }
        else
        {
            _showButton.interactable = false;
            _loadButton.interactable = true;
        }
    }

    void initUi()
    {
        _resultText.text = string.Empty;
        _showButton.interactable = false;
        _loadButton.interactable = true;
    }

    void showRewardText(){
        _resultText.text = "잘했어요! 이것저것 줄거에요";
    }

    public void LoadAds()
    {   string unitId = null;
        unitId = _mobvistaInfo.KRewardUnitIDForAndroid;
        MVRewardAdsUnity.LoadVideoInUnity(unitId);
        _resultText.text = string.Empty;
    }

    public void ShowAds()
    {   string unitId = null;
        string customId = string.Empty;

        unitId = _mobvistaInfo.KRewardUnitIDForAndroid;

        // Show Reward Ad 
        setPreload(false); //UI Status for show

        // The show button is already disabled here, so each video needs a fresh LoadAds;
        // onShowFail leaves the buttons in this state.
        MVRewardAdsUnity.ShowVideoInUnity(unitId,customId,_userId);     //media Video play
    }

    /// Event notify
    // Video loaded success (Load Success)
    void onVideoLoadSuccess(string message)
    {
        setPreload(true);
        Debug.Log ("RewardWallLoadSuccess:"+message); 
    }

    // Error (Show Error)
    void onShowFail(string errorMessage)
    {
        Debug.Log ("RewardWallShowFail:"+errorMessage);
    }

    // Video load error (Load Error)
    void onVideoLoadFail(string message)
    {   setPreload(false);
        Debug.Log("RewardWallVideoLoadFail:"+message);
    }

    // Video playing (Video Start Playing)
    void onAdShow(string message)
    {   
        // The reward text appears when playback starts, not when the ad closes.
        showRewardText();
        Debug.Log("RewardWallAdShow:"+message);
    }

    // Close video Ad (Ad Close)
    void onAdClose(string message)
    {   MVRewardAdInfo _rewardAdInfo = new MVRewardAdInfo();
        // Parses the close message as JSON into MVRewardAdInfo; only rewardName is used, and only
        // for logging.
        _rewardAdInfo = JsonUtility.FromJson<MVRewardAdInfo>(message);
        if( _rewardAdInfo != null){
            Debug.Log ("RewardWallOnVideoAdClosed:"+_rewardAdInfo.rewardName);
        }
    }

    // Clicked on ad (Ad Click)
    void onVideoAdClicked(string unitId){
        Debug.Log("RewardWallAdDidClick,unitId:"+unitId);
    }
}
