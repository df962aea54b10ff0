// Stand-in for the Unity engine (UnityEngine): plain replacement so the game's scripts run without Unity.
// Objects, game objects, components, behaviours and the transform hierarchy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine;

[AttributeUsage(AttributeTargets.Field)]
public sealed class SerializeField : Attribute { }

public class Object
{
    internal bool destroyed;
    string _name;

    public virtual string name { get => _name; set => _name = value; }

    // a destroyed object compares equal to null, as in Unity
    static bool Dead(Object o) => o is null || o.destroyed;
    public static bool operator ==(Object a, Object b) => Dead(a) || Dead(b) ? Dead(a) && Dead(b) : ReferenceEquals(a, b);
    public static bool operator !=(Object a, Object b) => !(a == b);
    public override bool Equals(object o) => o is Object u ? this == u : o == null && destroyed;
    public override int GetHashCode() => RuntimeHelpers.GetHashCode(this);
    public override string ToString() => name;

    public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) =>
        Engine.Clone(original, position, rotation);

    public static void Destroy(Object obj)
    {
        if (!Dead(obj))
            Engine.destroyQueue.Add(obj);
    }
}

public sealed class GameObject : Object
{
    internal readonly List<Component> comps = new();
    internal bool active = true, prefab, inScene;
    public string tag = "Untagged";

    public Transform transform { get; private set; }

    public GameObject(string name, params Type[] components) : this(name, Array.IndexOf(components, typeof(RectTransform)) >= 0)
    {
        foreach (var t in components)
            if (!typeof(Transform).IsAssignableFrom(t))
                AddComponent(t);
    }

    internal GameObject(string name, bool rect)
    {
        this.name = name;
        transform = rect ? new RectTransform() : new Transform();
        Attach(transform);
        Engine.Created(this);
    }

    void Attach(Component c)
    {
        c.gameObject = this;
        c.id = ++Engine.ids;
        comps.Add(c);
    }

    public bool activeSelf => active;
    public bool activeInHierarchy => active && (transform.p is null || transform.p.gameObject.activeInHierarchy);

    public void SetActive(bool value)
    {
        if (active == value)
            return;
        active = value;
        if (!inScene)
            return;
        // Only Awake runs on reactivation, and OnEnable and OnDisable, which Unity calls when
        // activation changes, are never looked up or called in this stub.
        if (value)
            Engine.AwakeTree(this);
        else
            Engine.StopInactive();
    }

    public T GetComponent<T>()
    {
        foreach (var c in comps)
            if (c is T t)
                return t;
        return default;
    }

    public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

    public Component AddComponent(Type type)
    {
        var c = (Component)Activator.CreateInstance(type, true);
        Attach(c);
        if ((c is UI.Graphic || c is UI.Selectable) && !(transform is RectTransform))
            MakeRect();
        Engine.version++;
        if (inScene)
        {
            Engine.Track(c);
            if (c is MonoBehaviour b && !Engine.cloning && activeInHierarchy)
                Engine.Awake(b);
        }
        return c;
    }

    // UI components need a RectTransform: swap it in, keeping pose, parent and children
    void MakeRect()
    {
        var o = transform;
        var r = new RectTransform { lp = o.lp, lr = o.lr, ls = o.ls, p = o.p, gameObject = this, id = o.id };
        comps[0] = transform = r;
        if (o.p is not null)
            o.p.kids[o.p.kids.IndexOf(o)] = r;
        foreach (var k in o.kids)
        {
            k.p = r;
            r.kids.Add(k);
        }
        o.kids.Clear();
        o.destroyed = true;
    }

    public void SendMessage(string methodName) => Engine.SendMessage(this, methodName, null, false);
    public void SendMessage(string methodName, object value) => Engine.SendMessage(this, methodName, value, true);
    public bool CompareTag(string tag) => this.tag == tag;

    public AudioSource audio => GetComponent<AudioSource>();
    public Rigidbody rigidbody => GetComponent<Rigidbody>();
    public Collider collider => GetComponent<Collider>();
    public Camera camera => GetComponent<Camera>();

    public static GameObject Find(string name)
    {
        foreach (var g in Engine.objects)
            if (!g.destroyed && g.name == name && g.activeInHierarchy)
                return g;
        return null;
    }

    public static GameObject FindGameObjectWithTag(string tag)
    {
        // A tag that no object carries gives null here, whether it is defined or not, whereas
        // Unity throws for a tag that is not defined in its tag list.
        foreach (var g in Engine.objects)
            if (!g.destroyed && g.tag == tag && g.activeInHierarchy)
                return g;
        return null;
    }
}

public class Component : Object
{
    internal int id;

    public GameObject gameObject { get; internal set; }
    public Transform transform => gameObject.transform;
    public override string name { get => gameObject.name; set => gameObject.name = value; }
    public string tag { get => gameObject.tag; set => gameObject.tag = value; }

