/*
 * Raises the QTE virtual camera's Priority to activePriority and lowers it back to
 * inactivePriority. Cinemachine shows the highest-priority live virtual camera, so the normal
 * view's priority must lie between the two.
 */
using Cinemachine;
using UnityEngine;

/// <summary>
/// QTE中だけ拡大表示用のカメラへ切り替え、終わったら元に戻す。
/// </summary>
public class QteCameraSwitcher : MonoBehaviour
{
    [Header("Camera")]
    [SerializeField] private CinemachineVirtualCamera qteCamera;

    [Header("Settings")]
    [SerializeField] private int activePriority = 50;
    [SerializeField] private int inactivePriority = 0;

    public void EnterQTE()
    {
        qteCamera.Priority = activePriority;
    }

    public void ExitQTE()
    {
        qteCamera.Priority = inactivePriority;
    }
}
