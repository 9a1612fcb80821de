/*
 * Rendering strategies from multi-pass through GPU instancing and the SRP Batcher.
 */
using System.Runtime.CompilerServices;

namespace VLB
{
    public enum RenderingMode
    {
        MultiPass,
        Default,
        GPUInstancing,
        SRPBatcher,
    }
}
