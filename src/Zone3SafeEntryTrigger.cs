/*
 * When the player enters the Zone3 entrance trigger, sends the Zone2 chase enemy, or every active
 * chaser, back to patrol. It then sets the next objective and returns the BGM to normal. With
 * oneShot on it fires once and then disables its collider and itself; with it off it repeats on
 * every entry.
 */
using UnityEngine;

/// <summary>
/// Zone3入口でZone2の追跡を終了させる。
/// 追跡解除後はBGMを通常に戻し、Objectiveを差し替える。
/// </summary>
[RequireComponent(typeof(Collider))]
public class Zone3SafeEntryTrigger : MonoBehaviour
{
    [Header("Zone2 Chase End")]
    [Tooltip("未設定ならシーン内の全 EnemyEventChase に StartReturnToPatrol")]
    [SerializeField] private EnemyEventChase zone2Enemy;

    [Header("Objective")]
    [SerializeField] private ObjectiveManager objectiveManager;
    [SerializeField] private string nextObjective = "奥の広い部屋を調べろ";

    [Header("Options")]
    [SerializeField] private bool oneShot = true;

    private bool triggered;
    private Collider triggerCol;

    private void Awake()
    {
        triggerCol = GetComponent<Collider>();
        if (triggerCol != null)
            triggerCol.isTrigger = true;

        if (objectiveManager == null)
            objectiveManager = ObjectiveManager.Instance;
    }

    private void OnTriggerEnter(Collider other)
    {
        if (triggered)
            return;
        if (!other.CompareTag("Player"))
            return;

        // Only kept with oneShot on, which also disables the collider and the component; with it
        // off every entry fires.
        triggered = oneShot;

        EndZone2Chase();

        // The objective is skipped when the text is empty, but the BGM change below still happens.
        if (!string.IsNullOrEmpty(nextObjective))
        {
            if (objectiveManager == null)
                objectiveManager = ObjectiveManager.Instance;
            if (objectiveManager != null)
                objectiveManager.SetObjective("UI", "OBJECTIVE_INVESTIGATE_HALL", nextObjective);
        }

        // BGMを Chase から Normal へ戻す
        if (BGMManager.Instance != null)
            BGMManager.Instance.PlayNormalBGM();

        if (oneShot)
        {
            if (triggerCol != null)
                triggerCol.enabled = false;
            enabled = false;
        }
    }

    private void EndZone2Chase()
    {
        // An assigned enemy is the only one reset, and the scene-wide search is skipped.
        if (zone2Enemy != null)
        {
            zone2Enemy.StartReturnToPatrol();
            return;
        }

        // FindObjectsOfType returns only active objects, so inactive enemies are not sent back to
        // patrol.
        EnemyEventChase[] all = FindObjectsOfType<EnemyEventChase>();
        for (int i = 0; i < all.Length; i++)
        {
            if (all[i] != null)
                all[i].StartReturnToPatrol();
        }
    }
}
