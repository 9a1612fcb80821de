/*
 * Switches the flashlight's light, beam object and visual root together from one on/off flag,
 * which a key press toggles. While the player doesn't own the flashlight, or while the hands are
 * busy, input is ignored and the light is forced off. The flag starts off, so Awake applies the
 * off state at once.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class FlashlightToggle : MonoBehaviour
{
    [Header("Light References")]
    [SerializeField] private Light flashlightLight;
    [SerializeField] private GameObject volumetricBeam;
    [SerializeField] private GameObject flashlightVisualRoot;

    [Header("State")]
    [SerializeField] private PlayerCarryState carryState;
    [SerializeField] private PlayerStateController playerState;

    [Header("Input")]
    [SerializeField] private Key toggleKey = Key.F;
    [SerializeField] private KeyCode fallbackKey = KeyCode.F;

    /// <summary>
    /// The single source of truth; ApplyFlashlightState copies it onto every assigned reference.
    /// </summary>
    private bool isOn;

    private void Awake()
    {
        if (carryState == null)
        {
            carryState = GetComponentInParent<PlayerCarryState>();
        }
        if (playerState == null)
        {
            playerState = GetComponentInParent<PlayerStateController>();
        }

        // 起動時：OFFにする
        ApplyFlashlightState();
    }

    private void Update()
    {
        // フラッシュライト未所持の間は表示・入力とも無効化する
        if (playerState != null && !playerState.OwnsFlashlight)
        {
            if (isOn)
            {
                isOn = false;
                ApplyFlashlightState();
            }
            return;
        }

        // 手が塞がっている間はライトを消す
        if (carryState != null && carryState.IsHandsBusy())
        {
            // Also checks the Light itself, so a light that another component enabled is switched
            // off even when the flag is already off.
            bool lightActive = flashlightLight != null && flashlightLight.enabled;
            if (isOn || lightActive)
            {
                Debug.Log("[FlashlightToggle] 他のスクリプトがライトを消した！");
                isOn = false;
                ApplyFlashlightState();
            }
            return;
        }

        if (IsTogglePressed())
        {
            isOn = !isOn;
            Debug.Log($"[FlashlightToggle] Toggle pressed. isOn = {isOn}");
            ApplyFlashlightState();
        }
    }

    /// <summary>
    /// Returns true when the key was pressed this frame through either the Input System keyboard or
    /// the legacy Input Manager. If no keyboard device is present, only the legacy key is checked.
    /// </summary>
    private bool IsTogglePressed()
    {
        // ① New Input System（今のメイン）
        if (Keyboard.current != null &&
            Keyboard.current[toggleKey].wasPressedThisFrame)
        {
            return true;
        }

        // ② 保険：Old InputManager
        if (Input.GetKeyDown(fallbackKey))
        {
            return true;
        }

        return false;
    }

    private void ApplyFlashlightState()
    {
        if (flashlightLight != null)
        {
            flashlightLight.enabled = isOn;
        }

        if (volumetricBeam != null)
        {
            // 親が非アクティブになるとスクリプトが止まるため、子要素の表示だけを切り替える
            volumetricBeam.SetActive(isOn);
        }

        if (flashlightVisualRoot != null)
        {
            flashlightVisualRoot.SetActive(isOn);
        }
    }
}
