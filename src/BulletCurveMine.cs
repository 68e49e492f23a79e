/*
 * Curve shot that leaves a mine where it lands instead of an explosion. The mine is placed at the
 * landing XZ with the prefab's own height, takes the bullet's layer, and starts its timer with
 * delayBoom seconds. SetLayer repeats the parent's hero and enemy curve layers.
 */
using UnityEngine;

public class BulletCurveMine : BulletCurve
{
    public GameObject minePrefab;
    public float delayBoom = 5;
    public override void SetLayer(bool isHero)
    {
        if (isHero)
        {
            gameObject.layer = LayerMask.NameToLayer("BulletHeroCurve");
            trailHero.SetActive(true);
            trailEnemy.SetActive(false);
        }
        else
        {
            gameObject.layer = LayerMask.NameToLayer("BulletEnemyCurve");
            trailHero.SetActive(false);
            trailEnemy.SetActive(true);
        }
    }
    public override void EndMoveToPosition()
    {
        GameObject mine = Instantiate(minePrefab);
        mine.transform.parent = null;
        mine.transform.rotation = Quaternion.identity;
        mine.transform.position = new Vector3(transform.position.x, mine.transform.position.y, transform.position.z);
        Destroy(gameObject);
        Mine mineScript = mine.GetComponent<Mine>();
        mine.layer = gameObject.layer;
        if (mineScript)
        {
            // The timer is started only when the prefab has a Mine component.
            mineScript.StartTimerBoom(delayBoom);
        }
    }
}
