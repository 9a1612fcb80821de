/*
 * Chases the player at run speed while they are visible and drops back to walk speed when they are
 * not. Update decides visibility and speed. LateUpdate then steers AIPath to the player each
 * frame, but only while chasing; otherwise the old destination is kept.
 */
using UnityEngine;
using Pathfinding;

public class EnemySimpleAI : MonoBehaviour
{
    [Header("References")]
    public Transform player;
    public AIPath aiPath;
    public Animator animator;
    public LayerMask obstacleMask;

    [Header("View")]
    public float viewDistance = 10f;
    public float viewAngle = 60f;

    [Header("Speed")]
    public float walkSpeed = 1.5f;
    public float runSpeed = 4f;

    bool isChasing = false;

    /// <summary>
    /// Reset runs when the component is added or reset in the editor, filling the references from
    /// this object and its children.
    /// </summary>
    void Reset()
    {
        aiPath = GetComponent<AIPath>();
        animator = GetComponentInChildren<Animator>();
    }

    void Update()
    {
        if (CanSeePlayer())
        {
            StartChase();
        }
        else
        {
            StopChase();
        }

        // Animator（ある場合）
        if (animator != null)
        {
            animator.SetFloat("Speed", aiPath.velocity.magnitude);
        }
    }

    void LateUpdate()
    {
        if (isChasing)
        {
            aiPath.destination = player.position;
        }
    }

    bool CanSeePlayer()
    {
        Vector3 eyePos = transform.position + Vector3.up * 1.5f;
        Vector3 dirToPlayer = player.position - eyePos;

        // 距離
        if (dirToPlayer.magnitude > viewDistance)
            return false;

        // 視野角
        float angle = Vector3.Angle(transform.forward, dirToPlayer);
        // viewAngle is the full cone, so the default 60 allows 30° on either side of forward.
        if (angle > viewAngle * 0.5f)
            return false;

        // 遮蔽物
        // The ray ends at the player, so a wall behind them does not hide them.
        if (Physics.Raycast(eyePos, dirToPlayer.normalized,
                             out RaycastHit hit, dirToPlayer.magnitude, obstacleMask))
        {
            if (hit.transform != player)
                return false;
        }

        return true;
    }

    void StartChase()
    {
        // Speed is changed only on a state transition, not every frame.
        if (isChasing) return;

        isChasing = true;
        aiPath.maxSpeed = runSpeed;
    }

    void StopChase()
    {
        if (!isChasing) return;

        isChasing = false;
        aiPath.maxSpeed = walkSpeed;
    }
}
