/*
 * Noise off, or sampled in world or local space.
 */
namespace VLB
{
    public enum NoiseMode
    {
        Disabled,
        WorldSpace,
        LocalSpace,
    }
}
