using UnityEngine;

/// <summary>
/// Persists the furthest zone the player has reached and the zone requested
/// as the next start point.
/// </summary>
public static class GameProgress
{
    private const string UnlockedZoneKey = "UnlockedZone";
    private const string RequestedStartZoneKey = "RequestedStartZone";
    private const int MinZone = 1;
    private const int MaxZone = 3;
    private const int DefaultZone = 1;

    public static int GetUnlockedZone()
    {
        // Stored values outside 1–3 are clamped, so tampered or stale prefs still give a valid
        // zone.
        return Mathf.Clamp(PlayerPrefs.GetInt(UnlockedZoneKey, DefaultZone), MinZone, MaxZone);
    }

    public static void UnlockZone(int zone)
    {
        int safeZone = Mathf.Clamp(zone, MinZone, MaxZone);
        int current = GetUnlockedZone();
        // Unlocking only moves forward: a lower or equal zone is ignored, which also avoids a
        // needless save.
        if (safeZone <= current)
        {
            return;
        }

        PlayerPrefs.SetInt(UnlockedZoneKey, safeZone);
        PlayerPrefs.Save();
    }

    public static void RequestStartZone(int zone)
    {
        int safeZone = Mathf.Clamp(zone, MinZone, MaxZone);
        PlayerPrefs.SetInt(RequestedStartZoneKey, safeZone);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Returns the zone selected by the player and clears the one-shot flag.
    /// </summary>
    public static int ConsumeRequestedStartZone()
    {
        // With no pending request, the game starts at zone 1 and nothing is written.
        if (!PlayerPrefs.HasKey(RequestedStartZoneKey))
        {
            return DefaultZone;
        }

        int zone = Mathf.Clamp(PlayerPrefs.GetInt(RequestedStartZoneKey, DefaultZone), MinZone, MaxZone);
        // The key is deleted after reading, so the request applies to one start only.
        PlayerPrefs.DeleteKey(RequestedStartZoneKey);
        PlayerPrefs.Save();
        return zone;
    }

    public static void ResetProgress()
    {
        // Only the unlocked zone is reset; a pending start request is kept.
        PlayerPrefs.SetInt(UnlockedZoneKey, DefaultZone);
        PlayerPrefs.Save();
    }
}
