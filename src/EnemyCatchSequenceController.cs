/*
 * Runs a capture cutscene as one coroutine started by StartCatchSequence. It fades out, freezes
 * and hides the chase enemies, moves the cinematic models to a catch anchor, plays the loop
 * Timeline, and then polls the capture gauge each frame until the QTE ends. A full fail gauge
 * plays the fail Timeline, spreads totalDamageOnFail over timed OnFailHit calls and goes back to
 * waiting. The coroutine and the public entry points share the running, waitingForQte, qteFinished
 * and qteResultSuccess flags. A finally block stops the Timelines and, only while the player has
 * HP left, restores the camera, the models and the chase.
 */
using System.Collections;
using Cinemachine;
using UnityEngine;
using UnityEngine.Playables;

/// <summary>
/// 追跡AIから呼ばれる「捕まった→QTE→成功/失敗→復帰」のオーケストレーター。
/// - 捕獲時に追跡停止
/// - 捕獲演出カメラへ切替
/// - PlayerCaptureGaugeのQTE抵抗ゲージを進めて自動脱出
/// - 脱出成功で追跡再開
/// - 失敗で少しもがいて戻る（必要なら）
/// </summary>
public class EnemyCatchSequenceController : MonoBehaviour
{
    [Header("必要な参照")]
    [SerializeField] private PlayerStateController playerState;
    /// <summary>
    /// The wait loop polls IsFailFull and IsResistanceFull on this gauge. Awake searches the scene
    /// for it when it is left unassigned.
    /// </summary>
    [SerializeField] private PlayerCaptureGauge captureGauge;

    [SerializeField] private PlayerHealth playerHealth; // ★PlayerHealthを参照
    [SerializeField] private CameraViewToggle viewToggle; // カメラ管理クラス
    /// <summary>
    /// Both enemy references get the same freeze, anchor snap and later warp-and-resume steps, and
    /// either may be left empty.
    /// </summary>
    [SerializeField] private EnemyEventChase enemyChase;       // 「いつもの追跡敵」
    [SerializeField] private EnemyEventChase enemyEventChase;   // 「イベント専用敵」
    [SerializeField] private SimpleScreenFade fadeController; // フェード演出
    [SerializeField] private QteCameraSwitcher cameraSwitcher; // 拡大表示制御

    // TransitionToGameOver参照をキャッシュ（Assign漏れに強くする）
    private TransitionToGameOver transitionCached;

    [Header("Timeline 設定")]
    [SerializeField] private PlayableDirector loopDirector; // ループ演出
    [SerializeField] private PlayableDirector failDirector; // 失敗演出

    [Header("カメラ設定")]
    [SerializeField] private CinemachineVirtualCamera fpsCamera; // 復帰用FPSカメラ

    [Header("演出用モデル設定")]
    [SerializeField] private Transform qteStageRoot;         // ★生成/複製した敵モデル（配下に手も身体も入っている想定）
    [SerializeField] private GameObject[] cinematicModels;   // 常設のまま切り替えるなら使う（未使用でも可）
    [SerializeField] private Transform cinematicEnemyRoot;   // 移動させたい敵ルート（旧方式）
    [SerializeField] private Transform cinematicPlayerRoot;  // 移動させたいプレイヤールート（旧方式）

    [Tooltip("このQTE中に表示してはいけない、ほかのQTE用キャラを登録します。")]
    [InspectorName("このQTE中は非表示にするモデル")]
    [SerializeField] private GameObject[] cinematicModelsToHide;

    [Header("Tutorial UI")]
    [Tooltip("QTE中に表示する操作説明UI（例：「Space連打で抵抗」）")]
    [SerializeField] private GameObject qteTutorialUI;

    /// <summary>
    /// When true, the wait loop finishes the QTE as a success on its first pass that has a nonzero
    /// time scale.
    /// </summary>
    [SerializeField] private bool debugForceSuccess = false;

    // ★ 失敗割合ダメージ管理
    [Header("Fail Damage Control")]
    [Tooltip("Fail演出全体で与える「合計」ダメージ量")]
    [SerializeField] private int totalDamageOnFail = 100;

