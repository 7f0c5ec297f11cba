/*
 * Keeps an object facing along the main camera's view, and shows it only while its spawn point
 * lies within roughly the player-to-camera distance of the player.
 */
using UnityEngine;

public class Billboard : MonoBehaviour
{
    Vector3 _CachedPosition = Vector3.zero;

    void Start()
    {
        _CachedPosition = transform.position;
    }

    void Update()
    {
        Vector3 playerPosition = Player.Instance.transform.position;
        float dist = Vector3.Distance(playerPosition, CameraControl.Instance.transform.position) + 1.0f;
        // The object reappears inside this range but hides only beyond two more units, so it does
        // not flicker at the edge; both checks use the position cached in Start.
        if (!renderer.enabled)
        {
            if (Vector3.Distance(_CachedPosition, playerPosition) < dist)
            {
                renderer.enabled = true;
            }
        }
        if (renderer.enabled && renderer.isVisible)
        {
            if (Vector3.Distance(_CachedPosition, playerPosition) < dist + 2)
            {
                Quaternion rotation = Camera.main.transform.rotation;
                transform.LookAt(transform.position + rotation * Vector3.back, rotation * Vector3.up);
            }
            else
            {
                renderer.enabled = false;
            }
        }
    }
}
