/*
 * Trigger volume that, when the local player enters it, publishes its camera distance and rotation
 * offsets through static fields that the default camera follow reads every frame.
 */
using UnityEngine;

public class CameraZone : MonoBehaviour
{
    public float CameraDistance;
    public Vector2 CameraRotation;

    static public float CurCameraDistance = 0;
    static public Vector2 CurCameraRotation = Vector2.zero;

    void Awake()
    {
        collider.isTrigger = true;
    }

    void OnTriggerEnter(Collider other)
    {
        Player player = other.gameObject.GetComponent<Player>();
        if (player == null)
        {
            return;
        }
        // Only the local player's entry counts; the values persist after the player leaves, until
        // another zone is entered or the camera resets them.
        if (player.IsMine)
        {
            CurCameraDistance = CameraDistance;
            CurCameraRotation = CameraRotation;
        }
    }

    void OnDrawGizmos()
    {
        Gizmos.color = Color.blue;
        if (collider is SphereCollider)
        {
            Gizmos.DrawWireSphere(transform.position, (collider as SphereCollider).radius);
        }
        else if (collider != null)
        {
            Gizmos.DrawWireCube(transform.position, collider.bounds.size);
        }
    }
}
