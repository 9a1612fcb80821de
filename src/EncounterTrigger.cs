/*
 * Stages a scripted encounter when the player enters. The can is kicked, a visual retreat block
 * drops, and the real blocker is enabled after a short delay. Movement and look are then frozen
 * while the camera bobs, and an enemy voice and footsteps play. Control is then restored and the
 * enemy's forced chase starts. Awake fills in missing player references through a scene search and
 * hides both blockers so they only appear during the sequence. The triggered flag blocks re-entry
 * while the coroutine runs. Afterwards, oneShot disables the trigger; otherwise it rearms.
 */
using System.Collections;
using UnityEngine;

[RequireComponent(typeof(Collider))]
public class EncounterTrigger : MonoBehaviour
{
    [Header("Enemy")]
    [SerializeField] private EnemyEventChase targetEnemy;

    [Header("Player Lock")]
    [SerializeField] private PlayerMovement playerMovement;
    [SerializeField] private MouseLook mouseLook;
    [Tooltip("上下揺れさせる対象。未設定なら mouseLook の transform を使う")]
    [SerializeField] private Transform panicCameraTarget;

    [Header("Can Kick")]
    [SerializeField] private Rigidbody canRigidbody;

    [Header("Panic Breathing")]
    [SerializeField] private float breatheSpeed = 12f;
    [SerializeField] private float breatheAmount = 0.03f;

    [SerializeField] private Vector3 kickDirection = new Vector3(0f, 0.2f, 1f);
    [SerializeField] private float kickForce = 3.5f;
    [SerializeField] private float kickTorque = 2.5f;

    [Header("Retreat Block (退路封鎖)")]
    [Tooltip("見た目用。瓦礫や板など。無ければ空でOK")]
    [SerializeField] private GameObject fallingBlockVisual;

    [Tooltip("本当の壁。Rigidbodyなし・Colliderあり推奨。最初はOFFにしておく")]
    [SerializeField] private GameObject retreatBlocker;

    [Tooltip("見た目を出してから本当の壁を有効化するまでの待ち時間")]
    [SerializeField] private float blockerEnableDelay = 0.15f;

    [Tooltip("背後封鎖の音。blockSoundSource が無ければ retreatBlocker の位置から鳴らす")]
    [SerializeField] private AudioClip blockSound;
    [Tooltip("背後封鎖の音を鳴らす位置用AudioSource。背後側に置くのがおすすめ")]
    [SerializeField] private AudioSource blockSoundSource;

    [Tooltip("缶を蹴ってから敵の声が鳴るまでの間")]
    [SerializeField] private float delayBeforeVoice = 1.3f;

    [Header("Enemy Voice & Approach")]
    [Tooltip("敵の声と足音を鳴らすAudioSource。暗闇の奥の専用オブジェクト推奨")]
    [SerializeField] private AudioSource enemyVoiceSource;
    [SerializeField] private AudioClip enemyVoiceClip;
    [SerializeField] private AudioClip footstepClip;
    [SerializeField] private int footstepCount = 4;
    [SerializeField] private float footstepInterval = 0.4f;
    [Tooltip("足音が終わってから追跡開始までの余韻")]
    [SerializeField] private float delayBeforeChase = 0.35f;

    [Header("Options")]
    [SerializeField] private bool oneShot = true;

    private bool triggered;
    private Collider triggerCol;

