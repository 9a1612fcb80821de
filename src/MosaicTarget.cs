/*
 * Describes one screen-space mosaic region and registers itself with MosaicManager while enabled.
 * It resolves an anchor Transform, either a manual one or a cached Humanoid bone that falls back
 * to the manual one or to its own transform. From that anchor, TryBuildScreenMosaic projects the
 * offset point through a camera and sizes the region in pixels according to the size mode. It
 * widens the region to an axis-aligned box for the screen rotation, culls it when it lies fully
 * off screen, and fills MosaicScreenData. Property setters and OnValidate clamp the numeric
 * settings.
 */
using System;
using UnityEngine;

/// <summary>
/// モザイク対象を1つ示す情報。Manual Transform または Animator の Humanoid ボーンから位置を解決する。
/// </summary>
[ExecuteAlways]
[AddComponentMenu("FPS自作/Mosaic/Mosaic Target")]
public sealed class MosaicTarget : MonoBehaviour
{
    public enum TargetMode
    {
        ManualTransform,
        HumanoidBone
    }

    public enum MosaicShape
    {
        Rectangle,
        Ellipse,
        Capsule
    }

    public enum MosaicSizeMode
    {
        /// <summary>ワールドサイズをそのまま投影（カメラ距離に応じてスクリーン上の大きさが変わる）。</summary>
        WorldSpace,
        /// <summary>ワールドサイズを投影し、スクリーンピクセルの範囲にクランプ。</summary>
        WorldSpaceClamped,
        /// <summary>スクリーン上で常に一定ピクセル。カメラ距離に依存しない。</summary>
        FixedScreenPixels
    }

    [SerializeField] private TargetMode mode;
    [SerializeField] private Transform manualTransform;
    [SerializeField] private Animator animator;
    [SerializeField] private HumanBodyBones humanoidBone;

    [SerializeField] private Vector3 offset;
    [SerializeField, Min(0.001f)] private float width = 0.30f;
    [SerializeField, Min(0.001f)] private float height = 0.30f;

    [SerializeField]
    private MosaicSizeMode sizeMode = MosaicSizeMode.WorldSpaceClamped;

    [SerializeField, Min(1f)] private float minimumScreenWidth = 8f;
    [SerializeField, Min(1f)] private float minimumScreenHeight = 8f;
    [SerializeField, Min(1f)] private float maximumScreenWidth = 512f;
    [SerializeField, Min(1f)] private float maximumScreenHeight = 512f;
    [SerializeField, Min(1f)] private float fixedScreenWidth = 80f;
    [SerializeField, Min(1f)] private float fixedScreenHeight = 80f;

    [SerializeField, Min(1f)] private float pixelSize = 8f;
    [SerializeField, Range(-180f, 180f)] private float screenRotation;
    [SerializeField] private bool mosaicEnabled = true;
    [SerializeField] private MosaicShape shape;
    [SerializeField] private bool alwaysVisible;

    private Transform cachedBone;
    private Animator cachedAnimator;
    /// <summary>
    /// -1 is outside the valid bone range, so a freshly reset cache never matches a real bone id.
    /// </summary>
    private HumanBodyBones cachedBoneId = (HumanBodyBones)(-1);
    /// <summary>
    /// Limits the missing-bone warning to one per cache reset.
    /// </summary>
    private bool loggedMissingBone;

