// Stand-in for NGUI's tweens (UITweener, TweenAlpha, TweenScale, TweenPosition): animate a value over time in Update.
using UnityEngine;

public abstract class UITweener : MonoBehaviour
{
    public enum Style { Once, Loop, PingPong }

    public Style style = Style.Once;
    public bool ignoreTimeScale = true;
    public float delay;
    public float duration = 1f;

    private bool _Started;
    private float _StartTime;
    private float _LastTime;
    private float _Factor;
    private float _Direction = 1f;

    private float Now()
    {
        return ignoreTimeScale ? Time.realtimeSinceStartup : Time.time;
    }

    protected void Update()
    {
        float time = Now();
        if (!_Started)
        {
            _Started = true;
            _StartTime = time + delay;
            _LastTime = time;
        }
        float delta = time - _LastTime;
        _LastTime = time;
        if (time < _StartTime)
            return;
        _Factor += (duration > 0f ? delta / duration : 1f) * _Direction;
        if (style == Style.Loop && _Factor > 1f)
            _Factor -= (int)_Factor;
        else if (style == Style.PingPong && (_Factor > 1f || _Factor < 0f))
        {
            _Factor = _Factor > 1f ? 2f - _Factor : -_Factor;
            _Direction = -_Direction;
        }
        else if (style == Style.Once && _Factor >= 1f)
        {
            _Factor = Mathf.Clamp01(_Factor);
            enabled = false;
        }
        // The factor is used as is, while NGUI first shapes it by the tween's method and animation
        // curve and calls its finish callbacks at the end; neither exists here.
        OnUpdate(Mathf.Clamp01(_Factor));
    }

    protected abstract void OnUpdate(float factor);

    protected static T Begin<T>(GameObject go, float duration) where T : UITweener
    {
        T tween = go.GetComponent<T>();
        if (tween == null)
            tween = go.AddComponent<T>();
        tween._Started = true;
        tween._LastTime = tween.Now();
        tween._StartTime = tween._LastTime + tween.delay;
        tween._Factor = 0f;
        tween._Direction = 1f;
        tween.duration = duration;
        tween.style = Style.Once;
        tween.enabled = true;
        return tween;
    }

    protected static T Finish<T>(T tween) where T : UITweener
    {
        if (tween.duration <= 0f)
        {
            tween.OnUpdate(1f);
            tween.enabled = false;
        }
        return tween;
    }
}

public class TweenAlpha : UITweener
{
    public float from = 1f;
    public float to = 1f;

    protected override void OnUpdate(float factor)
    {
        GetComponent<UIWidget>().alpha = Mathf.Lerp(from, to, factor);
    }

    public static TweenAlpha Begin(GameObject go, float duration, float alpha)
    {
        TweenAlpha tween = Begin<TweenAlpha>(go, duration);
        tween.from = go.GetComponent<UIWidget>().alpha;
        tween.to = alpha;
        return Finish(tween);
    }
}

public class TweenScale : UITweener
{
    public Vector3 from = Vector3.one;
    public Vector3 to = Vector3.one;

    protected override void OnUpdate(float factor)
    {
        transform.localScale = from * (1f - factor) + to * factor;
    }

    public static TweenScale Begin(GameObject go, float duration, Vector3 scale)
    {
        TweenScale tween = Begin<TweenScale>(go, duration);
        tween.from = go.transform.localScale;
        tween.to = scale;
        return Finish(tween);
    }
}

public class TweenPosition : UITweener
{
    public Vector3 from;
    public Vector3 to;

    protected override void OnUpdate(float factor)
    {
        transform.localPosition = from * (1f - factor) + to * factor;
    }

    public static TweenPosition Begin(GameObject go, float duration, Vector3 pos)
    {
        TweenPosition tween = Begin<TweenPosition>(go, duration);
        tween.from = go.transform.localPosition;
        tween.to = pos;
        return Finish(tween);
    }
}
