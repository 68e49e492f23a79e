// Plays the engine player's part: the level scenes "<World><n>" (one layout function for all 100)
// and the PvP battle scene, built in code with the game's components wired as the scenes would.
//
// The field: the floor is y = 0, walls are 2 high, tanks ride at y = 0.5 and shots fly at y = 1.
// The camera looks straight down, turned -90° about y (as FollowCamera turns it), so the joystick
// axes map onto the screen: screen right is world +z, screen up is world -x. With the camera
// 15.6 above the floor and a 60° view, a static field maps (x, z) at tank height onto the
// 1280x720 screen as about (640 + 41.3 z, 360 - 41.3 x); `show` prints each tank's screen point.
// The field is x in -8..8 and z in -15..15 (the wide level: z in -29..29, the camera follows the
// hero). The hero starts on the left facing right, the enemies on the right.
//
// Levels vary with n only (every world has the same twenty): README's level table tells what each has.
using System;
using UnityEngine;
using static Build;

public static class Levels
{
    static readonly string[] Kinds = { "EnemyTank1", "EnemyTank", "EnemyTank2", "EnemyTank3", "EnemyTankHoming" };

    const float HalfX = 8, TankY = 0.5f, CameraHeight = 15.6f;

    public static void Level(int world, int n)
    {
        int prop = (n - 1) % 6;
        bool wide = prop == 5;
        float halfZ = wide ? 29 : 15;
        Vector3 heroPos = new Vector3(0, TankY, -halfZ + 3);

        GameManager gm = Obj("GameManager").AddComponent<GameManager>();
        gm.prefabEffectDead = Prefabs.EffectDead;
        gm.prefabEffectNormalDamage = Prefabs.EffectHit;
        gm.prefabEffectExplosionDamage = Prefabs.EffectExplosiveHit;
        gm.prefabStickmanRagdoll = Prefabs.Ragdoll.GetComponent<StickmanRagdoll>();
        gm.explode = Prefabs.Explode;

        // The scene warms its effects up with copies that remove themselves (PreloadAndDestroy).
        GameObject preload = Obj("PreloadEffects", null, new Vector3(0, -5, 0));
        preload.AddComponent<PreloadAndDestroy>();
        foreach (string effect in new[] { "PopadanieObichnoe", "PopadanieVzrivchastoe", "TankDestroy" })
        {
            Particles(effect, preload.transform);
        }

        GameObject rig = Obj("CameraRig", null, wide ? heroPos : new Vector3(0, TankY, 0));
        Scenes.MakeCamera(new Vector3(0, CameraHeight - TankY, 0), new Vector3(90, -90, 0), rig.transform);

        GameObject ground = Box("Ground", null, new Vector3(0, -0.5f, 0), new Vector3(2 * HalfX + 2, 1, 2 * halfZ + 2), "Ground");
        ground.layer = Layer("Ground");
        Wall(-HalfX - 0.5f, HalfX + 0.5f, -halfZ - 1, -halfZ, 2);
        Wall(-HalfX - 0.5f, HalfX + 0.5f, halfZ, halfZ + 1, 2);
        Wall(-HalfX - 1, -HalfX, -halfZ, halfZ, 2);
        Wall(HalfX, HalfX + 1, -halfZ, halfZ, 2);

        GameObject heroBody = Prefabs.TankBody("HeroTank", null, heroPos, 90, "Hero", "Hero");
        HeroTank hero = Prefabs.Tank<HeroTank>(heroBody, Shot(Prefabs.BulletHero), 3, 0.5f, 5);
        Transform tower = Child(heroBody.transform, "Tower");
        hero.typeBullet = (HeroTank.TypeBullets)new[] { 0, 1, 2, 4, 3 }[(n - 1) % 5];
        hero.bulletPrefabTriple = Shot(Prefabs.BulletHero);
        hero.bulletPrefabCurve = Shot(Prefabs.BulletCurve);
        hero.bulletPrefabMineCurve = Shot(Prefabs.BulletCurveMine);
        hero.bulletPrefabPower = Shot(Prefabs.BulletPower);
        hero.checkHit1 = Child(heroBody.transform, "CheckHit1");
        hero.checkHit2 = Child(heroBody.transform, "CheckHit2");
        hero.transformAim1 = Blank("Aim1", tower, false).transform;
        hero.transformAim1.localPosition = new Vector3(-3, -0.8f, 0);
        hero.transformAim2 = Blank("Aim2", tower, false).transform;
        hero.transformAim2.localPosition = new Vector3(-5, -0.8f, 0);
        if (wide)
        {
            rig.AddComponent<CameraFollow>().playerToFollowTransform = heroBody.transform;
        }

        int count = Math.Min(1 + (n + 1) / 3, 4);
        for (int i = 0; i < count; i++)
        {
            float x = -HalfX + (2 * HalfX) * (i + 0.5f) / count;
            float z = halfZ - 3 - 2.5f * (i % 2);
            Enemy((n - 1 + i) % 5, new Vector3(x, TankY, z), n > 10 ? 2 : 1);
        }

        switch (prop)
        {
            case 0:
                if (n > 1)
                {
                    Wall(-3, 3, -0.5f, 0.5f, 2);
                }
                break;
            case 1:
                Wall(-3, 3, -0.5f, 0.5f, 2);
                Barrel(new Vector3(-1.5f, 0.75f, halfZ - 6));
                Barrel(new Vector3(1.5f, 0.75f, halfZ - 6));
                break;
            case 2:
                Gate(-halfZ + 7, new Vector3(6, 0.5f, -halfZ + 2));
                break;
            case 3:
                for (float x = -6; x <= 6; x += 2)
                {
                    Block(new Vector3(x, 1, 2));
                }
                break;
            case 4:
                Pit();
                break;
            default:
                Wall(-HalfX, -2, -10.5f, -9.5f, 2);
                Wall(2, HalfX, -0.5f, 0.5f, 2);
                Wall(-HalfX, -2, 9.5f, 10.5f, 2);
                break;
        }
    }

