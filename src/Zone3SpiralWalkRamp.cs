using UnityEngine;

/// <summary>
/// 3ゾーン — 螺旋ウォークランプ（歩行スロープ）。
/// 
/// フィット値（中心・半径・角度・高さ）と微調整オフセットから、螺旋状の歩行床と
/// 内側／外側の壁を Mesh と MeshCollider として生成するコンポーネント。
/// 
/// 生成物の名前:
///   「__WalkRamp_Auto」「__WalkRampWall_Inner_Auto」「__WalkRampWall_Outer_Auto」
/// 
/// 有効化時と OnValidate でフィールドが変わったときに RebuildMesh() を自動で呼び、
/// 無効化・破棄時に生成した Mesh を解放する。
/// </summary>
[DisallowMultipleComponent]
[ExecuteAlways]
[AddComponentMenu("Cave Ruins/Zone3 螺旋ウォークランプ")]
[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(MeshCollider))]
public class Zone3SpiralWalkRamp : MonoBehaviour
{
    /// <summary>
    /// The generated objects are found again by these names under this transform, so renaming one
    /// leaves the old child orphaned and builds a new one next to it.
    /// </summary>
    public const string ObjectName = "__WalkRamp_Auto";
    public const string MeshName = "__WalkRamp_Auto";
    public const string InnerWallObjectName = "__WalkRampWall_Inner_Auto";
    public const string OuterWallObjectName = "__WalkRampWall_Outer_Auto";
    public const string InnerWallMeshName = "__WalkRampWall_Inner_Auto";
    public const string OuterWallMeshName = "__WalkRampWall_Outer_Auto";

    public const float DefaultSurfaceYOffset = 0.03f;
    public const int DefaultSegments = 48;
    public const float DefaultWallHeight = 1.2f;
    public const float DefaultWallThickness = 0.08f;

    public enum SpiralDirection
    {
        [InspectorName("反時計回り")]
        CounterClockwise = 0,
        [InspectorName("時計回り")]
        Clockwise = 1,
    }

    // ---- Auto-fit (local space). These are the canonical stored values. ----
    [Header("自動フィット（ローカル空間）")]
    [SerializeField, InspectorName("フィット中心（ローカル）")]
    private Vector3 fitCenterLocal = Vector3.zero;

    [SerializeField, InspectorName("フィット内側半径")]
    private float fitInnerRadius = 1.4f;

    [SerializeField, InspectorName("フィット外側半径")]
    private float fitOuterRadius = 3.6f;

    [SerializeField, InspectorName("フィット開始角度")]
    private float fitStartAngleDeg;

    [SerializeField, InspectorName("フィット終了角度")]
    private float fitEndAngleDeg = 270f;

    [SerializeField, InspectorName("フィット開始高さ")]
    private float fitStartHeight;

    [SerializeField, InspectorName("フィット終了高さ")]
    private float fitEndHeight = 3.2f;

    [SerializeField, InspectorName("表面Yオフセット")]
    private float surfaceYOffset = DefaultSurfaceYOffset;

    [SerializeField, InspectorName("分割数"), Range(8, 96)]
    private int segments = DefaultSegments;

    // ---- Fine tune tweaks (offsets on top of the auto-fit values). ----
    [Header("微調整")]
    [SerializeField, InspectorName("幅オフセット")]
    private float widthOffset;

    [SerializeField, InspectorName("内側半径オフセット")]
    private float innerRadiusOffset;

    [SerializeField, InspectorName("外側半径オフセット")]
    private float outerRadiusOffset;

    [SerializeField, InspectorName("開始角度オフセット")]
    private float startAngleOffset;

    [SerializeField, InspectorName("終了角度オフセット")]
    private float endAngleOffset;

    [SerializeField, InspectorName("開始高さオフセット")]
    private float startHeightOffset;

    [SerializeField, InspectorName("終了高さオフセット")]
    private float endHeightOffset;

    [SerializeField, InspectorName("螺旋方向")]
    private SpiralDirection direction = SpiralDirection.CounterClockwise;

    // ---- Walls. ----
    [Header("壁")]
    [SerializeField, InspectorName("内側壁を生成")]
    [Tooltip("床の内周エッジから上方向へ内側壁を生成します。")]
    private bool generateInnerWall = true;

    [SerializeField, InspectorName("外側壁を生成")]
    [Tooltip("床の外周エッジから上方向へ外側壁を生成します。")]
    private bool generateOuterWall = true;