    /// <summary>
    /// Serves both as the divisor that splits the fail damage and as the number of evenly spaced
    /// hits fired over the fail Timeline. The coroutine treats values below 1 as 1.
    /// </summary>
    [Tooltip("Timelineに配置したSignal（画鋲）の個数（目安）")]
    [SerializeField] private int signalHitCount = 3;

    /// <summary>
    /// Set to totalDamageOnFail only when the fail gauge fills. OnFailHit ignores calls while it is
    /// zero or less, so hits outside a fail sequence deal no damage.
    /// </summary>
    private int remainingFailDamage;       // 残りダメージ枠
    private int currentFailHitIndex = 0;   // ★現在Failシーケンス何発目か

    /// <summary>
    /// Blocks re-entry into StartCatchSequence until the finally block clears it.
    /// </summary>
    private bool running;
    /// <summary>
    /// Gates OnQteSuccess. The two flags below are written only through FinishQte and by the reset
    /// just before the wait loop.
    /// </summary>
    private bool waitingForQte;
    private bool qteFinished;
    private bool qteResultSuccess;

    /// <summary>
    /// Blend time in seconds that the CinemachineBrain default blend uses for one frame when
    /// returning to the FPS camera.
    /// </summary>
    [SerializeField] private float returnBlendDuration = 0.2f;

    public bool IsRunning => running;
    public bool IsWaitingForQte => waitingForQte;

    // ★ 失敗時の喰らいアニメ連打を抑える（CDだけ）
    private float lastDamageAnimTime = -1f;
    /// <summary>
    /// Minimum unscaled seconds between two damage animations. Hits that land closer together still
    /// deal damage but skip the animation.
    /// </summary>
    private const float DAMAGE_ANIM_COOLDOWN = 0.15f; // 連打防止用

    /// <summary>
    /// QTEで定位置スライダーに当たった一発ごとに呼ばれる。
    /// </summary>
    public void OnQteSuccess()
    {
        // Calls outside the wait window are dropped, so an input can't finish a QTE that isn't
        // active.
        if (!waitingForQte) { return; }
        FinishQte(success: true);
    }

    private void Awake()
    {
        // 先にキャッシュ（Startより前に取っておく）
        transitionCached = FindObjectOfType<TransitionToGameOver>(true);

        // Only these three references fall back to a scene search. The enemies, directors and
        // cameras must come from the Inspector.
        if (playerHealth == null) playerHealth = FindObjectOfType<PlayerHealth>();
        if (playerState == null) playerState = FindObjectOfType<PlayerStateController>();
        if (captureGauge == null) captureGauge = FindObjectOfType<PlayerCaptureGauge>();

        // シーン開始時に必ず非表示
        if (qteTutorialUI != null) qteTutorialUI.SetActive(false);
    }
    /// <summary>
    /// Hands off to the game-over transition only once HP is zero. If the cached lookup found
    /// nothing, it searches again, including inactive objects. It can run on every frame of the
    /// struggle wait, so SetGameOverState may be called several times.
    /// </summary>
    private void NotifyGameOverReadyIfDead()
    {
        if (playerHealth == null) return;
        if (playerHealth.CurrentHP > 0) return;

        if (transitionCached == null)
            transitionCached = FindObjectOfType<TransitionToGameOver>(true);

        if (transitionCached != null)
            transitionCached.SetGameOverState();
    }
    /// <summary>
    /// Failシグナル（画鋲）一発ごとに呼ばれる
    /// </summary>
    public void OnFailHit()
    {
        if (!playerHealth) return;

        // まだダメージを与えるべき状態でない場合（成功演出中など）は無視
        if (remainingFailDamage <= 0) return;

        // この一発で与える割合計算
        int hitsLeft = Mathf.Max(1, signalHitCount - currentFailHitIndex);
        // Splits the remaining damage over the remaining hits, rounding up. Example with 100 and
        // 3: ceil(100/3)=34 leaves 66, then 66/2=33 leaves 33, then 33/1=33 leaves 0. Once the
        // index passes signalHitCount, hitsLeft is clamped to 1 and the next hit takes everything
        // left.
        int damage = Mathf.CeilToInt((float)remainingFailDamage / hitsLeft);

        // 残量オーバーを防ぐ
        damage = Mathf.Min(damage, remainingFailDamage);

        // HP減少
        playerHealth.ApplyDamage(damage);

        // 残量更新
        remainingFailDamage -= damage;
        // Advancing the index is what shrinks hitsLeft on the next call. It goes back to 0 only
        // when a new fail sequence starts.
        currentFailHitIndex++;

        // ★HPが0なら、アニメ(EnterCaptured_Damage)を呼ばずにゲームオーバー準備へ
        // ※「デバッグで叩いて0にした時」もここに来る
        if (playerHealth.CurrentHP <= 0)
        {
            NotifyGameOverReadyIfDead();

            // ここで return すると、この一発だけアニメしない
            return;
        }

        // 生存時だけ喰らいアニメ（連打防止は残す）
        if (playerState && (Time.unscaledTime - lastDamageAnimTime >= DAMAGE_ANIM_COOLDOWN))
        {
            // Unscaled time keeps the cooldown running while Time.timeScale is zero.
            playerState.EnterCaptured_Damage();
            lastDamageAnimTime = Time.unscaledTime;
        }
    }