    private void Awake()
    {
        triggerCol = GetComponent<Collider>();
        if (triggerCol != null)
        {
            triggerCol.isTrigger = true;
        }

        if (playerMovement == null)
        {
            // If the references are left empty in the inspector, the first matching components in
            // the scene are used.
            playerMovement = FindObjectOfType<PlayerMovement>();
        }

        if (mouseLook == null)
        {
            mouseLook = FindObjectOfType<MouseLook>();
        }

        if (panicCameraTarget == null && mouseLook != null)
        {
            // The camera target defaults to the look object's transform, so the breathing bob
            // moves that transform.
            panicCameraTarget = mouseLook.transform;
        }

        // 本当の壁は最初は無効にしておく
        if (retreatBlocker != null)
        {
            // Forced off even if it was left enabled in the scene, so the retreat stays open until
            // the sequence runs.
            retreatBlocker.SetActive(false);
        }

        if (fallingBlockVisual != null)
        {
            fallingBlockVisual.SetActive(false);
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        if (triggered) return;
        if (!other.CompareTag("Player")) return;

        triggered = true;
        StartCoroutine(Sequence());
    }

    private IEnumerator Sequence()
    {
        // 1) 缶を蹴る
        if (canRigidbody != null)
        {
            // The body is made non-kinematic because a kinematic Rigidbody does not respond to
            // AddForce or AddTorque.
            canRigidbody.isKinematic = false;

            // kickDirection is local to the trigger and is normalized so that kickForce alone sets
            // the impulse size; the default (0, 0.2, 1) pushes mostly along the trigger's forward
            // axis with a slight lift.
            Vector3 worldKickDir = transform.TransformDirection(kickDirection.normalized);
            canRigidbody.AddForce(worldKickDir * kickForce, ForceMode.Impulse);
            // A random vector inside the unit sphere scaled by kickTorque gives a spin in a random
            // direction of up to that strength.
            canRigidbody.AddTorque(Random.insideUnitSphere * kickTorque, ForceMode.Impulse);
        }

        // 2) 背後封鎖の見た目を出す
        if (fallingBlockVisual != null)
        {
            fallingBlockVisual.SetActive(true);
        }

        // 2-1) 壁落下音を鳴らす
        if (blockSound != null)
        {
            // The sound source is chosen in priority order: the dedicated source, then the
            // blocker's position, then the visual's position; with none of these, no sound plays.
            if (blockSoundSource != null)
            {
                blockSoundSource.PlayOneShot(blockSound);
            }
            else if (retreatBlocker != null)
            {
                AudioSource.PlayClipAtPoint(blockSound, retreatBlocker.transform.position);
            }
            else if (fallingBlockVisual != null)
            {
                AudioSource.PlayClipAtPoint(blockSound, fallingBlockVisual.transform.position);
            }
        }

        // 3) 少しだけ待ってから本当の壁を有効化
        if (blockerEnableDelay > 0f)
        {
            // The visual appears first and the solid wall only after this delay.
            yield return new WaitForSeconds(blockerEnableDelay);
        }

        if (retreatBlocker != null)
        {
            retreatBlocker.SetActive(true);
        }

        // 4) 自由行動停止
        bool prevMoveEnabled = playerMovement != null && playerMovement.enabled;
        bool prevLookEnabled = mouseLook != null && mouseLook.enabled;

        if (playerMovement != null) playerMovement.enabled = false;
        if (mouseLook != null) mouseLook.enabled = false;

        // 5) 軽いパニック呼吸を開始
        Coroutine panicCoro = null;
        // Stays zero when there is no camera target; it is only read when the breathing coroutine
        // was started.
        Vector3 originalLocalPos = Vector3.zero;

        if (panicCameraTarget != null)
        {
            originalLocalPos = panicCameraTarget.localPosition;
            panicCoro = StartCoroutine(PanicBreathingRoutine(panicCameraTarget, originalLocalPos));
        }

        // 6) 蹴った直後の短い間
        if (delayBeforeVoice > 0f)
        {
            yield return new WaitForSeconds(delayBeforeVoice);
        }

        // 7) 敵の声を1回再生（背後＝封鎖壁の向こう）
        if (enemyVoiceSource != null && enemyVoiceClip != null)
        {
            enemyVoiceSource.PlayOneShot(enemyVoiceClip);
            // Waiting for the full clip length makes the footsteps start after the voice finishes.
            yield return new WaitForSeconds(enemyVoiceClip.length);
        }

        // 8) 足音を何回か
        if (enemyVoiceSource != null && footstepClip != null)
        {
            float originalPitch = enemyVoiceSource.pitch;

            for (int i = 0; i < footstepCount; i++)
            {
                // Each step varies the pitch by up to 6%, so a base pitch of 1 gives 0.94 to 1.06;
                // the base pitch is restored after the loop.
                enemyVoiceSource.pitch = originalPitch * Random.Range(0.94f, 1.06f);
                enemyVoiceSource.PlayOneShot(footstepClip);
                // With the defaults, the footsteps take 4 × 0.4s = 1.6s.
                yield return new WaitForSeconds(footstepInterval);
            }

            enemyVoiceSource.pitch = originalPitch;
        }

        // 9) 少し余韻を置いてから追跡開始
        if (delayBeforeChase > 0f)
        {
            yield return new WaitForSeconds(delayBeforeChase);
        }

        // 10) パニック終了 → 操作再開
        if (panicCoro != null)
        {
            // The breathing coroutine is stopped before the position is reset; otherwise it would
            // overwrite the reset on its next frame.
            StopCoroutine(panicCoro);

            if (panicCameraTarget != null)
            {
                panicCameraTarget.localPosition = originalLocalPos;
            }
        }

        if (playerMovement != null) playerMovement.enabled = prevMoveEnabled;
        if (mouseLook != null) mouseLook.enabled = prevLookEnabled;

        // 11) 追跡開始
        if (targetEnemy != null)
        {
            // The chase starts only after control has been returned to the player.
            targetEnemy.StartForcedChase();
        }

        if (oneShot)
        {
            if (triggerCol != null)
            {
                triggerCol.enabled = false;
            }

            // triggered stays true, so any further entry returns early.
            enabled = false;
        }
        else
        {
            // Armed again for the next entry.
            triggered = false;
        }
    }

    private IEnumerator PanicBreathingRoutine(Transform target, Vector3 baseLocalPos)
    {
        while (true)
        {
            // The offset swings by ±breatheAmount; with speed 12 the period is 2π/12, about 0.52s.
            float offsetY = Mathf.Sin(Time.time * breatheSpeed) * breatheAmount;

            Vector3 modifiedPos = baseLocalPos;
            modifiedPos.y += offsetY;

            // The position is always computed from the captured base rather than added to the
            // current one, so the bob never drifts.
            target.localPosition = modifiedPos;

            yield return null;
        }
    }
}
