/*
 * Each frame, aims the hero's turret at the nearest enemy the hero can hit, and a pointer-down on
 * this element calls CalculateAngleTower with true at that same target. An enemy counts as
 * hittable when a raycast from the bullet spawn point first hits an object tagged Enemy. Curve and
 * MineCurve bullets skip that check. With no target, the aim falls back to a point one unit along
 * the hero's negative local right.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class AimAttack : MonoBehaviour {
    [HideInInspector]
    public HeroTank heroTank;
    private Vector3 targetPositionWithRayCast;
    public LayerMask maskEnemyTanksLayer;
    int countUpdates = 0;
    // Use this for initialization
    void Start ()
    {

        // The hero is looked up once. If there is none, neither Update nor a press does anything.
        heroTank = FindObjectOfType<HeroTank>();

            EventTrigger trigger = GetComponent<EventTrigger>();
            EventTrigger.Entry entry = new EventTrigger.Entry();
            entry.eventID = EventTriggerType.PointerDown;
            entry.callback.AddListener((data) => { OnPointerDown((PointerEventData)data); });
            trigger.triggers.Add(entry);
    }

    private void Update()
    {
        countUpdates++;
        countUpdates = 0;
        
        if (heroTank)
        {
            // Vector3.zero marks "no target chosen yet" for this frame.
            targetPositionWithRayCast = Vector3.zero;
            foreach (BaseTank baseTank in GameManager.instance.enemies)
            {
                Vector3 bulletSpawn = heroTank.spawnerBulletTransform.position;
                Vector3 tankPos = baseTank.transform.position;
                // Levels the target with the spawn point, so the ray runs parallel to the ground.
                tankPos.y = bulletSpawn.y;
                bool isCanShoot = IsRayCastEnemyTank(bulletSpawn, tankPos);
                // These bullet types arc through the air, so line of sight is ignored for them.
                if (heroTank.typeBullet == HeroTank.TypeBullets.Curve || heroTank.typeBullet == HeroTank.TypeBullets.MineCurve)
                    isCanShoot = true;
                if (isCanShoot)
                {
                    // The first hittable enemy is taken at once. Later ones replace it only if
                    // they are closer to the hero.
                    if(targetPositionWithRayCast == Vector3.zero)
                    {
                        targetPositionWithRayCast = baseTank.transform.position;
                    }
                    else
                    {
                        var distHeroToTank = Vector3.Distance(heroTank.transform.position, baseTank.transform.position);
                        var distHeroToSelectedTank = Vector3.Distance(heroTank.transform.position, targetPositionWithRayCast);
                        if(distHeroToTank < distHeroToSelectedTank)
                        {
                            targetPositionWithRayCast = baseTank.transform.position;
                        }
                    }
                }
            }
            var posAim = targetPositionWithRayCast;
            if(posAim == Vector3.zero)
            {
                posAim = heroTank.transform.position - heroTank.transform.right;
            }
            Vector2 posOnScreen = Camera.main.WorldToScreenPoint(posAim);
            // Update passes false here, and the press handler passes true for the same point.
            heroTank.CalculateAngleTower(posOnScreen, false);
        }
    }

    bool IsRayCastEnemyTank(Vector3 startPos, Vector3 endPos)
    {
        RaycastHit hitBack;
        // The return value is ignored. With no hit, hitBack keeps its default null transform, and
        // the check below returns false. If a non-enemy object on the mask is hit first, it blocks
        // the shot.
        Physics.Raycast(startPos, endPos - startPos, out hitBack, 100f, maskEnemyTanksLayer);
        if (hitBack.transform && hitBack.transform.tag == "Enemy")
        {
            return true;
        }
        return false;
    }

    public void OnPointerDown(PointerEventData data)
    {
        if(heroTank)
        {
            var posAim = targetPositionWithRayCast;
            if (posAim == Vector3.zero)
            {
                posAim = heroTank.transform.position - heroTank.transform.right;
            }
            Vector2 posOnScreen = Camera.main.WorldToScreenPoint(posAim);
            heroTank.CalculateAngleTower(posOnScreen, true);
        }
    }
}
