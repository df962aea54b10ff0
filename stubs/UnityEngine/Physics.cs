// Stand-in for the Unity engine (UnityEngine): plain replacement so the game's scripts run without Unity.
// Plain physics: rigidbodies move by their velocity (no gravity, no response); box colliders overlap as
// axis-aligned boxes and raise the trigger / collision messages.
using System;
using System.Collections.Generic;

namespace UnityEngine;

/// <summary>
/// Only BoxCollider objects take part in overlap tests, and each box ignores its transform's
/// rotation. Unity differs: colliders of every shape collide, and a box turns with its object.
/// </summary>
public class Rigidbody : Component
{
    public Vector3 velocity;
    public bool isKinematic;
}

public class Collider : Component
{
    public bool enabled = true, isTrigger;
    [NonSerialized] Rigidbody rb;
    [NonSerialized] int rbVersion = -1;
    [NonSerialized] internal Vector3 min, max;

    // a Rigidbody on this object or its nearest ancestor
    public Rigidbody attachedRigidbody
    {
        get
        {
            if (rbVersion != Engine.version)
            {
                rbVersion = Engine.version;
                rb = null;
                for (var t = transform; t is not null && rb is null; t = t.p)
                    rb = t.gameObject.GetComponent<Rigidbody>();
            }
            return rb;
        }
    }
}

public class BoxCollider : Collider
{
    public Vector3 center, size = Vector3.one;
}

// what a collision message tells about the other side
public class Collision
{
    /// <summary>
    /// This holds only the other collider. Unity's Collision also carries contact points, impulse
    /// and relative velocity.
    /// </summary>
    public Collider collider { get; internal set; }
    public GameObject gameObject => collider.gameObject;
    public Transform transform => collider.transform;
}

public static partial class Engine
{
    internal static readonly List<Collider> colliders = new();
    internal static readonly List<Rigidbody> bodies = new();

    sealed class Contact
    {
        public BoxCollider a, b;
        public bool trigger;
        public int step;
    }

    static readonly Dictionary<long, Contact> contacts = new();
    static readonly List<BoxCollider> live = new(), moving = new();
    static readonly List<(Contact c, int kind)> events = new();
    static readonly List<long> ended = new();
    static readonly string[] triggerMsgs = { "OnTriggerEnter", "OnTriggerStay", "OnTriggerExit" };
    static readonly string[] collisionMsgs = { "OnCollisionEnter", "OnCollisionStay", "OnCollisionExit" };
    static int physicsStep;

    static void ClearPhysics()
    {
        colliders.Clear();
        bodies.Clear();
        contacts.Clear();
    }

    static bool Active(Collider c) => !c.destroyed && c.enabled && c.gameObject.activeInHierarchy;

    static void PhysicsStep()
    {
        physicsStep++;
        foreach (var r in bodies)
            if (!r.destroyed && !r.isKinematic && r.gameObject.activeInHierarchy)
                r.transform.position += r.velocity * Time.fixedDeltaTime;

        live.Clear();
        moving.Clear();
        foreach (var c in colliders)
            if (c is BoxCollider bc && Active(bc))
            {
                var t = bc.transform;
                Vector3 s = t.lossyScale, ctr = t.position + Vector3.Scale(bc.center, s);
                Vector3 half = Vector3.Scale(bc.size, new Vector3(Math.Abs(s.x), Math.Abs(s.y), Math.Abs(s.z))) * 0.5f;
                bc.min = ctr - half;
                bc.max = ctr + half;
                live.Add(bc);
                // Any rigidbody makes its collider a mover, kinematic or not. So a kinematic body
                // touching a static non-trigger collider gets collision messages here, unlike
                // Unity, which sends none for that pair.
                if (bc.attachedRigidbody is not null)
                    moving.Add(bc);
            }

        // pairs with at least one rigidbody, not sharing one; two moving colliders are tested once
        foreach (var a in moving)
            foreach (var b in live)
            {
                if (b.max.z <= a.min.z || b.min.z >= a.max.z || b.max.x <= a.min.x || b.min.x >= a.max.x
                    || b.max.y <= a.min.y || b.min.y >= a.max.y || ReferenceEquals(a, b))
                    continue;
                var rb = b.attachedRigidbody;
                if (ReferenceEquals(rb, a.attachedRigidbody) || rb is not null && a.id > b.id)
                    continue;
                long key = a.id < b.id ? (long)a.id << 32 | (uint)b.id : (long)b.id << 32 | (uint)a.id;
                if (contacts.TryGetValue(key, out var k))
                    events.Add((k, 1));
                else
                {
                    contacts[key] = k = new Contact { a = a, b = b, trigger = a.isTrigger || b.isTrigger };
                    events.Add((k, 0));
                }
                k.step = physicsStep;
            }

        // ended overlaps: an exit message, unless one side is gone (destroyed, disabled, inactive)
        foreach (var kv in contacts)
            if (kv.Value.step != physicsStep)
            {
                ended.Add(kv.Key);
                if (Active(kv.Value.a) && Active(kv.Value.b))
                    events.Add((kv.Value, 2));
            }
        foreach (var key in ended)
            contacts.Remove(key);
        ended.Clear();

        for (int i = 0; i < events.Count; i++)
        {
            var (k, kind) = events[i];
            string msg = (k.trigger ? triggerMsgs : collisionMsgs)[kind];
            Tell(k.a, k.b, msg, k.trigger);
            Tell(k.b, k.a, msg, k.trigger);
        }
        events.Clear();
    }

    // to the collider's object, and to its rigidbody's object when that is another one
    static void Tell(Collider self, Collider other, string msg, bool trigger)
    {
        object arg = trigger ? other : new Collision { collider = other };
        var g = self.gameObject;
        Deliver(g, msg, arg, true, false);
        var rb = self.attachedRigidbody;
        if (rb is not null && !ReferenceEquals(rb.gameObject, g))
            Deliver(rb.gameObject, msg, arg, true, false);
    }
}
