/*
 * Trap that acts when a player enters it. Awake makes the collider on its own object a trigger and
 * gives each child trigger collider a relay that forwards enter and exit back here, so all of them
 * share one playerInside flag. An entry fires only if the player was not already inside and the
 * triggerOnce and cooldown checks pass. Only the Noise type acts: it plays the assigned clip, asks
 * the enemy taken from the director to investigate the trap's position, and then consumes the trap
 * or starts its cooldown.
 */
using UnityEngine;

/// <summary>
/// Zone2 汎用罠の共通土台。罠種別だけを TrapType で切り替える（継承しない）。
/// 現状は Noise のみ実装。Reveal / AlertBoost / Restraint は枠のみ。
/// </summary>
public class Zone2Trap : MonoBehaviour
{
    public enum TrapType
    {
        Noise,
        Reveal,
        AlertBoost,
        Restraint
    }

    [Header("Trap")]
    [SerializeField] private TrapType trapType = TrapType.Noise;

    [Header("Audio")]
    [SerializeField] private AudioSource audioSource;

    [Header("Enemy (optional)")]
    [Tooltip("未設定なら Zone2EnemyDirector 経由で取得する。")]
    [SerializeField] private Zone2EnemyDirector director;
    [Tooltip("未設定なら Director.Enemy を使う。")]
    [SerializeField] private EnemyEventChase enemy;

    [Header("Debug")]
    [SerializeField] private bool debugLog;

    [SerializeField] private bool triggerOnce = true;
    [SerializeField] private float cooldown = 8f;

    /// <summary>
    /// consumed is set only by a Noise activation with triggerOnce on; nextReadyTime matters only
    /// when triggerOnce is off.
    /// </summary>
    private bool consumed;
    private bool playerInside;
    private float nextReadyTime;
    private bool loggedMissingEnemy;

    private void Awake()
    {
        if (audioSource == null)
        {
            audioSource = GetComponent<AudioSource>();
        }

        SetupTriggerColliders();
        // The lookup runs again in Start and on each notify while enemy stays null, so an enemy
        // that is not available yet can still be found later.
        ResolveEnemy();
    }

