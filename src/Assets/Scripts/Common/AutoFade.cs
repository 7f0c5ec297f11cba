using System.Collections;
using UnityEngine;

// Covers the whole screen with a colour and uncovers it again, over everything (made on first use, kept across scenes).
public class AutoFade : MonoBehaviour
{
    private static AutoFade _Instance;

    private Color _Color;
    private float _Alpha;
    private bool _Fading;
    private bool _Covered;

    public static bool Fading
    {
        get { return _Instance != null && _Instance._Fading; }
    }

    // Fades out over fadeOut seconds and waits wait seconds; returns then, with the screen covered,
    // while the screen is uncovered over fadeIn seconds. Real time: it runs while the game is paused too.
    public static IEnumerator FadeScreenProcess(float fadeOut, float wait, float fadeIn, Color color)
    {
        if (_Instance == null)
        {
            GameObject go = new GameObject("AutoFade");
            DontDestroyOnLoad(go);
            _Instance = go.AddComponent<AutoFade>();
        }

        AutoFade fade = _Instance;
        fade.StopAllCoroutines();
        fade._Color = color;
        fade._Fading = true;
        fade._Covered = false;
        fade.StartCoroutine(fade.FadeProcess(fadeOut, wait, fadeIn));
        while (!fade._Covered)
        {
            yield return null;
        }
    }

    private IEnumerator FadeProcess(float fadeOut, float wait, float fadeIn)
    {
        float from = _Alpha;
        float start = Time.realtimeSinceStartup;
        while (true)
        {
            _Alpha = fadeOut > 0f ? Mathf.Lerp(from, 1f, (Time.realtimeSinceStartup - start) / fadeOut) : 1f;
            if (_Alpha >= 1f)
            {
                break;
            }
            yield return null;
        }

        start = Time.realtimeSinceStartup;
        while (Time.realtimeSinceStartup < start + wait)
        {
            yield return null;
        }
        _Covered = true;

        start = Time.realtimeSinceStartup;
        while (_Alpha > 0f)
        {
            yield return null;
            _Alpha = fadeIn > 0f ? Mathf.Lerp(1f, 0f, (Time.realtimeSinceStartup - start) / fadeIn) : 0f;
        }
        _Fading = false;
    }

    private void OnGUI()
    {
        if (_Alpha > 0f)
        {
            GUI.depth = -1000;
            GUI.color = new Color(_Color.r, _Color.g, _Color.b, _Alpha);
            GUI.DrawTexture(new Rect(0f, 0f, Screen.width, Screen.height), Texture2D.whiteTexture);
        }
    }
}
