/*
 * When the player first enters the trigger, runs a timed ambush coroutine. It activates the return
 * block, plays a noise, then activates, warps and forces the chase enemy, starts its chase ramp,
 * and sets the escape objective after a delay. The enemy comes from the Inspector or from a
 * name-based scene search. If none is found, only the chase BGM is started. The triggered flag
 * keeps the sequence from overlapping, and oneShot decides whether it can run again.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// Zone3 奥の部屋トリガーで EnemyEventChase を強制開始する。
/// 帰路封鎖 → 音 → 敵出現 → 追跡開始 → Objective 更新。
/// Collider を Is Trigger で配置するだけで動く。
/// </summary>
[RequireComponent(typeof(Collider))]
public class Zone3FinalChaseTrigger : MonoBehaviour
{
    [Header("Enemy")]
    [SerializeField] private EnemyEventChase finalChaseEnemy;
    [SerializeField] private Transform spawnPoint;
    [SerializeField] private Zone3ChaseRampController chaseRamp;
    [SerializeField] private bool activateEnemyIfInactive = true;

    [Header("Return Block")]
    [SerializeField] private GameObject returnBlock;

    [Header("Audio")]
    [SerializeField] private AudioClip noiseSE;
    [SerializeField] private Transform noiseSource;
    [SerializeField] private float noiseVolume = 1f;

    [Header("Timing")]
    [SerializeField] private float delayAfterBlock = 0.2f;
    [SerializeField] private float delayBeforeChase = 0.35f;
    [SerializeField] private string chaseObjective = "逃げ切れ！";

    [Header("Options")]
    [SerializeField] private bool oneShot = true;

    [Header("Objective")]
    [SerializeField] private ObjectiveManager objectiveManager;

    private bool triggered;
    private Collider triggerCol;

    private void Awake()
    {
        triggerCol = GetComponent<Collider>();
        if (triggerCol != null)
            triggerCol.isTrigger = true;

        // Hidden at startup so the return block appears only once the sequence begins.
        if (returnBlock != null)
            returnBlock.SetActive(false);

        if (objectiveManager == null)
            objectiveManager = ObjectiveManager.Instance;
    }

    private void OnTriggerEnter(Collider other)
    {
        if (triggered)
            return;
        if (!other.CompareTag("Player"))
            return;

        // This is set before the coroutine starts and cleared only at its end with oneShot off, so
        // the sequence never runs twice at once, even while its waits are pending.
        triggered = true;
        StartCoroutine(AmbushSequence());
    }

    private IEnumerator AmbushSequence()
    {
        // ── 帰路封鎖 ──
        if (returnBlock != null)
            returnBlock.SetActive(true);

        if (delayAfterBlock > 0f)
            yield return new WaitForSeconds(delayAfterBlock);

        // ── 音（ゴォン）──
        if (noiseSE != null)
        {
            // The sound position falls back in order: the noise source, then the spawn point, then
            // this trigger's own position.
            Vector3 src = noiseSource != null ? noiseSource.position
                        : spawnPoint != null ? spawnPoint.position
                        : transform.position;
            AudioSource.PlayClipAtPoint(noiseSE, src, noiseVolume);
        }

        // ── 敵ワープ + 強制追跡 ──
        EnemyEventChase enemy = ResolveEnemy();
        if (enemy != null)
        {
            // Activation happens before the warp and the chase calls, so a disabled enemy placed
            // in the scene can still be used.
            if (activateEnemyIfInactive && !enemy.gameObject.activeInHierarchy)
                enemy.gameObject.SetActive(true);

            if (spawnPoint != null)
                enemy.ForceWarp(spawnPoint.position);

            // ワープ後 2 フレーム待機
            yield return null;
            yield return null;

            enemy.StartForcedChase();

            // A ramp set in the Inspector takes priority; otherwise the enemy's own component is
            // used, and if neither exists the chase runs without one.
            Zone3ChaseRampController ramp = chaseRamp;
            if (ramp == null)
                ramp = enemy.GetComponent<Zone3ChaseRampController>();
            if (ramp != null)
                ramp.BeginZone3Chase();
        }
        else
        {
            // Only this branch switches the BGM, so when an enemy is found any music change is
            // left to the enemy's own chase logic.
            Debug.LogWarning("[Zone3FinalChaseTrigger] finalChaseEnemy が見つかりません。Inspector で割り当ててください。", this);
            // 敵なしでも BGM だけ切り替え
            if (BGMManager.Instance != null)
                BGMManager.Instance.PlayChaseBGM();
        }

        // This delay sits between the chase start and the objective update, so the new objective
        // appears shortly after the enemy starts moving.
        if (delayBeforeChase > 0f)
            yield return new WaitForSeconds(delayBeforeChase);

        if (!string.IsNullOrEmpty(chaseObjective))
        {
            if (objectiveManager == null)
                objectiveManager = ObjectiveManager.Instance;
            if (objectiveManager != null)
                objectiveManager.SetObjective("UI", "OBJECTIVE_DONT_GET_CAUGHT", chaseObjective);
        }

        // With oneShot on, the collider is turned off so no further trigger events reach this
        // component, and the flag stays set.
        if (oneShot)
        {
            if (triggerCol != null)
                triggerCol.enabled = false;
            enabled = false;
        }
        else
        {
            // Re-arms the trigger only after the whole sequence has finished, so a re-entry during
            // the waits is ignored.
            triggered = false;
        }
    }

    /// <summary>finalChaseEnemy 未設定時はシーン内から推定で探す</summary>
    private EnemyEventChase ResolveEnemy()
    {
        if (finalChaseEnemy != null)
            return finalChaseEnemy;

        // 非アクティブでも検索できるよう Resources.FindObjectsOfTypeAll を優先
        EnemyEventChase[] all = Resources.FindObjectsOfTypeAll<EnemyEventChase>();
        foreach (EnemyEventChase c in all)
        {
            if (c == null) continue;
            if (c.gameObject.scene.name == null) continue; // プレハブ除外
            if (!c.gameObject.scene.IsValid()) continue;
            // The first scene object whose name contains "Zone3" or "Final" is returned.
            if (c.name.Contains("Zone3") || c.name.Contains("Final"))
                return c;
        }

        // FindObjectOfType finds only active objects, so an inactive enemy with a name that does
        // not match is missed here and null can be returned.
        return FindObjectOfType<EnemyEventChase>();
    }
}
