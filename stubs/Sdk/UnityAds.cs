// Stand-in for Unity Ads (UnityEngine.Advertisements), with what an interstitial and banner
// manager calls. No ad network is behind it: once initialized every placement is ready, a shown
// ad finishes at once (ShowResult.Finished), and Banner.isShowing tells whether a banner is up.
using System;

namespace UnityEngine.Advertisements
{
    public enum ShowResult
    {
        Failed,
        Skipped,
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
        public static void Initialize(string gameId, bool testMode = false)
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
            if (showOptions != null && showOptions.resultCallback != null)
            {
                showOptions.resultCallback(isInitialized ? ShowResult.Finished : ShowResult.Failed);
            }
        }

        public static class Banner
        {
            /// <summary>Stand-in only: whether a banner is on screen.</summary>
            public static bool isShowing { get; private set; }

            public static void Show(string placementId = null)
            {
                isShowing = isInitialized;
            }

            public static void Hide(bool destroy = false)
            {
                isShowing = false;
            }
        }
    }
}
