/*
 * Selects SD or HD shader mode.
 */
namespace VLB
{
    public enum ShaderMode
    {
        SD,
        HD,
    }
}
