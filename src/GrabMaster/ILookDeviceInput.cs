/*
 * Reports which Input System device currently supplies look input.
 */
using UnityEngine.InputSystem;

namespace GrabMaster
{
    public interface ILookDeviceInput
    {
        InputDevice GetCurrentLookDevice();
    }
}
