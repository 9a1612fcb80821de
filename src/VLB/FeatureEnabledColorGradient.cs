/*
 * Off, high-only or high-and-low color gradient feature levels.
 */
namespace VLB
{
    public enum FeatureEnabledColorGradient
    {
        Off,
        HighOnly,
        HighAndLow,
    }
}
