// Plays the engine player's part: the scenes of the build, in build order, made in code as the Unity
// scenes would hold them (the menus here, the levels and the PvP battle in Levels.cs). Every
// component gets the fields the scene would fill; art is blank placeholders. A panel's buttons are
// listed by placeholder objects named "Button Component.Method" (see Build.Buttons).
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using static Build;

/// <summary>
/// Builds every scene of the build in code and registers it under its scene name. Register fixes
/// the build order: the six menu scenes plus the PvP battle, then 100 level scenes, one per world
/// and number, for 107 in all. Each builder creates objects through the Build helpers, adds the
/// game components and fills their fields with placeholders. Panels passed false start inactive.
/// Buttons are placeholders named for a component and method. MenuInGame gets its eight control
/// panels from Controls and Pad, one per scheme and hand.
/// </summary>
public static class Scenes
{
    /// <summary>The five world names LevelProgressManager.GetWorldName gives.</summary>
    public static readonly string[] Worlds = { "Desert", "Lava", "Snow", "Factory", "Grass" };

    /// <summary>Registers every scene (again on a restart, in the same order); Splash is build index 0.</summary>
    public static void Register()
    {
        // Registration order is the build order: Splash is index 0, PvPSceneDesert index 5,
        // MenuInGamePVP index 6.
        Engine.RegisterScene("Splash", Splash);
        Engine.RegisterScene("MainMenu", MainMenu);
        Engine.RegisterScene("Settings", Settings);
        Engine.RegisterScene("SelectWorld", SelectWorld);
        Engine.RegisterScene("MenuInGame", MenuInGame);
        // The PvP battle scene is built in Levels.PvP, not in this class.
        Engine.RegisterScene("PvPSceneDesert", Levels.PvP);
        Engine.RegisterScene("MenuInGamePVP", MenuInGamePVP);
        for (int w = 0; w < Worlds.Length; w++)
        {
            for (int n = 1; n <= 20; n++)
            {
                // The loop variables are copied into locals so that each lambda captures its own
                // world and level. A C# for-loop variable is shared across iterations, so without
                // the copies every level would see the final values, w = 5 and n = 21.
                int world = w, level = n;
                // The names run Desert1 … Grass20, at build indices 7 to 106; Grass20 is 7 + 4·20
                // + 19 = 106.
                Engine.RegisterScene(Worlds[w] + n, () => Levels.Level(world, level));
            }
        }
    }

    /// <summary>
    /// Tagged MainCamera so that Camera.main finds it, with a 60-degree field of view.
    /// </summary>
    public static Camera MakeCamera(Vector3 pos, Vector3 euler, Transform parent = null)
    {
        GameObject go = Obj("Main Camera", parent, pos);
        go.transform.rotation = Quaternion.Euler(euler);
        go.tag = "MainCamera";
        Camera cam = go.AddComponent<Camera>();
        cam.fieldOfView = 60;
        return cam;
    }

    /// <summary>The first scene: the persistent managers (SoundManager before OthersManager) and the logo.</summary>
    static void Splash()
    {
        // The SoundManager owns two AudioSource children, one for music and one for effects, plus
        // five named clips.
        GameObject sm = Obj("SoundManager");
        SoundManager sound = sm.AddComponent<SoundManager>();
        sound.bgMusicSource = Obj("Music", sm.transform).AddComponent<AudioSource>();
        sound.soundSource = Obj("Sound", sm.transform).AddComponent<AudioSource>();
        sound.menusBackgroundMusic = Clip("MenuMusic");
        sound.gameBackgroundMusic = Clip("GameMusic");
        sound.buttonSound = Clip("ButtonSound");
        sound.gameOverSound = Clip("GameOverSound");
        sound.winSound = Clip("WinSound");
        Obj("OthersManager").AddComponent<OthersManager>();
        Obj("LevelProgressManager").AddComponent<LevelProgressManager>();
        Obj("AdsManager").AddComponent<AdsManager>();
        Obj("FlurryManager").AddComponent<FlurryManager>();
        GameObject photon = Obj("PhotonNetworkManager");
        // The FPSManager below is parented here, to this manager.
        photon.AddComponent<PhotonNetworkManager>();
        // A child of a persistent manager, so it survives the scene loads with it.
        Obj("FPSManager", photon.transform).AddComponent<FPSManager>();

        // The camera looks straight down from height 10 with the same orientation the menu scenes
        // use.
        MakeCamera(new Vector3(0, 10, 0), new Vector3(90, -90, 0));
        RectTransform canvas = Canvas("Canvas");
        Label("Logo", canvas, "TANKS");
        // The Splash component is added after all the managers are in the scene.
        Obj("Splash").AddComponent<Splash>();
    }

