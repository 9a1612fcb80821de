/*
 * Callbacks an object receives when grabbed, released, thrown with a direction and charge, or
 * rotated.
 */
using UnityEngine;

namespace GrabMaster
{
    public interface IGrabbable
    {
        void OnGrab();
        void OnRelease();
        void OnThrow(Vector3 direction, float chargeT);
        void OnRotate(Vector2 delta);
    }
}
