// Plays the engine player's part: the project settings (layers and their collision matrix) and the
// prefabs the scripts instantiate, built in code with blank placeholders for art, and the
// Resources folder (Resources.Load / PhotonNetwork.Instantiate names).
using UnityEngine;
using UnityEngine.UI;
using static Build;

/// <summary>
/// Builds the project settings and every prefab the game scripts instantiate, each time an engine
/// start calls Make. Make first fixes the layer indices and the collision matrix, then loads the
/// audio clips, then builds effects, explosions, the mine, shots, the ragdoll and tanks through
/// Engine.MakePrefab, and finally registers some of them under resource paths. The order inside
/// Make matters because later prefabs copy earlier static fields: BulletCurve reads ExplosionCurve,
/// BulletCurveMine reads Mine, and the tanks read the clips and BulletPVP. TankBody and Tank are
/// public; PvpTank repeats Tank's wiring with PvP values.
/// </summary>
public static class Prefabs
{
    /// <summary>
    /// Static prefab handles; they are reassigned on every Make, so they hold the prefabs of the
    /// latest start.
    /// </summary>
    public static GameObject BulletHero, BulletEnemy, BulletCurve, BulletCurveMine, BulletPower, BulletTarget;
    public static GameObject ExplosionCurve, ExplosionBarrel, ExplosionMine, Mine, BlockDebris;
    public static GameObject EffectHit, EffectExplosiveHit, EffectDead, Ragdoll;
    public static GameObject BulletPVP, PlayerTank, BotTank;
    public static AudioClip Explode, Shoot, Hit;

    /// <summary>The layers in a fixed order, so every start gives them the same indices.</summary>
    public static readonly string[] Layers =
    {
        "Hero", "Enemy", "BulletHero", "BulletEnemy", "BulletHeroCurve", "BulletEnemyCurve", "Ground", "Trigger"
    };