    public T GetComponent<T>() => gameObject.GetComponent<T>();
    public bool CompareTag(string tag) => gameObject.CompareTag(tag);
    public void SendMessage(string methodName) => gameObject.SendMessage(methodName);
    public void SendMessage(string methodName, object value) => gameObject.SendMessage(methodName, value);

    public AudioSource audio => gameObject.audio;
    public Rigidbody rigidbody => gameObject.rigidbody;
    public Collider collider => gameObject.collider;
    public Camera camera => gameObject.camera;

    // after Instantiate copied the fields
    internal virtual void Cloned() { }
}

public class Behaviour : Component
{
    /// <summary>
    /// This is a plain field here, so setting it calls no OnEnable or OnDisable, as Unity's
    /// property does, and a disabled behaviour only skips Start, Update and FixedUpdate.
    /// </summary>
    public bool enabled = true;
}

public class MonoBehaviour : Behaviour
{
    internal bool awoken, started;
    internal Action update, fixedUpdate;
    Engine.Script script;

    internal Engine.Script S => script ??= Engine.Script.Of(GetType());

    public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine);

    // stops only a running coroutine of this behaviour made from that same enumerator
    public void StopCoroutine(IEnumerator routine)
    {
        foreach (var c in Engine.routines)
            if (ReferenceEquals(c.owner, this) && ReferenceEquals(c.e, routine))
                c.done = true;
    }
}

// local pose stored; world pose computed from the parents and cached until something above changes
public class Transform : Component
{
    internal Vector3 lp, ls = Vector3.one, wp, wsc;
    internal Quaternion lr = Quaternion.identity, wr;
    internal Transform p;
    internal readonly List<Transform> kids = new();
    bool dirty = true;

    void Touch()
    {
        if (dirty)
            return;
        dirty = true;
        foreach (var k in kids)
            k.Touch();
    }

    void World()
    {
        if (!dirty)
            return;
        if (p is null)
        {
            wp = lp;
            wr = lr;
            wsc = ls;
        }
        else
        {
            p.World();
            wp = p.wp + p.wr * Vector3.Scale(p.wsc, lp);
            wr = p.wr * lr;
            wsc = Vector3.Scale(p.wsc, ls);
        }
        dirty = false;
    }

    public Vector3 localPosition { get => lp; set { lp = value; Touch(); } }
    public Quaternion localRotation { get => lr; set { lr = value; Touch(); } }
    public Vector3 localScale { get => ls; set { ls = value; Touch(); } }
    public Vector3 localEulerAngles { get => lr.eulerAngles; set => localRotation = Quaternion.Euler(value); }

    public Vector3 position
    {
        get { World(); return wp; }
        set => localPosition = p is null ? value : p.InverseTransformPoint(value);
    }

    public Quaternion rotation
    {
        get { World(); return wr; }
        set => localRotation = p is null ? value : Quaternion.Inverse(p.rotation) * value;
    }

    public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
    public Vector3 lossyScale { get { World(); return wsc; } }
    public Vector3 forward => rotation * Vector3.forward;
    public Vector3 right => rotation * Vector3.right;
    public Vector3 up => rotation * Vector3.up;

    public Vector3 InverseTransformPoint(Vector3 v) => Div(Quaternion.Inverse(rotation) * (v - position), lossyScale);

    static Vector3 Div(Vector3 a, Vector3 b) =>
        new Vector3(b.x == 0 ? 0 : a.x / b.x, b.y == 0 ? 0 : a.y / b.y, b.z == 0 ? 0 : a.z / b.z);

    public Transform parent { get => p; set => SetParent(value, true); }

    public void SetParent(Transform parent) => SetParent(parent, true);

    public void SetParent(Transform parent, bool worldPositionStays)
    {
        Vector3 pos = position, sc = lossyScale;
        Quaternion rot = rotation;
        p?.kids.Remove(this);
        p = parent;
        p?.kids.Add(this);
        dirty = false;
        Touch();
        Engine.version++;
        if (!worldPositionStays)
            return;
        position = pos;
        rotation = rot;
        localScale = p is null ? sc : Div(sc, p.lossyScale);
    }

    /// <summary>
    /// Only a direct child with exactly this name matches here, whereas Unity also resolves a
    /// slash-separated path of names.
    /// </summary>
    public Transform FindChild(string name)
    {
        foreach (var k in kids)
            if (k.name == name)
                return k;
        return null;
    }

    public int childCount => kids.Count;
    public Transform GetChild(int index) => kids[index];

    public void LookAt(Transform target) => LookAt(target.position);

    public void LookAt(Vector3 worldPosition)
    {
        Vector3 d = worldPosition - position;
        if (d.sqrMagnitude > 1e-12f)
            rotation = Quaternion.LookRotation(d);
    }
}

// position is in screen pixels; no layout
public class RectTransform : Transform
{
    public Vector2 sizeDelta;
}