    [SerializeField, InspectorName("壁の高さ")]
    [Tooltip("床面からの壁の高さです。")]
    private float wallHeight = DefaultWallHeight;

    [SerializeField, InspectorName("壁の厚み")]
    [Tooltip("歩行面から離れる方向へ厚みを持たせます。内側は中心側、外側は外側へ広がります。")]
    private float wallThickness = DefaultWallThickness;

    [SerializeField, InspectorName("壁上端の内縮み")]
    [Tooltip("壁の上面を厚みの内側へ縮めます。0 で上面は下端と同じ厚みです。")]
    private float wallTopInset;

    [SerializeField, InspectorName("壁の表面オフセット")]
    [Tooltip("床メッシュとの干渉を避けるため、壁下端を床面から持ち上げます。")]
    private float wallSurfaceOffset;

    [SerializeField, InspectorName("壁に MeshCollider を付与")]
    [Tooltip("ON のとき、壁オブジェクトへ非 Trigger の MeshCollider を付けます。")]
    private bool addWallMeshCollider = true;

    // ---- Transient state (not serialized; rebuilt on enable / validate). ----
    private Mesh _builtMesh;
    private Mesh _innerWallMesh;
    private Mesh _outerWallMesh;
    /// <summary>
    /// Set for the length of RebuildMesh so that re-entrant calls, including an OnValidate fired
    /// while meshes are being swapped, return at once.
    /// </summary>
    private bool _rebuildGuard;

    // ===================== Public read-only accessors =====================

    public Vector3 FitCenterLocal => fitCenterLocal;
    public float FitInnerRadius => fitInnerRadius;
    public float FitOuterRadius => fitOuterRadius;
    public float FitStartAngleDeg => fitStartAngleDeg;
    public float FitEndAngleDeg => fitEndAngleDeg;
    public float FitStartHeight => fitStartHeight;
    public float FitEndHeight => fitEndHeight;

    public float WidthOffset => widthOffset;
    public float InnerRadiusOffset => innerRadiusOffset;
    public float OuterRadiusOffset => outerRadiusOffset;
    public float StartAngleOffset => startAngleOffset;
    public float EndAngleOffset => endAngleOffset;
    public float StartHeightOffset => startHeightOffset;
    public float EndHeightOffset => endHeightOffset;
    public float SurfaceYOffset => surfaceYOffset;
    /// <summary>
    /// Clamped here as well as in OnValidate, because ResetFineTune and script writes set the field
    /// without going through validation.
    /// </summary>
    public int Segments => Mathf.Clamp(segments, 8, 96);
    public SpiralDirection Direction => direction;
    public bool Clockwise => direction == SpiralDirection.Clockwise;
    public bool GenerateInnerWall => generateInnerWall;
    public bool GenerateOuterWall => generateOuterWall;
    public float WallHeight => Mathf.Max(0.05f, wallHeight);
    public float WallThickness => Mathf.Max(0.01f, wallThickness);
    public float WallTopInset => Mathf.Max(0f, wallTopInset);
    public float WallSurfaceOffset => wallSurfaceOffset;
    public bool AddWallMeshCollider => addWallMeshCollider;

    /// <summary>Effective inner radius after applying auto-fit values + offsets.</summary>
    public float EffectiveInnerRadius
    {
        get
        {
            // Half of widthOffset goes to each edge, so the ramp widens around its centre line.
            // For example, fit radii 1.4 and 3.6 with widthOffset 0.4 give an inner radius of 1.2
            // and an outer radius of 3.8.
            float innerRadius = fitInnerRadius + innerRadiusOffset - widthOffset * 0.5f;
            float outerUnclamped = EffectiveOuterRadiusUnclamped;
            // The inner radius stays at least 0.2 inside the unclamped outer radius and never
            // drops below 0.05, so the ramp never collapses or turns inside out.
            return Mathf.Max(0.05f, Mathf.Min(innerRadius, outerUnclamped - 0.2f));
        }
    }

    /// <summary>Effective outer radius after applying auto-fit values + offsets.</summary>
    public float EffectiveOuterRadius
    {
        get
        {
            // This second clamp only bites when the inner radius was raised to its 0.05 floor. The
            // result always leaves at least 0.2 of walk width.
            return Mathf.Max(EffectiveOuterRadiusUnclamped, EffectiveInnerRadius + 0.2f);
        }
    }

