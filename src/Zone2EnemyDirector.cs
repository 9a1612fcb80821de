/*
 * Raises one EnemyEventChase through alert levels as the water count grows and gives it an order
 * at each step. Level 1 speeds up the patrol, extends it and reverses it. Level 2 sends the enemy
 * to the fire point, and level 3 starts a search over the altar points. An order that the enemy
 * cannot take because CanInvestigateNoise is false is stored as a pending flag and retried each
 * Update. An order that arrives while the enemy is chasing is not stored. From level 2 on, Update
 * also listens for player footsteps, and the director binds itself to the enemy while it is
 * enabled.
 */
using System.Collections.Generic;
using UnityEngine;

public class Zone2EnemyDirector : MonoBehaviour
{
    /// <summary>
    /// Nothing in this class lowers currentAlert. Checks such as currentAlert &lt; AlertLevel2
    /// depend on the numeric order of these values.
    /// </summary>
    public enum Zone2AlertLevel
    {
        Normal = 0,
        AlertLevel1 = 1,
        AlertLevel2 = 2,
        AlertLevel3 = 3
    }

    [Header("References")]
    [SerializeField] private EnemyEventChase enemy;
    [SerializeField] private Transform player;
    [SerializeField] private PlayerMovement playerMovement;

    [Header("Patrol Expansion")]
    [SerializeField] private List<Transform> additionalPatrolPoints = new List<Transform>();

    [Header("Investigation")]
    [SerializeField] private Transform fireInvestigationPoint;

    [Header("Altar Search")]
    [SerializeField] private List<Transform> altarSearchPoints = new List<Transform>();

    [Header("Level 1")]
    [SerializeField] private float level1PatrolSpeedMultiplier = 1.25f;
    [SerializeField] private float level1ReactPause = 0.75f;

    [Header("Level 2 Investigation")]
    [SerializeField] private float investigateWalkSpeed = 2.0f;
    [SerializeField] private float searchDuration = 12f;

    /// <summary>
    /// This flag is pushed to the enemy in both OnEnable and Start.
    /// </summary>
    [Header("Hiding Detection")]
    [Tooltip("Zone2の敵へ隠れ検知を適用する。Zone1/3の敵にはこのコンポーネントを付けないこと。")]
    [SerializeField] private bool enableHidingDetection = true;

    /// <summary>
    /// Each radius is compared with the full 3D distance between enemy and player.
    /// hearMoveThreshold is a horizontal speed in units per second.
    /// </summary>
    [Header("Hearing (AlertLevel2+)")]
    [SerializeField] private float runHearingRadius = 9f;
    [SerializeField] private float walkHearingRadius = 4f;
    [SerializeField] private float crouchHearingRadius = 1f;
    [SerializeField] private float hearMoveThreshold = 0.1f;

    private Zone2AlertLevel currentAlert = Zone2AlertLevel.Normal;
    private CharacterController playerController;
    /// <summary>
    /// This is the player position sampled on the previous frame, and footstep hearing derives
    /// player speed from it. While hasLastPlayerPosition is false, the next hearing check only
    /// takes a sample.
    /// </summary>
    private Vector3 lastPlayerPosition;
    private bool hasLastPlayerPosition;
    private Vector3 lastHeardPosition;
    /// <summary>
    /// Counts how long the player has stayed moving and audible. It resets when the player stops,
    /// while a chase runs, and after each heard step.
    /// </summary>
    private float hearStepTimer;
    private bool loggedAltarSearchStart;

    /// <summary>
    /// Set only when a level is entered while CanInvestigateNoise is false. Cleared when
    /// TryFlushPendingOrders or HandleReturnToPatrol acts on them.
    /// </summary>
    private bool pendingFireInvestigation;
    private bool pendingAltarSearch;

    public Zone2AlertLevel CurrentAlert => currentAlert;
    public EnemyEventChase Enemy => enemy;

    /// <summary>
    /// Player references are resolved here and again in Start, so a tagged player that is missing
    /// at Awake can still be found later.
    /// </summary>
    private void Awake()
    {
        ResolvePlayerRefs();
    }

