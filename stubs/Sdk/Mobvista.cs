// Stand-in for the Mobvista (MTG) reward video SDK: MVUnity, MVRewardAdsUnity and MVRewardAdInfo.
// No ad network is behind it: a video loads at once and a shown video plays and closes at once,
// converted (watched to the end). Like the native SDK, it reports back by SendMessage to the
// object named "rewardwallBridge": onVideoLoadSuccess, onVideoLoadFail, onAdShow, onShowFail and
// onAdClose (the JSON of an MVRewardAdInfo). A shown video is written on stderr.
using System;
using System.Collections.Generic;
using System.Text.Json;
using UnityEngine;

namespace AssemblyCSharpMVpass
{
    [Serializable]
    public class MVRewardAdInfo
    {
        public bool converted;
        public string rewardName;
    }

    public class MVUnity
    {
        internal static bool initialized = false;

        public static void InitMVSDKInUnity(string appId, string apiKey, string rewardUnitIdForiOS)
        {
            initialized = true;
        }
    }

    public class MVRewardAdsUnity
    {
        const string BridgeName = "rewardwallBridge";

        static readonly HashSet<string> loaded = new HashSet<string>();

        /// <summary>Creates the reward ad of the unit: nothing is loaded yet.</summary>
        public static void sharedInstanceForAndroid(string unitId)
        {
            loaded.Remove(unitId);
        }

        public static void LoadVideoInUnity(string unitId)
        {
            if (!MVUnity.initialized)
            {
                Send("onVideoLoadFail", "SDK not initialized");
                return;
            }
            loaded.Add(unitId);
            Send("onVideoLoadSuccess", unitId);
        }

        /// <summary>Plays the loaded video of the unit to its end; without one, onShowFail.</summary>
        public static void ShowVideoInUnity(string unitId, string customId, string userId)
        {
            if (!loaded.Remove(unitId))
            {
                Send("onShowFail", "video not ready");
                return;
            }
            Console.Error.WriteLine("Mobvista: shows the reward video " + unitId);
            Send("onAdShow", unitId);
            MVRewardAdInfo info = new MVRewardAdInfo { converted = true, rewardName = "Virtual Item" };
            Send("onAdClose", JsonSerializer.Serialize(info, new JsonSerializerOptions { IncludeFields = true }));
        }

        static void Send(string method, string message)
        {
            GameObject bridge = GameObject.Find(BridgeName);
            if (bridge != null)
            {
                bridge.SendMessage(method, message, SendMessageOptions.DontRequireReceiver);
            }
        }
    }
}
