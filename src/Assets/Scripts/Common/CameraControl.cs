/*
 * Drives the main camera every LateUpdate in one of four modes, picked by priority: a scripted
 * fury or finishing-blow animation, a close-up on a Mobile, a timed look at a node, or the default
 * follow. The default follow trails the player at a distance built from a base value, the round's
 * setting and the current CameraZone offsets, and it can add a fading quake. Each scripted mode is
 * started by a public method and ended by a timed Invoke. StopAll ends whatever mode is running
 * before a new one starts, so modes do not overlap. The class also scales time for slow motion and
 * owns the cinema and black overlay planes.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class CameraControl : MonoBehaviour
{
    /// <summary>
    /// Set in Awake; Billboard and Cutscene reach the camera through it.
    /// </summary>
    static public CameraControl Instance = null;

    /// <summary>
    /// The point _Distance units behind the player along the camera's current forward; Cutscene
    /// places the camera here.
    /// </summary>
    public Vector3 StartPosition
    {
        get
        {
            return Player.Instance.transform.position - transform.forward * _Distance;
        }
    }

    float _Distance = 10;
    Vector3 _LookToPos = Vector3.zero;

    /// <summary>
    /// Extra distance added to the default follow offset, on top of _Distance and the zone value.
    /// </summary>
    internal float AdditionalDistance = 0;

    GameObject _CameraAnimObject;
    Transform _TargetAnimator;
    Transform _LookToTarget;
    bool _FuryRegime;
    Transform _ObjectFuryRegime;
    GameObject _CameraAnimObjectForAnimator;

    CameraEffect _Effect;

    float _QuakeLength = 2;
    float _QuakePower = 1;
    /// <summary>
    /// Quake end time is measured in real time since startup, so slow motion neither stretches nor
    /// shortens a quake.
    /// </summary>
    float _QuakeEndTime = 0;

    void Awake()
    {
        Instance = this;

        // Clears zone offsets left from an earlier scene, since those fields are static.
        CameraZone.CurCameraDistance = 0;
        CameraZone.CurCameraRotation = Vector2.zero;

        camera.backgroundColor = RenderSettings.fogColor;
        // Turns the camera about world up by the round's angle; the resulting forward becomes the
        // follow direction.
        transform.Rotate(0, RoundManager.Instance.CameraRotation, 0, Space.World);
        _BeginDir = transform.forward;

        _CameraAnimObject = GameObject.Find("CameraAnim");
        _CameraAnimObjectForAnimator = Utils.FindNode(_CameraAnimObject.transform, "Anim").gameObject;
        _ObjectFuryRegime = Utils.FindNode(_CameraAnimObject.transform, "Camera Point001");

        _CinemaPlane = Utils.FindNode(transform, "CinemaPlane").gameObject;
        _CinemaPlane.renderer.enabled = false;

        _BlackPlane = Utils.FindNode(transform, "BlackPlane").gameObject;
        // The black plane starts shown and stays until HideBlackPlane is called.
        _BlackPlane.renderer.enabled = true;

        // Resets _BeginDir and _Distance to the default follow values.
        AnimateCamera(CameraAnim.Normal);
    }

    Vector3 _BeginDir;

    void LateUpdate()
    {
        // Nothing is moved while a cutscene owns the camera or before a player exists.
        if (Cutscene.IsPlaying || Player.Instance == null)
        {
            return;
        }

        // The animation rig is kept on the player, so its animated camera points move with the
        // player.
        _CameraAnimObject.transform.position = Player.Instance.transform.position;

        // Modes are checked in this order, so a fury animation wins over a Mobile close-up or a
        // look-at; fury also tracks its point at twenty times deltaTime, much faster than the
        // other modes.
        if (_FuryRegime)
        {
            transform.position = Vector3.Lerp(transform.position, _ObjectFuryRegime.transform.position, Time.deltaTime * 20);
            transform.rotation = Quaternion.Lerp(transform.rotation, _ObjectFuryRegime.transform.rotation, Time.deltaTime * 20);
        }
        else if (_TargetAnimator != null)
        {
            transform.position = Vector3.Lerp(transform.position, _TargetAnimator.position, Time.deltaTime * 5);
            // Aims two units above the root of the target's hierarchy rather than at the camera
            // point itself.
            Quaternion lookRot = Quaternion.LookRotation((_TargetAnimator.root.position + Vector3.up * 2 - transform.position).normalized, Vector3.up);
            transform.rotation = Quaternion.Lerp(transform.rotation, lookRot, Time.deltaTime * 5);
        }
        else if (_LookToTarget != null)
        {
            transform.position = Vector3.Lerp(transform.position, _LookToPos, Time.deltaTime * 5);
            Quaternion lookRot = Quaternion.LookRotation((_LookToTarget.position + Vector3.up * 2 - transform.position).normalized, Vector3.up);
            transform.rotation = Quaternion.Lerp(transform.rotation, lookRot, Time.deltaTime * 2);
        }
        else
        {
            float speed = 2;

            Vector3 lookPos = Player.Instance.transform.position;
            // Aims at the player's position raised by the collider's full height.
            lookPos.y += Player.Instance.collider.bounds.size.y;

            float dist = RoundManager.Instance.CameraDistance + CameraZone.CurCameraDistance;
            Quaternion qX = Quaternion.AngleAxis(CameraZone.CurCameraRotation.x, transform.right);
            Quaternion qY = Quaternion.AngleAxis(CameraZone.CurCameraRotation.y, transform.up);

            // Blends from a direction tilted 15 degrees about the right axis toward the untilted
            // one as dist goes from 0 to 5: dist 0 uses the tilted direction, 2.5 lies halfway,
            // and 5 or more uses the plain one. Both directions are turned by the zone's rotation.
            Vector3 dir = Vector3.Lerp(qX * qY * Quaternion.AngleAxis(-15, transform.right) * _BeginDir, qX * qY * _BeginDir, Mathf.Clamp(dist, 0, 5) / 5.0f);
            // Eases each frame toward lookPos minus dir times the total distance, closing only
            // part of the gap, so the camera lags behind quick moves.
            transform.position = Vector3.Lerp(transform.position, lookPos - dir * (_Distance + AdditionalDistance + dist), Time.deltaTime * speed);
            transform.LookAt(lookPos);

            if ((_Effect & CameraEffect.Quake) != 0)
            {
                if (Time.realtimeSinceStartup < _QuakeEndTime)
                {
                    Vector3 v = UnityEngine.Random.insideUnitSphere;
                    v = Vector3.Scale(v, new Vector3(0.1f, 0.2f, 0.1f) * _QuakePower);
                    // The random offset, larger vertically, is scaled by power and by the
                    // remaining fraction of the quake, so it fades linearly to zero; halfway
                    // through a 2-second quake the shake is half as strong.
                    transform.position += v * (_QuakeEndTime - Time.realtimeSinceStartup) / _QuakeLength;
                }
                else
                {
                    _Effect &= ~CameraEffect.Quake;
                }
            }

            // Sets the rig's yaw to the camera's yaw plus 180 degrees while keeping its other
            // angles.
            Quaternion aq = _CameraAnimObject.transform.rotation;
            Vector3 av = _CameraAnimObject.transform.rotation.eulerAngles;
            av.y = transform.rotation.eulerAngles.y + 180;
            aq.eulerAngles = av;
            _CameraAnimObject.transform.rotation = aq;
        }
    }

    public void BeginQuakeEffect(float length, float power)
    {
        // A call during an active quake is ignored; it neither restarts nor extends the quake.
        if ((_Effect & CameraEffect.Quake) == 0)
        {
            _Effect |= CameraEffect.Quake;
            _QuakePower = power;
            _QuakeLength = length;
            _QuakeEndTime = Time.realtimeSinceStartup + length;
        }
    }

    public void SlowMotion(float amount, float seconds)
    {
        StartCoroutine(SlowMotionProcess(amount, seconds));
    }

    IEnumerator SlowMotionProcess(float amount, float seconds)
    {
        Utils.SetTimeScale(amount);
        // WaitForSeconds counts scaled time, so multiplying by the current time scale makes the
        // slow phase last about seconds of real time while the scale is above zero.
        yield return new WaitForSeconds(seconds * Time.timeScale);
        if (Time.timeScale == 0)
        {
            yield return new WaitForSeconds(0.1f);
        }
        // Restores the round's own time scale rather than 1.
        Utils.SetTimeScale(RoundManager.Instance.GetTimeScale());
    }

    public void AnimateCamera(CameraAnim mode)
    {
        // Ends any running mode first, running its end handler immediately.
        StopAll();
        switch (mode)
        {
            case CameraAnim.Normal:
                _BeginDir = transform.forward;
                _Distance = 10;
                break;
            case CameraAnim.FinishHit:
                _FuryRegime = true;
                _CameraAnimObjectForAnimator.animation.Play("finish");
                // Ends the fury regime once the clip's length has elapsed.
                Invoke("AnimateCameraEnd", _CameraAnimObjectForAnimator.animation["finish"].length);
                break;
            case CameraAnim.Fury:
                _FuryRegime = true;
                _CameraAnimObjectForAnimator.animation.Play("fury_attack");
                Invoke("AnimateCameraEnd", _CameraAnimObjectForAnimator.animation["fury_attack"].length);
                break;
            default:
                break;
        }
    }

    void AnimateCameraEnd()
    {
        _FuryRegime = false;
        _CameraAnimObjectForAnimator.animation.Stop();
    }

    public void LookTo(Transform node, float dist, float duration)
    {
        StopAll();
        _LookToTarget = node;
        // The camera target lies dist units from the point two units above the node, on the line
        // toward the current camera; with the camera 10 units from that point and dist 4, the
        // camera travels 6 units closer.
        _LookToPos = node.position + Vector3.up * 2 - (node.position + Vector3.up * 2 - transform.position).normalized * dist;
        Invoke("LookToEnd", duration);
    }

    void LookToEnd()
    {
        _LookToTarget = null;
    }

    public void AnimateMobile(Mobile target, float duration)
    {
        StopAll();
        _TargetAnimator = target.CameraTransform;
        Invoke("AnimateMobileEnd", duration);
        // The GUI is hidden for the close-up and shown again by AnimateMobileEnd, including when
        // StopAll ends the close-up early.
        GUIGame.Instance.Hide();
        CinemaShow();
    }

    void AnimateMobileEnd()
    {
        _TargetAnimator = null;
        GUIGame.Instance.Show();
        CinemaHide();
    }

    void StopAll()
    {
        // Each pending end is cancelled and run now, so its cleanup, such as showing the GUI
        // again, is not lost.
        if (IsInvoking("AnimateCameraEnd"))
        {
            CancelInvoke("AnimateCameraEnd");
            AnimateCameraEnd();
        }
        if (IsInvoking("LookToEnd"))
        {
            CancelInvoke("LookToEnd");
            LookToEnd();
        }
        if (IsInvoking("AnimateMobileEnd"))
        {
            CancelInvoke("AnimateMobileEnd");
            AnimateMobileEnd();
        }
    }

    /// <summary>
    /// Slides the cinema plane along local z toward toZ at 0.5 units per elapsed second, polling
    /// every 0.01 seconds; MoveTowards lands exactly on toZ, so the exact comparison ends the loop.
    /// </summary>
    IEnumerator CinemaProcess(float toZ, bool disable)
    {
        float time = Time.time;
        do
        {
            yield return new WaitForSeconds(0.01f);

            float newZ = Mathf.MoveTowards(_CinemaPlane.transform.localPosition.z, toZ, (Time.time - time) * 0.5f);
            _CinemaPlane.transform.localPosition = new Vector3(0, 0, newZ);
            time = Time.time;
        }
        while (_CinemaPlane.transform.localPosition.z != toZ);
        if (disable)
        {
            _CinemaPlane.renderer.enabled = false;
        }
    }

    GameObject _CinemaPlane;

    public void CinemaShow()
    {
    }

    public void CinemaHide()
    {
        _CinemaPlane.renderer.enabled = false;
    }

    GameObject _BlackPlane;

    public void HideBlackPlane()
    {
        _BlackPlane.renderer.enabled = false;
    }
}
