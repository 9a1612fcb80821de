/*
 * Sets the chase enemy's speed each frame while a Zone3 chase is active. Speed ramps linearly from
 * startSpeed to endSpeed over rampDuration seconds of chase time, is adjusted for distance to the
 * player, and is pushed to the enemy with SetExternalChaseSpeed. BeginZone3Chase starts the clock.
 * Update ends the chase on its own once the enemy stops chasing, unless an obstacle delay is in
 * progress. Obstacles bracket their break with BeginObstacleDelay and EndObstacleDelay, and the
 * clock stops advancing while the enemy's AI is frozen.
 */
using UnityEngine;
using UnityEngine.AI;

/// <summary>
/// Zone3 チェイス難度をランプ制御する。
/// <see cref="EnemyEventChase.SetExternalChaseSpeed"/> 経由で
/// チェイス時の速度を注入する方式。
///   - チェイス中に速度ランプを進める
///   - プレイヤーまでの距離で近接補正と遠隔補正
///   - チェイス終了で外部速度を解除
///   - チェイス外で終了を呼んでも外部速度を解除
///   - 障害物遅延中（Obstacle Delay）はチェイス移動を一時停止
/// </summary>
public class Zone3ChaseRampController : MonoBehaviour
{
    [Header("Speed Ramp")]
    [SerializeField] private float startSpeed = 3.5f;
    [SerializeField] private float endSpeed = 5.8f;
    [SerializeField] private float rampDuration = 40f;

    [Header("Distance Compensation")]
    [SerializeField] private float nearDistance = 3f;
    [SerializeField] private float farDistance = 12f;
    [SerializeField] private float nearSpeedMultiplier = 0.85f;
    [SerializeField] private float farSpeedBonus = 0.4f;

    [Header("References")]
    [SerializeField] private EnemyEventChase enemy;
    [SerializeField] private Transform player;
    [SerializeField] private NavMeshAgent agent;

    [Header("Debug")]
    [SerializeField] private bool debugLogs = false;
    [SerializeField] private float debugSpeedLogInterval = 2f;

    private bool chaseActive;
    private float elapsedTime;
    private float lastLoggedSpeed = -1f;
    private bool obstacleDelayActive;
    private float debugLogTimer;

    public EnemyEventChase Enemy => enemy;
    public bool IsChaseActive => chaseActive;
    public bool IsObstacleDelayActive => obstacleDelayActive;
    public float ElapsedTime => elapsedTime;

    private void Awake()
    {
        ResolveRefs();
    }

    /// <summary>
    /// When the AI is frozen, this returns before elapsedTime grows, so the ramp pauses too.
    /// Because the end check skips obstacle delays, the chase survives a delay even if the enemy
    /// does not report chasing then.
    /// </summary>
    private void Update()
    {
        if (!chaseActive)
        {
            return;
        }

        if (enemy != null && enemy.IsAiFrozen)
        {
            return;
        }

        elapsedTime += Time.deltaTime;
        ApplyCurrentSpeed();
        TryDebugSpeedLog();

        if (!obstacleDelayActive && enemy != null && !enemy.IsChasing)
        {
            EndZone3Chase();
        }
    }

    public void BeginZone3Chase()
    {
        // References are resolved before the active check. A repeated call during a chase does not
        // reset the clock.
        ResolveRefs();

        if (chaseActive)
        {
            return;
        }

        chaseActive = true;
        elapsedTime = 0f;
        obstacleDelayActive = false;
        lastLoggedSpeed = -1f;
        debugLogTimer = 0f;

        if (enemy != null)
        {
            enemy.SetChaseLocomotionPaused(false);
        }

        ApplyCurrentSpeed();

        if (debugLogs)
        {
            Debug.Log("[Zone3Chase] Chase Started", this);
        }
    }

    public void EndZone3Chase()
    {
        // Outside a chase and outside a delay, the call still clears the injected speed and
        // unpauses locomotion on the enemy.
        if (!chaseActive && !obstacleDelayActive)
        {
            if (enemy != null)
            {
                enemy.ClearExternalChaseSpeed();
                enemy.SetChaseLocomotionPaused(false);
            }
            return;
        }

        chaseActive = false;
        // Clearing the delay here means a later EndObstacleDelay from an obstacle does nothing.
        obstacleDelayActive = false;
        elapsedTime = 0f;

        if (enemy != null)
        {
            enemy.ClearExternalChaseSpeed();
            enemy.SetChaseLocomotionPaused(false);
        }
    }