    public bool Enabled { get => mosaicEnabled; set => mosaicEnabled = value; }
    /// <summary>
    /// Changing the mode, the Animator or the bone clears the cache. ManualTransform needs no reset
    /// because it is read directly each time.
    /// </summary>
    public TargetMode Mode { get => mode; set { mode = value; InvalidateBoneCache(); } }
    public Transform ManualTransform { get => manualTransform; set => manualTransform = value; }
    public Animator Animator { get => animator; set { animator = value; InvalidateBoneCache(); } }
    public HumanBodyBones HumanoidBone { get => humanoidBone; set { humanoidBone = value; InvalidateBoneCache(); } }
    public float Width { get => width; set => width = Mathf.Max(0.001f, value); }
    public float Height { get => height; set => height = Mathf.Max(0.001f, value); }
    public Vector3 Offset { get => offset; set => offset = value; }
    public float PixelSize { get => pixelSize; set => pixelSize = Mathf.Max(1f, value); }
    public MosaicSizeMode SizeMode { get => sizeMode; set => sizeMode = value; }
    public float MinimumScreenWidth { get => minimumScreenWidth; set => minimumScreenWidth = Mathf.Max(1f, value); }
    public float MinimumScreenHeight { get => minimumScreenHeight; set => minimumScreenHeight = Mathf.Max(1f, value); }
    /// <summary>
    /// These setters only keep each value at 1 or more. Keeping the maximum at or above the minimum
    /// is done only in OnValidate.
    /// </summary>
    public float MaximumScreenWidth { get => maximumScreenWidth; set => maximumScreenWidth = Mathf.Max(1f, value); }
    public float MaximumScreenHeight { get => maximumScreenHeight; set => maximumScreenHeight = Mathf.Max(1f, value); }
    public float FixedScreenWidth { get => fixedScreenWidth; set => fixedScreenWidth = Mathf.Max(1f, value); }
    public float FixedScreenHeight { get => fixedScreenHeight; set => fixedScreenHeight = Mathf.Max(1f, value); }
    public float ScreenRotation { get => screenRotation; set => screenRotation = Mathf.Clamp(value, -180f, 180f); }
    public bool AlwaysVisible { get => alwaysVisible; set => alwaysVisible = value; }
    public MosaicShape Shape { get => shape; set => shape = value; }

    /// <summary>コンポーネントが有効かつ mosaicEnabled のときにモザイクを有効とみなす。</summary>
    public bool IsMosaicActive => isActiveAndEnabled && mosaicEnabled;

    private void OnEnable() => MosaicManager.Register(this);
    private void OnDisable() => MosaicManager.Unregister(this);
    private void OnDestroy() => MosaicManager.Unregister(this);

    private void OnValidate()
    {
        width = Mathf.Max(0.001f, width);
        height = Mathf.Max(0.001f, height);
        minimumScreenWidth = Mathf.Max(1f, minimumScreenWidth);
        minimumScreenHeight = Mathf.Max(1f, minimumScreenHeight);
        // Raises each maximum to at least its minimum, so the Clamp in WorldSpaceClamped mode gets
        // an ordered range for inspector-edited values.
        maximumScreenWidth = Mathf.Max(minimumScreenWidth, maximumScreenWidth);
        maximumScreenHeight = Mathf.Max(minimumScreenHeight, maximumScreenHeight);
        fixedScreenWidth = Mathf.Max(1f, fixedScreenWidth);
        fixedScreenHeight = Mathf.Max(1f, fixedScreenHeight);
        screenRotation = Mathf.Clamp(screenRotation, -180f, 180f);
        pixelSize = Mathf.Max(1f, pixelSize);
        InvalidateBoneCache();
    }

    /// <summary>Humanoidボーンの参照をリセット。プレハブ差し替え時などに呼ぶ。</summary>
    public void InvalidateBoneCache()
    {
        cachedBone = null;
        cachedBoneId = (HumanBodyBones)(-1);
        cachedAnimator = null;
        loggedMissingBone = false;
    }

    /// <summary>解決したワールド変換を返す。取得失敗時は null。</summary>
    public Transform ResolveTargetTransform()
    {
        if (mode == TargetMode.ManualTransform)
        {
            return ResolveManualTransform();
        }

        Transform boneTransform = ResolveHumanoidBone();
        if (boneTransform != null)
        {
            return boneTransform;
        }

        // ボーン取得に失敗したらManualへフォールバック
        return ResolveManualTransform();
    }

    private Transform ResolveManualTransform()
    {
        if (manualTransform != null)
        {
            return manualTransform;
        }

        // When nothing is assigned, the mosaic anchors to this component's own transform.
        return transform;
    }

