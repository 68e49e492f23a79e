// Stand-in for the Heyzap ads SDK: no ad network; the banner, interstitial and rewarded video keep
// their state in public static members (read by the host's `show`) and Debug.Log what they do.
using UnityEngine;

namespace Heyzap
{
    public static class HeyzapAds
    {
        public static void Start(string publisherId, int options)
        {
            Debug.Log("Heyzap: start " + publisherId);
        }

        public static void ShowMediationTestSuite()
        {
            Debug.Log("Heyzap: mediation test suite");
        }
    }

    public class HZBannerShowOptions
    {
        public const string POSITION_BOTTOM = "bottom";

        public string Position = POSITION_BOTTOM;
    }

    public static class HZBannerAd
    {
        public static bool IsShowing { get; private set; }
        public static string Position { get; private set; }

        public static void ShowWithOptions(HZBannerShowOptions options)
        {
            IsShowing = true;
            Position = options.Position;
            Debug.Log("Heyzap: banner shown at " + Position);
        }

        public static void Hide()
        {
            IsShowing = false;
            Debug.Log("Heyzap: banner hidden");
        }
    }

    public static class HZInterstitialAd
    {
        public static int ShowCount { get; private set; }

        public static void Show()
        {
            ShowCount++;
            Debug.Log("Heyzap: interstitial shown (" + ShowCount + ")");
        }
    }

    public static class HZIncentivizedAd
    {
        public delegate void AdDisplayListener(string state, string tag);

        const string DefaultTag = "default";

        static bool available;
        static AdDisplayListener listener;

        public static int ShowCount { get; private set; }

        public static void Fetch()
        {
            available = true;
            Debug.Log("Heyzap: video fetched");
        }

        public static bool IsAvailable()
        {
            return available;
        }

        public static void SetDisplayListener(AdDisplayListener displayListener)
        {
            listener = displayListener;
        }

        // Plays the fetched video to its end at once; it must be fetched again for the next one.
        public static void Show()
        {
            if (!available)
            {
                Debug.Log("Heyzap: no video available");
                return;
            }

            available = false;
            ShowCount++;
            Debug.Log("Heyzap: video shown (" + ShowCount + ")");
            if (listener != null)
            {
                listener("incentivized_result_complete", DefaultTag);
            }
        }
    }
}
