/*
 * On touch-control builds, registers a pointer-down on this object's EventTrigger that passes the
 * touch's screen position to the hero's CalculateAngleTower with true. On other builds, nothing is
 * registered.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class AttackButton : MonoBehaviour {
    [HideInInspector]
    public HeroTank heroTank;
    // Use this for initialization
    void Start ()
    {

        heroTank = FindObjectOfType<HeroTank>();

        if (OthersManager.IsTouchControl())
        {
            EventTrigger trigger = GetComponent<EventTrigger>();
            EventTrigger.Entry entry = new EventTrigger.Entry();
            entry.eventID = EventTriggerType.PointerDown;
            entry.callback.AddListener((data) => { OnPointerDown((PointerEventData)data); });
            trigger.triggers.Add(entry);
        }
    }

    public void OnPointerDown(PointerEventData data)
    {
        heroTank.CalculateAngleTower(data.position, true);
    }
}