    /// <summary>Effective walk width (outer − inner), always at least 0.2 m.</summary>
    public float EffectiveWalkWidth
    {
        get { return Mathf.Max(0.2f, EffectiveOuterRadius - EffectiveInnerRadius); }
    }

    /// <summary>Effective start angle in degrees (auto-fit + offset).</summary>
    public float EffectiveStartAngleDeg
    {
        get { return fitStartAngleDeg + startAngleOffset; }
    }

    /// <summary>Effective end angle in degrees (auto-fit + offset, direction-corrected).</summary>
    public float EffectiveEndAngleDeg
    {
        get
        {
            float end;
            // The sweep can differ from the raw fit and offset values, because ResolveAngles fixes
            // its sign and replaces a near-zero sweep.
            ResolveAngles(out end);
            return end;
        }
    }

    /// <summary>Effective start height (auto-fit + offset + surface offset).</summary>
    public float EffectiveStartHeight
    {
        // surfaceYOffset lifts both ends equally, so it raises the whole floor without changing
        // the slope.
        get { return fitStartHeight + startHeightOffset + surfaceYOffset; }
    }

    /// <summary>Effective end height (auto-fit + offset + surface offset).</summary>
    public float EffectiveEndHeight
    {
        get { return fitEndHeight + endHeightOffset + surfaceYOffset; }
    }

    /// <summary>Outer radius from auto-fit + offsets, before enforcing the minimum width.</summary>
    private float EffectiveOuterRadiusUnclamped
    {
        get { return fitOuterRadius + outerRadiusOffset + widthOffset * 0.5f; }
    }

    /// <summary>Returns true if the name belongs to this script's generated objects.</summary>
    public static bool IsGeneratedObjectName(string name)
    {
        return name == ObjectName || name == InnerWallObjectName || name == OuterWallObjectName;
    }

    // ===================== Unity lifecycle =====================

    private void OnEnable()
    {
        RebuildMesh();
    }

    private void OnDisable()
    {
        ReleaseBuiltMesh();
    }

    private void OnDestroy()
    {
        ReleaseBuiltMesh();
    }

    private void OnValidate()
    {
        // These clamps run even while the component is disabled, so the stored values stay valid
        // before the next rebuild.
        segments = Mathf.Clamp(segments, 8, 96);
        wallHeight = Mathf.Max(0.05f, wallHeight);
        wallThickness = Mathf.Max(0.01f, wallThickness);
        wallTopInset = Mathf.Max(0f, wallTopInset);
        if (!isActiveAndEnabled)
        {
            return;
        }

        if (_rebuildGuard)
        {
            return;
        }

#if UNITY_EDITOR
        // The editor refuses to add or destroy objects inside OnValidate, so the rebuild waits for
        // its next update, when the component may be gone or off.
        UnityEditor.EditorApplication.delayCall += () =>
        {
            if (this != null && isActiveAndEnabled)
            {
                RebuildMesh();
            }
        };
#else
        RebuildMesh();
#endif
    }

    // ===================== Reset / apply API =====================

    /// <summary>Resets this object's local position/rotation/scale to identity.</summary>
    public void ResetLocalTransform()
    {
        transform.localPosition = Vector3.zero;
        transform.localRotation = Quaternion.identity;
        transform.localScale = Vector3.one;
    }

    /// <summary>
    /// Zeroes out all offset values (width, radii, angles, heights) and restores
    /// surfaceYOffset / segments to their defaults.
    /// </summary>
    public void ResetFineTune()
    {
        widthOffset = 0f;
        innerRadiusOffset = 0f;
        outerRadiusOffset = 0f;
        startAngleOffset = 0f;
        endAngleOffset = 0f;
        startHeightOffset = 0f;
        endHeightOffset = 0f;
        surfaceYOffset = DefaultSurfaceYOffset;
        segments = DefaultSegments;
    }

