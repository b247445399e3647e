/*
 * Runs the trap scripts end to end against the GemTable player rig: GenieAttack's attack sequence,
 * ICE_ActivateICe's room freeze and frost view on desktop and headset, and ICE_Jump with
 * ICE_SpawnFB. Each test wires the script's public fields on an inactive Trigger object, activates
 * it and steps once so start-up sees them, then enters the trigger with Global.player and checks
 * the scene at timed points.
 */
using UnityEngine;
using Xunit;

public class TrapTests : SceneTest
{
    /// <summary>
    /// Taken from Global.player after the rig is built; it enters every trigger.
    /// </summary>
    GameObject player;

    [Fact]
    public void TheGenieAttacksAndDestroysTheLastTarget()
    {
        GemTable.PlayerRig();
        player = Global.player;
        var trigger = Trigger(out GenieAttack attack);
        attack.firePoint = Child(trigger, "FirePoint").transform;
        attack.firePoint.position = new Vector3(0, 5, 10);
        attack._Genie = Child(trigger, "Genie");
        attack._Genie.SetActive(false);
        var anim = attack._Genie.AddComponent<Animation>();
        foreach (var clip in new[] { "attack 1", "attack 2", "attack 3" }) anim.AddClip(new AnimationClip { name = clip, length = 1 }, clip);
        attack._target = player;
        attack._meteorPF = Projectile("Meteor");
        attack._fireBallPF = Projectile("FireBall");
        attack._ligthingBallPF = Projectile("LightingBall");
        attack._dissapearEffect = Engine.Prefab("Disappear");
        attack._Crash = new GameObject("Crash");
        Child(attack._Crash, "CrashLight").AddComponent<Light>();
        attack._Crash.SetActive(false);
        attack._RuinExplode = new GameObject("RuinExplode");
        attack._LastTarget = new GameObject("LastTarget");
        attack._LastTarget.AddComponent<Collider>();
        attack._LastTarget.transform.position = new Vector3(0, 0, 20);
        attack._spawnRockChunks = new GameObject("RockChunks");
        attack._spawnRockChunks.SetActive(false);
        attack._attackNum = 2;
        trigger.SetActive(true);
        Engine.Step(Frame);
        Enter(trigger, player);
        // The second entry is expected to add nothing: later checks find a single EffectSettings
        // object and one Disappear clone.
        Enter(trigger, player);
        Assert.True(attack._Genie.activeSelf);
        // The checks fall about 4.3, 9, 14 and 54 s after entry, as the Run times add up: 4.3 +
        // 4.7 + 5 + 40.
        Run(4.3f);
        Assert.Single(Object.FindObjectsOfType<EffectSettings>());
        Run(4.7f);
        Assert.True(attack._Crash.activeSelf);
        Assert.Equal(3, attack._RuinExplode.transform.localScale.x);
        Run(5);
        // Find returns null for a destroyed or inactive object, and a null GameObject converts to
        // false.
        Assert.False(GameObject.Find("Crash/CrashLight"));
        Assert.True(attack._LastTarget);
        Run(40);
        // By 54 s the last target is destroyed, one Disappear clone exists, the rock chunks are on
        // and the genie is gone.
        Assert.True(attack._LastTarget == null);
        Assert.Equal(1, Count("Disappear(Clone)"));
        Assert.True(attack._spawnRockChunks.activeSelf);
        Assert.True(attack._Genie == null);
    }

    /// <summary>
    /// Builds the ice room for either camera setup; the headset flag is set before the rig is
    /// built. The snow, the swirl and the Animators start off so the test can see the trap turn
    /// them on.
    /// </summary>
    GameObject IceScene(bool headset, out ICE_ActivateICe ice)
    {
        OVRManager.display.isPresent = headset;
        var rig = GemTable.PlayerRig().gameObject;
        player = Global.player;
        var laser = Child(new GameObject("Laser_01"), "ICEPuzzle");
        laser.AddComponent<Renderer>().sharedMaterials = new[] { new Material(), new Material() };
        new GameObject("IceStart").AddComponent<Renderer>();
        var freeze = new GameObject("FreezeLVL");
        freeze.AddComponent<Animator>().enabled = false;
        Child(freeze, "ICECubeMelt").AddComponent<AudioSource>();
        var trap = Trigger(out ice);
        ice._LeapVR = rig;
        ice._SnowParticle = Child(trap, "Snow");
        ice._Swirl = Child(trap, "Swirl");
        ice._SnowParticle.SetActive(false);
        ice._Swirl.SetActive(false);
        ice._Transmutator = Child(trap, "transmutator");
        ice._Transmutator.AddComponent<Animator>().enabled = false;
        ice._frostSound = new AudioClip { name = "frost", length = 5 };
        trap.SetActive(true);
        Engine.Step(Frame);
        return trap;
    }

