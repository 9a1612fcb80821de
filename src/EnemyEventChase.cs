/*
 * Moves one enemy on a NavMeshAgent through patrol, chase, hiding-spot search, investigation of a
 * last seen or heard point, and a walk back to patrol. Each Update first ticks the cooldowns and
 * then runs the handler for the current EnemyState. Sight is a distance, cone and raycast test.
 * Unbroken sight for detectionDelay turns patrol into a chase, and losing sight turns a chase into
 * an investigation. Hiding-spot entries arrive through static notifications over a registry of
 * enabled instances; they take a direct-detection path when both detection flags are on and the
 * inspector-configured search otherwise. Outside objects freeze, warp, hide, pause, steer or speed
 * up the enemy through the public methods, and reaching the player starts the catch sequence
 * controller.
 */
using UnityEngine;
using UnityEngine.AI;

/// <summary>
/// Awake fetches both required components with GetComponent, and Update stops while the agent is
/// missing or off the NavMesh, so the enemy must stand on a baked NavMesh for any state to run.
/// </summary>
[RequireComponent(typeof(NavMeshAgent))]
[RequireComponent(typeof(AudioSource))]
public class EnemyEventChase : MonoBehaviour
{
    // =========================================================
    // Inspector Settings
    // =========================================================

    [Header("Target & Controller")]
    [SerializeField] private Transform target;
    /// <summary>
    /// When left empty, Awake falls back to an EnemyCatchSequenceController found with
    /// FindObjectOfType; with none found, sightings still chase but no catch ever starts.
    /// </summary>
    [SerializeField] private EnemyCatchSequenceController catchController;

    /// <summary>
    /// The inspector waypoints are used only while no runtime route has been appended through
    /// AppendPatrolWaypoints.
    /// </summary>
    [Header("Patrol Settings")]
    [SerializeField] private Transform[] waypoints;

    [Header("Detection")]
    [SerializeField] private float sightDistance = 15f;
    /// <summary>
    /// This is the full width of the cone. EvaluateRawVisibility compares against half of it, so
    /// 100 allows 50 degrees either side of forward, and a player 60 degrees off is seen only
    /// inside proximityRadius.
    /// </summary>
    [SerializeField] private float viewAngle = 100f;
    /// <summary>
    /// Inside this distance the player counts as seen whatever the angle or any wall between them.
    /// </summary>
    [SerializeField] private float proximityRadius = 2f;
    /// <summary>
    /// The default ~0 sets every bit, so any collider on any layer can block the line-of-sight ray.
    /// </summary>
    [SerializeField] private LayerMask obstacleMask = ~0;
    /// <summary>
    /// These are seconds of unbroken sight that CheckNormalDetection accumulates before it switches
    /// to a chase; any frame without sight resets the count to zero.
    /// </summary>
    [SerializeField] private float detectionDelay = 0.2f;

    [Header("Movement Speeds")]
    [SerializeField] private float patrolSpeed = 2f;
    /// <summary>
    /// Speed for chase movement unless SetExternalChaseSpeed has set an override of 0.01 or more.
    /// </summary>
    [SerializeField] private float chaseSpeed = 6f;
    [SerializeField] private float searchSpeed = 2.8f;
    /// <summary>
    /// Seconds spent at each patrol waypoint after the agent gets within 0.5 units of it.
    /// </summary>
    [SerializeField] private float waitTimeAtPoint = 3f;
    /// <summary>
    /// The non-detection PlayerEnteredHidingSpot overloads start this timer; while it runs down,
    /// CheckNormalDetection does nothing, so a hiding player cannot be spotted the moment the
    /// search begins.
    /// </summary>
    [SerializeField] private float hideCooldownDuration = 2.5f;
    [SerializeField] private float returnArrivalDistance = 1f;
    /// <summary>
    /// Search length when no override above 0.01 is active; a value of 0 or less with no override
    /// means the timer never ends the search.
    /// </summary>
    [SerializeField] private float searchDuration = 12f;
    [SerializeField] private float waitTimeAtSearchPoint = 1.5f;
    /// <summary>
    /// Also the arrival radius when a search has no points and the enemy waits at the entrance
    /// instead.
    /// </summary>
    [SerializeField] private float entranceArrivalDistance = 1f;
    [SerializeField] private float searchPointArrivalDistance = 0.7f;

    /// <summary>
    /// A return point set here is the first choice of GetReturnPosition; without one the enemy
    /// walks back to its nearest waypoint.
    /// </summary>
    [Header("Forced Encounter Settings")]
    [SerializeField] private Transform patrolReturnPoint;

    /// <summary>
    /// These inspector points are fallbacks; entrance and search points stored per call in the
    /// active fields take priority over them.
    /// </summary>
    [Header("Hiding Spot Search")]
    [SerializeField] private Transform hidingSpotEntrancePoint;
    [SerializeField] private Transform[] hidingSearchPoints;

    [SerializeField] private AudioClip breathingSE;
    /// <summary>
    /// Seconds the enemy stands at the hiding entrance, turning toward the player, before it starts
    /// searching around it.
    /// </summary>
    [Header("Horror Effects")]
    [SerializeField] private float inspectEntranceDuration = 2f;
    /// <summary>
    /// Seconds accumulated between breathing clips while inspecting or searching; the timer resets
    /// on entry to those states, so the first clip plays one full interval in.
    /// </summary>
    [SerializeField] private float breathingInterval = 3.5f;

    [Tooltip("false=ForcedChaseは永久追跡（Zone1用）。true=見失い処理を使う（Zone2用）")]
    [SerializeField] private bool allowLoseSightDuringForcedChase = false;
    /// <summary>
    /// loseSightGraceTime is how long a chase keeps heading to the last seen position without sight
    /// before it becomes an investigation; lastSeenMemoryDuration replaces it while hiding
    /// detection is active.
    /// </summary>
    [Header("Lose Sight Settings")]
    [SerializeField] private float loseSightGraceTime = 3.5f;
    /// <summary>
    /// Look-around time after reaching the investigated point when no duration override above 0.01
    /// is set.
    /// </summary>
    [SerializeField] private float investigateDuration = 6f;
    /// <summary>
    /// Distance at which the investigated point counts as reached and the look-around begins.
    /// </summary>
    [SerializeField] private float lastSeenArrivalDistance = 1f;

    [Header("Hiding Detection (Zone2)")]
    [Tooltip("Zone2のみON。Allow Lose Sight During Forced Chase がOFFの敵（Zone1/3）では無効です。")]
    [SerializeField] private bool enableHidingDetection = true;
    /// <summary>
    /// Used three ways: the nearby test when the player hides, the reach test when the path to a
    /// detected entrance is partial, and the radius of the orange gizmo.
    /// </summary>
    [SerializeField] private float normalHidingDetectionDistance = 6f;
    /// <summary>
    /// Takes the place of loseSightGraceTime while IsHidingDetectionActive is true.
    /// </summary>
    [SerializeField] private float lastSeenMemoryDuration = 8f;
    [Tooltip("隠れ場所に入る直前まで視認していたとみなす猶予秒。")]
    [SerializeField] private float hidingWitnessGraceTime = 1.0f;
    [Tooltip("HidingSpot到達時に既存の捕獲QTEへ接続する。OFFならイベント発火のみ。")]
    [SerializeField] private bool startCatchSequenceWhenHidingPlayerFound = true;
    /// <summary>
    /// Invoked right after the C# HidingPlayerFound event, with the same spot argument.
    /// </summary>
    [SerializeField] private HidingSpotFoundEvent onHidingPlayerFound;

    [Header("Hiding Detection Status")]
    [SerializeField] private bool debugHidingDetectionActive;
    [SerializeField] private bool debugIsSeeingPlayer;
    [SerializeField] private Vector3 debugLastSeenPosition;
    [SerializeField] private HidingSpot debugKnownHidingSpot;

    /// <summary>
    /// Raised once per detected hiding, from RaiseHidingPlayerFound and before a catch is
    /// considered; the spot argument may be null.
    /// </summary>
    public event System.Action<HidingSpot> HidingPlayerFound;

    /// <summary>隠れ場所検知のインスペクター設定値。</summary>
    public bool EnableHidingDetection => enableHidingDetection;
    /// <summary>
    /// This reads the debug field, so it keeps its last value whenever hiding detection is
    /// inactive.
    /// </summary>
    public bool IsSeeingPlayer => debugIsSeeingPlayer;
    /// <summary>
    /// InvestigateNoise and StartWalkInvestigateThenSearch also write this position, so it is not
    /// always a place the player stood.
    /// </summary>
    public Vector3 LastSeenPosition => lastSeenPosition;
    public float LastSeenTime => lastSeenTime;
    public HidingSpot KnownHidingSpot => knownHidingSpot;

    /// <summary>enableHidingDetection と allowLoseSightDuringForcedChase の両方が true の時だけ
    /// 隠れ場所検知を有効にする。Zone2 以外（Zone1/3）の敵はここが false になり、
    /// 従来通りの視認・追跡・捕獲挙動を維持する（安全設計）。</summary>
    public bool IsHidingDetectionActive()
    {
        return enableHidingDetection && allowLoseSightDuringForcedChase;
    }

    /// <summary>崖下無効化（脱出確定）の直前に呼び、敵の見失い演出を一切発動させないようにする。</summary>
    public void SetHidingDetectionEnabled(bool enabled)
    {
        // Only this flag changes. Once it is false, IsHidingDetectionActive turns false, the
        // static notifications skip this enemy, and an assigned-enemy notification takes the
        // inspector search path.
        this.enableHidingDetection = enabled;
    }

