/*
 * Waits three seconds, then loads the main menu, passing white as the colour.
 */
using UnityEngine;

public class Splash : MonoBehaviour {

	// Use this for initialization
	void Start () 
    {
        Invoke("OpenMainMenu", 3);
	}

    void OpenMainMenu()
    {
        LoadingScreenManager.LoadScene("MainMenu", Color.white);
    }

}
