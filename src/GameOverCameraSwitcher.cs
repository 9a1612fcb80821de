/*
 * Chooses which Cinemachine virtual camera is live by giving one index the active priority and all
 * others the inactive one. It starts on camera 0 with input locked. EnableCameraControl jumps to
 * camera 1, after which R and E cycle forward and back through cameras 1 onward, wrapping at both
 * ends.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using Cinemachine;

public class GameOverCameraSwitcher : MonoBehaviour
{
    [Header("Cameras")]
    [Tooltip("0番目は導入用（Timelineで動くやつ）、1番目以降がプレイヤーが見回す用")]
    [SerializeField] private CinemachineVirtualCamera[] cameras;

    [Header("Settings")]
    [SerializeField] private int activePriority = 50;
    [SerializeField] private int inactivePriority = 0;

    private int currentIndex = 0;
    private bool isInputEnabled = false;

    private void Start()
    {
        currentIndex = 0;
        ApplyPriority();

        isInputEnabled = false;

        Cursor.visible = false;
        Cursor.lockState = CursorLockMode.Locked;
    }

    private void Update()
    {
        // 操作が許可されるまでは処理しない
        if (!isInputEnabled) return;
        if (Keyboard.current == null) return;

        // R：カメラが次へ切り替わる
        if (Keyboard.current.rKey.wasPressedThisFrame)
        {
            MoveIndex(1);
        }

        // E：カメラが前へ切り替わる
        if (Keyboard.current.eKey.wasPressedThisFrame)
        {
            MoveIndex(-1);
        }
    }

    public void EnableCameraControl()
    {
        // Repeat calls are ignored, so a second call can't reset the view back to camera 1.
        if (isInputEnabled) return;

        isInputEnabled = true;

        currentIndex = 1;
        ApplyPriority();

        Debug.Log("現場検証モード開始：操作解禁");
    }

    private void MoveIndex(int direction)
    {
        // Example with four cameras: stepping forward from 3 wraps to 1, and stepping back from 1
        // wraps to 3. Index 0 is never reached again.
        currentIndex += direction;

        // 「導入カメラ(0)」へは戻らない、かつ範囲外にも行かない
        if (currentIndex >= cameras.Length)
        {
            currentIndex = 1;
        }
        else if (currentIndex < 1)
        {
            currentIndex = cameras.Length - 1;
        }

        ApplyPriority();
    }

    private void ApplyPriority()
    {
        for (int i = 0; i < cameras.Length; i++)
        {
            if (cameras[i] != null)
            {
                cameras[i].Priority = (i == currentIndex) ? activePriority : inactivePriority;
            }
        }
    }
}