    [Header("Audio & Visuals")]
    [SerializeField] private AudioClip spottingSE;
    [SerializeField] private Animator animator;

    [Header("Cinematic Anchor")]
    [SerializeField] private Transform catchAnchor;

    [Header("Catch Settings")]
    [SerializeField] private float catchDistance = 1.5f;
    /// <summary>
    /// Seconds after a catch starts before another may start; ResetCooldown also sets it to this
    /// full value.
    /// </summary>
    [SerializeField] private float captureCooldown = 5f;
    /// <summary>
    /// This animator float is driven by UpdateAnimation and forced to 0 on freeze.
    /// </summary>
    [SerializeField] private string speedParamName = "Speed";

    [Header("Debug")]
    [SerializeField] private bool showDebugLog = true;

    // =========================================================
    // State Management
    // =========================================================

    private enum EnemyState
    {
        /// <summary>
        /// The three hiding states normally run in the order entrance, inspect, search. A catch or
        /// an unreachable entrance can cut that short, and ReturnToPatrol ends in Patrol on
        /// arrival.
        /// </summary>
        Patrol = 0,
        Chase = 1,
        ForcedChase = 2,
        MoveToHidingEntrance = 3,
        InspectHidingEntrance = 4,
        SearchAroundHidingSpot = 5,
        ReturnToPatrol = 6,
        InvestigateLastSeen = 7
    }

    private EnemyState currentState = EnemyState.Patrol;
    /// <summary>
    /// Used only by the state-change log, and only updated while showDebugLog is on.
    /// </summary>
    private EnemyState lastState = EnemyState.Patrol;

    private NavMeshAgent agent;
    private AudioSource audioSource;
    /// <summary>
    /// Seconds until another catch may start. It ticks down in Update, except while the enemy is
    /// frozen or off the NavMesh.
    /// </summary>
    private float currentCooldown = 0f;

    private int currentWaypointIndex = 0;
    private float waitTimer = 0f;
    private bool frozen = false;
    /// <summary>
    /// BeginScriptedSighting sets this lock and StartForcedChase clears it. While it is set, patrol
    /// does nothing, and noise, detection-path hiding entries and Zone2 sight are all ignored.
    /// </summary>
    private bool scriptedSightingLock = false;

    /// <summary>
    /// Seconds of continuous sight counted toward detectionDelay; every state change into a search,
    /// return or investigation zeroes it.
    /// </summary>
    private float detectionTimer = 0f;
    private float hideCooldownTimer = 0f;

    private float searchTimer = 0f;
    private int currentSearchPointIndex = 0;
    private float searchWaitTimer = 0f;
    private float inspectTimer = 0f;
    private float breathingTimer = 0f;

    private float animSpeedVelocity;

    /// <summary>
    /// lastSeenTime is stamped only by sightings and by the lose-sight fallback, not by noise
    /// points, so SawPlayerHide is not affected by InvestigateNoise.
    /// </summary>
    private Vector3 lastSeenPosition;
    private float lastSeenTime;
    private bool hasLastSeenPosition = false;
    private float lostSightTimer = 0f;
    private float investigateTimer = 0f;
    private bool arrivedAtLastSeen = false;

    private float investigateLookBaseYaw = 0f;
    private float lookAroundTimer = 0f;
    /// <summary>
    /// A value above 0.01 overrides investigateDuration for the current look-around;
    /// StartReturnToPatrol clears it.
    /// </summary>
    private float investigateDurationOverride = 0f;

    /// <summary>
    /// AppendPatrolWaypoints sets this route; once it is non-empty, it replaces the inspector
    /// waypoints for patrol, for the return position and for nearest-waypoint lookups.
    /// </summary>
    private Transform[] runtimePatrolWaypoints;
    private Zone2EnemyDirector zone2Director;
    /// <summary>
    /// Seconds of standing still in Patrol, set by TriggerReactionPause; sight during the pause can
    /// still start a chase and cancels the rest of the pause.
    /// </summary>
    private float reactionTimer = 0f;
    private float investigateSpeedOverride = 0f;
    private float searchDurationOverride = 0f;
    /// <summary>
    /// This holds a pending plan from StartWalkInvestigateThenSearch: on reaching the investigated
    /// point, the enemy switches to a custom point search with these points and this duration.
    /// </summary>
    private bool convertInvestigateArrivalToSearch;
    private Transform[] pendingZone2SearchPoints;
    private float pendingZone2SearchDuration;
    /// <summary>
    /// A custom point search sets both flags. Either one lets TryZone2SightToChase break off a
    /// search; the first also moves the search at patrol speed and lets noise reach the enemy
    /// during the search.
    /// </summary>
    private bool zone2CustomSearchActive;
    private bool zone2SightDuringSearch;

    /// <summary>
    /// Hiding-detection memory: the spot the player was seen entering, whether a hidden player is
    /// being tracked, and whether the found event has already fired for that detection.
    /// </summary>
    private HidingSpot knownHidingSpot;
    private bool hidingPlayerDetected;
    private bool hidingFoundRaised;

    /// <summary>
    /// While set, chase handlers keep the agent stopped but still refresh what the enemy has seen.
    /// </summary>
    private bool externalChaseMovePaused;
    /// <summary>
    /// These per-call points override the inspector entrance and search points until
    /// ClearActiveHidingSpotReferences drops them.
    /// </summary>
    private Transform activeHidingEntrancePoint;
    private Transform[] activeHidingSearchPoints;
    /// <summary>
    /// Makes every return to chasing pick ForcedChase instead of Chase; StartForcedChase sets it
    /// and StartReturnToPatrol clears it.
    /// </summary>
    private bool forcedChaseActive;

    /// <summary>
    /// Agent settings saved by FreezeCompletely and put back by UnfreezeOnly.
    /// </summary>
    private bool cachedUpdatePos;
    private bool cachedUpdateRot;
    private bool cachedIsStopped;
    private float cachedSpeed;

    /// <summary>
    /// Step added to the waypoint index after each wait; -1 walks the route backwards, wrapping
    /// around.
    /// </summary>
    private int patrolDirection = 1;
    /// <summary>
    /// Scales patrolSpeed for patrol, for the walk back and for custom-search movement;
    /// SetPatrolSpeedMultiplier keeps it at 0.01 or more.
    /// </summary>
    private float patrolSpeedMultiplier = 1f;

    /// <summary>
    /// This registry of enabled enemies is shared by all instances and read by the static hiding
    /// notifications.
    /// </summary>
    private static readonly System.Collections.Generic.List<EnemyEventChase> activeEnemies = new System.Collections.Generic.List<EnemyEventChase>();
    
    private void OnEnable()
    {
        // The Contains check stops a repeated OnEnable from adding the same enemy twice.
        if (!activeEnemies.Contains(this))
        {
            activeEnemies.Add(this);
        }
    }

    private void OnDisable()
    {
        activeEnemies.Remove(this);
    }

    /// <summary>ADV隠れ場所（HidingSpotTrigger）から呼ばれ、プレイヤーの隠れ入場を自身へ通知する。</summary>
    public static void NotifyPlayerEnteredHidingSpot(HidingSpot spot, EnemyEventChase assignedEnemy, Transform entrancePoint, Transform[] searchPoints)
    {
        // Each enabled enemy with hiding detection active is told directly. notifiedZone2 records
        // whether any enemy was told, which decides whether the missing-enemy warning is needed.
        bool notifiedZone2 = false;
        for (int i = 0; i < activeEnemies.Count; i++)
        {
            var enemy = activeEnemies[i];
            if (enemy != null && enemy.isActiveAndEnabled && enemy.IsHidingDetectionActive())
            {
                notifiedZone2 = true;
                enemy.HandlePlayerEnteredHidingSpot(spot);
            }
        }

        // The assigned enemy takes the inspector path only when its own detection is off, because
        // an active one was already handled in the loop. With an entrance point, the given points
        // are used; otherwise the enemy's inspector ones are.
        if (assignedEnemy != null && !assignedEnemy.IsHidingDetectionActive())
        {
            if (entrancePoint != null)
            {
                assignedEnemy.PlayerEnteredHidingSpot(entrancePoint, searchPoints);
            }
            else
            {
                assignedEnemy.PlayerEnteredHidingSpot();
            }
        }
        else if (assignedEnemy == null && !notifiedZone2)
        {
            // The warning fires only when no enemy could react at all: nothing is assigned, and no
            // detection-enabled enemy is enabled.
            Debug.LogWarning("⚠️ [HidingSpotTrigger] Target Enemy がインスペクターで未設定です！");
        }
    }

    /// <summary>
    /// Only detection-enabled enemies react to exits; an inspector-path search carries on until its
    /// own timers end it.
    /// </summary>
    public static void NotifyPlayerExitedHidingSpot(HidingSpot spot)
    {
        for (int i = 0; i < activeEnemies.Count; i++)
        {
            var enemy = activeEnemies[i];
            if (enemy != null && enemy.isActiveAndEnabled && enemy.IsHidingDetectionActive())
            {
                enemy.HandlePlayerExitedHidingSpot(spot);
            }
        }
    }

