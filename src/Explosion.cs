/*
 * Applies one explosion's damage. Start plays the sound and schedules the object's destruction.
 * Each non-trigger collider that enters the trigger and carries an ExplosionListener receives the
 * damage after the delay, and the collider is switched off 0.4 s after such a hit.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Explosion : MonoBehaviour 
{
    public int   damage = 10;
    public float duration = 3;
    public float delay = 0.05f;
    public AudioClip explosionSound;
    
    private Collider collider;


    void Start () 
    {
        StartCoroutine(ExplosionDamage(null));

        collider = GetComponent<Collider>();

        if(OthersManager.instance && OthersManager.instance.info.isSound)
        {
            SoundManager.instance.PlaySound(explosionSound, 1);
        }
    }

    void DisabledCollider()
    {
        collider.enabled = false;
    }

    void OnTriggerEnter(Collider col)
    {
        ExplosionListener expl = col.gameObject.GetComponent<ExplosionListener>();

        if(col.isTrigger)
        {
            return;
        }

        if (expl != null)
        {
            Invoke("DisabledCollider", 0.4f);
            StartCoroutine(ExplosionDamage(expl));
        }
    }

    /// <summary>
    /// Start calls this with null only to time the self-destruct, delay + duration seconds after
    /// creation, for example 0.05 + 3 s. Each hit runs it again and schedules its own destroy.
    /// </summary>
    IEnumerator ExplosionDamage(ExplosionListener expl)
    {
        yield return new WaitForSeconds(delay);

        if(expl != null)
        {
            expl.ExplosionDamage(damage);
        }

        Destroy(this.gameObject, duration);
    }
}
