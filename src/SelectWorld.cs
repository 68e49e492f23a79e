/*
 * Runs the world selection screen. Start places the camera at the saved currentWorldIndex and
 * fills every coin text with the total collected stars. The previous and next buttons clamp the
 * index, then GoToWorld hides all level panels and moves the camera. Only after the camera arrives
 * are that world's panel and its open or locked level panel shown, chosen by IsOpenWorld. The
 * current world is kept in LevelProgressManager, which lets MenuInGame choose the world this
 * screen opens on.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SelectWorld : MonoBehaviour
{
    public GameObject[] panelsWorlds;
    public Text[] collectedCoinsTexts;
    public GameObject[] panelsOpenLevels;
    public GameObject[] panelsLockedLevels;
    
    public Camera camera;

    /// <summary>
    /// One camera position per world, indexed by currentWorldIndex, so the index must stay below
    /// five.
    /// </summary>
    private Vector3[] cameraPositions = new Vector3[5]
    {
        new Vector3(27, 48, 0),
        new Vector3(27, 48, 93f),
        new Vector3(27, 48, 185f),
        new Vector3(27, 48, 277.2f),
        new Vector3(27, 48, 370f),
    };
    
    void Start () 
    {
        if (LevelProgressManager.instance)
        {
            GoToWorld(LevelProgressManager.instance.currentWorldIndex, false);
            foreach (var uiCollectedCoinText in collectedCoinsTexts)
            {
                // Every text gets the same total; prepending string.Empty turns the number into a
                // string.
                uiCollectedCoinText.text = string.Empty + LevelProgressManager.instance.GetAllCollectedStars();
            }
        }
    }

    public void ClickBack()
    {
        LoadingScreenManager.LoadScene("MainMenu", Color.black);
        SoundManager.instance.PlayButton();
    }

    public void OpenLevel(int number)
    {
        if (LevelProgressManager.instance && LevelProgressManager.instance.IsOpenLevel(LevelProgressManager.instance.GetWorldName(LevelProgressManager.instance.currentWorldIndex), LevelProgressManager.instance.GetLevelName(number-1)))
        {
            LevelProgressManager.instance.currentLevelIndex = number-1;
            LevelProgressManager.instance.PlayCurrentLevel();
            SoundManager.instance.PlayButton();
        } 
    }

    public void ClickPrevWorld()
    {
        // Clamped at 0, so on the first world the camera target does not change.
        GoToWorld(Mathf.Max(LevelProgressManager.instance.currentWorldIndex - 1, 0), true);
        SoundManager.instance.PlayButton();
    }

    public void ClickNextWorld()
    {
        // Clamped to the last entry of worlds.
        GoToWorld(Mathf.Min(LevelProgressManager.instance.currentWorldIndex + 1, LevelProgressManager.instance.worlds.Count - 1), true);
        SoundManager.instance.PlayButton();
    }

    private void GoToWorld(int newIndex, bool needAnimation)
    {
        LevelProgressManager.instance.currentWorldIndex = newIndex;
        
        HideAllPanelsLevels();
        if (LevelProgressManager.instance)
        {
            LevelProgressManager.instance.currentWorldIndex = LevelProgressManager.instance.currentWorldIndex;
        }

        // With animation, the panels appear when MoveCameraTo finishes; without it, the camera is
        // placed and the panels are shown at once.
        if (needAnimation)
        {
            StartCoroutine(MoveCameraTo(cameraPositions[LevelProgressManager.instance.currentWorldIndex]));   
        }
        else
        {
            camera.transform.position = cameraPositions[LevelProgressManager.instance.currentWorldIndex];
            ShowNeedPanelLevels();
        }
        
    }
    
    /// <summary>
    /// t rises from 0 to 1 over about half a second. Each frame lerps from the camera's current
    /// position, so the camera moves fast at first and lands exactly on pos when t reaches 1.
    /// </summary>
    private IEnumerator MoveCameraTo(Vector3 pos)
    {
        Vector3 currentPos = transform.position;
        float t= 0f;
        float timeToMove = .5f;
        while (t < 1f)
        {
            t += Time.deltaTime / timeToMove;
            camera.transform.position = Vector3.Lerp(camera.transform.position, pos, t);
            yield return null;
        }
        ShowNeedPanelLevels();
    }
    
    private void HideAllPanelsLevels()
    {
        foreach (var panelsWorld in panelsWorlds)
        {
            panelsWorld.SetActive(false);
        }
        // Null entries in the open and locked arrays are skipped, so a world may lack such a
        // panel. Entries in panelsWorlds are not checked.
        foreach (var panelOpenLevel in panelsOpenLevels)
        {
            if (panelOpenLevel)
            {
                panelOpenLevel.SetActive(false);
            }
        }
        foreach (var panelLockedLevel in panelsLockedLevels)
        {
            if (panelLockedLevel)
            {
                panelLockedLevel.SetActive(false);
            }

        }
    }

    private void ShowNeedPanelLevels()
    {
        panelsWorlds[LevelProgressManager.instance.currentWorldIndex].SetActive(true);
        if (LevelProgressManager.instance)
        {
            // An open world shows its open-level panel, and a locked world shows its locked panel.
            if(LevelProgressManager.instance.IsOpenWorld(LevelProgressManager.instance.GetWorldName(LevelProgressManager.instance.currentWorldIndex)))
            {
                if (panelsOpenLevels[LevelProgressManager.instance.currentWorldIndex])
                {
                    panelsOpenLevels[LevelProgressManager.instance.currentWorldIndex].SetActive(true);
                }
            }
            else
            {
                if (panelsLockedLevels[LevelProgressManager.instance.currentWorldIndex])
                {
                    panelsLockedLevels[LevelProgressManager.instance.currentWorldIndex].SetActive(true);
                }
            }
        }
    }
}