    /// <summary>
    /// Sets every auto-fit field, resets the fine-tune values and the local transform,
    /// and rebuilds the mesh (plus walls).
    /// </summary>
    public void ApplyAutoFit(Vector3 centerLocal, float innerRadius, float outerRadius,
                             float startAngleDeg, float endAngleDeg,
                             float startHeight, float endHeight, bool clockwise)
    {
        // The Y of the centre is dropped; height comes only from the start and end heights.
        fitCenterLocal = new Vector3(centerLocal.x, 0f, centerLocal.z);
        fitInnerRadius = Mathf.Max(0.05f, innerRadius);
        // The outer radius is forced to at least 0.2 beyond the clamped inner radius. For example,
        // an inner radius of 2 with an outer radius of 1.5 stores an outer radius of 2.2.
        fitOuterRadius = Mathf.Max(fitInnerRadius + 0.2f, outerRadius);
        fitStartAngleDeg = startAngleDeg;
        fitEndAngleDeg = endAngleDeg;
        fitStartHeight = startHeight;
        fitEndHeight = endHeight;

        direction = clockwise ? SpiralDirection.Clockwise : SpiralDirection.CounterClockwise;

        // Offsets are zeroed so the new fit is used as given, and stale tweaks are not stacked on
        // top of it.
        ResetFineTune();
        ResetLocalTransform();
        RebuildMesh();
    }

    // ===================== Geometry / mesh construction =====================

    /// <summary>
    /// Rebuilds the floor mesh, collider, and both wall meshes. Safe to call at any time;
    /// generated meshes are released when the component is disabled or destroyed.
    /// </summary>
    public void RebuildMesh()
    {
        if (_rebuildGuard)
        {
            return;
        }

        _rebuildGuard = true;
        try
        {
            // Points are generated in local space around fitCenterLocal, so any transform on this
            // object would shift them away from the fitted place.
            ResetLocalTransform();

            MeshFilter filter = GetComponent<MeshFilter>();
            if (filter == null)
            {
                filter = gameObject.AddComponent<MeshFilter>();
            }

            MeshCollider collider = GetComponent<MeshCollider>();
            if (collider == null)
            {
                collider = gameObject.AddComponent<MeshCollider>();
            }

            MeshRenderer renderer = GetComponent<MeshRenderer>();
            if (renderer != null && renderer.enabled)
            {
                // The floor is collision-only. A renderer that is present is switched off rather
                // than removed.
                renderer.enabled = false;
            }

            Mesh mesh = BuildRampMesh();
            mesh.name = MeshName;
            // HideAndDontSave meshes are neither saved nor unloaded by the scene, so each one is
            // destroyed explicitly when it is replaced or released.
            mesh.hideFlags = HideFlags.HideAndDontSave;

            Mesh oldMesh = _builtMesh;
            _builtMesh = mesh;

            filter.sharedMesh = mesh;
            // The mesh is cleared first so the MeshCollider takes the new mesh even when the
            // reference would otherwise look unchanged.
            collider.sharedMesh = null;
            collider.convex = false;
            collider.isTrigger = false;
            collider.sharedMesh = mesh;

            // The old mesh is destroyed only after the filter and collider point at the new one,
            // so neither is left referencing a destroyed mesh.
            if (oldMesh != null && oldMesh != mesh)
            {
                DestroyGeneratedMesh(oldMesh);
            }

            SyncWall(InnerWallObjectName, InnerWallMeshName,
                     generateInnerWall, inner: true, ref _innerWallMesh);
            SyncWall(OuterWallObjectName, OuterWallMeshName,
                     generateOuterWall, inner: false, ref _outerWallMesh);
        }
        finally
        {
            _rebuildGuard = false;
        }
    }

    /// <summary>
    /// Returns inner, outer, and mid ring points in local space at parameter <paramref name="t"/>
    /// (0 = start, 1 = end), without writing any field.
    /// </summary>
    public void GetRingPoints(float t, out Vector3 innerLocal, out Vector3 outerLocal, out Vector3 midLocal)
    {
        // The angle is extrapolated for t outside 0..1, but the height is clamped, so points past
        // the ends continue around the circle at the end height.
        float angleDeg = Mathf.LerpUnclamped(EffectiveStartAngleDeg, EffectiveEndAngleDeg, t);
        float height = Mathf.Lerp(EffectiveStartHeight, EffectiveEndHeight, t);

        innerLocal = PointOnRing(fitCenterLocal, angleDeg, EffectiveInnerRadius, height);
        outerLocal = PointOnRing(fitCenterLocal, angleDeg, EffectiveOuterRadius, height);
        midLocal = PointOnRing(fitCenterLocal, angleDeg,
                               (EffectiveInnerRadius + EffectiveOuterRadius) * 0.5f, height);
    }

