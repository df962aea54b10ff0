// Stand-in for the Unity engine (UnityEngine): plain replacement so the game's scripts run without Unity.
// Engine is the host's entry (not Unity API): scenes, prefabs, frames, script messages, Instantiate, coroutines.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine;

public class YieldInstruction { }

public sealed class WaitForSeconds : YieldInstruction
{
    internal readonly float seconds;
    public WaitForSeconds(float seconds) { this.seconds = seconds; }
}

public sealed class Coroutine : YieldInstruction
{
    internal IEnumerator e;
    internal MonoBehaviour owner;
    internal bool done;
    internal float until;
    internal Coroutine wait;
    internal int frame;
}

public static partial class Engine
{
    public static Action<string> log = Console.WriteLine;
    static bool loading;
    public static string sceneName { get; private set; } = "";
    public static int sceneIndex { get; private set; } = -1;

    static readonly List<(string name, Action build)> scenes = new();
    internal static readonly List<GameObject> objects = new();
    internal static readonly List<MonoBehaviour> behaviours = new();
    internal static readonly List<Object> destroyQueue = new();
    internal static readonly List<Coroutine> routines = new();
    static readonly List<MonoBehaviour> toStart = new(), startBuf = new();
    static readonly Comparison<MonoBehaviour> byId = (a, b) => a.id.CompareTo(b.id);
    static List<GameObject> building;
    internal static bool cloning;
    internal static int ids, version, pendingLoad = -1;

    public static void AddScene(string name, Action build) => scenes.Add((name, build));

    internal static int SceneIndex(string name)
    {
        int i = scenes.FindIndex(s => s.name == name);
        if (i < 0)
            Debug.LogError($"Scene '{name}' couldn't be loaded because it has not been added to the build settings.");
        return i;
    }

    internal static bool ValidScene(int index)
    {
        if (index >= 0 && index < scenes.Count)
            return true;
        Debug.LogError($"Level index {index} out of range");
        return false;
    }

    public static void LoadScene(string name)
    {
        int i = SceneIndex(name);
        if (i >= 0)
            LoadScene(i);
    }

    public static void LoadScene(int index)
    {
        if (!ValidScene(index))
            return;
        foreach (var g in objects.ToArray())
            foreach (var c in g.comps.ToArray())
                if (c is MonoBehaviour b && b.awoken && !b.destroyed)
                    Call(b, b.S.onDestroy);
        foreach (var g in objects)
        {
            g.destroyed = true;
            foreach (var c in g.comps)
                c.destroyed = true;
        }
        objects.Clear();
        behaviours.Clear();
        toStart.Clear();
        destroyQueue.Clear();
        routines.Clear();
        ClearPhysics();
        pendingLoad = -1;
        sceneIndex = index;
        sceneName = scenes[index].name;
        var made = building = new List<GameObject>();
        loading = true;
        try { scenes[index].build(); }
        finally { loading = false; building = null; }
        EnterAll(made);
        log("Loaded scene " + sceneName);
    }

    // builds a prefab: the root and its descendants never enter a scene; only their clones do
    public static GameObject MakePrefab(Func<GameObject> make)
    {
        var outer = building;
        bool was = loading;
        var made = building = new List<GameObject>();
        loading = true;
        GameObject root;
        try { root = make(); }
        finally { loading = was; building = outer; }
        Mark(root);
        if (was)
            outer.AddRange(made.FindAll(g => !g.prefab));
        else
            EnterAll(made);
        return root;
    }

    static void Mark(GameObject g)
    {
        g.prefab = true;
        foreach (var k in g.transform.kids)
            Mark(k.gameObject);
    }

    internal static void Created(GameObject g)
    {
        if (loading)
            building.Add(g);
        else
            Enter(g);
    }

    static void Enter(GameObject g)
    {
        g.inScene = true;
        objects.Add(g);
        foreach (var c in g.comps)
            Track(c);
    }

    // the objects enter the scene, then their active behaviours awake in creation order
    static void EnterAll(List<GameObject> made)
    {
        var list = new List<MonoBehaviour>();
        foreach (var g in made)
            if (!g.prefab && !g.destroyed)
            {
                Enter(g);
                foreach (var c in g.comps)
                    if (c is MonoBehaviour b)
                        list.Add(b);
            }
        behaviours.Sort(byId);
        list.Sort(byId);
        foreach (var b in list)
            if (!b.awoken && !b.destroyed && b.gameObject.activeInHierarchy)
                Awake(b);
    }

