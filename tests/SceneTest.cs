/*
 * Base for the scene tests: the constructor clears the engine, seeds Random with 7 so random picks
 * repeat between runs, and resets the shared Global, headset and Leap connection state; Dispose
 * clears the engine again. The helpers build objects, step time and fire trigger entries without
 * physics.
 */
using System;
using System.Reflection;
using UnityEngine;
using Xunit;

// The engine's state is static: the tests run one at a time, each on an empty scene.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public abstract class SceneTest : IDisposable
{
    protected const float Frame = 1 / 60f;

    protected SceneTest()
    {
        Engine.Clear();
        UnityEngine.Random.InitState(7);
        Global.player = null;
        Global.enemy = null;
        Global.bGameOver = false;
        OVRManager.display.isPresent = false;
        LeapInternal.Connection.IsConnected = true;
        LeapInternal.Connection.frames.Clear();
    }

    public void Dispose() => Engine.Clear();

    protected static void Run(float seconds)
    {
        // Steps whole frames until the summed time reaches seconds, so Run(0) steps nothing and
        // any positive time steps at least once.
        for (float t = 0; t < seconds; t += Frame) Engine.Step(Frame);
    }

    protected static T Field<T>(object target, string name)
    {
        // Walks up the base types because GetField does not return a base class's private fields;
        // an unknown name throws ArgumentException.
        for (var type = target.GetType(); type != null; type = type.BaseType)
        {
            var f = type.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
            if (f != null) return (T)f.GetValue(target);
        }
        throw new ArgumentException(name);
    }

    protected static GameObject Child(GameObject parent, string name) => GemTable.Child(parent, name);

    // An object with a collider that the host can say entered a trigger.
    protected static GameObject Trigger<T>(out T script) where T : MonoBehaviour, new()
    {
        var go = new GameObject(typeof(T).Name);
        go.AddComponent<Collider>();
        go.SetActive(false);
        script = go.AddComponent<T>();
        return go;
    }

    /// <summary>
    /// Sends OnTriggerEnter directly, with the other object's collider.
    /// </summary>
    protected static void Enter(GameObject trigger, GameObject other) => trigger.SendMessage("OnTriggerEnter", other.collider);

    protected static GameObject Projectile(string tag)
    {
        // The tag and the EffectSettings component let tests count live projectiles.
        var p = Engine.Prefab(tag);
        p.tag = tag;
        p.AddComponent<EffectSettings>();
        return p;
    }

    protected static int Count(string name)
    {
        int n = 0;
        foreach (var t in UnityEngine.Object.FindObjectsOfType<Transform>()) if (t.name == name) n++;
        return n;
    }
}