    private Transform ResolveHumanoidBone()
    {
        // Rejects negative ids and LastBone or higher, which are not real bones.
        if ((int)humanoidBone < 0 || (int)humanoidBone >= (int)HumanBodyBones.LastBone)
        {
            return null;
        }

        Animator anim = animator;
        if (anim == null)
        {
            return null;
        }

        // A hit needs a non-null cached bone. After a failed lookup the search is repeated on
        // every call, but the warning stays suppressed until the cache is reset.
        if (cachedBone != null && cachedAnimator == anim && cachedBoneId == humanoidBone)
        {
            return cachedBone;
        }

        cachedAnimator = anim;
        cachedBoneId = humanoidBone;
        cachedBone = null;

        // A non-human Animator yields null quietly, with no warning, and the caller falls back to
        // the manual transform.
        if (!anim.isHuman)
        {
            return null;
        }

        try
        {
            cachedBone = anim.GetBoneTransform(humanoidBone);
        }
        catch
        {
            cachedBone = null;
        }

        if (cachedBone == null && !loggedMissingBone)
        {
            loggedMissingBone = true;
            Debug.LogWarning($"MosaicTarget: Humanoid Bone '{humanoidBone}' を取得できませんでした。Manual Transform にフォールバックします。", this);
        }

        return cachedBone;
    }

    /// <summary>指定カメラから見てモザイク対象を算出する。</summary>
    public bool TryBuildScreenMosaic(Camera camera, out MosaicScreenData data)
    {
        // The out value is reset first so that every false return leaves it at default.
        data = default;
        if (camera == null || !IsMosaicActive)
        {
            return false;
        }

        Transform target = ResolveTargetTransform();
        if (target == null)
        {
            return false;
        }

        Vector3 worldPos;
        try
        {
            worldPos = target.TransformPoint(offset);
        }
        catch
        {
            return false;
        }

        Vector3 view = camera.worldToCameraMatrix.MultiplyPoint(worldPos);
        // In Unity view space the camera looks down negative z, so negating z gives the positive
        // distance in front. Points within 0.001 of the eye or behind it are rejected.
        float eyeDepth = -view.z;
        if (eyeDepth <= 0.001f)
        {
            return false;
        }

        Vector3 viewport = camera.WorldToViewportPoint(worldPos);
        if (viewport.z <= 0f)
        {
            return false;
        }

        // Clamped to at least 1 so the later division into viewport units never divides by zero.
        int pixelWidth = Mathf.Max(1, camera.pixelWidth);
        int pixelHeight = Mathf.Max(1, camera.pixelHeight);

        float halfWidthPixels;
        float halfHeightPixels;

        if (sizeMode == MosaicSizeMode.FixedScreenPixels)
        {
            // Fixed mode ignores the world width and height, so the pixel size stays the same at
            // any distance.
            halfWidthPixels = fixedScreenWidth * 0.5f;
            halfHeightPixels = fixedScreenHeight * 0.5f;
        }
        else
        {
            ComputeViewportHalfSize(camera, worldPos, viewport, eyeDepth, out float halfViewportW, out float halfViewportH);

            halfWidthPixels = halfViewportW * pixelWidth;
            halfHeightPixels = halfViewportH * pixelHeight;

            if (sizeMode == MosaicSizeMode.WorldSpaceClamped)
            {
                // For example, a projected half width of 2 px with minimum 8 and maximum 512
                // becomes 4, which is a full width of 8 px.
                halfWidthPixels = Mathf.Clamp(halfWidthPixels, minimumScreenWidth * 0.5f, maximumScreenWidth * 0.5f);
                halfHeightPixels = Mathf.Clamp(halfHeightPixels, minimumScreenHeight * 0.5f, maximumScreenHeight * 0.5f);
            }
        }

        // Regions smaller than about one pixel across are dropped.
        if (halfWidthPixels < 0.5f || halfHeightPixels < 0.5f)
        {
            return false;
        }

        float radians = screenRotation * Mathf.Deg2Rad;
        float absCos = Mathf.Abs(Mathf.Cos(radians));
        float absSin = Mathf.Abs(Mathf.Sin(radians));
        // Half extents of the rotated rectangle's axis-aligned bounding box. At 0° they are
        // unchanged and at 90° they swap. At 45° a 40×40 half size becomes about 0.707×40+0.707×40
        // ≈ 56.6 on each axis.
        float boundsHalfW = absCos * halfWidthPixels + absSin * halfHeightPixels;
        float boundsHalfH = absSin * halfWidthPixels + absCos * halfHeightPixels;
        // Converts to viewport units, where 0..1 spans the camera's pixel width or height.
        float halfUvW = boundsHalfW / pixelWidth;
        float halfUvH = boundsHalfH / pixelHeight;

        // Culls only when the box lies entirely outside the 0..1 viewport on some axis, so
        // partially visible regions are kept.
        if (viewport.x + halfUvW < 0f || viewport.x - halfUvW > 1f ||
            viewport.y + halfUvH < 0f || viewport.y - halfUvH > 1f)
        {
            return false;
        }

        // Capped after culling, so the cull test uses the true extent and only the reported size
        // is limited.
        halfUvW = Mathf.Min(halfUvW, 1.5f);
        halfUvH = Mathf.Min(halfUvH, 1.5f);

        data.viewportCenter = new Vector2(viewport.x, viewport.y);
        data.viewportHalfSize = new Vector2(halfUvW, halfUvH);
        data.viewportMin = new Vector2(viewport.x - halfUvW, viewport.y - halfUvH);
        data.viewportMax = new Vector2(viewport.x + halfUvW, viewport.y + halfUvH);
        data.screenHalfSizePixels = new Vector2(halfWidthPixels, halfHeightPixels);
        data.rotationRadians = radians;
        data.eyeDepth = eyeDepth;
        data.pixelSize = pixelSize;
        data.shape = shape;
        data.ignoreDepthOcclusion = alwaysVisible;
        // For example, width 0.3 and height 0.3 give 0.15. Very small targets still get at least
        // 0.02.
        data.depthBias = Mathf.Max(0.02f, Mathf.Max(width, height) * 0.5f);

        return true;
    }

