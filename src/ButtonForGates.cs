/*
 * Trigger that opens every assigned gate when an object tagged Hero or Bullet enters it. Empty
 * entries in the array are skipped.
 */
using UnityEngine;

public class ButtonForGates : MonoBehaviour
{
    public Gate[] gates;
	// Use this for initialization
	void Start ()
    {
		
	}

    void OnTriggerEnter (Collider col)
    {
		if(col.gameObject.tag == "Hero" || col.gameObject.tag == "Bullet")
        {
            foreach (Gate gate in gates)
            {
                if(gate)
                {
                    gate.Open();
                }
            }
        }
    }
}