    private void OnEnable()
    {
        if (enemy != null)
        {
            enemy.BindZone2Director(this);
            enemy.SetHidingDetectionEnabled(enableHidingDetection);
        }
    }

    /// <summary>
    /// Binding null undoes the binding made in OnEnable and Start.
    /// </summary>
    private void OnDisable()
    {
        if (enemy != null)
        {
            enemy.BindZone2Director(null);
        }
    }

    private void Start()
    {
        ResolvePlayerRefs();
        if (enemy != null)
        {
            enemy.BindZone2Director(this);
            enemy.SetHidingDetectionEnabled(enableHidingDetection);
        }
    }

    /// <summary>
    /// During a chase, hearing is suspended and pending orders are not flushed. The player position
    /// is still refreshed every frame, so the first hearing check after the chase does not see a
    /// large jump as speed.
    /// </summary>
    private void Update()
    {
        if (player != null && enemy != null && enemy.IsChasing)
        {
            lastPlayerPosition = player.position;
            hasLastPlayerPosition = true;
            hearStepTimer = 0f;
            return;
        }

        // Flushing runs before the level test, so it is attempted at every alert level.
        TryFlushPendingOrders();

        // Level2以上の足音聞取は、AlertLevel3（祭壇捜索）中も継続する
        if (currentAlert < Zone2AlertLevel.AlertLevel2)
        {
            return;
        }

        if (enemy == null || player == null)
        {
            return;
        }

        TryHearPlayerFootsteps();
    }

    /// <summary>
    /// The three checks run in order within one call, so levels can be skipped. For example, a
    /// first call with 3 enters level 1, then level 2, then level 3, and applies each level's
    /// effects. Repeating a count that has already been reached changes nothing.
    /// </summary>
    public void OnWaterApplied(int currentWaterCount)
    {
        if (currentWaterCount >= 1 && currentAlert < Zone2AlertLevel.AlertLevel1)
        {
            EnterAlertLevel1();
        }

        if (currentWaterCount >= 2 && currentAlert < Zone2AlertLevel.AlertLevel2)
        {
            EnterAlertLevel2();
        }

        if (currentWaterCount >= 3 && currentAlert < Zone2AlertLevel.AlertLevel3)
        {
            EnterAlertLevel3();
        }
    }

    /// <summary>
    /// Returns true only at AlertLevel3 when BeginAltarSearch actually started a search. Clearing
    /// the pending flag first stops TryFlushPendingOrders from starting a second search.
    /// </summary>
    public bool HandleReturnToPatrol()
    {
        if (currentAlert != Zone2AlertLevel.AlertLevel3)
        {
            return false;
        }

        if (enemy == null)
        {
            return false;
        }

        pendingAltarSearch = false;
        return BeginAltarSearch();
    }

    private void EnterAlertLevel1()
    {
        // The level is stored before the enemy null check, so the alert still advances when no
        // enemy is assigned.
        currentAlert = Zone2AlertLevel.AlertLevel1;
        Debug.Log("[Zone2Enemy] Water 1 -> AlertLevel1");

        if (enemy == null)
        {
            return;
        }

        enemy.SetPatrolSpeedMultiplier(level1PatrolSpeedMultiplier);
        // Points are appended only once, because level 1 is entered at most once.
        enemy.AppendPatrolWaypoints(ToArray(additionalPatrolPoints));
        enemy.TriggerReactionPause(level1ReactPause);
        enemy.ReversePatrolDirection();
        Debug.Log("[Zone2Enemy] Patrol reversed");
    }

    private void EnterAlertLevel2()
    {
        currentAlert = Zone2AlertLevel.AlertLevel2;
        Debug.Log("[Zone2Enemy] Water 2 -> Investigating fire");

        if (enemy == null)
        {
            return;
        }

        // A chasing enemy gets no order and nothing is queued, so the fire investigation does not
        // happen for this level.
        if (enemy.IsChasing)
        {
            return;
        }

        if (!enemy.CanInvestigateNoise())
        {
            pendingFireInvestigation = true;
            return;
        }

        BeginFireInvestigation();
    }