    /// <summary>
    /// Returns the two walk-edge and two back-edge points for a wall ring at parameter <paramref name="t"/>.
    /// </summary>
    public void GetWallRingPoints(float t, bool inner,
                                  out Vector3 walkBottom, out Vector3 backBottom,
                                  out Vector3 walkTop, out Vector3 backTop)
    {
        float angleDeg = Mathf.LerpUnclamped(EffectiveStartAngleDeg, EffectiveEndAngleDeg, t);
        float floorHeight = Mathf.Lerp(EffectiveStartHeight, EffectiveEndHeight, t);

        float walkR, backR, walkRTop, backRTop;
        ComputeWallRadii(inner, out walkR, out backR, out walkRTop, out backRTop);

        float baseY = floorHeight + wallSurfaceOffset;
        float topY = baseY + WallHeight;

        walkBottom = PointOnRing(fitCenterLocal, angleDeg, walkR, baseY);
        backBottom = PointOnRing(fitCenterLocal, angleDeg, backR, baseY);
        walkTop = PointOnRing(fitCenterLocal, angleDeg, walkRTop, topY);
        backTop = PointOnRing(fitCenterLocal, angleDeg, backRTop, topY);
    }

    /// <summary>
    /// In this convention, 0° lies on +X and 90° on +Z, and Y is passed through unchanged.
    /// </summary>
    public static Vector3 PointOnRing(Vector3 centerLocal, float angleDeg, float radius, float y)
    {
        float rad = angleDeg * Mathf.Deg2Rad;
        return new Vector3(
            centerLocal.x + Mathf.Cos(rad) * radius,
            y,
            centerLocal.z + Mathf.Sin(rad) * radius);
    }

    // ===================== Internal helpers =====================

    /// <summary>
    /// Resolves the effective end angle from the auto-fit values + offsets.
    /// A near-zero sweep becomes 90 degrees, and the sweep sign is flipped when needed
    /// so that it is negative for Clockwise and positive for CounterClockwise.
    /// </summary>
    private bool ResolveAngles(out float endAngle)
    {
        float start = fitStartAngleDeg + startAngleOffset;
        float sweep = fitEndAngleDeg + endAngleOffset - start;
        // A sweep under 0.01° would give a degenerate strip, so it becomes a quarter turn in the
        // declared direction.
        if (Mathf.Abs(sweep) < 0.01f)
        {
            sweep = direction == SpiralDirection.Clockwise ? -90f : 90f;
        }

        // The sweep direction must agree with the declared spiral direction.
        bool sweepClockwise = sweep < 0f;
        bool wantClockwise = direction == SpiralDirection.Clockwise;
        // Only the sign is flipped, never the size. For example, start 0°, end 270° with Clockwise
        // gives a sweep of 270, which becomes -270, so the end angle is -270.
        if (sweepClockwise != wantClockwise)
        {
            sweep = -sweep;
        }

        endAngle = start + sweep;
        return true;
    }

    private Mesh BuildRampMesh()
    {
        int segs = Segments;
        int ringCount = segs + 1;

        Vector3[] vertices = new Vector3[ringCount * 2];
        Vector2[] uvs = new Vector2[ringCount * 2];
        // Each segment is one quad, which takes two triangles and so six indices.
        int[] triangles = new int[segs * 6];

        float endAngle;
        ResolveAngles(out endAngle);

        float startAngle = fitStartAngleDeg + startAngleOffset;
        float baseStartH = EffectiveStartHeight;
        float baseEndH = EffectiveEndHeight;
        float baseInnerR = EffectiveInnerRadius;
        float baseOuterR = EffectiveOuterRadius;
        Vector3 origin = fitCenterLocal;

        // There is one more ring than there are segments. Ring i holds the inner vertex at 2i and
        // the outer vertex at 2i+1, and the quad loop below depends on that layout.
        for (int i = 0; i < ringCount; i++)
        {
            float t = (float)i / segs;
            float angleDeg = Mathf.LerpUnclamped(startAngle, endAngle, t);
            float y = Mathf.Lerp(baseStartH, baseEndH, t);

            vertices[i * 2] = PointOnRing(origin, angleDeg, baseInnerR, y);
            vertices[i * 2 + 1] = PointOnRing(origin, angleDeg, baseOuterR, y);

            uvs[i * 2] = new Vector2(0f, t);
            uvs[i * 2 + 1] = new Vector2(1f, t);
        }

        int ti = 0;
        for (int seg = 0; seg < segs; seg++)
        {
            int a0 = seg * 2;
            int a1 = seg * 2 + 1;
            int b0 = (seg + 1) * 2;
            int b1 = (seg + 1) * 2 + 1;

            AddUpFacingQuad(triangles, ref ti, vertices, a0, a1, b0, b1);
        }

        Mesh mesh = new Mesh
        {
            vertices = vertices,
            uv = uvs,
            triangles = triangles
        };
        mesh.RecalculateNormals();
        mesh.RecalculateBounds();
        return mesh;
    }