    /// <summary>
    /// Being close, either to the player or to the spot, or having seen the player within
    /// hidingWitnessGraceTime sends the enemy straight to the spot. Otherwise a chasing or
    /// investigating enemy falls back to the last seen position, and a patrolling or searching one
    /// ignores the hide.
    /// </summary>
    public void HandlePlayerEnteredHidingSpot(HidingSpot spot)
    {
        if (!IsHidingDetectionActive()) return;
        if (frozen || scriptedSightingLock) return;
        // Later steps set agent destinations, so an agent that is off the NavMesh ends the call
        // here.
        if (agent == null || !agent.isActiveAndEnabled || !agent.isOnNavMesh) return;

        bool nearbyPlayer = IsNearHidingSpot(spot);
        bool sawPlayerHide = SawPlayerHide();

        if (showDebugLog)
        {
            Debug.Log($"[HidingDetection] Player hid. nearby={nearbyPlayer} sawHiding={sawPlayerHide} " +
                      $"chasing={IsChasing} spot={(spot != null ? spot.name : "null")}");
        }

        if (nearbyPlayer || sawPlayerHide)
        {
            BeginMoveToDetectedHidingSpot(spot);
        }
        else if (IsChasing || currentState == EnemyState.InvestigateLastSeen)
        {
            StartInvestigateLastSeen();
        }
    }

    /// <summary>
    /// Exits from a spot other than the one this enemy knows are ignored. wasAHiddenPlayerTracked
    /// is read before the memory is cleared, because clearing erases the flag it depends on.
    /// </summary>
    public void HandlePlayerExitedHidingSpot(HidingSpot spot)
    {
        if (!IsHidingDetectionActive()) return;
        if (spot != null && knownHidingSpot != null && knownHidingSpot != spot) return;

        bool wasAHiddenPlayerTracked = hidingPlayerDetected &&
            (spot == null || knownHidingSpot == spot);

        if (knownHidingSpot == spot || spot == null)
        {
            knownHidingSpot = null;
            debugKnownHidingSpot = null;
            hidingPlayerDetected = false;
            hidingFoundRaised = false;
        }

        // A frozen enemy, or one that never tracked the hidden player, only forgets the spot.
        if (!wasAHiddenPlayerTracked || frozen) return;

        // EvaluateRawVisibility skips the PlayerHidingTracker check that CheckVisibility makes, so
        // the player leaving the spot can be seen here whatever the tracker reports.
        if (EvaluateRawVisibility())
        {
            ClearActiveHidingSpotReferences();
            currentState = forcedChaseActive ? EnemyState.ForcedChase : EnemyState.Chase;
            RememberSeenTarget();
            lostSightTimer = 0f;
            if (target != null) ApplyChaseLocomotion(target.position);
        }
        else if (currentState == EnemyState.MoveToHidingEntrance ||
                 currentState == EnemyState.InspectHidingEntrance ||
                 currentState == EnemyState.SearchAroundHidingSpot)
        {
            // If the player is not seen on exit, a hunt that was still at the spot becomes an
            // investigation of the last seen position; other states carry on unchanged.
            StartInvestigateLastSeen();
        }
    }

    /// <summary>
    /// True when either the player or the spot's approach position is within
    /// normalHidingDetectionDistance of the enemy. With the default of 6, a player hiding 5 units
    /// away counts even when the approach point is 8 away.
    /// </summary>
    private bool IsNearHidingSpot(HidingSpot spot)
    {
        float dist = normalHidingDetectionDistance;
        if (target != null && Vector3.Distance(transform.position, target.position) <= dist)
            return true;
        if (spot != null && Vector3.Distance(transform.position, spot.GetApproachPosition()) <= dist)
            return true;
        return false;
    }

    /// <summary>
    /// The hide counts as witnessed when the last sighting is recent. Seen at 10.0 s and hidden at
    /// 10.8 s with a grace of 1.0 gives 0.8 &lt;= 1.0, so true; hidden at 11.5 s gives 1.5, so
    /// false.
    /// </summary>
    private bool SawPlayerHide()
    {
        if (!hasLastSeenPosition) return false;
        return Time.time - lastSeenTime <= hidingWitnessGraceTime;
    }

    /// <summary>
    /// Commits to the spot: the memory flags are set, the found event is re-armed, Zone2 plans are
    /// dropped and every timer restarts, then the agent runs toward the entrance at chase speed.
    /// </summary>
    private void BeginMoveToDetectedHidingSpot(HidingSpot spot)
    {
        knownHidingSpot = spot;
        debugKnownHidingSpot = spot;
        hidingPlayerDetected = true;
        hidingFoundRaised = false;

        // With a null spot, the previous active points, or else the inspector ones, remain the
        // source for GetHidingEntrancePosition.
        if (spot != null)
        {
            activeHidingEntrancePoint = spot.EntrancePoint;
            activeHidingSearchPoints = spot.SearchPoints;
        }

        ClearZone2InvestigateFlags();
        currentState = EnemyState.MoveToHidingEntrance;
        detectionTimer = 0f;
        waitTimer = 0f;
        searchTimer = 0f;
        searchWaitTimer = 0f;
        inspectTimer = 0f;
        breathingTimer = 0f;
        lostSightTimer = 0f;
        hideCooldownTimer = 0f;

        Vector3 destination = GetHidingEntrancePosition();
        // The entrance is snapped onto the NavMesh within 2.5 units so SetDestination gets a
        // reachable point; if sampling fails, the raw position is used.
        if (NavMesh.SamplePosition(destination, out NavMeshHit hit, 2.5f, NavMesh.AllAreas))
        {
            destination = hit.position;
        }

        agent.isStopped = false;
        agent.speed = GetActiveChaseSpeed();
        agent.SetDestination(destination);
    }

    /// <summary>
    /// Returns false when this is not a detection arrival or the found event has already fired, so
    /// callers continue with their ordinary arrival logic. Otherwise it returns true, either
    /// because a catch began or because it switched to inspecting the entrance.
    /// </summary>
    private bool TryHandleDetectedHidingArrival()
    {
        if (!IsHidingDetectionActive() || !hidingPlayerDetected || hidingFoundRaised)
            return false;

        if (RaiseHidingPlayerFound())
            return true;

        currentState = EnemyState.InspectHidingEntrance;
        inspectTimer = 0f;
        breathingTimer = 0f;
        agent.isStopped = true;
        if (agent.isOnNavMesh) agent.ResetPath();
        return true;
    }

    private bool RaiseHidingPlayerFound()
    {
        // The flag is set first, so the event fires at most once until a new detection re-arms it.
        hidingFoundRaised = true;
        var spot = knownHidingSpot;
        PlayerHidingTracker.Clear();

        HidingPlayerFound?.Invoke(spot);
        onHidingPlayerFound?.Invoke(spot);

        if (showDebugLog)
        {
            Debug.Log($"[HidingDetection] OnHidingPlayerFound({(spot != null ? spot.name : "null")})");
        }

        // A catch starts only when it is enabled, a controller exists and is idle, and the catch
        // cooldown has run out; in every other case the caller falls back to inspecting the
        // entrance.
        if (startCatchSequenceWhenHidingPlayerFound && catchController != null &&
            !catchController.IsRunning && currentCooldown <= 0f)
        {
            currentCooldown = captureCooldown;
            catchController.StartCatchSequence();
            return true;
        }

        return false;
    }

    /// <summary>
    /// With the defaults, this gives 8 seconds while hiding detection is active and 3.5 seconds
    /// otherwise.
    /// </summary>
    private float GetLoseSightGraceTime()
    {
        if (IsHidingDetectionActive())
            return lastSeenMemoryDuration;
        return loseSightGraceTime;
    }

    /// <summary>
    /// Besides filling the inspector readouts, this is where a detection-active enemy records a
    /// sighting every frame in every state. That keeps lastSeenTime current for SawPlayerHide, even
    /// during patrol.
    /// </summary>
    private void RefreshHidingDetectionDebug()
    {
        debugHidingDetectionActive = IsHidingDetectionActive();
        if (!debugHidingDetectionActive) return;

        bool rawVisible = EvaluateRawVisibility();
        bool hidingPlayer = PlayerHidingTracker.IsHiding;
        debugIsSeeingPlayer = rawVisible && !hidingPlayer;

        if (rawVisible && !hidingPlayer)
            RememberSeenTarget();

        debugLastSeenPosition = lastSeenPosition;
        debugKnownHidingSpot = knownHidingSpot;
    }

    /// <summary>
    /// Gizmo drawing also runs in the editor; the last seen point and the known spot are drawn only
    /// in play mode, where they hold runtime values.
    /// </summary>
    private void OnDrawGizmos()
    {
        if (!IsHidingDetectionActive()) return;

        Gizmos.color = new Color(1f, 0.45f, 0.12f, 0.9f);
        Gizmos.DrawWireSphere(transform.position, normalHidingDetectionDistance);

        if (Application.isPlaying && hasLastSeenPosition)
        {
            Gizmos.color = Color.yellow;
            Gizmos.DrawSphere(lastSeenPosition, 0.25f);
            Gizmos.DrawLine(transform.position, lastSeenPosition);
        }

        if (Application.isPlaying && knownHidingSpot != null)
        {
            Gizmos.color = Color.red;
            Vector3 approach = knownHidingSpot.GetApproachPosition();
            Gizmos.DrawWireSphere(approach, 0.6f);
            Gizmos.DrawLine(transform.position, approach);
        }
    }

    // =========================================================
    // Public Accessors
    // =========================================================

    public Transform CatchAnchor => catchAnchor;
    public Transform ChaseTarget => target;
    public bool IsAiFrozen => frozen;