    /// <summary>
    /// Hides the cinematic models and stops both directors so neither Timeline runs at scene load.
    /// Their GameObjects are left active so later Play calls can start them.
    /// </summary>
    private void Start()
    {
        // 起動時は演出用モデルを非表示に
        HideOtherCinematicModels();
        ToggleCinematicModels(false);

        // Timelineの状態リセット（開始時停止）
        if (loopDirector)
        {
            loopDirector.Stop();
            loopDirector.gameObject.SetActive(true);
        }
        if (failDirector)
        {
            failDirector.Stop();
            failDirector.gameObject.SetActive(true);
        }
    }

    public void StartCatchSequence()
    {
        if (running) { return; }
        running = true;
        // Reached only when no sequence is running. StopAllCoroutines also ends any fade or
        // blend-override coroutine this component started earlier.
        StopAllCoroutines();
        StartCoroutine(TimelineFlow());
    }

    private IEnumerator TimelineFlow()
    {
        Debug.Log("=== 捕獲シーケンス開始 ===");

        // All restoration sits in the finally block, so it runs after success, after the death
        // path, and when an exception leaves the try.
        try
        {
            // 1) フェードアウト
            if (fadeController)
            {
                // The fade-out is awaited so the freeze and model swap below happen behind a dark
                // screen.
                yield return StartCoroutine(fadeController.FadeOut(0.2f));
            }

            // Setting every virtual camera to priority zero, inactive ones included, removes
            // whichever camera was winning before the cinematic.
            ResetAllVCams();

            // 敵を封印＆位置固定
            if (enemyChase)
            {
                enemyChase.FreezeCompletely();
                enemyChase.SetBodyVisible(false);
                SnapCinematicsToAnchor(enemyChase.CatchAnchor);
            }
            if (enemyEventChase)
            {
                enemyEventChase.FreezeCompletely();
                enemyEventChase.SetBodyVisible(false);
                // When both enemies are assigned, this second snap overrides the first, so the
                // event enemy's anchor decides where the cinematic rig stands.
                SnapCinematicsToAnchor(enemyEventChase.CatchAnchor);
            }

            HideOtherCinematicModels();
            ToggleCinematicModels(true);

            // Playerルート状態：暗転の面が見えている間に付け替えておく
            if (playerState) playerState.EnterCaptured_Cinematic();

            // Half a second of real time keeps the screen dark while the player state switches,
            // unaffected by timeScale.
            yield return new WaitForSecondsRealtime(0.5f);

            // ループ演出開始
            if (loopDirector)
            {
                loopDirector.time = 0;
                loopDirector.Play();
            }

            // カメラ/UI復帰
            if (fadeController)
            {
                // Not awaited, so the fade-in runs alongside the QTE setup below.
                StartCoroutine(fadeController.FadeIn(0.5f));
            }
            if (cameraSwitcher) cameraSwitcher.EnterQTE();

            if (captureGauge)
            {
                // Turns capture on and empties the fail gauge before waiting, so a gauge left full
                // from an earlier capture can't fail the QTE on the first frame.
                captureGauge.SetCaptured(true);
                captureGauge.ResetFailGauge();
            }
            if (viewToggle != null) viewToggle.SetAvailable(true);

            // プレイヤーをQTE成功待ち状態に付け替える
            if (playerState) playerState.EnterCaptured_QTE();

            // ★演出の一番最後に、チュートリアルUIを表示！
            waitingForQte = true;
            // Clearing the result flags here lets FinishQte record a new outcome, because it
            // ignores calls once qteFinished is set.
            qteFinished = false;
            qteResultSuccess = false;
            if (qteTutorialUI != null)
            {
                qteTutorialUI.SetActive(true);
            }

            // QTE成功待ちループ
            while (!qteFinished)
            {
                // The zero-HP check comes before the gauge checks, so a dead player takes the
                // struggle path.
                if (playerHealth != null && playerHealth.CurrentHP <= 0)
                {
                    NotifyGameOverReadyIfDead();

                    // --- HP切れに到達した ---
                    // ※ループ演出の途中なら継続（やり直し演出が見えるように）
                    if (loopDirector && loopDirector.state != PlayState.Playing)
                    {
                        loopDirector.Play();
                    }

                    if (playerState) playerState.EnterCaptured_QTE();

                    if (captureGauge) captureGauge.ResetFailGauge();

                    // ★失敗ダメージ表示に「少しもがく間」を入れる（3秒）
                    float struggleTime = 3f;

                    // もがき中：ダメージ表示にしない / failDirector再生しない
                    while (struggleTime > 0f)
                    {
                        // Counts down in unscaled time, so the 3-second struggle also passes while
                        // the game is paused.
                        struggleTime -= Time.unscaledDeltaTime;

                        // もがき中でもHP0を検知したら即ゲームオーバー準備
                        NotifyGameOverReadyIfDead();

                        yield return null;
                    }

                    // もがき終了：失敗演出開始
                    waitingForQte = false;
                    // From here until the loop restarts, OnQteSuccess calls are ignored.
                    if (loopDirector) loopDirector.Stop();

                    if (failDirector)
                    {
                        failDirector.time = 0;
                        failDirector.Play();
                        // Waits out the whole fail Timeline in real time. This path fires no
                        // OnFailHit calls, and the damage budget is not refilled here.
                        yield return new WaitForSecondsRealtime((float)failDirector.duration);
                        failDirector.Stop();
                    }
                    else
                    {
                        // Timeline未設定なら最低限1発
                        OnFailHit();
                        yield return new WaitForSecondsRealtime(1f);
                    }

                    // Returns to the top of the wait loop, where the HP check runs again.
                    continue;
                }
                // 成否判定
                if (captureGauge)
                {
                    // 失敗ゲージMAXなら失敗演出
                    if (captureGauge.IsFailFull)
                    {
                        waitingForQte = false;
                        if (loopDirector) loopDirector.Stop();
                        // ダメージ枠をセット
                        remainingFailDamage = totalDamageOnFail;
                        // The damage budget and hit index are reset together so OnFailHit starts
                        // splitting from the full total.
                        currentFailHitIndex = 0;

                        // 失敗Timeline + signals
                        if (failDirector)
                        {
                            failDirector.time = 0;
                            failDirector.Play();

                            // Timelineを signalHitCount 回に分割して叩く
                            int hits = Mathf.Max(1, signalHitCount);
                            // Example: a 3-second Timeline with signalHitCount 3 gives 1-second
                            // intervals. Hits land at 1, 2 and 3 seconds, the last at the
                            // Timeline's end.
                            float hitInterval = (float)failDirector.duration / hits;

                            for (int i = 0; i < hits; i++)
                            {
                                // Timelineの均等位置まで待つ
                                yield return new WaitForSecondsRealtime(hitInterval);

                                // 画鋲が鳴る → ダメージ処理
                                OnFailHit();
                            }

                            failDirector.Stop();
                        }
                        else
                        {
                            // Timeline未設定なら最低1発
                            OnFailHit();
                            yield return new WaitForSecondsRealtime(1f);
                        }

                        // 表示と罰則
                        captureGauge.ResetFailGauge();
                        // The fail gauge must be emptied before looping back, or IsFailFull would
                        // send the next frame straight into this branch again.
                        captureGauge.PenalizeResistance(0.2f);

                        // ループ再開
                        if (loopDirector)
                        {
                            loopDirector.Play();
                        }

                        // プレイヤー状態復帰（QTE待ち）
                        if (playerState) playerState.EnterCaptured_QTE();

                        // QTE再開
                        waitingForQte = true;
                        // OnQteSuccess is accepted again and polling resumes.
                        continue;
                    }

                    // 抵抗ゲージMAXならQTE成功
                    if (captureGauge.IsResistanceFull)
                    {
                        // FinishQte only sets flags. The loop exits at its next condition check,
                        // after the yield below.
                        FinishQte(success: true);
                    }
                }

                // デバッグ：即成功
                if (debugForceSuccess && Time.timeScale > 0f)
                {
                    // The timeScale check keeps the debug success from firing while paused.
                    FinishQte(success: true);
                }

                yield return null;
            }

            //  演出が終わった（待機が終わった）瞬間に、チュートリアルUIを非表示！
            if (qteTutorialUI != null)
            {
                qteTutorialUI.SetActive(false);
            }

            // Cleared before the result branch so no more OnQteSuccess calls land while the
            // sequence winds down.
            waitingForQte = false;
            if (captureGauge) captureGauge.SetCaptured(false);

            if (qteResultSuccess)
            {
                // On success the resistance is consumed and the camera leaves the QTE view half a
                // second before the finally block restores the FPS camera.
                if (captureGauge) captureGauge.ConsumeResistance();
                if (cameraSwitcher) cameraSwitcher.ExitQTE();
                yield return new WaitForSecondsRealtime(0.5f);
            }
        }
        finally
        {
            // 後始末
            if (loopDirector) loopDirector.Stop();
            if (failDirector) failDirector.Stop();
            // Runs on every exit, including paths that never reached the success branch.
            if (cameraSwitcher) cameraSwitcher.ExitQTE();

            if (qteTutorialUI != null)
            {
                qteTutorialUI.SetActive(false);
            }

            // ★「死んでいない」時だけ正常復帰する
            // (playerHealthがnull または HPが1以上あるなら正常終了)
            bool isAlive = (playerHealth == null) || (playerHealth.CurrentHP > 0);

            // At zero HP none of this restoration runs. The cinematic models stay shown and both
            // enemies stay frozen and hidden.
            if (isAlive)
            {
                // --- 脱出成功・生存プレイヤー向けの復帰処理 ---

                ForceRestoreFPSCamera();
                // The models are hidden only after the FPS camera has been given top priority.
                ToggleCinematicModels(false);

                if (playerState)
                {
                    // States are cleared first. Then a MouseLook on the player or on its children
                    // is snapped to its reset view.
                    playerState.ForceExitAllStates();
                    var look = playerState.GetComponent<MouseLook>();
                    if (!look) look = playerState.GetComponentInChildren<MouseLook>();
                    if (look) look.ResetLookInstant();
                }

                if (viewToggle != null) viewToggle.SetAvailable(false);

                // アンカー計算（平常視点のモデルへ）
                Vector3 calculatedAnchor = playerState
                    ? (playerState.transform.position - playerState.transform.forward * 5f)
                    : this.transform.position;

                // 敵を復帰
                if (enemyChase)
                {
                    // Each enemy is shown, warped, unfrozen, has its cooldown reset and resumes
                    // the chase, in that order. Example: a player at the origin facing +Z puts the
                    // anchor at (0,0,-5). Without a player state, this component's position is
                    // used.
                    enemyChase.SetBodyVisible(true);
                    enemyChase.ForceWarp(calculatedAnchor);
                    enemyChase.UnfreezeOnly();
                    enemyChase.ResetCooldown();
                    enemyChase.ResumeChaseImmediate();
                }
                if (enemyEventChase)
                {
                    enemyEventChase.SetBodyVisible(true);
                    enemyEventChase.ForceWarp(calculatedAnchor);
                    enemyEventChase.UnfreezeOnly();
                    enemyEventChase.ResetCooldown();
                    enemyEventChase.ResumeChaseImmediate();
                }

                if (fadeController)
                {
                    StartCoroutine(fadeController.FadeIn(0.5f));
                }
            }

            // Cleared last on every path through finally, so a new sequence can start even after a
            // death.
            running = false;
        }
    }