    static void MainMenu()
    {
        MakeCamera(new Vector3(0, 10, 0), new Vector3(90, -90, 0));
        RectTransform canvas = Canvas("Canvas");
        MainMenu menu = Obj("MainMenu").AddComponent<MainMenu>();
        // The chained assignment stores the panel in menu.panelMainMenu and keeps it as a local
        // for the children below.
        GameObject panel = menu.panelMainMenu = Panel("PanelMainMenu", canvas);
        Label("Title", panel.transform, "TANKS", 640, 600);
        // Each listed name becomes a button that runs that method on the MainMenu component.
        Buttons(panel.transform, "MainMenu", "SelectWorld", "LoadPVPGame", "ClickSettings", "ClickSound", "ClickMusic");
        menu.iconSoundOn = Img("IconSoundOn", panel.transform).gameObject;
        menu.iconSoundOff = Img("IconSoundOff", panel.transform).gameObject;
        menu.iconMusicOn = Img("IconMusicOn", panel.transform).gameObject;
        menu.iconMusicOff = Img("IconMusicOff", panel.transform).gameObject;
        // The wait panel starts hidden; its panel and text reach MainMenu by field name through
        // Set, and it has its own close button.
        GameObject wait = Panel("PanelWaitPlayer", canvas, false);
        Set(menu, "panelWaitPlayer", wait);
        Set(menu, "waitText", Label("WaitText", wait.transform, "Waiting for player..."));
        Buttons(wait.transform, "MainMenu", "CloseWaitPanel");
        menu.stickman1 = Blank("Stickman1");
        menu.stickman2 = Blank("Stickman2");
    }

    /// <summary>
    /// The order of Schemes pairs index i with the settings fields ending in i + 1 and with the
    /// method ClickControl followed by the scheme name.
    /// </summary>
    static readonly string[] Schemes = { "PadTap", "2PadsNeedShoot", "2PadsAutoShoot", "PadShootAutoAim" };

    /// <summary>
    /// Loaded additively over the main menu or a paused level. The quality toggles are wired as in
    /// the scene: pointer-down runs ClickToggleQuality, a change of value runs RefreshToggle.
    /// </summary>
    static void Settings()
    {
        RectTransform canvas = Canvas("SettingsCanvas");
        GameObject panel = Panel("PanelSettings", canvas);
        Settings settings = Obj("Settings").AddComponent<Settings>();
        for (int i = 0; i < Schemes.Length; i++)
        {
            // The control panels are spaced 290 apart: centres at x 200, 490, 780 and 1070, all at
            // y 450. The first is named "PanelControl1 PadTap".
            RectTransform pc = UI("PanelControl" + (i + 1) + " " + Schemes[i], panel.transform, 200 + 290 * i, 450, 250, 200);
            Set(settings, "panelControl" + (i + 1), pc);
            // The pad and fire images sit 50 to the left and 50 to the right of the panel's
            // centre, 30 below it.
            Set(settings, "imagesButton" + (i + 1), new[] { Img("Pad", pc, 150 + 290 * i, 420, 80, 80), Img("Fire", pc, 250 + 290 * i, 420, 80, 80) });
            Set(settings, "textButton" + (i + 1), Label("Text", pc, Schemes[i], 200 + 290 * i, 520));
            // The methods are ClickControlPadTap, ClickControl2PadsNeedShoot,
            // ClickControl2PadsAutoShoot and ClickControlPadShootAutoAim.
            Buttons(pc, "Settings", "ClickControl" + Schemes[i]);
        }
        settings.toggle = MakeToggle("ToggleLeftHanded", panel.transform, 200, 250);
        // The new value is dropped; ClickUseLeftHanded runs on every change of the toggle.
        settings.toggle.onValueChanged.AddListener(on => settings.ClickUseLeftHanded());
        string[] qualities = { "Low", "Medium", "High" };
        Toggle[] toggles = new Toggle[3];
        // The three quality toggles sit at x 600, 750 and 900.
        for (int i = 0; i < 3; i++)
        {
            Toggle t = toggles[i] = MakeToggle("Toggle" + qualities[i], panel.transform, 600 + 150 * i, 250);
            EventTrigger trigger = t.gameObject.AddComponent<EventTrigger>();
            EventTrigger.Entry entry = new EventTrigger.Entry();
            entry.eventID = EventTriggerType.PointerDown;
            // Pointer-down comes before the click that flips a Unity Toggle, so ClickToggleQuality
            // runs before that click's RefreshToggle.
            entry.callback.AddListener(data => settings.ClickToggleQuality());
            trigger.triggers.Add(entry);
            t.onValueChanged.AddListener(on => settings.RefreshToggle());
        }
        // The array order Low, Medium, High matches the three fields.
        settings.toggleLow = toggles[0];
        settings.toggleMedium = toggles[1];
        settings.toggleHigh = toggles[2];
        Buttons(panel.transform, "Settings", "ClickClose");
    }

