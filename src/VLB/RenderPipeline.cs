/*
 * Identifies the built-in, URP or HDRP render pipeline.
 */
namespace VLB
{
    public enum RenderPipeline
    {
        BuiltIn,
        URP,
        HDRP,
    }
}
