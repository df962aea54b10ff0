// Stand-in for the Unity engine's UI (UnityEngine.UI): plain replacement so the game's scripts run without Unity.
// The components only hold their state; nothing is drawn.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.UI;

public class Graphic : Behaviour
{
    public Color color = Color.white;
    public RectTransform rectTransform => transform as RectTransform;
}

public class Image : Graphic
{
    public Sprite sprite;
}

public class RawImage : Graphic { }

public class Text : Graphic
{
    // the host's hook: called when a text's value actually changes
    public static Action<Text> onTextChanged;
    string current = "";

    public string text
    {
        get => current;
        set
        {
            if (current == value)
                return;
            current = value;
            onTextChanged?.Invoke(this);
        }
    }
}

public struct ColorBlock
{
    public Color normalColor;
}

public class Selectable : Behaviour
{
    public ColorBlock colors = new ColorBlock { normalColor = Color.white };
}

public class Button : Selectable
{
    public class ButtonClickedEvent : UnityEvent { }

    public ButtonClickedEvent onClick = new ButtonClickedEvent();
}

public class ToggleGroup : Behaviour
{
    internal readonly List<Toggle> toggles = new();
}

// turning a toggle on turns the others of its group off
public class Toggle : Selectable
{
    bool on;
    ToggleGroup grp;

    public ToggleGroup group
    {
        get => grp;
        set
        {
            grp?.toggles.Remove(this);
            grp = value;
            grp?.toggles.Add(this);
            isOn = on;
        }
    }

    public bool isOn
    {
        get => on;
        set
        {
            on = value;
            if (on && grp is not null)
                foreach (var t in grp.toggles)
                    if (t != this)
                        t.on = false;
        }
    }

    internal override void Cloned() => grp?.toggles.Add(this);
}

public class Slider : Selectable
{
    float min, max = 1, v;

    public float minValue { get => min; set { min = value; this.value = v; } }
    public float maxValue { get => max; set { max = value; this.value = v; } }
    public float value { get => v; set => v = Mathf.Clamp(value, min, max); }
}