    /// <summary>The world map: a panel per world with its open (20 LevelCells) and locked panels.</summary>
    static void SelectWorld()
    {
        SelectWorld select = Obj("SelectWorld").AddComponent<SelectWorld>();
        // This camera sits higher and farther along x than the menu camera, with the same downward
        // orientation.
        select.camera = MakeCamera(new Vector3(27, 48, 0), new Vector3(90, -90, 0));
        Obj("SelectLevel").AddComponent<SelectLevel>();
        RectTransform canvas = Canvas("Canvas");
        // ClickBack and OpenLevel get a button each for SelectWorld and for SelectLevel, so each
        // component receives its own.
        Buttons(canvas, "SelectWorld", "ClickBack", "ClickPrevWorld", "ClickNextWorld", "OpenLevel");
        Buttons(canvas, "SelectLevel", "OpenLevel", "ClickBack");
        // All four arrays are sized by Worlds and indexed in its order, so slot w of each belongs
        // to the same world.
        int count = Worlds.Length;
        select.panelsWorlds = new GameObject[count];
        select.collectedCoinsTexts = new Text[count];
        select.panelsOpenLevels = new GameObject[count];
        select.panelsLockedLevels = new GameObject[count];
        for (int w = 0; w < count; w++)
        {
            GameObject world = select.panelsWorlds[w] = Panel("PanelWorld" + Worlds[w], canvas);
            // The coin label starts with empty text.
            select.collectedCoinsTexts[w] = Label("CollectedStars", world.transform, "", 1100, 680);
            GameObject open = select.panelsOpenLevels[w] = Panel("PanelOpenLevels" + Worlds[w], world.transform);
            for (int n = 1; n <= 20; n++)
            {
                LevelCell(open.transform, Worlds[w], n);
            }
            // Each world panel holds an open-levels panel that starts active and a locked panel
            // that starts hidden.
            GameObject locked = select.panelsLockedLevels[w] = Panel("PanelLockedLevels" + Worlds[w], world.transform, false);
            Img("Lock", locked.transform);
        }
    }

    /// <summary>
    /// Places cell n on a 5-column, 4-row grid, 220 apart across and 130 apart down. For example, n
    /// = 7 gives column 1 and row 1, so x 420 and y 430; n = 20 gives x 1080 and y 170.
    /// </summary>
    static void LevelCell(Transform parent, string world, int n)
    {
        float x = 200 + 220 * ((n - 1) % 5), y = 560 - 130 * ((n - 1) / 5);
        RectTransform cell = UI("LevelCell " + n, parent, x, y, 120, 120);
        LevelCell c = cell.gameObject.AddComponent<LevelCell>();
        c.numberLevel = n;
        c.nameWorld = world;
        // The number label starts empty; the six star images are left at their default rect.
        c.numberText = Label("Number", cell, "", x, y).gameObject;
        c.lockImage = Img("Lock", cell, x, y).gameObject;
        c.star1active = Img("Star1", cell).gameObject;
        c.star2active = Img("Star2", cell).gameObject;
        c.star3active = Img("Star3", cell).gameObject;
        c.star1passive = Img("Star1Off", cell).gameObject;
        c.star2passive = Img("Star2Off", cell).gameObject;
        c.star3passive = Img("Star3Off", cell).gameObject;
    }

