/*
 * Reports colliders entering this object to a TutorialProgressController, calling one of three
 * progress methods chosen by kind. Both fields can be set in the Inspector or through Bind.
 * Entries are ignored while no controller is bound, and the trigger fires on every entry, not only
 * the first.
 */
using UnityEngine;

/// <summary>
/// プレイヤーが範囲に入ったとき、ヒントの種類に応じてチュートリアル進行へ通知するトリガー。
/// </summary>
public class TutorialHintTrigger : MonoBehaviour
{
    public enum HintKind
    {
        NearFlashlight,
        CrouchEntrance,
        CrouchComplete,
    }

    [SerializeField] private HintKind kind = HintKind.NearFlashlight;
    [SerializeField] private TutorialProgressController progress;

    /// <summary>
    /// 進行管理とヒントの種類を紐づける。
    /// </summary>
    public void Bind(TutorialProgressController controller, HintKind hintKind)
    {
        progress = controller;
        kind = hintKind;
    }

    private void OnTriggerEnter(Collider other)
    {
        if (progress == null) return;
        if (!IsPlayer(other)) return;

        if (kind == HintKind.NearFlashlight)
        {
            progress.NotifyNearPickup();
        }
        else if (kind == HintKind.CrouchEntrance)
        {
            progress.OnCrouchPassageApproached();
        }
        else if (kind == HintKind.CrouchComplete)
        {
            progress.OnCrouchPassageCleared();
        }
    }

    private static bool IsPlayer(Collider other)
    {
        if (other == null) return false;
        if (other.CompareTag("Player")) return true;
        // Accepts colliders without the Player tag if they sit under a PlayerStateController, such
        // as child colliders of the player object.
        return other.GetComponentInParent<PlayerStateController>() != null;
    }
}
