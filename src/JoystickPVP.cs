/*
 * Turns pointer drags on a UI circle into a movement vector for the local tank. The knob follows
 * the pointer but stays inside the circle's radius, and its offset from the center, scaled to
 * -1..1, goes to HeroTankPVP.MoveTo. heroTank is set from outside by SpawnPointPVP, and until then
 * input only moves the knob.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

/// <summary>
/// Класс отвечающий за управление игроком
/// </summary>
public class JoystickPVP : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IDragHandler {

    public Image centerJoystick;

    private Vector2 axisMove = Vector2.zero;

    [HideInInspector]
    public HeroTankPVP heroTank;

    protected RectTransform rectTransform;

    private Vector2 startCenterPosition;
    private Vector3 lastCenterPosition;
    private float maxRadius;

    public void Start() {
        rectTransform = GetComponent<RectTransform>();
        // Center and radius are kept in screen pixels, the same space as the pointer positions.
        startCenterPosition = centerJoystick.rectTransform.position;

        lastCenterPosition = Vector2.zero;
        // Half the width scaled to the screen, e.g. width 200 at scale 0.5 gives a radius of 50
        // px.
        maxRadius = rectTransform.sizeDelta.x * rectTransform.lossyScale.x / 2;
    }

    public void OnDrag(PointerEventData data) {

        Vector3 dir = data.position - startCenterPosition;
       
        float angle = Mathf.Atan2(dir.y, dir.x);
        
        // Clamps the knob distance to maxRadius, e.g. a 100 px drag right with radius 50 puts the
        // knob 50 px right and gives value (1, 0).
        float radius = Mathf.Min(Vector2.Distance(startCenterPosition, data.position), maxRadius);

        centerJoystick.rectTransform.position = new Vector2(Mathf.Cos(angle)  * radius,
            Mathf.Sin(angle)  * radius) + startCenterPosition;

        Vector2 value = new Vector2(centerJoystick.rectTransform.position.x - startCenterPosition.x, centerJoystick.rectTransform.position.y - startCenterPosition.y) / maxRadius;

        lastCenterPosition = centerJoystick.rectTransform.localPosition;

        if (heroTank) {
            heroTank.MoveTo(value);
        }
    }

    public void OnPointerDown(PointerEventData data) {
       
        // A press counts as a drag, so a tap moves the tank at once.
        OnDrag(data);
    }

    public void OnPointerUp(PointerEventData data) {
       
        // On release the knob returns to the center and the tank gets a zero vector, which stops
        // it.
        centerJoystick.rectTransform.position = startCenterPosition;
        if (heroTank)
        {
            heroTank.MoveTo(Vector2.zero);
        }
    }
}
