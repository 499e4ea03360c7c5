// Stand-in for the Unity engine (UnityEngine): the members that the game's scripts call, written
// for this project, and EngineLoop, the frame loop that a host drives in Unity's place.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Threading;

namespace UnityEngine
{
    public class Object
    {
        public virtual string name { get; set; }
        internal bool destroyed;
        internal virtual bool IsDestroyed => destroyed;

        // As in Unity, a destroyed object compares equal to null.
        public static bool operator ==(Object a, Object b) => ReferenceEquals(a, b) || ((a is null || a.IsDestroyed) && (b is null || b.IsDestroyed));
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => other is Object o && this == o;
        public override int GetHashCode() => base.GetHashCode();

        public static void Destroy(Object obj)
        {
            if (obj is GameObject go)
            {
                if (go.activeInHierarchy) go.Propagate("OnDisable");
                go.transform.SetParent(null);
                foreach (var g in go.Tree()) { g.destroyed = true; GameObject.live.Remove(g); }
            }
            else obj.destroyed = true;
        }

        public static void DontDestroyOnLoad(Object target) => ((target as Component)?.gameObject ?? (GameObject)target).keepOnLoad = true;

        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();

        public static T[] FindObjectsOfType<T>() where T : Object =>
            GameObject.live.Where(g => g.activeInHierarchy).SelectMany(g => g.components).OfType<T>().ToArray();

        /// <summary>Copies the original's GameObject and those under it; references inside the copy point at the copies.</summary>
        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            var root = (original as Component)?.gameObject ?? (GameObject)(Object)original;
            var tree = root.Tree().ToList();
            var copies = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            foreach (var g in tree)
            {
                copies[g] = g.MemberwiseClone();
                foreach (var c in g.components) copies[c] = c.MemberwiseClone();
            }
            foreach (var copy in copies.Values) Remap(copy, copies);
            var rootCopy = (GameObject)copies[root];
            rootCopy.transform.SetParent(parent);
            foreach (var g in tree.Select(g => (GameObject)copies[g]))
            {
                GameObject.live.Add(g);
                foreach (var b in g.components.OfType<MonoBehaviour>()) { b.started = false; b.Send("Awake"); }
            }
            if (rootCopy.activeInHierarchy) rootCopy.Propagate("OnEnable");
            return (T)copies[original];
        }

