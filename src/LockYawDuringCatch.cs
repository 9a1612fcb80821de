/*
 * Each LateUpdate, puts back the yaw captured at the last OnEnable while keeping the current pitch
 * and roll, so yaw changes made earlier in the frame are undone.
 */
using UnityEngine;

/// <summary>
/// 捕獲演出中は Y（左右向き）をロックして敵の向きを変えないようにする
/// </summary>
public class LockYawDuringCatch : MonoBehaviour
{
    public bool lockYaw = true;

    private Quaternion initial;

    void OnEnable()
    {
        // This is captured again on every enable, so toggling the component moves the locked yaw
        // to wherever the object faces at that moment.
        initial = transform.rotation;
    }

    void LateUpdate()
    {
        if (!lockYaw) return;

        // 現在の回転から Yaw だけ初期値に戻す
        Vector3 initEuler = initial.eulerAngles;
        transform.rotation = Quaternion.Euler(
            transform.eulerAngles.x,
            initEuler.y,
            transform.eulerAngles.z
        );
    }
}