    /// <summary>Runs after each Engine.Start (which clears layers and objects): settings, prefabs, resources.</summary>
    public static void Make()
    {
        // Each name goes through Layer before any Ignore call, so the indices follow the order of
        // Layers and lookups by name afterwards find them.
        foreach (string layer in Layers)
        {
            Layer(layer);
        }
        // The physics matrix of the project: no bullet hits its own side or another bullet; arcing
        // shots and mines pass over walls; straight shots and tanks do not touch the floor.
        Ignore("BulletHero", "Hero", "BulletHero", "BulletEnemy", "BulletHeroCurve", "BulletEnemyCurve", "Ground");
        // Unity's collision matrix is symmetric, so the BulletHero–BulletEnemy pair set above is
        // not repeated here. BulletEnemy still collides with Hero, which is how enemy shots hit
        // the player.
        Ignore("BulletEnemy", "Enemy", "BulletEnemy", "BulletHeroCurve", "BulletEnemyCurve", "Ground");
        // Default is Unity's built-in layer and is not in Layers; only the arcing shots and Ground
        // drop it.
        Ignore("BulletHeroCurve", "Hero", "BulletHeroCurve", "BulletEnemyCurve", "Default", "Trigger");
        Ignore("BulletEnemyCurve", "Enemy", "BulletEnemyCurve", "Default", "Trigger");
        // After this line, Ground collides with BulletHeroCurve and BulletEnemyCurve among the
        // listed layers, since both straight-shot layers dropped Ground above. Arcing shots
        // therefore land on the floor.
        Ignore("Ground", "Hero", "Enemy", "Default", "Trigger");

        // The clips are loaded before any tank is built, because Tank and PvpTank copy Shoot, Hit
        // and Explode into each tank.
        Explode = Clip("Explode");
        Shoot = Clip("Shoot");
        Hit = Clip("Hit");

        EffectHit = Effect<ParticleDestoy>("PopadanieObichnoe");
        EffectExplosiveHit = Effect<PreloadAndDestroy>("PopadanieVzrivchastoe");
        EffectDead = Effect<PreloadAndDestroy>("TankDestroy");
        ExplosionMine = Effect<ParticleDestoy>("ExplosionMine");
        BlockDebris = Effect<ParticleDestoy>("BlockDebris");
        // Explosion takes damage, then radius: the curve-shot blast deals 1 within radius 2, and
        // the barrel deals 2 within radius 3.
        ExplosionCurve = Explosion("ExplosionCurveBullet", 1, 2f);
        ExplosionBarrel = Explosion("ExplosionBarrel", 2, 3f);
        Mine = Engine.MakePrefab(MakeMine);

        // Each setup lambda runs last inside Shot, so the speeds and flags given here override
        // whatever the component held. Hero shots move at 10 and enemy shots at 6.
        BulletHero = Shot<Bullet>("BulletHero", b => { b.speed = 10; });
        BulletEnemy = Shot<Bullet>("BulletEnemy", b => { b.speed = 6; });
        BulletPower = Shot<BulletPower>("BulletPower", b => { b.speed = 12; b.countContactWithWalls = 0; b.isExplosionDamage = true; });
        // ExplosionCurve must already be built above; at this point the lambda stores the current
        // prefab handle.
        BulletCurve = Shot<BulletCurve>("BulletCurve", b => { b.explosionPrefab = ExplosionCurve; b.isExplosionDamage = true; });
        // Mine is built above, so this shot drops that prefab after a delay of 5.
        BulletCurveMine = Shot<BulletCurveMine>("BulletCurveMine", b => { b.minePrefab = Mine; b.delayBoom = 5; });
        BulletTarget = Shot<BulletTarget>("BulletTarget", b => { b.speed = 4; b.lifeDuration = 5; });
        // The ragdoll root holds StickmanRagdoll; each of its three child parts gets its own
        // Rigidbody.
        Ragdoll = Engine.MakePrefab(() =>
        {
            GameObject root = Obj("StickmanRagdoll");
            root.AddComponent<StickmanRagdoll>();
            foreach (string part in new[] { "Head", "Body", "Legs" })
            {
                Obj(part, root.transform).AddComponent<Rigidbody>();
            }
            return root;
        });

        // This shot is assembled by hand with the same steps as Shot, plus EnemyHitLayer, which is
        // set from AllBut called with no layer names.
        BulletPVP = Engine.MakePrefab(() =>
        {
            GameObject go = ShotBody("BulletPVP");
            Body(go);
            BulletPVP b = go.AddComponent<BulletPVP>();
            b.rotateView = Blank("View", go.transform).transform;
            b.speed = 10;
            b.EnemyHitLayer = AllBut();
            Trails(b.transform, out b.trailHero, out b.trailEnemy);
            return go;
        });
        // Both tanks come after BulletPVP because PvpTank reads its BulletPVP component.
        PlayerTank = Engine.MakePrefab(() => PvpTank("PlayerTank", true));
        BotTank = Engine.MakePrefab(() => PvpTank("BotTank", false));

        // Six prefabs are registered under resource paths. ExplosionBarrel, Mine, the shots, the
        // ragdoll and BotTank stay reachable only through these static fields.
        Engine.AddResource("Prefabs/ExplosionCurveBullet", ExplosionCurve);
        Engine.AddResource("Prefabs/ExplosionMine", ExplosionMine);
        Engine.AddResource("Prefabs/Explosions/PopadanieObichnoe", EffectHit);
        Engine.AddResource("Prefabs/Explosions/PopadanieVzrivchastoe", EffectExplosiveHit);
        Engine.AddResource("Prefabs/Explosions/TankDestroy", EffectDead);
        // PlayerTank is registered at the top level, so it is found by its bare name.
        Engine.AddResource("PlayerTank", PlayerTank);
    }

    /// <summary>
    /// Turns off collisions between the first layer and each of the others, resolving every name
    /// through Layer.
    /// </summary>
    static void Ignore(string layer, params string[] others)
    {
        foreach (string other in others)
        {
            Physics.IgnoreLayerCollision(Layer(layer), Layer(other), true);
        }
    }

    /// <summary>A particle effect that removes itself (ParticleDestoy after 3 s, PreloadAndDestroy after 2 s).</summary>
    static GameObject Effect<T>(string name) where T : MonoBehaviour
    {
        // The effect sits 0.5 above its origin and carries a ParticleSystem next to the destroy
        // component given as T.
        return Engine.MakePrefab(() =>
        {
            GameObject go = Obj(name, null, new Vector3(0, 0.5f, 0));
            go.AddComponent<ParticleSystem>();
            go.AddComponent<T>();
            return go;
        });
    }

    /// <summary>
    /// Builds an area-damage prefab: a trigger sphere of the given radius, a body, and an Explosion
    /// component lasting 1 with its own sound and fire particles.
    /// </summary>
    static GameObject Explosion(string name, int damage, float radius)
    {
        return Engine.MakePrefab(() =>
        {
            GameObject go = Obj(name, null, new Vector3(0, 0.5f, 0));
            SphereCollider col = go.AddComponent<SphereCollider>();
            col.radius = radius;
            // As a trigger, the sphere reports overlaps without pushing anything, so the blast
            // finds what lies inside its radius.
            col.isTrigger = true;
            Body(go, true);
            Explosion e = go.AddComponent<Explosion>();
            e.damage = damage;
            e.duration = 1;
            e.explosionSound = Clip("ExplosionSound");
            Particles("Fire", go.transform);
            return go;
        });
    }

