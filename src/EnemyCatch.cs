/*
 * Starts the catch sequence when the player touches this object, through either a trigger or a
 * solid collision.
 */
using UnityEngine;

public class EnemyCatch : MonoBehaviour
{
    [Header("References")]
    [SerializeField] private EnemyCatchSequenceController sequence;
    [SerializeField] private PlayerStateController playerState;

    private void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag("Player"))
        {
            TryCatch();
        }
    }

    private void OnCollisionEnter(Collision collision)
    {
        if (collision.gameObject.CompareTag("Player"))
        {
            TryCatch();
        }
    }

    public void TryCatch()
    {
        if (sequence == null) return;
        // A player already marked as captured is skipped, so repeated contacts do not restart the
        // sequence.
        if (playerState != null && playerState.IsCaptured) return;

        sequence.StartCatchSequence();
    }

    public void ResetCatch()
    {
    }
}
