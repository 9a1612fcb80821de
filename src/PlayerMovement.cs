/*
 * Each Update reads the keyboard and eases the controller's height toward the crouch or standing
 * height. It then builds a horizontal move relative to the body's facing, adds the vertical
 * velocity from jumping and gravity, and makes one CharacterController.Move call. Awake records
 * the standing height, centre and camera-pivot position, and ApplyHeight measures every height
 * change against them. While movement is locked, Update only clears IsMoving and IsRunning, so the
 * crouch state and vertical velocity hold until it resumes.
 */
using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// Walks with WASD, runs with Shift, crouches with C or Ctrl (toggle) and jumps with Space through
/// the CharacterController, with gravity. Does nothing while the state forbids moving or the
/// player is captured.
/// </summary>
[RequireComponent(typeof(CharacterController))]
public class PlayerMovement : MonoBehaviour
{
    [Header("References")]
    [SerializeField] private PlayerStateController state;
    [SerializeField] private CharacterController controller;
    [Tooltip("しゃがみ時に一緒に下げるカメラの親")]
    [SerializeField] private Transform cameraPivot;

    [Header("Speed")]
    [SerializeField] private float walkSpeed = 3f;
    [SerializeField] private float runSpeed = 5.5f;
    [SerializeField] private float crouchSpeed = 1.5f;

    [Header("Jump / Gravity")]
    [SerializeField] private float jumpHeight = 1f;
    [SerializeField] private float gravity = -9.81f;

    [Header("Crouch")]
    [SerializeField] private float crouchHeight = 1f;
    [Tooltip("しゃがみ/立ち上がりの高さ変化の速さ（m/s）")]
    [SerializeField] private float crouchTransitionSpeed = 4f;

    private float standingHeight;
    private Vector3 standingCenter;
    private Vector3 standingPivotPos;
    private float verticalVelocity;

    public bool IsMoving { get; private set; }
    public bool IsRunning { get; private set; }
    public bool IsCrouching { get; private set; }

    private void Awake()
    {
        if (!state) state = GetComponentInParent<PlayerStateController>();
        if (!controller) controller = GetComponent<CharacterController>();

        standingHeight = controller.height;
        standingCenter = controller.center;
        if (cameraPivot) standingPivotPos = cameraPivot.localPosition;
    }

    private void OnDisable()
    {
        // 移動ロックでコンポーネントが止まっても、歩いているままに見えないようにする
        IsMoving = false;
        IsRunning = false;
    }

    private void Update()
    {
        if (state != null && (!state.canMove || state.IsCaptured))
        {
            IsMoving = false;
            IsRunning = false;
            return;
        }

        Keyboard kb = Keyboard.current;
        if (kb.cKey.wasPressedThisFrame || kb.leftCtrlKey.wasPressedThisFrame)
        {
            IsCrouching = !IsCrouching;
        }
        float targetHeight = IsCrouching ? crouchHeight : standingHeight;
        // Example: with a standing height of 2 and crouchHeight 1, a speed of 4 m/s reaches the
        // target in 0.25 s, about 0.067 m per frame at 60 fps.
        ApplyHeight(Mathf.MoveTowards(controller.height, targetHeight, crouchTransitionSpeed * Time.deltaTime));

        Vector2 input = new Vector2(
            (kb.dKey.isPressed ? 1f : 0f) - (kb.aKey.isPressed ? 1f : 0f),
            (kb.wKey.isPressed ? 1f : 0f) - (kb.sKey.isPressed ? 1f : 0f));
        Vector3 move = transform.right * input.x + transform.forward * input.y;
        // Normalizing only above length 1 keeps diagonal input, of length √2, from moving faster
        // than straight input.
        if (move.sqrMagnitude > 1f) move.Normalize();

        IsMoving = input != Vector2.zero;
        // Crouching overrides running: Shift has no effect while crouched, and the speed choice
        // below checks crouching first.
        IsRunning = IsMoving && !IsCrouching && kb.leftShiftKey.isPressed;
        float speed = IsCrouching ? crouchSpeed : IsRunning ? runSpeed : walkSpeed;

        // 接地中は地面に押し付けておく
        if (controller.isGrounded && verticalVelocity < 0f)
        {
            // A small downward speed instead of 0 keeps the controller pressing into the ground
            // between frames.
            verticalVelocity = -2f;
        }
        if (controller.isGrounded && kb.spaceKey.wasPressedThisFrame)
        {
            // v = √(2·h·|g|): with jumpHeight 1 and gravity −9.81 this gives √19.62 ≈ 4.43 m/s,
            // which gravity brings to 0 about 1 m up.
            verticalVelocity = Mathf.Sqrt(jumpHeight * -2f * gravity);
        }
        verticalVelocity += gravity * Time.deltaTime;

        controller.Move((move * speed + Vector3.up * verticalVelocity) * Time.deltaTime);
    }

    /// <summary>
    /// 演出用：その場で即しゃがみ状態にする
    /// </summary>
    public void ForceCrouchInstant()
    {
        IsCrouching = true;
        ApplyHeight(crouchHeight);
    }

    public void ResetVerticalVelocity()
    {
        verticalVelocity = 0f;
    }

    // 足元の位置を保ったまま高さを変え、カメラも同じだけ下げる
    private void ApplyHeight(float height)
    {
        // Example: standing height 2, centre (0,1,0) and pivot (0,0.6,0); a height of 1 gives a
        // drop of 1, a centre of (0,0.5,0) keeping the bottom at 0, and a pivot of (0,−0.4,0).
        float drop = standingHeight - height;
        controller.height = height;
        controller.center = standingCenter - new Vector3(0f, drop * 0.5f, 0f);
        if (cameraPivot) cameraPivot.localPosition = standingPivotPos - new Vector3(0f, drop, 0f);
    }
}
