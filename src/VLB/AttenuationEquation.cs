/*
 * Attenuation curves; the HD set omits Blend, while Linear and Quadratic share values 0 and 1.
 */
namespace VLB
{
    public enum AttenuationEquation
    {
        Linear,
        Quadratic,
        Blend,
    }

    public enum AttenuationEquationHD
    {
        Linear,
        Quadratic,
    }
}
