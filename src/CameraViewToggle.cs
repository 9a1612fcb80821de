/*
 * Switches a camera rig between its normal pose and an alternate view, but only while a window
 * opened by SetAvailable is active. Entering the alternate view records the rig's local pose once
 * and hands an optional look target to CameraDirector. While the alternate view is active,
 * LateUpdate snaps the rig onto the alternate position each frame. Leaving, by toggle or by
 * ForceRestoreToPlayerView, clears the look target and writes the recorded local pose back.
 */
using UnityEngine;

/// <summary>
/// 1人称視点に入ったときだけ、指定した視点ターゲットに自分を据え付けて
/// 向きも指定したターゲットの方を向く。通常三人称では純粋に従来通りの追従・見渡し。
/// 放す時は元の位置・元の向きに戻す。
/// </summary>
public class CameraViewToggle : MonoBehaviour
{
    [Header("References")]
    [SerializeField] private CameraDirector cameraDirector;     // Rigを取得するために使用
    [SerializeField] private Transform altCameraTarget;         // 1人称視点カメラ位置のTransform指定
    [SerializeField] private Transform altLookTarget;           // 1人称視点注視対象のTransform指定（任意）

    [Header("Runtime")]
    [SerializeField] private bool available;                     // この間だけ視点切替入力を受け付ける
    [SerializeField] private bool altActive;                     // 視点入替中フラグ（切替で反転）

    // --- 切替前にRigが置かれていたローカル位置・回転を覚える ---
    private Vector3 homeLocalPos;                                 // Rig がもともと置かれていた親ローカル位置
    private Quaternion homeLocalRot;                              // 同ローカル回転
    private bool hasCachedHome;

    // --- 開始時にRigを取得して参照しやすくしておくだけ ---
    private Transform rigTransform;

    private void Start()
    {
        // CameraDirectorが未指定の場合はここで取得できない（Inspectorで割り当て推奨）。
        if (cameraDirector != null)
        {
            // Read in Start because CameraDirector fills in Rig during its own Awake, which runs
            // before any Start.
            rigTransform = cameraDirector.Rig;
        }
    }

    /// <summary>
    /// 捕食シーケンスなどから呼ぶ: この間だけ視点切替を受け付けて入れ替えできる。
    /// </summary>
    public void SetAvailable(bool canUse)
    {
        available = canUse;
        if (!available)
        {
            ForceRestoreToPlayerView();                          // 受付終了時は元の視点に戻す
        }
    }

    /// <summary>
    /// 視点切替入力時に呼ぶ。
    /// 1人称に入ったら元の位置を記憶して向きを差し替え、3人称に戻ったら向き追従を解除して元の位置に戻す。
    /// </summary>
    public void ToggleCameraInput()
    {
        if (!available)
        {
            return;
        }
        if (!altActive)
        {
            CacheHomePosition();
            if (cameraDirector && altLookTarget)
            {
                cameraDirector.SetLookTarget(altLookTarget);
            }
        }
        else
        {
            if (cameraDirector)
            {
                cameraDirector.ClearLookTarget();
            }
            RestoreHomePosition();
        }
        // The flag flips even when nothing could be cached or targeted, so the next press always
        // takes the other branch.
        altActive = !altActive;
    }

    /// <summary>
    /// 強制的に元の視点に戻す必要がある時に呼ぶ。
    /// </summary>
    public void ForceRestoreToPlayerView()
    {
        if (altActive)
        {
            RestoreHomePosition();
        }
        altActive = false;
        if (cameraDirector)
        {
            cameraDirector.ClearLookTarget();
        }
    }

    /// <summary>
    /// 1人称視点中は毎フレーム、Rigを指定ターゲットの位置に合わせる。
    /// 注視対象が無い場合は回転もターゲットに合わせる。
    /// </summary>
    private void LateUpdate()
    {
        if (!available || !altActive)
        {
            return;
        }
        // 参照が外れていてもただ無視するだけ
        if (!cameraDirector || !altCameraTarget)
        {
            return;
        }
        // With a look target, only position is snapped and CameraDirector turns the rig. Without
        // one, the rig copies the target's rotation too.
        bool matchRotation = (altLookTarget == null);
        cameraDirector.SnapRigTo(altCameraTarget, matchRotation);
    }

    private void CacheHomePosition()
    {
        // Rigが無い場合は、戻る先もない。
        if (rigTransform == null)
        {
            return;
        }

        // 最初の1回だけ親ローカル位置・回転を記憶する
        if (!hasCachedHome)
        {
            homeLocalPos = rigTransform.localPosition;
            homeLocalRot = rigTransform.localRotation;
            hasCachedHome = true;
        }
    }

    /// <summary>
    /// Rigを、あらかじめキャッシュしていたローカル値で強制復帰させる。
    /// ・親は変えず、ローカル値だけ戻す。
    /// </summary>
    private void RestoreHomePosition()
    {
        if (rigTransform == null || !hasCachedHome)
        {
            return;
        }

        // Local values are written even though SnapRigTo moved the rig in world space, so the rig
        // returns to its place relative to its parent wherever the parent has moved.
        rigTransform.localPosition = homeLocalPos;
        rigTransform.localRotation = homeLocalRot;
    }
}
