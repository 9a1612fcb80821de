using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// Turns the player body (yaw) and the camera pivot (pitch, clamped) with the mouse, unless the
/// state forbids looking or the player is captured.
/// </summary>
public class MouseLook : MonoBehaviour
{
    [Header("References")]
    [SerializeField] private PlayerStateController state;
    [SerializeField] private Transform playerBody;
    [SerializeField] private Transform cameraPivot;

    [Header("Settings")]
    [Tooltip("マウス1ピクセルあたりの回転角（度）")]
    [SerializeField] private float sensitivity = 0.1f;
    [SerializeField] private float pitchLimit = 80f;

    private float pitch;

    public Transform PlayerBody => playerBody;
    public Transform CameraPivot => cameraPivot;

    private void Awake()
    {
        if (!state) state = GetComponentInParent<PlayerStateController>();
        ResetLookInstant();
    }

    private void Start()
    {
        // プレイ中はカーソルを画面中央に固定して隠す
        Cursor.lockState = CursorLockMode.Locked;
        Cursor.visible = false;
    }

    private void Update()
    {
        if (state != null && (!state.canLook || state.IsCaptured)) return;

        Vector2 delta = Mouse.current.delta.ReadValue() * sensitivity;
        playerBody.Rotate(Vector3.up * delta.x);

        pitch = Mathf.Clamp(pitch - delta.y, -pitchLimit, pitchLimit);
        cameraPivot.localRotation = Quaternion.Euler(pitch, 0f, 0f);
    }

    /// <summary>
    /// スクリプトで向けた今の姿勢をそのまま視点の基準にする
    /// </summary>
    public void ResetLookInstant()
    {
        float x = cameraPivot.localEulerAngles.x;
        if (x > 180f) x -= 360f;
        pitch = x;
    }
}
