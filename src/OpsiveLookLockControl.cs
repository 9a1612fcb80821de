/*
 * Turns off look input by pointing the input proxy's horizontal and vertical look axis names at
 * one placeholder axis, and turns it back on by restoring the names saved when it was locked.
 * LockLook and UnlockLook are meant to alternate, and a shared lock flag turns repeated calls of
 * either one into no-ops.
 */
using UnityEngine;
using Opsive.Shared.Input;

public class OpsiveLookLockControl : MonoBehaviour
{
    [Header("References")]
    [SerializeField] private PlayerInputProxy m_PlayerInputProxy;

    [Header("Disabled Axis Name (must exist in Input Manager)")]
    [SerializeField] private string m_DisabledAxisName = "DisabledLook";

    /// <summary>
    /// These hold meaningful values only while m_Locked is true, between a successful LockLook and
    /// the matching UnlockLook.
    /// </summary>
    private string m_PrevHorizontal;
    private string m_PrevVertical;
    private bool m_Locked;

    public void LockLook()
    {
        // Without this guard a second lock would save the placeholder name as the previous name,
        // and unlock could no longer restore the real axes.
        if (m_Locked) return;
        if (m_PlayerInputProxy == null)
        {
            Debug.LogError("OpsiveLookLockControl: PlayerInputProxy is null");
            return;
        }
        if (m_PlayerInputProxy.PlayerInput == null)
        {
            Debug.LogError("OpsiveLookLockControl: PlayerInput is null");
            return;
        }

        m_PrevHorizontal = m_PlayerInputProxy.HorizontalLookInputName;
        m_PrevVertical   = m_PlayerInputProxy.VerticalLookInputName;

        m_PlayerInputProxy.HorizontalLookInputName = m_DisabledAxisName;
        m_PlayerInputProxy.VerticalLookInputName   = m_DisabledAxisName;

        m_Locked = true;
        Debug.Log("OpsiveLookLockControl : LockLook");
    }

    public void UnlockLook()
    {
        if (!m_Locked) return;
        if (m_PlayerInputProxy == null) return;
        // Unlike LockLook, these checks fail silently and leave the flag set, so a later call with
        // a valid proxy can still restore the saved names.
        if (m_PlayerInputProxy.PlayerInput == null) return;

        m_PlayerInputProxy.HorizontalLookInputName = m_PrevHorizontal;
        m_PlayerInputProxy.VerticalLookInputName   = m_PrevVertical;

        m_Locked = false;
        Debug.Log("OpsiveLookLockControl : UnlockLook");
    }
}
