// Stand-in for Unity Ads (UnityEngine.Advertisements), with what an interstitial and banner
// manager calls. No ad network is behind it: once initialized every placement is ready, a shown
// ad finishes at once (ShowResult.Finished). What is shown is written on stderr.
using System;

namespace UnityEngine.Advertisements
{
    public enum ShowResult
    {
        Failed,
        Finished
    }

    public class ShowOptions
    {
        public Action<ShowResult> resultCallback;
    }

    public static class Advertisement
    {
        public static bool isInitialized { get; private set; }

        /// <summary>Starts the SDK; no banner is up yet.</summary>
        public static void Initialize(string gameId)
        {
            isInitialized = true;
            Banner.Hide();
        }

        public static bool IsReady(string placementId = null)
        {
            return isInitialized;
        }

        /// <summary>Shows the ad, which finishes at once; before Initialize it fails.</summary>
        public static void Show(string placementId = null, ShowOptions showOptions = null)
        {
            if (isInitialized)
            {
                Console.Error.WriteLine("Unity Ads: shows the ad " + placementId);
            }
            if (showOptions != null && showOptions.resultCallback != null)
            {
                showOptions.resultCallback(isInitialized ? ShowResult.Finished : ShowResult.Failed);
            }
        }

        public static class Banner
        {
            public static void Show(string placementId = null)
            {
                Console.Error.WriteLine("Unity Ads: shows the banner " + placementId);
            }

            public static void Hide()
            {
            }
        }
    }
}