    /// <summary>
    /// Moves the cinematic rig to the anchor using only its yaw, so anchor pitch or roll never
    /// tilts the models. qteStageRoot takes priority, and the two separate roots move only when it
    /// is unassigned.
    /// </summary>
    private void SnapCinematicsToAnchor(Transform targetAnchor)
    {
        if (!targetAnchor) return;

        Vector3 p = targetAnchor.position;
        Vector3 e = targetAnchor.eulerAngles;
        Quaternion yawOnly = Quaternion.Euler(0f, e.y, 0f);

        if (qteStageRoot)
        {
            qteStageRoot.SetPositionAndRotation(p, yawOnly);
        }
        else
        {
            if (cinematicEnemyRoot) cinematicEnemyRoot.SetPositionAndRotation(p, yawOnly);
            if (cinematicPlayerRoot) cinematicPlayerRoot.SetPositionAndRotation(p, yawOnly);
        }
    }

    /// <summary>
    /// Deactivates every listed model. Nothing in this component turns them back on.
    /// </summary>
    private void HideOtherCinematicModels()
    {
        if (cinematicModelsToHide == null) return;

        foreach (var m in cinematicModelsToHide)
        {
            if (m != null) m.SetActive(false);
        }
    }
    /// <summary>
    /// Shows or hides the permanent cinematic models, skipping null entries.
    /// </summary>
    private void ToggleCinematicModels(bool show)
    {
        if (cinematicModels == null) return;

        foreach (var m in cinematicModels)
        {
            if (m != null) m.SetActive(show);
        }
    }
    /// <summary>
    /// The first call wins. Once qteFinished is set, later calls leave the stored result unchanged.
    /// </summary>
    private void FinishQte(bool success)
    {
        if (qteFinished) { return; }
        qteResultSuccess = success;
        qteFinished = true;
    }