    /// <summary>
    /// Builds the mine. Its Mine component receives the collider, the inactive explosion child, the
    /// body placeholder, damage 2, a sound and radius 2.5, all assigned by field name through Set.
    /// </summary>
    static GameObject MakeMine()
    {
        GameObject go = Obj("Mine", null, new Vector3(0, 0.5f, 0));
        go.tag = "Bullet";
        SphereCollider col = go.AddComponent<SphereCollider>();
        col.radius = 0.5f;
        // The collider starts disabled and is handed to Mine as mineCol.
        col.enabled = false;
        Body(go, true);
        Mine mine = go.AddComponent<Mine>();
        GameObject boom = Obj("ExplosionMine", go.transform);
        boom.AddComponent<ParticleSystem>();
        // The explosion child starts inactive and is handed to Mine as explosion.
        boom.SetActive(false);
        Set(mine, "explosion", boom);
        Set(mine, "mineCol", col);
        Set(mine, "mine", Blank("MineBody", go.transform));
        Set(mine, "damage", 2);
        Set(mine, "explosionSound", Clip("MineSound"));
        Set(mine, "explosionRadius", 2.5f);
        return go;
    }

    /// <summary>
    /// Shared base of every shot: a root tagged Bullet, the same tag the mine carries, with a
    /// sphere collider of radius 0.2.
    /// </summary>
    static GameObject ShotBody(string name)
    {
        GameObject go = Obj(name);
        go.tag = "Bullet";
        go.AddComponent<SphereCollider>().radius = 0.2f;
        return go;
    }

    /// <summary>
    /// Adds two blank trail children, one for hero shots and one for enemy shots, and returns them
    /// through the out parameters.
    /// </summary>
    static void Trails(Transform parent, out GameObject hero, out GameObject enemy)
    {
        hero = Blank("TrailHero", parent);
        enemy = Blank("TrailEnemy", parent);
    }

    /// <summary>A shot: collider, body without gravity (moved by velocity or by hand), trails.</summary>
    static GameObject Shot<T>(string name, System.Action<T> setup) where T : BaseBullet
    {
        return Engine.MakePrefab(() =>
        {
            GameObject go = ShotBody(name);
            Body(go);
            T b = go.AddComponent<T>();
            b.rotateView = Blank("View", go.transform).transform;
            Trails(go.transform, out b.trailHero, out b.trailEnemy);
            // Setup runs after rotateView and the trails are assigned, so it sees a fully wired
            // component.
            setup(b);
            return go;
        });
    }

    /// <summary>
    /// The tank body shared by every tank: a collider on the root, the hull, the tower whose front is
    /// its local -x (so addedAngle 180 with the overhead camera turned -90° about y), the muzzle
    /// (spawner, turned 180° so its right axis points out of the barrel), and two points on the
    /// hull that enemies test their line of fire against.
    /// </summary>
    public static GameObject TankBody(string name, Transform parent, Vector3 pos, float yaw, string tag, string layer)
    {
        // The tank root is placed at pos and turned by yaw about y, and it is given the tag and
        // the layer that were passed in.
        GameObject go = Obj(name, parent, pos);
        go.transform.rotation = Quaternion.Euler(0, yaw, 0);
        go.tag = tag;
        go.layer = Layer(layer);
        // From the floor to 1.5: the shots and the line-of-fire rays at muzzle height (1) meet it.
        BoxCollider box = go.AddComponent<BoxCollider>();
        // With the root at y 0.5, as PvpTank places it, the box spans local -0.5 to 1.0, which is
        // world 0 to 1.5.
        box.center = new Vector3(0, 0.25f, 0);
        box.size = new Vector3(1.6f, 1.5f, 1.2f);
        Body(go);
        Blank("Hull", go.transform);
        GameObject tower = Obj("Tower", go.transform, new Vector3(0, 0.3f, 0));
        // Tank and PvpTank find the spawner by the path Tower/Spawner, so these names must not
        // change.
        GameObject spawner = Obj("Spawner", tower.transform, new Vector3(-1.2f, 0.2f, 0));
        spawner.transform.localRotation = Quaternion.Euler(0, 180, 0);
        // The particle child is named ShotParticle; Tank reaches it by the path
        // Tower/Spawner/ShotParticle.
        Particles("ShotParticle", spawner.transform);
        // The two check points sit 0.4 either side of the centre along z, at height 0.2.
        Obj("CheckHit1", go.transform, new Vector3(0, 0.2f, 0.4f));
        Obj("CheckHit2", go.transform, new Vector3(0, 0.2f, -0.4f));
        return go;
    }

