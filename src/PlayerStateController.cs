using UnityEngine;

/// <summary>
/// The player's phase: Carry while walking about with the flashlight, Captured while a capture,
/// cinematic or QTE holds the player.
/// </summary>
public enum PlayerPhase
{
    Carry,
    Captured
}

/// <summary>
/// Holds what the player may do (move, look, head bob), whether the flashlight is owned, and the
/// captured states. Move and look also turn their component (PlayerMovement, MouseLook) on and off,
/// so callers can save the components' enabled state and hand it back; HeadBob reads its flag.
/// </summary>
public class PlayerStateController : MonoBehaviour
{
    [Header("Control")]
    public bool canMove = true;
    public bool canLook = true;
    public bool canHeadBob = true;

    [Header("Flashlight")]
    [SerializeField] private bool ownsFlashlight = true;
    // 演出中はライトの音を鳴らさない
    public bool suppressFlashlightSound;

    private PlayerPhase currentPhase = PlayerPhase.Carry;
    private PlayerMovement movement;
    private MouseLook mouseLook;

    public PlayerPhase CurrentPhase => currentPhase;
    public bool IsCaptured => currentPhase == PlayerPhase.Captured;
    public bool OwnsFlashlight => ownsFlashlight;

    private void Awake()
    {
        movement = GetComponentInChildren<PlayerMovement>(true);
        mouseLook = GetComponentInChildren<MouseLook>(true);
    }

    public void SetCanMove(bool value)
    {
        canMove = value;
        if (movement != null) movement.enabled = value;
    }

    public void SetCanLook(bool value)
    {
        canLook = value;
        if (mouseLook != null) mouseLook.enabled = value;
    }

    public void SetCanHeadBob(bool value)
    {
        canHeadBob = value;
    }

    public void GrantFlashlight()
    {
        ownsFlashlight = true;
        Debug.Log("[PlayerState] Flashlight granted");
    }

    public void SetFlashlightOwned(bool owned)
    {
        ownsFlashlight = owned;
    }

    public void EnterCaptured_Cinematic()
    {
        EnterCaptured(CapturePhase.Cinematic);
    }

    public void EnterCaptured_QTE()
    {
        EnterCaptured(CapturePhase.QTE);
    }

    public void EnterCaptured_Damage()
    {
        EnterCaptured(CapturePhase.Damage);
    }

    public void ExitCaptured()
    {
        currentPhase = PlayerPhase.Carry;
        Debug.Log("[PlayerState] Capture " + CapturePhase.Released);
    }

    /// <summary>
    /// 捕獲も操作ロックもすべて解除して通常状態へ戻す
    /// </summary>
    public void ForceExitAllStates()
    {
        currentPhase = PlayerPhase.Carry;
        SetCanMove(true);
        SetCanLook(true);
        canHeadBob = true;
        Debug.Log("[PlayerState] All states cleared");
    }

    private void EnterCaptured(CapturePhase phase)
    {
        currentPhase = PlayerPhase.Captured;
        Debug.Log("[PlayerState] Capture " + phase);
    }
}