    /// <summary>
    /// 障害物の待機中に呼び、チェイス移動を一時停止する。
    /// チェイス状態自体は維持する（時計も継続）。
    /// </summary>
    public void BeginObstacleDelay(float seconds)
    {
        // An obstacle hit before the chase begins starts it here, with the clock at zero. seconds
        // is used only in the log.
        if (!chaseActive)
        {
            BeginZone3Chase();
        }

        obstacleDelayActive = true;
        if (enemy != null)
        {
            enemy.SetChaseLocomotionPaused(true);
        }

        ApplyCurrentSpeed();

        if (debugLogs)
        {
            Debug.Log($"[Zone3Chase] Obstacle delay {seconds:F2}s (elapsed {elapsedTime:F2}s)", this);
        }
    }

    public void EndObstacleDelay()
    {
        // Ignored when no delay is active, for example after EndZone3Chase has already cleared it.
        if (!obstacleDelayActive)
        {
            return;
        }

        obstacleDelayActive = false;
        if (enemy != null)
        {
            enemy.SetChaseLocomotionPaused(false);
        }
        ApplyCurrentSpeed();
    }

    public float GetCurrentChaseSpeed()
    {
        // The 0.01 floor avoids dividing by zero when rampDuration is 0 or negative, which gives
        // endSpeed at once.
        float duration = Mathf.Max(0.01f, rampDuration);
        float t = Mathf.Clamp01(elapsedTime / duration);
        float runSpeed = Mathf.Lerp(startSpeed, endSpeed, t);

        Transform playerRef = ResolvePlayer();
        // Without an enemy, distance is measured from this controller's own transform.
        Transform enemyRef = enemy != null ? enemy.transform : transform;

        if (playerRef == null)
        {
            return runSpeed;
        }

        float dist = Vector3.Distance(enemyRef.position, playerRef.position);
        if (dist <= nearDistance)
        {
            return runSpeed * nearSpeedMultiplier;
        }

        if (dist >= farDistance)
        {
            return runSpeed + farSpeedBonus;
        }

        return runSpeed;
    }

    public float GetCurrentDistance()
    {
        Transform playerRef = ResolvePlayer();
        Transform enemyRef = enemy != null ? enemy.transform : transform;
        // Returns 0 when no player can be found.
        if (playerRef == null || enemyRef == null)
        {
            return 0f;
        }
        return Vector3.Distance(enemyRef.position, playerRef.position);
    }

    private void ApplyCurrentSpeed()
    {
        if (enemy == null)
        {
            return;
        }

        float speed = GetCurrentChaseSpeed();
        enemy.SetExternalChaseSpeed(speed);
    }

    private void TryDebugSpeedLog()
    {
        if (!debugLogs)
        {
            return;
        }

        debugLogTimer += Time.deltaTime;
        float current = GetCurrentChaseSpeed();
        // A line is logged when the interval (at least 0.5 s) has passed or the speed has moved by
        // 0.25 or more since the last log. The -1 start value makes the first call log at once.
        bool timerHit = debugLogTimer >= Mathf.Max(0.5f, debugSpeedLogInterval);
        bool valueChanged = lastLoggedSpeed < 0f
            || Mathf.Abs(current - lastLoggedSpeed) >= 0.25f;

        if (!timerHit && !valueChanged)
        {
            return;
        }

        debugLogTimer = 0f;
        lastLoggedSpeed = current;

        Debug.Log($"[Zone3Chase] Speed = {current:F2} / Distance = {GetCurrentDistance():F2}", this);
    }

    private void ResolveRefs()
    {
        if (enemy == null)
        {
            enemy = GetComponent<EnemyEventChase>();
        }

        // The agent is looked up on the enemy first, then on this object.
        if (agent == null)
        {
            if (enemy != null)
            {
                agent = enemy.GetComponent<NavMeshAgent>();
            }
            if (agent == null)
            {
                agent = GetComponent<NavMeshAgent>();
            }
        }

        ResolvePlayer();
    }

    /// <summary>
    /// The player is resolved from the assigned field, then the enemy's ChaseTarget, then the
    /// "Player" tag. The first result is cached in player, so a later change of ChaseTarget is not
    /// followed.
    /// </summary>
    private Transform ResolvePlayer()
    {
        if (player != null)
        {
            return player;
        }

        if (enemy != null && enemy.ChaseTarget != null)
        {
            player = enemy.ChaseTarget;
            return player;
        }

        GameObject p = GameObject.FindGameObjectWithTag("Player");
        if (p != null)
        {
            player = p.transform;
        }
        return player;
    }
}
