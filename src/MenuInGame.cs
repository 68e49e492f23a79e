/*
 * Drives the in-game HUD and its overlays. The play, pause, game-over and win panels are switched
 * as a set, with Time.timeScale at 0 while paused and set back to 1 on the paths that resume or
 * leave the level. Start captures the health bar width, shows the bullet icon and the control pad
 * chosen in the saved settings, and starts game music. GameOver and Win end a level: each ignores
 * the call if the other has already run, disables the hero, shows ads and records progress in
 * LevelProgressManager. That manager's per-level game-over count decides which retry offer
 * appears.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class MenuInGame : MonoBehaviour
{


    public GameObject panelPlay;
    public GameObject panelPause;
    public GameObject panelGameOver;
    public GameObject panelWin;
    public GameObject panelOpenNewWorld;
    public GameObject panelGameOverTypeNone;
    public GameObject panelGameOverTypeX2;
    public GameObject panelGameOverTypeSkip;
    public GameObject panelX2Plashka;

    public GameObject iconBulletOne;
    public GameObject iconBulletTriple;
    public GameObject iconBulletCurve;
    public GameObject iconBulletCurveMine;
    public GameObject iconBulletTarget;
    public GameObject iconBulletPower;

    public RectTransform healthRectTransform;
    /// <summary>
    /// Health bar width read in Start. RefreshHealthBar scales from it, so it must be captured
    /// before any health update.
    /// </summary>
    private float healthStartWidth;

    public Selectable buttonNext;
    public GameObject buttonNextEnableState;
    public GameObject buttonNextDisableState;

    public GameObject panelControlPadTap;
    public GameObject panelControlPadTapLeft;
    public GameObject panelControl2Pads;
    public GameObject panelControl2PadsLeft;
    public GameObject panelControl2PadsAutoShoot;
    public GameObject panelControl2PadsLeftAutoShoot;
    public GameObject panelControlPadShootAim;
    public GameObject panelControlPadShootAimLeft;

    public GameObject star1;
    public GameObject star2;
    public GameObject star3;

    public GameObject[] previewImages;

    public GameObject panelTutorial;

    /// <summary>
    /// World index returned by TryOpenWorld in Win and used later by ClickGoNewWorld.
    /// </summary>
    private int lastIndexOpenWorld;


    void Start()
    {
        panelPlay.SetActive(true);
        panelPause.SetActive(false);
        panelGameOver.SetActive(false);
        panelWin.SetActive(false);

        healthStartWidth = healthRectTransform.sizeDelta.x;
        RefreshIconBullet();
        ShowTypeControl();

        if (SoundManager.instance)
        {
            SoundManager.instance.PlayGameBackgroundMusic();
        }

        // On a tutorial level the tutorial panel is destroyed after three seconds; otherwise it is
        // hidden at once.
        if (LevelProgressManager.instance && LevelProgressManager.instance.isTutorialLevel())
        {
            Destroy(panelTutorial, 3f);
        }
        else
        {
            panelTutorial.SetActive(false);
        }

        // The X2 badge is shown only while double health is active for this level.
        if (LevelProgressManager.instance && LevelProgressManager.instance.isDoubleHealth)
        {
            panelX2Plashka.SetActive(true);
        }
        else
        {
            panelX2Plashka.SetActive(false);
        }

    }

    /// <summary>
    /// Freezes time like ClickPause, but hides every panel, including pause, and opens Settings
    /// additively instead.
    /// </summary>
    void AutoPause()
    {
        panelPlay.SetActive(false);
        panelPause.SetActive(false);
        panelGameOver.SetActive(false);
        panelWin.SetActive(false);
        Time.timeScale = 0;
        SceneManager.LoadScene("Settings", LoadSceneMode.Additive);
    }

    /// <summary>
    /// Hides all eight control pads and the new-world panel, then shows at most one pad, chosen by
    /// the saved typeControl string. The mirrored variant is used when useControlLeftHand is set.
    /// An unrecognised string leaves every pad hidden, and both two-pad modes also switch on the
    /// hero's aim marker. Without OthersManager nothing is changed.
    /// </summary>
    public void ShowTypeControl()
    {
        if (OthersManager.instance)
        {
            panelControlPadTap.SetActive(false);
            panelControlPadTapLeft.SetActive(false);
            panelControl2Pads.SetActive(false);
            panelControl2PadsLeft.SetActive(false);
            panelControl2PadsAutoShoot.SetActive(false);
            panelControl2PadsLeftAutoShoot.SetActive(false);
            panelControlPadShootAim.SetActive(false);
            panelControlPadShootAimLeft.SetActive(false);
            panelOpenNewWorld.SetActive(false);


            if (OthersManager.instance.info.useControlLeftHand)
            {
                switch (OthersManager.instance.info.typeControl)
                {
                    case "PadTap":
                        panelControlPadTapLeft.SetActive(true);
                        break;

                    case "2PadsNeedShoot":
                        panelControl2PadsLeft.SetActive(true);
                        RefreshHeroAim();
                        break;

                    case "2PadsAutoShoot":
                        panelControl2PadsLeftAutoShoot.SetActive(true);
                        RefreshHeroAim();
                        break;

                    case "PadShootAutoAim":
                        panelControlPadShootAimLeft.SetActive(true);
                        break;
                }
            }
            else
            {
                switch (OthersManager.instance.info.typeControl)
                {
                    case "PadTap":
                        panelControlPadTap.SetActive(true);
                        break;

                    case "2PadsNeedShoot":
                        panelControl2Pads.SetActive(true);
                        RefreshHeroAim();
                        break;

                    case "2PadsAutoShoot":
                        panelControl2PadsAutoShoot.SetActive(true);
                        RefreshHeroAim();
                        break;

                    case "PadShootAutoAim":
                        panelControlPadShootAim.SetActive(true);
                        break;
                }
            }
            
            
        }
    }

    /// <summary>
    /// Curve and MineCurve bullets use transformAim2 and every other type uses transformAim1. Only
    /// the matching marker is switched on; the other is left as it is. With no HeroTank in the
    /// scene nothing changes.
    /// </summary>
    void RefreshHeroAim()
    {
        HeroTank heroTank = FindObjectOfType<HeroTank>();

        if (heroTank)
        {
            if (heroTank.typeBullet == HeroTank.TypeBullets.Curve ||
                heroTank.typeBullet == HeroTank.TypeBullets.MineCurve)
            {
                heroTank.transformAim2.gameObject.SetActive(true);
            }
            else
            {
                heroTank.transformAim1.gameObject.SetActive(true);
            }
        }
    }

    public void ClickPause()
    {
        panelPlay.SetActive(false);
        panelPause.SetActive(true);
        panelGameOver.SetActive(false);
        panelWin.SetActive(false);
        // A time scale of 0 stops scaled time and physics until one of the resume or leave buttons
        // sets it back to 1. The banner stays shown while paused.
        Time.timeScale = 0;
        if (SoundManager.instance)
        {
            SoundManager.instance.PlayButton();
        }

        AdsManager.instance.ShowBanner();
    }

    public void ClickPlay()
    {
        panelPlay.SetActive(true);
        panelPause.SetActive(false);
        panelGameOver.SetActive(false);
        panelWin.SetActive(false);
        Time.timeScale = 1;
        SoundManager.instance.PlayButton();

        AdsManager.instance.HideBanner();
    }

    public void ClickMenu()
    {
        LoadingScreenManager.LoadScene("SelectWorld", Color.black);
        // The game-over counter is reset when leaving to the menu, so the next attempt starts from
        // zero. Time.timeScale is global and survives the scene load, so it is restored here.
        if(LevelProgressManager.instance) LevelProgressManager.instance.ResetCountGameOverThisLevel();
        
        Time.timeScale = 1;
        SoundManager.instance.PlayButton();

        if (SoundManager.instance)
        {
            SoundManager.instance.PlayMenusBackgroundMusic();
        }

        AdsManager.instance.HideBanner();
    }

    public void ClickReplay()
    {
        Time.timeScale = 1;
        // Replay keeps countGameOverThisLevel, so repeated failures on the same level keep
        // counting toward the offers chosen in RefreshGameOverPanelType.
        if (LevelProgressManager.instance) LevelProgressManager.instance.PlayCurrentLevel();
        SoundManager.instance.PlayButton();
        
        AdsManager.instance.HideBanner();
    }

    public void ClickNext()
    {
        if(LevelProgressManager.instance) LevelProgressManager.instance.ResetCountGameOverThisLevel();
        Time.timeScale = 1;
        if (LevelProgressManager.instance)
        {
            // The level index is advanced before PlayCurrentLevel, so the next level is loaded
            // rather than the one just finished.
            LevelProgressManager.instance.GoNextLevel();
            LevelProgressManager.instance.PlayCurrentLevel();
        }

        if (SoundManager.instance)
        {
            SoundManager.instance.PlayButton();
        }
        
        AdsManager.instance.HideBanner();
    }

    public void ClickGoNewWorld()
    {
        if(LevelProgressManager.instance) LevelProgressManager.instance.ResetCountGameOverThisLevel();
        // Selects the world unlocked in Win. ClickMenu then loads SelectWorld, whose Start moves
        // to currentWorldIndex, so the player arrives at the new world.
        if (LevelProgressManager.instance) LevelProgressManager.instance.currentWorldIndex = lastIndexOpenWorld;
        ClickMenu();
        SoundManager.instance.PlayButton();
    
        AdsManager.instance.HideBanner();
    }

    public void ClickCloseNewWorld()
    {
        // Goes back from the new-world panel to the win panel that Win had swapped out.
        panelWin.SetActive(true);
        panelOpenNewWorld.SetActive(false);
        Time.timeScale = 1;
        SoundManager.instance.PlayButton();
    }

    public void GameOver()
    {
        // Once the win panel is up, a later game-over call is ignored. Win has the matching guard,
        // so whichever outcome comes first stands.
        if (panelWin.activeSelf)
        {
            return;
        }
        
        AdsManager.instance.ShowBanner();
        AdsManager.instance.TryShowInterstitial();
        // The counter is increased before RefreshGameOverPanelType reads it.
        if (LevelProgressManager.instance) LevelProgressManager.instance.IncCountGameOverThisLevel();
        DisableHero();
        panelPlay.SetActive(false);
        panelPause.SetActive(false);
        panelGameOver.SetActive(true);
        panelWin.SetActive(false);
        RefreshGameOverPanelType();

        FlurryManager.instance.Event("Game over = " + LevelProgressManager.instance.GetWorldName(LevelProgressManager.instance.currentWorldIndex) + LevelProgressManager.instance.GetLevelName(LevelProgressManager.instance.currentLevelIndex));

        if (SoundManager.instance)
        {
            SoundManager.instance.StopBackgroundMusic();
            SoundManager.instance.PlayGameOver();
        }
        
    }

    public void Win()
    {
        if (panelGameOver.activeSelf)
        {
            return;
        }
        
        AdsManager.instance.ShowBanner();
        AdsManager.instance.TryShowInterstitial();
        if (LevelProgressManager.instance) LevelProgressManager.instance.ResetCountGameOverThisLevel();
        DisableHero();
        panelPlay.SetActive(false);
        panelPause.SetActive(false);
        panelGameOver.SetActive(false);
        panelWin.SetActive(true);

        // Both button visuals are hidden, then one is shown. The disabled look, with the
        // Selectable turned off, appears when IsNextLevelExist is false. The enabled look appears
        // otherwise, including when LevelProgressManager is absent.
        buttonNextEnableState.SetActive(false);
        buttonNextDisableState.SetActive(false);
        if (LevelProgressManager.instance && !LevelProgressManager.instance.IsNextLevelExist())
        {
            buttonNext.enabled = false;
            buttonNextDisableState.SetActive(true);
        }
        else
        {
            buttonNextEnableState.SetActive(true);
        }

        HeroTank heroTank = FindObjectOfType<HeroTank>();
        if (heroTank)
        {
            star1.SetActive(false);
            star2.SetActive(false);
            star3.SetActive(false);

            // Stars follow the remaining health: countHealth 2 lights star1 and star2, and 0 or
            // less lights none.
            if (heroTank.countHealth >= 1)
            {
                star1.SetActive(true);
            }

            if (heroTank.countHealth >= 2)
            {
                star2.SetActive(true);
            }

            if (heroTank.countHealth >= 3)
            {
                star3.SetActive(true);
            }
            
            // The recorded star count is capped at 3, so countHealth 5 is stored as 3.
            if(LevelProgressManager.instance) LevelProgressManager.instance.CompleteCurrentLevel(Mathf.Min(heroTank.countHealth, 3));
            
            if (LevelProgressManager.instance)
            {
                var resultIndexOpenWorld = LevelProgressManager.instance.TryOpenWorld();
                // TryOpenWorld returns -1 when no world opens. Any other value replaces the win
                // panel with the new-world panel, shows that world's preview and must be a valid
                // index into previewImages.
                if (resultIndexOpenWorld != -1)
                {
                    panelWin.SetActive(false);
                    panelOpenNewWorld.SetActive(true);
                    if (previewImages[resultIndexOpenWorld])
                    {
                        previewImages[resultIndexOpenWorld].SetActive(true);
                    }

                    lastIndexOpenWorld = resultIndexOpenWorld;
                }
            }
        }

        if (SoundManager.instance)
        {
            SoundManager.instance.StopBackgroundMusic();
            SoundManager.instance.PlayWin();
        }

        FlurryManager.instance.Event("Win = " + LevelProgressManager.instance.GetWorldName(LevelProgressManager.instance.currentWorldIndex) + LevelProgressManager.instance.GetLevelName(LevelProgressManager.instance.currentLevelIndex));
    }

    void DisableHero()
    {
        HeroTank heroTank = FindObjectOfType<HeroTank>();
        if (heroTank)
        {
            heroTank.Disabled();
        }
    }

    /// <summary>
    /// Hides every bullet icon, then shows the one that matches GameManager.hero's bullet type. A
    /// type with no case, or a missing hero, leaves all icons hidden.
    /// </summary>
    private void RefreshIconBullet()
    {
        iconBulletOne.SetActive(false);
        iconBulletTriple.SetActive(false);
        iconBulletCurve.SetActive(false);
        iconBulletCurveMine.SetActive(false);
        iconBulletTarget.SetActive(false);
        iconBulletPower.SetActive(false);
        
        if (GameManager.hero)
        {
            switch (GameManager.hero.typeBullet)
            {
                case HeroTank.TypeBullets.OneBounce:
                    iconBulletOne.SetActive(true);
                    break;

                case HeroTank.TypeBullets.Curve:
                    iconBulletCurve.SetActive(true);
                    break;

                case HeroTank.TypeBullets.MineCurve:
                    iconBulletCurveMine.SetActive(true);
                    break;

                case HeroTank.TypeBullets.Power:
                    iconBulletPower.SetActive(true);
                    break;

                case HeroTank.TypeBullets.Triple:
                    iconBulletTriple.SetActive(true);
                    break;
            }
        }
    }

    public void RefreshHealthBar(float percentage)
    {
        // percentage is 0..100 of the starting width: 50 with a start width of 200 gives 100. The
        // height is kept.
        healthRectTransform.sizeDelta = new Vector2(percentage / 100 * healthStartWidth, healthRectTransform.sizeDelta.y);
    }

    /// <summary>
    /// Opens Settings additively and hides the pause panel. The time scale is not touched, so it
    /// stays 0 when this is called from the pause screen.
    /// </summary>
    public void ClickSettings()
    {
        SceneManager.LoadScene("Settings", LoadSceneMode.Additive);
        panelPause.SetActive(false);
        SoundManager.instance.PlayButton();
        Debug.Log("ClickSettings");
    }

    public void ClickX2()
    {
        AdsManager.instance.ShowVideoReward(1);
    }

    public void ClickSkipLevel()
    {
        AdsManager.instance.ShowVideoReward(2);
    }

    /// <summary>
    /// Chooses one of three game-over panels. With a reward video available, countGameOverThisLevel
    /// of 2 or more shows Skip, and exactly 1 shows X2 unless double health is already active.
    /// Every other case shows None, including no video or no LevelProgressManager.
    /// </summary>
    void RefreshGameOverPanelType()
    {
        panelGameOverTypeNone.SetActive(false);
        panelGameOverTypeX2.SetActive(false);
        panelGameOverTypeSkip.SetActive(false);
        
        if (AdsManager.instance.IsAvailableVideoReward())
        {
            if (LevelProgressManager.instance && LevelProgressManager.instance.countGameOverThisLevel >= 2)
            {
                panelGameOverTypeSkip.SetActive(true);
            }
            else if (LevelProgressManager.instance 
                     && LevelProgressManager.instance.countGameOverThisLevel >= 1
                     && !LevelProgressManager.instance.isDoubleHealth)
            {
                panelGameOverTypeX2.SetActive(true);
            }
            else
            {
                panelGameOverTypeNone.SetActive(true);
            }
        }
        else
        {
            panelGameOverTypeNone.SetActive(true);   
        }
        
    }

    /// <summary>
    /// Tries the store app URI first; if OpenURL throws, the same listing is opened on the web
    /// instead.
    /// </summary>
    public void OpenPromoApp()
    {
        try
        {
            Application.OpenURL("market://details?id=com.mitara.stickmanwar");
        }
        catch
        {
            Application.OpenURL("http://play.google.com/store/apps/details?id=com.mitara.stickmanwar");
        }
    }

    /// <summary>
    /// Same app-then-web fallback as OpenPromoApp, for a different listing.
    /// </summary>
    public void OpenPromoApp2()
    {
        try
        {
            Application.OpenURL("market://details?id=com.mitara.loony");
        }
        catch
        {
            Application.OpenURL("http://play.google.com/store/apps/details?id=com.mitara.loony");
        }
    }
}
