/*
 * Abstracts first-person input: two-axis move and look vectors plus jump, crouch and sprint flags.
 */
using UnityEngine;

namespace GrabMaster
{
    public interface IFPSInput
    {
        Vector2 GetMoveInput();
        Vector2 GetLookInput();
        bool JumpPressed();
        bool CrouchPressed();
        bool IsSprinting();
    }
}
