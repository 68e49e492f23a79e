/*
 * Once Open is called, slides the door toward local position (0.03, 0, 0) at speed units per
 * second. Opening is one-way, and repeated calls change nothing.
 */
using UnityEngine;

public class Gate : MonoBehaviour 
{
    bool isOpen;
    public Transform door;
    public float speed = 10;

    void Start () 
    {
		
	}
	
	void Update () 
    {
        if(isOpen)
        {
            door.transform.localPosition = Vector3.MoveTowards(door.transform.localPosition, new Vector3(0.03f, 0, 0), speed * Time.deltaTime);
        }
	}

    public void Open()
    {
        if(isOpen)
        {
            return;
        }

        isOpen = true;
    }
}
