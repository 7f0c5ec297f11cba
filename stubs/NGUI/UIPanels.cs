// Stand-in for NGUI's layout and scrolling parts (UIRoot, UIPanel, UIGrid, UIDraggablePanel, UIDragPanelContents, SpringPanel) and its event camera (UICamera).
using UnityEngine;

public class UIRoot : MonoBehaviour
{
    public int minimumHeight = 320;
    public int maximumHeight = 1536;

    public static float GetPixelSizeAdjustment(GameObject go)
    {
        for (Transform t = go.transform; t != null; t = t.parent)
        {
            UIRoot root = t.GetComponent<UIRoot>();
            if (root != null)
                return Screen.height < root.minimumHeight ? (float)root.minimumHeight / Screen.height
                    : Screen.height > root.maximumHeight ? (float)root.maximumHeight / Screen.height : 1f;
        }
        return 1f;
    }
}

public class UIPanel : MonoBehaviour
{
    public Vector2 clipOffset;   // the centre of the visible area, in the panel's space
    public Vector2 clipSize;     // the size of the visible area; zero: no clipping
}

public class UIGrid : MonoBehaviour
{
    public float cellWidth = 200f;
    public bool repositionNow;

    protected void Start()
    {
        Reposition();
    }

    protected void Update()
    {
        if (repositionNow)
        {
            repositionNow = false;
            Reposition();
        }
    }

    public void Reposition()
    {
        int x = 0;
        for (int i = 0; i < transform.childCount; i++)
        {
            Transform child = transform.GetChild(i);
            // Every active child goes into one row at y 0; NGUI's other arrangement, per-line
            // limit, cell height and sorting are absent.
            if (child.gameObject.activeSelf)
                child.localPosition = new Vector3(cellWidth * x++, 0f, child.localPosition.z);
        }
    }
}

public class UIDraggablePanel : MonoBehaviour
{
    public Vector2 relativePositionOnReset = Vector2.zero;

    public void ResetPosition()
    {
        SetDragAmount(relativePositionOnReset.x, relativePositionOnReset.y, false);
    }

    /// <summary>
    /// Here updateScrollbars is ignored and each widget is measured as centred on its position,
    /// whatever its pivot, whereas NGUI accounts for the pivot and refreshes scrollbars when asked.
    /// </summary>
    public void SetDragAmount(float x, float y, bool updateScrollbars)
    {
        SpringPanel spring = GetComponent<SpringPanel>();
        if (spring != null)
            spring.enabled = false;
        UIPanel panel = GetComponent<UIPanel>();
        Vector2 min = new Vector2(float.MaxValue, float.MaxValue);
        Vector2 max = new Vector2(float.MinValue, float.MinValue);
        foreach (UIWidget widget in GetComponentsInChildren<UIWidget>())
        {
            Vector3 pos = Vector3.zero;
            Vector3 half = new Vector3(widget.width, widget.height, 0f) * 0.5f;
            for (Transform t = widget.transform; t != transform; t = t.parent)
            {
                pos = new Vector3(pos.x * t.localScale.x, pos.y * t.localScale.y, 0f) + t.localPosition;
                half = new Vector3(half.x * t.localScale.x, half.y * t.localScale.y, 0f);
            }
            min = new Vector2(Mathf.Min(min.x, pos.x - Mathf.Abs(half.x)), Mathf.Min(min.y, pos.y - Mathf.Abs(half.y)));
            max = new Vector2(Mathf.Max(max.x, pos.x + Mathf.Abs(half.x)), Mathf.Max(max.y, pos.y + Mathf.Abs(half.y)));
        }
        if (panel == null || panel.clipSize == Vector2.zero || min.x >= max.x || min.y >= max.y)
            return;
        Vector2 view = new Vector2(Mathf.Lerp(min.x + panel.clipSize.x / 2, max.x - panel.clipSize.x / 2, x), Mathf.Lerp(max.y - panel.clipSize.y / 2, min.y + panel.clipSize.y / 2, y));
        Vector2 offset = panel.clipOffset - view;
        transform.localPosition += new Vector3(offset.x, offset.y, 0f);
        panel.clipOffset = view;
    }
}

/// <summary>
/// Empty: unlike NGUI's, it passes no presses or drags on to a draggable panel.
/// </summary>
public class UIDragPanelContents : MonoBehaviour
{
}

public class SpringPanel : MonoBehaviour
{
    public Vector3 target;
    public float strength = 10f;

    private float _LastTime;

    protected void Update()
    {
        float delta = Mathf.Min(Time.realtimeSinceStartup - _LastTime, 1f);
        _LastTime = Time.realtimeSinceStartup;
        Vector3 before = transform.localPosition;
        float factor = 1f - Mathf.Pow(1f - 0.001f * strength, Mathf.RoundToInt(delta * 1000f));
        Vector3 after = before + (target - before) * factor;
        if ((after - target).magnitude < 0.01f)
        {
            after = target;
            enabled = false;
        }
        transform.localPosition = after;
        UIPanel panel = GetComponent<UIPanel>();
        if (panel != null)
            panel.clipOffset -= new Vector2(after.x - before.x, after.y - before.y);
    }

    public static SpringPanel Begin(GameObject go, Vector3 pos, float strength)
    {
        SpringPanel spring = go.GetComponent<SpringPanel>();
        if (spring == null)
            spring = go.AddComponent<SpringPanel>();
        spring.target = pos;
        spring.strength = strength;
        spring._LastTime = Time.realtimeSinceStartup;
        spring.enabled = true;
        return spring;
    }
}

/// <summary>
/// Empty: no input events are raised, unlike NGUI's event camera.
/// </summary>
public class UICamera : MonoBehaviour
{
}
