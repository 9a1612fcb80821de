using UnityEngine;
using Pathfinding;

public class EnemyChaseSimple : MonoBehaviour
{
    public Transform target;
    public float stopDistance = 1.2f;

    AIPath ai;

    void Awake()
    {
        ai = GetComponent<AIPath>();
    }

    void Update()
    {
        if (target == null) return;

        Vector3 dir = target.position - transform.position;

        // ★ すでに近い → 移動命令そのものを止める
        if (dir.sqrMagnitude < stopDistance * stopDistance)
        {
            // The goal becomes where it stands, so it stops instead of walking on to the old one.
            ai.destination = transform.position;
            return;
        }

        // The goal stops stopDistance short of the target on the line from the enemy; at 5 m with
        // 1.2 it is 3.8 m ahead.
        Vector3 standOffset = dir.normalized * stopDistance;
        ai.destination = target.position - standOffset;
    }
}