    private void Awake()
    {
        agent = GetComponent<NavMeshAgent>();
        audioSource = GetComponent<AudioSource>();

        if (!animator)
            animator = GetComponentInChildren<Animator>();

        // Renderers and colliders are cached once here for SetBodyVisible; GetComponentsInChildren
        // without includeInactive skips children that are inactive at this moment.
        renderers = GetComponentsInChildren<Renderer>();
        colliders = GetComponentsInChildren<Collider>();

        // インスペクターでプレイヤーが未設定でも Player タグから拾う（捕獲サマリー R 瞬間ワープの安定化）
        if (target == null)
        {
            GameObject playerObj = GameObject.FindGameObjectWithTag("Player");
            if (playerObj != null) target = playerObj.transform;
        }

        // inspector で未設定でも補う（保険）
        if (catchController == null)
        {
            catchController = FindObjectOfType<EnemyCatchSequenceController>();
        }

        if (catchAnchor == null)
            catchAnchor = transform;
    }

    /// <summary>
    /// Cooldowns tick before the target check but not while frozen or off the NavMesh, so freezing
    /// also pauses the catch and hide cooldowns.
    /// </summary>
    private void Update()
    {
        if (frozen) return;
        if (agent == null || !agent.isOnNavMesh) return;

        // Animation and the hiding debug refresh run every frame, even when there is no target.
        UpdateAnimation();
        RefreshHidingDetectionDebug();

        if (currentCooldown > 0f)
            currentCooldown -= Time.deltaTime;

        if (hideCooldownTimer > 0f)
            hideCooldownTimer -= Time.deltaTime;

        if (target == null) return;

        if (showDebugLog && currentState != lastState)
        {
            Debug.Log($"🔄 [Enemy AI] State Changed: {lastState} -> {currentState}");
            lastState = currentState;
        }

        switch (currentState)
        {
            case EnemyState.Patrol:
                UpdatePatrolState();
                break;
            case EnemyState.Chase:
                UpdateChaseState();
                break;
            case EnemyState.ForcedChase:
                UpdateForcedChaseState();
                break;
            case EnemyState.MoveToHidingEntrance:
                UpdateMoveToHidingEntranceState();
                break;
            case EnemyState.InspectHidingEntrance:
                UpdateInspectHidingEntranceState();
                break;
            case EnemyState.SearchAroundHidingSpot:
                UpdateSearchAroundHidingSpotState();
                break;
            case EnemyState.ReturnToPatrol:
                UpdateReturnToPatrolState();
                break;
            case EnemyState.InvestigateLastSeen:
                UpdateInvestigateLastSeenState();
                break;
        }
    }

    /// <summary>
    /// During a reaction pause the agent stands still but detection still runs. On the frame the
    /// pause runs out, the agent is released and patrol continues in that same frame.
    /// </summary>
    private void UpdatePatrolState()
    {
        if (scriptedSightingLock) return;

        if (reactionTimer > 0f)
        {
            reactionTimer -= Time.deltaTime;
            if (agent != null)
                agent.isStopped = true;

            CheckNormalDetection();
            // If detection has just started a chase, the method stops here so the patrol step does
            // not overwrite the chase speed and destination.
            if (currentState != EnemyState.Patrol)
                return;

            if (reactionTimer > 0f)
                return;

            if (agent != null)
                agent.isStopped = false;
        }

        PatrolBehavior();
        CheckNormalDetection();
    }

    private void UpdateChaseState()
    {
        UpdateChaseWithLoseSight();
    }

    /// <summary>
    /// With allowLoseSightDuringForcedChase off, the forced chase never leaves its state on its
    /// own; only calls from outside the state loop change it.
    /// </summary>
    private void UpdateForcedChaseState()
    {
        if (allowLoseSightDuringForcedChase)
        {
            UpdateChaseWithLoseSight();
        }
        else
        {
            ChaseBehaviorPermanent();
        }
    }

    /// <summary>
    /// A sighting here restores the chase at once, without detectionDelay, and drops any pending
    /// Zone2 plan.
    /// </summary>
    private void UpdateInvestigateLastSeenState()
    {
        if (target != null && CheckVisibility())
        {
            lastSeenPosition = target.position;
            hasLastSeenPosition = true;
            lostSightTimer = 0f;
            ClearActiveHidingSpotReferences();
            ClearZone2InvestigateFlags();
            currentState = forcedChaseActive ? EnemyState.ForcedChase : EnemyState.Chase;

            if (spottingSE != null && audioSource != null)
                audioSource.PlayOneShot(spottingSE);

            if (zone2Director != null)
                Debug.Log("[Zone2Enemy] Player sighted -> Chase");

            return;
        }

        // Speed is re-applied every frame; an override above 0.01 wins over searchSpeed.
        float moveSpeed = investigateSpeedOverride > 0.01f ? investigateSpeedOverride : searchSpeed;
        agent.speed = moveSpeed;
        agent.isStopped = false;

        if (!arrivedAtLastSeen)
        {
            // The destination is set again every frame, so a later noise that moved
            // lastSeenPosition is followed without restarting the state.
            agent.SetDestination(lastSeenPosition);

            if (!agent.pathPending && agent.remainingDistance <= lastSeenArrivalDistance)
            {
                arrivedAtLastSeen = true;
                investigateTimer = 0f;
                lookAroundTimer = 0f;
                investigateLookBaseYaw = transform.eulerAngles.y;

                agent.isStopped = true;
                if (agent.isOnNavMesh) agent.ResetPath();

                // A pending walk-then-search turns into the custom point search on arrival; with
                // no points, only its duration is kept as the look-around time.
                if (convertInvestigateArrivalToSearch)
                {
                    convertInvestigateArrivalToSearch = false;
                    if (pendingZone2SearchPoints != null && pendingZone2SearchPoints.Length > 0)
                    {
                        StartCustomPointSearchInternal(pendingZone2SearchPoints, pendingZone2SearchDuration);
                        return;
                    }

                    if (pendingZone2SearchDuration > 0.01f)
                        investigateDurationOverride = pendingZone2SearchDuration;
                }
            }
        }
        else
        {
            investigateTimer += Time.deltaTime;
            lookAroundTimer += Time.deltaTime;

            // The enemy sweeps its facing 50 degrees either side of the arrival yaw, and one full
            // sweep takes about 5.2 seconds (2π / 1.2).
            float swing = Mathf.Sin(lookAroundTimer * 1.2f) * 50f;
            transform.rotation = Quaternion.Euler(0f, investigateLookBaseYaw + swing, 0f);

            float waitDuration = investigateDurationOverride > 0.01f ? investigateDurationOverride : investigateDuration;
            if (investigateTimer >= waitDuration)
            {
                StartReturnToPatrol();
            }
        }
    }

    /// <summary>
    /// Chase speed is used only when a hidden player was actually detected; the inspector path
    /// walks at searchSpeed.
    /// </summary>
    private void UpdateMoveToHidingEntranceState()
    {
        agent.speed = IsHidingDetectionActive() && hidingPlayerDetected
            ? GetActiveChaseSpeed()
            : searchSpeed;
        agent.isStopped = false;

        Vector3 entrancePos = GetHidingEntrancePosition();
        agent.SetDestination(entrancePos);

        if (!agent.pathPending)
        {
            // When the entrance cannot be reached, a detected player within
            // entranceArrivalDistance or normalHidingDetectionDistance still counts as found, for
            // example 4 units away with the default of 6. Otherwise the enemy starts searching
            // from where it stands.
            if (agent.pathStatus == NavMeshPathStatus.PathPartial ||
                agent.pathStatus == NavMeshPathStatus.PathInvalid)
            {
                if (IsHidingDetectionActive() && hidingPlayerDetected)
                {
                    float distToHide = Vector3.Distance(transform.position, GetHidingEntrancePosition());
                    if (distToHide <= entranceArrivalDistance || distToHide <= normalHidingDetectionDistance)
                    {
                        if (TryHandleDetectedHidingArrival()) return;
                    }
                }

                StartSearchAroundHidingSpot();
                return;
            }
        }

        // On a normal arrival, the detection path is tried first; if it has nothing to do, the
        // enemy stops to inspect the entrance.
        if (!agent.pathPending && agent.remainingDistance <= entranceArrivalDistance)
        {
            if (TryHandleDetectedHidingArrival()) return;

            currentState = EnemyState.InspectHidingEntrance;
            inspectTimer = 0f;
            breathingTimer = 0f;
            agent.isStopped = true;
            if (agent.isOnNavMesh) agent.ResetPath();
        }
    }

    /// <summary>
    /// The enemy turns toward the player's current position, not toward the entrance, at a Slerp
    /// rate of 3 per second, while breathing plays.
    /// </summary>
    private void UpdateInspectHidingEntranceState()
    {
        inspectTimer += Time.deltaTime;
        PlayBreathingSound();

        if (target != null)
        {
            Vector3 direction = (target.position - transform.position).normalized;
            direction.y = 0;
            if (direction != Vector3.zero)
            {
                Quaternion lookRotation = Quaternion.LookRotation(direction);
                transform.rotation = Quaternion.Slerp(transform.rotation, lookRotation, Time.deltaTime * 3f);
            }
        }

        if (inspectTimer >= inspectEntranceDuration)
        {
            StartSearchAroundHidingSpot();
        }
    }

