/*
 * Menu, settings, saving, ad and analytics tests. Each one drives the scenes through clicks and
 * reads results from three places: Screen, the text dump of the current scenes; Log, the console
 * lines the game writes; and the save files under Data. Several tests call Start again on the same
 * data to check what is read back. Ad show counters are static and carry over between tests, so
 * each test reads them first and compares against that. Win and Lose settle each level through the
 * game's own damage calls.
 */
using System.Globalization;
using System.IO;
using System.Linq;
using Heyzap;
using UnityEngine;
using Xunit;

public class MenuTests : GameTest
{
    [Fact]
    public void Job01_SplashOpensMainMenuAfter3sWithPersistentManagers()
    {
        // 2.9 s is just before the 3 s splash and 3.1 s is just after, which pins the change to
        // MainMenu to a 0.2 s window.
        Start(wait: 2.9f);
        Assert.Contains("scenes: Splash", Screen);
        Run("wait 0.2");
        Assert.Contains("scenes: MainMenu", Screen);
        // After a trip to the map and back with its scene reloads, each manager must still exist
        // exactly once.
        Run("click MainMenu.SelectWorld", "wait 0.5", "click SelectWorld.ClickBack", "wait 0.5");
        Assert.Contains("scenes: MainMenu", Screen);
        Assert.Single(All<OthersManager>());
        Assert.Single(All<LevelProgressManager>());
        Assert.Single(All<AdsManager>());
        Assert.Single(All<FlurryManager>());
        Assert.Single(All<PhotonNetworkManager>());
        Assert.Single(All<SoundManager>());
        Assert.Single(All<FPSManager>());
        Assert.Contains("music MenuMusic playing", Screen);
        Assert.Equal(60, Application.targetFrameRate);
    }

    [Fact]
    public void Job02_SoundOffIsSavedAndReadBackAfterRestart()
    {
        Start();
        // The click must mute the sound, swap the icons and write isSound false into OtherInfo.gd.
        // After Start on the same data, the setting must come back from that file.
        Run("click MainMenu.ClickSound");
        Assert.True(SoundManager.instance.soundSource.mute);
        Assert.True(Active("IconSoundOff") && !Active("IconSoundOn"));
        Assert.Contains("\"isSound\":false", File("OtherInfo.gd"));
        Start();
        Assert.False(Info.isSound);
        Assert.True(SoundManager.instance.soundSource.mute && Active("IconSoundOff"));
    }

    [Fact]
    public void Job02_BadOptionsFileIsRewrittenWithDefaults()
    {
        // Broken JSON is written before the first Start. The game must fall back to sound and
        // music on with PadShootAutoAim, and write a readable file back.
        System.IO.File.WriteAllText(Path.Combine(Data, "OtherInfo.gd"), "{not json");
        Start();
        Assert.True(Info.isSound && Info.isMusic);
        Assert.Equal("PadShootAutoAim", Info.typeControl);
        Assert.Contains("\"isMusic\":true", File("OtherInfo.gd"));
    }

    [Fact]
    public void Job03_MusicOffStaysOffInLevelAndMenuMusicComesBackOn()
    {
        Start();
        Run("click MainMenu.SelectWorld", "wait 0.5", "click SelectWorld.OpenLevel 1", "wait 0.5");
        Assert.Contains("music GameMusic playing", Screen);
        // The play count is taken once the level has loaded, so returning to the menu can be shown
        // to start MenuMusic exactly once more.
        int plays = MenuMusicPlays();
        Run("click MenuInGame.ClickPause", "click MenuInGame.ClickMenu", "wait 0.5", "click SelectWorld.ClickBack", "wait 0.5");
        Assert.Equal(plays + 1, MenuMusicPlays());
        // With music off, the menu track still plays but muted, and the level's track is stopped.
        // Turning music back on from the menu leaves the menu track playing unmuted.
        Run("click MainMenu.ClickMusic");
        Assert.True(Active("IconMusicOff"));
        Assert.Contains("music MenuMusic playing muted", Screen);
        Run("click MainMenu.SelectWorld", "wait 0.5", "click SelectWorld.OpenLevel 1", "wait 0.5");
        Assert.Contains("stopped muted", Screen);
        Run("click MenuInGame.ClickPause", "click MenuInGame.ClickMenu", "wait 0.5", "click SelectWorld.ClickBack", "wait 0.5", "click MainMenu.ClickMusic");
        Assert.Contains("music MenuMusic playing vol", Screen);
    }

    int MenuMusicPlays() => Log.ToString().Split('\n').Count(l => l.Contains("play MenuMusic"));

