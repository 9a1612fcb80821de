/*
 * Bobs this transform's local height on a sine wave while the player walks, and eases it back to
 * its rest height otherwise. Walking is judged from the horizontal distance the controller (or the
 * scene root) moved since the last frame, divided by frame time. Only speeds between minSpeed and
 * maxSpeed count as walking. Crouching is detected when the controller is shorter than its
 * standing height, and it scales or disables the bob.
 */
using UnityEngine;

public class HeadBob : MonoBehaviour
{
    [Header("References")]
    [SerializeField] private PlayerStateController state;
    [SerializeField] private CharacterController controller;

    [Header("Settings")]
    [SerializeField] private float bobSpeed = 14f;
    [SerializeField] private float bobAmount = 0.05f;
    [Tooltip("地面に接地している時だけ揺らす")]
    [SerializeField] private bool requireGrounded = true;
    [Tooltip("この速度未満なら「停止」とみなす（m/s相当）。")]
    [SerializeField] private float minSpeed = 0.05f;
    [Tooltip("ワープ/強制移動を歩行と誤判定しないための上限（m/s相当）。")]
    [SerializeField] private float maxSpeed = 8f;

    [Header("しゃがみ時の頭揺れ")]
    [InspectorName("しゃがみ時の揺れ倍率")]
    [Tooltip("0でしゃがみ中の頭揺れなし。0.25で通常時の25%。1で通常時と同じ。")]
    [Range(0f, 1f)]
    [SerializeField] private float crouchBobMultiplier = 0f;

    [Header("Runtime Filters")]
    [Tooltip("状態判定を無視して常に揺らす（切り分け用）。通常はOFF推奨。")]
    [SerializeField] private bool ignoreStateGate = false;

    [Tooltip("停止時に元の高さへ戻る速さ")]
    [SerializeField] private float returnSmooth = 10f;

    private float defaultY;
    private float timer;
    private float standingControllerHeight;
    private Vector3 lastPos;   // 位置差分から速度推定用

    private void Awake()
    {
        if (!state) state = GetComponentInParent<PlayerStateController>();
        if (!controller) controller = GetComponentInParent<CharacterController>();

        // The height at Awake is taken as the standing height that IsCrouching compares against.
        standingControllerHeight = controller != null ? controller.height : 0f;
        defaultY = transform.localPosition.y;

        // 速度推定は「移動しているオブジェクト」を使う（Controller/プレイヤー）
        Transform t = controller ? controller.transform : transform.root;
        lastPos = t.position;
    }

    private void Update()
    {
        // 状態によるゲート（頭揺れ不可の状態では止める）
        if (!ignoreStateGate && state != null && !state.canHeadBob)
        {
            ResetBob();
            return;
        }

        // 地面チェック（空中では止める）
        if (requireGrounded && controller != null && !controller.isGrounded)
        {
            ResetBob();
            return;
        }

        // 移動速度を自前推定（Controller テレポートを初速に含めない）
        Vector3 curPos = controller != null ? controller.transform.position : transform.root.position;
        Vector3 delta = curPos - lastPos;
        // Vertical motion is dropped, so falling, stairs or jumps don't count as walking.
        delta.y = 0f;
        // The gates above return before this update. The first measured frame after a gate lifts
        // therefore includes all movement made in the meantime, which often exceeds maxSpeed and
        // is treated as stopped.
        lastPos = curPos;

        // The clamp keeps the division finite on a zero-length frame.
        float dt = Mathf.Max(Time.deltaTime, 0.0001f);
        // Example: moving 0.05 m in a 0.0167 s frame gives about 3 m/s, inside the default 0.05 to
        // 8 range.
        float hSpeed = delta.magnitude / dt;          // m/s

        if (hSpeed < minSpeed || hSpeed > maxSpeed)
        {
            ResetBob();
            return;
        }

        bool crouching = IsCrouching();
        if (crouching && crouchBobMultiplier <= 0f)
        {
            ResetBob();
            return;
        }

        float amount = crouching ? bobAmount * crouchBobMultiplier : bobAmount;

        // ふわふわ（上下）
        timer += Time.deltaTime * bobSpeed;
        float newY = defaultY + Mathf.Sin(timer) * amount;

        Vector3 localPos = transform.localPosition;
        transform.localPosition = new Vector3(localPos.x, newY, localPos.z);
    }

    private bool IsCrouching()
    {
        // The 0.05 margin keeps small height changes from counting as crouching.
        return controller != null
            && standingControllerHeight > 0f
            && controller.height < standingControllerHeight - 0.05f;
    }

    private void ResetBob()
    {
        // タイマーもリセットしておくと「止まった時に位置が固まる感」が減る
        timer = 0f;

        // ふわふわが止まる時に、元の高さへ戻す
        Vector3 localPos = transform.localPosition;
        // This lerp depends on frame rate: with returnSmooth 10 at 60 fps, each frame closes about
        // a sixth of the remaining gap.
        float newY = Mathf.Lerp(localPos.y, defaultY, Time.deltaTime * returnSmooth);
        transform.localPosition = new Vector3(localPos.x, newY, localPos.z);
    }
}
