/*
 * Exercises the small scene scripts: LoadLevel by delay and by trigger, ForceLevelLoader keys with
 * PersistSound objects surviving loads, CameraController's pitch limits, AudioController and
 * BulletSound playback and self-removal, the effect scripts' animator speeds, light pulse,
 * coverage reset and particle clean-up, and FPSDisplay's label. Each test sets public fields while
 * its object is inactive or before the first step, then advances time with Run or Engine.Step and
 * reads back engine state. Destroyed objects are checked with == null, which Unity's overloaded
 * equality makes true once an object is destroyed.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class SceneScriptTests : SceneTest
{
    [Fact]
    public void LevelsLoadByTimerTriggerAnimAndKeysAndPersistentObjectsSurvive()
    {
        // Only the PersistSound object and its child are expected to survive the load; Other is
        // not.
        var sound = new GameObject("Music");
        sound.AddComponent<PersistSound>();
        Child(sound, "Track");
        var other = new GameObject("Other");
        var trigger = Trigger(out LoadLevel timed);
        timed._level = "Timed";
        timed.nextLevelDelay = 2;
        trigger.SetActive(true);
        // 1.9 s is short of the 2 s nextLevelDelay and 0.2 s more crosses it, so the load falls
        // between 1.9 and 2.1 s.
        Run(1.9f);
        Assert.Null(Application.loadedLevelName);
        Run(0.2f);
        Assert.Equal("Timed", Application.loadedLevelName);
        Assert.True(other == null);
        Assert.NotNull(GameObject.Find("Music/Track"));

        var pad = Trigger(out LoadLevel byTrigger);
        byTrigger._level = "Entered";
        pad.SetActive(true);
        var stranger = new GameObject("Stranger");
        stranger.AddComponent<Collider>();
        // The stranger on the default layer leaves the level unchanged; the same collider on layer
        // 8 loads Entered.
        Enter(pad, stranger);
        Engine.Step(Frame);
        Assert.Equal("Timed", Application.loadedLevelName);
        stranger.layer = 8;
        Enter(pad, stranger);
        Engine.Step(Frame);
        Assert.Equal("Entered", Application.loadedLevelName);

        // PersistSound keeps the key loader alive across the loads it triggers, so each key in
        // turn is read.
        new GameObject("Keys").AddComponent<ForceLevelLoader>().gameObject.AddComponent<PersistSound>();
        var levels = new List<int>();
        foreach (var key in new[] { KeyCode.Z, KeyCode.X, KeyCode.C, KeyCode.V })
        {
            Input.PressKey(key);
            Engine.Step(Frame);
            levels.Add(Application.loadedLevel);
        }
        Assert.Equal(new[] { 2, 3, 4, 5 }, levels);
    }

    [Fact]
    public void MouseYTurnsThePitchWithinTheLimitsOnlyWithAParent()
    {
        var rig = new GameObject("Rig");
        var cam = Child(rig, "Camera");
        cam.AddComponent<Camera>();
        var controller = cam.AddComponent<CameraController>();
        controller.minLimit = new Vector2(-30, 0);
        controller.maxLimit = new Vector2(30, 0);
        // A camera pitched up keeps its pitch: 350 degrees counts as -10.
        cam.transform.rotation = Quaternion.Euler(-10, 0, 0);
        Engine.Step(Frame);
        Assert.Equal(350, cam.transform.eulerAngles.x, 3);
        // One frame of -5 on Mouse Y takes the pitch from -10 to 2, twelve degrees, and a further
        // second of it stops at the 30 limit.
        Input.SetAxis("Mouse Y", -5);
        Engine.Step(Frame);
        Assert.Equal(2, cam.transform.eulerAngles.x, 3);
        Run(1);
        Assert.Equal(30, cam.transform.eulerAngles.x, 3);
        // Without a parent the axis is ignored and the pitch stays at 30.
        cam.transform.parent = null;
        Input.SetAxis("Mouse Y", 5);
        Run(1);
        Assert.Equal(30, cam.transform.eulerAngles.x, 3);
    }

    static AudioClip Clip(string name, float length) => new AudioClip { name = name, length = length };

    [Fact]
    public void AudioControllerPlaysItsClipsAndGoesWhenTheClipEnds()
    {
        var go = new GameObject("Audio");
        // Inactive while its fields are set, so the controller starts with them once activated.
        go.SetActive(false);
        var source = go.AddComponent<AudioSource>();
        var audio = go.AddComponent<AudioController>();
        audio.sounds = new List<AudioClip> { Clip("a", 1), Clip("b", 1) };
        audio.delay = 0.5f;
        audio.volumeUpTime = 1;
        audio.destroyOnEnd = true;
        go.SetActive(true);
        // 0.45 s is before the 0.5 s delay and 0.55 s after it; clip a then starts near zero
        // volume and is about half up 0.5 s later, half of volumeUpTime.
        Run(0.45f);
        Assert.False(source.isPlaying);
        Run(0.1f);
        Assert.Equal("a", source.clip.name);
        Assert.True(source.volume < 0.1f);
        Run(0.5f);
        Assert.InRange(source.volume, 0.4f, 0.6f);
        // PlaySound takes an index into sounds or a clip of its own; PlayRandomSound picks from
        // sounds.
        audio.PlaySound(1);
        Assert.Equal("b", source.clip.name);
        audio.PlaySound(Clip("c", 1));
        Assert.Equal("c", source.clip.name);
        audio.PlayRandomSound();
        Assert.Contains(source.clip, audio.sounds);
        // The random clip began near 1.05 s and lasts 1 s, so by about 2.15 s it has ended and
        // destroyOnEnd has removed the object.
        Run(0.6f);
        Assert.Equal(1, source.volume);
        Run(0.5f);
        Assert.True(go == null);
    }

    [Fact]
    public void BulletSoundDetachesTheExplosionAndGoesWhenItEnds()
    {
        var bullet = new GameObject("Bullet");
        var go = Child(bullet, "Sound");
        go.AddComponent<AudioSource>();
        var sound = go.AddComponent<BulletSound>();
        sound.idleSound = Clip("idle", 0.2f);
        sound.explosionSound = Clip("boom", 1);
        sound.PlaySound(sound.idleSound, true);
        Run(1);
        Assert.Same(bullet.transform, go.transform.parent);
        // The explosion detaches at once; its 1 s clip still plays at 0.9 s, and the object is
        // gone by 1.1 s.
        sound.PlaySound(sound.explosionSound, false);
        Assert.Null(go.transform.parent);
        Run(0.9f);
        Assert.True(go.audio.isPlaying);
        Run(0.2f);
        Assert.True(go == null);
    }

    [Fact]
    public void SceneEffectsSetSpeedsLightsCoverageAndLayers()
    {
        var candle = new GameObject("Candle");
        candle.AddComponent<Animator>();
        var candleLight = candle.AddComponent<CandleLightMG>();
        candleLight.light = new GameObject("Flame");
        var ice = new GameObject("Ice");
        ice.AddComponent<Animator>();
        ice.AddComponent<MeltSpeed>();
        ice.AddComponent<Renderer>().material.SetFloat("_Coverage", 1);
        ice.AddComponent<MaterialReset>();
        var lamp = new GameObject("Lamp");
        lamp.AddComponent<Light>().intensity = 2;
        lamp.AddComponent<LightPulse>();
        var fx = new GameObject("Fx");
        fx.AddComponent<ParticleSystem>().duration = 1;
        fx.AddComponent<Renderer>();
        var controller = fx.AddComponent<Particle_Controller>();
        controller.sortingLayerName = "Effects";
        controller.destoryAfterEndPlay = true;
        var sparks = Child(fx, "Sparks").AddComponent<ParticleSystem>();
        sparks.duration = 2;
        Engine.Step(Frame);
        Assert.Equal(0.05f, candle.GetComponent<Animator>().speed);
        candleLight.TurnOffLight();
        Assert.False(candleLight.light.activeSelf);
        candleLight.TurnOnLight();
        Assert.True(candleLight.light.activeSelf);
        Assert.Equal(0.06f, ice.GetComponent<Animator>().speed);
        Assert.Equal(0, ice.renderer.material.GetFloat("_Coverage"));
        Assert.Equal("Effects", fx.renderer.sortingLayerName);
        // With the earlier step this brings time to about 1 s.
        Run(1 - Frame);
        // The pulse runs between 1.6 and 2.1 on a 2 s cosine period.
        Assert.Equal(1.6f + 0.5f * (Mathf.Cos(Time.time * Mathf.PI) * 0.5f + 0.5f), lamp.light.intensity, 4);
        Run(0.5f);
        // Alive at 1.5 s, past the root's 1 s duration, and gone by 2.1 s, after the 2 s Sparks
        // child.
        Assert.True(fx != null);
        Run(0.6f);
        Assert.True(fx == null);
    }

    [Fact]
    public void TheFpsLabelShowsTheSmoothedFrameTime()
    {
        new GameObject("Fps").AddComponent<FPSDisplay>();
        Engine.Step(0.02f);
        // The first 20 ms frame shows a tenth of it, 2.0 ms or 500 fps; after 200 more frames the
        // label has settled at 20 ms and 50 fps.
        Assert.Equal(new[] { "  2.0 ms (500 fps)" }, GUI.labels);
        for (int n = 0; n < 200; n++) Engine.Step(0.02f);
        Assert.Equal(new[] { "  20.0 ms (50 fps)" }, GUI.labels);
    }
}
