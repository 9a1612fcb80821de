/*
 * Static helpers that build meshes around the Y axis: a flat spiral ramp surface, a thick annular
 * wedge, and a boxed guard strip along a spiral. Each builder samples evenly spaced fractions of
 * the sweep with PointOnRing, lerping height from y0 to y1. It stores a fixed group of vertices
 * per cross section and stitches consecutive groups into quads. Up- and down-facing quads choose
 * their winding from a cross product, so they face correctly for either sweep direction; the other
 * quads use a fixed winding. Every mesh is returned with normals and bounds recalculated.
 */
using UnityEngine;
using System;

/// <summary>
/// 螺旋スロープ・環形扇形・螺旋ガードのメッシュ生成
/// Y軸を上方向とし，角度は Y 軸周りに回転する
/// </summary>
public static class SpiralStairMeshUtil
{
    /// <summary>
    /// Angle 0 lies on +X and 90 degrees on +Z; for example, at radius 2 an angle of 90 gives (0,
    /// y, 2).
    /// </summary>
    public static Vector3 PointOnRing(float angleDeg, float radius, float y)
    {
        float ar = angleDeg * Mathf.Deg2Rad;
        return new Vector3(Mathf.Cos(ar) * radius, y, Mathf.Sin(ar) * radius);
    }

    /// <summary>
    /// Returns the heading from one point to another on the XZ plane, in PointOnRing's convention,
    /// ignoring height. Points closer than 0.01 horizontally return 0. For example, from the origin
    /// to (0, 5, 3) gives 90.
    /// </summary>
    public static float AngleTowardDeg(Vector3 from, Vector3 toward)
    {
        Vector3 d = toward - from;
        d.y = 0f;
        if (d.sqrMagnitude < 0.0001f) return 0f;
        return Mathf.Atan2(d.z, d.x) * Mathf.Rad2Deg;
    }

    /// <summary>
    /// 内径から外径までの幅を持ち，開始角度から指定角度だけ進みながら連続的に登る単一の螺旋歩行面。
    /// </summary>
    public static Mesh BuildContinuousRamp(float innerR, float outerR,
        float y0, float y1, float startAngleDeg, float sweepDeg, int segments)
    {
        // Clamped to 32–48 divisions, giving 33 to 49 cross sections of two vertices each (inner,
        // then outer) and six indices per span.
        int arcDivs = Mathf.Clamp(segments, 32, 48);
        int arcVerts = arcDivs + 1;

        var verts = new Vector3[arcVerts * 2];
        var uvs = new Vector2[verts.Length];
        int[] tris = new int[arcDivs * 6];
        for (int i = 0; i < arcVerts; i++)
        {
            // a runs from 0 to 1, so the first section sits at startAngleDeg and y0 and the last
            // at startAngleDeg + sweepDeg and y1. UV v follows a, and u is 0 on the inner edge and
            // 1 on the outer.
            float a = (float)i / arcDivs;
            float ang = startAngleDeg + sweepDeg * a;
            float y = Mathf.Lerp(y0, y1, a);
            verts[i * 2] = PointOnRing(ang, innerR, y);
            verts[i * 2 + 1] = PointOnRing(ang, outerR, y);
            uvs[i * 2] = new Vector2(0f, a);
            uvs[i * 2 + 1] = new Vector2(1f, a);
        }

        int ti = 0;
        for (int i = 0; i < arcDivs; i++)
        {
            int i00 = i * 2, i01 = i * 2 + 1;
            int i10 = (i + 1) * 2, i11 = (i + 1) * 2 + 1;
            AddUpFacingQuad(tris, ref ti, verts, i00, i01, i10, i11);
        }

        var m = new Mesh { vertices = verts, uv = uvs, triangles = tris };
        m.RecalculateNormals();
        m.RecalculateBounds();
        return m;
    }

    /// <summary>
    /// 環形扇形: angle0 から angle1 までの角度区間で，高さを y0 から y1 へ変化させる板
    /// 引数 arcDivs: この環形扇形の扇分割数（最低 2）
    /// 引数 thickness: 環形扇形の板厚。歩行面からこの高さだけ下側へ押し出して厚みを付ける
    /// </summary>
    public static Mesh BuildAnnularWedge(
        float innerR, float outerR,
        float angle0, float angle1,
        float y0, float y1,
        float thickness,
        int arcDivs)
    {
        // Uses at least two divisions. Each section holds four vertices: top inner, top outer,
        // bottom inner, bottom outer. Thickness is raised to at least 0.04.
        int divs = Mathf.Max(2, arcDivs);
        int arcVerts = divs + 1;
        int vertCount = arcVerts * 4;
        var verts = new Vector3[vertCount];
        var uvs = new Vector2[vertCount];
        float th = Mathf.Max(0.04f, thickness);
        // 上面 下面 外側面 内側面 と 両端面分
        int[] tris = new int[divs * 8 * 3 + 12];

        for (int ai = 0; ai < arcVerts; ai++)
        {
            float a = (float)ai / divs;
            float ang = Mathf.LerpUnclamped(angle0, angle1, a);
            float yTop = Mathf.Lerp(y0, y1, a);
            float yBot = yTop - th;
            int s = ai * 4;
            // 上面 と 下面
            verts[s] = PointOnRing(ang, innerR, yTop);
            verts[s + 1] = PointOnRing(ang, outerR, yTop);
            verts[s + 2] = PointOnRing(ang, innerR, yBot);
            verts[s + 3] = PointOnRing(ang, outerR, yBot);

            uvs[s] = new Vector2(0f, a);
            uvs[s + 1] = new Vector2(1f, a);
            uvs[s + 2] = new Vector2(0f, a);
            uvs[s + 3] = new Vector2(1f, a);
        }

        int ti = 0;
        for (int ai = 0; ai < divs; ai++)
        {
            int s = ai * 4;
            int n = (ai + 1) * 4;
            AddUpFacingQuad(tris, ref ti, verts, s, s + 1, n, n + 1);
            AddDownFacingQuad(tris, ref ti, verts, s + 2, s + 3, n + 2, n + 3);
            // 外側面 と 内側面
            AddQuadRaw(tris, ref ti, s + 1, s + 3, n + 1, n + 3);
            AddQuadRaw(tris, ref ti, s + 2, s, n + 2, n);
        }
        // f is the first vertex of the last section; one cap closes section 0 and the other closes
        // that last section.
        int f = divs * 4;
        AddQuadRaw(tris, ref ti, 0, 2, 1, 3); // 板おもて
        AddQuadRaw(tris, ref ti, f + 1, f + 3, f, f + 2); // 板うら

        Mesh m = new Mesh { vertices = verts, uv = uvs };
        int[] used = new int[ti];
        Array.Copy(tris, used, ti);
        m.triangles = used;
        m.RecalculateNormals();
        m.RecalculateBounds();
        return m;
    }

