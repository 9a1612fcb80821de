/*
 * Forwards each trigger entry on this collider object to the bound obstacle, together with the
 * configured kind; Bind sets both at runtime, replacing the serialized values.
 */
using UnityEngine;

/// <summary>
/// 当たり判定側オブジェクトから <see cref="Zone3ChaseObstacle"/> へ OnTriggerEnter を転送する。
/// </summary>
public class Zone3ChaseTriggerProxy : MonoBehaviour
{
    public enum Kind
    {
        PlayerPass = 0,
        EnemyHit = 1,
    }

    [SerializeField] private Zone3ChaseObstacle owner;

    [SerializeField] private Kind kind;

    public void Bind(Zone3ChaseObstacle obstacle, Kind triggerKind)
    {
        owner = obstacle;
        kind = triggerKind;
    }

    private void OnTriggerEnter(Collider other)
    {
        // Until an owner is bound, trigger entries are dropped.
        if (owner != null)
        {
            owner.HandleTrigger(kind, other);
        }
    }
}
