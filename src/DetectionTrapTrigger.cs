/*
 * Sounds an alarm at this trigger and forces an enemy into a chase when the player enters. Awake
 * forces the collider to be a trigger. The enemy comes from the serialized field, or is searched
 * for under the scene object named "Zone2_AltarPuzzle".
 */
using UnityEngine;

[RequireComponent(typeof(Collider))]
public class DetectionTrapTrigger : MonoBehaviour
{
    [Header("Enemy")]
    [SerializeField] private EnemyEventChase targetEnemy;

    [Header("Audio")]
    [SerializeField] private AudioClip alarmSE;
    [SerializeField] private float alarmVolume = 1f;

    [Header("Options")]
    [SerializeField] private bool oneShot = true;

    private bool consumed;
    private Collider triggerCol;

    private void Awake()
    {
        triggerCol = GetComponent<Collider>();
        if (triggerCol != null)
        {
            triggerCol.isTrigger = true;
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        // With oneShot off, consumed is never set, so every entry replays the alarm and the chase
        // call.
        if (consumed) return;
        if (!other.CompareTag("Player")) return;

        if (alarmSE != null)
        {
            // PlayClipAtPoint needs no AudioSource component; it plays the clip at the trigger's
            // world position.
            AudioSource.PlayClipAtPoint(alarmSE, transform.position, alarmVolume);
        }

        EnemyEventChase target = ResolveEnemy();
        if (target != null)
        {
            target.StartForcedChase();
        }

        if (oneShot)
        {
            consumed = true;

            if (triggerCol != null)
            {
                triggerCol.enabled = false;
            }
        }
    }

    /// <summary>
    /// Resolution runs on every entry and the result is not cached, so a field left empty repeats
    /// the scene search each time.
    /// </summary>
    private EnemyEventChase ResolveEnemy()
    {
        if (targetEnemy != null)
        {
            return targetEnemy;
        }

        GameObject enemyRoot = GameObject.Find("Zone2_AltarPuzzle");
        if (enemyRoot != null)
        {
            // Passing true also finds enemies on inactive children.
            EnemyEventChase found = enemyRoot.GetComponentInChildren<EnemyEventChase>(true);
            if (found != null)
            {
                return found;
            }
        }

        return null;
    }
}
