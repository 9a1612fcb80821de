/*
 * Keeps two 0-to-1 gauges for a capture. Resistance rises with input, and the fail gauge rises
 * with unscaled time while captured; whichever fills first decides the outcome, and from then on
 * Update leaves both alone. Outside a mash session, each AddResistance call adds
 * resistancePerPress. BeginMashSession sets captured and makes Update count Space presses itself
 * against a press target and a time limit. EndMashSession clears all of this state.
 */
using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// 捕獲中の2本のゲージ。
/// - 抵抗ゲージ：QTE入力ごとに加算、満タンで脱出
/// - 失敗ゲージ：捕獲中は時間で溜まり、満タンで失敗
/// 連打セッション（トンネルQTE）では自分でSpaceを数え、規定回数で抵抗満タン、制限時間で失敗満タンになる。
/// </summary>
public class PlayerCaptureGauge : MonoBehaviour
{
    [Header("Resistance")]
    [SerializeField] private float resistancePerPress = 0.1f;

    [Header("Fail")]
    [Tooltip("捕獲中に失敗ゲージが満タンになるまでの秒数")]
    [SerializeField] private float failFillDuration = 6f;

    private bool captured;
    private float resistance; // 0..1
    private float fail;       // 0..1

    private bool mashSessionActive;
    private int mashRequired;
    private int mashPresses;
    private float mashTimeLimit;

    public bool IsCaptured => captured;
    public bool IsResistanceFull => resistance >= 1f;
    public bool IsFailFull => fail >= 1f;
    public bool IsMashSessionActive => mashSessionActive;

    public void SetCaptured(bool value)
    {
        captured = value;
    }

    public void AddResistance()
    {
        // 連打セッションは押した回数で数える（1/n を n 回足しても float では 1 に届かない）
        if (mashSessionActive)
        {
            mashPresses++;
            // Example: with mashRequired 12, the 12th press gives 12/12 = 1 exactly. With 0
            // required, 1/0 is infinity, which Min clamps to 1, so the first press fills the
            // gauge.
            resistance = Mathf.Min(1f, (float)mashPresses / mashRequired);
        }
        else
        {
            resistance = Mathf.Min(1f, resistance + resistancePerPress);
        }
    }

    public void ConsumeResistance()
    {
        resistance = 0f;
    }

    public void PenalizeResistance(float amount)
    {
        resistance = Mathf.Max(0f, resistance - amount);
    }

    public void ResetFailGauge()
    {
        fail = 0f;
    }

    public void BeginMashSession(int requiredPresses, float timeLimit)
    {
        mashSessionActive = true;
        mashRequired = requiredPresses;
        mashPresses = 0;
        mashTimeLimit = timeLimit;
        resistance = 0f;
        fail = 0f;
        captured = true;
        Debug.Log($"[PlayerCaptureGauge] Mash session: {requiredPresses} presses / {timeLimit:F2}s");
    }

    public void EndMashSession()
    {
        mashSessionActive = false;
        captured = false;
        resistance = 0f;
        fail = 0f;
    }

    private void Update()
    {
        if (!captured) return;

        // どちらかが満タンになったら結果が出たので、もう動かさない
        if (IsResistanceFull || IsFailFull) return;

        if (mashSessionActive && Keyboard.current.spaceKey.wasPressedThisFrame)
        {
            AddResistance();
            // A press that completes resistance returns before the fail gauge grows, so the
            // winning press cannot lose to that frame's fail step.
            if (IsResistanceFull) return;
        }

        // 捕獲演出は timeScale に関係なく進むので、失敗ゲージも unscaled で溜める
        float duration = mashSessionActive ? mashTimeLimit : failFillDuration;
        // Example: a 6 s duration at 60 fps adds about 1/360 per frame and fills the gauge after 6
        // unscaled seconds; a mash limit of 3 s fills it in 3.
        fail = Mathf.Min(1f, fail + Time.unscaledDeltaTime / duration);
    }
}
