/*
 * Exercises the boss (AIEnemy), the magic lamp that summons it and the fire spell used against it,
 * in a small scene. Scene puts down the player rig, way points A and B at x 6 and -6, and a level
 * loader aimed at Level2. BossObject builds the boss's child hierarchy, clips and fields while the
 * object is inactive, then activates it. Private state such as health, bFire, fireInvokeTimeLength
 * and startFireTime is read by name through Field, and time passes through Engine.Step and Run.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class BossTests : SceneTest
{
    GameObject player;
    Transform firstWayPoint;

    // The player rig, the boss's way points and the level loader.
    void Scene()
    {
        GemTable.PlayerRig();
        player = Global.player;
        var wayPoints = new GameObject("WayPoints");
        firstWayPoint = Child(wayPoints, "A").transform;
        firstWayPoint.position = new Vector3(6, 0, 12);
        Child(wayPoints, "B").transform.position = new Vector3(-6, 0, 12);
        // Gives the boss's death a level to load, checked through Application.loadedLevelName.
        new GameObject("LevelLoader").AddComponent<LoadLevel>()._level = "Level2";
    }

    static GameObject BossObject(bool prefab)
    {
        var boss = prefab ? Engine.Prefab("Boss") : new GameObject("Boss");
        // Kept inactive while children, clips and fields are added; activated at the end.
        boss.SetActive(false);
        boss.transform.position = new Vector3(0, 0, 20);
        boss.AddComponent<Rigidbody>().isKinematic = true;
        var genie = Child(boss, "Genie");
        var anim = genie.AddComponent<Animation>();
        // Hit clips last 0.5 s and the rest 1 s, which the fire-hit test's timing relies on.
        foreach (var clip in new[] { "appear", "fly", "attack 1", "attack 2", "attack 3", "hit 1", "hit 2", "death" })
            anim.AddClip(new AnimationClip { name = clip, length = clip.StartsWith("hit") ? 0.5f : 1 }, clip);
        var part = Child(Child(genie, "Genie"), "Body");
        // Coverage starts at 1; the freeze test expects 0 after a thaw.
        part.AddComponent<Renderer>().material.SetFloat("_Coverage", 1);
        part.AddComponent<FadeInOutShaderFloat>();
        var ai = boss.AddComponent<AIEnemy>();
        ai.wayPoints = new List<Transform>();
        ai.leftHand = Child(boss, "LeftHand").transform;
        ai.rightHand = Child(boss, "RightHand").transform;
        ai.colliderGO = Child(boss, "Collider");
        ai.colliderGO.AddComponent<Collider>();
        ai.moveSpeed = 5;
        ai.rotationSpeed = 5;
        ai.fireBall = Projectile("FireBall");
        ai.meteor = Projectile("Meteor");
        ai.lightingBall = Projectile("LightingBall");
        boss.SetActive(true);
        return boss;
    }

    AIEnemy Boss()
    {
        Scene();
        var boss = BossObject(false).GetComponent<AIEnemy>();
        Engine.Step(Frame);
        return boss;
    }

    /// <summary>
    /// Reads the private health of either the player controller or the boss.
    /// </summary>
    float Health(object o) => Field<float>(o, "health");
    Animation Anim(AIEnemy boss) => boss.transform.FindChild("Genie").GetComponent<Animation>();
    /// <summary>
    /// Projectiles are counted by their EffectSettings components.
    /// </summary>
    static int Projectiles => Object.FindObjectsOfType<EffectSettings>().Length;

    AIEnemy BossCasting()
    {
        var boss = Boss();
        // 12 s first, past the opening in which hits are ignored, then frame by frame until the
        // boss is casting.
        Run(12);
        while (!Field<bool>(boss, "bFire")) Engine.Step(Frame);
        return boss;
    }

    [Fact]
    public void TheBossAppearsFliesAndItsCastsHitThePlayer()
    {
        var boss = Boss();
        Assert.Equal("appear", Anim(boss).clip.name);
        var pc = player.GetComponent<PlayerController>();
        var damage = new HashSet<float>();
        // health follows the player's value each frame, so each drop is recorded as one damage
        // amount.
        float nearest = float.MaxValue, health = 50;
        for (int n = 0; n < 60 * 60; n++)
        {
            Engine.Step(Frame);
            nearest = System.Math.Min(nearest, Vector3.Distance(boss.transform.position, firstWayPoint.position));
            if (Health(pc) < health) damage.Add(health - Health(pc));
            health = Health(pc);
        }
        // The boss came within 2 units of way point A while flying.
        Assert.True(nearest <= 2);
        // Exactly three distinct damage sizes were seen over the 3600 frames.
        Assert.Equal(new HashSet<float> { 3, 5, 7 }, damage);
    }

    [Fact]
    public void HitsAreIgnoredAtFirstAndDeathLoadsTheNextLevel()
    {
        var boss = Boss();
        Global.enemy = boss;
        // A hit right after the boss appears leaves its health at 50.
        boss.TakeDamage(AIEnemy.DamageType.E_FIRE, 10);
        Assert.Equal(50, Health(boss));
        Run(12);
        boss.TakeDamage(AIEnemy.DamageType.E_FIRE, 50);
        Assert.Equal("death", Anim(boss).clip.name);
        Assert.False(boss.rigidbody.isKinematic);
        Assert.False(boss.colliderGO.activeSelf);
        Assert.True(Global.enemy == null);
        // The next level loads between 9.9 and 10.1 s after death, and the boss is destroyed by
        // then.
        Run(9.9f);
        Assert.Null(Application.loadedLevelName);
        Run(0.2f);
        Assert.Equal("Level2", Application.loadedLevelName);
        Assert.True(boss == null);
    }

    [Fact]
    public void AFreezeHoldsTheCastAndUnfreezingReschedulesItsRest()
    {
        var boss = BossCasting();
        // The time still to wait before the cast fires, read once casting has begun.
        float left = Field<float>(boss, "fireInvokeTimeLength");
        Run(0.3f);
        boss.TakeDamage(AIEnemy.DamageType.E_FREEZE, 1);
        var anim = Anim(boss);
        // A freeze slows the current clip to a fifth of its speed.
        Assert.Equal(0.2f, anim[anim.clip.name].speed);
        // A second freeze restarts the freeze time; the frozen time does not count towards the cast.
        Run(1);
        boss.TakeDamage(AIEnemy.DamageType.E_FREEZE, 1);
        // 2.4 s after the second freeze nothing has been cast; 0.15 s later the clip is back at
        // full speed and _Coverage is 0.
        Run(2.4f);
        Assert.Equal(0, Projectiles);
        Run(0.15f);
        Assert.Equal(1, anim[anim.clip.name].speed);
        Assert.Equal(0, boss.transform.FindChild("Genie/Genie/Body").renderer.material.GetFloat("_Coverage"));
        // Trace: 0.3 s of the cast ran before the first freeze and the thaw came within the last
        // 0.15 s, so after left - 0.45 s at most left - 0.3 s has run since it, at most left in
        // all; after 0.3 s more it is past left and one projectile exists.
        Run(left - 0.45f);
        Assert.Equal(0, Projectiles);
        Run(0.3f);
        Assert.Equal(1, Projectiles);
        // Frozen while waiting to fly on, the boss flies once it thaws.
        boss.TakeDamage(AIEnemy.DamageType.E_FREEZE, 1);
        Run(3);
        Assert.Equal("fly", anim.clip.name);
    }

    [Fact]
    public void AFireHitPlaysAHitAndRollsTheCastAgain()
    {
        var boss = BossCasting();
        boss.TakeDamage(AIEnemy.DamageType.E_FIRE, 1);
        Assert.StartsWith("hit ", Anim(boss).clip.name);
        // At 0.45 s the 0.5 s hit clip is still playing and the cast has not restarted; at 0.55 s
        // an attack clip plays with a fresh startFireTime.
        Run(0.45f);
        Assert.False(Field<float>(boss, "startFireTime") > Time.time - 0.45f);
        Run(0.1f);
        Assert.StartsWith("attack ", Anim(boss).clip.name);
        Assert.True(Field<float>(boss, "startFireTime") > Time.time - 0.1f);
        // The fire hit takes 1 from 50.
        Assert.Equal(49, Health(boss));
    }

    [Fact]
    public void ThePlayersTouchOnTheLampSummonsTheGenieOnce()
    {
        Scene();
        var lamp = new GameObject("Lamp");
        lamp.AddComponent<Collider>();
        var magicLamp = lamp.AddComponent<MagicLamp>();
        // The genie comes from the Boss prefab, hence the name Boss(Clone).
        magicLamp.genie = BossObject(true);
        magicLamp.spawnParticle = Engine.Prefab("Sparkle");
        for (int n = 0; n < 300; n++)
        {
            Engine.Step(Frame);
            Assert.True(lamp.transform.position.y >= 0);
        }
        float y = lamp.transform.position.y;
        Enter(lamp, player);
        Enter(lamp, player);
        // Two entries still make only one Sparkle.
        Engine.Step(Frame);
        Assert.Equal(1, Count("Sparkle(Clone)"));
        Run(0.5f);
        Assert.True(lamp == null);
        // The genie appears 7 units above where the lamp rested, to within 0.1.
        Assert.Equal(y + 7, Global.enemy.transform.position.y, 1);
        Assert.Equal("Boss(Clone)", Global.enemy.name);
    }

    [Fact]
    public void TheFireSpellFiresOnceAndItsPhoenixBurnsTheBoss()
    {
        var boss = Boss();
        Global.enemy = boss;
        var phoenix = new GameObject("Phoenix");
        phoenix.SetActive(false);
        phoenix.AddComponent<Animator>();
        phoenix.AddComponent<EffectSettings>();
        var trigger = Trigger(out FireSpellTrigger spell);
        spell.phoenix = phoenix;
        spell.target = boss.colliderGO;
        trigger.SetActive(true);
        // Waits past the opening in which the boss ignores hits.
        Run(12);
        Enter(trigger, player);
        Assert.True(phoenix.activeSelf);
        // The phoenix's Animator is on at 1.9 s and off by 2.1 s after the trigger.
        Run(1.9f);
        Assert.True(phoenix.GetComponent<Animator>().enabled);
        Run(0.2f);
        Assert.False(phoenix.GetComponent<Animator>().enabled);
        Run(4);
        // The phoenix burns 10 from 50, and the trigger's collider is off so it cannot fire again.
        Assert.Equal(40, Health(boss));
        Assert.False(trigger.collider.enabled);
    }
}
