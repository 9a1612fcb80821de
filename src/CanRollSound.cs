/*
 * Plays a looping rolling clip on a physics object while it moves fast enough, and a one-shot
 * impact clip on hard collisions. Both sounds share one 3D AudioSource. The rolling sound owns its
 * clip slot, while impacts use PlayOneShot and first stop any rolling loop. With impactOnlyOnce
 * set, the first impact that passes the checks silences both sounds for good.
 */
using UnityEngine;

// 缶が転がるやつ
[RequireComponent(typeof(Rigidbody))]
[RequireComponent(typeof(AudioSource))]
public class CanRollSound : MonoBehaviour
{
    [Header("Audio")]
    [SerializeField] private AudioClip impactClip;   // 物理で落下・衝突時に1回だけ
    [SerializeField] private AudioClip rollingClip;  // 転がり中にループ

    [Header("Thresholds")]
    [SerializeField] private float impactVelocityThreshold = 1f;   // 衝撃音を鳴らす相対速度 [m/s]
    [SerializeField] private float rollingVelocityThreshold = 0.2f; // 転がり音を続ける下限速度 [m/s]
    [SerializeField] private float minImpactInterval = 0.15f;        // 衝撃音を連打しない間隔 [s]

    [Header("Options")]
    [Tooltip("チェックを入れると、1回ぶつかった後は二度と音が鳴らなくなります")]
    [SerializeField] private bool impactOnlyOnce = false;

    private Rigidbody rb;
    private AudioSource audioSource;
    /// <summary>
    /// Starting far in the past lets the first collision pass the interval check.
    /// </summary>
    private float lastImpactTime = -999f;
    private bool hasImpacted = false;

    private void Awake()
    {
        rb = GetComponent<Rigidbody>();
        audioSource = GetComponent<AudioSource>();
        audioSource.playOnAwake = false;
        audioSource.loop = false;
        audioSource.spatialBlend = 1f; // 3D（距離で聞こえる）
    }

    private void Update()
    {
        if (rollingClip == null)
        {
            return;
        }

        // 設定によっては、衝撃後は転がり音を完全に止める
        if (impactOnlyOnce && hasImpacted)
        {
            return;
        }

        // 転がり音: 速度がしきい値を超え、Rigidbodyが動いている間だけ残す
        bool moving = rb.velocity.magnitude > rollingVelocityThreshold && !rb.IsSleeping();

        if (moving)
        {
            // A different clip means the loop is not set up yet. The same clip but stopped means
            // it was interrupted, so it is restarted.
            if (audioSource.clip != rollingClip)
            {
                audioSource.clip = rollingClip;
                audioSource.loop = true;
                audioSource.Play();
            }
            else if (!audioSource.isPlaying)
            {
                audioSource.Play();
            }
        }
        else if (audioSource.clip == rollingClip && audioSource.isPlaying)
        {
            audioSource.Stop();
            audioSource.loop = false;
            // Clearing the clip makes the next movement take the setup branch again.
            audioSource.clip = null;
        }
    }

    private void OnCollisionEnter(Collision collision)
    {
        if (impactClip == null)
        {
            return;
        }
        if (impactOnlyOnce && hasImpacted)
        {
            return;
        }

        // With the default 0.15 s, an impact at 2.00 s blocks any other impact until 2.15 s.
        if (Time.time - lastImpactTime < minImpactInterval)
        {
            return;
        }

        if (collision.relativeVelocity.magnitude < impactVelocityThreshold)
        {
            return;
        }

        lastImpactTime = Time.time;
        hasImpacted = true;

        // 衝撃音が直前まで転がり音を鳴らしていた場合は先に転がり音を止める
        if (audioSource.clip == rollingClip && audioSource.isPlaying)
        {
            audioSource.Stop();
            audioSource.loop = false;
            audioSource.clip = null;
        }

        audioSource.PlayOneShot(impactClip);
    }
}