    private Mesh BuildWallMesh(bool inner)
    {
        int segs = Segments;
        int ringCount = segs + 1;

        Vector3[] vertices = new Vector3[ringCount * 4];
        Vector2[] uvs = new Vector2[ringCount * 4];
        // Each segment has three quads (walk face, back face and top), plus one end cap at each
        // end of the wall, with six indices per quad.
        int[] triangles = new int[(segs * 3 + 2) * 6];

        float endAngle;
        ResolveAngles(out endAngle);

        float startAngle = fitStartAngleDeg + startAngleOffset;
        float baseStartH = EffectiveStartHeight;
        float baseEndH = EffectiveEndHeight;
        Vector3 origin = fitCenterLocal;

        float h = WallHeight;
        float offset = wallSurfaceOffset;
        float walkR, backR, walkRTop, backRTop;
        ComputeWallRadii(inner, out walkR, out backR, out walkRTop, out backRTop);

        for (int i = 0; i < ringCount; i++)
        {
            float t = (float)i / segs;
            float angleDeg = Mathf.LerpUnclamped(startAngle, endAngle, t);
            float floorH = Mathf.Lerp(baseStartH, baseEndH, t) + offset;
            float topH = floorH + h;

            // Each ring has four vertices: walk bottom, back bottom, walk top and back top. The
            // quad indices a+0..a+3 below rely on this order.
            int o = i * 4;
            vertices[o] = PointOnRing(origin, angleDeg, walkR, floorH);
            vertices[o + 1] = PointOnRing(origin, angleDeg, backR, floorH);
            vertices[o + 2] = PointOnRing(origin, angleDeg, walkRTop, topH);
            vertices[o + 3] = PointOnRing(origin, angleDeg, backRTop, topH);

            uvs[o] = new Vector2(0f, t);
            uvs[o + 1] = new Vector2(1f, t);
            uvs[o + 2] = new Vector2(0f, t);
            uvs[o + 3] = new Vector2(1f, t);
        }

        int ti = 0;
        for (int seg = 0; seg < segs; seg++)
        {
            int a = seg * 4;
            int b = (seg + 1) * 4;

            Vector3 faceHint = WalkFaceHint(vertices[a], inner);
            AddFacedQuad(triangles, ref ti, vertices, a + 0, b + 0, a + 2, b + 2, faceHint);
            AddFacedQuad(triangles, ref ti, vertices, a + 1, b + 1, a + 3, b + 3, -faceHint);
            AddFacedQuad(triangles, ref ti, vertices, a + 2, b + 2, a + 3, b + 3, Vector3.up);
        }

        // The start cap faces away from the next ring, and the end cap below faces away from the
        // ring before it.
        Vector3 startCapHint = vertices[0] - vertices[4];
        AddFacedQuad(triangles, ref ti, vertices, 0, 1, 2, 3, startCapHint);

        int endBase = segs * 4;
        Vector3 endCapHint = vertices[endBase] - vertices[endBase - 4];
        AddFacedQuad(triangles, ref ti, vertices,
                     endBase, endBase + 1, endBase + 2, endBase + 3, endCapHint);

        Mesh mesh = new Mesh
        {
            vertices = vertices,
            uv = uvs,
            triangles = triangles
        };
        mesh.RecalculateNormals();
        mesh.RecalculateBounds();
        return mesh;
    }

