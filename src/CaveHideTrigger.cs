/*
 * Runs a scripted hide sequence when the player enters this trigger. It plays an optional sound,
 * then, after configurable pauses, hides the fixed event enemy, opens the linked door and
 * activates the patrolling enemy. OnTriggerEnter checks the Player tag and a one-time flag, then
 * hands every step to a coroutine that runs them in order. A missing reference only logs a warning
 * and skips its step, so the later steps still run.
 */
using UnityEngine;

public class CaveHideTrigger : MonoBehaviour
{
    [Header("Enemy Switch (敵の切り替え)")]
    [SerializeField] private GameObject eventEnemy;          // 洞窟側の固定イベント敵
    [SerializeField] private GameObject normalPatrolEnemy;   // 扉開閉後に出す通常徘徊敵

    [Header("Timing (演出の待機時間)")]
    [Tooltip("洞窟に隠れてから演出開始までの待機時間")]
    [SerializeField] private float delayBeforeSequence = 0.4f;

    [Tooltip("イベント敵を消してから扉を開けるまでの待機時間")]
    [SerializeField] private float delayBeforeDoorOpen = 0.3f;

    [Tooltip("扉を開けてから通常敵を出すまでの待機時間")]
    [SerializeField] private float delayBeforeNormalEnemySpawn = 0.5f;

    [Header("Door (自動扉)")]
    [SerializeField] private AutoOpenDoor autoOpenDoor;

    [Header("Optional Effects (音響など)")]
    [SerializeField] private AudioSource audioSource;
    [SerializeField] private AudioClip hideSuccessSE;

    [Header("Options (設定)")]
    [Tooltip("1回発動したらこのトリガー自体を無効化する")]
    [SerializeField] private bool disableAfterTriggered = true;

    /// <summary>
    /// Set on the first player entry and never cleared, so the sequence runs at most once per
    /// component lifetime even when disableAfterTriggered is off.
    /// </summary>
    private bool hasTriggered = false;

    private void OnTriggerEnter(Collider other)
    {
        if (hasTriggered) return;
        if (!other.CompareTag("Player")) return;

        // Set before the coroutine starts, so entries during its waits return early instead of
        // starting a second sequence.
        hasTriggered = true;
        StartCoroutine(HideSequenceRoutine());
    }

    /// <summary>
    /// With the default delays, the enemy is hidden at 0.4s, the door opens at 0.7s and the patrol
    /// enemy appears at 1.2s after entry.
    /// </summary>
    private System.Collections.IEnumerator HideSequenceRoutine()
    {
        Debug.Log("👤 洞窟に隠れた。演出シーケンス開始");

        // 任意で「隠れた音」
        if (audioSource != null && hideSuccessSE != null)
        {
            audioSource.PlayOneShot(hideSuccessSE);
        }

        // ① 隠れて少し間を置く
        if (delayBeforeSequence > 0f)
        {
            yield return new WaitForSeconds(delayBeforeSequence);
        }

        // ② イベント敵を消す
        if (eventEnemy != null)
        {
            eventEnemy.SetActive(false);
            Debug.Log("👻 イベント敵を消去");
        }
        else
        {
            Debug.LogWarning("⚠ eventEnemy が未設定です");
        }

        // ③ 少し待ってから扉を開ける
        if (delayBeforeDoorOpen > 0f)
        {
            yield return new WaitForSeconds(delayBeforeDoorOpen);
        }

        if (autoOpenDoor != null)
        {
            autoOpenDoor.OpenDoor();
            Debug.Log("🚪 自動扉をオープン");
        }
        else
        {
            Debug.LogWarning("⚠ autoOpenDoor が未設定です");
        }

        // ④ 扉が開いてからさらに待って通常敵を出す
        if (delayBeforeNormalEnemySpawn > 0f)
        {
            yield return new WaitForSeconds(delayBeforeNormalEnemySpawn);
        }

        if (normalPatrolEnemy != null)
        {
            normalPatrolEnemy.SetActive(true);
            Debug.Log("🚶 通常徘徊敵を出現");
        }
        else
        {
            Debug.LogWarning("⚠ normalPatrolEnemy が未設定です");
        }

        // ⑤ 一度きりならこのトリガーを無効化
        if (disableAfterTriggered)
        {
            // Deactivation comes last because deactivating the GameObject stops coroutines running
            // on it, and doing it earlier would cut the sequence short.
            gameObject.SetActive(false);
        }
    }
}