    /// <summary>ワールドサイズを正射影・透視の両方で正しい viewport 半幅/半高さに変換する。</summary>
    private void ComputeViewportHalfSize(Camera camera, Vector3 worldPos, Vector3 viewportCenter, float eyeDepth, out float halfW, out float halfH)
    {
        halfW = 0f;
        halfH = 0f;

        Vector3 right = camera.transform.right;
        Vector3 up = camera.transform.up;

        // Projects points half a width along camera right and half a height along camera up. The
        // distance of each from the center in viewport space is the half size, which works for
        // perspective and orthographic cameras alike.
        Vector3 viewportRight = camera.WorldToViewportPoint(worldPos + right * (width * 0.5f));
        Vector3 viewportUp = camera.WorldToViewportPoint(worldPos + up * (height * 0.5f));

        // Both offset points must lie beyond half the near clip distance. If not, halfW and halfH
        // stay 0 and the fallback below is used.
        bool rightOk = viewportRight.z > camera.nearClipPlane * 0.5f;
        bool upOk = viewportUp.z > camera.nearClipPlane * 0.5f;

        if (rightOk && upOk)
        {
            halfW = Mathf.Abs(viewportRight.x - viewportCenter.x);
            halfH = Mathf.Abs(viewportUp.y - viewportCenter.y);
        }

        // Zero, NaN or infinite results switch to the field-of-view approximation.
        if (halfW < 0.0001f || halfH < 0.0001f || float.IsNaN(halfW) || float.IsNaN(halfH) || float.IsInfinity(halfW) || float.IsInfinity(halfH))
        {
            ComputeViewportHalfSizeFromFov(camera, eyeDepth, out halfW, out halfH);
        }
    }

    /// <summary>視野角（または正射影サイズ）から viewport 半幅/半高さを近似する（フォールバック）。</summary>
    private void ComputeViewportHalfSizeFromFov(Camera camera, float eyeDepth, out float halfW, out float halfH)
    {
        float viewHeight;
        float viewWidth;

        if (camera.orthographic)
        {
            // Orthographic view size depends only on orthographicSize, so eyeDepth is unused here.
            viewHeight = camera.orthographicSize * 2f;
            viewWidth = viewHeight * camera.aspect;
        }
        else
        {
            float halfFovRad = camera.fieldOfView * 0.5f * Mathf.Deg2Rad;
            // For example, a 60° field of view at depth 2 gives a view height of 2·2·tan30° ≈
            // 2.31. A height of 0.3 then gives halfH ≈ 0.15/2.31 ≈ 0.065 viewport units.
            viewHeight = 2f * eyeDepth * Mathf.Tan(halfFovRad);
            viewWidth = viewHeight * camera.aspect;
        }

        // A view size at or below 0.0001 yields 0. The caller then drops the region in WorldSpace
        // mode or raises it to the minimum in WorldSpaceClamped mode.
        halfW = viewWidth > 0.0001f ? (width * 0.5f) / viewWidth : 0f;
        halfH = viewHeight > 0.0001f ? (height * 0.5f) / viewHeight : 0f;
    }
}
