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
        if (LevelProgressManager.instance)
        {
            LevelProgressManager.instance.PlayCurrentlevel();
        }
    }
}