    /// <summary>
    /// Finds the Frost component at the given camera path under the LeapVR object's
    /// OVRPlayerController.
    /// </summary>
    static Frost FrostOn(string camera) => GameObject.Find("LeapVR").transform.FindChild("OVRPlayerController/" + camera).GetComponent<Frost>();
    /// <summary>
    /// Reads _Coverage from the material at that index in the object's sharedMaterials.
    /// </summary>
    static float Coverage(string name, int index) => GameObject.Find(name).renderer.sharedMaterials[index].GetFloat("_Coverage");

    [Fact]
    public void TheIceTrapFreezesTheRoomFrostsTheViewAndGivesTheFrostSpell()
    {
        var trap = IceScene(false, out var ice);
        Assert.Equal(0.2f, Coverage("IceStart", 0));
        Enter(trap, player);
        Enter(trap, player);
        Assert.True(ice._SnowParticle.activeSelf);
        Assert.True(ice._Transmutator.GetComponent<Animator>().enabled);
        // The checks fall about 1.6, 3.6, 11.7 and 17.7 s after entry: the swirl, then the frost
        // sound and view, then grown coverage, then the frost cleared and the spell given.
        Run(1.6f);
        Assert.True(ice._Swirl.activeSelf);
        Run(2);
        var melt = GameObject.Find("FreezeLVL/ICECubeMelt").audio;
        Assert.True(melt.isPlaying && melt.clip == ice._frostSound);
        Assert.True(FrostOn("NormalCamera").enabled);
        Run(8.1f);
        Assert.Equal(1.09f, Coverage("IceStart", 0), 3);
        Assert.Equal(1, Coverage("ICEPuzzle", 1));
        Assert.Equal(0.348f, FrostOn("NormalCamera").coverage, 3);
        Run(6);
        Assert.Equal(0, FrostOn("NormalCamera").coverage, 3);
        Assert.False(FrostOn("NormalCamera").enabled);
        Assert.Equal("Stop", ice._Transmutator.GetComponent<Animator>().state);
        Assert.True(player.GetComponent<PlayerController>().bFrostSpell);
    }

    [Fact]
    public void OnAHeadsetTheFrostBuildsOnBothEyes()
    {
        var trap = IceScene(true, out _);
        Enter(trap, player);
        // 12.5 s after entry both eyes show the same coverage, and the desktop camera's Frost
        // stays off.
        Run(12.5f);
        Assert.Equal(0.145f, FrostOn("OVRCameraRig/LeftEyeAnchor").coverage, 3);
        Assert.Equal(0.145f, FrostOn("OVRCameraRig/RightEyeAnchor").coverage, 3);
        Assert.False(FrostOn("NormalCamera").enabled);
    }

    [Fact]
    public void TheJumpPadLaunchesThePlayerAndTheFireballSpawnSwitchesItOn()
    {
        GemTable.PlayerRig();
        player = Global.player;
        var pad = Trigger(out ICE_Jump jump);
        jump._OVPPC = player;
        jump._JumpForce = 5;
        pad.SetActive(true);
        Engine.Step(Frame);
        Enter(pad, player);
        // Half a second after entry the player is above y = 1, and after 1.5 s it is back at 0.
        Run(0.5f);
        Assert.True(player.transform.position.y > 1);
        Run(1);
        Assert.Equal(0, player.transform.position.y);

        var spawn = Trigger(out ICE_SpawnFB fb);
        spawn.SetActive(true);
        Enter(spawn, player);
        // The first entry comes before _FB_01 is set; only the entry after it exists turns it on.
        fb._FB_01 = new GameObject("FB_01");
        fb._FB_01.SetActive(false);
        Enter(spawn, player);
        Assert.True(fb._FB_01.activeSelf);
    }
}
