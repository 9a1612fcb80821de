/*
 * Sways this transform around its starting local pose with Perlin noise and an optional breathing
 * bob, but only while the player's phase is Carry. In any other phase the pose is restored and the
 * heartbeat is muted. Sway strength is the fear multiplier, taken from enemy distance, plus a
 * decaying damage shock set by AddDamageShock. Only the fear multiplier drives the looping
 * heartbeat's pitch and volume, so a damage shock shakes the view without changing the audio.
 */
using UnityEngine;

public class FlashlightSway : MonoBehaviour
{
    [Header("References")]
    [SerializeField] private PlayerStateController state;
    [SerializeField] private Transform enemy;

    [Header("Base Sway Settings")]
    [SerializeField] private float basePositionAmount = 0.008f;
    [SerializeField] private float baseRotationAmount = 0.4f;
    [SerializeField] private float speed = 6.0f;

    [Header("Fear Settings (Enemy)")]
    [SerializeField] private float fearDistance = 15.0f;
    [SerializeField] private float maxFearMultiplier = 4.0f;
    [SerializeField] private float minHeartbeatPitch = 1.0f;
    [SerializeField] private float maxHeartbeatPitch = 1.6f;

    [Header("Heartbeat Audio")]
    [SerializeField] private AudioSource heartbeatSource;
    [SerializeField] private float minHeartbeatVolume = 0f;
    [SerializeField] private float maxHeartbeatVolume = 1.0f;

    [Header("Breathing")]
    [SerializeField] private bool useBreathing = true;
    [SerializeField] private float breathingAmount = 0.004f;
    [SerializeField] private float breathingSpeed = 1.8f;

    /// <summary>
    /// Rest pose captured in Awake. Each frame writes offsets relative to it instead of adding to
    /// the current pose, so the sway never drifts.
    /// </summary>
    private Vector3 initialLocalPos;
    private Quaternion initialLocalRot;
    /// <summary>
    /// Random position along the noise's first axis, which gives each instance its own noise track.
    /// </summary>
    private float noiseSeed;
    private float damageShockMultiplier = 0.0f;

    private void Awake()
    {
        if (!state)
        {
            state = GetComponentInParent<PlayerStateController>();
        }

        initialLocalPos = transform.localPosition;
        initialLocalRot = transform.localRotation;
        noiseSeed = Random.Range(0f, 100f);

        if (heartbeatSource)
        {
            heartbeatSource.loop = true;
            heartbeatSource.volume = 0f;
            if (!heartbeatSource.isPlaying)
            {
                heartbeatSource.Play();
            }
        }
    }

    private void Update()
    {
        // Without a state controller this gate is skipped and the sway always runs.
        if (state != null && state.CurrentPhase != PlayerPhase.Carry)
        {
            if (heartbeatSource != null)
            {
                heartbeatSource.volume = 0f;
            }

            ResetTransform();
            return;
        }

        // ダメージ時ショック減衰
        if (damageShockMultiplier > 0f)
        {
            // The shock fades at 3 units per second, so the default shock of 6 is gone after 2
            // seconds.
            damageShockMultiplier -= Time.deltaTime * 3.0f;
            if (damageShockMultiplier < 0f) damageShockMultiplier = 0f;
        }

        float currentFearMultiplier = CalculateFearMultiplier();
        float finalMultiplier = currentFearMultiplier + damageShockMultiplier;

        // 音量・ピッチ調整
        UpdateHeartbeat(currentFearMultiplier);

        float time = Time.time * speed;
        // PerlinNoise returns roughly 0 to 1, and subtracting 0.5 centres it on zero so the
        // offsets swing both ways.
        float noiseX = Mathf.PerlinNoise(noiseSeed, time) - 0.5f;
        float noiseY = Mathf.PerlinNoise(noiseSeed + 1.0f, time) - 0.5f;

        float p = basePositionAmount * finalMultiplier;
        float r = baseRotationAmount * finalMultiplier;

        Vector3 currentPosOffset = new Vector3(noiseX * p, noiseY * p, 0f);
        // The noise axes swap between position and rotation: vertical noise pitches the light and
        // horizontal noise yaws it.
        Quaternion currentRotOffset = Quaternion.Euler(noiseY * r, noiseX * r, 0f);

        if (useBreathing)
        {
            float breath = Mathf.Sin(Time.time * breathingSpeed) * breathingAmount * finalMultiplier;
            currentPosOffset.y += breath;
        }

        transform.localPosition = initialLocalPos + currentPosOffset;
        transform.localRotation = initialLocalRot * currentRotOffset;
    }

    private float CalculateFearMultiplier()
    {
        if (enemy == null) return 1f;

        float distance = Vector3.Distance(transform.position, enemy.position);
        if (distance > fearDistance) return 1f;

        // Example: with fearDistance 15 and the enemy 6 m away, fearElement is 0.6 and the
        // multiplier is 1 + 0.6 × 3 = 2.8. Beyond 15 m it stays 1.
        float fearElement = 1f - Mathf.Clamp01(distance / fearDistance);
        return Mathf.Lerp(1f, maxFearMultiplier, fearElement);
    }

    private void UpdateHeartbeat(float fearMultiplier)
    {
        if (heartbeatSource == null) return;

        // Maps the multiplier back to 0..1 across the range 1..maxFearMultiplier. No enemy, or one
        // beyond fearDistance, gives t = 0, which means minimum pitch and volume; with the default
        // minimum volume of 0 the heartbeat is silent.
        float t = Mathf.InverseLerp(1f, maxFearMultiplier, fearMultiplier);
        heartbeatSource.pitch = Mathf.Lerp(minHeartbeatPitch, maxHeartbeatPitch, t);
        heartbeatSource.volume = Mathf.Lerp(minHeartbeatVolume, maxHeartbeatVolume, t);
    }

    public void AddDamageShock(float shockIntensity = 6.0f)
    {
        // Overwrites rather than adds, so a second hit resets the shock to the given intensity
        // instead of stacking.
        damageShockMultiplier = shockIntensity;
    }

    private void ResetTransform()
    {
        transform.localPosition = initialLocalPos;
        transform.localRotation = initialLocalRot;
    }
}
