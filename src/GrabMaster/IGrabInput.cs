/*
 * Abstracts grab input: grab, throw press or hold, push and rotate flags, rotation vector, scroll
 * delta.
 */
using UnityEngine;

namespace GrabMaster
{
    public interface IGrabInput
    {
        bool GrabPressed();
        bool ThrowPressed();
        bool ThrowHeld();
        bool RotateHeldPressed();
        Vector2 GetRotationInput();
        bool PushPressed();
        float GetScrollDelta();
    }
}
