/*
 * Switches between 3D and 2D modes; Dim3D is the default zero value.
 */
namespace VLB
{
    public enum Dimensions
    {
        Dim3D,
        Dim2D,
    }
}
