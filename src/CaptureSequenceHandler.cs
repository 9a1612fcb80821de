/*
 * Moves a separate capture actor onto the enemy when a capture sequence starts. It then keeps the
 * actor on the enemy's position and rotation each frame until EndCaptureSequence.
 */
using UnityEngine;

/// <summary>
/// 捕食演出用のアクターを敵の位置・回転に同期するコンポーネント。
/// 開始時はアンカー（無ければ敵）の位置に置き、その後は毎フレーム敵に追従させる。
/// </summary>
public class CaptureSequenceHandler : MonoBehaviour
{
    [Header("References")]
    [SerializeField] private Transform captureActorRoot;   // 演出用アクター
    [SerializeField] private Transform enemyActorRoot;     // 本物の敵（Transform参照のみ）
    [SerializeField] private Transform catchAnchor;

    private bool isActive;

    public void StartCaptureSequence()
    {
        // Without both references the sequence never becomes active, so LateUpdate keeps returning
        // early.
        if (!captureActorRoot || !enemyActorRoot)
        {
            Debug.LogError("[CaptureSequenceHandler] References missing");
            return;
        }

        // アンカーがあればアンカーに、無ければ敵の位置に置く
        if (catchAnchor != null)
        {
            captureActorRoot.SetPositionAndRotation(
               catchAnchor.position,
               catchAnchor.rotation);
        }
        else
        {
            captureActorRoot.SetPositionAndRotation(
                enemyActorRoot.position,
                enemyActorRoot.rotation);
        }

        isActive = true;

        Debug.Log("[CaptureSequenceHandler] Capture START");
    }

    public void EndCaptureSequence()
    {
        isActive = false;

        Debug.Log("[CaptureSequenceHandler] Capture END");
    }

    private void LateUpdate()
    {
        if (!isActive)
        {
            return;
        }

        // From the first LateUpdate after start, the actor copies the enemy's pose, so an anchor
        // pose set at start lasts only until this first runs.
        captureActorRoot.position = enemyActorRoot.position;
        captureActorRoot.rotation = enemyActorRoot.rotation;
    }

}
