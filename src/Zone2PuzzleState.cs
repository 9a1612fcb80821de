/*
 * Instance is set in Awake and cleared on destroy only while it still points here. Once
 * AcquireAltarKey sets the flag, nothing in the class clears it.
 */
using UnityEngine;

/// <summary>
/// ゾーン2 パズルの進行状態。祭壇の鍵を持っているかを保持する。
/// </summary>
public class Zone2PuzzleState : MonoBehaviour
{
    public static Zone2PuzzleState Instance { get; private set; }

    private bool hasAltarKey;

    public bool HasAltarKey => hasAltarKey;

    private void Awake()
    {
        Instance = this;
    }

    private void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }

    // 祭壇の鍵を取得した
    public void AcquireAltarKey()
    {
        hasAltarKey = true;
        Debug.Log("[Zone2PuzzleState] 祭壇の鍵を取得");
    }
}