    internal static void Track(Component c)
    {
        if (c is MonoBehaviour b)
        {
            behaviours.Add(b);
            b.update = Bind(b, b.S.update);
            b.fixedUpdate = Bind(b, b.S.fixedUpdate);
        }
        else if (c is Collider col)
            colliders.Add(col);
        else if (c is Rigidbody r)
            bodies.Add(r);
    }

    static Action Bind(MonoBehaviour b, MethodInfo m) =>
        m == null ? null : m.ReturnType == typeof(void) ? (Action)m.CreateDelegate(typeof(Action), b) : () => Invoke(b, m, null);

    internal static void Awake(MonoBehaviour b)
    {
        b.awoken = true;
        toStart.Add(b);
        Call(b, b.S.awake);
    }

    internal static void AwakeTree(GameObject g)
    {
        if (!g.activeInHierarchy)
            return;
        foreach (var c in g.comps.ToArray())
            if (c is MonoBehaviour b && !b.awoken && !b.destroyed && g.activeInHierarchy)
                Awake(b);
        foreach (var k in g.transform.kids.ToArray())
            AwakeTree(k.gameObject);
    }

    // deactivating an object stops its behaviours' coroutines
    internal static void StopInactive()
    {
        foreach (var c in routines)
            if (!c.done && !c.owner.gameObject.activeInHierarchy)
                c.done = true;
    }

    public static void Frame()
    {
        Time.frameCount++;
        // Time.time comes from the frame count at 0.02 s per frame, so frame 50 gives 1.0, and not
        // from a real clock as in Unity.
        Time.time = (float)(Time.frameCount * 0.02);
        RunStarts();
        int n = behaviours.Count;
        // FixedUpdate runs exactly once per frame here, before physics and Update, whereas Unity
        // may run it zero times or several times in one frame.
        for (int i = 0; i < n; i++)
            if (behaviours[i].fixedUpdate != null && Live(behaviours[i]))
                Run(behaviours[i].fixedUpdate);
        PhysicsStep();
        n = behaviours.Count;
        for (int i = 0; i < n; i++)
            if (behaviours[i].update != null && Live(behaviours[i]))
                Run(behaviours[i].update);
        RunCoroutines();
        RunDestroys();
        if (pendingLoad >= 0)
            LoadScene(pendingLoad);
    }

    static bool Live(MonoBehaviour b) => b.started && b.enabled && !b.destroyed && b.gameObject.activeInHierarchy;

    static void RunStarts()
    {
        for (bool ran = true; ran;)
        {
            ran = false;
            startBuf.Clear();
            startBuf.AddRange(toStart);
            startBuf.Sort(byId);
            foreach (var b in startBuf)
            {
                if (b.destroyed)
                    toStart.Remove(b);
                if (b.destroyed || b.started || !b.enabled || !b.gameObject.activeInHierarchy)
                    continue;
                toStart.Remove(b);
                b.started = ran = true;
                Call(b, b.S.start);
            }
        }
    }

    static void RunDestroys()
    {
        if (destroyQueue.Count == 0)
            return;
        for (int i = 0; i < destroyQueue.Count; i++)
        {
            var o = destroyQueue[i];
            if (o.destroyed)
                continue;
            if (o is GameObject g)
            {
                g.transform.p?.kids.Remove(g.transform);
                Kill(g);
            }
            else if (o is Component c && !(c is Transform))
            {
                if (c is MonoBehaviour b && b.awoken)
                    Call(b, b.S.onDestroy);
                c.destroyed = true;
                c.gameObject.comps.Remove(c);
            }
        }
        destroyQueue.Clear();
        version++;
        objects.RemoveAll(x => x.destroyed);
        behaviours.RemoveAll(x => x.destroyed);
        toStart.RemoveAll(x => x.destroyed);
        colliders.RemoveAll(x => x.destroyed);
        bodies.RemoveAll(x => x.destroyed);
    }

    static void Kill(GameObject g)
    {
        g.destroyed = true;
        foreach (var c in g.comps.ToArray())
            if (c is MonoBehaviour b && b.awoken)
                Call(b, b.S.onDestroy);
        foreach (var c in g.comps)
            c.destroyed = true;
        foreach (var k in g.transform.kids.ToArray())
            Kill(k.gameObject);
    }

    // ---- script methods, found by name (any visibility) and cached per type

