/*
 * Switches an AIPath agent between standing still and dashing toward the player, using distance
 * alone. It starts chasing within searchRadius and gives up only beyond 1.5 × searchRadius.
 */
using UnityEngine;
using Pathfinding;

public class EnemySearchChaseSimple : MonoBehaviour
{
    public Transform player;
    public float searchRadius = 10f;

    public float dashSpeed = 5f;
    public float walkSpeed = 1.5f;

    AIPath aiPath;
    Animator animator;

    enum State { Search, Chase }
    /// <summary>
    /// Defaults to Search, the first enum value.
    /// </summary>
    State currentState;

    void Start()
    {
        aiPath = GetComponent<AIPath>();
        animator = GetComponentInChildren<Animator>();

        // 最初は歩行速度・移動停止
        aiPath.maxSpeed = walkSpeed;
        aiPath.canMove = false;
    }

    void Update()
    {
        float distance = Vector3.Distance(transform.position, player.position);

        switch (currentState)
        {
            case State.Search:
                SearchUpdate(distance);
                break;

            case State.Chase:
                ChaseUpdate(distance);
                break;
        }
    }

    void SearchUpdate(float distance)
    {
        // 検知範囲外では移動しない
        aiPath.canMove = false;

        // Movement is cleared on every Search frame and restored only on the switch to Chase.
        if (distance <= searchRadius)
        {
            currentState = State.Chase;
            aiPath.canMove = true;
            aiPath.maxSpeed = dashSpeed;
        }
    }

    void ChaseUpdate(float distance)
    {
        aiPath.destination = player.position;

        // 見失ったら停止
        if (distance > searchRadius * 1.5f)
        {
            // With searchRadius 10, the enemy starts chasing at 10 or less but keeps chasing until
            // the player is past 15, so it does not flicker near a single edge.
            currentState = State.Search;
            aiPath.canMove = false;
            aiPath.maxSpeed = walkSpeed;
        }
    }
}
