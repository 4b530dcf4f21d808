/*
 * Holds the Mobvista SDK API key and per-platform app and reward unit IDs as an editable asset;
 * SampleMobvista reads only the key and the Android values.
 */
using UnityEngine;


namespace DrareTor
{
    public class MobvistaInfo : ScriptableObject
    {
        [SerializeField]
        public string MVSDKApiKey = "YOUR_MVSDK_API_KEY";
        [SerializeField]
        public string MVSDKAppIDForiOS = "YOUR_IOS_APP_ID";
        [SerializeField]
        public string MVSDKAppIDForAndroid = "YOUR_ANDROID_APP_ID";
        [SerializeField]
        public string KRewardUnitIDForiOS = "YOUR_IOS_REWARD_UNIT_ID";
        [SerializeField]
        public string KRewardUnitIDForAndroid = "YOUR_ANDROID_REWARD_UNIT_ID";
    }
}
