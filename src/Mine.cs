/*
 * A mine arms its collider 0.2 s after spawning and explodes when it touches an object tagged
 * Hero, Enemy or Barrel, or when the StartTimerBoom delay runs out. Boom damages every BaseTank
 * found within explosionRadius on the layer picked in Start. It then hides the mine model, plays
 * the sound and destroys the object a second later, leaving the explosion visible in the meantime.
 */
using UnityEngine;

public class Mine : MonoBehaviour {

    [SerializeField]
    private GameObject explosion;

    [SerializeField]
    private Collider mineCol;

    [SerializeField]
    public GameObject mine;

    [SerializeField]
    private int damage;

    [SerializeField]
    private AudioClip explosionSound;

    [SerializeField]
    private float explosionRadius;

    private int layerMaskExp;

	void Start () 
    {
        Invoke("ActivateMine", 0.2f);
        // Mines on the BulletHeroCurve layer damage only the Enemy layer, and all others damage
        // only Hero. The shift turns the layer number into a one-bit mask for OverlapSphere.
        if (this.gameObject.layer == LayerMask.NameToLayer("BulletHeroCurve"))
        {
            layerMaskExp = 1 << LayerMask.NameToLayer("Enemy");
                
        }
        else
        {
            layerMaskExp = 1 << LayerMask.NameToLayer("Hero");
        }
    }

    void ActivateMine()
    {
        mineCol.enabled = true;
    }

    void OnCollisionEnter(Collision col)
    {
        if (col.gameObject.tag == "Hero" || col.gameObject.tag == "Enemy" || col.gameObject.tag == "Barrel" )
        {
            // Turning the collider off first stops further contacts from triggering Boom again.
            mineCol.enabled = false;
            Boom();
        }
    }

    void Boom()
    {
        explosion.SetActive(true);

        Collider[] colList = Physics.OverlapSphere(transform.position, explosionRadius, layerMaskExp);

        for (int i = 0; i < colList.Length; i++)
        {

            BaseTank t = colList[i].gameObject.GetComponent<BaseTank>();
            if (t != null)
            {
                t.TakeDamage(damage, null);
            }
        }

        mine.SetActive(false);

        Destroy(this.gameObject, 1f);

        if (SoundManager.instance)
        {
            SoundManager.instance.PlaySound(explosionSound, 1f);
        }
    }

    public void StartTimerBoom(float delay)
    {
        Invoke("Boom", delay);
    }
}
