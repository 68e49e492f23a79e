/*
 * Holds per-scene PVP references, such as effect prefabs, spawn points and the bot, behind a
 * static instance, and spawns players and ragdolls. The master client spawns at the first point
 * and, against a bot, puts the bot at the second point; the other client spawns at the second
 * point.
 */
using UnityEngine;

public class GameManagerPVP : MonoBehaviour
{
    public static GameManagerPVP instance;
    public GameObject playerPrefab;
    public GameObject cameraPrefab;
    public SpawnPointPVP[] spawnPoints;
    public GameObject bot;
    public GameObject prefabEffectDead;
    public GameObject prefabEffectNormalDamage;
    public GameObject prefabEffectExplosionDamage;
    public StickmanRagdoll prefabStickmanRagdoll;
    public AudioClip explode;

    void Awake()
    {
        // Each Awake overwrites the static reference, so the most recently awakened manager is the
        // one used.
        instance = this;
    }

    void Start()
    {
        
    }

    public void SpawnPlayer()
    {
        if (PhotonNetwork.isMasterClient) {
            spawnPoints[0].CreatePlayer();
            if (PhotonNetworkManager.instance.vsBot == true) {
                Instantiate(bot, spawnPoints[1].transform.position, Quaternion.identity);
            }
        } else {
            spawnPoints[1].CreatePlayer();
        }
    }

    public void AddStickmanRagdoll(Vector3 pos)
    {
        // Raises the ragdoll one unit above the given point.
        pos.y++;
        Instantiate(prefabStickmanRagdoll, pos, Quaternion.identity);
    }
}
