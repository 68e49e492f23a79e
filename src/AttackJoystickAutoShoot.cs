/*
 * While the joystick is held, fires every half second. The first shot comes 0.5 s after the touch,
 * aimed with the last drag axis or at transformAim2 for curve bullets. Release cancels the chain.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class AttackJoystickAutoShoot : AttackJoystick
{
    private Vector3 lastPos = Vector3.zero;
    public override void TouchBegan(PointerEventData data)
    {
        base.TouchBegan(data);
        Invoke("Shoot", 0.5f);
    }
    public override void TouchMoved(PointerEventData data, Vector2 axis)
    {
        base.TouchMoved(data, axis);
        lastPos = axis;
    }
    public override void TouchEnded(PointerEventData data, Vector3 pos)
    {
        // Setting isMoved before the base call keeps a release from also firing the base class's
        // tap shot.
        isMoved = true;
        base.TouchEnded (data, pos);
        CancelInvoke("Shoot");
    }
    void Shoot ()
    {
        var heroPos = Camera.main.WorldToScreenPoint(heroTank.transform.position);
        if (heroTank.typeBullet == HeroTank.TypeBullets.Curve || heroTank.typeBullet == HeroTank.TypeBullets.MineCurve)
        {
            heroTank.CalculateAngleTower(Camera.main.WorldToScreenPoint(heroTank.transformAim2.position), true);
        }
        else
        {
            heroTank.CalculateAngleTower(heroPos + lastPos, true);
        }
        // Reschedules itself. Only the CancelInvoke in TouchEnded stops the repeat.
        Invoke("Shoot", 0.5f);
    }
}
