/*
 * Bit flags for dynamic occlusion update timing. Never is bit 1, not zero, so an unset field
 * matches no member; OnBeamMoveAndEveryXFrames combines 4 and 8 into 12.
 */
using System;

namespace VLB
{
    [Flags]
    public enum DynamicOcclusionUpdateRate
    {
        Never                          = 1 << 0,
        OnEnable                       = 1 << 1,
        OnBeamMove                     = 1 << 2,
        EveryXFrames                   = 1 << 3,
        OnBeamMoveAndEveryXFrames      = OnBeamMove | EveryXFrames,
    }
}
