/*
 * Runs the main menu screen. On start it shows the menu panel, starts menu music, matches the
 * sound and music toggle icons to the saved flags in OthersManager, and shows one of two stickman
 * figures at random. Buttons open Settings as an additive scene, go to world selection, or toggle
 * and save sound and music. The PVP path connects through PhotonNetworkManager and shows a waiting
 * panel whose text is animated by the Dots coroutine. CloseWaitPanel undoes that path and stops
 * the coroutine kept in the dots field.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class MainMenu : MonoBehaviour {

    public GameObject panelMainMenu;
    [SerializeField] 
    private GameObject panelWaitPlayer;
    [SerializeField] 
    private Text waitText;
    public GameObject iconSoundOn;
    public GameObject iconSoundOff;
    public GameObject iconMusicOn;
    public GameObject iconMusicOff;

    public GameObject stickman1;
    public GameObject stickman2;
    
    /// <summary>
    /// Handle of the running Dots coroutine, kept so that CloseWaitPanel can stop it.
    /// </summary>
    private Coroutine dots;
    
    void Start () 
    {
        panelMainMenu.SetActive(true);

        SoundManager.instance.PlayMenusBackgroundMusic();

        RefreshSoundAndMusicIcons();
        

        // Both figures are hidden first, so exactly one is visible after the roll.
        stickman1.SetActive(false);
        stickman2.SetActive(false);

        // Random.Range with ints excludes the upper bound, so the roll is 0..99 and 51..99 wins:
        // stickman1 shows 49 times in 100 and stickman2 51 times.
        if (Random.Range(0, 100) > 50)
        {
            stickman1.SetActive(true);
        }
        else
        {
            stickman2.SetActive(true);
        }
        

    }

    public void ClickSettings()
    {
        panelMainMenu.SetActive(false);
        // The menu panel is only hidden, not unloaded; ClickCloseSettings shows it again.
        SceneManager.LoadScene("Settings", LoadSceneMode.Additive);
        SoundManager.instance.PlayButton();
    }

    public void ClickCloseSettings()
    {
        panelMainMenu.SetActive(true);
    }

    public void SelectWorld()
    {
        LoadingScreenManager.LoadScene("SelectWorld", Color.black);
        SoundManager.instance.PlayButton();


    }

    public void ClickSound()
    {
        if (OthersManager.instance)
        {
            // The flag is flipped first and the mute state is derived from the new value, so mute
            // always equals the inverse of isSound; Save then persists it. Without OthersManager
            // nothing is toggled, and the icon refresh below changes nothing either.
            OthersManager.instance.info.isSound = !OthersManager.instance.info.isSound;
            
            SoundManager.instance.soundSource.mute = !OthersManager.instance.info.isSound;
            
            OthersManager.instance.Save();
        }
        
        RefreshSoundAndMusicIcons();
        SoundManager.instance.PlayButton();
    }

    public void ClickMusic()
    {
        if (OthersManager.instance)
        {
            OthersManager.instance.info.isMusic = !OthersManager.instance.info.isMusic;
            
            SoundManager.instance.bgMusicSource.mute = !OthersManager.instance.info.isMusic;
            
            OthersManager.instance.Save();
        }

        RefreshSoundAndMusicIcons();
        SoundManager.instance.PlayButton();
    }

    /// <summary>
    /// Shows exactly one icon of each on/off pair to match the saved flags. If OthersManager is
    /// missing it does nothing, and the icons keep their scene state.
    /// </summary>
    private void RefreshSoundAndMusicIcons()
    {
        if (OthersManager.instance)
        {
            if (OthersManager.instance.info.isSound)
            {
                iconSoundOn.SetActive(true);
                iconSoundOff.SetActive(false);
            }
            else
            {
                iconSoundOn.SetActive(false);
                iconSoundOff.SetActive(true);
            }

            if (OthersManager.instance.info.isMusic)
            {
                iconMusicOn.SetActive(true);
                iconMusicOff.SetActive(false);
            }
            else
            {
                iconMusicOn.SetActive(false);
                iconMusicOff.SetActive(true);
            }
        }
    }

    
    //================================================================== PVP =========
    public void LoadPVPGame()
    {
        FlurryManager.instance.Event("PlayerSearch");
        PhotonNetworkManager.instance.Connect();

        // The panel must be active before the coroutine starts, because Dots loops only while the
        // panel is active in the hierarchy.
        panelWaitPlayer.SetActive(true);
        dots = StartCoroutine(Dots());
    }

    public void CloseWaitPanel()
    {
        FlurryManager.instance.Event("PlayerSearchStopped");
        // Leaves the lobby and disconnects, then hides the panel (which would also end the Dots
        // loop at its next check), and then stops the coroutine directly.
        PhotonNetwork.LeaveLobby();
        PhotonNetwork.Disconnect();
        panelWaitPlayer.SetActive(false);
        StopCoroutine(dots);
        PhotonNetworkManager.instance.StopConnection();
    }
    
    /// <summary>
    /// Animates trailing dots on the wait text. After one second it turns every dot in the text
    /// into a space, trims the text and pads it with three spaces. Then every 0.6 s it cycles
    /// "Waiting." "Waiting.." "Waiting..." "Waiting   ", because dotsCount goes 1, 2, 3 and then
    /// resets to 0. Any dot anywhere in the text is treated as part of the animation.
    /// </summary>
    IEnumerator Dots()
    {
        yield return new WaitForSeconds(1f);
        waitText.text = waitText.text.Replace(".", " ");
        waitText.text = waitText.text.Trim();
        waitText.text += "   ";
        int dotsCount = 0;
        
        while (panelWaitPlayer.activeInHierarchy)
        {
            yield return new WaitForSeconds(0.6f);
            
            
            // At three dots the dots become spaces without trimming, so the text keeps the same
            // length.
            if (dotsCount >= 3)
            {
                waitText.text = waitText.text.Replace(".", " ");
                dotsCount = 0;
            }
            else
            { 
                waitText.text = waitText.text.Replace(".", " ");
                waitText.text = waitText.text.Trim();
                dotsCount++;
            
                for (int a = 0; a < 3; a++)
                {
                    if (a < dotsCount)
                    {
                        waitText.text += ".";
                    }
                    else
                    {
                        waitText.text += " ";
                    }
                }
            }
            
            // PeerCreated means the client is neither connected nor connecting. Connect is called
            // again in that state, so the search keeps retrying on each tick while the panel stays
            // open.
            if (PhotonNetwork.connectionStateDetailed == ClientState.PeerCreated) {
                PhotonNetworkManager.instance.Connect();
            }
            
        }
    }
}
