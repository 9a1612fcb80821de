/*
 * Chooses a single flat color or a gradient.
 */
namespace VLB
{
    public enum ColorMode
    {
        Flat,
        Gradient,
    }
}
