/*
 * Holds the parameters of a spiral walking ramp and turns them into a mesh from
 * SpiralStairMeshUtil.BuildContinuousRamp. That mesh goes to both the MeshFilter and a non-convex
 * MeshCollider, and any MeshRenderer is hidden. Configure only stores values, so Rebuild must be
 * called afterwards for the collider to change. Awake builds once unless the filter and collider
 * already both hold a mesh. Each Rebuild destroys the mesh the previous one made.
 */
using UnityEngine;

[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(MeshCollider))]
public class SpiralRampGenerator : MonoBehaviour
{
    [SerializeField] private float innerRadius = 1.25f;
    [SerializeField] private float outerRadius = 3.45f;
    [SerializeField] private float startY;
    [SerializeField] private float endY = 2.0f;
    [SerializeField] private float startAngleDeg = 180f;
    [SerializeField] private float sweepAngleDeg = 360f;
    [SerializeField] private int segments = 40;

    private Mesh builtMesh;

    public float InnerRadius => innerRadius;
    public float OuterRadius => outerRadius;
    public float StartAngleDeg => startAngleDeg;
    public float SweepAngleDeg => sweepAngleDeg;
    public int Segments => segments;
    /// <summary>
    /// Clamped at zero, so an outer radius smaller than the inner one reports a width of 0 rather
    /// than a negative value.
    /// </summary>
    public float WalkWidth => Mathf.Max(0f, outerRadius - innerRadius);
    public float StartY => startY;
    public float EndY => endY;

    /// <summary>
    /// 螺旋スロープのパラメータを設定する。セグメント数は 32〜48 に制限する。
    /// </summary>
    public void Configure(float inner, float outer, float y0, float y1,
                          float startAngle, float sweep, int segCount)
    {
        innerRadius    = inner;
        outerRadius    = outer;
        startY         = y0;
        endY           = y1;
        startAngleDeg  = startAngle;
        sweepAngleDeg  = sweep;
        // For example, 20 becomes 32 and 64 becomes 48. BuildContinuousRamp applies the same
        // clamp, so serialized values outside the range are also limited when the mesh is built.
        segments       = Mathf.Clamp(segCount, 32, 48);
    }

    private void Awake()
    {
        var filter = GetComponent<MeshFilter>();
        var col    = GetComponent<MeshCollider>();
        // 既にメッシュ設定済みならスキップ（再ビルド防止）
        if (filter != null && filter.sharedMesh != null
            && col != null && col.sharedMesh != null)
            return;
        Rebuild();
    }

    public void Rebuild()
    {
        Mesh mesh = SpiralStairMeshUtil.BuildContinuousRamp(
            innerRadius, outerRadius, startY, endY, startAngleDeg, sweepAngleDeg, segments);
        mesh.name = "SpiralRamp_Collider";

        // MeshFilter にメッシュを設定する
        MeshFilter filter = GetComponent<MeshFilter>();
        if (filter == null) filter = gameObject.AddComponent<MeshFilter>();
        filter.sharedMesh = mesh;

        // 生成スロープのRendererは無効化
        var myRenderer = GetComponent<MeshRenderer>();
        if (myRenderer != null) myRenderer.enabled = false;

        // Convexにしない（螺旋面用の凹メッシュのため false）
        MeshCollider col = GetComponent<MeshCollider>();
        if (col == null) col = gameObject.AddComponent<MeshCollider>();
        // Clearing sharedMesh first means the new mesh is assigned to a collider that is already
        // set non-convex.
        col.sharedMesh = null;
        col.convex     = false;
        col.sharedMesh = mesh;

        // The mesh built before is no longer used by either, so it is released.
        if (builtMesh != null) Destroy(builtMesh);
        builtMesh = mesh;
    }
}
