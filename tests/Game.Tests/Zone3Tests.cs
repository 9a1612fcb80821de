using UnityEngine;
using UnityStandIn;
using Xunit;

public class Zone3Tests
{
    public Zone3Tests() => Host.Reset();

    static MeshCollider Wall(Component ramp, string name) => ramp.transform.Find(name)?.GetComponent<MeshCollider>();

    static void AssertAllFaceUp(Mesh mesh)
    {
        Vector3[] v = mesh.vertices;
        int[] t = mesh.triangles;
        for (int i = 0; i < t.Length; i += 3)
            Assert.True(Vector3.Cross(v[t[i + 1]] - v[t[i]], v[t[i + 2]] - v[t[i]]).y > 0f);
    }

    // Job 7
    [Fact]
    public void SpiralWalkRampBuildsFloorAndWallCollidersRebuildsThemOnChangeAndReleasesThemOnDisable()
    {
        var ramp = Scene.Add<Zone3SpiralWalkRamp>("WalkRamp").With();
        var floor = ramp.GetComponent<MeshCollider>();
        MeshCollider inner = Wall(ramp, Zone3SpiralWalkRamp.InnerWallObjectName);
        MeshCollider outer = Wall(ramp, Zone3SpiralWalkRamp.OuterWallObjectName);
        Mesh firstFloor = floor.sharedMesh;

        // Defaults: radii 1.4..3.6, heights 0..3.2 lifted by 0.03, walls 1.2 high and 0.08 thick.
        Assert.Same(firstFloor, ramp.GetComponent<MeshFilter>().sharedMesh);
        Assert.False(floor.isTrigger || floor.convex);
        Assert.Equal(0.03f, floor.bounds.min.y, 3);
        Assert.Equal(3.23f, floor.bounds.max.y, 3);
        Assert.Equal(3.6f, floor.bounds.max.x, 3);
        Assert.Equal(1.4f, inner.bounds.max.x, 3);
        Assert.Equal(3.68f, outer.bounds.max.x, 3);
        Assert.Equal(4.43f, outer.bounds.max.y, 3);
        Assert.False(inner.isTrigger || outer.isTrigger);

        ramp.ApplyAutoFit(Vector3.zero, 2f, 5f, 0f, 180f, 1f, 4f, false);
        Host.Frame();
        Assert.True(firstFloor == null);
        Assert.Equal(5f, floor.bounds.max.x, 3);
        Assert.Equal(1.03f, floor.bounds.min.y, 3);
        Assert.Equal(5.08f, outer.bounds.max.x, 3);

        Mesh built = floor.sharedMesh, innerMesh = inner.sharedMesh;
        ramp.enabled = false;
        Host.Frame();
        Assert.Null(floor.sharedMesh);
        Assert.Null(ramp.GetComponent<MeshFilter>().sharedMesh);
        Assert.Null(inner.sharedMesh);
        Assert.Null(outer.sharedMesh);
        Assert.True(built == null && innerMesh == null);
    }

    [Fact]
    public void SpiralWalkRampTurnsTheWayItIsSetAndDropsATurnedOffWall()
    {
        var ramp = Scene.Add<Zone3SpiralWalkRamp>("WalkRamp").With(("generateOuterWall", false));
        Host.Frame();
        Assert.Null(ramp.transform.Find(Zone3SpiralWalkRamp.OuterWallObjectName));

        // 0..90 set clockwise sweeps to -90: the floor lies on the -Z side.
        ramp.ApplyAutoFit(Vector3.zero, 1f, 2f, 0f, 90f, 0f, 1f, true);
        var floor = ramp.GetComponent<MeshCollider>();
        Assert.Equal(-90f, ramp.EffectiveEndAngleDeg, 3);
        Assert.Equal(-2f, floor.bounds.min.z, 3);
        Assert.Equal(0f, floor.bounds.max.z, 3);
        AssertAllFaceUp(floor.sharedMesh);
    }

    // Job 8
    [Fact]
    public void SpiralRampGeneratorBuildsAnUpFacingCollisionOnlyRampWithClampedSegments()
    {
        var generator = Scene.Add<SpiralRampGenerator>("SpiralRamp");
        var renderer = generator.gameObject.AddComponent<MeshRenderer>();
        generator.With(("segments", 100));
        var filter = generator.GetComponent<MeshFilter>();
        var collider = generator.GetComponent<MeshCollider>();

        Mesh mesh = filter.sharedMesh;
        Assert.Same(mesh, collider.sharedMesh);
        Assert.False(collider.convex);
        Assert.False(renderer.enabled);
        Assert.Equal(48 * 6, mesh.triangles.Length);
        Assert.Equal(2f, collider.bounds.max.y, 3);
        AssertAllFaceUp(mesh);

        // Turning the other way still faces up; too few segments become 32.
        generator.Configure(1f, 3f, 0f, 4f, 90f, -270f, 10);
        generator.Rebuild();
        Assert.Equal(32 * 6, filter.sharedMesh.triangles.Length);
        Assert.Same(filter.sharedMesh, collider.sharedMesh);
        AssertAllFaceUp(filter.sharedMesh);
    }
}
