/*
 * Changes screens. LoadScene opens one scene in place of the open ones; LoadScenes opens a level
 * with its in-game menu added in the same frame, so that GameManager.Awake finds MenuInGame.
 * fadeColor is not drawn here: there is no loading screen to fade.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public static class LoadingScreenManager
{
    public static void LoadScene(string sceneName, Color fadeColor)
    {
        SceneManager.LoadScene(sceneName, LoadSceneMode.Single);
    }

    public static void LoadScenes(string levelScene, string menuScene, Color fadeColor)
    {
        SceneManager.LoadScene(levelScene, LoadSceneMode.Single);
        SceneManager.LoadScene(menuScene, LoadSceneMode.Additive);
    }
}