    private static void AddUpFacingQuad(int[] tris, ref int ti,
        Vector3[] verts, int i0, int i1, int i2, int i3)
    {
        // n is the normal the order (i0, i2, i1) would give. When it points down, the other
        // winding is written, so the quad faces up whichever way the sweep turns.
        Vector3 n = Vector3.Cross(verts[i2] - verts[i0], verts[i1] - verts[i0]);
        if (n.y >= 0f)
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

    private static void AddDownFacingQuad(int[] tris, ref int ti,
        Vector3[] verts, int i0, int i1, int i2, int i3)
    {
        // Mirror of AddUpFacingQuad: the winding is chosen so the quad's normal has y of zero or
        // below.
        Vector3 n = Vector3.Cross(verts[i2] - verts[i0], verts[i1] - verts[i0]);
        if (n.y <= 0f)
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

    /// <summary>
    /// Writes triangles (i0, i2, i1) and (i1, i2, i3) with no orientation check, so the caller's
    /// vertex order alone decides which side faces out.
    /// </summary>
    private static void AddQuadRaw(int[] tris, ref int ti,
        int i0, int i1, int i2, int i3)
    {
        tris[ti++] = i0; tris[ti++] = i2; tris[ti++] = i1;
        tris[ti++] = i1; tris[ti++] = i2; tris[ti++] = i3;
    }

    /// <summary>
    /// 螺旋に沿った壁状のガード用メッシュ。
    /// 歩行面の高さから height だけ上へ伸ばし，外表面・内表面・上面・下面を持つ。
    /// </summary>
    public static Mesh BuildSpiralOuterGuard(float innerR, float outerR,
    float y0, float y1, float startAngleDeg, float sweepDeg,
    int segments, float height)
    {
        // Uses at least four divisions and has no upper clamp, unlike the ramp. Height is raised
        // to at least 0.4. Each section holds bottom and top vertices at both radii.
        int arcDivs = Mathf.Max(4, segments);
        int arcVerts = arcDivs + 1;
        var verts = new Vector3[arcVerts * 4];
        var uvs = new Vector2[arcVerts * 4];

        float h = Mathf.Max(0.4f, height);

        for (int ai = 0; ai < arcVerts; ai++)
        {
            float a = (float)ai / arcDivs;
            float ang = startAngleDeg + sweepDeg * a;
            float y = Mathf.Lerp(y0, y1, a);

            int s = ai * 4;

            verts[s] = PointOnRing(ang, innerR, y); // 下内
            verts[s + 1] = PointOnRing(ang, outerR, y); // 下外
            verts[s + 2] = PointOnRing(ang, innerR, y + h); // 上内
            verts[s + 3] = PointOnRing(ang, outerR, y + h); // 上外

            uvs[s] = new Vector2(0f, a);
            uvs[s + 1] = new Vector2(1f, a);
            uvs[s + 2] = new Vector2(0f, a);
            uvs[s + 3] = new Vector2(1f, a);
        }

        // Four quads per division make 24 indices; both ends of the strip are left open.
        int[] tris = new int[arcDivs * 24];
        int ti = 0;

        for (int i = 0; i < arcDivs; i++)
        {
            int s = i * 4;
            int n = (i + 1) * 4;

            // 外表面
            // For a positive sweep this faces away from the axis, and the inner one toward it.
            AddQuadRaw(tris, ref ti, s + 3, s + 1, n + 3, n + 1);

            // 内表面
            AddQuadRaw(tris, ref ti, s, s + 2, n, n + 2);

            // 上面
            AddQuadRaw(tris, ref ti, s + 2, s + 3, n + 2, n + 3);

            // 下面
            AddQuadRaw(tris, ref ti, s + 1, s, n + 1, n);
        }

        var m = new Mesh { vertices = verts, uv = uvs, triangles = tris };
        m.RecalculateNormals();
        m.RecalculateBounds();
        return m;
    }
}
