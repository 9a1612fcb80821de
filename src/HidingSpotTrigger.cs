/*
 * Turns a trigger volume into a hiding place. When the player enters, it optionally sets an
 * objective, records the spot in PlayerHidingTracker and notifies the enemy chase logic with the
 * spot, the target enemy and this trigger's entrance and search points. Leaving clears the tracker
 * and reports the exit. The HidingSpot used is the assigned one, else one on this object or a
 * parent, else one added at runtime.
 */
using UnityEngine;

public class HidingSpotTrigger : MonoBehaviour
{
    [SerializeField] private EnemyEventChase targetEnemy;

    [Header("Hiding Spot Points (Optional)")]
    [Tooltip("設定時、この隠れ場所専用の入口を敵へ渡す。未設定なら既存の引数なし呼び出し（Zone1互換）")]
    [SerializeField] private Transform entrancePoint;
    [Tooltip("この隠れ場所周辺の捜索点。Entrance Point 設定時のみ使用")]
    [SerializeField] private Transform[] searchPoints;

    [Header("Hiding Spot (Optional)")]
    [Tooltip("未設定なら実行時にこのオブジェクトへ HidingSpot を補う。")]
    [SerializeField] private HidingSpot hidingSpot;

    [Header("Objective (Optional)")]
    [SerializeField] private string objectiveOnEnter = "";

    private void Awake()
    {
        hidingSpot = ResolveHidingSpot();
    }

    private HidingSpot ResolveHidingSpot()
    {
        if (hidingSpot != null)
        {
            // Configure runs on every resolve, not just once, so the Inspector entrance and points
            // are reapplied on each enter and exit.
            hidingSpot.Configure(entrancePoint, searchPoints);
            return hidingSpot;
        }

        hidingSpot = GetComponent<HidingSpot>();
        if (hidingSpot == null)
        {
            hidingSpot = GetComponentInParent<HidingSpot>();
        }

        if (hidingSpot == null)
        {
            hidingSpot = gameObject.AddComponent<HidingSpot>();
        }

        hidingSpot.Configure(entrancePoint, searchPoints);
        return hidingSpot;
    }

    private void OnTriggerEnter(Collider other)
    {
        // 反応すべき相手が「きちんと見えているか」のデバッグ
        Debug.Log($"🚪 [HidingSpotTrigger] 何かが接触しました: オブジェクト名={other.name}, Tag={other.tag}");

        // プレイヤーが衝突 （Playerタグを使う場合）
        if (other.CompareTag("Player"))
        {
            Debug.Log("👤 [HidingSpotTrigger] プレイヤーの接触を検知しました！敵に命令を送ります。");

            if (!string.IsNullOrEmpty(objectiveOnEnter) && ObjectiveManager.Instance != null)
            {
                ObjectiveManager.Instance.SetObjective("UI", "OBJECTIVE_HIDE_CRAWL", objectiveOnEnter);
            }

            // Resolving again means a destroyed spot is replaced by a fresh lookup or a newly
            // added component.
            HidingSpot spot = ResolveHidingSpot();
            PlayerHidingTracker.Enter(spot, other.transform);

            EnemyEventChase.NotifyPlayerEnteredHidingSpot(
                spot,
                targetEnemy,
                entrancePoint,
                searchPoints
            );
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if (!other.CompareTag("Player")) return;

        HidingSpot spot = ResolveHidingSpot();
        PlayerHidingTracker.Exit(spot);
        EnemyEventChase.NotifyPlayerExitedHidingSpot(spot);
    }
}