    private void EnterAlertLevel3()
    {
        currentAlert = Zone2AlertLevel.AlertLevel3;
        Debug.Log("[Zone2Enemy] Water 3 -> AlertLevel3");

        if (enemy == null)
        {
            return;
        }

        if (enemy.IsChasing)
        {
            return;
        }

        // Same gating as level 2. Only the CanInvestigateNoise case is queued.
        if (!enemy.CanInvestigateNoise())
        {
            pendingAltarSearch = true;
            return;
        }

        BeginAltarSearch();
    }

    /// <summary>
    /// All three enemy conditions must pass before anything runs.
    /// </summary>
    private void TryFlushPendingOrders()
    {
        if (enemy == null)
        {
            return;
        }

        if (enemy.IsChasing)
        {
            return;
        }

        if (!enemy.CanInvestigateNoise())
        {
            return;
        }

        // The altar search takes priority over the fire investigation. A pending fire order needs
        // the level to be exactly AlertLevel2, so it never runs once level 3 is reached.
        if (pendingAltarSearch && currentAlert >= Zone2AlertLevel.AlertLevel3)
        {
            pendingAltarSearch = false;
            BeginAltarSearch();
            return;
        }

        if (pendingFireInvestigation && currentAlert == Zone2AlertLevel.AlertLevel2)
        {
            pendingFireInvestigation = false;
            BeginFireInvestigation();
        }
    }

    private void BeginFireInvestigation()
    {
        if (enemy == null)
        {
            return;
        }

        Vector3 investigatePos;
        // Without a fire point, the enemy investigates where it already stands, and a warning
        // names this component.
        if (fireInvestigationPoint != null)
        {
            investigatePos = fireInvestigationPoint.position;
        }
        else
        {
            Debug.LogWarning("[Zone2Enemy] fireInvestigationPoint が未設定のため、敵の現在位置で調査します", this);
            investigatePos = enemy.transform.position;
        }

        enemy.StartWalkInvestigateThenSearch(investigatePos, investigateWalkSpeed, null, searchDuration);
    }

    /// <summary>
    /// Point choice: the altar list with nulls removed, else the fire point alone, else no search
    /// and a false result. The start message is logged only for the first search, though each call
    /// issues a new StartCustomPointSearch.
    /// </summary>
    private bool BeginAltarSearch()
    {
        if (enemy == null)
        {
            return false;
        }

        Transform[] altarPoints = ToArray(altarSearchPoints);
        if (altarPoints == null && fireInvestigationPoint != null)
        {
            // フォールバック: 祭壇ポイント未設定時は火の地点を起点に捜索
            altarPoints = new[] { fireInvestigationPoint };
        }

        if (altarPoints == null)
        {
            Debug.LogWarning("[Zone2Enemy] altarSearchPoints も fireInvestigationPoint も未設定です", this);
            return false;
        }

        enemy.StartCustomPointSearch(altarPoints, searchDuration);

        if (!loggedAltarSearchStart)
        {
            loggedAltarSearchStart = true;
            Debug.Log("[Zone2Enemy] Altar search started");
        }

        return true;
    }

