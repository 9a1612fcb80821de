/*
 * An obstacle in the chase that becomes a blocker (collider plus a carving NavMeshObstacle) once
 * armed and breaks after the chase enemy touches its enemy trigger. Trigger colliders forward
 * contacts through Zone3ChaseTriggerProxy components to HandleTrigger, which keeps only the player
 * or the controller's enemy. On a valid enemy contact, BreakSequence asks the ramp controller to
 * pause the chase for enemyDelaySeconds. It then removes the blocker, swaps object sets and ends
 * the delay. The state moves from armed (playerPassed, blockArmed) to breakStarted to broken, and
 * contact with an unarmed obstacle is ignored.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.AI;

/// <summary>
/// Zone3 チェイスの障害物。
/// 既定はプレイヤー通過で自動起動し、block を有効化。
/// 手動トリガが必要なときは activateMode を Manual に切り替え、
/// 対話アクションなどから ActivateBlockFromInteract() を呼ぶ。敵接触は常に自動。
/// </summary>
public class Zone3ChaseObstacle : MonoBehaviour
{
    /// <summary>
    /// Manual only suppresses NotifyPlayerPassed. ActivateBlockFromInteract and ActivateBlock arm
    /// the obstacle in either mode.
    /// </summary>
    public enum ActivateMode
    {
        AutoOnPlayerPass,
        Manual
    }

    [Header("Chase")]
    [SerializeField] private Zone3ChaseRampController chaseController;

    [Header("Block")]
    [SerializeField] private Collider blockerCollider;
    [SerializeField] private NavMeshObstacle navMeshObstacle;
    [SerializeField] private Collider playerPassTrigger;
    [SerializeField] private Collider enemyTrigger;

    [Header("Presentation (Optional)")]
    [SerializeField] private Animator animator;
    [SerializeField] private AudioSource audioSource;
    [SerializeField] private AudioClip enemyHitClip;
    [SerializeField] private AudioClip breakClip;
    /// <summary>
    /// A negative value gives no wait. The raw value is still passed to BeginObstacleDelay, which
    /// only logs it.
    /// </summary>
    [SerializeField] private float enemyDelaySeconds = 3f;
    [SerializeField] private GameObject[] disableAfterBreak;
    [SerializeField] private GameObject[] enableAfterBreak;
    /// <summary>
    /// When empty, arming fires no animator trigger.
    /// </summary>
    [SerializeField] private string playerPassAnimTrigger = "";

    /// <summary>
    /// With triggerOnce true, contacts during an ongoing break are rejected early and the enemy
    /// trigger is disabled after the break. Either way, BreakSequence refuses to run twice and
    /// broken blocks any later contact.
    /// </summary>
    [Header("Behaviour")]
    [SerializeField] private bool triggerOnce = true;
    [SerializeField] private ActivateMode activateMode = ActivateMode.AutoOnPlayerPass;

    [Header("Debug")]
    [SerializeField] private bool debugLogs = false;

    private bool playerPassed;
    private bool blockArmed;
    private bool breakStarted;
    private bool broken;

    public bool IsBroken => broken;
    public bool IsBlockArmed => blockArmed;

    /// <summary>
    /// The blocker starts disabled so the path stays open until the obstacle is armed. Objects
    /// meant to appear after the break are hidden up front. Only the enemy trigger is given a
    /// kinematic body.
    /// </summary>
    private void Awake()
    {
        BindChildProxies();
        EnsureTriggerIsTrigger(playerPassTrigger);
        EnsureTriggerIsTrigger(enemyTrigger);
        EnsureKinematicBody(enemyTrigger);

        if (navMeshObstacle != null)
        {
            navMeshObstacle.carving = true;
        }

        SetEnemyBlockEnabled(false);

        if (enableAfterBreak != null)
        {
            for (int i = 0; i < enableAfterBreak.Length; i++)
            {
                if (enableAfterBreak[i] != null)
                {
                    enableAfterBreak[i].SetActive(false);
                }
            }
        }
    }

    private void Start()
    {
        // Falls back to the first Zone3ChaseRampController in the scene when none is assigned.
        if (chaseController == null)
        {
            chaseController = FindObjectOfType<Zone3ChaseRampController>();
        }
    }

    /// <summary>
    /// Each proxy passes its own Kind, so a collider counts as player-pass or enemy-hit by which
    /// trigger it touched, then is filtered by IsPlayer or IsEnemy.
    /// </summary>
    public void HandleTrigger(Zone3ChaseTriggerProxy.Kind kind, Collider other)
    {
        if (other == null)
        {
            return;
        }

        if (kind == Zone3ChaseTriggerProxy.Kind.PlayerPass)
        {
            if (!IsPlayer(other))
            {
                return;
            }
            NotifyPlayerPassed();
            return;
        }

        if (kind == Zone3ChaseTriggerProxy.Kind.EnemyHit)
        {
            if (!IsEnemy(other))
            {
                return;
            }
            NotifyEnemyArrived();
        }
    }

    /// <summary>
    /// プレイヤーがこの障害物を通過済みとしてマークする。
    /// Manual モードでは無視される（自動起動しないことが前提のため）。
    /// </summary>
    public void NotifyPlayerPassed()
    {
        // Once the obstacle is armed by any route, playerPassed is true and later calls stop here.
        if (playerPassed)
        {
            return;
        }
        if (activateMode == ActivateMode.Manual)
        {
            return;
        }
        ActivateBlock();
    }

    /// <summary>
    /// 対話アクションなどから呼び出してブロックを有効化する。
    /// activateMode に依らず常に実行できる。
    /// </summary>
    public void ActivateBlockFromInteract()
    {
        ActivateBlock();
    }

    /// <summary>
    /// Three gates: a broken obstacle is ignored, a break already under way with triggerOnce is
    /// ignored, and an unarmed obstacle is ignored.
    /// </summary>
    public void NotifyEnemyArrived()
    {
        if (broken)
        {
            return;
        }
        if (breakStarted && triggerOnce)
        {
            return;
        }
        if (!blockArmed)
        {
            return;
        }

        StartCoroutine(BreakSequence());
    }

    public void ActivateBlock()
    {
        // Setting playerPassed here also makes later NotifyPlayerPassed calls do nothing. A broken
        // obstacle is not armed again, since no enemy contact could break it a second time.
        if (broken || (playerPassed && blockArmed))
        {
            return;
        }

        // playerPassed and blockArmed are always set together. blockArmed is cleared only at the
        // end of a break, which also sets broken, so in practice an obstacle is armed at most
        // once.
        playerPassed = true;
        blockArmed = true;
        SetEnemyBlockEnabled(true);

        if (!string.IsNullOrEmpty(playerPassAnimTrigger) && animator != null)
        {
            animator.SetTrigger(playerPassAnimTrigger);
        }

        if (debugLogs)
        {
            Debug.Log("[Zone3Obstacle] Activated : " + gameObject.name, this);
        }
    }

    /// <summary>
    /// The chase delay begins before the wait and ends only after the blocker is removed, so the
    /// enemy stays paused until its path is open. Example: with enemyDelaySeconds 3, the hit clip
    /// plays, 3 s pass, then the break clip plays and the blocker goes away.
    /// </summary>
    private IEnumerator BreakSequence()
    {
        if (breakStarted)
        {
            yield break;
        }
        breakStarted = true;

        if (debugLogs)
        {
            Debug.Log("[Zone3Obstacle] Enemy Blocked : " + gameObject.name, this);
        }

        if (chaseController != null)
        {
            chaseController.BeginObstacleDelay(enemyDelaySeconds);
        }

        PlayClip(enemyHitClip);

        float wait = Mathf.Max(0f, enemyDelaySeconds);
        if (wait > 0f)
        {
            yield return new WaitForSeconds(wait);
        }

        PlayClip(breakClip);

        if (blockerCollider != null)
        {
            blockerCollider.enabled = false;
        }
        if (navMeshObstacle != null)
        {
            navMeshObstacle.enabled = false;
        }

        SetActiveArray(disableAfterBreak, false);
        SetActiveArray(enableAfterBreak, true);

        if (chaseController != null)
        {
            chaseController.EndObstacleDelay();
        }

        // broken is set only at the end. During the wait, further contacts are stopped by
        // breakStarted, not by broken.
        broken = true;
        blockArmed = false;

        if (debugLogs)
        {
            Debug.Log("[Zone3Obstacle] Broken : " + gameObject.name, this);
        }

        if (triggerOnce && enemyTrigger != null)
        {
            enemyTrigger.enabled = false;
        }
    }

    /// <summary>
    /// carving is set again on each call, in addition to Awake.
    /// </summary>
    private void SetEnemyBlockEnabled(bool enabled)
    {
        if (blockerCollider != null)
        {
            blockerCollider.enabled = enabled;
        }
        if (navMeshObstacle != null)
        {
            navMeshObstacle.carving = true;
            navMeshObstacle.enabled = enabled;
        }
    }

    /// <summary>
    /// The tag is tested first, then a PlayerMovement on the collider, then on any parent, so child
    /// colliders of the player also count.
    /// </summary>
    private bool IsPlayer(Collider other)
    {
        if (other.CompareTag("Player"))
        {
            return true;
        }
        if (other.GetComponent<PlayerMovement>() != null)
        {
            return true;
        }
        if (other.GetComponentInParent<PlayerMovement>() != null)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// The EnemyEventChase is searched on the collider, then on its parents, then on its children.
    /// When the controller and its enemy are both known, only that enemy counts; otherwise any
    /// EnemyEventChase does.
    /// </summary>
    private bool IsEnemy(Collider other)
    {
        EnemyEventChase enemy = other.GetComponent<EnemyEventChase>();
        if (enemy == null)
        {
            enemy = other.GetComponentInParent<EnemyEventChase>();
        }
        if (enemy == null)
        {
            enemy = other.GetComponentInChildren<EnemyEventChase>();
        }

        if (enemy == null)
        {
            return false;
        }

        return chaseController == null
            || chaseController.Enemy == null
            || enemy == chaseController.Enemy;
    }

    /// <summary>
    /// Without an AudioSource, PlayClipAtPoint plays the clip at the obstacle's position instead.
    /// </summary>
    private void PlayClip(AudioClip clip)
    {
        if (clip == null)
        {
            return;
        }
        if (audioSource != null)
        {
            audioSource.PlayOneShot(clip);
            return;
        }
        AudioSource.PlayClipAtPoint(clip, transform.position);
    }

    private static void SetActiveArray(GameObject[] list, bool active)
    {
        if (list == null)
        {
            return;
        }
        for (int i = 0; i < list.Length; i++)
        {
            if (list[i] != null)
            {
                list[i].SetActive(active);
            }
        }
    }

    private void BindChildProxies()
    {
        BindProxy(playerPassTrigger, Zone3ChaseTriggerProxy.Kind.PlayerPass);
        BindProxy(enemyTrigger, Zone3ChaseTriggerProxy.Kind.EnemyHit);
    }

    /// <summary>
    /// An existing proxy on the collider is reused, otherwise one is added, and either way it is
    /// bound to this obstacle with the given kind.
    /// </summary>
    private void BindProxy(Collider col, Zone3ChaseTriggerProxy.Kind kind)
    {
        if (col == null)
        {
            return;
        }

        Zone3ChaseTriggerProxy proxy = col.GetComponent<Zone3ChaseTriggerProxy>();
        if (proxy == null)
        {
            proxy = col.gameObject.AddComponent<Zone3ChaseTriggerProxy>();
        }
        proxy.Bind(this, kind);
    }

    private static void EnsureTriggerIsTrigger(Collider col)
    {
        if (col != null)
        {
            col.isTrigger = true;
        }
    }

    /// <summary>
    /// OnTriggerEnter が確実に発火するよう、Trigger 側に kinematic Rigidbody を持たせる。
    /// </summary>
    private static void EnsureKinematicBody(Collider col)
    {
        if (col == null)
        {
            return;
        }
        // attachedRigidbody can belong to a parent object. In that case the parent's body is the
        // one made kinematic and gravity-free.
        Rigidbody rb = col.attachedRigidbody;
        if (rb == null)
        {
            rb = col.GetComponent<Rigidbody>();
        }
        if (rb == null)
        {
            rb = col.gameObject.AddComponent<Rigidbody>();
        }
        rb.isKinematic = true;
        rb.useGravity = false;
    }
}
