/*
 * Forwards trigger enter and exit events from a child collider to the Zone2Trap it is bound to.
 * Until Bind is called, it drops those events.
 */
using UnityEngine;

/// <summary>
/// 罠親ではなく、子の Trigger Collider 側にだけ付ける中継。
/// Zone2Trap が子の Trigger Collider に自動付与する。
/// </summary>
[AddComponentMenu("")]
public class Zone2TrapTriggerRelay : MonoBehaviour
{
    private Zone2Trap owner;

    public void Bind(Zone2Trap trap)
    {
        owner = trap;
    }

    private void OnTriggerEnter(Collider other)
    {
        if (owner != null)
        {
            owner.HandleTriggerEnter(other);
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if (owner != null)
        {
            owner.HandleTriggerExit(other);
        }
    }
}
