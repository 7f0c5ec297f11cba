// Stand-in for the TrailArc weapon-trail script: it keeps whether the trail emits; nothing is drawn.
using UnityEngine;

public class TrailArc : MonoBehaviour
{
    public bool emit = true;
}
