/*
 * Feeds the hero tank's movement from BaseJoystick's pointer callbacks. A touch start is handled
 * as a drag, drags store the axis they receive, and release zeroes it. Update pushes the stored
 * axis to HeroTank.MoveTo every frame, so the tank keeps moving while the finger rests.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class MoveJoystick : BaseJoystick
{
	[HideInInspector]
    public	HeroTank heroTank;
	private Vector2 axisMove = Vector2.zero;

	void Start () 
	{
		heroTank = FindObjectOfType<HeroTank>();

        base.Start();
	}
	
	void Update () 
	{
		if(heroTank)
		{
			heroTank.MoveTo(axisMove);
		}
	}

    public override void TouchBegan(PointerEventData data)
    {
        OnDrag(data);
    }

    public override void TouchMoved(PointerEventData data, Vector2 axis)
    {
        axisMove = axis;
    }

    public override void TouchEnded(PointerEventData data, Vector3 pos)
    {
        axisMove = Vector2.zero;
    }
}
