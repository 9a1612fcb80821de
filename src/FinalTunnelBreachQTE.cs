/*
 * Runs a one-shot scripted tunnel event. When the player enters the trigger heading toward the
 * exit, it locks their controls, freezes a chasing enemy behind a wall panel, turns the camera,
 * breaks the panel, lunges the enemy in and runs a button-mash QTE. HandleTriggerEnter starts
 * EventFlow, which runs the steps in a fixed order and branches to HandleSuccess or HandleFailure.
 * The fired, running, succeeded and failed flags block re-entry. They also decide whether
 * EventFlow's finally block, OnDisable and OnDestroy restore player control and enemy AI from
 * states saved before the event overrode them.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.InputSystem;

public class FinalTunnelBreachQTE : MonoBehaviour
{
    /// <summary>
    /// Public constant log texts, written at the start of EventFlow, in HandleSuccess and in
    /// HandleFailure.
    /// </summary>
    public const string TriggeredLog = "[FinalTunnelBreachQTE] Triggered";
    public const string SuccessLog = "[FinalTunnelBreachQTE] Success";
    public const string FailedLog = "[FinalTunnelBreachQTE] Failed";

    [Header("Scene Refs")]
    [SerializeField] private Collider breachTrigger;
    [SerializeField] private Transform playerHoldPoint;
    [SerializeField] private Transform cameraLookTarget;
    [SerializeField] private Transform enemyBreachSpawn;
    [SerializeField] private Transform enemyGrabAnchor;
    /// <summary>
    /// Only touched by RestoreOriginalWallForReinstall and exposed through OriginalWall; the event
    /// flow itself never changes it.
    /// </summary>
    [SerializeField] private GameObject originalWall;
    [SerializeField] private GameObject breachWallRoot;
    [SerializeField] private GameObject wallBefore;
    /// <summary>
    /// The piece that disappears when the wall breaks. If unset, ValidatePanelTargets takes the
    /// renderer's GameObject instead, and then fills a missing renderer or collider from it.
    /// </summary>
    [SerializeField] private GameObject breachPanelGameObject;
    [SerializeField] private Renderer breachPanelRenderer;
    [SerializeField] private Collider breachPanelCollider;
    [SerializeField] private GameObject wallAfter;
    /// <summary>
    /// Parent of the debris rigidbodies; hidden in Awake and shown only between LaunchDebris and
    /// the end of DebrisLifetime.
    /// </summary>
    [SerializeField] private Transform debrisRoot;
    /// <summary>
    /// Switched off in Awake and switched on only after a successful QTE.
    /// </summary>
    [SerializeField] private GameObject postBreachBlocker;
    /// <summary>
    /// Used only as a fallback direction in IsMovingTowardExit when tunnelForward has no horizontal
    /// part.
    /// </summary>
    [SerializeField] private Transform exitConnection;

    [Header("Player / QTE")]
    [SerializeField] private PlayerStateController playerState;
    [SerializeField] private PlayerMovement playerMovement;
    [SerializeField] private MouseLook mouseLook;
    [SerializeField] private PlayerHealth playerHealth;
    [SerializeField] private PlayerCaptureGauge captureGauge;
    [SerializeField] private EnemyCatchSequenceController catchSequence;
    [SerializeField] private GameObject qteTutorialUI;
    [SerializeField] private TransitionToGameOver gameOverTransition;

    [Header("Enemy")]
    [SerializeField] private EnemyEventChase eventEnemy;

    [Header("FX (未設定でも進行する)")]
    [SerializeField] private AudioSource audioSource;
    [SerializeField] private AudioClip wallBreakSE;
    [SerializeField] private ParticleSystem dustParticle;

    [Header("QTE Difficulty (第1QTE既定: 12連打 / 4.75秒)")]
    [SerializeField] private int requiredPresses = 12;
    [SerializeField] private float timeLimit = 4.75f;

    [Header("Hole")]
    [SerializeField, Range(0.9f, 1.1f)] private float holeWidth = 1f;

    /// <summary>
    /// TurnCameraToward clamps this into 0.3–0.45 s, so inspector values outside that range act as
    /// the nearest bound.
    /// </summary>
    [SerializeField] private float cameraTurnDuration = 0.38f;
    /// <summary>
    /// Largest pitch in degrees, up or down, the camera may be turned to.
    /// </summary>
    [SerializeField] private float cameraPitchLimit = 80f;
    [SerializeField] private float lungeDuration = 0.45f;
    [SerializeField] private float runAnimSpeed = 6f;
    /// <summary>
    /// Both delays count from launch: DebrisLifetime turns debris colliders off after the first and
    /// hides the debris after the second. With 1 and 4 the colliders go off at 1 s and the debris
    /// hides 3 s later.
    /// </summary>
    [SerializeField] private float debrisColliderDisableDelay = 1f;
    [SerializeField] private float debrisHideDelay = 4f;

    [Header("Objective")]
    [SerializeField] private string successObjective = "出口へ走れ";

    /// <summary>
    /// Exit direction of the tunnel in world space; only its horizontal part is used. With the
    /// default +X, the side fallback in GetOutwardFromPanel gives -Z, or +Z when installedSide is
    /// "Left".
    /// </summary>
    [SerializeField] private Vector3 tunnelForward = Vector3.right;
    [Header("Install (Editor)")]
    [SerializeField] private string installedSide = "Right";
    [SerializeField] private float distanceToExit = 3f;

    /// <summary>
    /// fired is set once and never cleared, so the event can start only once per component. running
    /// marks the coroutine in progress. succeeded and failed record the outcome and steer cleanup
    /// in EventFlow's finally block and in OnDisable/OnDestroy.
    /// </summary>
    private bool fired;
    private bool running;
    private bool succeeded;
    private bool failed;
    private bool controlLocked;
    /// <summary>
    /// Player control states captured in LockPlayerControl and written back by
    /// RestorePlayerControl; they default to true, so a missing component restores as allowed.
    /// </summary>
    private bool savedMoveEnabled = true;
    private bool savedLookEnabled = true;
    private bool savedHeadBobEnabled = true;
    private bool failureHandled;
    private Camera playerCamera;
    private CharacterController playerController;
    private UnityEngine.AI.NavMeshAgent enemyAgent;
    private Animator enemyAnimator;
    private Coroutine flowRoutine;
    /// <summary>
    /// NavMeshAgent settings saved by HaltEnemyAi and written back only by
    /// RestoreEnemyAiIfInterrupted; enemyAiHalted stops a second halt from overwriting them.
    /// </summary>
    private bool cachedAgentEnabled;
    private bool cachedAgentUpdatePos;
    private bool cachedAgentUpdateRot;
    private bool cachedAgentStopped;
    private float cachedAgentSpeed;
    private bool enemyAiHalted;
    /// <summary>
    /// The enemy's colliders and whether each was enabled when it was halted, in two arrays indexed
    /// alike.
    /// </summary>
    private Rigidbody[] debrisBodies;
    private Collider[] enemyColliders;
    private bool[] enemyColliderWasEnabled;

    public bool HasSucceeded => succeeded;

    public string InstalledSide => installedSide;

    public float DistanceToExit => distanceToExit;

    public GameObject OriginalWall => originalWall;

    /// <summary>
    /// Stores where the event was installed; only the side value "Left" changes behaviour here.
    /// </summary>
    public void BindInstallMeta(string side, float dist)
    {
        installedSide = side;
        distanceToExit = dist;
    }

    /// <summary>
    /// Reactivates the original wall, turns its renderer on and makes its collider solid again. It
    /// returns false only when no wall is assigned, since activeSelf reads true right after
    /// SetActive(true).
    /// </summary>
    public bool RestoreOriginalWallForReinstall()
    {
        if (originalWall == null)
            return false;
        originalWall.SetActive(true);
        var r = originalWall.GetComponent<Renderer>();
        if (r != null)
            r.enabled = true;
        var c = originalWall.GetComponent<Collider>();
        if (c != null)
        {
            c.enabled = true;
            c.isTrigger = false;
        }

        return originalWall.activeSelf;
    }

    /// <summary>
    /// Fills missing references from the scene or from the player's GameObject; the game-over
    /// transition search includes inactive objects. The post-breach blocker and all debris start
    /// hidden.
    /// </summary>
    private void Awake()
    {
        if (audioSource == null)
            audioSource = GetComponent<AudioSource>();
        if (playerState == null)
            playerState = FindObjectOfType<PlayerStateController>();
        if (playerMovement == null && playerState != null)
            playerMovement = playerState.GetComponent<PlayerMovement>();
        if (mouseLook == null && playerState != null)
            mouseLook = playerState.GetComponent<MouseLook>();
        if (playerHealth == null)
            playerHealth = FindObjectOfType<PlayerHealth>();
        if (captureGauge == null)
            captureGauge = FindObjectOfType<PlayerCaptureGauge>();
        if (catchSequence == null)
            catchSequence = FindObjectOfType<EnemyCatchSequenceController>();
        if (gameOverTransition == null)
            gameOverTransition = FindObjectOfType<TransitionToGameOver>(true);

        if (postBreachBlocker != null)
            postBreachBlocker.SetActive(false);

        CacheDebris();
        SetDebrisActive(false);
    }

    /// <summary>
    /// Also runs for the enabled = false at the end of HandleSuccess. It stops the flow, hides the
    /// QTE UI and ends any gauge session. After a failure controls stay locked for game over, and
    /// the enemy AI is put back only when the event ended with no outcome.
    /// </summary>
    private void OnDisable()
    {
        StopFlowIfRunning();
        HideQteUi();
        EndGaugeSession();
        if (!failed)
            RestorePlayerControl();
        if (!succeeded && !failed)
            RestoreEnemyAiIfInterrupted();
    }

    /// <summary>
    /// Same cleanup as OnDisable for destruction. The player-control and enemy-AI restores are
    /// guarded by their own flags, so running after OnDisable skips them.
    /// </summary>
    private void OnDestroy()
    {
        StopFlowIfRunning();
        HideQteUi();
        EndGaugeSession();
        if (!failed)
            RestorePlayerControl();
        if (!succeeded && !failed)
            RestoreEnemyAiIfInterrupted();
    }

    /// <summary>
    /// Entry point for a trigger contact. Each gate returns silently: the event already fired or
    /// ended, a non-Player collider, a player not heading toward the exit, a dead player, or
    /// another capture in progress. Passing every gate sets fired and disables the trigger before
    /// the coroutine starts, so later contacts are ignored.
    /// </summary>
    public void HandleTriggerEnter(Collider other)
    {
        if (fired || running || succeeded || failed)
            return;
        if (other == null || !other.CompareTag("Player"))
            return;
        if (!IsMovingTowardExit(other.transform))
            return;
        if (IsPlayerDead())
            return;
        if (IsFirstQteBlocking())
            return;

        fired = true;
        if (breachTrigger != null)
            breachTrigger.enabled = false;
        flowRoutine = StartCoroutine(EventFlow(other.transform));
    }

    /// <summary>
    /// True while another capture owns the player: the player state reports captured, the catch
    /// sequence is running or waiting for its QTE, or the gauge is captured without an active mash
    /// session.
    /// </summary>
    private bool IsFirstQteBlocking()
    {
        if (playerState != null && playerState.IsCaptured)
            return true;
        if (catchSequence != null && (catchSequence.IsRunning || catchSequence.IsWaitingForQte))
            return true;
        if (captureGauge != null && captureGauge.IsCaptured && !captureGauge.IsMashSessionActive)
            return true;
        return false;
    }

    /// <summary>
    /// Passes if the player's flat facing is within about 81 degrees of the exit direction (dot
    /// above 0.15). Failing that, their flat CharacterController velocity must exceed 0.1 m/s
    /// within about 84 degrees (dot above 0.1). Example: facing 45 degrees off gives a dot near
    /// 0.71 and passes; facing straight back gives -1 and passes only if the velocity points
    /// forward.
    /// </summary>
    private bool IsMovingTowardExit(Transform player)
    {
        Vector3 toward = tunnelForward;
        toward.y = 0f;
        if (toward.sqrMagnitude < 0.0001f)
        {
            if (exitConnection != null)
                toward = exitConnection.position - player.position;
            else
                toward = player.forward;
            toward.y = 0f;
        }

        // With no usable direction at all, the check does not block the event.
        if (toward.sqrMagnitude < 0.0001f)
            return true;

        toward.Normalize();
        Vector3 look = player.forward;
        look.y = 0f;
        if (look.sqrMagnitude > 0.0001f && Vector3.Dot(look.normalized, toward) > 0.15f)
            return true;

        CharacterController cc = player.GetComponent<CharacterController>();
        if (cc != null)
        {
            Vector3 vel = cc.velocity;
            vel.y = 0f;
            if (vel.sqrMagnitude > 0.01f && Vector3.Dot(vel.normalized, toward) > 0.1f)
                return true;
        }

        return false;
    }

    /// <summary>
    /// Runs the sequence in a fixed order: player locked and placed, enemy halted and moved to its
    /// spawn, camera turned, panel broken, enemy lunged, QTE run, outcome handled. The agent is
    /// disabled before the enemy is moved, so it no longer drives the transform. Colliders are
    /// cached before they are turned off, so the saved states are the pre-event ones.
    /// </summary>
    private IEnumerator EventFlow(Transform player)
    {
        running = true;
        // Tracks whether this run locked the controls, so the finally block only gives back what
        // this run took.
        bool lockedControl = false;
        try
        {
            Debug.Log(TriggeredLog);

            if (eventEnemy == null)
                Debug.LogWarning("[FinalTunnelBreachQTE] Event Enemy 未割り当て。壁破壊とQTEは続行します。", this);

            // A bad panel reference ends the flow before anything is locked. fired stays set and
            // the trigger stays off, so the event does not start again.
            if (!ValidatePanelTargets())
                yield break;

            CachePlayer(player);
            LockPlayerControl();
            lockedControl = true;

            if (playerMovement != null)
                playerMovement.ForceCrouchInstant();

            SnapPlayerToHoldPoint();
            HaltEnemyAi();
            PlaceEnemyAtSpawn();
            SetEnemyCollidersEnabled(false);

            yield return TurnCameraToward(cameraLookTarget);

            BreakBreachPanel();

            yield return LungeEnemyToGrab();

            PlayExistingAnimTrigger("Catch");

            bool qteSuccess = false;
            // The lambda carries the result out of the nested coroutine; RunMashQte calls it once
            // just before it ends.
            yield return RunMashQte(result => qteSuccess = result);

            if (qteSuccess)
                yield return HandleSuccess();
            else
                HandleFailure();
        }
        finally
        {
            // Also runs after the yield break on a bad panel. After a failure the lock flag is
            // kept set so the player stays frozen through game over. On success HandleSuccess has
            // already restored control. Otherwise the controls are given back here.
            running = false;
            flowRoutine = null;
            HideQteUi();
            EndGaugeSession();
            if (failed)
            {
                if (lockedControl)
                    controlLocked = true;
            }
            else if (lockedControl && !succeeded)
            {
                RestorePlayerControl();
            }
        }
    }

    /// <summary>
    /// Resolves player components, preferring the triggering object, then a scene search, and falls
    /// back to the main camera for the view.
    /// </summary>
    private void CachePlayer(Transform player)
    {
        if (playerState == null && player != null)
            playerState = player.GetComponent<PlayerStateController>();
        if (playerState == null)
            playerState = FindObjectOfType<PlayerStateController>();

        if (playerMovement == null && playerState != null)
            playerMovement = playerState.GetComponent<PlayerMovement>();
        if (mouseLook == null && playerState != null)
            mouseLook = playerState.GetComponent<MouseLook>();
        if (playerController == null && playerState != null)
            playerController = playerState.GetComponent<CharacterController>();
        if (playerCamera == null && playerState != null)
            playerCamera = playerState.GetComponentInChildren<Camera>();
        if (playerCamera == null)
            playerCamera = Camera.main;
    }

    /// <summary>
    /// The CharacterController is switched off for the move because an enabled controller can
    /// override a direct transform write; afterwards it is set back to its prior state.
    /// </summary>
    private void SnapPlayerToHoldPoint()
    {
        if (playerHoldPoint == null || playerState == null)
            return;

        Vector3 target = playerHoldPoint.position;
        if (playerController != null)
        {
            bool ccWasEnabled = playerController.enabled;
            playerController.enabled = false;
            playerState.transform.position = target;
            playerController.enabled = ccWasEnabled;
        }
        else
        {
            playerState.transform.position = target;
        }

        if (playerMovement != null)
            playerMovement.ForceCrouchInstant();
    }

    /// <summary>
    /// Saves agent settings only when the agent is enabled. It stops the agent and clears its path
    /// only on a NavMesh, where those calls are valid, then disables it so it no longer moves or
    /// turns the enemy. FreezeCompletely runs even without an agent.
    /// </summary>
    private void HaltEnemyAi()
    {
        if (eventEnemy == null || enemyAiHalted)
            return;

        enemyAgent = eventEnemy.GetComponent<UnityEngine.AI.NavMeshAgent>();
        enemyAnimator = eventEnemy.GetComponentInChildren<Animator>(true);

        if (enemyAgent != null)
        {
            cachedAgentEnabled = enemyAgent.enabled;
            if (enemyAgent.enabled)
            {
                cachedAgentUpdatePos = enemyAgent.updatePosition;
                cachedAgentUpdateRot = enemyAgent.updateRotation;
                cachedAgentSpeed = enemyAgent.speed;
                if (enemyAgent.isOnNavMesh)
                {
                    cachedAgentStopped = enemyAgent.isStopped;
                    enemyAgent.isStopped = true;
                    enemyAgent.ResetPath();
                    enemyAgent.velocity = Vector3.zero;
                }
                enemyAgent.updatePosition = false;
                enemyAgent.updateRotation = false;
                enemyAgent.enabled = false;
            }
        }

        eventEnemy.FreezeCompletely();
        enemyAiHalted = true;
        CacheEnemyColliders();
    }

    /// <summary>
    /// Records every child collider, inactive ones included, with whether it was enabled; a null
    /// slot records false.
    /// </summary>
    private void CacheEnemyColliders()
    {
        if (eventEnemy == null)
        {
            enemyColliders = null;
            return;
        }

        enemyColliders = eventEnemy.GetComponentsInChildren<Collider>(true);
        enemyColliderWasEnabled = new bool[enemyColliders.Length];
        for (int i = 0; i < enemyColliders.Length; i++)
            enemyColliderWasEnabled[i] = enemyColliders[i] != null && enemyColliders[i].enabled;
    }

    /// <summary>
    /// Turning on sets each collider back to its cached state, so colliders that started disabled
    /// stay off; a missing or shorter cache leaves them off.
    /// </summary>
    private void SetEnemyCollidersEnabled(bool enabled)
    {
        if (enemyColliders == null)
            return;

        for (int i = 0; i < enemyColliders.Length; i++)
        {
            if (enemyColliders[i] == null)
                continue;
            if (enabled)
                enemyColliders[i].enabled = enemyColliderWasEnabled != null
                                            && i < enemyColliderWasEnabled.Length
                                            && enemyColliderWasEnabled[i];
            else
                enemyColliders[i].enabled = false;
        }
    }

    /// <summary>
    /// Shows the enemy at the spawn pose, then turns it horizontally toward the grab anchor, or
    /// else the hold point. With neither, it turns toward its own flattened forward, which keeps
    /// its heading.
    /// </summary>
    private void PlaceEnemyAtSpawn()
    {
        if (eventEnemy == null || enemyBreachSpawn == null)
            return;

        eventEnemy.SetBodyVisible(true);
        eventEnemy.transform.SetPositionAndRotation(enemyBreachSpawn.position, enemyBreachSpawn.rotation);
        FaceToward(eventEnemy.transform,
            enemyGrabAnchor != null ? enemyGrabAnchor.position
            : playerHoldPoint != null ? playerHoldPoint.position
            : eventEnemy.transform.position + eventEnemy.transform.forward);

        SetAnimFloat("Speed", 0f);
        SetAnimBool("IsChasing", false);
    }

    /// <summary>
    /// Blends yaw on the player body and pitch on the camera pivot from their current values toward
    /// lookTarget with SmoothStep easing. It then snaps both to the exact end values and tells
    /// mouse look to reset.
    /// </summary>
    private IEnumerator TurnCameraToward(Transform lookTarget)
    {
        if (lookTarget == null)
            yield break;

        Transform yawBody = null;
        Transform pitchPivot = null;

        if (mouseLook != null)
        {
            yawBody = mouseLook.PlayerBody;
            pitchPivot = mouseLook.CameraPivot;
        }
        if (yawBody == null && playerState != null)
            yawBody = playerState.transform;
        if (playerCamera == null)
            playerCamera = Camera.main;
        if (pitchPivot == null && playerCamera != null)
            pitchPivot = playerCamera.transform;
        if (yawBody == null || playerCamera == null)
            yield break;

        Vector3 toTarget = lookTarget.position - playerCamera.transform.position;
        if (toTarget.sqrMagnitude < 0.0001f)
            yield break;

        Vector3 flat = new Vector3(toTarget.x, 0f, toTarget.z);
        float targetYaw = yawBody.eulerAngles.y;
        if (flat.sqrMagnitude > 0.0001f)
            targetYaw = Quaternion.LookRotation(flat.normalized, Vector3.up).eulerAngles.y;

        // Pitch is negative for targets above the camera. Example: a target 1 m up and 1 m away
        // horizontally gives atan2(1, 1) = 45 degrees, so -45, inside the ±80 clamp. The 0.001
        // floor makes a target straight overhead read as about ±90 before clamping.
        float dist = Mathf.Max(flat.magnitude, 0.001f);
        float targetPitch = -Mathf.Atan2(toTarget.y, dist) * Mathf.Rad2Deg;
        targetPitch = Mathf.Clamp(targetPitch, -cameraPitchLimit, cameraPitchLimit);

        float startYaw = yawBody.eulerAngles.y;
        float startPitch = 0f;
        if (pitchPivot != null)
        {
            // Euler X comes back in 0–360; values above 180 are mapped to negatives, so 350
            // becomes -10 and the blend starts from the real angle.
            float x = pitchPivot.localEulerAngles.x;
            if (x > 180f) x -= 360f;
            startPitch = x;
        }

        Vector3 bodyEuler = yawBody.eulerAngles;
        float duration = Mathf.Clamp(cameraTurnDuration, 0.3f, 0.45f);
        float elapsed = 0f;
        while (elapsed < duration)
        {
            elapsed += Time.deltaTime;
            float t = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(elapsed / duration));
            // LerpAngle takes the shorter way round, so a turn from 350 to 10 degrees passes
            // through 0 rather than sweeping back.
            float yaw = Mathf.LerpAngle(startYaw, targetYaw, t);
            yawBody.rotation = Quaternion.Euler(bodyEuler.x, yaw, bodyEuler.z);
            if (pitchPivot != null)
            {
                float pitch = Mathf.LerpAngle(startPitch, targetPitch, t);
                pitchPivot.localRotation = Quaternion.Euler(pitch, 0f, 0f);
            }
            yield return null;
        }

        yawBody.rotation = Quaternion.Euler(bodyEuler.x, targetYaw, bodyEuler.z);
        if (pitchPivot != null)
            pitchPivot.localRotation = Quaternion.Euler(targetPitch, 0f, 0f);
        if (mouseLook != null)
            mouseLook.ResetLookInstant();
    }

    /// <summary>
    /// Resolves the panel object and refuses to start the event when it cannot be found or resolves
    /// to a protected object, logging an error each time.
    /// </summary>
    private bool ValidatePanelTargets()
    {
        if (breachPanelGameObject == null)
        {
            breachPanelGameObject = breachPanelRenderer != null
                ? breachPanelRenderer.gameObject
                : null;
        }

        if (breachPanelGameObject == null)
        {
            Debug.LogError("[FinalTunnelBreachQTE] BreachPanel 参照がありません。イベントを開始しません。", this);
            return false;
        }

        // The panel must be separate from the whole wall, its before and after states and the
        // named tunnel objects, because BreakBreachPanel turns off the panel's renderer and
        // collider.
        if (breachWallRoot != null && breachPanelGameObject == breachWallRoot)
        {
            Debug.LogError("[FinalTunnelBreachQTE] BreachPanel が BreachWall Root を参照しています。イベントを開始しません。", this);
            return false;
        }

        if (wallBefore != null && breachPanelGameObject == wallBefore)
        {
            Debug.LogError("[FinalTunnelBreachQTE] BreachPanel が Wall_Before を参照しています。イベントを開始しません。", this);
            return false;
        }

        if (wallAfter != null && breachPanelGameObject == wallAfter)
        {
            Debug.LogError("[FinalTunnelBreachQTE] BreachPanel が Wall_After を参照しています。イベントを開始しません。", this);
            return false;
        }

        if (breachPanelGameObject.name == "BreachWall"
            || breachPanelGameObject.name == "Wall_Before"
            || breachPanelGameObject.name == "Wall_After"
            || breachPanelGameObject.name == "TunnelSegment_03"
            || breachPanelGameObject.name == "FinalEscapeTunnel"
            || breachPanelGameObject.name == "FinalTunnelBreachEvent")
        {
            Debug.LogError("[FinalTunnelBreachQTE] BreachPanel 参照が危険な対象です: " + breachPanelGameObject.name, this);
            return false;
        }

        // Renderer and collider are filled from the panel only after it has been accepted.
        if (breachPanelRenderer == null)
            breachPanelRenderer = breachPanelGameObject.GetComponent<Renderer>();
        if (breachPanelCollider == null)
            breachPanelCollider = breachPanelGameObject.GetComponent<Collider>();

        return true;
    }

    /// <summary>
    /// Makes sure the wall root and both wall states are active, then hides only the panel's
    /// renderer and collider, so the panel's GameObject stays active. Sound plays on the local
    /// AudioSource if there is one, otherwise as a one-shot at the panel's position.
    /// </summary>
    private void BreakBreachPanel()
    {
        if (wallBefore != null && !wallBefore.activeSelf)
            wallBefore.SetActive(true);
        if (wallAfter != null && !wallAfter.activeSelf)
            wallAfter.SetActive(true);

        if (breachWallRoot != null && !breachWallRoot.activeSelf)
            breachWallRoot.SetActive(true);

        if (breachPanelRenderer != null)
            breachPanelRenderer.enabled = false;
        if (breachPanelCollider != null)
            breachPanelCollider.enabled = false;

        Debug.Log("[FinalTunnelBreachQTE] Breaking panel only / Width = " + holeWidth.ToString("0.00")
              + "m / WallBeforeActive = " + (wallBefore != null && wallBefore.activeInHierarchy)
              + " / WallAfterActive = " + (wallAfter != null && wallAfter.activeInHierarchy));

        if (wallBreakSE != null)
        {
            Vector3 sePos = breachPanelGameObject != null
                ? breachPanelGameObject.transform.position
                : transform.position;
            if (audioSource != null)
                audioSource.PlayOneShot(wallBreakSE);
            else
                AudioSource.PlayClipAtPoint(wallBreakSE, sePos);
        }

        if (dustParticle != null)
            dustParticle.Play();

        LaunchDebris();
    }

    /// <summary>
    /// Collects rigidbodies under the debris root, inactive ones included; with no root the array
    /// is empty rather than null.
    /// </summary>
    private void CacheDebris()
    {
        if (debrisRoot == null)
        {
            debrisBodies = new Rigidbody[0];
            return;
        }

        debrisBodies = debrisRoot.GetComponentsInChildren<Rigidbody>(true);
    }

    /// <summary>
    /// Each body's GameObject is toggled as well as the root, so bodies switched off on their own
    /// come back when the root is shown.
    /// </summary>
    private void SetDebrisActive(bool on)
    {
        if (debrisRoot == null)
            return;

        debrisRoot.gameObject.SetActive(on);
        if (debrisBodies == null)
            return;

        for (int i = 0; i < debrisBodies.Length; i++)
        {
            if (debrisBodies[i] != null)
                debrisBodies[i].gameObject.SetActive(on);
        }
    }

    /// <summary>
    /// Re-reads the debris list, then for each body enables its collider and makes it ignore the
    /// player's CharacterController. Each body becomes dynamic with zero velocity and gets a random
    /// impulse: 1.6–3.2 along the launch direction plus 0.4–1.1 upward, and a random spin of up to
    /// 1.5.
    /// </summary>
    private void LaunchDebris()
    {
        CacheDebris();
        if (debrisRoot == null)
            return;

        debrisRoot.gameObject.SetActive(true);
        // GetOutwardFromPanel points from the hold point toward the panel, so the negation throws
        // debris from the panel back toward the player's side.
        Vector3 outward = -GetOutwardFromPanel();

        for (int i = 0; i < debrisBodies.Length; i++)
        {
            Rigidbody rb = debrisBodies[i];
            if (rb == null)
                continue;

            rb.gameObject.SetActive(true);
            Collider col = rb.GetComponent<Collider>();
            if (col != null)
            {
                col.enabled = true;
                if (playerController != null)
                    Physics.IgnoreCollision(col, playerController, true);
            }

            rb.isKinematic = false;
            rb.velocity = Vector3.zero;
            rb.angularVelocity = Vector3.zero;

            Vector3 force = outward * Random.Range(1.6f, 3.2f)
                          + Vector3.up * Random.Range(0.4f, 1.1f);
            rb.AddForce(force, ForceMode.Impulse);
            rb.AddTorque(Random.insideUnitSphere * 1.5f, ForceMode.Impulse);
        }

        StartCoroutine(DebrisLifetime());
    }

    /// <summary>
    /// Returns the flat unit direction from the player hold point to the panel when both exist and
    /// are apart. Otherwise it uses the side perpendicular to the tunnel, flipped for "Left", and
    /// +X when the tunnel direction is vertical or zero.
    /// </summary>
    private Vector3 GetOutwardFromPanel()
    {
        if (breachPanelGameObject != null && playerHoldPoint != null)
        {
            Vector3 v = breachPanelGameObject.transform.position - playerHoldPoint.position;
            v.y = 0f;
            if (v.sqrMagnitude > 0.0001f)
                return v.normalized;
        }

        Vector3 outward = Vector3.Cross(Vector3.up, Flatten(tunnelForward));
        if (installedSide == "Left")
            outward = -outward;

        if (outward.sqrMagnitude > 0.0001f)
            return outward.normalized;
        return Vector3.right;
    }

    private IEnumerator DebrisLifetime()
    {
        if (debrisColliderDisableDelay > 0f)
            yield return new WaitForSeconds(debrisColliderDisableDelay);

        if (debrisBodies != null)
        {
            for (int i = 0; i < debrisBodies.Length; i++)
            {
                if (debrisBodies[i] == null)
                    continue;
                Collider c = debrisBodies[i].GetComponent<Collider>();
                if (c != null)
                    c.enabled = false;
            }
        }

        // If the hide delay is not longer than the collider delay, remaining is 0 and the debris
        // hides right after the colliders go off.
        float remaining = Mathf.Max(0f, debrisHideDelay - debrisColliderDisableDelay);
        if (remaining > 0f)
            yield return new WaitForSeconds(remaining);

        SetDebrisActive(false);
    }

    /// <summary>
    /// Moves the enemy from its current pose to the grab anchor over at least 0.05 s, blending
    /// position linearly and rotation spherically under SmoothStep. The anchor itself is first
    /// turned to face the hold point, so the enemy ends facing the player; that turn stays on the
    /// anchor.
    /// </summary>
    private IEnumerator LungeEnemyToGrab()
    {
        if (eventEnemy == null || enemyGrabAnchor == null)
            yield break;

        Vector3 start = eventEnemy.transform.position;
        Quaternion startRot = eventEnemy.transform.rotation;
        Vector3 end = enemyGrabAnchor.position;

        FaceToward(enemyGrabAnchor,
            playerHoldPoint != null ? playerHoldPoint.position : end);
        Quaternion endRot = enemyGrabAnchor.rotation;

        SetAnimBool("IsChasing", true);
        SetAnimFloat("Speed", runAnimSpeed);

        float duration = Mathf.Max(0.05f, lungeDuration);
        float elapsed = 0f;
        while (elapsed < duration)
        {
            elapsed += Time.deltaTime;
            float t = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(elapsed / duration));
            eventEnemy.transform.SetPositionAndRotation(
                Vector3.Lerp(start, end, t),
                Quaternion.Slerp(startRot, endRot, t));
            // Speed is set every frame so the run animation holds runAnimSpeed during the move.
            SetAnimFloat("Speed", runAnimSpeed);
            yield return null;
        }

        eventEnemy.transform.SetPositionAndRotation(end, endRot);
        SetAnimFloat("Speed", 0f);
        SetAnimBool("IsChasing", false);
    }

    /// <summary>
    /// Runs the mash until an outcome and reports it once through done. With a gauge, the gauge
    /// gets the press count and limit, and the loop only watches its full-resistance and full-fail
    /// flags. Without one, Space presses are counted here against unscaled time, so a zero time
    /// scale does not stop the clock. A dead player fails in either mode.
    /// </summary>
    private IEnumerator RunMashQte(System.Action<bool> done)
    {
        int presses = Mathf.Max(1, requiredPresses);
        float limit = Mathf.Max(0.1f, timeLimit);
        bool useGauge = captureGauge != null;

        if (useGauge)
            captureGauge.BeginMashSession(presses, limit);

        if (qteTutorialUI != null)
            qteTutorialUI.SetActive(true);

        int fallbackCount = 0;
        float elapsed = 0f;

        while (true)
        {
            if (IsPlayerDead())
            {
                done(false);
                yield break;
            }

            if (!useGauge)
            {
                var keyboard = Keyboard.current;
                if (keyboard != null && keyboard.spaceKey.wasPressedThisFrame)
                {
                    fallbackCount++;
                }
            }

            if (useGauge)
            {
                if (captureGauge.IsResistanceFull)
                {
                    done(true);
                    yield break;
                }
                if (captureGauge.IsFailFull)
                {
                    done(false);
                    yield break;
                }
            }
            else
            {
                elapsed += Time.unscaledDeltaTime;
                // A press on the frame the limit runs out still counts, because the count is
                // checked before the time. Example: 12 presses needed in 4.75 s; a 12th press at
                // 4.74 s succeeds.
                if (fallbackCount >= presses)
                {
                    done(true);
                    yield break;
                }
                if (elapsed >= limit)
                {
                    done(false);
                    yield break;
                }
            }

            yield return null;
        }
    }

    /// <summary>
    /// Sets succeeded first, so the cleanup paths skip restoring the enemy AI, which stays frozen
    /// and hidden. Control is restored here. Disabling the component at the end runs OnDisable,
    /// which then finds no lock left to release.
    /// </summary>
    private IEnumerator HandleSuccess()
    {
        succeeded = true;
        Debug.Log(SuccessLog);

        HideQteUi();
        EndGaugeSession();

        PlayExistingAnimTrigger("Success");

        yield return PushEnemyOutside();

        HideEnemyForEndgame();

        if (postBreachBlocker != null)
            postBreachBlocker.SetActive(true);

        if (playerMovement != null)
            playerMovement.ForceCrouchInstant();
        RestorePlayerControl();

        if (ObjectiveManager.Instance != null
            && !string.IsNullOrEmpty(successObjective))
        {
            ObjectiveManager.Instance.SetObjective(
                "UI",
                "OBJECTIVE_RUN_TO_EXIT",
                successObjective);
        }

        if (breachTrigger != null)
            breachTrigger.enabled = false;

        enabled = false;
    }

    /// <summary>
    /// Slides the enemy to the spawn, or 2.2 m toward the panel side when there is no spawn, over a
    /// fixed 0.4 s. Only position is blended; the enemy is turned toward the end once at the start.
    /// The run speed is at least 2.2; with runAnimSpeed 6 it is 3.
    /// </summary>
    private IEnumerator PushEnemyOutside()
    {
        if (eventEnemy == null)
            yield break;

        Vector3 start = eventEnemy.transform.position;
        Vector3 end = enemyBreachSpawn != null
            ? enemyBreachSpawn.position
            : start + GetOutwardFromPanel() * 2.2f;

        FaceToward(eventEnemy.transform, end);
        SetAnimFloat("Speed", Mathf.Max(2.2f, runAnimSpeed * 0.5f));

        float duration = 0.4f;
        float elapsed = 0f;
        while (elapsed < duration)
        {
            elapsed += Time.deltaTime;
            float t = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(elapsed / duration));
            eventEnemy.transform.position = Vector3.Lerp(start, end, t);
            yield return null;
        }

        eventEnemy.transform.position = end;
        SetAnimFloat("Speed", 0f);
    }

    /// <summary>
    /// Parks the enemy out of sight, 4 m past the spawn along the panel direction or 20 m below its
    /// current spot. Then it hides the body, freezes the enemy and keeps the agent off.
    /// </summary>
    private void HideEnemyForEndgame()
    {
        if (eventEnemy == null)
            return;

        Vector3 hidden = enemyBreachSpawn != null
            ? enemyBreachSpawn.position + GetOutwardFromPanel() * 4f
            : eventEnemy.transform.position + Vector3.down * 20f;

        eventEnemy.transform.position = hidden;
        eventEnemy.SetBodyVisible(false);
        eventEnemy.FreezeCompletely();
        if (enemyAgent != null)
            enemyAgent.enabled = false;
    }

    /// <summary>
    /// Used only when the event ended with no outcome. It writes back the saved agent settings (the
    /// stopped flag only on a NavMesh), unfreezes the enemy and restores its colliders' cached
    /// states.
    /// </summary>
    private void RestoreEnemyAiIfInterrupted()
    {
        if (!enemyAiHalted || eventEnemy == null)
            return;

        if (enemyAgent != null)
        {
            enemyAgent.enabled = cachedAgentEnabled;
            if (enemyAgent.enabled)
            {
                enemyAgent.updatePosition = cachedAgentUpdatePos;
                enemyAgent.updateRotation = cachedAgentUpdateRot;
                enemyAgent.speed = cachedAgentSpeed;
                if (enemyAgent.isOnNavMesh)
                    enemyAgent.isStopped = cachedAgentStopped;
            }
        }

        eventEnemy.UnfreezeOnly();
        SetEnemyCollidersEnabled(true);
        enemyAiHalted = false;
    }

    /// <summary>
    /// Guarded so it runs once. It applies damage equal to the current HP and sets the game-over
    /// state, finding the transition again if needed; player controls are left locked.
    /// </summary>
    private void HandleFailure()
    {
        if (failureHandled)
            return;
        failureHandled = true;
        failed = true;

        Debug.Log(FailedLog);

        HideQteUi();
        EndGaugeSession();
        PlayExistingAnimTrigger("Fail");

        if (playerHealth != null && playerHealth.CurrentHP > 0)
            playerHealth.ApplyDamage(playerHealth.CurrentHP);

        if (gameOverTransition == null)
            gameOverTransition = FindObjectOfType<TransitionToGameOver>(true);

        if (gameOverTransition != null)
            gameOverTransition.SetGameOverState();
    }

    /// <summary>
    /// Saves the current enabled states and locks only if not already locked, so a second call
    /// cannot overwrite the saved states with locked ones.
    /// </summary>
    private void LockPlayerControl()
    {
        if (controlLocked)
            return;
        if (playerState == null)
            return;

        HeadBob headBob = playerState.GetComponentInChildren<HeadBob>(true);
        if (mouseLook == null)
            mouseLook = playerState.GetComponent<MouseLook>();
        if (playerMovement == null)
            playerMovement = playerState.GetComponent<PlayerMovement>();

        savedMoveEnabled = playerMovement == null || playerMovement.enabled;
        savedLookEnabled = mouseLook == null || mouseLook.enabled;
        savedHeadBobEnabled = headBob == null || headBob.enabled;

        playerState.SetCanMove(false);
        playerState.SetCanLook(false);
        playerState.SetCanHeadBob(false);
        controlLocked = true;
    }

    /// <summary>
    /// Resets mouse look, restores the saved move, look and head-bob states, crouches the player
    /// and clears vertical velocity. It does nothing without a lock, so calling it twice is
    /// harmless.
    /// </summary>
    private void RestorePlayerControl()
    {
        if (!controlLocked)
            return;

        if (mouseLook != null)
            mouseLook.ResetLookInstant();

        if (playerState != null)
        {
            playerState.SetCanMove(savedMoveEnabled);
            playerState.SetCanLook(savedLookEnabled);
            playerState.SetCanHeadBob(savedHeadBobEnabled);
        }

        if (playerMovement != null)
        {
            playerMovement.ForceCrouchInstant();
            playerMovement.ResetVerticalVelocity();
        }

        controlLocked = false;
    }

    private void HideQteUi()
    {
        if (qteTutorialUI != null)
            qteTutorialUI.SetActive(false);
    }

    /// <summary>
    /// Ends an active mash session; otherwise clears a leftover captured flag on the gauge.
    /// </summary>
    private void EndGaugeSession()
    {
        if (captureGauge != null && captureGauge.IsMashSessionActive)
        {
            captureGauge.EndMashSession();
            return;
        }

        if (captureGauge != null && captureGauge.IsCaptured)
            captureGauge.SetCaptured(false);
    }

    private void StopFlowIfRunning()
    {
        if (flowRoutine != null)
        {
            StopCoroutine(flowRoutine);
            flowRoutine = null;
        }
        running = false;
    }

    /// <summary>
    /// A missing PlayerHealth counts as alive.
    /// </summary>
    private bool IsPlayerDead()
    {
        return playerHealth != null && playerHealth.CurrentHP <= 0;
    }

    private static Vector3 Flatten(Vector3 v)
    {
        v.y = 0f;
        return v;
    }

    /// <summary>
    /// Turns a transform to face a point on the horizontal plane; a target less than 0.01 m away
    /// horizontally leaves the rotation unchanged.
    /// </summary>
    private static void FaceToward(Transform t, Vector3 worldTarget)
    {
        if (t == null)
            return;
        Vector3 flat = worldTarget - t.position;
        flat.y = 0f;
        if (flat.sqrMagnitude < 0.0001f)
            return;
        t.rotation = Quaternion.LookRotation(flat.normalized, Vector3.up);
    }

    private void SetAnimFloat(string name, float value)
    {
        if (enemyAnimator == null || !HasParam(enemyAnimator, name, AnimatorControllerParameterType.Float))
            return;
        enemyAnimator.SetFloat(name, value);
    }

    private void SetAnimBool(string name, bool value)
    {
        if (enemyAnimator == null || !HasParam(enemyAnimator, name, AnimatorControllerParameterType.Bool))
            return;
        enemyAnimator.SetBool(name, value);
    }

    private void PlayExistingAnimTrigger(string name)
    {
        if (enemyAnimator == null || !HasParam(enemyAnimator, name, AnimatorControllerParameterType.Trigger))
            return;
        enemyAnimator.SetTrigger(name);
    }

    /// <summary>
    /// A parameter must match both name and type. When none does, the SetAnim and trigger helpers
    /// skip silently, so an animator without a "Catch" trigger just plays nothing new.
    /// </summary>
    private static bool HasParam(Animator animator, string name, AnimatorControllerParameterType type)
    {
        if (animator == null || string.IsNullOrEmpty(name))
            return false;
        AnimatorControllerParameter[] ps = animator.parameters;
        for (int i = 0; i < ps.Length; i++)
        {
            if (ps[i].type == type && ps[i].name == name)
                return true;
        }
        return false;
    }

    /// <summary>
    /// Selection markers: a box at the trigger's bounds, spheres for the anchors and a translucent
    /// box at the panel collider's bounds, or a sphere if the panel has no collider.
    /// </summary>
    private void OnDrawGizmosSelected()
    {
        DrawPoint(breachTrigger != null ? breachTrigger.transform : null,
            new Color(1f, 0.92f, 0.2f), 0.25f, breachTrigger);
        DrawPoint(cameraLookTarget, Color.cyan, 0.18f, null);
        DrawPoint(enemyBreachSpawn, Color.red, 0.22f, null);
        DrawPoint(enemyGrabAnchor, Color.magenta, 0.22f, null);
        DrawPoint(playerHoldPoint, Color.green, 0.18f, null);

        if (breachPanelGameObject != null)
        {
            Gizmos.color = new Color(1f, 0.45f, 0.1f, 0.35f);
            Collider c = breachPanelCollider != null
                ? breachPanelCollider
                : breachPanelGameObject.GetComponent<Collider>();
            if (c != null)
            {
                Gizmos.matrix = Matrix4x4.TRS(
                    c.bounds.center,
                    breachPanelGameObject.transform.rotation,
                    Vector3.one);
                Gizmos.DrawCube(Vector3.zero, c.bounds.size);
                Gizmos.DrawWireCube(Vector3.zero, c.bounds.size);
            }
            else
            {
                Gizmos.DrawSphere(breachPanelGameObject.transform.position, 0.2f);
            }
        }
    }

    /// <summary>
    /// Draws a wire box at the collider's bounds when one is given, otherwise a wire sphere at the
    /// transform; the matrix is reset afterwards so later gizmos draw in world space.
    /// </summary>
    private static void DrawPoint(Transform t, Color color, float radius, Collider col)
    {
        if (t == null && col == null)
            return;
        Gizmos.color = color;
        if (col != null)
        {
            Gizmos.matrix = Matrix4x4.TRS(col.bounds.center,
                t != null ? t.rotation : Quaternion.identity, Vector3.one);
            Gizmos.DrawWireCube(Vector3.zero, col.bounds.size);
            Gizmos.matrix = Matrix4x4.identity;
        }
        else if (t != null)
            Gizmos.DrawWireSphere(t.position, radius);
    }
}
