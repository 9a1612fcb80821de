/*
 * Reads two keyboard keys each frame, but only while the capture sequence waits for the quick-time
 * input, and forwards them. One key adds resistance to the gauge, and the other toggles the camera
 * view.
 */
using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// 捕食シーケンス中の入力をまとめて受けるだけ。
/// QTEキー(デフォルトSpace)で抵抗ゲージを加算する。
/// カメラキー(デフォルトE)で１人称に入れ替える。
/// 拾ったキーを各コンポーネントに渡すだけで固有の自動化はしない。
/// </summary>
public class CaptureInputController : MonoBehaviour
{
    [Header("Keys")]
    [SerializeField] private Key qteKey = Key.Space;
    [SerializeField] private Key cameraKey = Key.E;

    [Header("Dependencies")]
    [SerializeField] private EnemyCatchSequenceController sequenceController;
    [SerializeField] private PlayerCaptureGauge gauge;
    [SerializeField] private CameraViewToggle cameraToggle;


    private void Update()
    {
        if (sequenceController == null || gauge == null)
        {
            return;
        }

        // QTE待ちでない時は関係ないので何もしない
        if (!sequenceController.IsWaitingForQte)
        {
            return;
        }

        // 抵抗入力キー
        if (Keyboard.current[qteKey].wasPressedThisFrame)
        {
            gauge.AddResistance();
        }

        // 視点切替キー
        if (Keyboard.current[cameraKey].wasPressedThisFrame && cameraToggle != null)
        {
            cameraToggle.ToggleCameraInput();
        }
    }

}