    static BaseBullet Shot(GameObject prefab)
    {
        return prefab.GetComponent<BaseBullet>();
    }

    /// <summary>A wall box (tag Wall) over x in x0..x1 and z in z0..z1, from the floor up to height.</summary>
    static GameObject Wall(float x0, float x1, float z0, float z1, float height, Transform parent = null)
    {
        return Box("Wall", parent, new Vector3((x0 + x1) / 2, height / 2, (z0 + z1) / 2), new Vector3(x1 - x0, height, z1 - z0), "Wall");
    }

    static void Enemy(int kind, Vector3 pos, int health)
    {
        GameObject go = Prefabs.TankBody(Kinds[kind], null, pos, -90, "Enemy", "Enemy");
        BaseBullet bullet = Shot(kind == 4 ? Prefabs.BulletTarget : Prefabs.BulletEnemy);
        BaseTank tank;
        switch (kind)
        {
            case 1:
                tank = Prefabs.Tank<EnemyTank>(go, bullet, health, 2, 2.5f);
                break;
            case 2:
                tank = Prefabs.Tank<EnemyTank2>(go, bullet, health, 2.5f, 2);
                break;
            case 3:
                tank = Prefabs.Tank<EnemyTank3>(go, bullet, health, 2.5f, 2);
                break;
            default:
                tank = Prefabs.Tank<EnemyTank1>(go, bullet, health, kind == 4 ? 3 : 2, 2);
                break;
        }
        tank.needStartReloading = true;
        Set(tank, "maskWithoutEnemy", AllBut("Enemy", "BulletHero", "BulletEnemy", "BulletHeroCurve", "BulletEnemyCurve", "Trigger"));
        BaseEnemyTank wanderer = tank as BaseEnemyTank;
        if (wanderer)
        {
            wanderer.delayMoveDuration = 1;
        }
    }

    static void Barrel(Vector3 pos)
    {
        GameObject go = Box("Barrel", null, pos, new Vector3(1, 1.5f, 1), "Barrel");
        go.AddComponent<Barrel>().explosionPrefab = Prefabs.ExplosionBarrel;
    }

    /// <summary>
    /// A wall across the field at z with a 4-wide gap at x -2..2 shut by the gate's door; the door
    /// slides to the gate's local (0.03, 0, 0), inside the wall, when the button is pressed.
    /// </summary>
    static void Gate(float z, Vector3 buttonPos)
    {
        Wall(-HalfX, -2, z - 0.5f, z + 0.5f, 2);
        Wall(2, HalfX, z - 0.5f, z + 0.5f, 2);
        GameObject gate = Obj("Gate", null, new Vector3(4.5f, 1, z));
        Gate g = gate.AddComponent<Gate>();
        g.door = Box("Door", gate.transform, new Vector3(-4.5f, 0, 0), new Vector3(5, 2, 0.8f), "Wall").transform;
        GameObject button = Box("ButtonForGates", null, buttonPos, new Vector3(1.5f, 1, 1.5f), "Untagged", true);
        button.layer = Layer("Trigger");
        button.AddComponent<ButtonForGates>().gates = new[] { g };
    }

