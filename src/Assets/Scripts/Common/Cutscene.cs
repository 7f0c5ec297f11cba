/*
 * Flies the main camera along the iTween path named Path over PlayTime seconds, while IsPlaying
 * keeps CameraControl from moving it. When the flight ends, control goes back to CameraControl and
 * the GUI is shown again. Start, however, places the camera at its follow start, clears IsPlaying
 * and destroys the object right away.
 */
using UnityEngine;

public class Cutscene : MonoBehaviour
{
    static public bool IsPlaying = false;
    public float PlayTime;

    float _StartTime;

    Vector3[] _Path;

    void Awake()
    {
        _StartTime = Time.time;
        _Path = iTweenPath.GetPath("Path");
        IsPlaying = true;
    }

    void Start()
    {
        Camera.main.transform.position = Camera.main.GetComponent<CameraControl>().StartPosition;
        Camera.main.transform.LookAt(Player.Instance.transform.position);
        IsPlaying = false;
        Destroy(gameObject);
    }

    bool _SpeedUp;

    void Update()
    {
        if (Application.isEditor)
        {
            if (!_SpeedUp && Input.GetMouseButton(0))
            {
                _SpeedUp = true;
                _StartTime = Time.time - PlayTime+1;
            }
        }

        // Fraction of the flight done: with PlayTime 8, four seconds in gives 0.5, which is
        // halfway along the path.
        float time = (Time.time - _StartTime) / PlayTime;
        if (time <= 1)
        {
            iTween.PutOnPath(Camera.main.transform, _Path, time);
        }
        else
        {
            iTween.Stop(gameObject);
            Camera.main.transform.position = _Path[_Path.Length - 1];
            Camera.main.transform.LookAt(Player.Instance.transform.position);
            GUIGame.Instance.Show();
            CameraControl.Instance.CinemaHide();
            IsPlaying = false;
            Destroy(gameObject);
        }
    }
}
