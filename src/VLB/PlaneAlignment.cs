/*
 * Aligns a plane to the surface or to the beam.
 */
namespace VLB
{
    public enum PlaneAlignment
    {
        Surface,
        Beam,
    }
}