    /// <summary>
    /// Adds T to a body made by TankBody and wires its tower, spawner and muzzle particles by child
    /// path. Health, reload, move force, bullet and the shared clips are filled from the arguments
    /// and the static fields.
    /// </summary>
    public static T Tank<T>(GameObject go, BaseBullet bullet, int health, float reload, float speed) where T : BaseTank
    {
        T tank = go.AddComponent<T>();
        tank.tankTowerObject = Child(go.transform, "Tower").gameObject;
        tank.spawnerBulletTransform = Child(go.transform, "Tower/Spawner");
        tank.shotAnimationParticle = Child(go.transform, "Tower/Spawner/ShotParticle").GetComponent<ParticleSystem>();
        tank.bulletPrefab = bullet;
        tank.countHealth = health;
        tank.reloadDuration = reload;
        tank.moveForce = speed;
        tank.addedAngle = 180;
        tank.shootSound = Shoot;
        tank.hitSound = Hit;
        tank.explosionSound = Explode;
        return tank;
    }

    /// <summary>
    /// A PvP tank as PhotonNetwork.Instantiate and GameManagerPVP.bot expect it: a root holding the
    /// tank as a child (the scripts destroy transform.parent), a PhotonView on the tank, a health bar.
    /// </summary>
    static GameObject PvpTank(string name, bool player)
    {
        // The root receives the tank body and the HpBar as children and is the object returned.
        GameObject root = Obj(name);
        // The player is named Tank with tag and layer Hero; the bot is named Bot with tag and
        // layer Enemy.
        GameObject go = TankBody(player ? "Tank" : "Bot", root.transform, new Vector3(0, 0.5f, 0), 0, player ? "Hero" : "Enemy", player ? "Hero" : "Enemy");
        // The PhotonView goes on the tank child, not on the root.
        go.AddComponent<PhotonView>();
        BaseTankPVP tank;
        // The HpBar hangs from the root at height 2, beside the tank rather than under it.
        GameObject hpBar = Obj("HpBar", root.transform, new Vector3(0, 2, 0));
        Image fill = Obj("Fill", hpBar.transform).AddComponent<Image>();
        fill.fillAmount = 1;
        if (player)
        {
            HeroTankPVP hero = go.AddComponent<HeroTankPVP>();
            hero.checkHit1 = Child(go.transform, "CheckHit1");
            hero.checkHit2 = Child(go.transform, "CheckHit2");
            hero.transformAim1 = Blank("Aim1", Child(go.transform, "Tower"), false).transform;
            hero.transformAim2 = Blank("Aim2", Child(go.transform, "Tower"), false).transform;
            hero.hpBar = hpBar;
            MeshRenderer renderer = Obj("Paint", go.transform).AddComponent<MeshRenderer>();
            // The Paint renderer starts with one material; the single MaterialChanger pairs it
            // with a second material named EnemyPaint.
            renderer.materials = new[] { new Material() };
            HeroTankPVP.MaterialChanger changer = new HeroTankPVP.MaterialChanger();
            changer.renderer = renderer;
            changer.newMaterial = new Material();
            changer.newMaterial.name = "EnemyPaint";
            Set(hero, "matChanger", new System.Collections.Generic.List<HeroTankPVP.MaterialChanger> { changer });
            hero.isHero = true;
            tank = hero;
        }
        else
        {
            BaseEnemyTankPVP bot = go.AddComponent<BaseEnemyTankPVP>();
            // The bot's mask leaves out its own Enemy layer, both straight-shot layers and
            // Trigger.
            bot.maskWithoutEnemy = AllBut("Enemy", "BulletHero", "BulletEnemy", "Trigger");
            bot.hpBar = hpBar;
            bot.delayMoveDuration = 0.5f;
            bot.needStartReloading = true;
            tank = bot;
        }
        // This wiring is shared by both branches; unlike Tank, it finds the muzzle particles with
        // GetComponentInChildren on the spawner.
        tank.tankTowerObject = Child(go.transform, "Tower").gameObject;
        tank.spawnerBulletTransform = Child(go.transform, "Tower/Spawner");
        tank.shotAnimationParticle = tank.spawnerBulletTransform.GetComponentInChildren<ParticleSystem>();
        // Every PvP tank fires the BulletPVP prefab, so that prefab must be built before this
        // runs.
        tank.bulletPrefab = BulletPVP.GetComponent<BulletPVP>();
        tank.healthBar = fill;
        tank.addedAngle = 180;
        // The player reloads in 0.5 and moves with force 5; the bot reloads in 1.5 and moves with
        // force 3.
        tank.reloadDuration = player ? 0.5f : 1.5f;
        tank.moveForce = player ? 5 : 3;
        tank.shootSound = Shoot;
        tank.hitSound = Hit;
        tank.explosionSound = Explode;
        return root;
    }
}
