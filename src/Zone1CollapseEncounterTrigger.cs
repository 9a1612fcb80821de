/*
 * Runs a scripted encounter when the player enters this trigger collider. After delays it plays a
 * collapse sound, activates a wall, locks player control, warps the enemy to a reveal point and
 * turns the camera toward it. It then alternates small scripted back-steps of the player with one
 * NavMesh walk step of the enemy, restores control and starts the enemy's forced chase. Start
 * hides the enemy early, OnTriggerEnter caches player, enemy and camera references, and the
 * EncounterSequence coroutine drives every later step in order. The controlLocked flag and the
 * saved enabled states are shared by LockPlayerControl and RestorePlayerControl, which OnDisable,
 * OnDestroy and the sequence's finally block all call.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.AI;

/// <summary>
/// Awake forces this collider into trigger mode, so entry arrives through OnTriggerEnter instead of
/// as a physical collision.
/// </summary>
[RequireComponent(typeof(Collider))]
public class Zone1CollapseEncounterTrigger : MonoBehaviour
{
    [Header("Enemy")]
    [SerializeField] private EnemyEventChase targetEnemy;
    [SerializeField] private Transform enemyRevealPoint;

    [Header("Collapse")]
    [SerializeField] private GameObject collapseWall;
    [SerializeField] private Transform collapseSePoint;

    [Header("Audio")]
    [SerializeField] private AudioSource audioSource;
    [SerializeField] private AudioClip collapseSE;
    /// <summary>
    /// Passed as the volume scale to PlayOneShot or PlayClipAtPoint, whichever PlayCollapseSE uses.
    /// </summary>
    [SerializeField, Range(0f, 1f)] private float collapseVolume = 1f;

    [Header("Timing")]
    [Tooltip("Trigger入室〜崩落までの待ち")]
    [SerializeField] private float delayBeforeCollapse = 0.35f;
    [Tooltip("崩落〜Enemy Revealまでの待ち")]
    [SerializeField] private float delayBeforeReveal = 0.25f;
    [Tooltip("Cameraを敵へ向ける時間")]
    [SerializeField] private float cameraTurnDuration = 1.5f;
    [Tooltip("Cameraが敵を向いてからの初期静止")]
    [SerializeField] private float stareDuration = 0.45f;
    /// <summary>
    /// World units covered over playerBackStepDuration; zero or less skips the step.
    /// </summary>
    [SerializeField] private float playerBackStepDistance = 0.55f;
    [SerializeField] private float playerBackStepDuration = 0.35f;
    [SerializeField] private float betweenPlayerEnemyStepDelay = 0.2f;
    /// <summary>
    /// Upper bound only: StepEnemyTowardPlayer shortens the step when the enemy is already within
    /// this distance plus 1.5 units of the player.
    /// </summary>
    [SerializeField] private float enemyStepDistance = 0.85f;
    [Tooltip("Patrol Walk 相当。hobrin Idle→Walk は Speed>1.5。Chase速度は使わない。")]
    [SerializeField] private float scriptedEnemyStepSpeed = 2.2f;
    /// <summary>
    /// Arrival counts when either the agent's remainingDistance or the flat distance to the step
    /// target drops to this value.
    /// </summary>
    [SerializeField] private float enemyStepArriveDistance = 0.12f;
    /// <summary>
    /// Minimum only; the real timeout is the larger of this and the step's travel time plus one
    /// second.
    /// </summary>
    [SerializeField] private float enemyStepTimeout = 2f;
    [SerializeField] private float enemyFaceYawSpeed = 240f;
    [SerializeField] private float afterEnemyStepDelay = 0.25f;
    [SerializeField] private float secondPlayerBackStepDistance = 0.55f;
    [SerializeField] private float secondPlayerBackStepDuration = 0.35f;
    [SerializeField] private float beforeChaseDelay = 0.35f;

    [Header("Camera")]
    [Tooltip("CatchAnchor が無いときの視線高さ（Enemy origin + up）")]
    [SerializeField] private float cameraTargetHeight = 1.5f;
    /// <summary>
    /// Symmetric pitch clamp in degrees applied to both the eased turn and the per-frame re-aim.
    /// </summary>
    [SerializeField] private float cameraPitchLimit = 80f;

    [Header("Options")]
    [SerializeField] private bool oneShot = true;
    [SerializeField] private bool hideEnemyUntilReveal = true;
    /// <summary>
    /// Search radius for NavMesh.SamplePosition, used both for the reveal point and for the enemy's
    /// step target.
    /// </summary>
    [SerializeField] private float navMeshSampleRadius = 2f;
    [SerializeField] private bool showDebugLog = true;

    /// <summary>
    /// Set on the first player entry and checked first in OnTriggerEnter, so re-entering while the
    /// sequence runs starts nothing.
    /// </summary>
    private bool triggered;
    private Collider triggerCol;
    /// <summary>
    /// Keeps PrepareEnemyHidden to a single run.
    /// </summary>
    private bool enemyPrepared;

    private Camera playerCamera;
    private PlayerStateController playerState;
    private MouseLook mouseLook;
    private CharacterController playerController;
    /// <summary>
    /// Captured in LockPlayerControl before the lock; a missing component counts as enabled.
    /// </summary>
    private bool savedMoveEnabled = true;
    private bool savedLookEnabled = true;
    private bool savedHeadBobEnabled = true;

    private NavMeshAgent enemyAgent;
    private Animator enemyAnimator;
    /// <summary>
    /// Stays null when the animator has no Float parameter named Speed, and then every animator
    /// write in this class is skipped.
    /// </summary>
    private string enemySpeedParamName;
    /// <summary>
    /// The value LateUpdate writes each frame while enemyStepWalking is true.
    /// </summary>
    private float enemyStepWalkAnimSpeed = 2.2f;
    /// <summary>
    /// Makes locking and restoring idempotent: a second lock or a restore with nothing locked
    /// returns at once.
    /// </summary>
    private bool controlLocked;
    private bool enemyStepWalking;

    private void Awake()
    {
        triggerCol = GetComponent<Collider>();
        if (triggerCol != null)
            triggerCol.isTrigger = true;

        // The wall starts inactive and is only activated at the collapse step.
        if (collapseWall != null)
            collapseWall.SetActive(false);

        // Falls back to an AudioSource on this GameObject; if there is none, PlayCollapseSE uses
        // PlayClipAtPoint instead.
        if (audioSource == null)
            audioSource = GetComponent<AudioSource>();
    }

    private void Start()
    {
        ResolveCamera();
        PrepareEnemyHidden();
    }

    /// <summary>
    /// LateUpdate runs after every Update of the frame, so this write leaves the walk speed as the
    /// last value set in that frame.
    /// </summary>
    private void LateUpdate()
    {
        if (!enemyStepWalking) return;
        if (enemyAnimator == null || string.IsNullOrEmpty(enemySpeedParamName)) return;
        enemyAnimator.SetFloat(enemySpeedParamName, enemyStepWalkAnimSpeed);
    }

    /// <summary>
    /// Returns control if this component is disabled or its object deactivated mid-sequence; it
    /// does nothing when the sequence has already restored control, as when it sets enabled to
    /// false at its end.
    /// </summary>
    private void OnDisable()
    {
        RestorePlayerControl();
    }

    private void OnDestroy()
    {
        RestorePlayerControl();
    }

    private void OnTriggerEnter(Collider other)
    {
        if (triggered) return;
        if (!IsPlayer(other)) return;

        triggered = true;
        CachePlayer(other);
        StartCoroutine(EncounterSequence());
    }

    /// <summary>
    /// Called from Start, so the enemy is put into its scripted state, and hidden if
    /// hideEnemyUntilReveal is set, before the player can reach the trigger.
    /// </summary>
    private void PrepareEnemyHidden()
    {
        if (enemyPrepared) return;
        if (targetEnemy == null) return;

        enemyPrepared = true;
        targetEnemy.BeginScriptedSighting();
        if (hideEnemyUntilReveal)
            targetEnemy.SetBodyVisible(false);
    }

    private IEnumerator EncounterSequence()
    {
        // Set right after the lock and cleared right after the normal restore, so the finally
        // block unlocks only when an exception escapes a step in between.
        bool lockedThisSequence = false;
        try
        {
            if (delayBeforeCollapse > 0f)
                yield return new WaitForSeconds(delayBeforeCollapse);

            PlayCollapseSE();

            if (collapseWall != null)
                collapseWall.SetActive(true);

            Log("Collapse");

            // The lock follows the collapse, so the player can still move during
            // delayBeforeCollapse.
            LockPlayerControl();
            lockedThisSequence = true;
            Log("Player Control Locked");

            if (delayBeforeReveal > 0f)
                yield return new WaitForSeconds(delayBeforeReveal);

            RevealEnemyBehindPlayer();
            Log("Enemy Revealed");

            if (targetEnemy != null)
            {
                targetEnemy.BeginScriptedSighting();
                targetEnemy.FacePlayerImmediate();
            }

            // Enemy facing is snapped before this turn, and the turn aims at the enemy's look
            // target as it stands at that moment.
            yield return TurnCameraTowardEnemy();
            Log("Stare");

            if (stareDuration > 0f)
                yield return new WaitForSeconds(stareDuration);

            yield return StepPlayerAwayFromEnemy(playerBackStepDistance, playerBackStepDuration);
            Log("Player Back Step 1");

            if (betweenPlayerEnemyStepDelay > 0f)
                yield return new WaitForSeconds(betweenPlayerEnemyStepDelay);

            yield return StepEnemyTowardPlayer();
            Log("Enemy Walk Step Complete");

            if (afterEnemyStepDelay > 0f)
                yield return new WaitForSeconds(afterEnemyStepDelay);

            yield return StepPlayerAwayFromEnemy(secondPlayerBackStepDistance, secondPlayerBackStepDuration);
            Log("Player Back Step 2");

            if (beforeChaseDelay > 0f)
                yield return new WaitForSeconds(beforeChaseDelay);

            // Control is restored before StartForcedChase, so the player can move as soon as the
            // chase begins.
            RestorePlayerControl();
            lockedThisSequence = false;
            Log("Player Control Restored");

            if (targetEnemy != null)
                targetEnemy.StartForcedChase();

            Log("Forced Chase Start");

            if (ObjectiveManager.Instance != null)
            {
                ObjectiveManager.Instance.SetObjective(
                    "UI",
                    "OBJECTIVE_RUN",
                    "逃げろ");
            }
        }
        finally
        {
            if (lockedThisSequence)
                RestorePlayerControl();
        }

        // This is reached only when the sequence runs to the end. A coroutine stopped early skips
        // it, so the trigger stays enabled, but triggered is already true and it will not fire
        // again. With oneShot off, a finished sequence arms it again.
        if (oneShot)
        {
            if (triggerCol != null)
                triggerCol.enabled = false;

            enabled = false;
        }
        else
        {
            triggered = false;
        }
    }

    private IEnumerator TurnCameraTowardEnemy()
    {
        // The turn's yaw goes to the body transform and its pitch to a separate pivot, both eased
        // from their current values over cameraTurnDuration.
        if (playerCamera == null)
            ResolveCamera();

        Transform yawBody = null;
        Transform pitchPivot = null;

        if (mouseLook != null)
        {
            yawBody = mouseLook.PlayerBody;
            pitchPivot = mouseLook.CameraPivot;
        }

        if (yawBody == null && playerState != null)
            yawBody = playerState.transform;

        if (playerCamera == null || yawBody == null)
        {
            Log("Camera Turn skipped (missing camera or player body)");
            yield break;
        }

        // With no MouseLook pivot, pitch is written to the camera's own local rotation; after this
        // line pitchPivot cannot be null.
        if (pitchPivot == null)
            pitchPivot = playerCamera.transform;

        Vector3 targetPoint = GetEnemyLookTarget();
        Vector3 toTarget = targetPoint - playerCamera.transform.position;
        // A target at the camera's own position gives no direction, so the turn is skipped.
        if (toTarget.sqrMagnitude < 0.0001f)
            yield break;

        Vector3 toTargetFlat = new Vector3(toTarget.x, 0f, toTarget.z);
        // A target straight above or below has no flat direction, so the current yaw is kept.
        float targetYaw = yawBody.eulerAngles.y;
        if (toTargetFlat.sqrMagnitude > 0.0001f)
        {
            targetYaw = Quaternion.LookRotation(toTargetFlat.normalized, Vector3.up).eulerAngles.y;
        }

        float flatDist = Mathf.Max(toTargetFlat.magnitude, 0.001f);
        // Negated because a negative x rotation tilts the view up; a target 1 unit above at flat
        // distance 3 gives atan2(1, 3) ≈ 18.4°, so the pitch is −18.4°.
        float targetPitch = -Mathf.Atan2(toTarget.y, flatDist) * Mathf.Rad2Deg;
        targetPitch = Mathf.Clamp(targetPitch, -cameraPitchLimit, cameraPitchLimit);

        float startYaw = yawBody.eulerAngles.y;
        float startPitch = 0f;
        if (pitchPivot != null)
        {
            startPitch = pitchPivot.localEulerAngles.x;
            // localEulerAngles reports 0–360, so 350 becomes −10 and the interpolation starts from
            // a signed pitch.
            if (startPitch > 180f) startPitch -= 360f;
        }

        // Read once so the body's x and z angles stay fixed while only the yaw changes.
        Vector3 bodyEuler = yawBody.eulerAngles;

        Log("Camera Turn Start");

        float duration = Mathf.Max(0.01f, cameraTurnDuration);
        float elapsed = 0f;
        while (elapsed < duration)
        {
            elapsed += Time.deltaTime;
            // Clamp01 lets t reach exactly 1 on the frame that passes the duration, and SmoothStep
            // eases the start and end.
            float t = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(elapsed / duration));

            float newYaw = Mathf.LerpAngle(startYaw, targetYaw, t);
            yawBody.rotation = Quaternion.Euler(bodyEuler.x, newYaw, bodyEuler.z);

            if (pitchPivot != null)
            {
                float newPitch = Mathf.LerpAngle(startPitch, targetPitch, t);
                pitchPivot.localRotation = Quaternion.Euler(newPitch, 0f, 0f);
            }

            yield return null;
        }

        yawBody.rotation = Quaternion.Euler(bodyEuler.x, targetYaw, bodyEuler.z);
        if (pitchPivot != null)
            pitchPivot.localRotation = Quaternion.Euler(targetPitch, 0f, 0f);

        Log("Camera Facing Enemy");
    }

    /// <summary>
    /// Moves the player linearly away from the enemy; each frame adds distance × delta / duration,
    /// so the total can overshoot. With 0.55 over 0.35 s at 0.1 s frames, four frames move about
    /// 0.157 each, or 0.63 in all.
    /// </summary>
    private IEnumerator StepPlayerAwayFromEnemy(float distance, float duration)
    {
        if (playerState == null || distance <= 0f)
            yield break;

        if (playerController == null)
            playerController = playerState.GetComponent<CharacterController>();

        Vector3 away = GetHorizontalDirFromEnemyToPlayer();
        // If the player stands exactly over the enemy, the player backs up along their own
        // backward direction.
        if (away.sqrMagnitude < 0.0001f)
            away = -playerState.transform.forward;
        away.Normalize();

        // The small downward term keeps the CharacterController moving into the ground; the direct
        // transform path below moves without it.
        const float gravity = 0.35f;
        float elapsed = 0f;
        float stepDuration = Mathf.Max(0.01f, duration);

        while (elapsed < stepDuration)
        {
            float delta = Time.deltaTime;
            elapsed += delta;

            float moveStep = distance * (delta / stepDuration);
            Vector3 move = away * moveStep + Vector3.down * gravity * delta;

            if (playerController != null && playerController.enabled)
                playerController.Move(move);
            else
                playerState.transform.position += away * moveStep;

            // The camera is re-aimed and the enemy re-faced every frame, because the player's
            // position changes during the step.
            KeepLookingAtEnemy();
            if (targetEnemy != null)
                targetEnemy.FacePlayerImmediate();

            yield return null;
        }

        KeepLookingAtEnemy();
    }

    /// <summary>
    /// Walks the enemy one short step toward the player on its NavMeshAgent at a walk speed, waits
    /// for arrival or timeout, then puts the agent's settings back.
    /// </summary>
    private IEnumerator StepEnemyTowardPlayer()
    {
        if (targetEnemy == null || enemyStepDistance <= 0f)
            yield break;

        CacheEnemyRefs();
        targetEnemy.BeginScriptedSighting();

        Vector3 toPlayer = GetHorizontalDirFromEnemyToPlayer();
        if (toPlayer.sqrMagnitude < 0.0001f)
            yield break;

        float totalHoriz = toPlayer.magnitude;
        Vector3 dir = toPlayer / totalHoriz;

        float stepDist = enemyStepDistance;
        // Keeps about 1.5 units of gap: a gap of 2.0 with a step of 0.85 gives 2.0 < 2.35, so the
        // step becomes Clamp(0.5, 0.7, 0.85) = 0.7.
        if (totalHoriz < stepDist + 1.5f)
            stepDist = Mathf.Clamp(totalHoriz - 1.5f, 0.7f, enemyStepDistance);
        // Steps shorter than 0.35 are not walked; the enemy and camera only turn toward each
        // other.
        if (stepDist < 0.35f)
        {
            targetEnemy.FacePlayerImmediate();
            KeepLookingAtEnemy();
            yield break;
        }

        Vector3 desired = targetEnemy.transform.position + dir * stepDist;
        NavMeshHit hit;
        if (!NavMesh.SamplePosition(desired, out hit, navMeshSampleRadius, NavMesh.AllAreas))
        {
            Debug.LogWarning("[Zone1Encounter] Enemy Step 先に NavMesh がありません。", this);
            targetEnemy.FacePlayerImmediate();
            KeepLookingAtEnemy();
            yield break;
        }

        Vector3 stepTarget = hit.position;
        targetEnemy.FacePlayerImmediate();

        // Without a usable agent, this returns before any agent setting has been changed.
        if (enemyAgent == null || !enemyAgent.isActiveAndEnabled || !enemyAgent.isOnNavMesh)
        {
            Debug.LogWarning("[Zone1Encounter] Enemy Step: NavMeshAgent が使えないため中断。", this);
            yield break;
        }

        // Saved so the agent's own values come back after the step.
        float savedSpeed = enemyAgent.speed;
        float savedStopping = enemyAgent.stoppingDistance;
        float savedAccel = enemyAgent.acceleration;
        bool savedUpdateRot = enemyAgent.updateRotation;
        bool savedAutoBraking = enemyAgent.autoBraking;

        float walkSpeed = ResolveWalkStepSpeed();
        enemyStepWalkAnimSpeed = walkSpeed;

        enemyAgent.isStopped = false;
        enemyAgent.updateRotation = true;
        // With autoBraking off and a 0.05 stopping distance, the agent keeps walk speed up to the
        // target instead of slowing early.
        enemyAgent.autoBraking = false;
        enemyAgent.stoppingDistance = 0.05f;
        enemyAgent.acceleration = Mathf.Max(enemyAgent.acceleration, 12f);
        enemyAgent.speed = walkSpeed;

        enemyAgent.SetDestination(stepTarget);

        // Turns on the LateUpdate write that holds the animator at walk speed.
        enemyStepWalking = true;
        SetEnemyWalkSpeed(walkSpeed);
        Log($"Enemy Walk Step start dist={stepDist:F2} speed={walkSpeed:F2} animator={(enemyAnimator != null ? enemyAnimator.name : "(none)")} speedParam={(string.IsNullOrEmpty(enemySpeedParamName) ? "(none)" : enemySpeedParamName)} target={stepTarget}");

        // For a 0.85 step at 2.2 speed, 0.85 / 2.2 + 1 ≈ 1.39 s, so the 2 s default timeout wins.
        float timeout = Mathf.Max(enemyStepTimeout, stepDist / Mathf.Max(0.1f, walkSpeed) + 1f);
        float elapsed = 0f;
        bool arrived = false;

        while (elapsed < timeout)
        {
            elapsed += Time.deltaTime;

            KeepLookingAtEnemy();
            targetEnemy.FacePlayerImmediate();

            SetEnemyWalkSpeed(walkSpeed);

            // remainingDistance is only valid once the path is computed, so arrival is not tested
            // while pathPending.
            if (!enemyAgent.pathPending)
            {
                float remaining = enemyAgent.remainingDistance;
                float horizNow = HorizontalDistance(targetEnemy.transform.position, stepTarget);

                if (remaining <= enemyStepArriveDistance || horizNow <= enemyStepArriveDistance)
                {
                    arrived = true;
                    break;
                }
            }

            yield return null;
        }

        if (!arrived)
            Log("Enemy Walk Step timeout — stopping at current position");

        enemyStepWalking = false;
        SetEnemyWalkSpeed(0f);

        // Checked again because the agent could have been disabled or left the NavMesh during the
        // walk.
        if (enemyAgent != null && enemyAgent.isActiveAndEnabled && enemyAgent.isOnNavMesh)
        {
            enemyAgent.ResetPath();
            enemyAgent.velocity = Vector3.zero;
            enemyAgent.isStopped = true;
            enemyAgent.speed = savedSpeed;
            enemyAgent.stoppingDistance = savedStopping;
            enemyAgent.acceleration = savedAccel;
            enemyAgent.updateRotation = savedUpdateRot;
            enemyAgent.autoBraking = savedAutoBraking;
        }

        targetEnemy.BeginScriptedSighting();
        targetEnemy.FacePlayerImmediate();
        KeepLookingAtEnemy();
    }

    /// <summary>
    /// Keeps the step speed in a walk range: 1.2 becomes 2.2, and 2.0 stays 2.0.
    /// </summary>
    private float ResolveWalkStepSpeed()
    {
        float speed = scriptedEnemyStepSpeed;
        if (speed <= 1.5f)
            speed = 2.2f;
        return Mathf.Clamp(speed, 1.8f, 3.2f);
    }

    private void SetEnemyWalkSpeed(float speed)
    {
        if (enemyAnimator == null || string.IsNullOrEmpty(enemySpeedParamName))
            return;
        enemyAnimator.SetFloat(enemySpeedParamName, speed);
    }

    private static float HorizontalDistance(Vector3 a, Vector3 b)
    {
        a.y = 0f;
        b.y = 0f;
        return Vector3.Distance(a, b);
    }

    /// <summary>
    /// Each reference is looked up only while still null, so repeated calls keep the first values
    /// found.
    /// </summary>
    private void CacheEnemyRefs()
    {
        if (targetEnemy == null)
            return;

        if (enemyAgent == null)
            enemyAgent = targetEnemy.GetComponent<NavMeshAgent>();

        if (enemyAnimator == null)
            enemyAnimator = targetEnemy.GetComponentInChildren<Animator>(true);

        if (string.IsNullOrEmpty(enemySpeedParamName))
            enemySpeedParamName = ResolveExistingFloatParam(enemyAnimator, "Speed");
    }

    /// <summary>
    /// Returns the name only for a Float parameter with exactly that name; a parameter of another
    /// type, or one with a different case, yields null.
    /// </summary>
    private static string ResolveExistingFloatParam(Animator animator, string preferredName)
    {
        if (animator == null || string.IsNullOrEmpty(preferredName))
            return null;

        AnimatorControllerParameter[] parameters = animator.parameters;
        for (int i = 0; i < parameters.Length; i++)
        {
            if (parameters[i].type != AnimatorControllerParameterType.Float)
                continue;
            if (parameters[i].name == preferredName)
                return preferredName;
        }

        return null;
    }

    /// <summary>
    /// Not normalized, and zero when either the enemy or the player reference is missing.
    /// </summary>
    private Vector3 GetHorizontalDirFromEnemyToPlayer()
    {
        if (targetEnemy == null || playerState == null)
            return Vector3.zero;

        Vector3 toPlayer = playerState.transform.position - targetEnemy.transform.position;
        toPlayer.y = 0f;
        return toPlayer;
    }

    /// <summary>
    /// Instant form of the camera turn: yaw is set only when the target has a flat direction, and
    /// pitch is set whenever a pivot exists.
    /// </summary>
    private void KeepLookingAtEnemy()
    {
        if (playerCamera == null)
            ResolveCamera();

        Transform yawBody = null;
        Transform pitchPivot = null;

        if (mouseLook != null)
        {
            yawBody = mouseLook.PlayerBody;
            pitchPivot = mouseLook.CameraPivot;
        }

        if (yawBody == null && playerState != null)
            yawBody = playerState.transform;

        if (pitchPivot == null && playerCamera != null)
            pitchPivot = playerCamera.transform;

        if (playerCamera == null || yawBody == null)
            return;

        Vector3 targetPoint = GetEnemyLookTarget();
        Vector3 toTarget = targetPoint - playerCamera.transform.position;
        if (toTarget.sqrMagnitude < 0.0001f)
            return;

        Vector3 toTargetFlat = new Vector3(toTarget.x, 0f, toTarget.z);
        if (toTargetFlat.sqrMagnitude > 0.0001f)
        {
            float targetYaw = Quaternion.LookRotation(toTargetFlat.normalized, Vector3.up).eulerAngles.y;
            Vector3 bodyEuler = yawBody.eulerAngles;
            yawBody.rotation = Quaternion.Euler(bodyEuler.x, targetYaw, bodyEuler.z);
        }

        if (pitchPivot != null)
        {
            float flatDist = Mathf.Max(toTargetFlat.magnitude, 0.001f);
            float targetPitch = -Mathf.Atan2(toTarget.y, flatDist) * Mathf.Rad2Deg;
            targetPitch = Mathf.Clamp(targetPitch, -cameraPitchLimit, cameraPitchLimit);
            pitchPivot.localRotation = Quaternion.Euler(targetPitch, 0f, 0f);
        }
    }

    private void LockPlayerControl()
    {
        if (controlLocked) return;

        // Passing null skips the collider lookup and uses the tag and scene-search fallbacks.
        if (playerState == null)
            CachePlayer(null);

        if (playerState == null)
        {
            Log("Player Control Lock skipped (PlayerStateController missing)");
            return;
        }

        PlayerMovement movement = playerState.GetComponent<PlayerMovement>();
        HeadBob headBob = playerState.GetComponentInChildren<HeadBob>(true);
        if (mouseLook == null)
            mouseLook = playerState.GetComponent<MouseLook>();

        // Captured before the SetCan calls, so the saved values are the states from before the
        // lock.
        savedMoveEnabled = movement == null || movement.enabled;
        savedLookEnabled = mouseLook == null || mouseLook.enabled;
        savedHeadBobEnabled = headBob == null || headBob.enabled;

        playerState.SetCanMove(false);
        playerState.SetCanLook(false);
        playerState.SetCanHeadBob(false);

        controlLocked = true;
    }

    private void RestorePlayerControl()
    {
        if (!controlLocked) return;

        // ResetLookInstant runs before look is re-enabled.
        if (mouseLook != null)
            mouseLook.ResetLookInstant();

        if (playerState != null)
        {
            playerState.SetCanMove(savedMoveEnabled);
            playerState.SetCanLook(savedLookEnabled);
            playerState.SetCanHeadBob(savedHeadBobEnabled);
        }

        controlLocked = false;
    }

    private void RevealEnemyBehindPlayer()
    {
        if (targetEnemy == null)
            return;

        // Without a reveal point, the fallback is 3 units along world +Z from this trigger.
        Vector3 desired = enemyRevealPoint != null
            ? enemyRevealPoint.position
            : transform.position + Vector3.forward * 3f;

        Vector3 spawnPos = desired;
        NavMeshHit hit;
        // If no NavMesh is found nearby, the enemy is warped to the unsampled point.
        if (NavMesh.SamplePosition(desired, out hit, navMeshSampleRadius, NavMesh.AllAreas))
            spawnPos = hit.position;
        else
            Debug.LogWarning("[Zone1Encounter] EnemyReveal 付近に NavMesh がありません。Warp をそのまま試みます。", this);

        targetEnemy.ForceWarp(spawnPos);
        targetEnemy.SetBodyVisible(true);
        targetEnemy.BeginScriptedSighting();
    }

    private Vector3 GetEnemyLookTarget()
    {
        if (targetEnemy == null)
            return transform.position + Vector3.up * cameraTargetHeight;

        Transform anchor = targetEnemy.CatchAnchor;
        // An anchor equal to the enemy's root is ignored in favour of the root plus
        // cameraTargetHeight.
        if (anchor != null && anchor != targetEnemy.transform)
            return anchor.position;

        return targetEnemy.transform.position + Vector3.up * cameraTargetHeight;
    }

    /// <summary>
    /// Resolves the player in order: the entering collider's parents, then the Player tag, then any
    /// PlayerStateController in the scene. It also caches enemy references and the camera.
    /// </summary>
    private void CachePlayer(Collider other)
    {
        if (playerState == null && other != null)
            playerState = other.GetComponentInParent<PlayerStateController>();

        if (playerState == null)
        {
            GameObject playerObj = GameObject.FindGameObjectWithTag("Player");
            if (playerObj != null)
                playerState = playerObj.GetComponent<PlayerStateController>();
        }

        if (playerState == null)
            playerState = FindObjectOfType<PlayerStateController>();

        if (playerState != null && mouseLook == null)
            mouseLook = playerState.GetComponent<MouseLook>();

        if (playerState != null && playerController == null)
            playerController = playerState.GetComponent<CharacterController>();

        CacheEnemyRefs();
        ResolveCamera();
    }

    /// <summary>
    /// Once a camera is found it is kept. Camera.main is preferred, then a camera under the player,
    /// then under the Player-tagged object, then any camera.
    /// </summary>
    private void ResolveCamera()
    {
        if (playerCamera != null)
            return;

        if (Camera.main != null)
        {
            playerCamera = Camera.main;
            return;
        }

        if (playerState != null)
            playerCamera = playerState.GetComponentInChildren<Camera>();

        if (playerCamera == null)
        {
            GameObject playerObj = GameObject.FindGameObjectWithTag("Player");
            if (playerObj != null)
                playerCamera = playerObj.GetComponentInChildren<Camera>();
        }

        if (playerCamera == null)
            playerCamera = FindObjectOfType<Camera>();
    }

    private void PlayCollapseSE()
    {
        if (collapseSE == null)
            return;

        // pos is used only by PlayClipAtPoint; PlayOneShot plays wherever the AudioSource is.
        Vector3 pos = collapseSePoint != null
            ? collapseSePoint.position
            : collapseWall != null
                ? collapseWall.transform.position
                : transform.position;

        if (audioSource != null)
        {
            audioSource.PlayOneShot(collapseSE, collapseVolume);
        }
        else
        {
            AudioSource.PlayClipAtPoint(collapseSE, pos, collapseVolume);
        }
    }

    private void Log(string message)
    {
        if (!showDebugLog) return;
        Debug.Log("[Zone1Encounter] " + message, this);
    }

    /// <summary>
    /// Matches on the Player tag, or on a PlayerStateController on the collider or any of its
    /// parents.
    /// </summary>
    private static bool IsPlayer(Collider other)
    {
        if (other == null) return false;
        if (other.CompareTag("Player")) return true;
        return other.GetComponentInParent<PlayerStateController>() != null;
    }
}
