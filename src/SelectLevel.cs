/*
 * Level list buttons: ClickBack returns to world selection, and OpenLevel starts a level of the
 * current world only if that level is open.
 */
using UnityEngine;

public class SelectLevel : MonoBehaviour {

	void Start () {
		
	}

    public void ClickBack()
    {
        LoadingScreenManager.LoadScene("SelectWorld", Color.black);
    }

    public void OpenLevel(int number)
    {
        // number is the 1-based button number and the level index is number-1, so button 1 opens
        // index 0.
        if (LevelProgressManager.instance && LevelProgressManager.instance.IsOpenLevel(LevelProgressManager.instance.GetWorldName(LevelProgressManager.instance.currentWorldIndex), LevelProgressManager.instance.GetLevelName(number-1)))
        {
            LevelProgressManager.instance.currentLevelIndex = number-1;
            LevelProgressManager.instance.PlayCurrentlevel();
        }
    }
}