    /// <summary>The in-game menu, loaded with each level: play, pause, game over and win panels, and the eight control panels.</summary>
    static void MenuInGame()
    {
        RectTransform canvas = Canvas("CanvasInGame");
        MenuInGame m = Obj("MenuInGame").AddComponent<MenuInGame>();

        GameObject play = m.panelPlay = Panel("PanelPlay", canvas);
        Buttons(play.transform, "MenuInGame", "ClickPause");
        // The health bar is a 300 × 24 Image whose RectTransform is handed to MenuInGame.
        RectTransform bar = UI("HealthBar", play.transform, 200, 690, 300, 24);
        bar.gameObject.AddComponent<Image>();
        m.healthRectTransform = bar;
        // All six bullet icons share the same rect at (420, 690).
        m.iconBulletOne = Img("IconBulletOne", play.transform, 420, 690, 40, 40).gameObject;
        m.iconBulletTriple = Img("IconBulletTriple", play.transform, 420, 690, 40, 40).gameObject;
        m.iconBulletCurve = Img("IconBulletCurve", play.transform, 420, 690, 40, 40).gameObject;
        m.iconBulletCurveMine = Img("IconBulletCurveMine", play.transform, 420, 690, 40, 40).gameObject;
        m.iconBulletTarget = Img("IconBulletTarget", play.transform, 420, 690, 40, 40).gameObject;
        m.iconBulletPower = Img("IconBulletPower", play.transform, 420, 690, 40, 40).gameObject;
        m.panelX2Plashka = Img("PanelX2", play.transform, 480, 690, 40, 40).gameObject;

        m.panelTutorial = Panel("PanelTutorial", canvas);
        Label("TutorialText", m.panelTutorial.transform, "Move with the pad, tap to fire", 640, 500);
        // The level title has two labels, the second drawn 2 right and 2 down as a shadow.
        RectTransform title = UI("LevelTitle", canvas, 640, 600, 400, 80);
        NumberLevel number = title.gameObject.AddComponent<NumberLevel>();
        number.nameLevel = Label("NameLevel", title, "", 640, 600);
        number.nameLevel2 = Label("NameLevelShadow", title, "", 642, 598);

        // The pause, game-over, win and new-world panels start hidden; only play and tutorial
        // start shown.
        GameObject pause = m.panelPause = Panel("PanelPause", canvas, false);
        Buttons(pause.transform, "MenuInGame", "ClickPlay", "ClickReplay", "ClickMenu", "ClickSettings", "OpenPromoApp", "OpenPromoApp2");

        GameObject over = m.panelGameOver = Panel("PanelGameOver", canvas, false);
        Label("Title", over.transform, "GAME OVER", 640, 600);
        Buttons(over.transform, "MenuInGame", "ClickReplay", "ClickMenu");
        // The three game-over variants start active inside the hidden panel. TypeX2 carries a
        // ClickX2 button and TypeSkip a ClickSkipLevel button.
        m.panelGameOverTypeNone = Panel("GameOverTypeNone", over.transform);
        m.panelGameOverTypeX2 = Panel("GameOverTypeX2", over.transform);
        Buttons(m.panelGameOverTypeX2.transform, "MenuInGame", "ClickX2");
        m.panelGameOverTypeSkip = Panel("GameOverTypeSkip", over.transform);
        Buttons(m.panelGameOverTypeSkip.transform, "MenuInGame", "ClickSkipLevel");

        GameObject win = m.panelWin = Panel("PanelWin", canvas, false);
        Label("Title", win.transform, "YOU WIN", 640, 600);
        m.star1 = Img("Star1", win.transform, 540, 500).gameObject;
        m.star2 = Img("Star2", win.transform, 640, 500).gameObject;
        m.star3 = Img("Star3", win.transform, 740, 500).gameObject;
        // The Next button is built by hand with the Button-naming convention because MenuInGame
        // needs its Button and two state children, EnableState and DisableState.
        Image next = Img("Button MenuInGame.ClickNext", win.transform, 800, 200, 200, 80);
        m.buttonNext = next.gameObject.AddComponent<Button>();
        m.buttonNextEnableState = Blank("EnableState", next.transform);
        m.buttonNextDisableState = Blank("DisableState", next.transform);
        Buttons(win.transform, "MenuInGame", "ClickReplay", "ClickMenu", "OpenPromoApp", "OpenPromoApp2");

        GameObject newWorld = m.panelOpenNewWorld = Panel("PanelOpenNewWorld", canvas, false);
        Label("Title", newWorld.transform, "NEW WORLD OPEN", 640, 600);
        // One preview per world, indexed in Worlds order, each starting hidden.
        m.previewImages = new GameObject[Worlds.Length];
        for (int w = 0; w < Worlds.Length; w++)
        {
            m.previewImages[w] = Img("Preview" + Worlds[w], newWorld.transform, 640, 400, 300, 200, false).gameObject;
        }
        Buttons(newWorld.transform, "MenuInGame", "ClickGoNewWorld", "ClickCloseNewWorld");

        // Eight panels: each of the four schemes in a right-handed and a left-handed version.
        m.panelControlPadTap = Controls("PanelControlPadTap", canvas, "PadTap", false);
        m.panelControlPadTapLeft = Controls("PanelControlPadTapLeft", canvas, "PadTap", true);
        m.panelControl2Pads = Controls("PanelControl2Pads", canvas, "2PadsNeedShoot", false);
        m.panelControl2PadsLeft = Controls("PanelControl2PadsLeft", canvas, "2PadsNeedShoot", true);
        m.panelControl2PadsAutoShoot = Controls("PanelControl2PadsAutoShoot", canvas, "2PadsAutoShoot", false);
        m.panelControl2PadsLeftAutoShoot = Controls("PanelControl2PadsLeftAutoShoot", canvas, "2PadsAutoShoot", true);
        m.panelControlPadShootAim = Controls("PanelControlPadShootAim", canvas, "PadShootAutoAim", false);
        m.panelControlPadShootAimLeft = Controls("PanelControlPadShootAimLeft", canvas, "PadShootAutoAim", true);
    }