    [Fact]
    public void Job04_SettingsSchemeLeftHandQualityAndClose()
    {
        Start();
        // One pass sets PadTap, left hand and High quality. The dump shows the chosen scheme in
        // full, the others dimmed and the panel mirrored. Quality goes to level 4, an analytics
        // event is logged, and the three fields sit side by side in the saved JSON.
        Run("click MainMenu.ClickSettings", "wait 0.1", "click Settings.ClickControlPadTap", "toggle ToggleLeftHanded", "toggle ToggleHigh");
        string s = Screen;
        Assert.Contains("Text \"PadTap\"\n", s);
        Assert.Contains("Text \"PadShootAutoAim\" (dim)", s);
        Assert.Contains("PanelControl1 PadTap (mirrored)", s);
        Assert.Equal(4, QualitySettings.GetQualityLevel());
        Assert.Contains("Flurry: event Control = PadTap", Log.ToString());
        Assert.Contains("\"useControlLeftHand\":true,\"typeControl\":\"PadTap\",\"quality\":\"High\"", File("OtherInfo.gd"));
        Run("click Settings.ClickClose", "wait 0.1");
        Assert.Contains("scenes: MainMenu\n", Screen);
        Assert.True(Active("PanelMainMenu"));
        // Settings opened from the pause menu must close back to pause, with Low giving quality
        // level 0 and the left-handed PadTap panel active.
        Run("click MainMenu.SelectWorld", "wait 0.5", "click SelectWorld.OpenLevel 1", "wait 0.5",
            "click MenuInGame.ClickPause", "click MenuInGame.ClickSettings", "wait 0.1", "toggle ToggleLow", "click Settings.ClickClose", "wait 0.1");
        Assert.Equal(0, QualitySettings.GetQualityLevel());
        Assert.DoesNotContain("Settings", Screen.Split('\n')[1]);
        Assert.True(Active("PanelPause") && Active("PanelControlPadTapLeft"));
    }

    [Fact]
    public void Job05_WorldMapShowsStarsAndMovesBetweenClampedWorlds()
    {
        Start();
        // Going back from world 0 stays at 0, and six steps forward stop at index 4. So the world
        // index is clamped to 0..4, and for Grass the camera sits at z = 370.
        Run("click MainMenu.SelectWorld", "wait 0.5", "click SelectWorld.ClickPrevWorld", "wait 0.6");
        Assert.Equal(0, P.currentWorldIndex);
        Assert.Contains("CollectedStars \"0\"", Screen);
        Assert.True(Active("PanelOpenLevelsDesert"));
        for (int i = 0; i < 6; i++) Run("click SelectWorld.ClickNextWorld", "wait 0.6");
        Assert.Equal(4, P.currentWorldIndex);
        Assert.True(Active("PanelWorldGrass") && Active("PanelLockedLevelsGrass") && !Active("PanelWorldDesert"));
        Assert.Equal(370f, Camera.main.transform.position.z, 1);
        Run("click SelectWorld.ClickBack", "wait 0.5");
        Assert.Contains("scenes: MainMenu", Screen);
    }

    [Fact]
    public void Job06_LevelCellsShowSavedStarsAfterRestart()
    {
        Level(1);
        // A win with one damage gives 2 stars and opens level 2. After the restart, the cells must
        // show what was saved.
        Win(heroDamage: 1);
        Start();
        Run("click MainMenu.SelectWorld", "wait 0.5");
        string s = Screen;
        Assert.Contains("LevelCell 1: open, stars 2", s);
        Assert.Contains("LevelCell 2: open, stars 0", s);
        Assert.Contains("LevelCell 3: locked, stars 0", s);
        // Level 3 is locked, so its click must leave the map in place.
        Run("click SelectWorld.OpenLevel 3", "wait 0.5");
        Assert.Contains("scenes: SelectWorld", Screen);

        // A save that can't be read gives the default progress, and the next win is saved over it.
        System.IO.File.WriteAllText(Path.Combine(Data, "Levels.gd"), "not a save");
        // Level(1) starts on the unreadable save. A win with no damage then stores 3 stars, and
        // level 2 opens again.
        Level(1);
        Win();
        Start();
        Run("click MainMenu.SelectWorld", "wait 0.5");
        Assert.Contains("LevelCell 1: open, stars 3", Screen);
        Assert.Contains("LevelCell 2: open, stars 0", Screen);
    }

