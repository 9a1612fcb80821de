/*
 * Fast or high shader accuracy; Fast is zero.
 */
namespace VLB
{
    public enum ShaderAccuracy
    {
        Fast,
        High,
    }
}
