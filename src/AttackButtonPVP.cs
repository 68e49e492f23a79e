/*
 * Turns a press on this UI element into an aim-and-fire command for the assigned hero tank.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class AttackButtonPVP : MonoBehaviour, IPointerDownHandler {
    [HideInInspector]
    public HeroTankPVP heroTank;

    public void OnPointerDown(PointerEventData data) {
        if (heroTank) {
            heroTank.CalculateAngleTower(data.position, true, true);
        }
    }
}