    private void Start()
    {
        if (enemy == null)
        {
            ResolveEnemy();
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        HandleTriggerEnter(other);
    }

    private void OnTriggerExit(Collider other)
    {
        HandleTriggerExit(other);
    }

    // --- Trigger entry points（子 Collider の中継からも呼ばれる）---

    public void HandleTriggerEnter(Collider other)
    {
        if (!IsPlayer(other))
        {
            return;
        }

        // Every relayed collider shares this flag, so an enter on a second collider is ignored,
        // and an exit from any one of them clears it.
        if (playerInside)
        {
            return;
        }

        playerInside = true;
        TryActivate();
    }

    public void HandleTriggerExit(Collider other)
    {
        if (!IsPlayer(other))
        {
            return;
        }

        playerInside = false;
    }

    // --- Activation ---

    private void TryActivate()
    {
        if (consumed)
        {
            Log("ignored: already consumed (Trigger Once)");
            return;
        }

        // Example: cooldown 8 and a fire at Time.time 10 give nextReadyTime 18, so an entry at 15
        // is ignored and one at 18 fires.
        if (!triggerOnce && Time.time < nextReadyTime)
        {
            Log("ignored: cooldown");
            return;
        }

        ActivateTrap();
    }

    private void ActivateTrap()
    {
        switch (trapType)
        {
            case TrapType.Noise:
                ActivateNoise();
                MarkUsed();
                break;

            // These types neither consume the trap nor start a cooldown, so each new entry logs
            // again.
            case TrapType.Reveal:
            case TrapType.AlertBoost:
            case TrapType.Restraint:
                Log(trapType + " is not implemented yet");
                break;

            default:
                Log("unknown TrapType: " + trapType);
                break;
        }
    }

    private void ActivateNoise()
    {
        Vector3 noisePos = transform.position;
        Log("activated Noise at " + FormatPos(noisePos));

        PlayTrapAudio();
        NotifyEnemyNoise(noisePos);
    }

    private void PlayTrapAudio()
    {
        if (audioSource == null || audioSource.clip == null)
        {
            return;
        }

        audioSource.Play();
    }

    private void NotifyEnemyNoise(Vector3 noisePosition)
    {
        if (enemy == null)
        {
            ResolveEnemy();
        }

        if (enemy == null)
        {
            if (!loggedMissingEnemy)
            {
                // The flag is set even while debugLog is off, so the message appears at most once
                // per trap, and not at all if logging was off at the first failure.
                loggedMissingEnemy = true;
                Log("Enemy notify failed: no Zone2 enemy / Zone2EnemyDirector");
            }

            return;
        }

        // A refusal still leaves the trap used, because ActivateTrap calls MarkUsed after
        // ActivateNoise returns.
        if (!enemy.CanInvestigateNoise())
        {
            LogIgnoreReason();
            return;
        }

        enemy.InvestigateNoise(noisePosition);
        Log("Enemy notify success -> InvestigateNoise " + FormatPos(noisePosition));
    }

    private void LogIgnoreReason()
    {
        if (enemy == null)
        {
            return;
        }

        if (enemy.IsChasing)
        {
            Log("Enemy ignored Noise: chasing");
        }
        else if (enemy.IsAiFrozen)
        {
            Log("Enemy ignored Noise: frozen");
        }
        else
        {
            Log("Enemy ignored Noise: cannot investigate (hiding search / scripted lock / off NavMesh)");
        }
    }

    private void MarkUsed()
    {
        if (triggerOnce)
        {
            consumed = true;
        }
        else
        {
            // A negative cooldown is clamped to 0, which makes the trap ready again at once.
            nextReadyTime = Time.time + Mathf.Max(0f, cooldown);
        }
    }

    private void ResolveEnemy()
    {
        if (enemy != null)
        {
            return;
        }

        if (director == null)
        {
            // FindObjectOfType runs only while director is unassigned. A director once found is
            // kept, and its Enemy is read again on later calls if it was null.
            director = FindObjectOfType<Zone2EnemyDirector>();
        }

        if (director != null)
        {
            enemy = director.Enemy;
        }
    }

    private void SetupTriggerColliders()
    {
        // Passing true includes colliders on inactive children, so they get relays before they are
        // activated.
        var cols = GetComponentsInChildren<Collider>(true);

        for (int i = 0; i < cols.Length; i++)
        {
            Collider c = cols[i];
            if (c == null)
            {
                continue;
            }

            bool onSelf = c.gameObject == gameObject;
            if (onSelf)
            {
                c.isTrigger = true;
            }

            // Child colliders that are not triggers get no relay, and an existing relay is reused
            // and rebound rather than added twice.
            if (!c.isTrigger || onSelf)
            {
                continue;
            }

            Zone2TrapTriggerRelay relay = c.GetComponent<Zone2TrapTriggerRelay>();
            if (relay == null)
            {
                relay = c.gameObject.AddComponent<Zone2TrapTriggerRelay>();
            }

            relay.Bind(this);
        }
    }

    private static bool IsPlayer(Collider other)
    {
        if (other == null)
        {
            return false;
        }

        if (other.GetComponentInParent<PlayerMovement>() != null)
        {
            return true;
        }

        // A collider counts as the player if PlayerMovement is on it or on any parent, or
        // otherwise if it is tagged Player.
        return other.CompareTag("Player");
    }

    private void Log(string message)
    {
        if (!debugLog)
        {
            return;
        }

        Debug.Log("[Zone2Trap] " + name + ": " + message, this);
    }

    private static string FormatPos(Vector3 pos)
    {
        // For example, (1.234, 0, -5.5) becomes (1.23,0.00,-5.50); string.Format uses the current
        // culture's decimal separator.
        return string.Format("({0:F2},{1:F2},{2:F2})", pos.x, pos.y, pos.z);
    }
}
