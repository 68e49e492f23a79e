/*
 * Gameplay tests that load a level, feed it keyboard, mouse, touch and on-screen joystick
 * commands, and then watch the scene. Hero shots are told apart from enemy shots by their physics
 * layer. Fire turns a field point into a mouse click through the main camera. Until advances the
 * game in 0.05 s steps while it polls a condition. Most tests sample positions, velocities and
 * object counts at each step and compare them with ranges, so they check how things move and fire,
 * not only the end state.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using Xunit;

public class LevelTests : GameTest
{
    /// <summary>
    /// A bullet counts as the hero's if its layer is either of the two hero bullet layers. Every
    /// other bullet is treated as enemy fire.
    /// </summary>
    static bool Mine(BaseBullet b) => b.gameObject.layer == LayerMask.NameToLayer("BulletHero") || b.gameObject.layer == LayerMask.NameToLayer("BulletHeroCurve");
    static BaseBullet[] HeroShots() => All<BaseBullet>().Where(Mine).ToArray();

    // A mouse click (desktop platform) at the screen point of a field point at tank height.
    void Fire(float x, float z)
    {
        Vector3 p = Camera.main.WorldToScreenPoint(new Vector3(x, 0.5f, z));
        // InvariantCulture writes the numbers with a dot as the decimal separator, whatever the
        // current culture is.
        Run(string.Format(CultureInfo.InvariantCulture, "mouse {0} {1}", p.x, p.y), "wait 0.05");
    }

    // Runs up to seconds in 0.05 s steps until done holds.
    bool Until(Func<bool> done, float seconds)
    {
        // done is checked before each step and once more after the loop, so a condition that is
        // already true costs no time. With seconds = 4 this makes about 80 steps.
        for (float t = 0; t < seconds; t += 0.05f) { if (done()) return true; Run("wait 0.05"); }
        return done();
    }

    [Fact]
    public void Issue3_HeroBulletBouncesOnceAndIsGoneAtSecondWall()
    {
        Level(1, "OSXPlayer");
        Fire(-8, -12);
        BaseBullet b = HeroShots().Single();
        List<float> xs = new List<float>();
        // The lambda records x at each step while the bullet exists. The implicit bool of a
        // destroyed Unity object is false, so the wait ends when the shot is gone.
        Assert.True(Until(() => { if (b) xs.Add(b.transform.position.x); return !b; }, 4));
        // A minimum below -7 followed by a last sample above 7 shows that the shot reached one
        // side and then crossed back before it vanished.
        Assert.True(xs.Min() < -7, "reached the first wall");
        Assert.True(xs.Last() > 7, "came back to the second wall");
    }

    [Fact]
    public void Issue3_EnemyTank1PausesBetweenMovesAndAimsAtHero()
    {
        Level(1);
        EnemyTank1 e = All<EnemyTank1>().Single();
        int moving = 0, still = 0;
        Vector3 last = e.transform.position;
        // 80 samples of 0.1 s cover 8 s. A tank that pauses between moves pushes both counts above
        // 10. One that never stops, or never moves, fails.
        for (int i = 0; i < 80; i++)
        {
            Run("wait 0.1");
            if (Vector3.Distance(last, e.transform.position) > 0.01f) moving++; else still++;
            last = e.transform.position;
        }
        Assert.True(moving > 10 && still > 10, $"moving {moving}, still {still}");
        // The muzzle's right axis is taken as the aim. Both vectors are flattened to the ground,
        // and a dot product of at least 0.996 allows about 5 degrees of error. The upper bound of
        // 1.01 leaves room for rounding.
        Vector3 aim = e.spawnerBulletTransform.right, to = Hero.transform.position - e.spawnerBulletTransform.position;
        aim.y = to.y = 0;
        Assert.InRange(Vector3.Dot(aim.normalized, to.normalized), 0.996f, 1.01f);
    }

    /// <summary>
    /// Each row pairs a control scheme with a '|'-separated command script that should drive the
    /// hero towards +z and also fire. null means keyboard and mouse on the desktop platform, with
    /// no settings change.
    /// </summary>
    public static IEnumerable<object[]> Schemes => new[]
    {
        new object[] { "PadTap", "touch 0 began 200 200|wait 0.05|touch 0 moved 340 200|wait 1|touch 1 began 1100 360" },
        new object[] { "2PadsNeedShoot", "press MoveJoystick 350 200|wait 1|press AttackJoystick|drag AttackJoystick 1180 200|release AttackJoystick|press AttackJoystick|release AttackJoystick" },
        new object[] { "2PadsAutoShoot", "press MoveJoystick 350 200|wait 1|press AttackJoystickAutoShoot|drag AttackJoystickAutoShoot 1180 200|wait 0.6" },
        new object[] { "PadShootAutoAim", "press MoveJoystick 350 200|wait 1|press AimAttack" },
        new object[] { null, "key Horizontal 1|wait 1|mouse 1100 360" },
    };

    [Theory, MemberData(nameof(Schemes))]
    public void Job09_ControlSchemeDrivesAndFires(string scheme, string commands)
    {
        Start(scheme == null ? "OSXPlayer" : "Android");
        // The scheme is chosen through the settings panel, so each scheme name has to match a
        // Settings.ClickControl click name.
        if (scheme != null) Run("click MainMenu.ClickSettings", "wait 0.1", "click Settings.ClickControl" + scheme, "click Settings.ClickClose", "wait 0.1");
        Run("click MainMenu.SelectWorld", "wait 0.5", "click SelectWorld.OpenLevel 1", "wait 0.5");
        float z = Hero.transform.position.z;
        Run(commands.Split('|'));
        // One more step lets shots fired by the last command exist before they are counted.
        Run("wait 0.05");
        Assert.True(Hero.transform.position.z > z + 3, "drove right");
        Assert.NotEmpty(HeroShots());
    }

    [Fact]
    public void Job10_WeaponsFireAsDescribed()
    {
        Level(2, "OSXPlayer");
        Fire(-8, -6);
        Fire(-8, -6);
        // Only hero-layer shots are counted, so enemy fire on the same level cannot change the
        // expected 3.
        Assert.Equal(3, HeroShots().Length);

        Level(3, "OSXPlayer");
        Fire(0, -3);
        Explosion boom = null;
        // The assignment inside the lambda keeps the first explosion it finds. The range check
        // then wants it within 1.5 of the aimed z = -3.
        Assert.True(Until(() => (boom = All<Explosion>().FirstOrDefault()) != null, 3), "curve explodes");
        Assert.InRange(boom.transform.position.z, -4.5f, -1.5f);

        Level(4, "OSXPlayer");
        Fire(0, 0);
        BaseBullet power = HeroShots().Single();
        // The block with the smallest |x| is chosen, which is the one nearest the firing line at x
        // = 0.
        NewBreakingBlock block = All<NewBreakingBlock>().OrderBy(k => Math.Abs(k.transform.position.x)).First();
        Assert.True(Until(() => power && power.transform.position.z > 4, 3), "power passes the block");
        // A disabled collider is how the test tells that the power shot broke the block.
        Assert.False(block.GetComponent<Collider>().enabled);

        Level(5, "OSXPlayer");
        Fire(0, -6);
        Mine mine = null;
        // The mine must land within 1.5 of the aimed z = -6 and must no longer exist after 6.5 s
        // more.
        Assert.True(Until(() => (mine = All<Mine>().FirstOrDefault()) != null, 3), "mine laid");
        Assert.InRange(mine.transform.position.z, -7.5f, -4.5f);
        Run("wait 6.5");
        Assert.False(mine, "mine blew after its delay");
    }

    [Fact]
    public void Job11_EnemiesFireOnlyWithClearLineButEnemyTank2Always()
    {
        Level(3);
        BaseTank t2 = All<EnemyTank2>().Single(), t3 = All<EnemyTank3>().Single();
        HashSet<BaseBullet> seen = new HashSet<BaseBullet>();
        int from2 = 0, from3 = 0;
        // The callback always returns false, so Until runs the full 6 s and serves only as a
        // sampling loop. seen counts each bullet once, and each new enemy bullet is credited to
        // whichever tank is nearer when it is first seen.
        Until(() =>
        {
            foreach (BaseBullet b in All<BaseBullet>().Where(b => !Mine(b) && seen.Add(b)))
            {
                float d2 = Vector3.Distance(b.transform.position, t2.transform.position), d3 = Vector3.Distance(b.transform.position, t3.transform.position);
                if (d2 < d3) from2++; else from3++;
            }
            return false;
        }, 6);
        Assert.True(from2 >= 2, "EnemyTank2 fires whenever reloaded");
        Assert.Equal(0, from3);
    }

    [Fact]
    public void Job12_HitsShrinkHealthBarAndHeroDeathStartsGameOverLater()
    {
        // Two hits in one frame on the last enemy: one death, one win.
        Level(1);
        BaseTank last = All<EnemyTank1>().Single();
        // Both hits land before any step runs. A tank that takes damage after its death must still
        // give only one ragdoll and one Win event.
        last.TakeDamage(1, null);
        last.TakeDamage(1, null);
        Run("wait 0.1");
        Assert.Single(All<StickmanRagdoll>());
        Assert.Contains("effect TankDestroy\n", Screen);
        Run("wait 2");
        // Counting log lines checks that the win was reported exactly once.
        Assert.Equal(1, Log.ToString().Split('\n').Count(l => l.Contains("event Win = ")));

        Level(1);
        // The enemy's own fire has up to 15 s to land. The bar width and the hit effect are then
        // read from the screen dump.
        Assert.True(Until(() => Hero.countHealth < 3, 15), "enemy hits the hero");
        Assert.Contains("HealthBar width 200", Screen);
        Assert.Contains("effect PopadanieObichnoe", Screen);
        Assert.True(Until(() => !Hero, 30), "hero destroyed");
        Assert.NotEmpty(All<StickmanRagdoll>());
        // Game over must not show at the moment of death, but must show within 1.6 s more.
        Assert.False(Active("PanelGameOver"));
        Run("wait 1.6");
        Assert.True(Active("PanelGameOver"));
    }

    [Fact]
    public void Job13_BarrelsChainGateOpensCameraFollowsEffectsCleanUp()
    {
        Level(2, "OSXPlayer");
        Run("key Vertical 1", "wait 2", "key Vertical 0");
        // Fires again while an enemy that wandered into the line takes the shot.
        for (int i = 0; i < 3 && All<Barrel>().Length == 2; i++) { Fire(-1.5f, 9); Until(() => All<Barrel>().Length < 2, 3); }
        // Firing stops as soon as one barrel is gone, so the second barrel has to blow without
        // another shot.
        Assert.True(Until(() => All<Barrel>().Length == 0, 3), "both barrels blew");
        Assert.True(All<Explosion>().Length >= 2);

        Level(3, "OSXPlayer");
        Gate gate = All<Gate>().Single();
        // A negative local x is the door's closed place. Backing up for 1.5 s and then waiting 1 s
        // should show it as open.
        Assert.True(gate.door.localPosition.x < 0);
        Run("key Vertical -1", "wait 1.5", "key Vertical 0", "wait 1");
        Assert.Contains("(open)", Screen);
        Assert.False(Active("PreloadEffects"));

        Level(6, "OSXPlayer");
        Run("key Horizontal 1", "wait 3");
        // A camera z within 1.5 of the hero's z shows the camera keeps up as the hero drives along
        // z.
        Assert.InRange(Camera.main.transform.position.z - Hero.transform.position.z, -1.5f, 1.5f);
        Assert.True(Hero.transform.position.z > -20);
    }

    [Fact]
    public void Job13_PitRemovesShotsFlyingIntoIt()
    {
        Level(5);
        Dictionary<BaseBullet, Vector3> last = new Dictionary<BaseBullet, Vector3>();
        int gone = 0;
        Until(() =>
        {
            // Keys are copied with ToList, because removing entries from the dictionary while
            // enumerating its keys would throw. A bullet destroyed since the last step counts as
            // lost over the pit if its last place was inside |x| < 3 and |z| < 2.3.
            foreach (var b in last.Keys.ToList().Where(b => !b)) { Vector3 p = last[b]; last.Remove(b); if (Math.Abs(p.x) < 3 && Math.Abs(p.z) < 2.3f) gone++; }
            // Positions are stored after the check, so the next step compares against this step's
            // values.
            foreach (BaseBullet b in All<BaseBullet>().Where(b => !Mine(b))) last[b] = b.transform.position;
            return gone > 0;
        }, 12);
        Assert.True(gone > 0, "a shot vanished over the pit");
    }

    [Fact]
    public void Job10_PowerShotPassesThroughTankItDestroys()
    {
        Level(4, "OSXPlayer");
        Run("key Horizontal 1", "wait 1.5", "key Horizontal 0");
        BaseTank t = All<EnemyTank3>().Single();
        Vector3 at = t.transform.position;
        for (int i = 0; i < 360 && t; i++)
        {
            at = t.transform.position;
            // Leads the moving tank by its velocity times distance / 12, treating 12 as the shot's
            // speed. For example, a tank 24 units away is aimed two seconds ahead.
            Vector3 aim = at + t.GetComponent<Rigidbody>().velocity * (Vector3.Distance(at, Hero.transform.position) / 12);
            // Fires every 30 frames, at most 12 shots in 360 frames, and steps one frame at a time
            // in between. The loop ends as soon as the tank is destroyed.
            if (i % 30 == 0) Fire(aim.x, aim.z); else C.Step(Commands.FrameTime);
        }
        Assert.False(t, "power shot destroyed the tank");
        // The hero shot nearest the tank's last place must still be there and keep a forward z
        // speed over 5. That shows it did not stop at the kill.
        BaseBullet s = HeroShots().OrderBy(b => Vector3.Distance(b.transform.position, at)).FirstOrDefault();
        Assert.True(s && Vector3.Distance(s.transform.position, at) < 2, "and flies on");
        Assert.True(s.GetComponent<Rigidbody>().velocity.z > 5);
    }

    [Fact]
    public void Job11_EnemyTank3FiresFanAndHomingShotFollowsHero()
    {
        Level(3, "OSXPlayer");
        BaseTank t3 = All<EnemyTank3>().Single();
        // Backs through the gate and then drives forward until x is below 0.5, before waiting for
        // EnemyTank3 to fire through the open gate.
        Run("key Vertical -1", "wait 1.5", "key Vertical 0", "wait 1", "key Vertical 1");
        Until(() => Hero.transform.position.x < 0.5f, 3);
        Run("key Vertical 0");
        Bullet[] shots = null;
        // Shots within 2 of the tank are taken as freshly fired. Exactly three at once are the
        // fan.
        Assert.True(Until(() => (shots = All<Bullet>().Where(b => Vector3.Distance(b.transform.position, t3.transform.position) < 2).ToArray()).Length == 3, 6), "fan through the open gate");
        Run("wait 0.05");
        // Angles are Atan2(x, -z) in degrees, measured from the -z direction. Once sorted,
        // neighbouring shots must be 5 degrees apart, within 0.5.
        float[] fan = shots.Select(b => b.GetComponent<Rigidbody>().velocity).Select(v => Mathf.Atan2(v.x, -v.z) * Mathf.Rad2Deg).OrderBy(a => a).ToArray();
        Assert.InRange(fan[1] - fan[0], 4.5f, 5.5f);
        Assert.InRange(fan[2] - fan[1], 4.5f, 5.5f);

        Level(5, "OSXPlayer");
        Run("key Vertical 1");
        BulletTarget h = null;
        Assert.True(Until(() => (h = All<BulletTarget>().FirstOrDefault()) != null, 6), "homing shot");
        // heading samples the homing shot across one 0.05 s step, so each call also advances the
        // game.
        Func<Vector3> heading = () => { Vector3 p = h.transform.position; Run("wait 0.05"); Vector3 d = h.transform.position - p; d.y = 0; return d.normalized; };
        Vector3 before = heading();
        // After the hero reverses for 1.2 s, the shot's heading must point at the hero within
        // about 8 degrees (dot 0.99) and must differ from its first heading by more than that.
        Run("key Vertical -1", "wait 1.2");
        Vector3 to = Hero.transform.position - h.transform.position, after = heading();
        to.y = 0;
        Assert.True(Vector3.Dot(after, to.normalized) > 0.99f, "heads for the hero");
        Assert.True(Vector3.Dot(after, before) < 0.99f, "turned");
    }

    [Fact]
    public void Job13_BlockGoesThroughItsStagesUnderNormalShots()
    {
        Level(16, "OSXPlayer");
        // The block with the smallest x is the one that shots at (-6, 2) are aimed at.
        NewBreakingBlock block = All<NewBreakingBlock>().OrderBy(k => k.transform.position.x).First();
        // Hit i must hide child i-1 and, before the third hit, leave child i showing. So the
        // children are the block's stages in order. After three hits the collider is off, and 3 s
        // later the block is destroyed.
        for (int i = 1; i <= 3; i++)
        {
            Fire(-6, 2);
            Assert.True(Until(() => !block.transform.GetChild(i - 1).gameObject.activeSelf, 2), "hit " + i);
            if (i < 3) Assert.True(block.transform.GetChild(i).gameObject.activeSelf);
            Run("wait 0.5");
        }
        Assert.False(block.GetComponent<Collider>().enabled);
        Run("wait 3");
        Assert.False(block);
    }
}