    [Fact]
    public void Job07_OpenLevelLoadsLevelWithMenuTitleAndTutorialOnDesert1Only()
    {
        Level(1);
        Assert.Contains("scenes: Desert1, MenuInGame", Screen);
        Assert.Contains("NameLevel \"DESERT 1\"", Screen);
        // The tutorial panel shows on Desert 1, is gone after 3 s and does not appear on Desert 2.
        Assert.True(Active("PanelTutorial"));
        Run("wait 3");
        Assert.False(Active("PanelTutorial"));
        Win();
        Run("click MenuInGame.ClickNext", "wait 0.5");
        Assert.Contains("scenes: Desert2, MenuInGame", Screen);
        Assert.Contains("NameLevel \"DESERT 2\"", Screen);
        Assert.False(Active("PanelTutorial"));
    }

    [Fact]
    public void Job07_SelectLevelReloadsMapAndOpensChosenOpenLevel()
    {
        Level(2);
        Run("click MenuInGame.ClickPause", "click MenuInGame.ClickMenu", "wait 0.5");
        // The map's SelectLevel is kept so the test can check that ClickBack replaces it. The old
        // object must be destroyed even though the scene name is still SelectWorld.
        SelectLevel old = All<SelectLevel>().Single();
        Run("click SelectLevel.ClickBack", "wait 0.5");
        Assert.Contains("scenes: SelectWorld", Screen);
        Assert.False(old);
        // Only level 2 was opened, so a click on level 3 stays on the map, while level 1 loads.
        Run("click SelectLevel.OpenLevel 3", "wait 0.5");
        Assert.Contains("scenes: SelectWorld", Screen);
        Run("click SelectLevel.OpenLevel 1", "wait 0.5");
        Assert.Contains("scenes: Desert1, MenuInGame", Screen);
        Assert.Contains("NameLevel \"DESERT 1\"", Screen);
    }

    [Fact]
    public void Job08_SystemLanguageGivesLocalisedWorldName()
    {
        CultureInfo ui = CultureInfo.CurrentUICulture;
        // CurrentUICulture is switched to Russian and restored in finally, so later tests, which
        // run one at a time, get the default names.
        CultureInfo.CurrentUICulture = new CultureInfo("ru-RU");
        try
        {
            Level(1);
            Assert.Contains("NameLevel \"ПУСТЫНЯ 1\"", Screen);
        }
        finally { CultureInfo.CurrentUICulture = ui; }
    }

    [Fact]
    public void Job14_WinSavesStarsFromHealthAndOpensNextLevel()
    {
        Level(1);
        // Damage 1 leaves 2 stars. The replay with damage 2 shows 1 star, yet the saved count
        // stays 2, so a worse replay does not lower it.
        Win(heroDamage: 1);
        Assert.True(Active("PanelWin") && Active("Star2") && !Active("Star3"));
        Assert.Equal(2, P.GetLevelInfo(0, 0).countStars);
        Assert.True(P.GetLevelInfo(0, 1).isOpen);
        Assert.True(Active("EnableState"));
        Assert.Contains("Flurry: event Win = Desert1", Log.ToString());
        Run("click MenuInGame.ClickReplay", "wait 0.5");
        Assert.Contains("scenes: Desert1, MenuInGame", Screen);
        Win(heroDamage: 2);
        Assert.True(Active("Star1") && !Active("Star2"));
        Assert.Equal(2, P.GetLevelInfo(0, 0).countStars);
        Run("click MenuInGame.ClickMenu", "wait 0.5");
        Assert.Contains("LevelCell 1: open, stars 2", Screen);
    }

    [Fact]
    public void Job14_ThirtyStarsOpenLavaWithItsPanel()
    {
        Level(1);
        // Ten wins with no damage, 3 stars each, reach 30. The first nine show the win panel and
        // go on; the tenth must show the new-world panel instead.
        for (int n = 1; n < 10; n++) { Win(); Assert.True(Active("PanelWin")); Run("click MenuInGame.ClickNext", "wait 0.5"); }
        Win();
        Assert.Equal(30, P.GetAllCollectedStars());
        Assert.True(Active("PanelOpenNewWorld") && Active("PreviewLava") && !Active("PanelWin"));
        Run("click MenuInGame.ClickCloseNewWorld");
        Assert.True(Active("PanelWin") && !Active("PanelOpenNewWorld"));
        Run("click MenuInGame.ClickGoNewWorld", "wait 0.6");
        Assert.Equal(1, P.currentWorldIndex);
        Assert.True(Active("PanelOpenLevelsLava"));
        Assert.Contains("LevelCell 1: open", Screen);
        Run("click SelectWorld.OpenLevel 1", "wait 0.5");
        Assert.Contains("scenes: Lava1, MenuInGame", Screen);
    }

