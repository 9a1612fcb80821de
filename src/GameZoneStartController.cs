/*
 * At scene start, takes the requested zone from GameProgress and moves the player to that zone's
 * start transform. The zone is logged first, then an unassigned player or start point logs an
 * error and leaves the player where it is.
 */
using UnityEngine;

public class GameZoneStartController : MonoBehaviour
{
    [SerializeField] Transform player;

    [SerializeField] Transform zone1Start;
    [SerializeField] Transform zone2Start;
    [SerializeField] Transform zone3Start;

    void Start()
    {
        int zone = GameProgress.ConsumeRequestedStartZone();

        Debug.Log("[GameProgress] Starting Zone " + zone);

        Transform startPoint = GetStartPoint(zone);

        if (player == null)
        {
            Debug.LogError("[GameProgress] Player が未設定です", this);
            return;
        }

        if (startPoint == null)
        {
            Debug.LogError("[GameProgress] Zone " + zone + " の開始地点が未設定です", this);
            return;
        }

        MovePlayerTo(startPoint);
    }

    Transform GetStartPoint(int zone)
    {
        switch (zone)
        {
            case 2:
                return zone2Start;

            case 3:
                return zone3Start;

            // Any zone other than 2 or 3, such as 0, 1 or 4, falls back to zone1Start.
            default:
                return zone1Start;
        }
    }

    void MovePlayerTo(Transform start)
    {
        CharacterController controller =
            player.GetComponent<CharacterController>();

        Rigidbody rb =
            player.GetComponent<Rigidbody>();

        // An enabled CharacterController can overwrite a position set directly on the transform,
        // so it is switched off for the move and back on afterwards.
        if (controller != null)
            controller.enabled = false;

        player.SetPositionAndRotation(
            start.position,
            start.rotation
        );

        if (rb != null)
        {
            // Clearing both velocities stops the body from carrying its old momentum into the new
            // position.
            rb.velocity = Vector3.zero;
            rb.angularVelocity = Vector3.zero;
        }

        if (controller != null)
            controller.enabled = true;
    }
}
