/*
 * Caps the game at 60 frames per second when it starts.
 */
using UnityEngine;

public class FPSManager : MonoBehaviour 
{
    private float deltaTime = 0.0f;

    void Start()
    {
        Application.targetFrameRate = 60;
    }

	void Update () 
    {
	}

    void OnGUI()
    {
    }
}
