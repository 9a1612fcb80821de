/*
 * Selects whether noise acts on height fog, distance fog, or both.
 */
namespace PellaRen.BetterFog.Core
{
    public enum NoiseAffect
    {
        HeightOnly,
        DistanceOnly,
        Both,
    }
}
