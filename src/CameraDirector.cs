/*
 * Keeps a camera rig turning toward an optional look target, while its position is set only from
 * outside through SnapRigTo or TeleportRig. SetLookTarget and ClearLookTarget switch the per-frame
 * turning on and off, and SetLock pauses it without forgetting the target. Awake fills in the
 * camera and rig references before other scripts read Rig. LateUpdate does the turning after
 * ordinary Update movement for the frame.
 */
using UnityEngine;

/// <summary>
/// フォロー中の位置をそのまま保ちつつ、必要に応じてターゲットに向けて回転するだけの簡易ディレクタ。
/// ・位置はスナップ/ワープ用のメソッドで外部から合わせる
/// ・回転はロック/解除でスイッチ（ロック中は回転を更新しない、ターゲット指定中はターゲットに向けて補間）
/// </summary>
public class CameraDirector : MonoBehaviour
{
    [Header("References")]
    [SerializeField] private Transform cameraRig;   // 親のRig
    [SerializeField] private Camera cam;            // 子のCamera

    [Header("Look Control")]
    [SerializeField] private Transform lookTarget;  // 向けたいターゲット
    /// <summary>現在のRigロケーションを返します</summary>
    public Transform Rig
    {
        get
        {
            return cameraRig;
        }
    }
    /// <summary>ターゲットを向いているかどうか</summary>
    private bool lookActive = false; //外部からは変更不可
    /// <summary>
    /// ロックオンしている間は回転を乱されないようにするだけの簡易ロック
    /// 外部スクリプトから強制的に向きを制御したい場合に true を渡すことを想定
    /// </summary>
    private bool isLocked = false;  //外部からの変更不可

    [SerializeField] private float lookFollowSpeed = 20f;           // ターゲットへの向き補間速度（大きいほど即応）

    private void Awake()
    {
        if (!cam)
        {
            cam = GetComponentInChildren<Camera>();
        }

        // Fallback order for the rig is the first child transform, else this object itself, so Rig
        // is non-null after Awake.
        if (!cameraRig)
        {
            // 明示指定が無ければ最初の子を Rig とみなす。子がなければ this を入れる。
            if (transform.childCount > 0)
            {
                cameraRig = transform.GetChild(0);
            }
            else
            {
                cameraRig = transform;
            }
        }
    }

    private void LateUpdate()
    {
        // The lock is checked first, so a locked director leaves rotation untouched even with a
        // target set. The target stays stored, and turning resumes on unlock.
        if (isLocked)
        {
            return;
        }

        if (lookActive && lookTarget && cameraRig)
        {
            Vector3 dir = lookTarget.position - cameraRig.position;
            // Skips targets closer than about 0.03 units (0.001 squared), where the direction is
            // too short to build a LookRotation.
            if (dir.sqrMagnitude > 0.001f)
            {
                Quaternion targetRot = Quaternion.LookRotation(dir.normalized, Vector3.up);
                // Slerp clamps t to 1. At 60 fps and speed 20, each frame closes about a third of
                // the remaining angle (1/60 × 20 ≈ 0.33). Unscaled time keeps the turn moving when
                // Time.timeScale is 0.
                cameraRig.rotation = Quaternion.Slerp(
                    cameraRig.rotation,
                    targetRot,
                    Time.unscaledDeltaTime * lookFollowSpeed);
            }
        }
    }

    /// <summary>
    /// ロックオンを有効にし、向けたいターゲットを設定する
    /// 位置はフォロー先のまま、向きだけ補間して向ける
    /// </summary>
    public void SetLookTarget(Transform target)
    {
        lookTarget = target;
        lookActive = (target != null);          // nullの場合は向き追従を行わない
    }

    /// <summary>
    /// ロックオンを解除し、フォローのみに戻す（回転はスクリプト側が操作しなくなるだけ）
    /// </summary>
    public void ClearLookTarget()
    {
        lookTarget = null;
        lookActive = false;
    }

    /// <summary>
    /// 外部から強制的に向き更新を止める場合に使用
    /// true: ロックオンでもターゲット追従を行わない / false: 従来どおり行う
    /// </summary>
    public void SetLock(bool locked)
    {
        isLocked = locked;
    }

    /// <summary>
    /// Rigを指定ターゲットの位置（必要なら向きも）に即座に合わせる。
    /// 位置は常に更新し、matchRotation=true なら回転も更新する。
    /// </summary>
    /// <param name="target">スナップ先のTransform</param>
    /// <param name="matchRotation">trueで回転も合わせる</param>
    public void SnapRigTo(Transform target, bool matchRotation)
    {
        if (cameraRig == null || target == null)
        {
            return;
        }
        cameraRig.position = target.position;
        if (matchRotation)
        {
            cameraRig.rotation = target.rotation;
        }
    }

    /// <summary>
    /// Rigを指定ワールド位置/回転にワープさせる（RootMotionを使わない専用ワープ）。
    /// 安全な場面（切り替え時など）だけ呼び出すこと。
    /// </summary>
    /// <param name="pos">移動先のワールド座標</param>
    /// <param name="rot">移動先のワールド回転</param>
    /// <param name="stopLook">trueなら向き追従を止める</param>
    public void TeleportRig(Vector3 pos, Quaternion rot, bool stopLook = true)
    {
        if (cameraRig == null)
        {
            return;
        }
        cameraRig.position = pos;
        cameraRig.rotation = rot;
        // Clearing by default stops LateUpdate from immediately slerping the teleported rotation
        // back toward an old target.
        if (stopLook)
        {
            ClearLookTarget();
        }
    }
}