    private void UpdateSearchAroundHidingSpotState()
    {
        // A detected hidden player whose entrance is reached during the search is still reported,
        // once.
        if (IsHidingDetectionActive() && hidingPlayerDetected && !hidingFoundRaised &&
            Vector3.Distance(transform.position, GetHidingEntrancePosition()) <= entranceArrivalDistance)
        {
            if (TryHandleDetectedHidingArrival()) return;
        }

        // Zone2 sight is tried only during or after a custom search, and TryZone2SightToChase also
        // needs the director's alert level to be above Normal.
        if ((zone2CustomSearchActive || zone2SightDuringSearch) && TryZone2SightToChase())
        {
            return;
        }

        agent.speed = zone2CustomSearchActive ? GetEffectivePatrolSpeed() : searchSpeed;
        agent.isStopped = false;

        searchTimer += Time.deltaTime;
        PlayBreathingSound();

        // The search ends on time: with no override and the default of 12 seconds, ReturnToPatrol
        // starts at 12 s. An override of 0.01 or less counts as no override.
        float effectiveSearchDuration = searchDurationOverride > 0.01f ? searchDurationOverride : searchDuration;
        if (effectiveSearchDuration > 0f && searchTimer >= effectiveSearchDuration)
        {
            StartReturnToPatrol();
            return;
        }

        Transform[] activePoints = GetActiveHidingSearchPoints();
        // With no points, the enemy waits at the entrance for waitTimeAtSearchPoint and then gives
        // up and returns to patrol.
        if (activePoints == null || activePoints.Length == 0)
        {
            agent.SetDestination(GetHidingEntrancePosition());

            if (!agent.pathPending && agent.remainingDistance <= entranceArrivalDistance)
            {
                searchWaitTimer += Time.deltaTime;
                if (searchWaitTimer >= waitTimeAtSearchPoint)
                {
                    searchWaitTimer = 0f;
                    StartReturnToPatrol();
                }
            }
            return;
        }

        // Each search starts with currentSearchPointIndex at 0, and only AdvanceSearchPoint moves
        // it, wrapping at the end of the array.
        Transform targetPoint = activePoints[currentSearchPointIndex];
        // A null point is skipped by moving on to the next one on the following frame.
        if (targetPoint == null)
        {
            AdvanceSearchPoint();
            return;
        }

        agent.SetDestination(targetPoint.position);

        if (!agent.pathPending)
        {
            // Unreachable points are skipped rather than walked toward partway.
            if (agent.pathStatus == NavMeshPathStatus.PathPartial ||
                agent.pathStatus == NavMeshPathStatus.PathInvalid)
            {
                AdvanceSearchPoint();
                return;
            }
        }

        // At a point, the enemy turns toward the entrance, waits, then moves on to the next point,
        // cycling until the search timer ends the search.
        if (!agent.pathPending && agent.remainingDistance <= searchPointArrivalDistance)
        {
            Transform entrancePoint = GetActiveHidingEntrancePoint();
            if (entrancePoint != null)
            {
                Vector3 dirToEntrance = (entrancePoint.position - transform.position).normalized;
                dirToEntrance.y = 0;
                if (dirToEntrance != Vector3.zero)
                {
                    Quaternion lookRotation = Quaternion.LookRotation(dirToEntrance);
                    transform.rotation = Quaternion.Slerp(transform.rotation, lookRotation, Time.deltaTime * 2f);
                }
            }

            searchWaitTimer += Time.deltaTime;
            if (searchWaitTimer >= waitTimeAtSearchPoint)
            {
                searchWaitTimer = 0f;
                AdvanceSearchPoint();
            }
        }
    }

    /// <summary>
    /// Zone2 sight can break off the walk back and start a chase.
    /// </summary>
    private void UpdateReturnToPatrolState()
    {
        if (TryZone2SightToChase()) return;

        agent.speed = GetEffectivePatrolSpeed();
        agent.isStopped = false;

        Vector3 returnPosition = GetReturnPosition();
        agent.SetDestination(returnPosition);

        // On arrival, patrol resumes from the waypoint nearest the return point rather than from
        // the previous index.
        if (!agent.pathPending && agent.remainingDistance <= returnArrivalDistance)
        {
            currentWaypointIndex = GetNearestWaypointIndex();
            waitTimer = 0f;
            detectionTimer = 0f;

            searchTimer = 0f;
            searchWaitTimer = 0f;
            inspectTimer = 0f;
            breathingTimer = 0f;
            ClearActiveHidingSpotReferences();

            currentState = EnemyState.Patrol;
        }
    }

    /// <summary>
    /// An out-of-range index, for example after the route became shorter, restarts the route at 0.
    /// </summary>
    private void PatrolBehavior()
    {
        Transform[] wps = GetActiveWaypoints();
        if (wps == null || wps.Length == 0) return;

        agent.speed = GetEffectivePatrolSpeed();
        agent.isStopped = false;

        if (currentWaypointIndex < 0 || currentWaypointIndex >= wps.Length)
        {
            currentWaypointIndex = 0;
        }

        Transform targetWaypoint = wps[currentWaypointIndex];
        if (targetWaypoint == null) return;

        // The destination is re-issued only when it is more than 1 unit off, which keeps the agent
        // from recomputing its path every frame.
        if (Vector3.Distance(agent.destination, targetWaypoint.position) > 1.0f)
        {
            agent.SetDestination(targetWaypoint.position);
        }

        if (!agent.pathPending && agent.remainingDistance < 0.5f)
        {
            waitTimer += Time.deltaTime;
            if (waitTimer >= waitTimeAtPoint)
            {
                waitTimer = 0f;
                int count = wps.Length;
                // Adding count before the modulo keeps a backward step non-negative: with 4
                // waypoints, index 0 and direction -1 give (0 - 1 + 4) % 4 = 3.
                currentWaypointIndex = (currentWaypointIndex + patrolDirection + count) % count;
            }
        }
    }

    /// <summary>
    /// TryZone2SightToChase also drives this method, so the same delay and hide cooldown apply
    /// there. With detectionDelay 0.2 at 60 frames per second, the chase starts after about 12
    /// straight frames of sight.
    /// </summary>
    private void CheckNormalDetection()
    {
        if (hideCooldownTimer > 0f) return;

        if (CheckVisibility())
        {
            detectionTimer += Time.deltaTime;
            EnemyState chaseState = forcedChaseActive ? EnemyState.ForcedChase : EnemyState.Chase;
            // The currentState check stops an ongoing chase from replaying the spotting sound and
            // the chase music.
            if (detectionTimer >= detectionDelay && currentState != chaseState)
            {
                currentState = chaseState;
                reactionTimer = 0f; // 視認反応を中断し即時追跡

                ClearActiveHidingSpotReferences();
                ClearZone2InvestigateFlags();

                RememberSeenTarget();
                lostSightTimer = 0f;

                if (spottingSE != null && audioSource != null)
                    audioSource.PlayOneShot(spottingSE);

                if (zone2Director != null)
                    Debug.Log("[Zone2Enemy] Player sighted -> Chase");

                if (BGMManager.Instance != null)
                    BGMManager.Instance.PlayChaseBGM();
            }
        }
        else
        {
            detectionTimer = 0f;
        }
    }

    /// <summary>
    /// With hiding detection active, a hiding player is never seen; with it off, the tracker is
    /// ignored and the raw test alone decides.
    /// </summary>
    private bool CheckVisibility()
    {
        if (IsHidingDetectionActive() && PlayerHidingTracker.IsHiding)
            return false;

        return EvaluateRawVisibility();
    }