    internal sealed class Script
    {
        static readonly Dictionary<Type, Script> cache = new();
        readonly Type type;
        readonly Dictionary<string, MethodInfo[]> named = new();
        internal readonly MethodInfo awake, start, update, fixedUpdate, onDestroy;

        Script(Type t)
        {
            type = t;
            awake = M0("Awake");
            start = M0("Start");
            update = M0("Update");
            fixedUpdate = M0("FixedUpdate");
            onDestroy = M0("OnDestroy");
        }

        internal static Script Of(Type t)
        {
            if (!cache.TryGetValue(t, out var s))
                cache[t] = s = new Script(t);
            return s;
        }

        MethodInfo M0(string name) => Array.Find(Get(name), m => m.GetParameters().Length == 0);

        // methods of that name with 0 or 1 parameter, the most derived first, overrides counted once
        internal MethodInfo[] Get(string name)
        {
            if (named.TryGetValue(name, out var r))
                return r;
            var list = new List<MethodInfo>();
            var seen = new HashSet<string>();
            const BindingFlags all = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly;
            for (var t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                foreach (var m in t.GetMethods(all))
                {
                    var ps = m.GetParameters();
                    if (m.Name == name && !m.ContainsGenericParameters && ps.Length <= 1
                        && seen.Add(ps.Length == 0 ? "" : ps[0].ParameterType.FullName))
                        list.Add(m);
                }
            return named[name] = list.ToArray();
        }
    }

    static void Run(Action a)
    {
        try { a(); }
        catch (Exception e) { Report(e); }
    }

    // calls a script method for the engine: a script's exception is printed, not thrown
    internal static void Call(MonoBehaviour b, MethodInfo m)
    {
        if (m == null)
            return;
        try { Invoke(b, m, null); }
        catch (Exception e) { Report(e); }
    }

    static void Invoke(MonoBehaviour b, MethodInfo m, object[] args)
    {
        object r;
        try { r = m.Invoke(b, args); }
        catch (TargetInvocationException e) when (e.InnerException != null)
        {
            ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            throw;
        }
        if (r is IEnumerator routine)
            b.StartCoroutine(routine);
    }

    internal static void Report(Exception e)
    {
        log($"Error: {e.GetType().Name}: {e.Message}");
        var st = e.StackTrace;
        if (st != null)
            log(st.Split('\n')[0].Trim());
    }

    internal static void SendMessage(GameObject g, string name, object arg, bool hasArg)
    {
        if (!Deliver(g, name, arg, hasArg, true))
            Debug.LogError($"SendMessage {name} has no receiver!");
    }

    static bool Deliver(GameObject g, string name, object arg, bool hasArg, bool rethrow)
    {
        bool got = false;
        for (int i = 0; i < g.comps.Count; i++)
            if (g.comps[i] is MonoBehaviour b && !b.destroyed)
                got |= Send(b, name, arg, hasArg, rethrow);
        return got;
    }

    // one method per behaviour: with an argument, a 1-parameter method that takes it, else a 0-parameter one
    static bool Send(MonoBehaviour b, string name, object arg, bool hasArg, bool rethrow)
    {
        var ms = b.S.Get(name);
        if (ms.Length == 0)
            return false;
        MethodInfo pick = null;
        object[] args = null;
        foreach (var m in ms)
        {
            var ps = m.GetParameters();
            if (hasArg && ps.Length == 1 && Fits(ps[0].ParameterType, arg))
            {
                pick = m;
                args = new[] { arg };
                break;
            }
            if (ps.Length == 0 && pick == null)
                pick = m;
        }
        if (pick == null)
            return false;
        if (rethrow)
            Invoke(b, pick, args);
        else
            try { Invoke(b, pick, args); }
            catch (Exception e) { Report(e); }
        return true;
    }

    static bool Fits(Type t, object arg) => arg == null ? !t.IsValueType || Nullable.GetUnderlyingType(t) != null : t.IsInstanceOfType(arg);

    // sends a message to every behaviour in the scene (no error when nobody receives it)
    public static void Broadcast(string message, object arg)
    {
        foreach (var b in behaviours.ToArray())
            if (!b.destroyed)
                Send(b, message, arg, true, false);
    }

    // ---- coroutines

    internal static Coroutine StartCoroutine(MonoBehaviour b, IEnumerator e)
    {
        var c = new Coroutine { e = e, owner = b, done = e == null };
        if (c.done)
            return c;
        routines.Add(c);
        Step(c);
        return c;
    }