    [Fact]
    public void Job14_NextDisabledOnLastLevel()
    {
        Start();
        // Opens Grass and its level 20 (world index 4, level index 19) directly in the progress
        // data, skipping the levels before it.
        P.GetWorldInfo("Grass").isOpen = P.GetLevelInfo(4, 19).isOpen = true;
        Run("click MainMenu.SelectWorld", "wait 0.5");
        for (int i = 0; i < 4; i++) Run("click SelectWorld.ClickNextWorld", "wait 0.6");
        Run("click SelectWorld.OpenLevel 20", "wait 0.5");
        Win();
        Assert.True(Active("DisableState") && !Active("EnableState"));
        Run("click MenuInGame.ClickNext", "wait 0.5");
        // The refusal is read from Out, the commands' own output, not from the game log.
        Assert.Contains("click MenuInGame.ClickNext refused", Out.ToString());
        Assert.Contains("scenes: Grass20, MenuInGame", Screen);
        Assert.True(Active("PanelWin"));
    }

    [Fact]
    public void Job15_GameOverOffersX2ThenSkip()
    {
        // The rewarded-video counter is static, so the test measures the increase from this value.
        int videos = HZIncentivizedAd.ShowCount;
        Level(1);
        Lose();
        Assert.True(Active("PanelGameOver") && Active("GameOverTypeX2") && !Active("GameOverTypeSkip"));
        Assert.Contains("Flurry: event Game over = Desert1", Log.ToString());
        Run("click MenuInGame.ClickX2", "wait 0.5");
        Assert.Equal(videos + 1, HZIncentivizedAd.ShowCount);
        Assert.Contains("scenes: Desert1, MenuInGame", Screen);
        // After x2 the hero has 6 health, twice the 3 it has after a skip.
        Assert.Equal(6, Hero.countHealth);
        Assert.True(Active("PanelX2"));
        // A win after x2 saves at most the three stars the panel shows.
        Win();
        Assert.True(Active("Star3"));
        // Levels 2 and 3 are each lost once and then won after x2, with damage 2 and 4. The saved
        // stars come out as 3 and 2, giving 3 + 3 + 2 = 8 in total.
        foreach (int damage in new[] { 2, 4 })
        {
            Run("click MenuInGame.ClickNext", "wait 0.5");
            Lose();
            Run("click MenuInGame.ClickX2", "wait 0.5");
            Win(damage);
        }
        Assert.True(Active("Star2") && !Active("Star3"));
        Run("click MenuInGame.ClickMenu", "wait 0.5");
        string s = Screen;
        Assert.Contains("LevelCell 1: open, stars 3", s);
        Assert.Contains("LevelCell 2: open, stars 3", s);
        Assert.Contains("LevelCell 3: open, stars 2", s);
        Assert.Contains("CollectedStars \"8\"", s);
        Run("click SelectWorld.OpenLevel 4", "wait 0.5");
        // On level 4 a second loss offers Skip instead of x2. Videos add up to 5: one x2 before
        // the loop, two in it, one here and the skip.
        Lose();
        Run("click MenuInGame.ClickX2", "wait 0.5");
        Lose();
        Assert.True(Active("GameOverTypeSkip") && !Active("GameOverTypeX2"));
        Run("click MenuInGame.ClickSkipLevel", "wait 0.5");
        Assert.Equal(videos + 5, HZIncentivizedAd.ShowCount);
        Assert.Contains("scenes: Desert5, MenuInGame", Screen);
        Assert.True(P.GetLevelInfo(0, 4).isOpen);
        Assert.Equal(3, Hero.countHealth);
        Assert.False(Active("PanelX2"));
    }

    [Fact]
    public void Job15_SecondLossWithoutVideoOffersSkip()
    {
        // A replay without a video still leads to Skip on the second loss. Going through the menu
        // and opening the level again brings the x2 offer back.
        Level(1);
        Lose();
        Run("click MenuInGame.ClickReplay", "wait 0.5");
        Lose();
        Assert.True(Active("GameOverTypeSkip"));
        Run("click MenuInGame.ClickMenu", "wait 0.5", "click SelectWorld.OpenLevel 1", "wait 0.5");
        Lose();
        Assert.True(Active("GameOverTypeX2"));
    }