    /// <summary>
    /// There are three tiers: within proximityRadius the player is always seen, beyond
    /// sightDistance never, and in between only inside half of viewAngle and with a clear ray.
    /// </summary>
    private bool EvaluateRawVisibility()
    {
        if (target == null) return false;

        Vector3 directionToTarget = target.position - transform.position;
        float distanceToTarget = directionToTarget.magnitude;

        if (distanceToTarget <= proximityRadius) return true;

        if (distanceToTarget <= sightDistance)
        {
            float angle = Vector3.Angle(transform.forward, directionToTarget);
            if (angle < viewAngle / 2f)
            {
                // The ray runs from 1.5 units up and 0.5 ahead of the enemy to 1.2 units above the
                // player's position.
                Vector3 rayStart = transform.position + Vector3.up * 1.5f + transform.forward * 0.5f;
                Vector3 rayEnd = target.position + Vector3.up * 1.2f;
                Vector3 rayDirection = rayEnd - rayStart;

                // A hit on the player, on a child of it or on anything tagged Player counts as
                // seen; any other hit is a blocker. No hit at all means nothing blocked the ray.
                if (Physics.Raycast(rayStart, rayDirection, out RaycastHit hit, rayDirection.magnitude, obstacleMask))
                {
                    if (hit.transform == target || hit.transform.IsChildOf(target) || hit.collider.CompareTag("Player"))
                        return true;

                    return false;
                }
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Keeps heading for the player's live position even without sight. When movement is paused or
    /// the agent cannot be used, it neither records a sighting nor tries a catch.
    /// </summary>
    private void ChaseBehaviorPermanent()
    {
        if (target == null) return;
        if (!ApplyChaseLocomotion(target.position)) return;

        if (CheckVisibility())
        {
            RememberSeenTarget();
            TryCatchIfVisible();
        }
    }

    private void UpdateChaseWithLoseSight()
    {
        if (target == null) return;

        // While an outside system pauses chase movement, the enemy stays stopped but keeps
        // refreshing its memory, and lostSightTimer does not run.
        if (externalChaseMovePaused)
        {
            ApplyChaseLocomotion(hasLastSeenPosition ? lastSeenPosition : transform.position);
            if (CheckVisibility())
            {
                RememberSeenTarget();
                lostSightTimer = 0f;
            }
            return;
        }

        if (CheckVisibility())
        {
            RememberSeenTarget();
            lostSightTimer = 0f;
            ApplyChaseLocomotion(target.position);
            TryCatchIfVisible();
        }
        else if (IsHidingDetectionActive() && hidingPlayerDetected && knownHidingSpot != null)
        {
            // When the player hid in a known spot during the chase, the enemy goes to that spot
            // instead of counting down lost sight.
            BeginMoveToDetectedHidingSpot(knownHidingSpot);
        }
        else
        {
            lostSightTimer += Time.deltaTime;
            // If sight is lost with no memory at all, the enemy's own position stands in, so the
            // investigation starts where it already is.
            if (!hasLastSeenPosition)
            {
                lastSeenPosition = transform.position;
                hasLastSeenPosition = true;
                lastSeenTime = Time.time;
            }

            ApplyChaseLocomotion(lastSeenPosition);

            // For example, with hiding detection active and the default of 8 s, the enemy heads
            // for the last seen point for 8 seconds before it starts investigating.
            if (lostSightTimer >= GetLoseSightGraceTime())
            {
                StartInvestigateLastSeen();
            }
        }
    }

    private void RememberSeenTarget()
    {
        if (target == null) return;

        lastSeenPosition = target.position;
        hasLastSeenPosition = true;
        lastSeenTime = Time.time;
    }

    /// <summary>
    /// Without a last seen position, no destination is set here; the state handler then steers
    /// toward lastSeenPosition every frame.
    /// </summary>
    private void StartInvestigateLastSeen()
    {
        currentState = EnemyState.InvestigateLastSeen;
        investigateTimer = 0f;
        arrivedAtLastSeen = false;
        lookAroundTimer = 0f;
        detectionTimer = 0f;

        agent.isStopped = false;
        agent.speed = investigateSpeedOverride > 0.01f ? investigateSpeedOverride : searchSpeed;

        if (hasLastSeenPosition)
        {
            agent.SetDestination(lastSeenPosition);
        }
    }

    /// <summary>
    /// The shorter overloads fill in investigateDuration and searchSpeed.
    /// </summary>
    public void InvestigateNoise(Vector3 worldPosition)
    {
        InvestigateNoise(worldPosition, investigateDuration);
    }

    public void InvestigateNoise(Vector3 worldPosition, float duration)
    {
        InvestigateNoise(worldPosition, duration, searchSpeed);
    }

    public void InvestigateNoise(Vector3 worldPosition, float duration, float moveSpeed)
    {
        if (!CanInvestigateNoise()) return;

        Vector3 point = worldPosition;
        if (NavMesh.SamplePosition(worldPosition, out NavMeshHit hit, 2.5f, NavMesh.AllAreas))
        {
            point = hit.position;
        }

        lastSeenPosition = point;
        hasLastSeenPosition = true;
        convertInvestigateArrivalToSearch = false;
        pendingZone2SearchPoints = null;
        pendingZone2SearchDuration = 0f;
        investigateDurationOverride = duration > 0.01f ? duration : investigateDuration;
        investigateSpeedOverride = moveSpeed;

        // A second noise during an investigation re-targets the walk, or restarts it when the new
        // point is more than lastSeenArrivalDistance + 0.5 (1.5 by default) away. A closer noise
        // only updates duration and speed, and the look-around timer keeps running.
        if (currentState == EnemyState.InvestigateLastSeen)
        {
            if (!arrivedAtLastSeen)
            {
                agent.isStopped = false;
                agent.SetDestination(point);
            }
            else if (Vector3.Distance(transform.position, point) > lastSeenArrivalDistance + 0.5f)
            {
                arrivedAtLastSeen = false;
                investigateTimer = 0f;
                agent.isStopped = false;
                agent.SetDestination(point);
            }
        }
        else
        {
            StartInvestigateLastSeen();
        }
    }

    /// <summary>
    /// A catch needs sight, a distance within catchDistance (1.5 by default), an elapsed cooldown
    /// and an idle controller; the cooldown is set before the sequence starts.
    /// </summary>
    private void TryCatchIfVisible()
    {
        if (target == null) return;
        if (!CheckVisibility()) return;

        float dist = Vector3.Distance(transform.position, target.position);

        if (dist <= catchDistance && currentCooldown <= 0f && catchController != null)
        {
            if (catchController.IsRunning) return;

            currentCooldown = captureCooldown;
            catchController.StartCatchSequence();
        }
    }

    /// <summary>
    /// Called every frame by the inspect and search handlers; the timer accumulates, so one clip
    /// plays per breathingInterval.
    /// </summary>
    private void PlayBreathingSound()
    {
        if (breathingSE == null || audioSource == null) return;

        breathingTimer += Time.deltaTime;
        if (breathingTimer >= breathingInterval)
        {
            breathingTimer = 0f;
            audioSource.PlayOneShot(breathingSE);
        }
    }

    /// <summary>
    /// The agent is not touched here; UpdateSearchAroundHidingSpotState sets speed and destination
    /// on the next frame.
    /// </summary>
    private void StartSearchAroundHidingSpot()
    {
        currentState = EnemyState.SearchAroundHidingSpot;
        searchTimer = 0f;
        searchWaitTimer = 0f;
        currentSearchPointIndex = 0;
        detectionTimer = 0f;
        breathingTimer = 0f;
    }

    /// <summary>
    /// The index wraps to 0 after the last point, so with 3 points index 2 goes to 0.
    /// </summary>
    private void AdvanceSearchPoint()
    {
        searchWaitTimer = 0f;

        Transform[] activePoints = GetActiveHidingSearchPoints();
        if (activePoints == null || activePoints.Length == 0) return;

        currentSearchPointIndex++;

        if (currentSearchPointIndex >= activePoints.Length)
        {
            currentSearchPointIndex = 0;
        }
    }

    private Transform GetActiveHidingEntrancePoint()
    {
        if (activeHidingEntrancePoint != null)
            return activeHidingEntrancePoint;
        return hidingSpotEntrancePoint;
    }

    private Transform[] GetActiveHidingSearchPoints()
    {
        if (activeHidingSearchPoints != null && activeHidingSearchPoints.Length > 0)
            return activeHidingSearchPoints;
        return hidingSearchPoints;
    }

    /// <summary>
    /// The fallback chain is: the active or inspector entrance, then the first search point, then
    /// the enemy's own position, which makes a spot with no points count as reached at once.
    /// </summary>
    private Vector3 GetHidingEntrancePosition()
    {
        Transform entrance = GetActiveHidingEntrancePoint();
        if (entrance != null)
            return entrance.position;

        Transform[] points = GetActiveHidingSearchPoints();
        if (points != null && points.Length > 0 && points[0] != null)
            return points[0].position;

        return transform.position;
    }

    /// <summary>
    /// Drops both hiding paths' references and the detection memory; every return to chasing calls
    /// this, and so does arriving back at patrol.
    /// </summary>
    private void ClearActiveHidingSpotReferences()
    {
        activeHidingEntrancePoint = null;
        activeHidingSearchPoints = null;
        knownHidingSpot = null;
        debugKnownHidingSpot = null;
        hidingPlayerDetected = false;
        hidingFoundRaised = false;
    }

    /// <summary>
    /// Public exit from any state: it ends a forced chase, switches the music back, clears timers
    /// and Zone2 overrides, then notifies the Zone2 director and the Zone3 ramp if present. Hiding
    /// references stay until the enemy arrives back.
    /// </summary>
    public void StartReturnToPatrol()
    {
        Debug.Log("✅ [Enemy AI] StartReturnToPatrol が呼び出されました！");

        forcedChaseActive = false;
        if (BGMManager.Instance != null) BGMManager.Instance.PlayNormalBGM();

        detectionTimer = 0f;
        waitTimer = 0f;
        searchTimer = 0f;
        searchWaitTimer = 0f;
        breathingTimer = 0f;
        inspectTimer = 0f;
        lostSightTimer = 0f;
        investigateTimer = 0f;
        arrivedAtLastSeen = false;
        investigateDurationOverride = 0f;
        ClearZone2InvestigateFlags();
        reactionTimer = 0f;
        zone2CustomSearchActive = false;
        zone2SightDuringSearch = false;

        currentState = EnemyState.ReturnToPatrol;

        // ゾーン2捜索状態のリセット通知
        if (zone2Director != null)
        {
            zone2Director.HandleReturnToPatrol();
        }

        Zone3ChaseRampController ramp = GetZone3Ramp();
        if (ramp != null)
        {
            ramp.EndZone3Chase();
        }
    }

    /// <summary>
    /// Returns patrolReturnPoint if set, else the nearest waypoint, else the enemy's own position,
    /// which makes arrival immediate.
    /// </summary>
    private Vector3 GetReturnPosition()
    {
        if (patrolReturnPoint != null) return patrolReturnPoint.position;

        Transform[] wps = GetActiveWaypoints();
        if (wps != null && wps.Length > 0)
        {
            Transform wp = wps[GetNearestWaypointIndex()];
            if (wp != null) return wp.position;
        }

        return transform.position;
    }

    /// <summary>
    /// Null entries are skipped; if every entry is null, the result is 0.
    /// </summary>
    private int GetNearestWaypointIndex()
    {
        Transform[] wps = GetActiveWaypoints();
        if (wps == null || wps.Length == 0) return 0;

        int bestIndex = 0;
        float bestDistance = Mathf.Infinity;

        for (int i = 0; i < wps.Length; i++)
        {
            if (wps[i] == null) continue;
            float dist = Vector3.Distance(transform.position, wps[i].position);
            if (dist < bestDistance)
            {
                bestDistance = dist;
                bestIndex = i;
            }
        }
        return bestIndex;
    }

    /// <summary>
    /// Feeds the agent's desired speed to the animator. Speeds below 0.1 snap to 0, and SmoothDamp
    /// over about 0.15 s blends starts and stops.
    /// </summary>
    private void UpdateAnimation()
    {
        if (animator == null || agent == null) return;

        float currentAnimSpeed = animator.GetFloat(speedParamName);
        float targetSpeed = agent.desiredVelocity.magnitude;

        if (targetSpeed < 0.1f) targetSpeed = 0f;

        float smoothedSpeed = Mathf.SmoothDamp(currentAnimSpeed, targetSpeed, ref animSpeedVelocity, 0.15f);
        animator.SetFloat(speedParamName, smoothedSpeed);
    }

    // =========================================================
    // Cutscene / Sequence Freeze & Locomotion Control Methods
    // =========================================================

    /// <summary>
    /// 敵の移動を瞬時に凍結し、幻のすれ違い処理中の無駄な計算（カクつき）を完全に排除する。
    /// </summary>
    public void FreezeCompletely()
    {
        // A repeated call returns here so the cached values are not overwritten with the frozen
        // ones.
        if (frozen) return;
        frozen = true;

        if (agent != null && agent.isActiveAndEnabled)
        {
            cachedUpdatePos = agent.updatePosition;
            cachedUpdateRot = agent.updateRotation;
            cachedIsStopped = agent.isStopped;
            cachedSpeed = agent.speed;

            agent.isStopped = true;
            agent.updatePosition = false;
            agent.updateRotation = false;
            agent.speed = 0f;
            agent.velocity = Vector3.zero;
        }

        if (animator != null)
        {
            animator.SetFloat(speedParamName, 0f);
        }

        // The SmoothDamp velocity is zeroed so the walk blend carries no momentum after
        // unfreezing.
        animSpeedVelocity = 0f;
    }

    /// <summary>
    /// FreezeCompletely で退避した agent の移動状態だけを戻す。
    /// 元々 frozen でなかった場合は何もしない（安全側）。
    /// </summary>
    public void UnfreezeOnly()
    {
        // Only the agent settings come back; velocity stays at the zero set on freeze, and the
        // state machine resumes where it was left.
        if (!frozen) return;
        frozen = false;

        if (agent != null && agent.isActiveAndEnabled)
        {
            agent.updatePosition = cachedUpdatePos;
            agent.updateRotation = cachedUpdateRot;
            agent.speed = cachedSpeed;
            agent.isStopped = cachedIsStopped;
        }
    }

    private Renderer[] renderers;
    private Collider[] colliders;

    /// <summary>
    /// 敵の全レンダラーと当たり判定を一括して表示/非表示にする。
    /// </summary>
    public void SetBodyVisible(bool visible)
    {
        if (renderers != null)
        {
            foreach (var r in renderers)
            {
                if (r != null) r.enabled = visible;
            }
        }

        if (colliders != null)
        {
            foreach (var c in colliders)
            {
                if (c != null) c.enabled = visible;
            }
        }
    }

    /// <summary>
    /// NavMeshAgent を強制ワープして座標のズレ（硬直）を防ぐ。
    /// </summary>
    public void ForceWarp(Vector3 pos)
    {
        // Warp moves the agent without pathing; off the NavMesh, only the transform is moved.
        if (agent != null && agent.isActiveAndEnabled && agent.isOnNavMesh)
        {
            agent.Warp(pos);
        }
        else
        {
            transform.position = pos;
        }
    }

    /// <summary>
    /// 外部から呼ばれる即時追跡再開。
    /// </summary>
    public void ResumeChaseImmediate()
    {
        // Restores chasing without detectionDelay, without the spotting sound and without music,
        // and records the player's current position as seen.
        if (agent == null || !agent.isActiveAndEnabled || target == null) return;

        currentState = forcedChaseActive ? EnemyState.ForcedChase : EnemyState.Chase;
        ClearActiveHidingSpotReferences();
        ClearZone2InvestigateFlags();
        lostSightTimer = 0f;
        RememberSeenTarget();
        ApplyChaseLocomotion(target.position);
    }

    /// <summary>
    /// Sets the catch cooldown to its full value, so no catch can start for captureCooldown
    /// seconds, and puts the enemy back into Patrol with lastState matched, which skips the change
    /// log. forcedChaseActive is left as it is.
    /// </summary>
    public void ResetCooldown()
    {
        currentCooldown = captureCooldown;
        detectionTimer = 0f;
        hideCooldownTimer = 0f;

        searchTimer = 0f;
        searchWaitTimer = 0f;
        inspectTimer = 0f;
        breathingTimer = 0f;
        waitTimer = 0f;
        currentSearchPointIndex = 0;
        ClearActiveHidingSpotReferences();

        currentState = EnemyState.Patrol;
        lastState = EnemyState.Patrol;

        if (agent != null && agent.isActiveAndEnabled)
        {
            agent.isStopped = false;
            // Plain patrolSpeed is set here; PatrolBehavior applies the multiplier on its next
            // run.
            agent.speed = patrolSpeed;
        }
    }

    public void FacePlayerImmediate()
    {
        if (target == null) return;
        Vector3 dir = target.position - transform.position;
        dir.y = 0f;
        // Returns early when the player is on or straight above the enemy, where LookRotation
        // would get a zero vector.
        if (dir.sqrMagnitude < 0.0001f) return;
        transform.rotation = Quaternion.LookRotation(dir.normalized);
    }

    /// <summary>
    /// Stops the enemy and turns it toward the player; the lock holds patrol, noise and Zone2 sight
    /// until StartForcedChase clears it.
    /// </summary>
    public void BeginScriptedSighting()
    {
        scriptedSightingLock = true;
        detectionTimer = 0f;

        if (agent != null && agent.isActiveAndEnabled && agent.isOnNavMesh)
        {
            agent.isStopped = true;
            agent.ResetPath();
        }

        FacePlayerImmediate();
    }

    public void StartForcedChase()
    {
        if (frozen || target == null || agent == null || !agent.isOnNavMesh) return;
        // A scripted sighting ends here, also one begun again during a forced chase.
        scriptedSightingLock = false;
        // Calling this again during a forced chase has no other effect.
        if (currentState == EnemyState.ForcedChase) return;

        forcedChaseActive = true;
        currentState = EnemyState.ForcedChase;

        ClearActiveHidingSpotReferences();
        ClearZone2InvestigateFlags();
        reactionTimer = 0f;

        detectionTimer = 0f;
        waitTimer = 0f;
        searchTimer = 0f;
        searchWaitTimer = 0f;
        inspectTimer = 0f;
        breathingTimer = 0f;
        lostSightTimer = 0f;
        RememberSeenTarget();

        ApplyChaseLocomotion(target.position);

        if (spottingSE != null && audioSource != null)
            audioSource.PlayOneShot(spottingSE);

        if (BGMManager.Instance != null)
            BGMManager.Instance.PlayChaseBGM();

        Zone3ChaseRampController ramp = GetZone3Ramp();
        if (ramp != null)
        {
            ramp.BeginZone3Chase();
        }
    }

    /// <summary>
    /// With detection active, this forwards to the detection path using the tracker's current spot.
    /// Otherwise it starts the inspector search, unless a search is already underway, and blocks
    /// normal detection for hideCooldownDuration.
    /// </summary>
    public void PlayerEnteredHidingSpot()
    {
        if (IsHidingDetectionActive())
        {
            HandlePlayerEnteredHidingSpot(PlayerHidingTracker.CurrentSpot);
            return;
        }

        if (frozen) return;
        if (currentState == EnemyState.MoveToHidingEntrance ||
            currentState == EnemyState.InspectHidingEntrance ||
            currentState == EnemyState.SearchAroundHidingSpot)
            return;

        // Clearing the active references makes GetHidingEntrancePosition use the inspector
        // entrance and search points.
        ClearActiveHidingSpotReferences();
        ClearZone2InvestigateFlags();
        currentState = EnemyState.MoveToHidingEntrance;
        detectionTimer = 0f;
        waitTimer = 0f;
        searchTimer = 0f;
        searchWaitTimer = 0f;
        inspectTimer = 0f;
        breathingTimer = 0f;
        hideCooldownTimer = hideCooldownDuration;

        agent.isStopped = false;
        agent.speed = searchSpeed;
        agent.SetDestination(GetHidingEntrancePosition());
    }

    /// <summary>
    /// Works like the parameterless form, but the given points become the active ones; under
    /// detection, they are first written into the tracker's current spot.
    /// </summary>
    public void PlayerEnteredHidingSpot(Transform entrancePoint, Transform[] searchPoints)
    {
        if (IsHidingDetectionActive())
        {
            var spot = PlayerHidingTracker.CurrentSpot;
            if (spot != null)
                spot.Configure(entrancePoint, searchPoints);
            HandlePlayerEnteredHidingSpot(spot);
            return;
        }

        if (frozen) return;
        if (currentState == EnemyState.MoveToHidingEntrance ||
            currentState == EnemyState.InspectHidingEntrance ||
            currentState == EnemyState.SearchAroundHidingSpot)
            return;

        ClearZone2InvestigateFlags();

        activeHidingEntrancePoint = entrancePoint;
        activeHidingSearchPoints = searchPoints;

        currentState = EnemyState.MoveToHidingEntrance;
        detectionTimer = 0f;
        waitTimer = 0f;
        searchTimer = 0f;
        searchWaitTimer = 0f;
        inspectTimer = 0f;
        breathingTimer = 0f;
        hideCooldownTimer = hideCooldownDuration;

        agent.isStopped = false;
        agent.speed = searchSpeed;
        agent.SetDestination(GetHidingEntrancePosition());
    }

    public bool IsChasing => currentState == EnemyState.Chase || currentState == EnemyState.ForcedChase;

    public void BindZone2Director(Zone2EnemyDirector director)
    {
        zone2Director = director;
    }

    /// <summary>
    /// Noise is ignored while frozen, scripted, chasing or without a usable agent. The hiding
    /// states block it unless a custom point search is running.
    /// </summary>
    public bool CanInvestigateNoise()
    {
        if (frozen) return false;
        if (scriptedSightingLock) return false;
        if (agent == null || !agent.isActiveAndEnabled || !agent.isOnNavMesh) return false;
        if (IsChasing) return false;

        if (currentState == EnemyState.MoveToHidingEntrance ||
            currentState == EnemyState.InspectHidingEntrance ||
            currentState == EnemyState.SearchAroundHidingSpot)
        {
            if (!zone2CustomSearchActive) return false;
        }

        return true;
    }

    /// <summary>
    /// Sets the direction to -1 and steps the index back at once, so index 2 of 5 becomes 1. The
    /// new destination is issued only in active Patrol with no reaction pause; otherwise patrol
    /// picks it up later.
    /// </summary>
    public void ReversePatrolDirection()
    {
        patrolDirection = -1;

        Transform[] wps = GetActiveWaypoints();
        if (wps == null || wps.Length == 0) return;

        int count = wps.Length;
        if (currentWaypointIndex < 0 || currentWaypointIndex >= count)
            currentWaypointIndex = 0;
        currentWaypointIndex = (currentWaypointIndex + patrolDirection + count) % count;
        waitTimer = 0f;

        if (currentState != EnemyState.Patrol) return;
        if (agent == null || !agent.isActiveAndEnabled || !agent.isOnNavMesh) return;
        if (reactionTimer > 0f) return;

        Transform targetWaypoint = wps[currentWaypointIndex];
        if (targetWaypoint != null)
            agent.SetDestination(targetWaypoint.position);
    }

    /// <summary>
    /// For example, 1.5 with patrolSpeed 2 gives a patrol speed of 3; zero or negative input
    /// becomes 0.01.
    /// </summary>
    public void SetPatrolSpeedMultiplier(float multiplier)
    {
        patrolSpeedMultiplier = Mathf.Max(0.01f, multiplier);
    }

    /// <summary>
    /// Builds a new array from the current route plus the extras, so 3 waypoints and 2 extras give
    /// 5, with the extras at indices 3 and 4. The inspector array is not changed, and repeated
    /// calls keep appending.
    /// </summary>
    public void AppendPatrolWaypoints(Transform[] extra)
    {
        if (extra == null || extra.Length == 0) return;

        Transform[] current = GetActiveWaypoints();
        int oldLength = current != null ? current.Length : 0;
        int addLength = extra.Length;

        Transform[] merged = new Transform[oldLength + addLength];
        for (int i = 0; i < oldLength; i++)
            merged[i] = current[i];
        for (int i = 0; i < addLength; i++)
            merged[oldLength + i] = extra[i];

        runtimePatrolWaypoints = merged;
    }

    /// <summary>
    /// Ignored for pauses of 0.01 s or less, during a chase and while frozen; only
    /// UpdatePatrolState counts the pause down.
    /// </summary>
    public void TriggerReactionPause(float duration)
    {
        if (duration <= 0.01f) return;
        if (IsChasing) return;
        if (frozen) return;

        reactionTimer = duration;

        if (agent != null && agent.isActiveAndEnabled && agent.isOnNavMesh)
        {
            agent.isStopped = true;
        }
    }

    /// <summary>
    /// Walks to the sampled point at walkSpeed. On arrival, UpdateInvestigateLastSeenState switches
    /// to a custom point search with searchPoints and searchDur, or looks around for searchDur when
    /// no points are given.
    /// </summary>
    public void StartWalkInvestigateThenSearch(Vector3 worldPosition, float walkSpeed, Transform[] searchPoints, float searchDur)
    {
        if (!CanInvestigateNoise()) return;

        Vector3 point = worldPosition;
        if (NavMesh.SamplePosition(worldPosition, out NavMeshHit hit, 2.5f, NavMesh.AllAreas))
        {
            point = hit.position;
        }

        lastSeenPosition = point;
        hasLastSeenPosition = true;
        convertInvestigateArrivalToSearch = true;
        pendingZone2SearchPoints = searchPoints;
        pendingZone2SearchDuration = searchDur;
        investigateSpeedOverride = walkSpeed;
        investigateDurationOverride = searchDur > 0.01f ? searchDur : investigateDuration;
        zone2CustomSearchActive = false;

        StartInvestigateLastSeen();
    }

    /// <summary>
    /// The same guards as noise apply, except that a running hiding search or a scripted sighting
    /// does not block a custom search.
    /// </summary>
    public void StartCustomPointSearch(Transform[] searchPoints, float duration)
    {
        if (frozen) return;
        if (agent == null || !agent.isActiveAndEnabled || !agent.isOnNavMesh) return;
        if (IsChasing) return;

        StartCustomPointSearchInternal(searchPoints, duration);
    }

    /// <summary>
    /// The first search point doubles as the entrance, so the detection arrival check and the turn
    /// toward the entrance use it. An empty or null array keeps whatever points were active before.
    /// </summary>
    private void StartCustomPointSearchInternal(Transform[] searchPoints, float duration)
    {
        zone2CustomSearchActive = true;
        zone2SightDuringSearch = true;
        searchDurationOverride = duration > 0.01f ? duration : searchDuration;
        convertInvestigateArrivalToSearch = false;
        pendingZone2SearchPoints = null;
        pendingZone2SearchDuration = 0f;
        investigateSpeedOverride = 0f;

        if (searchPoints != null && searchPoints.Length > 0)
        {
            activeHidingSearchPoints = searchPoints;
            activeHidingEntrancePoint = searchPoints[0];
        }

        StartSearchAroundHidingSpot();
    }

    private Transform[] GetActiveWaypoints()
    {
        if (runtimePatrolWaypoints != null && runtimePatrolWaypoints.Length > 0)
            return runtimePatrolWaypoints;
        return waypoints;
    }

    private float GetEffectivePatrolSpeed()
    {
        return patrolSpeed * patrolSpeedMultiplier;
    }

    private void ClearZone2InvestigateFlags()
    {
        convertInvestigateArrivalToSearch = false;
        pendingZone2SearchPoints = null;
        pendingZone2SearchDuration = 0f;
        investigateSpeedOverride = 0f;
        searchDurationOverride = 0f;
    }

    private bool TryZone2SightToChase()
    {
        // Sight can interrupt a search only for enemies bound to a Zone2 director whose alert
        // level is above Normal.
        if (zone2Director == null) return false;
        if (zone2Director.CurrentAlert == Zone2EnemyDirector.Zone2AlertLevel.Normal)
            return false;

        if (scriptedSightingLock) return false;

        // Returns true only when this call moved the enemy into a chase; the detection delay still
        // applies, so it takes several frames of sight.
        EnemyState before = currentState;
        CheckNormalDetection();
        return currentState != before && IsChasing;
    }

    /// <summary>
    /// Any value below 0.01, including the -1 default, means no override, and chaseSpeed is used.
    /// </summary>
    private float externalChaseSpeed = -1f;

    public void SetExternalChaseSpeed(float speed)
    {
        externalChaseSpeed = speed;
    }

    public void ClearExternalChaseSpeed()
    {
        externalChaseSpeed = -1f;
    }

    /// <summary>
    /// Stops the agent at once; unpausing restarts it unless the enemy is frozen, and the chase
    /// handler re-applies a destination on the next frame.
    /// </summary>
    public void SetChaseLocomotionPaused(bool paused)
    {
        externalChaseMovePaused = paused;

        if (agent == null || !agent.isActiveAndEnabled || !agent.isOnNavMesh)
            return;

        if (paused)
        {
            agent.isStopped = true;
            agent.velocity = Vector3.zero;
        }
        else if (!frozen)
        {
            agent.isStopped = false;
        }
    }

    private float GetActiveChaseSpeed()
    {
        if (externalChaseSpeed >= 0.01f)
            return externalChaseSpeed;
        return chaseSpeed;
    }

    /// <summary>
    /// Speed is set even while paused so that it is right on resume; a false result tells callers
    /// that nothing moved.
    /// </summary>
    private bool ApplyChaseLocomotion(Vector3 destination)
    {
        if (agent == null || !agent.isActiveAndEnabled || !agent.isOnNavMesh)
            return false;

        agent.speed = GetActiveChaseSpeed();

        if (externalChaseMovePaused)
        {
            agent.isStopped = true;
            agent.velocity = Vector3.zero;
            return false;
        }

        agent.isStopped = false;
        agent.SetDestination(destination);
        return true;
    }

    private Zone3ChaseRampController cachedZone3Ramp;

    /// <summary>
    /// The ramp is looked up on this object on first use and cached; while it is absent, the lookup
    /// repeats on every call.
    /// </summary>
    private Zone3ChaseRampController GetZone3Ramp()
    {
        if (cachedZone3Ramp == null)
            cachedZone3Ramp = GetComponent<Zone3ChaseRampController>();
        return cachedZone3Ramp;
    }
}