        static void Remap(object target, Dictionary<object, object> copies)
        {
            for (var type = target.GetType(); type != null; type = type.BaseType)
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    var value = field.GetValue(target);
                    if (value == null) continue;
                    if (copies.TryGetValue(value, out var copy)) field.SetValue(target, copy);
                    else if (value is Array array && !array.GetType().GetElementType().IsValueType)
                    {
                        var newArray = (Array)array.Clone();
                        for (int i = 0; i < newArray.Length; i++)
                            if (newArray.GetValue(i) is { } e && copies.TryGetValue(e, out var c)) newArray.SetValue(c, i);
                        field.SetValue(target, newArray);
                    }
                    else if (value is IList list && value.GetType().IsGenericType)
                    {
                        var newList = (IList)Activator.CreateInstance(value.GetType());
                        foreach (var e in list) newList.Add(e != null && copies.TryGetValue(e, out var c) ? c : e);
                        field.SetValue(target, newList);
                    }
                }
        }
    }

    public class GameObject : Object
    {
        internal static readonly List<GameObject> live = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();
        internal bool keepOnLoad;
        public Transform transform { get; private set; }
        public bool activeSelf { get; private set; } = true;
        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public GameObject(string name = "GameObject")
        {
            this.name = name;
            transform = AddComponent<RectTransform>();
            live.Add(this);
        }

        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this };
            components.Add(component);
            if (component is MonoBehaviour behaviour)
            {
                behaviour.Send("Awake");
                if (activeInHierarchy) behaviour.Send("OnEnable");
            }
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public void SetActive(bool value)
        {
            if (value == activeSelf) return;
            bool was = activeInHierarchy;
            activeSelf = value;
            if (was != activeInHierarchy) Propagate(value ? "OnEnable" : "OnDisable");
        }

        internal void Propagate(string message)
        {
            SendMessage(message);
            foreach (var child in transform.children.ToList())
                if (child.gameObject.activeSelf) child.gameObject.Propagate(message);
        }

        /// <summary>Calls the method of that name on each script, private ones too, as Unity calls Start or Update.</summary>
        public void SendMessage(string methodName)
        {
            foreach (var behaviour in components.OfType<MonoBehaviour>().ToList()) behaviour.Send(methodName);
        }

        internal IEnumerable<GameObject> Tree() => new[] { this }.Concat(transform.children.ToList().SelectMany(c => c.gameObject.Tree()));
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public Transform transform => gameObject.transform;
        internal override bool IsDestroyed => destroyed || gameObject.IsDestroyed;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
    }

    public class Behaviour : Component { }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;

        internal void Send(string methodName)
        {
            for (var type = GetType(); type != typeof(MonoBehaviour); type = type.BaseType)
            {
                var method = type.GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, Type.EmptyTypes);
                if (method != null) { method.Invoke(this, null); return; }
            }
        }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var coroutine = new Coroutine { owner = this, routine = routine };
            coroutine.Step();
            return coroutine;
        }
    }

    public class Coroutine
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal float resumeAt;

        internal void Step()
        {
            if (owner == null || !owner.gameObject.activeInHierarchy || !routine.MoveNext()) return;
            resumeAt = routine.Current is WaitForSeconds wait ? Time.time + wait.seconds : 0;
            EngineLoop.waiting.Add(this);
        }
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    public class Transform : Component
    {
        internal List<Transform> children = new List<Transform>();
        public Transform parent { get; private set; }

        public void SetParent(Transform newParent)
        {
            parent?.children.Remove(this);
            parent = newParent;
            newParent?.children.Add(this);
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta;
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject, new() => new T();
    }

    public class Sprite : Object { }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
    }

    [AttributeUsage(AttributeTargets.Field)] public class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    [AttributeUsage(AttributeTargets.Class)]
    public class CreateAssetMenuAttribute : Attribute { public string fileName, menuName; public int order; }

    public static class Debug
    {
        public static void Log(object message) => Console.Error.WriteLine(message);
        public static void LogError(object message) => Console.Error.WriteLine("Error: " + message);
    }

    public static class JsonUtility
    {
        static readonly JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true };
        public static string ToJson(object obj) => JsonSerializer.Serialize(obj, obj.GetType(), options);
        public static T FromJson<T>(string json) => JsonSerializer.Deserialize<T>(json, options);
    }

    public static class Random
    {
        static System.Random random = new System.Random();
        public static void InitState(int seed) { lock (typeof(Random)) random = new System.Random(seed); }
        public static int Range(int minInclusive, int maxExclusive) { lock (typeof(Random)) return random.Next(minInclusive, maxExclusive); }
    }

    public static class Time
    {
        static readonly Stopwatch clock = Stopwatch.StartNew();
        public static float time => (float)clock.Elapsed.TotalSeconds;
        public static int frameCount { get; internal set; }
    }

    public static class Application
    {
        public static bool isPlaying => true;
    }

    public static class PlayerPrefs
    {
        static readonly Dictionary<string, string> prefs = new Dictionary<string, string>();
        public static void SetString(string key, string value) => prefs[key] = value;
        public static string GetString(string key, string defaultValue = "") => prefs.TryGetValue(key, out var value) ? value : defaultValue;
        public static bool HasKey(string key) => prefs.ContainsKey(key);
        public static void DeleteAll() => prefs.Clear();
    }

    /// <summary>
    /// Not Unity's API: the host's part. Install makes this thread the main thread (awaits come back
    /// to it); each Frame runs what was posted to it, resumes due coroutines, then sends Start once
    /// and Update to the scripts of every active object.
    /// </summary>
    public static class EngineLoop
    {
        internal static readonly List<Coroutine> waiting = new List<Coroutine>();
        static readonly Queue<(SendOrPostCallback, object)> posted = new Queue<(SendOrPostCallback, object)>();

        class MainThread : SynchronizationContext
        {
            public override void Post(SendOrPostCallback callback, object state) { lock (posted) posted.Enqueue((callback, state)); }
        }

        public static void Install() => SynchronizationContext.SetSynchronizationContext(new MainThread());

        public static void Frame()
        {
            Time.frameCount++;
            while (true)
            {
                (SendOrPostCallback callback, object state) next;
                lock (posted) { if (posted.Count == 0) break; next = posted.Dequeue(); }
                Run(() => next.callback(next.state));
            }
            foreach (var coroutine in waiting.Where(c => c.resumeAt <= Time.time).ToList())
            {
                waiting.Remove(coroutine);
                Run(coroutine.Step);
            }
            foreach (var behaviour in Object.FindObjectsOfType<MonoBehaviour>())
            {
                if (behaviour.gameObject.IsDestroyed || !behaviour.gameObject.activeInHierarchy) continue;
                if (!behaviour.started) { behaviour.started = true; Run(() => behaviour.Send("Start")); }
                Run(() => behaviour.Send("Update"));
            }
        }

        /// <summary>Destroys every object, as a new start of the game would have none.</summary>
        public static void Clear()
        {
            foreach (var g in GameObject.live.Where(g => g.transform.parent == null).ToList()) Object.Destroy(g);
            waiting.Clear();
        }

        static void Run(Action action)
        {
            try { action(); }
            catch (Exception e) { Debug.LogError(e is TargetInvocationException { InnerException: { } inner } ? inner : e); }
        }
    }
}