    private void ResetAllVCams()
    {
        var allVCams = FindObjectsOfType<CinemachineVirtualCameraBase>(true);
        foreach (var vcam in allVCams) vcam.Priority = 0;
    }

    private void ForceRestoreFPSCamera()
    {
        ResetAllVCams();
        // Priority 10 over the zeros just set makes this the highest-priority virtual camera.
        if (fpsCamera) fpsCamera.Priority = 10;

        var cam = Camera.main;
        if (cam)
        {
            var brain = cam.GetComponent<CinemachineBrain>();
            if (brain) StartCoroutine(TemporaryBlendOverride(brain, returnBlendDuration));
        }
    }

    /// <summary>
    /// Shortens the brain's default blend for exactly one frame, so a blend that starts during that
    /// frame uses tempDuration. Then it restores the previous value.
    /// </summary>
    private IEnumerator TemporaryBlendOverride(CinemachineBrain brain, float tempDuration)
    {
        float originalTime = brain.m_DefaultBlend.m_Time;
        brain.m_DefaultBlend.m_Time = tempDuration;
        yield return null;
        brain.m_DefaultBlend.m_Time = originalTime;
    }

    /// <summary>
    /// Keeps the tutorial UI from staying visible if this component is disabled mid-sequence.
    /// </summary>
    private void OnDisable()
    {
        if (qteTutorialUI != null) qteTutorialUI.SetActive(false);
    }
}
