/*
 * Keeps the registered MosaicTarget objects in one static HashSet, so a target registered twice is
 * held only once. Targets returns that same set typed as read-only.
 */
using System.Collections.Generic;

/// <summary>
/// 有効なモザイク対象の集合。MosaicTarget が有効な間だけ登録される。
/// </summary>
public static class MosaicManager
{
    private static readonly HashSet<MosaicTarget> targets = new HashSet<MosaicTarget>();

    /// <summary>登録中のモザイク対象。</summary>
    public static IReadOnlyCollection<MosaicTarget> Targets => targets;

    public static void Register(MosaicTarget target) => targets.Add(target);

    /// <summary>登録されていなければ何もしない。</summary>
    public static void Unregister(MosaicTarget target) => targets.Remove(target);
}
