/*
 * Runs the settings screen: four control-scheme buttons, a left-handed toggle and three quality
 * toggles, all read from and written to OthersManager.instance.info. Awake first mirrors the
 * stored left-handed flag and scheme onto the panels, then turns on the quality toggle that
 * matches the stored quality string and applies it. Each scheme click stores the new scheme and
 * then redraws from the stored info, so the highlighted button always follows info.typeControl.
 * Closing unloads the Settings scene and notifies whichever of MainMenu or MenuInGame is present.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class Settings : MonoBehaviour
{
    public Toggle toggle;

    public RectTransform panelControl1, panelControl2, panelControl3, panelControl4;
    public Image[] imagesButton1, imagesButton2, imagesButton3, imagesButton4;
    public Text textButton1, textButton2, textButton3, textButton4;

    public Toggle toggleLow, toggleMedium, toggleHigh;

    #region Setap

    private void Awake()
    {
        RefreshOptionsView();

        // Clearing all three before picking one means an unrecognized quality string leaves every
        // toggle off, and RefreshQuality then changes nothing.
        toggleLow.isOn = false;
        toggleMedium.isOn = false;
        toggleHigh.isOn = false;

        if (OthersManager.instance.info.quality.CompareTo("Low") == 0)
        {
            toggleLow.isOn = true;
        }
        else if (OthersManager.instance.info.quality.CompareTo("Medium") == 0)
        {
            toggleMedium.isOn = true;
        }
        else if (OthersManager.instance.info.quality.CompareTo("High") == 0)
        {
            toggleHigh.isOn = true;
        }
        RefreshQuality();
    }

    public void ClickControlPadTap()
    {
        OthersManager.instance.SetTypeControl("PadTap");
        RefreshOptionsView();
        SoundManager.instance.PlayButton();
    }
    public void ClickControl2PadsNeedShoot()
    {
        OthersManager.instance.SetTypeControl("2PadsNeedShoot");
        RefreshOptionsView();
        SoundManager.instance.PlayButton();
    }
    public void ClickControl2PadsAutoShoot()
    {
        OthersManager.instance.SetTypeControl("2PadsAutoShoot");
        RefreshOptionsView();
        SoundManager.instance.PlayButton();
    }
    public void ClickControlPadShootAutoAim()
    {
        OthersManager.instance.SetTypeControl("PadShootAutoAim");
        RefreshOptionsView();
        SoundManager.instance.PlayButton();
    }
    public void ClickUseLeftHanded()
    {
        OthersManager.instance.UseControlLeftHand(toggle.isOn);
        RefreshOptionsView();
    }

    /// <summary>
    /// Redraws from the stored info, not from the UI. It sets the toggle, flips the four panels
    /// horizontally with scale x -1 for left-handed play, dims all four buttons, then brightens the
    /// one whose name matches typeControl. A scheme name outside the four leaves all of them
    /// dimmed.
    /// </summary>
    private void RefreshOptionsView()
    {
        toggle.isOn = OthersManager.instance.info.useControlLeftHand;
        if (OthersManager.instance.info.useControlLeftHand)
        {
            panelControl1.localScale = new Vector3(-1, 1, 1);
            panelControl2.localScale = new Vector3(-1, 1, 1);
            panelControl3.localScale = new Vector3(-1, 1, 1);
            panelControl4.localScale = new Vector3(-1, 1, 1);
        }
        else
        {
            panelControl1.localScale = new Vector3(1, 1, 1);
            panelControl2.localScale = new Vector3(1, 1, 1);
            panelControl3.localScale = new Vector3(1, 1, 1);
            panelControl4.localScale = new Vector3(1, 1, 1);
        }

        SetColorForArray(imagesButton1, textButton1, false);
        SetColorForArray(imagesButton2, textButton2, false);
        SetColorForArray(imagesButton3, textButton3, false);
        SetColorForArray(imagesButton4, textButton4, false);

        switch (OthersManager.instance.info.typeControl)
        {
            case "PadTap":
                SetColorForArray(imagesButton1, textButton1, true);
                break;
            case "2PadsNeedShoot":
                SetColorForArray(imagesButton2, textButton2, true);
                break;
            case "2PadsAutoShoot":
                SetColorForArray(imagesButton3, textButton3, true);
                break;
            case "PadShootAutoAim":
                SetColorForArray(imagesButton4, textButton4, true);
                break;
        }
    }
    /// <summary>
    /// Inactive buttons get white at alpha 50/255, about 0.2, and the active one gets opaque white.
    /// Every image and the label have their color replaced, not tinted.
    /// </summary>
    private void SetColorForArray(Image[] images, Text text, bool isActive)
    {
        Color color = new Color(1, 1, 1, 50f / 255f);
        if (isActive)
        {
            color.a = 1f;
        }

        foreach (Image image in images)
        {
            image.color = color;
        }
        text.color = color;
    }

    /// <summary>
    /// Only clears the three toggles and plays a click. Nothing is applied here; a quality change
    /// takes effect when RefreshToggle runs RefreshQuality.
    /// </summary>
    public void ClickToggleQuality()
    {
        toggleLow.isOn = false;
        toggleMedium.isOn = false;
        toggleHigh.isOn = false;

        SoundManager.instance.PlayButton();
    }

    public void RefreshToggle()
    {
        RefreshQuality();
    }

    #endregion

    #region Close

    /// <summary>
    /// The unload is asynchronous, so the menus are notified in the same frame while the scene is
    /// still going away. Both MainMenu and MenuInGame are searched for and each one found is
    /// called, so closing works from the main menu or from a running game.
    /// </summary>
    public void ClickClose()
    {
        SceneManager.UnloadSceneAsync("Settings");

        MainMenu mainMenu = FindObjectOfType<MainMenu>();
        if (mainMenu)
        {
            mainMenu.ClickCloseSettings();
        }

        MenuInGame menuInGame = FindObjectOfType<MenuInGame>();
        if (menuInGame)
        {
            menuInGame.ClickPause();
            menuInGame.ShowTypeControl();
        }

        SoundManager.instance.PlayButton();
    }

    /// <summary>
    /// The first toggle that is on picks a Unity quality level index (Low 0, Medium 2, High 4) and
    /// stores its name. With none on, both the engine level and the stored value stay as they were.
    /// </summary>
    private void RefreshQuality()
    {
        if (toggleLow.isOn)
        {
            QualitySettings.SetQualityLevel(0);
            OthersManager.instance.SetQualityLevel("Low");
        }
        else if (toggleMedium.isOn)
        {
            QualitySettings.SetQualityLevel(2);
            OthersManager.instance.SetQualityLevel("Medium");
        }
        else if (toggleHigh.isOn)
        {
            QualitySettings.SetQualityLevel(4);
            OthersManager.instance.SetQualityLevel("High");
        }
    }

    #endregion
}
