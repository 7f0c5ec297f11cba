// Stand-in for iTween (Pixelplacement's tween library): move, rotate and scale tweens set by a Hashtable, run by a component in Update.
using System.Collections;
using UnityEngine;

/// <summary>
/// Launch lower-cases argument keys, turns ints and doubles into floats, and adds one component per
/// tween. Update counts down the delay, starts the tween on its first frame after that, and eases
/// from the start value toward the target. When the tween finishes, Update sends oncomplete, then
/// removes itself, or restarts for loop, or reverses for pingPong. Begin reads the start value from
/// the transform at that moment and removes other running tweens of the same kind on the object.
/// </summary>
public class iTween : MonoBehaviour
{
    public enum EaseType { easeInSine, easeOutSine, easeOutExpo, easeInOutExpo, linear, easeInOutBack }
    public enum LoopType { none, loop, pingPong }

    private Hashtable _Args;
    private string _Type;
    private bool _By;
    private float _Time;
    private float _Delay;
    private EaseType _EaseType;
    private LoopType _LoopType;
    private bool _Running;
    private bool _Reverse;
    private float _RunningTime;
    private Vector3 _From;
    private Vector3 _To;
    private Vector3 _Applied;

    public static Hashtable Hash(params object[] args)
    {
        Hashtable hash = new Hashtable();
        for (int i = 0; i + 1 < args.Length; i += 2)
            hash[args[i]] = args[i + 1];
        return hash;
    }

    public static void MoveTo(GameObject target, Hashtable args)
    {
        Launch(target, args, "move", false);
    }

    public static void MoveBy(GameObject target, Hashtable args)
    {
        Launch(target, args, "move", true);
    }

    public static void RotateTo(GameObject target, Hashtable args)
    {
        Launch(target, args, "rotate", false);
    }

    public static void RotateBy(GameObject target, Hashtable args)
    {
        Launch(target, args, "rotate", true);
    }

    public static void ScaleTo(GameObject target, Hashtable args)
    {
        Launch(target, args, "scale", false);
    }

    public static void Stop(GameObject target)
    {
        foreach (iTween tween in target.GetComponents<iTween>())
        {
            tween.enabled = false;
            Destroy(tween);
        }
    }

    public static void PutOnPath(Transform target, Vector3[] path, float percent)
    {
        Vector3[] pts = new Vector3[path.Length + 2];
        System.Array.Copy(path, 0, pts, 1, path.Length);
        pts[0] = pts[1] + (pts[1] - pts[2]);
        pts[pts.Length - 1] = pts[pts.Length - 2] + (pts[pts.Length - 2] - pts[pts.Length - 3]);
        int sections = pts.Length - 3;
        int cur = Mathf.Min(Mathf.FloorToInt(percent * sections), sections - 1);
        float u = percent * sections - cur;
        Vector3 a = pts[cur], b = pts[cur + 1], c = pts[cur + 2], d = pts[cur + 3];
        target.position = ((b * 3f - a - c * 3f + d) * (u * u * u) + (a * 2f - b * 5f + c * 4f - d) * (u * u) + (c - a) * u + b * 2f) * 0.5f;
    }

    private static void Launch(GameObject target, Hashtable args, string type, bool by)
    {
        Hashtable clean = new Hashtable();
        foreach (DictionaryEntry entry in args)
            clean[entry.Key.ToString().ToLower()] = entry.Value is int || entry.Value is double ? System.Convert.ToSingle(entry.Value) : entry.Value;
        target.AddComponent<iTween>().Setup(clean, type, by);
    }

    // A copy of a tweening object (Instantiate) runs the same tween from its start, as iTween's copies take up their arguments again.
    internal override void CopiedFrom(Component source)
    {
        iTween tween = (iTween)source;
        Setup(tween._Args, tween._Type, tween._By);
    }

    /// <summary>
    /// Keys other than time, delay, easetype, looptype and the ones Begin and Update read, such as
    /// speed, islocal, onstart, onupdate and ignoretimescale, are ignored, unlike iTween, which
    /// acts on them.
    /// </summary>
    private void Setup(Hashtable args, string type, bool by)
    {
        _Args = args;
        _Type = type;
        _By = by;
        _Time = args.Contains("time") ? (float)args["time"] : 1f;
        _Delay = args.Contains("delay") ? (float)args["delay"] : 0f;
        _EaseType = args.Contains("easetype") ? Parse<EaseType>(args["easetype"]) : EaseType.easeOutExpo;
        _LoopType = args.Contains("looptype") ? Parse<LoopType>(args["looptype"]) : LoopType.none;
    }