    [Fact]
    public void Job16_PauseFreezesBattleWithBannerAndPlayResumes()
    {
        Level(1);
        // During 3 s of pause, Time.time and the enemy's position must not change, timeScale must
        // be 0 and a banner must show. After Play, time and movement resume and the banner hides.
        Run("wait 1", "click MenuInGame.ClickPause");
        Transform enemy = GameManager.instance.enemies[0].transform;
        Vector3 at = enemy.position;
        float t = Time.time;
        Run("wait 3");
        Assert.Equal(0, Time.timeScale);
        Assert.Equal(t, Time.time);
        Assert.Equal(at, enemy.position);
        Assert.True(Active("PanelPause") && HZBannerAd.IsShowing);
        Run("click MenuInGame.ClickPlay", "wait 3");
        Assert.Equal(1, Time.timeScale);
        Assert.False(HZBannerAd.IsShowing);
        Assert.True(Active("PanelPlay"));
        Assert.NotEqual(at, enemy.position);
    }

    [Fact]
    public void Job17_InterstitialEveryThirdGameFromDesert4AtMostOncePerMinute()
    {
        // Losses before level 4 show no interstitial. From level 4 the third loss shows one, and
        // the next three within the minute show none. After 60 s, the next three losses show one
        // more.
        int shown = HZInterstitialAd.ShowCount;
        Level(3);
        for (int i = 0; i < 3; i++) { Lose(); Run("click MenuInGame.ClickReplay", "wait 0.5"); }
        Assert.Equal(shown, HZInterstitialAd.ShowCount);
        Level(4);
        int[] expected = { 0, 0, 1, 1, 1, 1 };
        foreach (int e in expected) { Lose(); Assert.Equal(shown + e, HZInterstitialAd.ShowCount); Run("click MenuInGame.ClickReplay", "wait 0.5"); }
        Run("wait 60");
        for (int i = 0; i < 3; i++) { Lose(); Run("click MenuInGame.ClickReplay", "wait 0.5"); }
        Assert.Equal(shown + 2, HZInterstitialAd.ShowCount);
    }

    [Fact]
    public void Job17_TestSuiteAndPvpInterstitialOnEveryFourthResult()
    {
        Start();
        Run("click AdsManager.TestSuite");
        Assert.Contains("Heyzap: mediation test suite", Log.ToString());
        int shown = HZInterstitialAd.ShowCount;
        // The fourth PVPInterstitial call shows one; the fifth does not.
        foreach (int e in new[] { 0, 0, 0, 1, 1 }) { AdsManager.instance.PVPInterstitial(); Assert.Equal(shown + e, HZInterstitialAd.ShowCount); }
    }

    [Fact]
    public void Job18_UserIdMadeOnceKeptAfterRestartAndSessionStarted()
    {
        Start();
        // The user ID line from the first start must appear again, word for word, after the
        // restart. Two equal lines show the ID was read back rather than made anew.
        string id = Log.ToString().Split('\n').Single(l => l.StartsWith("Flurry: user ID ")).Trim();
        Assert.Contains("Flurry: session started", Log.ToString());
        Start();
        Assert.Equal(2, Log.ToString().Split('\n').Count(l => l.Trim() == id));
    }

    [Fact]
    public void Job19_ResetDataRestoresSavedDefaults()
    {
        Level(1);
        Win();
        Run("click MenuInGame.ClickMenu", "wait 0.5", "click SelectWorld.ClickBack", "wait 0.5", "click MainMenu.ClickSound", "click MainMenu.ClickMusic");
        // Both resets run before Start, so the restart must read defaults: sound and music on, no
        // stars and level 2 locked.
        P.ResetData();
        OthersManager.instance.ResetData();
        Start();
        Assert.True(Info.isSound && Info.isMusic);
        Assert.False(SoundManager.instance.soundSource.mute);
        Assert.Equal(0, P.GetAllCollectedStars());
        Assert.False(P.GetLevelInfo(0, 1).isOpen);
    }

    [Fact]
    public void Job20_PromoLinksOpenStore()
    {
        Level(1);
        Run("click MenuInGame.ClickPause", "click MenuInGame.OpenPromoApp", "click MenuInGame.OpenPromoApp2");
        // Each promo click writes one OpenURL line to the log. Both URLs must use the store scheme
        // and must differ from each other.
        string[] urls = Log.ToString().Split('\n').Where(l => l.StartsWith("Application.OpenURL ")).ToArray();
        Assert.Equal(2, urls.Length);
        Assert.All(urls, u => Assert.StartsWith("Application.OpenURL market://details?id=", u));
        Assert.NotEqual(urls[0], urls[1]);
    }
}
