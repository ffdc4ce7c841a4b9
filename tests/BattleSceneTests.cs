/*
 * Drives the battle scene end to end through the Game helper. Each test starts the scene, mostly
 * with the Spawner turned off, places pooled objects by hand and advances time with run commands.
 * It then checks the printed clip names, the HP text and which pooled copies are active. The
 * helpers read state from named scene objects, so the assertions rely on pooled copies staying
 * children of their pooler and keeping their "(Clone)" names. Game.Start reseeds Random and gives
 * each start an empty save folder, which keeps the counts below repeatable.
 */
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class BattleSceneTests
{
    /// <summary>
    /// Read back as text, so tests compare formatted numbers, e.g. "90" after one 10-damage hit
    /// against the starting 100.
    /// </summary>
    static string HP => Game.Find<GameManager>("GameManager").hpText.text;

    /// <summary>
    /// The setup callback goes through Game.Start to Scenes.Load; with the Spawner disabled, only
    /// the objects a test spawns itself act, and stage index 4 is the fifth stage.
    /// </summary>
    static void StartWithoutSpawner(int stage = 0) => Game.Start("battle", () =>
    {
        Game.Find<Spawner>("Spawner").enabled = false;
        DataManager.Instance.currentStage = stage;
    });

    /// <summary>
    /// The returned object may be a reused copy, as the last test shows, and it is placed on the z
    /// = 0 plane with no rotation.
    /// </summary>
    static GameObject Spawn(string pooler, string name, float x, float y) =>
        Game.Find<ObjectPooler>(pooler).GetPooledObject(name, new Vector3(x, y, 0), Quaternion.identity);

    /// <summary>
    /// Inactive copies waiting for reuse are left out, so an empty result means nothing from that
    /// pool is in play.
    /// </summary>
    static string[] Active(string pooler)
    {
        Transform t = GameObject.Find(pooler).transform;
        return Enumerable.Range(0, t.childCount).Select(t.GetChild).Where(c => c.gameObject.activeSelf).Select(c => c.name).ToArray();
    }

    /// <summary>
    /// Part is a regular expression, so "bulletHittedClip[12]" counts either clip variant.
    /// </summary>
    static int Count(string text, string part) => Regex.Matches(text, part).Count;

    [Fact]
    public void TheSpawnerTakesEnemiesOfTheStagesThemeAndOneBoxOnStageZero()
    {
        // Stage 5 is theme 1, whose first enemy is the ranged one, and stage % 5 == 0 allows one species.
        Game.Start("battle", () => DataManager.Instance.currentStage = 5);
        // Twelve seconds with the Spawner on gives it time to place enemies from stage 5's list.
        Game.Do("run 12");
        string[] enemies = Active("EnemyObjectPooler");
        Assert.Contains("Range(Clone)", enemies);
        // Trash may appear beside the stage's one species, so only these two names are allowed.
        Assert.All(enemies, name => Assert.Contains(name, new[] { "Range(Clone)", "Trash(Clone)" }));

        // On stage 0 there is no box at 19.5 s, one at 20.5 s, and still a single active box 30 s
        // later.
        Game.Start("battle");
        Game.Do("run 19.5");
        Assert.Empty(Active("BoxObjectPooler"));
        Game.Do("run 1");
        Assert.Single(Active("BoxObjectPooler"));
        Game.Do("run 30");
        Assert.Single(Active("BoxObjectPooler"));
    }

    [Fact]
    public void TheWarningSpawnsTheMiniBossOrOnTheFifthStageTheBoss()
    {
        StartWithoutSpawner();
        Assert.Contains("warningClip", Game.Do("send Warning WarningSound"));
        Game.Do("send Warning SpawnBoss");
        Assert.Equal(new[] { "MiniBoss(Clone)" }, Active("EnemyObjectPooler"));
        // After SpawnBoss the Warning object is inactive, so a second send fails with this message
        // instead of spawning again.
        Assert.Contains("no active object Warning", Game.Do("send Warning SpawnBoss"));

        StartWithoutSpawner(4);
        Game.Do("send Warning SpawnBoss");
        Assert.Equal(new[] { "Boss(Clone)" }, Active("EnemyObjectPooler"));
    }

    [Fact]
    public void AMeleeEnemyLungesAndDamagesUntilKnockedBack()
    {
        StartWithoutSpawner(10);
        var enemy = Spawn("EnemyObjectPooler", "Melee", 0, 6).GetComponent<MeleeEnemy>();
        Assert.Equal(10, enemy.finalDamage);

        // Spawned at y = 6, the enemy walks down to the base, and each attack clip in the output
        // is one hit of finalDamage.
        string output = Game.Do("run 8");
        int attacks = Count(output, "enemyMeleeAttackClip");
        Assert.True(attacks >= 2);
        // E.g. three attacks leave "70".
        Assert.Equal((100 - 10 * attacks).ToString(), HP);
        // While attacking, it stands between -4 and -2.05, so a knockback must push it above
        // -2.05.
        Assert.InRange(enemy.transform.position.y, -4, -2.05f);

        enemy.KnockBack(1);
        float highest = float.MinValue;
        output = "";
        // Sampling every 0.05 s catches the highest point of the knockback, which one long run
        // would miss.
        for (int i = 0; i < 20; i++)
        {
            output += Game.Do("run 0.05");
            highest = Mathf.Max(highest, enemy.transform.position.y);
        }
        Assert.True(highest > -2.05f);
        // It doesn't attack while knocked back, but it attacks again within five more seconds.
        Assert.Equal(0, Count(output, "enemyMeleeAttackClip"));
        Assert.Contains("enemyMeleeAttackClip", Game.Do("run 5"));

        // Put back into the pool in the middle of a knockback, it attacks again when it is reused.
        enemy.KnockBack(1);
        Game.Do("run 0.05");
        // Deactivating it mid-knockback returns it to the pool, and the next Melee request hands
        // back the same object.
        enemy.gameObject.SetActive(false);
        Assert.Same(enemy.gameObject, Spawn("EnemyObjectPooler", "Melee", 0, 6));
        Assert.Contains("enemyMeleeAttackClip", Game.Do("run 8"));
    }

    [Fact]
    public void RangedShotsHitTheBaseStopAtTheBarrierAndLeaveAtTheEndline()
    {
        StartWithoutSpawner();
        Spawn("EnemyObjectPooler", "Range", 1, 6);
        string output = Game.Do("run 6");
        int shots = Count(output, "enemyNormalShotClip");
        int hits = Count(output, "bulletHittedClip[12]");
        Assert.True(shots >= 2);
        // The last shot may still be in flight when the run ends, so hits equal shots or one
        // fewer, each costing 3 HP.
        Assert.InRange(hits, shots - 1, shots);
        Assert.Equal((100 - 3 * hits).ToString(), HP);

        StartWithoutSpawner();
        // From x = -2 the shots end at the barrier, so the shield clip plays and HP stays at 100.
        Spawn("EnemyObjectPooler", "Range", -2, 6);
        output = Game.Do("run 6");
        Assert.Contains("shieldBulletClip", output);
        Assert.DoesNotContain("bulletHittedClip", output);
        Assert.Equal("100", HP);

        // Placed at y = -6, it is already past the endline and is deactivated within 0.1 s without
        // printing a clip.
        GameObject projectile = Spawn("BulletObjectPooler", "EnemyProjectile", 3, -6);
        Assert.Equal("", Game.Do("run 0.1"));
        Assert.False(projectile.activeSelf);
    }

    [Fact]
    public void ASelfDestructiveEnemyExplodesAtTheBase()
    {
        StartWithoutSpawner();
        // Placed at y = -2, the bomber reaches the base within two seconds and explodes for 10
        // damage.
        GameObject bomber = Spawn("EnemyObjectPooler", "Bomber", 1, -2);
        string output = Game.Do("run 2");
        Assert.Contains("instantkillClip", output);
        Assert.False(bomber.activeSelf);
        Assert.Equal("90", HP);
        Assert.Equal(new[] { "Explosion(Clone)" }, Active("ParticleObjectPooler"));
        Game.Do("run 2");
        // The explosion comes from its own pool and is gone again within two more seconds.
        Assert.Empty(Active("ParticleObjectPooler"));

        Spawn("EnemyObjectPooler", "Trash", 1, -2);
        Assert.Contains("enemyTrashDeathClip", Game.Do("run 2"));
        // A trash enemy also dies at the base, but it costs 2 HP, taking 90 to 88.
        Assert.Equal("88", HP);
    }

    [Fact]
    public void DraggingShootsTheWeaponAtMostOncePerShootDelayAndKillsEnemies()
    {
        StartWithoutSpawner();
        GameObject box = Spawn("BoxObjectPooler", "Box", 0, 2);

        // Three drags within 0.1 s fire a single bullet, so the shoot delay is longer than that
        // gap.
        string output = Game.Do("drag 0 2", "drag 0 2", "run 0.1", "drag 0 2");
        Assert.Equal(1, Count(output, "weaponBulletClip0"));
        output += Game.Do("run 0.5");
        Assert.Contains("enemyNormalDeathClip", output);
        Assert.False(box.activeSelf);
        // Once the delay has passed, a drag toward (2, 2) fires again, and only that new bullet is
        // active.
        Assert.Contains("weaponBulletClip0", Game.Do("drag 2 2"));
        Assert.Single(Active("BulletObjectPooler"));
    }

    [Fact]
    public void APoolMakesANewCopyWhenAllAreInUseAndReusesFreedOnes()
    {
        StartWithoutSpawner();
        GameObject first = Spawn("EnemyObjectPooler", "MiniBoss", 0, 6);
        // The first copy is still active, so the pool has to make a second one.
        GameObject second = Spawn("EnemyObjectPooler", "MiniBoss", 1, 6);
        Assert.NotSame(first, second);
        first.SetActive(false);
        // The freed copy is damaged before reuse to show that reuse restores hp to 150 and applies
        // the new position.
        first.GetComponent<Enemy>().hp = 1;
        Assert.Same(first, Spawn("EnemyObjectPooler", "MiniBoss", 2, 6));
        Assert.Equal(150, first.GetComponent<Enemy>().hp);
        Assert.Equal(2, first.transform.position.x);
    }
}