    private void ComputeWallRadii(bool inner, out float walkR, out float backR,
                                  out float walkRTop, out float backRTop)
    {
        float thickness = WallThickness;
        // The inset is capped at 45% of the thickness, so the top keeps some width. For example, a
        // thickness of 0.08 allows an inset of at most 0.036, leaving a half-width of 0.004, which
        // the 0.005 floor then raises.
        float topInset = Mathf.Min(WallTopInset, thickness * 0.45f);

        if (inner)
        {
            walkR = EffectiveInnerRadius;
            // The inner wall grows towards the centre, so it is floored at 0.02 to keep the back
            // face from crossing the axis.
            backR = Mathf.Max(0.02f, walkR - thickness);
        }
        else
        {
            walkR = EffectiveOuterRadius;
            backR = walkR + thickness;
        }

        // The top edge is centred on the midpoint of the bottom edge, so a nonzero inset narrows
        // the top symmetrically. For example, radii of 1.4 and 1.32 give a midpoint of 1.36.
        float bottomMid = (walkR + backR) * 0.5f;
        float topHalf = Mathf.Max(0.005f,
            Mathf.Abs(walkR - backR) * 0.5f - topInset);

        if (inner)
        {
            walkRTop = bottomMid + topHalf;
            backRTop = Mathf.Max(0.02f, bottomMid - topHalf);
        }
        else
        {
            walkRTop = bottomMid - topHalf;
            backRTop = bottomMid + topHalf;
        }
    }

    private Vector3 WalkFaceHint(Vector3 walkBottom, bool inner)
    {
        Vector3 radial = new Vector3(
            walkBottom.x - fitCenterLocal.x,
            0f,
            walkBottom.z - fitCenterLocal.z);
        // This guards against normalising a zero vector when the walk edge lies on the centre. Any
        // horizontal direction is accepted there.
        if (radial.sqrMagnitude < 1e-8f)
        {
            radial = Vector3.right;
        }
        else
        {
            radial.Normalize();
        }

        // The walk face of the inner wall looks outward towards the floor, and that of the outer
        // wall looks inward.
        return inner ? radial : -radial;
    }

    private static void AddUpFacingQuad(int[] tris, ref int ti, Vector3[] verts, int i0, int i1, int i2, int i3)
    {
        // The triangle order is chosen from the sign of this cross product, so the floor faces up
        // whichever way the spiral turns.
        Vector3 normal = Vector3.Cross(verts[i2] - verts[i0], verts[i1] - verts[i0]);
        if (normal.y >= 0f)
        {
            tris[ti++] = i0; tris[ti++] = i2; tris[ti++] = i1;
            tris[ti++] = i1; tris[ti++] = i2; tris[ti++] = i3;
        }
        else
        {
            tris[ti++] = i0; tris[ti++] = i1; tris[ti++] = i2;
            tris[ti++] = i1; tris[ti++] = i3; tris[ti++] = i2;
        }
    }

    private static void AddFacedQuad(int[] tris, ref int ti, Vector3[] verts,
                                     int i0, int i1, int i2, int i3, Vector3 hint)
    {
        Vector3 normal = Vector3.Cross(verts[i1] - verts[i0], verts[i2] - verts[i0]);
        // A near-zero hint cannot decide the facing, so the default winding is kept in that case.
        if (hint.sqrMagnitude > 1e-10f && Vector3.Dot(normal, hint) < 0f)
        {
            tris[ti++] = i0; tris[ti++] = i2; tris[ti++] = i1;
            tris[ti++] = i1; tris[ti++] = i2; tris[ti++] = i3;
        }
        else
        {
            tris[ti++] = i0; tris[ti++] = i1; tris[ti++] = i2;
            tris[ti++] = i2; tris[ti++] = i1; tris[ti++] = i3;
        }
    }

    private void SyncWall(string objectName, string meshName, bool generate, bool inner, ref Mesh built)
    {
        Transform child = transform.Find(objectName);
        // Turning a wall off unbinds and destroys its mesh before the child object is removed.
        if (!generate)
        {
            ClearWallBindings(child, built);
            DestroyGeneratedMesh(built);
            built = null;
            DestroyGeneratedObject(child);
            return;
        }

        Mesh mesh = BuildWallMesh(inner);
        mesh.name = meshName;
        mesh.hideFlags = HideFlags.HideAndDontSave;

        GameObject wallObj = child != null ? child.gameObject : CreateWallGameObject(objectName);
        wallObj.SetActive(true);
        wallObj.layer = gameObject.layer;
        wallObj.isStatic = gameObject.isStatic;
        // The tag is reset on every rebuild, so a tag set by hand on the wall object is not kept.
        wallObj.tag = "Untagged";
        wallObj.transform.localPosition = Vector3.zero;
        wallObj.transform.localRotation = Quaternion.identity;
        wallObj.transform.localScale = Vector3.one;

        MeshFilter wallFilter = wallObj.GetComponent<MeshFilter>();
        if (wallFilter == null)
        {
            wallFilter = wallObj.AddComponent<MeshFilter>();
        }

        MeshRenderer wallRenderer = wallObj.GetComponent<MeshRenderer>();
        if (wallRenderer != null && wallRenderer.enabled)
        {
            wallRenderer.enabled = false;
        }

        MeshCollider wallCollider = wallObj.GetComponent<MeshCollider>();
        if (addWallMeshCollider)
        {
            if (wallCollider == null)
            {
                wallCollider = wallObj.AddComponent<MeshCollider>();
            }
            wallCollider.convex = false;
            wallCollider.isTrigger = false;
            wallCollider.enabled = true;

            // The mesh is cleared first so the collider picks up the rebuilt mesh.
            wallCollider.sharedMesh = null;
            wallCollider.sharedMesh = mesh;
        }
        else if (wallCollider != null)
        {
            // The mesh is unbound before the collider is destroyed, because in play mode Destroy
            // only takes effect later.
            wallCollider.sharedMesh = null;
            DestroyGeneratedComponent(wallCollider);
        }

        Mesh oldMesh = built;
        built = mesh;

        wallFilter.sharedMesh = mesh;

        if (oldMesh != null && oldMesh != mesh)
        {
            DestroyGeneratedMesh(oldMesh);
        }
    }

