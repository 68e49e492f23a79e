/*
 * Removes its own game object two seconds after it starts.
 */
using UnityEngine;

public class PreloadAndDestroy : MonoBehaviour
{

    void Start()
    {
        Destroy(gameObject, 2);
    }
}
