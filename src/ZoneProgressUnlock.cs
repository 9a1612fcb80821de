/*
 * Unlock clamps zoneToUnlock into 1 to 3, so 5 becomes 3, then passes it to
 * GameProgress.UnlockZone and logs it.
 */
using UnityEngine;

public class ZoneProgressUnlock : MonoBehaviour
{
    [SerializeField]
    [Range(1, 3)]
    int zoneToUnlock = 2;

    public void Unlock()
    {
        int safeZone = Mathf.Clamp(zoneToUnlock, 1, 3);

        GameProgress.UnlockZone(safeZone);

        Debug.Log(
            "[GameProgress] Zone "
            + safeZone
            + " unlocked"
        );
    }
}
