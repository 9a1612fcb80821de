/*
 * Three blending choices: additive, soft additive or traditional transparency.
 */
namespace VLB
{
    public enum BlendingMode
    {
        Additive,
        SoftAdditive,
        TraditionalTransparency,
    }
}
