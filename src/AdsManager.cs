/*
 * Persistent singleton that wraps the Heyzap ad calls for banners, interstitials, rewarded videos
 * and PVP interstitials. Start fetches the first rewarded video and registers one listener for it.
 * ShowVideoReward records which reward the player asked for, and the listener grants that reward
 * when the video completes. TryShowInterstitial gates interstitials by world and level, by a count
 * of games and by a cooldown set with Invoke. PVPInterstitial follows a separate schedule, keeping
 * its counter in PlayerPrefs under "PVPads".
 */
using System;
using UnityEngine;
using Heyzap;

public class AdsManager : MonoBehaviour
{
    /// <summary>
    /// Set in Awake to the first instance. Later copies destroy themselves, so this always points
    /// at the surviving object.
    /// </summary>
    public static AdsManager instance = null;

    private int countGamesForFullscreenAd = 0;
    private int lastestTypeVideoReward = 0;
    private bool is2MinDone = true;

    void Awake()
    {
        // A second copy, for example one loaded with another scene, removes its own GameObject so
        // the counters and the listener stay with the first one.
        if (instance != null && instance != this)
        {
            Destroy(this.gameObject);
        }
        else
        {
            instance = this;

            // Keeps the object across scene loads, so the game counter and the cooldown survive
            // level changes.
            DontDestroyOnLoad(this.gameObject);
        }
    }
	
	void Start ()
    {
        HeyzapAds.Start("YOUR_HEYZAP_PUBLISHER_ID", 0);

        HZIncentivizedAd.Fetch();

        // On a completed video, type 1 sets double health and replays the level, and type 2
        // completes the current level and moves to the next. Any other type, and any incomplete
        // result, grants nothing.
        HZIncentivizedAd.AdDisplayListener listener = delegate (string adState, string adTag) {
            if (adState.Equals("incentivized_result_complete"))
            {
                if(lastestTypeVideoReward == 1)
                {
                    if (LevelProgressManager.instance)
                    {
                        LevelProgressManager.instance.isDoubleHealth = true;
                    }

                    MenuInGame menuInGame = GameObject.FindObjectOfType<MenuInGame>();
                    if (menuInGame)
                    {
                        menuInGame.ClickReplay();
                    }
                }
                else if (lastestTypeVideoReward == 2)
                {
                    if (LevelProgressManager.instance)
                    {
                        LevelProgressManager.instance.CompleteCurrentLevel(0);
                    }

                    MenuInGame menuInGame = GameObject.FindObjectOfType<MenuInGame>();
                    if (menuInGame)
                    {
                        menuInGame.ClickNext();
                    }
                }
            }
            if ( adState.Equals("incentivized_result_incomplete") ) {
                // The user did not watch the ad to completion, and should not be rewarded
            }
        };
        // Resets the PVP counter on every launch, so each session starts its count at zero.
        PlayerPrefs.SetInt("PVPads", 0);

        HZIncentivizedAd.SetDisplayListener(listener);
    }

    #region Banner Ad functions
    public void ShowBanner ()
    {
        
        HZBannerAd.ShowWithOptions(new HZBannerShowOptions {
            Position = HZBannerShowOptions.POSITION_BOTTOM
        });

    }

    public void HideBanner()
    {
        HZBannerAd.Hide();
    }
    #endregion

    #region Interstitial Ad functions
    public void TryShowInterstitial ()
    {
        countGamesForFullscreenAd++;

        if (LevelProgressManager.instance)
        {
            // No interstitial is shown in world 0 until the level index is above 2.
            if(LevelProgressManager.instance.currentWorldIndex > 0 || LevelProgressManager.instance.currentLevelIndex > 2)
            {
                // Example: from a reset counter, the third call with the cooldown over shows an
                // ad. The counter then resets, and Done2Mins clears the cooldown 60 seconds later.
                if (is2MinDone && countGamesForFullscreenAd >= 3)
                {
                    HZInterstitialAd.Show();
                    Debug.Log("Show Interstitial Ad");
                    countGamesForFullscreenAd = 0;
                    is2MinDone = false;
                    Invoke("Done2Mins", 60f);
                }
            }
        }
    }

    void Done2Mins ()
    {
        is2MinDone = true;
    }
    #endregion

    // Video Reward
    public void ShowVideoReward (int type)
    {
        lastestTypeVideoReward = type;
        // After a rewarded video, three more games are needed before an interstitial.
        countGamesForFullscreenAd = 0;

        HZIncentivizedAd.Show();

        // Fetches the next video right after showing one, so IsAvailableVideoReward can turn true
        // again.
        HZIncentivizedAd.Fetch();
    }

    public bool IsAvailableVideoReward ()
    {
         return HZIncentivizedAd.IsAvailable();
    }
    public void TestSuite ()
    {
        HeyzapAds.ShowMediationTestSuite();
    }
    DateTime date;
    bool firstPVPPlay = true;
    /// <summary>
    /// The first call skips the time check, because date still holds its default value. Later calls
    /// show an ad at once if more than 90 seconds have passed. Otherwise the stored counter is
    /// used: starting from 0 it goes 1, 2, 3, and the fourth call finds 3, shows an ad and resets
    /// it to 0.
    /// </summary>
    public void PVPInterstitial ()
    {
        int interVal = 3;
        int maxTime = 90;
        if (firstPVPPlay == true)
        {
            firstPVPPlay = false;
        } else
        {
            // Math.Abs makes the test independent of which time is subtracted from which.
            if (Math.Abs(date.Subtract(DateTime.Now).TotalSeconds) > maxTime)
            {
                HZInterstitialAd.Show();
                date = DateTime.Now;
                PlayerPrefs.SetInt("PVPads", 0);
                return;
            }
        }
        if (PlayerPrefs.HasKey("PVPads"))
        {
            if (PlayerPrefs.GetInt("PVPads") == interVal)
            {
                HZInterstitialAd.Show();
                PlayerPrefs.SetInt("PVPads", 0);
            }
            else
            {
                PlayerPrefs.SetInt("PVPads", PlayerPrefs.GetInt("PVPads") + 1);
            }
            // Every call that finds the key restarts the 90-second window, whether or not it
            // showed an ad.
            date = DateTime.Now;
        }
        else
        {
            // If the key is missing, the call only creates it and leaves date unchanged.
            PlayerPrefs.SetInt("PVPads", 0);
        }
    }
}
