// Replacement for the NGUI 2.x toolkit: only the members the game's scripts call, each doing its
// work on the engine stand-in (text, sprites, grids, panels, sliders, tweens and click events).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class UIWidget : MonoBehaviour
{
    public enum Pivot { TopLeft, Top, TopRight, Left, Center, Right, BottomLeft, Bottom, BottomRight }
    public Pivot pivot = Pivot.Center;
    public float alpha = 1f;
}

public class UILabel : UIWidget
{
    public string text = string.Empty;

    /// <summary>Size in characters: the longest line's length by the number of lines.</summary>
    public Vector2 relativeSize
    {
        get
        {
            string[] lines = (text ?? string.Empty).Split('\n');
            int width = 0;
            foreach (string l in lines) width = Math.Max(width, l.Length);
            return new Vector2(width, lines.Length);
        }
    }
}

public class UIAtlas : MonoBehaviour { }

public class UISprite : UIWidget
{
    [NonSerialized] public UIAtlas atlas;
    public string spriteName = string.Empty;
    public float fillAmount = 1f;
    /// <summary>The sprite's borders (left, bottom, right, top).</summary>
    public Vector4 border = new Vector4(10, 10, 10, 10);

    public void MakePixelPerfect()
    {
        Vector3 s = transform.localScale;
        transform.localScale = new Vector3(Mathf.RoundToInt(s.x), Mathf.RoundToInt(s.y), 1);
    }
}

public class UIEventListener : MonoBehaviour
{
    public delegate void VoidDelegate(GameObject go);
    public VoidDelegate onClick;

    public static UIEventListener Get(GameObject go)
    {
        UIEventListener l = go.GetComponent<UIEventListener>();
        return l != null ? l : go.AddComponent<UIEventListener>();
    }

    /// <summary>Sent by the input system when the object is clicked.</summary>
    void OnClick() { if (onClick != null) onClick(gameObject); }
}

public class UIButton : MonoBehaviour { }

public class UIImageButton : MonoBehaviour
{
    public UISprite target;
    public string normalSprite;
    public string hoverSprite;
    public string pressedSprite;
}

/// <summary>Lays its children out in the order of their names, one cell apart.</summary>
public class UIGrid : MonoBehaviour
{
    public enum Arrangement { Horizontal, Vertical }
    public Arrangement arrangement = Arrangement.Vertical;
    public float cellWidth = 200f;
    public float cellHeight = 200f;
    public bool repositionNow;
    public bool sorted = true;

    public void SetStartValue(bool bSorted)
    {
        sorted = bSorted;
        Reposition();
    }

    public void Reposition()
    {
        repositionNow = false;
        List<Transform> list = new List<Transform>();
        for (int i = 0; i < transform.childCount; i++)
            if (transform.GetChild(i).gameObject.activeSelf) list.Add(transform.GetChild(i));
        if (sorted) list = list.OrderBy(t => t.name, StringComparer.Ordinal).ToList();
        for (int i = 0; i < list.Count; i++)
        {
            float z = list[i].localPosition.z;
            list[i].localPosition = arrangement == Arrangement.Horizontal ? new Vector3(cellWidth * i, 0, z) : new Vector3(0, -cellHeight * i, z);
        }
    }

    void LateUpdate() { if (repositionNow) Reposition(); }
}

public class UIPanel : MonoBehaviour
{
    public float alpha = 1f;
    /// <summary>Centre x, centre y, width, height of the clipped area.</summary>
    public Vector4 clipRange = new Vector4(0, 0, 720, 800);

    public void SetAlphaRecursive(float val, bool rebuildList)
    {
        alpha = val;
        foreach (UIWidget w in GetComponentsInChildren<UIWidget>()) w.alpha = val;
    }
}

public class UIDraggablePanel : MonoBehaviour
{
    public UIPanel panel { get { return GetComponent<UIPanel>(); } }

    /// <summary>Scrolls the contents back to their start.</summary>
    public void ResetPosition()
    {
        UIPanel p = panel;
        Vector3 offset = transform.localPosition;
        transform.localPosition = Vector3.zero;
        if (p != null) p.clipRange = new Vector4(p.clipRange.x + offset.x, p.clipRange.y + offset.y, p.clipRange.z, p.clipRange.w);
    }

