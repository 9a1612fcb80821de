/*
 * Fog height falloff curves; with no zero member, default(HeightFogType) matches neither.
 */
namespace PellaRen.BetterFog.Core
{
    public enum HeightFogType
    {
        Exponential = 1,
        ExponentialSquared = 2,
    }
}
