/*
 * Freezes camera look by blanking the look input axis names on an Opsive input proxy, and later
 * restores the saved names.
 */
using UnityEngine;

/// <summary>
/// 視点入力を一時的にロックする。
/// </summary>
public class OpsiveLookLock : MonoBehaviour
{
    [SerializeField] private Opsive.Shared.Input.PlayerInputProxy m_PlayerInputProxy;

    private string m_prevHorizontal;
    private string m_prevVertical;
    private bool m_locked;

    public void LockLook()
    {
        // The lock flag keeps a second LockLook from saving the blanked names over the real ones.
        if (m_locked) return;
        if (m_PlayerInputProxy == null || m_PlayerInputProxy.PlayerInput == null) return;

        m_prevHorizontal = m_PlayerInputProxy.HorizontalLookInputName;
        m_prevVertical = m_PlayerInputProxy.VerticalLookInputName;

        // "" を渡すと Opsive 側で GetAxisRaw が 0 になる（＝視点が動かない）
        m_PlayerInputProxy.HorizontalLookInputName = "";
        m_PlayerInputProxy.VerticalLookInputName = "";
        m_locked = true;
    }

    public void UnlockLook()
    {
        if (!m_locked) return;
        // If the proxy or its PlayerInput is missing, the call does nothing and the lock state is
        // kept.
        if (m_PlayerInputProxy == null || m_PlayerInputProxy.PlayerInput == null) return;

        m_PlayerInputProxy.HorizontalLookInputName = m_prevHorizontal;
        m_PlayerInputProxy.VerticalLookInputName = m_prevVertical;
        m_locked = false;
    }
}