    void OnDrag(Vector2 delta)
    {
        transform.localPosition = transform.localPosition + new Vector3(0, delta.y, 0);
    }
}

public class UIDragPanelContents : MonoBehaviour
{
    public UIDraggablePanel draggablePanel;

    void OnDrag(Vector2 delta)
    {
        if (draggablePanel != null) draggablePanel.SendMessage("OnDrag", delta, SendMessageOptions.DontRequireReceiver);
    }
}

/// <summary>
/// A value from 0 to 1, snapped to its steps; each change is sent to the receiver's function
/// (by default the window the slider sits in, as the prefab wires it).
/// </summary>
public class UISlider : MonoBehaviour
{
    [NonSerialized] public GameObject eventReceiver;
    public string functionName = "OnSliderChange";
    public int numberOfSteps;
    /// <summary>Length of the slider in screen units: a drag of this far moves it from 0 to 1.</summary>
    public float fullSize = 200f;
    private float m_Value = 1f;

    public float sliderValue
    {
        get { return m_Value; }
        set { Set(value); }
    }

    private void Set(float val)
    {
        val = Mathf.Clamp01(val);
        if (numberOfSteps > 1) val = Mathf.RoundToInt(val * (numberOfSteps - 1)) / (float)(numberOfSteps - 1);
        if (val == m_Value) return;
        m_Value = val;
        GameObject receiver = eventReceiver != null ? eventReceiver : (transform.parent != null ? transform.parent.gameObject : null);
        if (receiver != null && !string.IsNullOrEmpty(functionName)) receiver.SendMessage(functionName, m_Value, SendMessageOptions.DontRequireReceiver);
    }

    void OnDrag(Vector2 delta) { Set(m_Value + delta.x / fullSize); }
}

/// <summary>The text input a player types into.</summary>
public class UIInput : MonoBehaviour
{
    public UILabel label;
    private string m_Text = string.Empty;

    public string text
    {
        get { return m_Text; }
        set { m_Text = value ?? string.Empty; if (label != null) label.text = m_Text; }
    }
}

/// <summary>Moves a value from 'from' to 'to' over 'duration' seconds of frames, then calls back.</summary>
public abstract class UITweener : MonoBehaviour
{
    public float duration = 1f;
    [NonSerialized] public GameObject eventReceiver;
    public string callWhenFinished;
    private float m_Factor;
    private bool m_Forward = true;
    private bool m_Playing;

    public void Play(bool forward)
    {
        m_Forward = forward;
        m_Playing = true;
        enabled = true;
    }

    public void Reset()
    {
        m_Factor = m_Forward ? 0f : 1f;
        Sample(m_Factor);
    }

    void Update()
    {
        if (!m_Playing) return;
        float step = duration > 0 ? Time.deltaTime / duration : 1f;
        m_Factor = Mathf.Clamp01(m_Factor + (m_Forward ? step : -step));
        Sample(m_Factor);
        if ((m_Forward && m_Factor >= 1f) || (!m_Forward && m_Factor <= 0f))
        {
            m_Playing = false;
            if (eventReceiver != null && !string.IsNullOrEmpty(callWhenFinished))
                eventReceiver.SendMessage(callWhenFinished, this, SendMessageOptions.DontRequireReceiver);
        }
    }

    protected abstract void Sample(float factor);
}

public class TweenPosition : UITweener
{
    public Vector3 from;
    public Vector3 to;
    protected override void Sample(float factor) { transform.localPosition = Vector3.Lerp(from, to, factor); }
}

public class TweenAlpha : UITweener
{
    public float from = 1f;
    public float to = 1f;
    protected override void Sample(float factor)
    {
        float a = Mathf.Lerp(from, to, factor);
        UIWidget w = GetComponent<UIWidget>();
        if (w != null) w.alpha = a;
        UIPanel p = GetComponent<UIPanel>();
        if (p != null) p.alpha = a;
    }
}

public static class NGUITools
{
    public static void SetActive(GameObject go, bool state)
    {
        if (go != null) go.SetActive(state);
    }
}