    static void Step(Coroutine c)
    {
        c.frame = Time.frameCount;
        object y;
        try
        {
            if (!c.e.MoveNext())
            {
                c.done = true;
                return;
            }
            y = c.e.Current;
        }
        catch (Exception ex)
        {
            c.done = true;
            Report(ex);
            return;
        }
        c.wait = y as Coroutine;
        c.until = y is WaitForSeconds w ? Time.time + w.seconds : 0;
    }

    static void RunCoroutines()
    {
        int n = routines.Count;
        for (int i = 0; i < n; i++)
        {
            var c = routines[i];
            if (c.done)
                continue;
            if (c.owner == null || !c.owner.gameObject.activeInHierarchy)
                c.done = true;
            else if (c.frame != Time.frameCount && (c.wait == null || c.wait.done) && Time.time >= c.until - 1e-4f)
                Step(c);
        }
        routines.RemoveAll(x => x.done);
    }

    // ---- Instantiate: a deep copy of the hierarchy, references into it remapped to the copy

    internal static Object Clone(Object original, Vector3 position, Quaternion rotation)
    {
        var src = original as GameObject ?? (original as Component)?.gameObject;
        if (src is null)
            throw new ArgumentException("Instantiate: the object to clone is null or not a GameObject/Component");
        var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
        bool was = cloning;
        cloning = true;
        GameObject root;
        try
        {
            root = Copy(src, null, map);
            root.name = src.name + "(Clone)";
            root.transform.localPosition = position;
            root.transform.localRotation = rotation;
            foreach (var kv in map)
                if (kv.Value is Component c && !(c is Transform))
                {
                    foreach (var f in Fields(c.GetType()))
                        f.SetValue(c, Remap(f.GetValue(kv.Key), map));
                    c.Cloned();
                }
        }
        finally { cloning = was; }
        if (root.inScene)
            AwakeTree(root);
        return map[original];
    }

    static GameObject Copy(GameObject s, Transform parent, Dictionary<Object, Object> map)
    {
        var st = s.transform;
        var g = new GameObject(s.name, st is RectTransform) { tag = s.tag, active = s.active };
        var t = g.transform;
        map[s] = g;
        map[st] = t;
        t.lp = st.lp;
        t.lr = st.lr;
        t.ls = st.ls;
        if (st is RectTransform rs)
            ((RectTransform)t).sizeDelta = rs.sizeDelta;
        if (parent is not null)
        {
            t.p = parent;
            parent.kids.Add(t);
        }
        for (int i = 1; i < s.comps.Count; i++)
            map[s.comps[i]] = g.AddComponent(s.comps[i].GetType());
        foreach (var k in st.kids)
            Copy(k.gameObject, t, map);
        return g;
    }

    static readonly Dictionary<Type, FieldInfo[]> fieldCache = new();

    // built-in components: all their state (values, strings, objects, arrays);
    // scripts: public and [SerializeField] fields, plus Behaviour.enabled
    static FieldInfo[] Fields(Type type)
    {
        if (fieldCache.TryGetValue(type, out var r))
            return r;
        var list = new List<FieldInfo>();
        const BindingFlags all = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly;
        for (var t = type; t != typeof(Component); t = t.BaseType)
        {
            if (t == typeof(MonoBehaviour))
                continue;
            bool builtin = t.Assembly == typeof(Engine).Assembly;
            foreach (var f in t.GetFields(all))
            {
                var ft = f.FieldType;
                if (!f.IsDefined(typeof(NonSerializedAttribute)) && !f.IsInitOnly && (builtin
                    ? ft.IsValueType || ft == typeof(string) || ft.IsArray || typeof(Object).IsAssignableFrom(ft)
                    : f.IsPublic || f.IsDefined(typeof(SerializeField))))
                    list.Add(f);
            }
        }
        return fieldCache[type] = list.ToArray();
    }

    static object Remap(object v, Dictionary<Object, Object> map)
    {
        if (v is Object o)
            return map.TryGetValue(o, out var c) ? c : o;
        if (!(v is Array a) || a.Rank != 1)
            return v;
        a = (Array)a.Clone();
        if (!a.GetType().GetElementType().IsValueType)
            for (int i = 0; i < a.Length; i++)
                a.SetValue(Remap(a.GetValue(i), map), i);
        return a;
    }
}
