/*
 * Holds global hiding state. Enter records the spot and the player, and counts as hiding only when
 * the spot is non-null.
 */
using UnityEngine;

/// <summary>
/// 現在プレイヤーが隠れている <see cref="HidingSpot"/> を追跡する。
/// HidingSpotTrigger が Enter/Exit でセットする。
/// </summary>
public static class PlayerHidingTracker
{
    public static bool IsHiding { get; private set; }
    public static HidingSpot CurrentSpot { get; private set; }
    public static Transform Player { get; private set; }

    public static void Enter(HidingSpot spot, Transform player)
    {
        CurrentSpot = spot;
        Player = player;
        IsHiding = spot != null;
    }

    public static void Exit(HidingSpot spot)
    {
        // 別のスポットに移動した場合は、自分が要求した Exit を無視する。
        if (spot != null && CurrentSpot != null && CurrentSpot != spot)
        {
            return;
        }

        // Reached for a matching spot, a null spot or no current spot. Player is kept here; only
        // Clear resets it.
        CurrentSpot = null;
        IsHiding = false;
    }

    public static void Clear()
    {
        CurrentSpot = null;
        IsHiding = false;
        Player = null;
    }
}
