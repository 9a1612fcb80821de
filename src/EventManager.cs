/*
 * Holds the scene's escape-event flag on a static Instance. Awake sets Instance, and OnDestroy
 * clears it only while it still points at this object.
 */
using UnityEngine;

/// <summary>
/// シーンのイベント進行フラグを持つ。HeavyDoorController は脱出イベント完了まで扉をロックする。
/// </summary>
public class EventManager : MonoBehaviour
{
    public static EventManager Instance { get; private set; }

    [Tooltip("脱出イベントが完了したら true（玄関の鍵が開く）")]
    public bool isEscapeEventFinished = false;

    private void Awake()
    {
        Instance = this;
    }

    private void OnDestroy()
    {
        if (Instance == this) Instance = null;
    }
}
