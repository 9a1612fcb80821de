/*
 * Tags a hide-room surface with its role, source name, expected material and required flag, and
 * turns its local interior normal into a unit world direction.
 */
using UnityEngine;

/// <summary>
/// HideRoom 面要素に付ける明示マーカー。このコンポーネントで面役割を判定する。
/// InteriorNormalLocal は部屋内部側の法線（ローカル）。
/// </summary>
[DisallowMultipleComponent]
public class HideRoomSurfaceMarker : MonoBehaviour
{
    public HideSectionSurfaceRole SurfaceRole;
    public Vector3 InteriorNormalLocal = Vector3.forward;
    public string SourceGeometryIdentifier;
    public HideSectionMaterialType ExpectedMaterialType = HideSectionMaterialType.CaveCliff;
    public bool IsRequired = true;

    public Vector3 GetInteriorNormalWorld()
    {
        Vector3 w = transform.TransformDirection(InteriorNormalLocal);
        // TransformDirection ignores scale, so the length is kept: a local normal shorter than
        // 0.01 (squared 0.0001) returns Vector3.zero.
        if (w.sqrMagnitude < 0.0001f) return Vector3.zero;
        return w.normalized;
    }
}
