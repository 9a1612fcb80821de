/*
 * Chooses a shared mesh or a custom one.
 */
namespace VLB
{
    public enum MeshType
    {
        Shared,
        Custom,
    }
}
