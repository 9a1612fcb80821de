/*
 * Shadow update timing as bit flags matching the occlusion set: Never is 1, and the combined
 * member equals 12.
 */
using System;

namespace VLB
{
    [Flags]
    public enum ShadowUpdateRate
    {
        Never                          = 1 << 0,
        OnEnable                       = 1 << 1,
        OnBeamMove                     = 1 << 2,
        EveryXFrames                   = 1 << 3,
        OnBeamMoveAndEveryXFrames      = OnBeamMove | EveryXFrames,
    }
}
