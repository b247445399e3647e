// Stand-in for the Unity engine: the host's part. Unity builds the scene, creates the components and
// calls their messages, Invokes and coroutines; here the example and the tests build the scene in
// code and run frames with Engine.Step.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        internal class Scheduled
        {
            public MonoBehaviour owner;
            public string method;
            public IEnumerator routine;
            public double due;
        }

        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Scheduled> scheduled = new List<Scheduled>();
        internal static readonly List<(Object obj, double due)> destroyQueue = new List<(Object, double)>();
        internal static double clock;

        // host: an object kept out of the scene, to be cloned with Instantiate; it gets no messages
        // and Find skips it, as do its children.
        public static GameObject Prefab(string name) => new GameObject(name) { prefab = true };

        // host: one frame. Time advances, due Invokes and coroutines run, then Start, Update and
        // OnGUI; at the end of the frame destroys and a level load are done and keys are released.
        public static void Step(float deltaTime)
        {
            clock += deltaTime;
            Time.deltaTime = deltaTime;
            Time.time = (float)clock;
            foreach (var go in Scene())
                foreach (var c in go.components.ToArray()) c.Tick(deltaTime);

            foreach (var s in scheduled.Where(s => s.due <= clock).OrderBy(s => s.due).ToList())
            {
                if (!scheduled.Contains(s)) continue;
                if (s.routine == null || !Resume(s)) scheduled.Remove(s);
                if (s.routine == null) Call(s.owner, s.method);
            }

            var scripts = Scene().SelectMany(go => go.components.OfType<MonoBehaviour>()).ToList();
            foreach (var b in scripts.Where(b => !b.started))
                if (Runs(b)) { b.started = true; Call(b, "Start"); }
            foreach (var b in scripts) if (Runs(b) && b.started) Call(b, "Update");
            GUI.labels.Clear();
            foreach (var b in scripts) if (Runs(b) && b.started) Call(b, "OnGUI");

            foreach (var d in destroyQueue.Where(d => d.due <= clock).ToList())
            {
                destroyQueue.Remove(d);
                DestroyNow(d.obj);
            }
            if (Application.pending)
            {
                Application.pending = false;
                foreach (var go in objects.Where(go => go.InScene && go.transform.parent == null && !go.persistent).ToList())
                    DestroyNow(go);
            }
            Input.keys.Clear();
        }

        // host: empties the scene, the schedule, input and prefs, and resets time, for the next test.
        public static void Clear()
        {
            foreach (var go in objects) go.destroyed = true;
            objects.Clear();
            scheduled.Clear();
            destroyQueue.Clear();
            clock = 0;
            Time.time = Time.deltaTime = 0;
            Input.keys.Clear();
            Input.axes.Clear();
            Input.touches = new Touch[0];
            PlayerPrefs.DeleteAll();
            Application.pending = false;
            Application.loadedLevel = 0;
            Application.loadedLevelName = null;
        }

        internal static List<GameObject> Scene() => objects.Where(go => go.InScene && go.activeInHierarchy).ToList();
        static bool Runs(MonoBehaviour b) => b.Alive && b.enabled && b.awoken && b.go.InScene && b.go.activeInHierarchy;

        // Awake once and OnEnable when a script's object is in the scene and active.
        internal static void Wake(Component c)
        {
            if (!(c is MonoBehaviour b) || !b.Alive || !b.go.InScene || !b.go.activeInHierarchy) return;
            if (!b.awoken) { b.awoken = true; Call(b, "Awake"); }
            if (b.enabled && b.Alive) Call(b, "OnEnable");
        }

        internal static void Wake(GameObject go)
        {
            if (!go.activeInHierarchy) return;
            foreach (var c in go.components.ToArray()) Wake(c);
            foreach (var child in go.transform.children.ToArray()) Wake(child.gameObject);
        }

        // Runs a coroutine up to its next yield; false once it has ended.
        internal static bool Resume(Scheduled s)
        {
            if (!s.owner.Alive || !s.routine.MoveNext()) return false;
            s.due = clock + ((s.routine.Current as WaitForSeconds)?.seconds ?? 0);
            return true;
        }

        internal static MethodInfo Method(Type type, string name)
        {
            for (; type != null; type = type.BaseType)
                foreach (var m in type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (m.Name == name && m.GetParameters().Length <= 1) return m;
            return null;
        }

        // Calls a message or method by name, private ones too; a script without it is passed over.
        internal static object Call(MonoBehaviour b, string name, object arg = null)
        {
            var m = Method(b.GetType(), name);
            if (m == null || !b.Alive) return null;
            return m.Invoke(b, BindingFlags.DoNotWrapExceptions, null, m.GetParameters().Length == 0 ? null : new[] { arg }, null);
        }

        static void DestroyNow(Object obj)
        {
            if (obj is null) return;
            obj.destroyed = true;
            if (obj is Component c && c.go != null) c.go.components.Remove(c);
            if (!(obj is GameObject go)) return;
            foreach (var child in go.transform.children.ToArray()) DestroyNow(child.gameObject);
            go.transform.SetParent(null);
            objects.Remove(go);
            scheduled.RemoveAll(s => !s.owner.Alive);
        }

        // Clones the object, its children and its components with their field values; a reference
        // to a part of the original's hierarchy points at the matching part of the clone.
        internal static Object Clone(Object original, Vector3? position, Quaternion rotation)
        {
            var source = original as GameObject ?? ((Component)original).gameObject;
            var map = new Dictionary<Object, Object>();
            var copy = CopyTree(source, map);
            copy.name = source.name + "(Clone)";
            foreach (var pair in map)
                if (pair.Key is Component c) CopyFields(c, pair.Value, map);
            copy.transform.position = position ?? source.transform.position;
            copy.transform.rotation = position == null ? source.transform.rotation : rotation;
            Wake(copy);
            return map[original];
        }

        static GameObject CopyTree(GameObject source, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(source.name) { tag = source.tag, layer = source.layer, active = source.active };
            map[source] = copy;
            map[source.transform] = copy.transform;
            foreach (var c in source.components.Where(c => !(c is Transform)))
            {
                var cc = (Component)Activator.CreateInstance(c.GetType());
                cc.go = copy;
                copy.components.Add(cc);
                map[c] = cc;
            }
            foreach (var child in source.transform.children)
                CopyTree(child.gameObject, map).transform.SetParent(copy.transform);
            return copy;
        }

        static void CopyFields(object source, object target, Dictionary<Object, Object> map)
        {
            for (var type = source.GetType(); type != typeof(Object); type = type.BaseType)
                foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsDefined(typeof(NonSerializedAttribute), false) && !f.IsInitOnly && !typeof(Delegate).IsAssignableFrom(f.FieldType))
                        f.SetValue(target, Remap(f.GetValue(source), map));
        }

        static object Remap(object value, Dictionary<Object, Object> map)
        {
            if (value is Object o) return map.TryGetValue(o, out var mapped) ? mapped : o;
            if (value is Array array)
            {
                var copy = (Array)array.Clone();
                if (array.Rank == 1)
                    for (int i = 0; i < copy.Length; i++) copy.SetValue(Remap(copy.GetValue(i), map), i);
                return copy;
            }
            if (value is IList list && value.GetType().IsGenericType)
            {
                var copy = (IList)Activator.CreateInstance(value.GetType());
                foreach (var item in list) copy.Add(Remap(item, map));
                return copy;
            }
            return value;
        }
    }
}