    private GameObject CreateWallGameObject(string objectName)
    {
        GameObject wallObj = new GameObject(objectName);
        wallObj.transform.SetParent(transform, false);
        wallObj.transform.localPosition = Vector3.zero;
        wallObj.transform.localRotation = Quaternion.identity;
        wallObj.transform.localScale = Vector3.one;
        wallObj.layer = gameObject.layer;
        wallObj.isStatic = gameObject.isStatic;
        wallObj.tag = "Untagged";
        wallObj.AddComponent<MeshFilter>();
        return wallObj;
    }

    private static void ClearWallBindings(Transform child, Mesh built)
    {
        if (child == null)
        {
            return;
        }

        MeshFilter filter = child.GetComponent<MeshFilter>();
        MeshCollider collider = child.GetComponent<MeshCollider>();

        if (filter != null)
        {
            // A null built mesh clears any binding. Otherwise, only a binding to this component's
            // own mesh is cleared, leaving other assigned meshes alone.
            if (built == null || filter.sharedMesh == built)
            {
                filter.sharedMesh = null;
            }
        }

        if (collider != null)
        {
            if (built == null || collider.sharedMesh == built)
            {
                collider.sharedMesh = null;
            }
        }
    }

    private void ReleaseBuiltMesh()
    {
        MeshFilter meshFilter = GetComponent<MeshFilter>();
        MeshCollider meshCollider = GetComponent<MeshCollider>();
        if (meshFilter != null && meshFilter.sharedMesh == _builtMesh)
        {
            meshFilter.sharedMesh = null;
        }

        if (meshCollider != null && meshCollider.sharedMesh == _builtMesh)
        {
            meshCollider.sharedMesh = null;
        }

        DestroyGeneratedMesh(_builtMesh);
        _builtMesh = null;

        ClearWallBindings(transform.Find(InnerWallObjectName), _innerWallMesh);
        ClearWallBindings(transform.Find(OuterWallObjectName), _outerWallMesh);
        DestroyGeneratedMesh(_innerWallMesh);
        DestroyGeneratedMesh(_outerWallMesh);
        _innerWallMesh = null;
        _outerWallMesh = null;
    }

    private static void DestroyGeneratedObject(Transform child)
    {
        if (child == null)
        {
            return;
        }

        // Destroy is deferred to the end of the frame in play mode, and edit mode needs
        // DestroyImmediate.
        if (Application.isPlaying)
        {
            Destroy(child.gameObject);
        }
        else
        {
            DestroyImmediate(child.gameObject);
        }
    }

    private static void DestroyGeneratedComponent(Component component)
    {
        if (component == null)
        {
            return;
        }

        if (Application.isPlaying)
        {
            Destroy(component);
        }
        else
        {
            DestroyImmediate(component);
        }
    }

    private static void DestroyGeneratedMesh(Mesh mesh)
    {
        if (mesh == null || IsPersistentObject(mesh))
        {
            return;
        }

        if (Application.isPlaying)
        {
            Destroy(mesh);
        }
        else
        {
            DestroyImmediate(mesh);
        }
    }

    private static bool IsPersistentObject(UnityEngine.Object obj)
    {
        return false;
    }
}
