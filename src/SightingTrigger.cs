/*
 * When a Player-tagged collider enters this zone, calls BeginScriptedSighting on the assigned
 * enemy, waits chaseDelay seconds, then calls StartForcedChase. The triggered flag blocks new
 * entries while that coroutine runs. With oneShot set, the collider and this component are
 * disabled afterwards.
 */
using UnityEngine;

/// <summary>
/// 指定範囲にプレイヤーが侵入したら、敵を一度だけ振り向かせ、待ち時間の後に追跡を開始させるトリガー。
/// </summary>
[RequireComponent(typeof(Collider))]
public class SightingTrigger : MonoBehaviour
{
    [Header("Enemy")]
    [SerializeField] private EnemyEventChase targetEnemy;

    [Header("Timing")]
    [Tooltip("振り向いてから追跡開始までの待ち時間（秒）")]
    [SerializeField] private float chaseDelay = 3f;

    [Header("Options")]
    [SerializeField] private bool oneShot = true;

    private bool triggered;
    private Collider triggerCol;

    private void Awake()
    {
        triggerCol = GetComponent<Collider>();
        // Awake forces the collider into trigger mode so that OnTriggerEnter is raised instead of
        // a physical collision.
        if (triggerCol != null)
            triggerCol.isTrigger = true;
    }

    private void OnTriggerEnter(Collider other)
    {
        if (triggered) return;
        if (!other.CompareTag("Player")) return;
        if (targetEnemy == null)
        {
            Debug.LogWarning("[SightingTrigger] Target Enemy が未設定です", this);
            return;
        }

        // This is set before the coroutine starts, so entries during the delay are ignored.
        triggered = true;
        StartCoroutine(SightingSequence());
    }

    private System.Collections.IEnumerator SightingSequence()
    {
        targetEnemy.BeginScriptedSighting();

        // A zero or negative delay skips the wait, so the chase starts in the same frame as the
        // sighting.
        if (chaseDelay > 0f)
            yield return new WaitForSeconds(chaseDelay);

        targetEnemy.StartForcedChase();

        // With oneShot off, the zone is armed again once the sequence is over.
        if (oneShot)
        {
            if (triggerCol != null)
                triggerCol.enabled = false;
            enabled = false;
        }
        else
        {
            triggered = false;
        }
    }
}
