// Stand-in for the Unity engine: time, screen, input, prefs, levels, log, GUI and the engine's own
// components (animation, audio, rendering, physics and particles). Members marked host are set or
// read by the example and the tests in Unity's place.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
    }

    public static class Screen
    {
        public static int width = 1920, height = 1080; // host: set
    }

    public enum KeyCode { R, Z, X, C, V, UpArrow, DownArrow, RightArrow, LeftArrow, Joystick1Button0, Joystick1Button1, Joystick1Button2, Joystick1Button3 }
    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public TouchPhase phase;
        public Vector2 position;
    }

    public static class Input
    {
        internal static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>();
        internal static readonly Dictionary<string, float> axes = new Dictionary<string, float>();

        public static Touch[] touches = new Touch[0]; // host: set
        public static int touchCount => touches.Length;
        public static bool GetKeyDown(KeyCode key) => keys.Contains(key);
        public static float GetAxis(string axisName) => axes.TryGetValue(axisName, out var v) ? v : 0;

        // host: the key is down for the next frame
        public static void PressKey(KeyCode key) => keys.Add(key);
        // host: the axis keeps the value until set again
        public static void SetAxis(string axisName, float value) => axes[axisName] = value;
    }

    /// <summary>
    /// Values live only in memory for the process and only ints are kept, unlike Unity, which also
    /// stores floats and strings and saves them to disk.
    /// </summary>
    public static class PlayerPrefs
    {
        static readonly Dictionary<string, int> values = new Dictionary<string, int>();
        public static bool HasKey(string key) => values.ContainsKey(key);
        public static int GetInt(string key) => values.TryGetValue(key, out var v) ? v : 0;
        public static void SetInt(string key, int value) => values[key] = value;
        public static void DeleteAll() => values.Clear();
    }

    public static class Application
    {
        internal static bool pending;
        public static int targetFrameRate;
        // No scene files exist: a level loads empty at the end of the frame, keeping only the
        // objects kept by DontDestroyOnLoad.
        public static int loadedLevel;
        public static string loadedLevelName;
        public static void LoadLevel(int index) { loadedLevel = index; loadedLevelName = null; pending = true; }
        public static void LoadLevel(string name) { loadedLevel = -1; loadedLevelName = name; pending = true; }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message ?? "Null");
        public static void LogError(object message) => Console.Error.WriteLine(message);
    }

    public static class LayerMask
    {
        /// <summary>
        /// Only layers 0 and 8 have names here, fixed in code; Unity reads each layer's name from
        /// the project settings.
        /// </summary>
        public static string LayerToName(int layer) => layer == 0 ? "Default" : layer == 8 ? "Player" : "";
    }

    public struct RaycastHit
    {
        public Collider collider;
        public Vector3 point;
    }

    public enum TextAnchor { UpperLeft }

    public class GUIStyleState
    {
        public Color textColor;
    }

    public class GUIStyle
    {
        public TextAnchor alignment;
        public int fontSize;
        public GUIStyleState normal = new GUIStyleState();
    }

    public static class GUI
    {
        // host: the labels drawn this frame
        public static readonly List<string> labels = new List<string>();
        /// <summary>
        /// Nothing is drawn and position and style are ignored; unlike Unity, the call only records
        /// the text.
        /// </summary>
        public static void Label(Rect position, string text, GUIStyle style) => labels.Add(text);
    }

    public struct Keyframe
    {
        public float time, value;
        public Keyframe(float time, float value) { this.time = time; this.value = value; }
    }

    public class AnimationCurve
    {
        public Keyframe[] keys;
        public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }
        public int length => keys.Length;
        public Keyframe this[int index] => keys[index];

        // Straight lines between the keys, held flat past either end.
        public float Evaluate(float time)
        {
            if (time <= keys[0].time) return keys[0].value;
            for (int i = 1; i < keys.Length; i++)
                if (time <= keys[i].time)
                    return keys[i - 1].value + (keys[i].value - keys[i - 1].value) * (time - keys[i - 1].time) / (keys[i].time - keys[i - 1].time);
            return keys[keys.Length - 1].value;
        }
    }

    public class AnimationClip : Object
    {
        public float length; // host: set
    }

    public class AnimationState
    {
        public AnimationClip clip;
        public float speed = 1, time;
    }

    // The legacy Animation: a clip plays until its length has run at its state's speed.
    public class Animation : Behaviour
    {
        public AnimationClip clip;
        public List<AnimationClip> clips = new List<AnimationClip>();
        [NonSerialized] Dictionary<string, AnimationState> states;
        [NonSerialized] AnimationState current;

        public void AddClip(AnimationClip clip, string newName) =>
            clips.Add(clip.name == newName ? clip : new AnimationClip { name = newName, length = clip.length });
        public AnimationClip GetClip(string name) => clips.Find(c => c.name == name) ?? (clip != null && clip.name == name ? clip : null);

        public AnimationState this[string name]
        {
            get
            {
                states = states ?? new Dictionary<string, AnimationState>();
                if (!states.TryGetValue(name, out var state) && GetClip(name) != null)
                    states[name] = state = new AnimationState { clip = GetClip(name) };
                return state;
            }
        }

        public bool isPlaying => current != null;
        public bool Play() => Play(clip.name);
        public bool Play(string animation)
        {
            current = this[animation];
            if (current != null) current.time = 0;
            return current != null;
        }

        internal override void Tick(float deltaTime)
        {
            if (current == null) return;
            current.time += deltaTime * current.speed;
            if (current.time >= current.clip.length) current = null;
        }
    }

    public class Animator : Behaviour
    {
        public float speed = 1;
        [NonSerialized] public string state; // host: the state last played
        /// <summary>
        /// Only records the name; no state machine or transition runs, unlike Unity.
        /// </summary>
        public void Play(string stateName) => state = stateName;
    }

    public class AudioClip : Object
    {
        public float length; // host: set
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool loop;
        public float volume = 1;
        [NonSerialized] float time = -1;

        public bool isPlaying => time >= 0;
        public void Play() => time = clip != null ? 0 : -1;
        public void Stop() => time = -1;

        internal override void Tick(float deltaTime)
        {
            if (time < 0) return;
            time += deltaTime;
            if (time >= clip.length && !loop) time = -1;
        }
    }

    public class Material : Object
    {
        readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        public Color color;
        public void SetFloat(string name, float value) => floats[name] = value;
        public float GetFloat(string name) => floats.TryGetValue(name, out var v) ? v : 0;
    }

    public class Renderer : Component
    {
        public Material[] sharedMaterials = { new Material() };
        public string sortingLayerName = "Default";
        /// <summary>
        /// Returns the first shared material itself, so a colour set through it reaches every
        /// holder of that Material; Unity's getter gives the renderer its own copy first.
        /// </summary>
        public Material material { get => sharedMaterials[0]; set => sharedMaterials[0] = value; }
    }

    public class Collider : Behaviour { }
    public class Camera : Behaviour { }

    public class Rigidbody : Component
    {
        public bool isKinematic;
    }

    public class Light : Behaviour
    {
        public float intensity = 1;
    }

    // Plays from the time its object is in the scene and active, until its duration has run.
    public class ParticleSystem : Component
    {
        public float duration = 5; // host: set
        [NonSerialized] float time;
        public bool isPlaying => time < duration;
        internal override void Tick(float deltaTime) => time += deltaTime;
    }

    public class ParticleEmitter : Component { }
}
