/*
 * Slams the linked door shut the first time the player enters, then deactivates this trigger
 * object.
 */
using UnityEngine;

public class DoorSlamTrigger : MonoBehaviour
{
    [Header("閉める扉の設定")]
    [Tooltip("通り抜けた後に閉めたい扉")]
    [SerializeField] private AutoOpenDoor targetDoor;

    private bool hasTriggered = false;

    private void OnTriggerEnter(Collider other)
    {
        // Further entries are ignored because of the flag, and the object is also deactivated.
        if (hasTriggered || !other.CompareTag("Player")) return;

        hasTriggered = true;
        Debug.Log("😱 プレイヤーが部屋に入った！扉を強制的に閉めます！");

        if (targetDoor != null)
        {
            targetDoor.CloseDoorFast();
        }

        // トリガー自体は一度きりなので非表示にする
        gameObject.SetActive(false);
    }
}