    static void Block(Vector3 pos)
    {
        GameObject go = Box("NewBreakingBlock", null, pos, new Vector3(2, 2, 1));
        NewBreakingBlock block = go.AddComponent<NewBreakingBlock>();
        GameObject[] stages = new GameObject[3];
        for (int i = 0; i < 3; i++)
        {
            stages[i] = Blank("Stage" + (i + 1), go.transform, i == 0);
        }
        Set(block, "stages", stages);
        Set(block, "particle", Prefabs.BlockDebris.GetComponent<ParticleSystem>());
        Set(block, "col", go.GetComponent<BoxCollider>());
    }

    /// <summary>A pit in the middle (DestroyCollider trigger up to y 2) inside a curb 0.4 high: tanks stop at the curb, shots fly over it into the pit.</summary>
    static void Pit()
    {
        GameObject pit = Box("Pit", null, new Vector3(0, 1, 0), new Vector3(6, 2, 3), "Untagged", true);
        pit.layer = Layer("Trigger");
        pit.AddComponent<DestroyCollider>();
        Wall(-3.5f, 3.5f, -2, -1.5f, 0.4f);
        Wall(-3.5f, 3.5f, 1.5f, 2, 0.4f);
        Wall(-3.5f, -3, -1.5f, 1.5f, 0.4f);
        Wall(3, 3.5f, -1.5f, 1.5f, 0.4f);
    }

    /// <summary>
    /// The PvP battle: GameManagerPVP with two spawn points, the FollowCamera the spawn point hands the
    /// local tank to, and a walled field centred on x = 0 with two obstacles. FollowCamera clamps the
    /// camera's x into [bBottom - 5, bTop + 5]: these bounds hold it at 22.8, looking towards -x at the
    /// field's centre, and the inverted view (the second player's) mirrors it to -22.8, looking
    /// towards +x at the same centre. Both views fit the field in x; z follows the tank.
    /// </summary>
    public static void PvP()
    {
        GameObject cam = Scenes.MakeCamera(new Vector3(22.8f, 50.8f, 0), new Vector3(66, -90, 0)).gameObject;
        FollowCamera follow = cam.AddComponent<FollowCamera>();
        follow.bLeft = -15;
        follow.bRight = 15;
        follow.bTop = 17.8f;
        follow.bBottom = 27.8f;

        GameManagerPVP gm = Obj("GameManagerPVP").AddComponent<GameManagerPVP>();
        gm.playerPrefab = Prefabs.PlayerTank;
        gm.cameraPrefab = Blank("CameraPrefab", null, false);
        gm.bot = Prefabs.BotTank;
        gm.prefabEffectDead = Prefabs.EffectDead;
        gm.prefabEffectNormalDamage = Prefabs.EffectHit;
        gm.prefabEffectExplosionDamage = Prefabs.EffectExplosiveHit;
        gm.prefabStickmanRagdoll = Prefabs.Ragdoll.GetComponent<StickmanRagdoll>();
        gm.explode = Prefabs.Explode;
        gm.spawnPoints = new[]
        {
            Obj("SpawnPoint0", null, new Vector3(0, 0, -12)).AddComponent<SpawnPointPVP>(),
            Obj("SpawnPoint1", null, new Vector3(0, 0, 12)).AddComponent<SpawnPointPVP>()
        };

        GameObject ground = Box("Ground", null, new Vector3(0, -0.5f, 0), new Vector3(2 * HalfX + 2, 1, 32), "Ground");
        ground.layer = Layer("Ground");
        Wall(-HalfX - 0.5f, HalfX + 0.5f, -16, -15, 2);
        Wall(-HalfX - 0.5f, HalfX + 0.5f, 15, 16, 2);
        Wall(-HalfX - 1, -HalfX, -15, 15, 2);
        Wall(HalfX, HalfX + 1, -15, 15, 2);
        Wall(-4, -1, -5.5f, -4.5f, 2);
        Wall(1, 4, 4.5f, 5.5f, 2);
    }
}
