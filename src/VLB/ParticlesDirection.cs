/*
 * Particle direction: random, or along local or world space.
 */
namespace VLB
{
    public enum ParticlesDirection
    {
        Random,
        LocalSpace,
        WorldSpace,
    }
}
