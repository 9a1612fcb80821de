/*
 * Runs a one-shot hiding cutscene when a collider tagged Player enters this trigger. The player is
 * locked, the screen fades to black, the player is warped and a bobbing cinematic camera takes
 * over while an enemy walks past, and then control and camera are restored and this GameObject
 * deactivates itself. Default mode swaps enemies and opens a door. zone1HideMode instead holds the
 * enemy at a pass-by approach point, waits for it to reach the exit and leave the view, returns it
 * to patrol and enables a blocker collider. Enabled flags, controlLocked and initialCameraLocalPos
 * are captured on the way in and read on the way out, so each restore step must come after its
 * capture step.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.AI;

public class CaveCinematicTrigger : MonoBehaviour
{
    [Header("Player (プレイヤー制御)")]
    [SerializeField] private PlayerStateController playerState;
    [SerializeField] private Transform playerWarpAnchor;

    [Header("Camera & Bob (カメラ切り替えと呼吸揺れ)")]
    [SerializeField] private GameObject cinematicCamera;
    /// <summary>
    /// Peak vertical bob offset in camera-local units before amountMul; bobSpeed is the sine rate
    /// applied to Time.time before speedMul.
    /// </summary>
    [SerializeField] private float bobAmount = 0.03f;
    [SerializeField] private float bobSpeed = 4f;
    /// <summary>
    /// Radius of the random jitter sphere, re-rolled every frame and scaled by shakeMul; a
    /// multiplier of 0 turns the shake off.
    /// </summary>
    [SerializeField] private float shakeIntensity = 0.005f;

    [Header("Fade UI (暗転演出用)")]
    [SerializeField] private Image fadeImage;
    /// <summary>
    /// Used by the default timeline for both its intro and closing fades; the Zone1 timeline uses
    /// the three durations below instead.
    /// </summary>
    [SerializeField] private float fadeDuration = 0.45f;
    [SerializeField] private float fadeOutDuration = 1f;       // Zone1 入室暗転
    [SerializeField] private float blackoutHoldDuration = 1.5f; // Zone1 暗転維持
    [SerializeField] private float fadeInDuration = 1f;        // Zone1 開始フェードイン

    [Header("Enemy (敵のすり替えと歩行)")]
    [SerializeField] private EnemyEventChase eventEnemy;
    [SerializeField] private GameObject normalPatrolEnemy;

    [Header("Door (実際の扉)")]
    [SerializeField] private AutoOpenDoor autoDoor;

    [Header("Breathing (息遣い)")]
    [SerializeField] private AudioSource breathingAudio;
    [SerializeField] private AudioClip breathingSE;

    [Header("Timing (タイムライン設定)")]
    [SerializeField] private float watchEnemyDuration = 4f;
    [SerializeField] private float waitBeforeDoorOpen = 1f;
    [SerializeField] private float waitBeforeReturnControl = 1.5f;
    /// <summary>
    /// Read only by the Zone1 outro, as the fallback wait when enemyLeaveDelay is 0 or less.
    /// </summary>
    [SerializeField] private float silenceAfterEnemyLeaves = 0.75f;

    [Header("Zone1 HideHole")]
    [Tooltip("ON なら敵すり替え・扉を使わず、PassByルート＋画面外待ち＋ReturnToPatrol")]
    [SerializeField] private bool zone1HideMode = false;
    /// <summary>
    /// Has no effect while zone1HideMode is on, because that branch never swaps enemies.
    /// </summary>
    [SerializeField] private bool skipEnemySwap = false;
    /// <summary>
    /// Only affects the default watch loop; the Zone1 loop always waits for the enemy to be
    /// off-screen once it has reached the exit.
    /// </summary>
    [SerializeField] private bool waitUntilEnemyOffscreen = false;
    [SerializeField] private Transform enemyPassByApproach;
    [SerializeField] private Transform enemyPassByCross;
    [SerializeField] private Transform enemyPassByExit;
    [SerializeField] private float enemyLeaveDelay = 1.5f;      // Exit 到達後、貯蔵室側へ外れた後の追加待ち
    [SerializeField] private float passByStartDelay = 0.2f;
    /// <summary>
    /// WatchEnemyPass raises this to at least 8 s, so smaller values act as 8.
    /// </summary>
    [SerializeField] private float passTimeout = 8f;
    /// <summary>
    /// Only controls when the Cross arrival is logged; exitArriveDistance is the distance that ends
    /// the watch.
    /// </summary>
    [SerializeField] private float crossArriveDistance = 0.9f;
    [SerializeField] private float exitArriveDistance = 1.6f;
    [SerializeField] private bool useSoftControlLock = false;
    [SerializeField] private Camera playerCamera;
    /// <summary>
    /// If left unassigned, it is looked up by child name under the parent. Awake disables it and
    /// the Zone1 outro enables it.
    /// </summary>
    [SerializeField] private Collider hideReturnBlocker;
    [Tooltip("Zone1 Hide 終了時に Objective を「先に進め」へ更新する（Clear はしない）")]
    [SerializeField] private bool clearObjectiveOnComplete = true;

    /// <summary>
    /// Zone1 outro timing: fade to black, hold at full black with the lock still in place, then
    /// fade back in.
    /// </summary>
    [SerializeField] private float outroFadeOutDuration = 1f;   // 暗転まで 1 秒
    [SerializeField] private float outroBlackoutHoldDuration = 1f; // 暗転維持（演出・移動ロックも継続）
    [SerializeField] private float outroFadeInDuration = 1f;      // 暗転解除 1 秒

    [Header("Demo End (体験版終了)")]
    [Tooltip("未割り当てなら従来どおり洞穴隠れ演出のみで終了する")]
    [SerializeField] private DemoEndController demoEndController;

    /// <summary>
    /// These default to true, so a restore that runs before any capture turns things on. For
    /// example, OnDisable without a camera switch sets playerCamera.enabled to true.
    /// </summary>
    private bool savedMoveEnabled = true;
    private bool savedLookEnabled = true;
    private bool savedHeadBobEnabled = true;
    private bool savedPlayerCameraEnabled = true;
    /// <summary>
    /// Set once and never cleared, so each component instance plays the sequence at most once.
    /// </summary>
    private bool triggered = false;
    /// <summary>
    /// Baseline captured right after the cinematic camera activates. Every bob frame writes an
    /// absolute offset from it, and it is written back before each fade to black.
    /// </summary>
    private Vector3 initialCameraLocalPos;
    /// <summary>
    /// Pairs LockPlayerSoft with RestorePlayerControl, so a repeated lock cannot overwrite the
    /// saved flags and a restore without a lock does nothing.
    /// </summary>
    private bool controlLocked = false;
    private bool savedCrouching = false;
    private PlayerMovement playerMovement;
    private MouseLook mouseLook;

    private void Awake()
    {
        // The blocker must be resolved before it can be disabled; it stays off until the Zone1
        // outro turns it on.
        ResolveHideReturnBlocker();
        SetHideReturnBlockerEnabled(false);
        FitZone1HideTriggerToCurrentEntrance();
    }

    private void OnDisable()
    {
        // Also runs when the sequence ends with SetActive(false). Each call is guarded or
        // idempotent, so a second pass only reapplies the same values.
        if (eventEnemy != null)
            eventEnemy.UnfreezeOnly();
        RestorePlayerControl();
        RestorePlayerCamera();
    }

    private void OnTriggerEnter(Collider other)
    {
        if (triggered || !other.CompareTag("Player"))
            return;

        triggered = true;
        // The coroutine belongs to this component, so deactivating the GameObject stops it
        // partway; OnDisable then undoes the lock and the camera switch.
        StartCoroutine(CinematicRoutine(other.transform));
    }

    private IEnumerator CinematicRoutine(Transform playerTransform)
    {
        Debug.Log("[HideCinematic] Started");
        if (BGMManager.Instance != null)
            BGMManager.Instance.PlayNormalBGM();
        // Runs before the lock, because both lock paths need playerState.
        ResolvePlayer(playerTransform);

        if (zone1HideMode)
            LogEnemyDistanceBeforeCinematic(playerTransform);

        // Soft lock only disables move, look and head bob through the saved flags. The other path
        // puts playerState into its captured state, and ExitCaptured below undoes it.
        if (useSoftControlLock || zone1HideMode)
        {
            LockPlayerSoft();
        }
        else if (playerState != null)
        {
            playerState.suppressFlashlightSound = true;
            playerState.EnterCaptured_Cinematic();
        }

        if (zone1HideMode)
            yield return Zone1IntroBlackout(playerTransform);
        else
            yield return DefaultIntroBlackout(playerTransform);

        // The enemy was frozen at the approach point under black; it is released only after the
        // fade-in and the optional delay, so the player sees the whole pass.
        if (zone1HideMode)
        {
            if (passByStartDelay > 0f)
                yield return new WaitForSeconds(passByStartDelay);
            ReleaseEnemyForPassBy();
            BeginZone1PassByRoute();
        }

        yield return WatchEnemyPass();

        // Hides the scripted enemy and shows the patrol enemy, so the handoff happens after the
        // watch loop ends.
        if (!zone1HideMode && !skipEnemySwap)
        {
            if (eventEnemy != null)
                eventEnemy.gameObject.SetActive(false);
            if (normalPatrolEnemy != null)
                normalPatrolEnemy.SetActive(true);
        }

        if (!zone1HideMode)
        {
            // Calmer bob while waiting for the door. With the defaults, amplitude is 0.03 × 0.6 =
            // 0.018, speed is 4 × 0.8 = 3.2 and the shake radius is 0.0025.
            yield return BobForDuration(waitBeforeDoorOpen, 0.8f, 0.6f, 0.5f);
            if (autoDoor != null)
                autoDoor.OpenDoor();
        }

        // The breathing loop set up by StartBreathing is stopped here in both modes before the
        // closing fades.
        if (breathingAudio != null)
            breathingAudio.Stop();

        if (zone1HideMode)
        {
            yield return Zone1OutroBlackout();
            if (demoEndController != null)
                demoEndController.BeginDemoEnd();
            // Deactivating this object triggers OnDisable and ends the coroutine; the yield break
            // keeps the default outro from running in Zone1.
            gameObject.SetActive(false);
            yield break;
        }

        yield return BobForDuration(waitBeforeReturnControl, 0.5f, 0.3f, 0f);

        // Clears the bob offset before the fade, so the camera holds still while the screen
        // darkens.
        if (cinematicCamera != null)
            cinematicCamera.transform.localPosition = initialCameraLocalPos;

        // The camera cut and the control restore happen only while the screen is fully black.
        if (fadeImage != null)
            yield return StartCoroutine(FadeRoutine(0f, 1f, fadeDuration));

        if (cinematicCamera != null)
            cinematicCamera.SetActive(false);

        RestorePlayerCamera();
        SyncMouseLook();

        // Mirrors the lock choice at the start; in this branch zone1HideMode is already false, so
        // only useSoftControlLock decides.
        if (useSoftControlLock)
            RestorePlayerControl();
        else if (playerState != null)
        {
            playerState.suppressFlashlightSound = false;
            playerState.ExitCaptured();
        }

        // Short pause at full black after control returns and before the fade-in starts.
        yield return new WaitForSeconds(0.1f);
        if (fadeImage != null)
        {
            yield return StartCoroutine(FadeRoutine(1f, 0f, fadeDuration));
            fadeImage.gameObject.SetActive(false);
        }

        gameObject.SetActive(false);
    }

    private IEnumerator Zone1OutroBlackout()
    {
        // For example, enemyLeaveDelay 1.5 waits 1.5 s; with enemyLeaveDelay at 0 the wait falls
        // back to silenceAfterEnemyLeaves, 0.75 s by default.
        float wait = enemyLeaveDelay > 0f ? enemyLeaveDelay : silenceAfterEnemyLeaves;
        if (wait > 0f)
            yield return BobForDuration(wait, 0.5f, 0.3f, 0f);

        // 暗転直前に元の位置へリセット
        if (cinematicCamera != null)
            cinematicCamera.transform.localPosition = initialCameraLocalPos;

        // From here until the fade-in, all camera, enemy and objective changes happen under full
        // black.
        if (fadeImage != null)
            yield return StartCoroutine(FadeRoutine(0f, 1f, outroFadeOutDuration));

        Debug.Log("[HideCinematic] Outro Blackout");

        if (cinematicCamera != null)
            cinematicCamera.SetActive(false);
        RestorePlayerCamera();

        // 完全暗転中にしゃがみを復元（歩行停止・回転禁止は継続）
        RestoreCrouchBeforeFadeIn();
        SyncMouseLook();

        // Unfreezes the enemy before ordering the return, so StartReturnToPatrol runs on an enemy
        // that is not held.
        if (eventEnemy != null)
        {
            eventEnemy.UnfreezeOnly();
            eventEnemy.StartReturnToPatrol();
            Debug.Log("[HideCinematic] Return To Patrol");
        }
        // Turned on only now, after the pass-by has finished.
        SetHideReturnBlockerEnabled(true);

        // Sets the next objective rather than clearing it, as the tooltip on the flag states.
        if (clearObjectiveOnComplete && ObjectiveManager.Instance != null)
            ObjectiveManager.Instance.SetObjective("UI", "OBJECTIVE_KEEP_MOVING", "先に進め");

        if (outroBlackoutHoldDuration > 0f)
            yield return new WaitForSeconds(outroBlackoutHoldDuration);

        // Control flags are restored only after the hold ends; crouch is then forced again, so
        // crouch is the last state set before the fade-in.
        RestorePlayerControl();
        RestoreCrouchBeforeFadeIn();

        if (fadeImage != null)
        {
            yield return StartCoroutine(FadeRoutine(1f, 0f, outroFadeInDuration));
            // Hides the overlay after the fade, so a fully transparent image is no longer left
            // active.
            fadeImage.gameObject.SetActive(false);
        }
    }

    private IEnumerator Zone1IntroBlackout(Transform playerTransform)
    {
        if (fadeImage != null)
        {
            // Activated before fading, because an earlier fade may have left it hidden.
            fadeImage.gameObject.SetActive(true);
            yield return StartCoroutine(FadeRoutine(0f, 1f, fadeOutDuration));
        }

        Debug.Log("[HideCinematic] Full Blackout");

        // Everything from here to the fade-in below happens under full black, so the warps and the
        // camera cut are never seen.
        WarpPlayer(playerTransform);
        SwitchToCinematicIfNeeded();
        // Places the enemy at the approach point and freezes it there until ReleaseEnemyForPassBy
        // runs after the fade-in.
        WarpEnemyToApproachAndHold();
        StartBreathing();

        // Holds full black for blackoutHoldDuration; a value of 0 or less skips the hold.
        if (blackoutHoldDuration > 0f)
            yield return new WaitForSeconds(blackoutHoldDuration);

        if (fadeImage != null)
            yield return StartCoroutine(FadeRoutine(1f, 0f, fadeInDuration));

        Debug.Log("[HideCinematic] Fade In Complete");
    }

    private IEnumerator DefaultIntroBlackout(Transform playerTransform)
    {
        if (fadeImage != null)
        {
            fadeImage.gameObject.SetActive(true);
            yield return StartCoroutine(FadeRoutine(0f, 1f, fadeDuration));
            // Brief hold at full black before the warp.
            yield return new WaitForSeconds(0.05f);
        }

        WarpPlayer(playerTransform);
        SwitchToCinematicIfNeeded();

        // In default mode the enemy starts its patrol return straight away, under black, with no
        // pass-by route.
        if (eventEnemy != null)
            eventEnemy.StartReturnToPatrol();

        StartBreathing();
        yield return new WaitForSeconds(0.1f);

        if (fadeImage != null)
            yield return StartCoroutine(FadeRoutine(1f, 0f, fadeDuration));
    }

    private void SwitchToCinematicIfNeeded()
    {
        if (cinematicCamera == null)
            return;
        SwitchToCinematicCamera();
        // Must be read after activation; ApplyCinematicBob offsets from this value.
        initialCameraLocalPos = cinematicCamera.transform.localPosition;
    }

    private void StartBreathing()
    {
        // Needs both the source and the clip; the clip loops until CinematicRoutine stops it.
        if (breathingAudio == null || breathingSE == null)
            return;
        breathingAudio.clip = breathingSE;
        breathingAudio.loop = true;
        breathingAudio.Play();
    }

    private void BeginZone1PassByRoute()
    {
        if (eventEnemy == null)
            return;
        if (enemyPassByApproach == null)
            return;

        // Can be null when neither Cross nor Exit is assigned; the Approach marker is still
        // passed.
        Transform[] search = BuildPassBySearchPoints();
        eventEnemy.PlayerEnteredHidingSpot(enemyPassByApproach, search);
        Debug.Log("[HideCinematic] PassBy Started");
    }

    private void LogEnemyDistanceBeforeCinematic(Transform playerTransform)
    {
        if (eventEnemy == null || playerTransform == null)
        {
            Debug.Log("[HideCinematic] Enemy distance before cinematic = (unknown)");
            return;
        }

        Vector3 ePos = eventEnemy.transform.position;
        Vector3 pPos = playerTransform.position;
        // Heights are dropped, so only horizontal distance is logged. For example, enemy (3, 2, 4)
        // and player (0, 0, 0) give 5.0 m.
        ePos.y = 0f;
        pPos.y = 0f;
        float d = Vector3.Distance(ePos, pPos);
        Debug.Log("[HideCinematic] Enemy distance before cinematic = " + d.ToString("F1") + "m");
    }

    private void WarpEnemyToApproachAndHold()
    {
        if (eventEnemy == null || enemyPassByApproach == null)
            return;

        Vector3 spawn = enemyPassByApproach.position;
        NavMeshHit hit;
        // Snaps to the nearest NavMesh point within 2 units; if none is found, the marker's raw
        // position is used.
        if (NavMesh.SamplePosition(spawn, out hit, 2f, NavMesh.AllAreas))
            spawn = hit.position;

        eventEnemy.ForceWarp(spawn);

        if (enemyPassByCross != null)
        {
            // Turns the enemy to face Cross on the horizontal plane. The tiny-length guard skips
            // the turn when the two points coincide, because LookRotation needs a non-zero
            // direction.
            Vector3 toCross = enemyPassByCross.position - eventEnemy.transform.position;
            toCross.y = 0f;
            if (toCross.sqrMagnitude > 0.0001f)
                eventEnemy.transform.rotation = Quaternion.LookRotation(toCross.normalized);
        }

        eventEnemy.FreezeCompletely();
        Debug.Log("[HideCinematic] Enemy warped to Approach");
    }

    private void ReleaseEnemyForPassBy()
    {
        if (eventEnemy == null)
            return;
        eventEnemy.UnfreezeOnly();
    }

    private Transform[] BuildPassBySearchPoints()
    {
        // For example, with only Exit assigned, count is 1 and Exit goes into pts[0] because i
        // stays 0; with both assigned the result is [Cross, Exit].
        int count = 0;
        if (enemyPassByCross != null) count++;
        if (enemyPassByExit != null) count++;
        if (count == 0)
            return null;

        Transform[] pts = new Transform[count];
        int i = 0;
        if (enemyPassByCross != null) pts[i++] = enemyPassByCross;
        if (enemyPassByExit != null) pts[i] = enemyPassByExit;
        return pts;
    }

    private IEnumerator WatchEnemyPass()
    {
        if (!zone1HideMode)
        {
            float t = 0f;
            // Ends at the time limit or, when waitUntilEnemyOffscreen is on, once the enemy has
            // been seen and is then off-screen after more than 0.6 s.
            float limit = Mathf.Max(0.5f, watchEnemyDuration);
            bool saw = false;
            while (t < limit)
            {
                ApplyCinematicBob(1f, 1f, 1f);
                if (waitUntilEnemyOffscreen)
                {
                    if (IsEnemyOnCinematicScreen())
                        saw = true;
                    else if (saw && t > 0.6f)
                        yield break;
                }
                t += Time.deltaTime;
                yield return null;
            }
            yield break;
        }

        // Zone1 path: runs until the enemy has reached Exit and is off-screen, or until the
        // timeout.
        float timer = 0f;
        float timeout = Mathf.Max(8f, passTimeout);
        bool loggedCross = false;
        bool loggedExit = false;

        while (timer < timeout)
        {
            ApplyCinematicBob(1f, 1f, 1f);

            if (!loggedCross && IsNearMarker(enemyPassByCross, crossArriveDistance))
            {
                Debug.Log("[HideCinematic] Enemy reached Cross");
                loggedCross = true;
            }

            if (!loggedExit && HasReachedExit())
            {
                Debug.Log("[HideCinematic] Enemy reached Exit");
                loggedExit = true;
            }

            // Off-screen alone is not enough, because the enemy starts frozen at Approach and may
            // begin out of view.
            if (loggedExit && !IsEnemyOnCinematicScreen())
                yield break;

            timer += Time.deltaTime;
            yield return null;
        }
    }

    private bool IsNearMarker(Transform marker, float distance)
    {
        if (eventEnemy == null || marker == null)
            return false;

        Vector3 ePos = eventEnemy.transform.position;
        Vector3 mPos = marker.position;
        ePos.y = 0f;
        mPos.y = 0f;
        // Distance is measured on the horizontal plane only, so a height difference between the
        // marker and the enemy pivot does not block arrival.
        return Vector3.Distance(ePos, mPos) <= distance;
    }

    private bool HasReachedExit()
    {
        if (eventEnemy == null || enemyPassByExit == null)
            return false;

        Vector3 ePos = eventEnemy.transform.position;
        Vector3 mPos = enemyPassByExit.position;
        ePos.y = 0f;
        mPos.y = 0f;
        // Same flattened test as IsNearMarker, using exitArriveDistance.
        return Vector3.Distance(ePos, mPos) <= exitArriveDistance;
    }

    private bool IsEnemyOnCinematicScreen()
    {
        if (eventEnemy == null || cinematicCamera == null)
            return false;

        Camera cam = cinematicCamera.GetComponent<Camera>();
        // With no usable cinematic camera this returns false, so in Zone1 reaching Exit alone ends
        // the watch.
        if (cam == null || !cam.enabled)
            return false;

        // Samples a point 0.9 units above the pivot. Viewport z is depth in front of the camera,
        // so anything behind the camera or nearer than 0.15 counts as not visible.
        Vector3 viewPos = cam.WorldToViewportPoint(eventEnemy.transform.position + Vector3.up * 0.9f);
        if (viewPos.z < 0.15f)
            return false;

        // The bounds reach past the 0 to 1 viewport, so an enemy partly past an edge still counts
        // as on screen.
        return viewPos.x > -0.08f && viewPos.x < 1.08f && viewPos.y > -0.15f && viewPos.y < 1.2f;
    }

    private IEnumerator BobForDuration(float duration, float speedMul, float amountMul, float shakeMul)
    {
        // A duration of 0 or less returns at once, without changing the camera.
        if (duration <= 0f)
            yield break;

        float timer = 0f;
        while (timer < duration)
        {
            ApplyCinematicBob(speedMul, amountMul, shakeMul);
            timer += Time.deltaTime;
            yield return null;
        }
    }

    private void ApplyCinematicBob(float speedMul, float amountMul, float shakeMul)
    {
        if (cinematicCamera == null)
            return;

        // With the defaults and multipliers of 1, the offset swings ±0.03 with a period of 2π / 4,
        // about 1.57 s.
        float bob = Mathf.Sin(Time.time * bobSpeed * speedMul) * (bobAmount * amountMul);
        Vector3 shake = shakeMul > 0f ? Random.insideUnitSphere * (shakeIntensity * shakeMul) : Vector3.zero;
        cinematicCamera.transform.localPosition =
            initialCameraLocalPos + new Vector3(shake.x, bob + shake.y, shake.z);
    }

    private void WarpPlayer(Transform playerTransform)
    {
        if (playerWarpAnchor == null || playerTransform == null)
            return;

        // An enabled CharacterController can override a direct position write, so it is turned off
        // around the warp.
        CharacterController controller = playerTransform.GetComponent<CharacterController>();
        if (controller != null)
            controller.enabled = false;

        playerTransform.position = playerWarpAnchor.position;
        playerTransform.rotation = playerWarpAnchor.rotation;

        if (controller != null)
            controller.enabled = true;

        // Realigns mouse look with the new rotation from the anchor.
        SyncMouseLook();
    }

    private void SwitchToCinematicCamera()
    {
        // cinematicCamera must be non-null here; SwitchToCinematicIfNeeded checks it.
        if (playerCamera == null)
            playerCamera = Camera.main;

        if (playerCamera != null)
        {
            // Saved so RestorePlayerCamera puts back the camera's earlier enabled state instead of
            // forcing it on.
            savedPlayerCameraEnabled = playerCamera.enabled;
            playerCamera.enabled = false;
        }

        cinematicCamera.SetActive(true);
        Camera cineCam = cinematicCamera.GetComponent<Camera>();
        if (cineCam != null)
            cineCam.enabled = true;
    }

    private void RestorePlayerCamera()
    {
        if (cinematicCamera != null && cinematicCamera.activeSelf)
            cinematicCamera.SetActive(false);

        if (playerCamera != null)
            playerCamera.enabled = savedPlayerCameraEnabled;
    }

    private void ResolvePlayer(Transform playerTransform)
    {
        // Lookup order: the entering transform, then a scene-wide search. Movement, look and
        // camera come from playerState where possible, with Camera.main as the last fallback.
        if (playerState == null && playerTransform != null)
            playerState = playerTransform.GetComponent<PlayerStateController>();

        if (playerState == null)
            playerState = FindObjectOfType<PlayerStateController>();

        if (playerState != null && mouseLook == null)
            mouseLook = playerState.GetComponent<MouseLook>();

        if (playerMovement == null && playerState != null)
            playerMovement = playerState.GetComponent<PlayerMovement>();

        if (playerMovement == null && playerTransform != null)
            playerMovement = playerTransform.GetComponent<PlayerMovement>();

        if (playerCamera == null && playerState != null)
            playerCamera = playerState.GetComponentInChildren<Camera>();

        if (playerCamera == null)
            playerCamera = Camera.main;
    }

    /// <summary>
    /// チュートリアル隠れ穴用: 移動・視点だけ止める（入力説明・プロンプトは出し続けられる）
    /// </summary>
    private void LockPlayerSoft()
    {
        if (controlLocked)
            return;
        if (playerState == null)
            return;

        PlayerMovement movement = playerState.GetComponent<PlayerMovement>();
        if (playerMovement == null)
            playerMovement = movement;

        HeadBob headBob = playerState.GetComponentInChildren<HeadBob>(true);
        if (mouseLook == null)
            mouseLook = playerState.GetComponent<MouseLook>();

        // A missing component counts as enabled, so the restore step passes true for it.
        savedMoveEnabled = movement == null || movement.enabled;
        savedLookEnabled = mouseLook == null || mouseLook.enabled;
        savedHeadBobEnabled = headBob == null || headBob.enabled;
        savedCrouching = playerMovement != null && playerMovement.IsCrouching;

        // The lock goes through playerState, and RestorePlayerControl reverses it through the same
        // setters.
        playerState.SetCanMove(false);
        playerState.SetCanLook(false);
        playerState.SetCanHeadBob(false);

        controlLocked = true;
    }

    private void RestorePlayerControl()
    {
        if (!controlLocked)
            return;

        // Look is resynced before the flags are restored, so it resumes from the current
        // orientation.
        SyncMouseLook();
        if (playerState != null)
        {
            playerState.SetCanMove(savedMoveEnabled);
            playerState.SetCanLook(savedLookEnabled);
            playerState.SetCanHeadBob(savedHeadBobEnabled);
        }

        controlLocked = false;
    }

    private void RestoreCrouchBeforeFadeIn()
    {
        // Resolves movement lazily, because LockPlayerSoft may not have run.
        if (playerMovement == null && playerState != null)
            playerMovement = playerState.GetComponent<PlayerMovement>();

        if (playerMovement != null)
            playerMovement.ForceCrouchInstant();
    }

    private void SyncMouseLook()
    {
        if (mouseLook != null)
            mouseLook.ResetLookInstant();
    }

    /// <summary>
    /// 入口の引き戸穴に合わせてトリガーを置く（リグ再生成後もずれないよう Awake で自動調整）
    /// </summary>
    private void FitZone1HideTriggerToCurrentEntrance()
    {
        // Only Zone1 triggers are refitted; other instances keep their authored box.
        if (!zone1HideMode)
            return;

        BoxCollider box = GetComponent<BoxCollider>();
        if (box == null)
            return;

        // Expects this trigger to be a child of the cage, with the cage's parent holding
        // Floor_HideHole.
        Transform cage = transform.parent;
        if (cage == null)
            return;

        Transform config = cage.parent;
        Transform hideRoom = cage.Find("HideRoom");
        Transform floor = hideRoom != null ? hideRoom.Find("HideRoom_Floor") : null;
        Transform portalFloor = config != null ? config.Find("Floor_HideHole") : null;

        if (floor == null && portalFloor == null)
            return;

        // Uses whichever floor exists and merges both when both are present.
        Bounds worldBounds = GetWorldBounds(floor != null ? floor : portalFloor);
        if (floor != null && portalFloor != null)
            worldBounds.Encapsulate(GetWorldBounds(portalFloor));

        // Converts the corners into cage space, then takes the min and max of each axis in case
        // the cage is rotated or mirrored.
        Vector3 minL = cage.InverseTransformPoint(worldBounds.min);
        Vector3 maxL = cage.InverseTransformPoint(worldBounds.max);

        float wallX = Mathf.Max(minL.x, maxL.x);
        float floorTopY = Mathf.Max(minL.y, maxL.y);
        float zMin = Mathf.Min(minL.z, maxL.z);
        float zMax = Mathf.Max(minL.z, maxL.z);

        // For example, a floor spanning z from -1 to 0.5 gives a depth of 1.5 + 0.35 = 1.85, while
        // a 0.8 span gives 1.15, which is raised to 1.35.
        float depth = zMax - zMin + 0.35f;
        if (depth < 1.35f)
            depth = 1.35f;

        // The centre sits 0.75 inside the larger-X edge and 1.0 above the floor top, so the
        // 2.2-tall box starts 0.1 below the floor.
        float localX = wallX - 0.75f;
        float localY = floorTopY + 1.1f - 0.1f;
        float localZ = (zMin + zMax) * 0.5f;

        transform.localPosition = new Vector3(localX, localY, localZ);
        transform.localRotation = Quaternion.identity;
        transform.localScale = Vector3.one;

        box.enabled = true;
        box.isTrigger = true;
        box.center = Vector3.zero;
        box.size = new Vector3(1.2f, 2.2f, depth);

        // Pushes the new transform to physics straight away, so the trigger is in place before the
        // next physics step.
        Physics.SyncTransforms();

        Debug.Log("[HideCinematic] Trigger fitted to entrance localPos=" + transform.localPosition + " size=" + box.size, this);
    }

    private static Bounds GetWorldBounds(Transform t)
    {
        // Tries the collider first, then the renderer, then a unit box at the transform's
        // position.
        Collider col = t.GetComponent<Collider>();
        if (col != null)
            return col.bounds;
        Renderer ren = t.GetComponent<Renderer>();
        if (ren != null)
            return ren.bounds;
        return new Bounds(t.position, Vector3.one);
    }

    private void ResolveHideReturnBlocker()
    {
        if (hideReturnBlocker != null)
            return;

        Transform cage = transform.parent;
        if (cage == null)
            return;

        // Falls back to scanning direct children for an exact name match.
        Transform blocker = cage.Find("HideReturnBlocker");
        if (blocker == null)
        {
            for (int i = 0; i < cage.childCount; i++)
            {
                Transform c = cage.GetChild(i);
                if (c != null && c.name == "HideReturnBlocker")
                {
                    blocker = c;
                    break;
                }
            }
        }

        if (blocker != null)
            hideReturnBlocker = blocker.GetComponent<Collider>();
    }

    private void SetHideReturnBlockerEnabled(bool on)
    {
        // Resolved again here in case the blocker was not found in Awake.
        if (hideReturnBlocker == null)
            ResolveHideReturnBlocker();
        if (hideReturnBlocker != null)
            hideReturnBlocker.enabled = on;
    }

    private IEnumerator FadeRoutine(float startAlpha, float endAlpha, float duration)
    {
        if (fadeImage == null)
            yield break;

        float time = 0f;
        Color c = fadeImage.color;
        // The colour's RGB is kept and only alpha changes. For example, 0→1 over 0.45 s at 0.15 s
        // per frame gives alpha 0.33, then 0.67, then 1.
        while (time < duration)
        {
            time += Time.deltaTime;
            c.a = Mathf.Lerp(startAlpha, endAlpha, time / duration);
            fadeImage.color = c;
            yield return null;
        }
        // Writes the exact end value, which also covers a duration of 0 or less, where the loop
        // never runs.
        c.a = endAlpha;
        fadeImage.color = c;
    }
}