    private void TryHearPlayerFootsteps()
    {
        if (enemy == null || player == null)
        {
            return;
        }

        // When the enemy cannot investigate noise, this returns before sampling.
        // lastPlayerPosition then stays stale, and the next measured delta covers several frames.
        if (!enemy.CanInvestigateNoise())
        {
            return;
        }

        if (!hasLastPlayerPosition)
        {
            lastPlayerPosition = player.position;
            hasLastPlayerPosition = true;
            return;
        }

        // Vertical movement is ignored. Example: a horizontal move of 0.05 in a 0.01 s frame gives
        // a speed of 5. The Max guard avoids dividing by zero when deltaTime is 0.
        Vector3 moveDelta = player.position - lastPlayerPosition;
        moveDelta.y = 0f;
        float moveSpeed = moveDelta.magnitude / Mathf.Max(Time.deltaTime, 0.0001f);
        lastPlayerPosition = player.position;

        bool isMoving = moveSpeed > hearMoveThreshold;
        // With PlayerMovement, the measured speed and IsMoving must both agree. Without it, the
        // CharacterController velocity alone decides and the measured speed is ignored. With
        // neither, only the measured speed is used.
        if (playerMovement != null)
        {
            isMoving = isMoving && playerMovement.IsMoving;
        }
        else if (playerController != null)
        {
            Vector3 velocity = playerController.velocity;
            velocity.y = 0f;
            isMoving = velocity.magnitude > hearMoveThreshold;
        }

        if (!isMoving)
        {
            hearStepTimer = 0f;
            return;
        }

        // Without PlayerMovement, crouching can't be detected, and running means a measured speed
        // of at least 5.
        bool isCrouching = playerMovement != null && playerMovement.IsCrouching;
        bool isRunning = false;
        if (playerMovement != null)
        {
            isRunning = playerMovement.IsRunning && !isCrouching;
        }
        else
        {
            isRunning = moveSpeed >= 5f;
        }

        float hearingRadius;
        // Crouching is checked first, so a crouching player uses the crouch radius even if the run
        // flag is set.
        if (isCrouching)
        {
            hearingRadius = crouchHearingRadius;
        }
        else if (isRunning)
        {
            hearingRadius = runHearingRadius;
        }
        else
        {
            hearingRadius = walkHearingRadius;
        }

        float dist = Vector3.Distance(enemy.transform.position, player.position);
        // Leaving the radius returns without resetting hearStepTimer, so time already counted
        // carries over when the player comes back in range.
        if (dist > hearingRadius)
        {
            return;
        }

        // Example: a running player within 9 units at 60 fps is first heard after about 21 frames
        // (0.35 s), then every 0.35 s while still audible.
        float interval;
        if (isCrouching)
        {
            interval = 0.7f;
        }
        else if (isRunning)
        {
            interval = 0.35f;
        }
        else
        {
            interval = 0.5f;
        }

        hearStepTimer += Time.deltaTime;
        if (hearStepTimer < interval)
        {
            return;
        }

        hearStepTimer = 0f;
        lastHeardPosition = player.position;
        Debug.Log($"[Zone2Enemy] Heard player at ({lastHeardPosition.x:F1},{lastHeardPosition.y:F1},{lastHeardPosition.z:F1})");

        // 音は到達点まで歩行速度で調査する
        enemy.InvestigateNoise(lastHeardPosition, 0f, investigateWalkSpeed);
    }

    /// <summary>
    /// The "Player" tag lookup runs only when no player is assigned. Seeding lastPlayerPosition
    /// here means the first hearing check measures from this point.
    /// </summary>
    private void ResolvePlayerRefs()
    {
        if (player == null)
        {
            GameObject p = GameObject.FindGameObjectWithTag("Player");
            if (p != null)
            {
                player = p.transform;
            }
        }

        if (playerMovement == null && player != null)
        {
            playerMovement = player.GetComponent<PlayerMovement>();
        }

        if (playerController == null && player != null)
        {
            playerController = player.GetComponent<CharacterController>();
        }

        if (player != null)
        {
            lastPlayerPosition = player.position;
            hasLastPlayerPosition = true;
        }
    }

    /// <summary>
    /// Two passes: one counts the non-null entries and one copies them in list order. Returns null
    /// for a null list, an empty list, or a list with only nulls, so callers test for null rather
    /// than for length.
    /// </summary>
    private static Transform[] ToArray(List<Transform> list)
    {
        if (list == null || list.Count == 0)
        {
            return null;
        }

        int valid = 0;
        for (int i = 0; i < list.Count; i++)
        {
            if (list[i] != null)
            {
                valid++;
            }
        }

        if (valid <= 0)
        {
            return null;
        }

        Transform[] result = new Transform[valid];
        int idx = 0;
        for (int i = 0; i < list.Count; i++)
        {
            Transform t = list[i];
            if (t == null)
            {
                continue;
            }

            result[idx] = t;
            idx++;
        }

        return result;
    }
}
