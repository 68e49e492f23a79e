/*
 * Joystick that aims the turret while dragged and fires on a tap. A drag aims with false at the
 * hero's screen position offset by the knob's local position, and moves the curve aim marker. A
 * release without a drag calls CalculateAngleTower with true: at transformAim2 for Curve and
 * MineCurve bullets, otherwise at the hero's screen position plus the last knob position.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class AttackJoystick : BaseJoystick
{
    protected HeroTank heroTank;
    protected bool isMoved = false;
    // Use this for initialization
    void Start ()
    {

        heroTank = FindObjectOfType<HeroTank>();
        // The base Start is called explicitly to set up the rect, the radius and the triggers.
        // RefreshTransformAim comes after heroTank is found because it reads it.
        base.Start();
        RefreshTransformAim(Vector2.zero);
    }
    public override void TouchBegan(PointerEventData data)
    {
        isMoved = false;
    }
    public override void TouchMoved(PointerEventData data, Vector2 axis)
    {
        isMoved = true;
        var heroPos = Camera.main.WorldToScreenPoint(heroTank.transform.position);
        heroTank.CalculateAngleTower(heroPos + centerJoystick.rectTransform.localPosition, false);
        RefreshTransformAim(axis);
    }
    public override void TouchEnded(PointerEventData data, Vector3 pos)
    {
        // isMoved is cleared in TouchBegan and set by any drag, so only a press with no drag fires
        // here.
        if(isMoved == false)
        {
            var heroPos = Camera.main.WorldToScreenPoint(heroTank.transform.position);
            if (heroTank.typeBullet == HeroTank.TypeBullets.Curve || heroTank.typeBullet == HeroTank.TypeBullets.MineCurve)
            {
                heroTank.CalculateAngleTower(Camera.main.WorldToScreenPoint(heroTank.transformAim2.position), true);
            }
            else
            {
                heroTank.CalculateAngleTower(heroPos + pos, true);
            }
        }
    }
    void RefreshTransformAim(Vector2 axis)
    {
        if (heroTank.typeBullet == HeroTank.TypeBullets.Curve || heroTank.typeBullet == HeroTank.TypeBullets.MineCurve)
        {
            // Example: an axis of length 0.5 puts the marker 10 units along local negative x. An
            // axis of 0.1 gives 2, which is raised to the minimum of 3.
            float distance = Mathf.Max(3, axis.magnitude * 20);
            heroTank.transformAim2.localPosition = new Vector3(-distance, 0, 0);
        }
    }
}
