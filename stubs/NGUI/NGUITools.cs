// Stand-in for NGUI's NGUITools helpers.
using UnityEngine;

public static class NGUITools
{
    public static void MakePixelPerfect(Transform t)
    {
        UIWidget widget = t.GetComponent<UIWidget>();
        if (widget != null)
        {
            widget.MakePixelPerfect();
            return;
        }
        Vector3 pos = t.localPosition;
        // Only the position is rounded; NGUI rounds the scale too.
        t.localPosition = new Vector3(Mathf.RoundToInt(pos.x), Mathf.RoundToInt(pos.y), Mathf.RoundToInt(pos.z));
        for (int i = 0; i < t.childCount; i++)
            MakePixelPerfect(t.GetChild(i));
    }
}