    private static T Parse<T>(object value) where T : struct
    {
        // Ease names that iTween knows but this enum lacks, such as easeInQuad, make Enum.Parse
        // throw here.
        return value is T ? (T)value : (T)System.Enum.Parse(typeof(T), value.ToString(), true);
    }

    protected void Update()
    {
        if (_Delay > 0f)
        {
            _Delay -= Time.deltaTime;
            return;
        }
        if (!_Running)
            Begin();
        _RunningTime += Time.deltaTime;
        float percent = Mathf.Clamp01(_Time > 0f ? _RunningTime / _Time : 1f);
        Apply(_Reverse ? 1f - percent : percent);
        if (percent < 1f)
            return;
        if (_Args.Contains("oncomplete"))
        {
            GameObject receiver = _Args.Contains("oncompletetarget") ? (GameObject)_Args["oncompletetarget"] : gameObject;
            if (_Args.Contains("oncompleteparams"))
                receiver.SendMessage((string)_Args["oncomplete"], _Args["oncompleteparams"]);
            else
                receiver.SendMessage((string)_Args["oncomplete"]);
        }
        if (_LoopType == LoopType.none)
        {
            enabled = false;
            Destroy(this);
            return;
        }
        if (_LoopType == LoopType.loop)
            Apply(0f);
        else
            _Reverse = !_Reverse;
        _RunningTime = 0f;
        _Delay = _Args.Contains("delay") ? (float)_Args["delay"] : 0f;
    }

    private void Begin()
    {
        _Running = true;
        foreach (iTween other in GetComponents<iTween>())
        {
            if (other != this && other._Running && other.enabled && other._Type == _Type)
            {
                other.enabled = false;
                Destroy(other);
            }
        }
        string key = _By ? "amount" : _Type == "move" ? "position" : _Type == "rotate" ? "rotation" : "scale";
        _From = _By ? Vector3.zero : _Type == "move" ? transform.position : _Type == "rotate" ? transform.eulerAngles : transform.localScale;
        _To = _From;
        object value = _Args[key];
        Transform node = value as Transform;
        if (node != null)
            _To = _Type == "move" ? node.position : _Type == "rotate" ? node.eulerAngles : node.localScale;
        else if (value is Vector3)
            _To = (Vector3)value;
        if (_Args.Contains("x"))
            _To.x = (float)_Args["x"];
        if (_Args.Contains("y"))
            _To.y = (float)_Args["y"];
        if (_Args.Contains("z"))
            _To.z = (float)_Args["z"];
        if (_Type == "rotate" && _By)
            _To *= 360f;
        else if (_Type == "rotate")
            _To = new Vector3(_From.x + Mathf.DeltaAngle(_From.x, _To.x), _From.y + Mathf.DeltaAngle(_From.y, _To.y), _From.z + Mathf.DeltaAngle(_From.z, _To.z));
    }

    private void Apply(float percent)
    {
        float t = Ease(percent);
        Vector3 value = _From + (_To - _From) * t;
        if (_Type == "move" && _By)
            transform.position += transform.rotation * (value - _Applied);
        else if (_Type == "move")
            transform.position = value;
        else if (_Type == "rotate" && _By)
            transform.localRotation = transform.localRotation * Quaternion.Euler(value - _Applied);
        else if (_Type == "rotate")
            transform.eulerAngles = value;
        else
            transform.localScale = value;
        _Applied = value;
    }

    private float Ease(float t)
    {
        const float s = 1.70158f * 1.525f;
        if (t <= 0f || t >= 1f)
            return t;
        switch (_EaseType)
        {
            case EaseType.easeInSine:
                return 1f - Mathf.Cos(t * Mathf.PI / 2f);
            case EaseType.easeOutSine:
                return Mathf.Sin(t * Mathf.PI / 2f);
            case EaseType.easeOutExpo:
                return 1f - Mathf.Pow(2f, -10f * t);
            case EaseType.easeInOutExpo:
                return t < 0.5f ? Mathf.Pow(2f, 20f * t - 10f) / 2f : (2f - Mathf.Pow(2f, -20f * t + 10f)) / 2f;
            case EaseType.easeInOutBack:
                t *= 2f;
                if (t < 1f)
                    return t * t * ((s + 1f) * t - s) / 2f;
                t -= 2f;
                return (t * t * ((s + 1f) * t + s) + 2f) / 2f;
            default:
                return t;
        }
    }
}
