/*
 * Drives the hero tank from raw touches. A touch inside the joystick background claims the stick
 * by finger ID, and each frame that finger's position becomes a clamped axis passed to
 * HeroTank.MoveTo. A newly begun touch from any other finger aims the tank's tower instead. When
 * no claimed finger is down, the axis resets to zero, the tank is told to stop and the knob
 * returns to the centre.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class Joystick : MonoBehaviour 
{
	public	Image bkgJoystick;
	public	Image centerJoystick;
	public  RectTransform parentCanvas;
	private HeroTank heroTank;

	private Vector2 axisMove = Vector2.zero;
	/// <summary>
	/// A value of -1 means no finger owns the stick; any other value is the fingerId of the touch
	/// being tracked.
	/// </summary>
	private int joystickTouchID = -1;

	void Start () 
	{
		heroTank = FindObjectOfType<HeroTank>();
	}

	void Update () 
	{
		bool touched = false;
		foreach (Touch touch in Input.touches)
		{
			// Any touch now inside the background circle claims the stick, even one from another
			// finger. A claimed finger keeps steering after it slides outside, because from then
			// on only the ID check below matters.
			if(IsJoystikTouch(touch.position))
			{
				joystickTouchID = touch.fingerId;
			}

			if(touch.fingerId == joystickTouchID)
			{
				touched = true;

				CalculateAxisMove(touch.position);

				heroTank.MoveTo(axisMove);
			}
			else
			{
				if(touch.phase == TouchPhase.Began)
				{
					heroTank.CalculateAngleTower(touch.position, true);
				}
			}
		}

		if(!touched)
		{
			joystickTouchID = -1;
			axisMove = Vector2.zero;

			if(heroTank)
			{
				heroTank.MoveTo(axisMove);
			}

            centerJoystick.rectTransform.localPosition = Vector2.zero;
        }

	}

	public bool IsJoystikTouch(Vector2 pos) 
	{
        // Converts screen pixels to canvas units through viewport coordinates. The distance to
        // anchoredPosition only lines up when the background is anchored at the canvas's
        // lower-left corner.
        pos = Vector2.Scale(Camera.main.ScreenToViewportPoint(pos), parentCanvas.rect.size);
		float distance = Vector2.Distance(pos, bkgJoystick.rectTransform.anchoredPosition);

		if(distance < bkgJoystick.rectTransform.rect.width * 0.5f)
		{
			return true;
		}
		return false;
	}

	private void CalculateAxisMove(Vector2 pos) 
	{
        pos = Vector2.Scale(Camera.main.ScreenToViewportPoint(pos), parentCanvas.rect.size);

        float distance = Vector2.Distance(pos, bkgJoystick.rectTransform.anchoredPosition);

        Vector2 diff = pos - bkgJoystick.rectTransform.anchoredPosition;

		float angle = Mathf.Atan2(diff.y, diff.x);

        float distanceMax = bkgJoystick.rectTransform.rect.width * 0.5f;

		// Clamping to the radius keeps the knob on the rim. With radius 100, a finger 150 units to
		// the right gives knob (100, 0) and axis (1, 0); a finger 50 units up gives axis (0, 0.5).
		distance = Mathf.Min(distance, distanceMax);

        centerJoystick.rectTransform.localPosition = new Vector3(Mathf.Cos(angle) * distance,
            Mathf.Sin(angle) * distance, 0.0f);

        axisMove = (Vector2)centerJoystick.rectTransform.localPosition / distanceMax;
    }
}