    /// <summary>
    /// One control panel, inactive until MenuInGame.ShowTypeControl picks it. Pads sit at the
    /// bottom corners (200,200) and (1080,200), 300 px wide; a left-handed panel swaps the sides.
    /// </summary>
    static GameObject Controls(string name, RectTransform canvas, string scheme, bool left)
    {
        GameObject panel = Panel(name, canvas, false);
        // A left-handed panel moves the movement pad to x 1080 and the fire control to x 200.
        float moveX = left ? 1080 : 200, fireX = left ? 200 : 1080;
        switch (scheme)
        {
            case "PadTap":
                // Joystick compares canvas units with the background's anchoredPosition: the
                // background is anchored at the lower left of the full-screen panel.
                Image bkg = Img("Joystick", panel.transform, moveX, 200, 300, 300);
                bkg.rectTransform.anchorMin = Vector2.zero;
                bkg.rectTransform.anchorMax = Vector2.zero;
                // The world position is set as well as the anchors, so the background starts at
                // (moveX, 200).
                bkg.rectTransform.position = new Vector3(moveX, 200, 0);
                Joystick joystick = bkg.gameObject.AddComponent<Joystick>();
                joystick.bkgJoystick = bkg;
                joystick.centerJoystick = Img("JoystickCenter", joystick.bkgJoystick.rectTransform, moveX, 200, 100, 100);
                joystick.parentCanvas = canvas;
                // The tap area is 640 × 720, one half of a 1280 × 720 canvas: centred at 960 it
                // covers x 640–1280, and the left-handed centre of 320 covers x 0–640.
                RectTransform tap = UI("AttackButton", panel.transform, left ? 320 : 960, 360, 640, 720);
                tap.gameObject.AddComponent<EventTrigger>();
                tap.gameObject.AddComponent<AttackButton>();
                break;
            case "2PadsNeedShoot":
                Pad<MoveJoystick>("MoveJoystick", panel.transform, moveX);
                Pad<AttackJoystick>("AttackJoystick", panel.transform, fireX);
                break;
            case "2PadsAutoShoot":
                Pad<MoveJoystick>("MoveJoystick", panel.transform, moveX);
                Pad<AttackJoystickAutoShoot>("AttackJoystickAutoShoot", panel.transform, fireX);
                break;
            // PadShootAutoAim, and any other scheme name, ends up here.
            default:
                Pad<MoveJoystick>("MoveJoystick", panel.transform, moveX);
                RectTransform aimButton = UI("AimAttack", panel.transform, fireX, 200, 250, 250);
                aimButton.gameObject.AddComponent<Image>();
                aimButton.gameObject.AddComponent<EventTrigger>();
                AimAttack aim = aimButton.gameObject.AddComponent<AimAttack>();
                // The aim mask leaves out Hero, all four bullet layers and Trigger.
                aim.maskEnemyTanksLayer = AllBut("Hero", "BulletHero", "BulletEnemy", "BulletHeroCurve", "BulletEnemyCurve", "Trigger");
                break;
        }
        return panel;
    }

