// Stand-in for the Unity engine's events (UnityEngine.Events): plain replacement so the game's scripts run without Unity.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine.Events;

public delegate void UnityAction();

public class UnityEvent
{
    readonly List<UnityAction> calls = new();

    [OverloadResolutionPriority(1)]
    public void AddListener(UnityAction call) => calls.Add(call);
    public void AddListener(Action call) => calls.Add(new UnityAction(call));

    public void Invoke()
    {
        foreach (var c in calls.ToArray())
            c();
    }
}
