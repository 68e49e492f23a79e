/*
 * On-screen joystick. On touch builds, Start hooks drag, pointer-down and pointer-up on the
 * EventTrigger. A drag moves the knob toward the touch, clamped to maxRadius from its start, and
 * reports an axis scaled to length 1 or less. Release snaps the knob back and reports the last
 * local knob position. Subclasses react through TouchBegan, TouchMoved and TouchEnded.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class BaseJoystick : MonoBehaviour
{
    public Image centerJoystick;
    protected RectTransform rectTransform;
    private Vector2 startCenterPosition;
    private Vector3 lastCenterPosition;
    private float maxRadius;

    public void Start()
    {
        rectTransform = GetComponent<RectTransform>();
        startCenterPosition = centerJoystick.rectTransform.position;
        lastCenterPosition = Vector2.zero;
        // Half the width in screen units. Example: width 200 at lossy scale 0.5 gives a radius of
        // 50.
        maxRadius = rectTransform.sizeDelta.x * rectTransform.lossyScale.x / 2;
        if (OthersManager.IsTouchControl())
        {
            EventTrigger trigger = GetComponent<EventTrigger>();
            EventTrigger.Entry entry = new EventTrigger.Entry();
            entry.eventID = EventTriggerType.Drag;
            entry.callback.AddListener((data) => { OnDrag((PointerEventData)data); });
            trigger.triggers.Add(entry);

            EventTrigger.Entry entryBegan = new EventTrigger.Entry();
            entryBegan.eventID = EventTriggerType.PointerDown;
            entryBegan.callback.AddListener((data) => { OnPointerDown((PointerEventData)data); });
            trigger.triggers.Add(entryBegan);

            EventTrigger.Entry entryEnd = new EventTrigger.Entry();
            entryEnd.eventID = EventTriggerType.PointerUp;
            entryEnd.callback.AddListener((data) => { OnPointerUp((PointerEventData)data); });
            trigger.triggers.Add(entryEnd);
        }
    }

    public void OnDrag(PointerEventData data)
    {
        var lookPos = data.position - startCenterPosition;
        var angle = Mathf.Atan2(lookPos.y, lookPos.x);
        // Example: start (100,100), touch (200,100), radius 50. The angle is 0 and the distance is
        // clamped to 50, so the knob goes to (150,100) and the axis is (1,0).
        var distance = Mathf.Min(Vector2.Distance(startCenterPosition, data.position), maxRadius);
        centerJoystick.rectTransform.position = new Vector2(Mathf.Cos(angle) * distance, Mathf.Sin(angle) * distance) + startCenterPosition;
        Vector2 axis = new Vector2(centerJoystick.rectTransform.position.x - startCenterPosition.x, centerJoystick.rectTransform.position.y - startCenterPosition.y) / maxRadius;
        // Stored in local coordinates for TouchEnded. It is only updated by drags, so a tap with
        // no drag passes the previous drag's value, or zero if there has been none.
        lastCenterPosition = centerJoystick.rectTransform.localPosition;
        TouchMoved(data, axis);
    }

    public void OnPointerDown(PointerEventData data)
    {
        TouchBegan(data);
    }

    public void OnPointerUp(PointerEventData data)
    {
        // The knob is reset before subclasses are told of the release.
        centerJoystick.rectTransform.position = startCenterPosition;
        TouchEnded(data, lastCenterPosition);
    }

    public virtual void TouchBegan(PointerEventData data)
    {

    }
    public virtual void TouchMoved(PointerEventData data, Vector2 axis)
    {
        
    }
    public virtual void TouchEnded(PointerEventData data, Vector3 pos)
    {
        
    }
}