    /// <summary>
    /// A pad is a 300 × 300 Image at height 200 with an EventTrigger, the joystick component T, and
    /// a 100 × 100 centre image at the same spot.
    /// </summary>
    static T Pad<T>(string name, Transform parent, float x) where T : BaseJoystick
    {
        RectTransform rt = UI(name, parent, x, 200, 300, 300);
        rt.gameObject.AddComponent<Image>();
        rt.gameObject.AddComponent<EventTrigger>();
        T pad = rt.gameObject.AddComponent<T>();
        pad.centerJoystick = Img("Center", rt, x, 200, 100, 100);
        return pad;
    }

    /// <summary>The PvP overlay: joystick and fire button, start, pause, win and lose menus.</summary>
    static void MenuInGamePVP()
    {
        RectTransform canvas = Canvas("CanvasPVP");
        GameObject go = Obj("InGameMenuPVP");
        // The menu's PhotonView gets the fixed view ID 1.
        go.AddComponent<PhotonView>().viewID = 1;
        InGameMenuPVP m = go.AddComponent<InGameMenuPVP>();
        GameObject pad = m.controlPadTap = Panel("ControlPadTap", canvas);
        Buttons(pad.transform, "InGameMenuPVP", "Pause", "OpenStartMenu", "Disconnect", "Reconnect");
        RectTransform js = UI("JoystickPVP", pad.transform, 200, 200, 300, 300);
        js.gameObject.AddComponent<Image>();
        JoystickPVP joystick = js.gameObject.AddComponent<JoystickPVP>();
        joystick.centerJoystick = Img("Center", js, 200, 200, 100, 100);
        // The fire area covers the right half of the canvas, the same rect as the single-player
        // tap area.
        RectTransform fire = UI("AttackButtonPVP", pad.transform, 960, 360, 640, 720);
        fire.gameObject.AddComponent<AttackButtonPVP>();

        m.startPanel = Panel("StartPanel", canvas, false);
        Buttons(m.startPanel.transform, "InGameMenuPVP", "StartGame", "ExitToMainMenu");
        // The start button's click list also hides the start panel.
        Button start = Child(m.startPanel.transform, "Button InGameMenuPVP.StartGame").gameObject.AddComponent<Button>();
        start.onClick.AddListener(() => m.startPanel.SetActive(false));
        // The pause, win and lose menus start hidden; the win and lose menus each get an empty
        // request text for the replay request.
        m.pauseMenu = Panel("PauseMenu", canvas, false);
        Buttons(m.pauseMenu.transform, "InGameMenuPVP", "Pause", "ExitToMainMenu", "OpenPromoApp", "OpenPromoApp2");
        m.winMenu = Panel("WinMenu", canvas, false);
        Label("Title", m.winMenu.transform, "YOU WIN", 640, 600);
        m.requestTextWin = Label("RequestText", m.winMenu.transform, "", 640, 500);
        Buttons(m.winMenu.transform, "InGameMenuPVP", "ReplayRequest", "NextPlayer", "ExitToMainMenu", "OpenPromoApp", "OpenPromoApp2");
        m.loseMenu = Panel("LoseMenu", canvas, false);
        Label("Title", m.loseMenu.transform, "YOU LOSE", 640, 600);
        m.requestTextLose = Label("RequestText", m.loseMenu.transform, "", 640, 500);
        Buttons(m.loseMenu.transform, "InGameMenuPVP", "ReplayRequest", "NextPlayer", "ExitToMainMenu");
    }
}
