/*
 * Drives a mixed batch of gameplay, rendering and UI scripts through the test host. Each test
 * builds its objects with the Scene helpers, sets serialized fields through With before
 * activation, and advances simulated time with Host.Run, Frame or Tap. It then asserts on the
 * positions, speeds, fields, sounds or logs that result. The steps inside a test build on one
 * another, so each later assertion depends on the state the earlier steps left behind. The Enemy,
 * Can and Drop helpers set up pathfinding enemies and falling cans that several steps reuse.
 */
using System.Collections.Generic;
using System.Linq;
using Highlighters;
using Opsive.Shared.Input;
using Pathfinding;
using PellaRen.BetterFog.Core;
using PellaRen.Demo;
using UnityEngine;
using UnityEngine.UI;
using UnityStandIn;
using Xunit;

public class RemainingBehaviourTests
{
    /// <summary>
    /// xUnit creates a new instance for every test, so this constructor resets the shared host
    /// before each one.
    /// </summary>
    public RemainingBehaviourTests() => Host.Reset();

    /// <summary>
    /// The AIPath goes onto the same still-inactive object, so it is already present when a later
    /// With wakes the enemy script. maxSpeed is the starting speed that the assertions compare
    /// against.
    /// </summary>
    static T Enemy<T>(float maxSpeed, out AIPath path) where T : MonoBehaviour
    {
        var enemy = Scene.Add<T>("Enemy");
        path = enemy.gameObject.AddComponent<AIPath>();
        path.maxSpeed = maxSpeed;
        return enemy;
    }

    [Fact]
    public void AStarChasersStopShortChaseInRangeAndRunWhileTheySeeThePlayer()
    {
        Transform target = Scene.Point("Target", new Vector3(5f, 0f, 0f));
        var chaser = Enemy<EnemyChaseSimple>(2f, out _).With(("target", target));
        // At 2 m/s, three seconds would carry the chaser 6 m, but it stops 1.2 m short of the
        // target at x 5, which is x 3.8.
        Host.Run(3f);
        Scene.Near(new Vector3(3.8f, 0f, 0f), chaser.transform.position);
        target.position = new Vector3(3.8f, 0f, 1f); // inside the stop distance: no new goal
        Host.Run(1f);
        Scene.Near(new Vector3(3.8f, 0f, 0f), chaser.transform.position);
        // The target jumps far away, and after half a second of walking the test captures wherever
        // the chaser has reached.
        target.position = new Vector3(10f, 0f, 0f);
        Host.Run(0.5f);
        Vector3 halted = chaser.transform.position; // walking on when the target comes close: it stops there
        target.position = halted + new Vector3(0.5f, 0f, 0f);
        Host.Run(1f);
        Scene.Near(halted, chaser.transform.position);

        // The second enemy is placed at z 20, clear of the first. With the player 12 m away it
        // stays idle; at 9 m it starts moving at speed 5.
        Transform player = Scene.Point("Player", new Vector3(12f, 0f, 20f));
        var searcher = Enemy<EnemySearchChaseSimple>(1f, out AIPath search).With(("player", player));
        searcher.transform.position = new Vector3(0f, 0f, 20f);
        Host.Run(0.5f);
        Assert.False(search.canMove);
        player.position = new Vector3(9f, 0f, 20f);
        Host.Run(0.5f);
        Assert.True(search.canMove);
        Assert.Equal(5f, search.maxSpeed);
        Assert.True(searcher.transform.position.x > 2f);
        player.position = new Vector3(30f, 0f, 20f); // beyond 1.5 times the search radius
        // One frame lets the searcher react to the distant player. The position captured after
        // that frame must not change during the next half second.
        Host.Frame();
        Vector3 stopped = searcher.transform.position;
        Host.Run(0.5f);
        Assert.False(search.canMove);
        Assert.Equal(1.5f, search.maxSpeed);
        Assert.Equal(stopped, searcher.transform.position);

        // The watcher sits at z -40 with identity rotation, facing +z, and the player stands 6 m
        // ahead. The wall on layer 12 is past the player, so it does not block the line of sight.
        // The obstacleMask holds only layer 12.
        Transform seen = Scene.Point("Player", new Vector3(0f, 1.5f, -34f));
        var watcher = Enemy<EnemySimpleAI>(1f, out AIPath aiPath);
        watcher.transform.position = new Vector3(0f, 0f, -40f);
        var animator = watcher.gameObject.AddComponent<Animator>();
        var wall = Scene.Box("Wall", new Vector3(0f, 1.5f, -31f), new Vector3(4f, 4f, 1f)); // behind the player
        wall.gameObject.layer = 12;
        wall.gameObject.SetActive(true);
        watcher.With(("player", seen), ("aiPath", aiPath), ("animator", animator), ("obstacleMask", (LayerMask)(1 << 12)));
        Host.Run(0.5f);
        Assert.Equal(4f, aiPath.maxSpeed);
        // Seeing the player sets the path speed to 4, and the same value is written to the
        // animator's Speed float.
        Assert.Equal(4f, animator.GetFloat("Speed"), 2);
        seen.position = new Vector3(-6f, 1.5f, -40f); // out of the cone: walks on to the last goal
        Host.Run(0.5f);
        Assert.Equal(1.5f, aiPath.maxSpeed);
        Assert.Equal(1.5f, animator.GetFloat("Speed"), 2);

        // Sent sideways, it faces its run and chases a player straight ahead of it.
        aiPath.destination = watcher.transform.position + new Vector3(-20f, 0f, 0f);
        // Half a second of running toward -x turns the watcher that way, so a player 5 m further
        // along -x is in front of it.
        Host.Run(0.5f);
        seen.position = watcher.transform.position + new Vector3(-5f, 1.5f, 0f);
        Host.Run(0.5f);
        Assert.Equal(4f, aiPath.maxSpeed);
    }

    [Fact]
    public void MosaicTargetGivesViewportDataInViewAndNothingBehindOrDisabled()
    {
        // The expected numbers assume the camera's 60 degree vertical field of view and a 1920 by
        // 1080 screen.
        var camera = Scene.Add<Camera>("Camera").With();
        var target = Scene.Add<MosaicTarget>("Face").With();
        target.transform.position = new Vector3(0f, 0f, 2f);
        Assert.Contains(target, MosaicManager.Targets);
        // 0.30 m at 2 m in a 60 degree view, in half pixels of the 1080 high screen.
        float worldHalf = 0.15f / (4f * Mathf.Tan(30f * Mathf.Deg2Rad)) * 1080f;

        target.SizeMode = MosaicTarget.MosaicSizeMode.WorldSpace;
        // At 2 m the view is 2 * 2 * tan 30 ≈ 2.31 m tall, so 0.15 m is 0.15 / 2.31 * 1080 ≈ 70.1
        // pixels. A target straight ahead lands at the viewport centre.
        Assert.True(target.TryBuildScreenMosaic(camera, out MosaicScreenData data));
        Assert.Equal(new Vector2(0.5f, 0.5f), data.viewportCenter);
        Assert.Equal(2f, data.eyeDepth, 3);
        Assert.Equal(worldHalf, data.screenHalfSizePixels.x, 2);
        Assert.Equal(worldHalf, data.screenHalfSizePixels.y, 2);
        Assert.Equal(worldHalf / 1080f, data.viewportHalfSize.y, 4);

        target.SizeMode = MosaicTarget.MosaicSizeMode.WorldSpaceClamped;
        // Clamping caps only the width: a 100 pixel maximum gives a half width of 50, while the
        // height keeps the unclamped 70.1.
        target.MaximumScreenWidth = 100f;
        Assert.True(target.TryBuildScreenMosaic(camera, out data));
        Assert.Equal(50f, data.screenHalfSizePixels.x, 3);
        Assert.Equal(worldHalf, data.screenHalfSizePixels.y, 2);

        target.SizeMode = MosaicTarget.MosaicSizeMode.FixedScreenPixels;
        target.FixedScreenWidth = 80f;
        target.FixedScreenHeight = 40f;
        target.ScreenRotation = 45f;
        // An 80 by 40 box has half extents of 40 and 20. Rotated 45 degrees, its axis-aligned half
        // extent is 40 cos 45 + 20 sin 45 = 60 cos 45 on both axes. Dividing by 1920 and 1080
        // turns that into viewport units.
        Assert.True(target.TryBuildScreenMosaic(camera, out data));
        float rotatedHalf = 60f * Mathf.Cos(45f * Mathf.Deg2Rad); // about 42.4 pixels each way
        Assert.Equal(rotatedHalf / 1920f, data.viewportHalfSize.x, 4);
        Assert.Equal(rotatedHalf / 1080f, data.viewportHalfSize.y, 4);
        Assert.Equal(0.5f - rotatedHalf / 1920f, data.viewportMin.x, 4);

        // A target behind the camera yields no data.
        target.transform.position = new Vector3(0f, 0f, -2f);
        Assert.False(target.TryBuildScreenMosaic(camera, out _));
        target.transform.position = new Vector3(0f, 0f, 2f);
        // Two ways of switching the target off are checked in turn. Only disabling the component
        // (lowercase enabled) is also checked for removal from MosaicManager.Targets.
        target.Enabled = false;
        Assert.False(target.TryBuildScreenMosaic(camera, out _));
        target.Enabled = true;
        target.enabled = false;
        Assert.False(target.TryBuildScreenMosaic(camera, out _));
        Assert.DoesNotContain(target, MosaicManager.Targets);

        // The head bone of a humanoid animator, seen by an orthographic camera 2 m high each way.
        target.enabled = true;
        Transform head = Scene.Point("Head", new Vector3(1f, 1f, 5f));
        target.Animator = Scene.Add<Animator>("Body").With(("humanBones", new Dictionary<HumanBodyBones, Transform> { [HumanBodyBones.Head] = head }));
        (target.Mode, target.HumanoidBone, target.SizeMode) = (MosaicTarget.TargetMode.HumanoidBone, HumanBodyBones.Head, MosaicTarget.MosaicSizeMode.WorldSpace);
        (camera.orthographic, camera.orthographicSize) = (true, 2f);
        // An orthographic size of 2 means 2 m above and below the centre, so the head at y 1 maps
        // to 0.5 + 1/4 = 0.75. The half width is 2 * 1920 / 1080 m, so x 1 maps to 0.5 + 0.25 *
        // 1080 / 1920 ≈ 0.64. The size, 0.15 / 4 * 1080 = 40.5 pixels, does not depend on depth.
        Assert.True(target.TryBuildScreenMosaic(camera, out data));
        Assert.Equal(0.5f + 0.25f * 1080f / 1920f, data.viewportCenter.x, 4);
        Assert.Equal(0.75f, data.viewportCenter.y, 4);
        Assert.Equal(0.15f / 4f * 1080f, data.screenHalfSizePixels.y, 2);
    }

    [Fact]
    public void FloatingObjectsBobSlideAndSpin()
    {
        var bob = Scene.Add<FloatingObject>("Bob").With();
        bob.transform.position = new Vector3(0f, 1f, 0f);
        // The slider moves between local x -1 and 3, and the bob and coin each range 0.5 m above
        // and below their start height of 1.
        var slider = Scene.Add<ObjectOscilate>("Slider").With(("minX", -1f), ("maxX", 3f), ("speed", 0.5f));
        slider.transform.position = new Vector3(0f, 2f, 5f);
        var coin = Scene.Add<FloatingCoin>("Coin").With(("floatSpeed", 1f));
        coin.transform.position = new Vector3(4f, 1f, 0f);

        float bobLow = 9f, bobHigh = -9f, slideLow = 9f, slideHigh = -9f, coinLow = 9f, coinHigh = -9f;
        // Over 420 frames each object reaches both ends of its motion. The running minimum and
        // maximum record those ends.
        for (int i = 0; i < 420; i++)
        {
            Host.Frame();
            bobLow = Mathf.Min(bobLow, bob.transform.position.y);
            bobHigh = Mathf.Max(bobHigh, bob.transform.position.y);
            slideLow = Mathf.Min(slideLow, slider.transform.localPosition.x);
            slideHigh = Mathf.Max(slideHigh, slider.transform.localPosition.x);
            coinLow = Mathf.Min(coinLow, coin.transform.position.y);
            coinHigh = Mathf.Max(coinHigh, coin.transform.position.y);
        }
        Assert.Equal(0.5f, bobLow, 2);
        Assert.Equal(1.5f, bobHigh, 2);
        Assert.Equal(-1f, slideLow, 1);
        Assert.Equal(3f, slideHigh, 1);
        // Only x may change on the slider; its y and z stay where they were placed.
        Assert.Equal(new Vector2(2f, 5f), new Vector2(slider.transform.position.y, slider.transform.position.z));
        Assert.Equal(0.5f, coinLow, 2);
        Assert.Equal(1.5f, coinHigh, 2);
        // The coin's yaw follows 100 degrees per second of Time.time. DeltaAngle compares the two
        // across the 360 degree wrap.
        Assert.True(Mathf.Abs(Mathf.DeltaAngle(100f * Time.time, coin.transform.eulerAngles.y)) < 0.5f);
    }

    [Fact]
    public void HighlighterSceneShowsOneObjectAtATimeAndWraps()
    {
        var shown = new List<GameObject> { new GameObject("A"), new GameObject("B"), new GameObject("C") };
        var label = Scene.Add<Text>("Label").With();
        var manager = Scene.Add<TestSceneManager>("Manager").With(("objectsToShow", shown), ("text", label));
        // Formats the state as the names of the active objects followed by the label, for example
        // "A 1 / 3".
        string Visible() => string.Join(",", shown.Where(g => g.activeSelf).Select(g => g.name)) + " " + label.text;

        // The first frame shows only the first object, with the label counting from 1.
        Host.Frame();
        Assert.Equal("A 1 / 3", Visible());
        Host.Tap(KeyCode.RightArrow);
        Assert.Equal("B 2 / 3", Visible());
        // From B, two taps right go to C and then wrap to A. Left from A wraps back to C.
        Host.Tap(KeyCode.RightArrow);
        Host.Tap(KeyCode.RightArrow);
        Assert.Equal("A 1 / 3", Visible());
        Host.Tap(KeyCode.LeftArrow);
        Assert.Equal("C 3 / 3", Visible());
        // The public Next and Previous methods wrap the same way as the keys once a frame has run.
        manager.Next();
        Host.Frame();
        Assert.Equal("A 1 / 3", Visible());
        manager.Previous();
        Host.Frame();
        Assert.Equal("C 3 / 3", Visible());
    }

    [Fact]
    public void DynamicBonePlaneMovesParticlesOnTheWrongSideOntoThePlane()
    {
        var plane = Scene.Add<DynamicBonePlaneCollider>("Floor");
        plane.transform.position = new Vector3(0f, 1f, 0f);
        plane.With(("m_Center", new Vector3(0f, 0.5f, 0f))); // the plane at y 1.5, facing up
        // Prepare is called before Collide, which works against the plane it sets up.
        plane.Prepare();

        Vector3 below = new Vector3(2f, 1.3f, 0f), above = new Vector3(2f, 2f, 0f);
        // A particle at y 1.3 is under the plane, so Collide returns true and moves it onto y 1.5.
        // The particle at y 2 is already on the open side, so Collide leaves it untouched and
        // returns false.
        Assert.True(plane.Collide(ref below, 0.1f));
        Scene.Near(new Vector3(2f, 1.5f, 0f), below);
        Assert.False(plane.Collide(ref above, 0.1f));
        Assert.Equal(new Vector3(2f, 2f, 0f), above);

        // With the Inside bound the sides swap. Below is reset to a point under the plane, and now
        // the particle above is pushed down to 1.5 while the one below stays put.
        plane.m_Bound = DynamicBoneColliderBase.Bound.Inside;
        below = new Vector3(0f, 1f, 0f);
        Assert.True(plane.Collide(ref above, 0.1f));
        Scene.Near(new Vector3(2f, 1.5f, 0f), above);
        Assert.False(plane.Collide(ref below, 0.1f));
        Assert.Equal(new Vector3(0f, 1f, 0f), below);
    }

    [Fact]
    public void FollowCameraSettlesBehindAndAboveItsTargetLookingAtIt()
    {
        Transform target = Scene.Point("Player", new Vector3(2f, 1f, 3f));
        var follow = Scene.Add<smoothFollow>("Camera").With(("target", target));
        follow.transform.position = new Vector3(10f, 0f, 10f);
        Host.Run(5f);
        // After 5 s the camera rests 10 m behind the target along its facing (z 3 - 10 = -7) and 5
        // m above it (y 1 + 5 = 6).
        Scene.Near(new Vector3(2f, 6f, -7f), follow.transform.position);
        Scene.Near((target.position - follow.transform.position).normalized, follow.transform.forward);

        // Yawing the target 90 degrees turns its forward to +x, so behind it becomes x 2 - 10 = -8
        // at the target's z of 3.
        target.rotation = Quaternion.Euler(0f, 90f, 0f);
        Host.Run(5f);
        Scene.Near(new Vector3(-8f, 6f, 3f), follow.transform.position);
        Scene.Near((target.position - follow.transform.position).normalized, follow.transform.forward);
    }

    [Fact]
    public void ResetPositionSnapsBackOnlyWhenPushedTooFar()
    {
        var crate = Scene.Add<ResetPosition>("Crate").With();
        // With activated the crate at the origin, but the position it snaps back to is (1, 0, 1),
        // so the Frame after this move is what fixes the home point.
        crate.transform.position = new Vector3(1f, 0f, 1f);
        Host.Frame();
        // A 4 m push is tolerated, while a 5.5 m push returns the crate home.
        crate.transform.position = new Vector3(1f, 0f, 5f);
        Host.Frame();
        Assert.Equal(new Vector3(1f, 0f, 5f), crate.transform.position);
        crate.transform.position = new Vector3(1f, 0f, 6.5f);
        Host.Frame();
        Assert.Equal(new Vector3(1f, 0f, 1f), crate.transform.position);
    }

    static CanRollSound Can(float x, bool onlyOnce, AudioClip impact, AudioClip rolling)
    {
        // The can starts 3 m up with gravity off, so it moves only when Drop or the test sets its
        // velocity.
        var can = Scene.Box("Can", new Vector3(x, 3f, 0f), Vector3.one).gameObject.AddComponent<CanRollSound>();
        can.With(("impactClip", impact), ("rollingClip", rolling), ("impactOnlyOnce", onlyOnce));
        can.GetComponent<Rigidbody>().useGravity = false;
        return can;
    }

    /// <summary>Hits the floor at this speed for one physics step, then lifts the can off it.</summary>
    static void Drop(CanRollSound can, float speed)
    {
        var body = can.GetComponent<Rigidbody>();
        Vector3 at = body.position;
        // At y 0.45 the bottom of the unit box is at -0.05, overlapping the top of the floor at y
        // 0.
        body.position = new Vector3(at.x, 0.45f, 0f);
        body.velocity = new Vector3(0f, -speed, 0f);
        // One 0.02 s step registers the contact at the given downward speed. The next step runs
        // with the can back in the air and at rest.
        Host.Frame(0.02f);
        body.position = at;
        body.velocity = Vector3.zero;
        Host.Frame(0.02f);
    }

    [Fact]
    public void CanPlaysHardImpactsOncePerIntervalAndLoopsWhileRolling()
    {
        Scene.Box("Floor", new Vector3(0f, -0.5f, 0f), new Vector3(10f, 1f, 10f)).gameObject.SetActive(true);
        AudioClip impact = new AudioClip { name = "Impact" }, rolling = new AudioClip { name = "Roll" };
        var can = Can(0f, false, impact, rolling);
        var source = can.GetComponent<AudioSource>();
        Host.Frame();

        Drop(can, 3f);
        // The second contact comes about 0.04 s after the first, so it adds no sound. After a 0.2
        // s wait a third drop plays again, and a 0.5 m/s drop plays nothing, leaving two impacts.
        Drop(can, 3f); // within the interval
        Assert.Single(source.oneShots);
        Host.Run(0.2f);
        Drop(can, 3f);
        Host.Run(0.2f);
        Drop(can, 0.5f); // too soft
        Assert.Equal(new[] { impact, impact }, source.oneShots.Select(s => s.clip));

        // A sideways 1 m/s velocity with gravity off starts the rolling loop. Stopping the can
        // silences it by the next frame.
        can.GetComponent<Rigidbody>().velocity = new Vector3(1f, 0f, 0f);
        Host.Run(2f);
        Assert.True(source.isPlaying && source.loop && source.clip == rolling);
        can.GetComponent<Rigidbody>().velocity = Vector3.zero;
        Host.Frame();
        Assert.False(source.isPlaying);

        // Dropped on the floor: the roll loop plays as it falls, then it clanks, rests and goes quiet.
        var body = can.GetComponent<Rigidbody>();
        // Falling from y 3 counts as movement, so the roll clip plays. Landing adds the third
        // impact, and the can settles with its centre at 0.5, half its height above the floor top.
        body.useGravity = true;
        Host.Run(0.3f);
        Assert.True(source.isPlaying && source.clip == rolling);
        Host.Run(1.5f);
        Assert.Equal(3, source.oneShots.Count);
        Assert.Equal(0.5f, body.position.y, 3);
        Assert.False(source.isPlaying);

        // With impactOnlyOnce set, a second hard drop after the 0.2 s gap still leaves a single
        // one-shot. One frame of motion along z does not start the loop.
        var once = Can(-3f, true, impact, rolling);
        Host.Frame();
        Drop(once, 3f);
        Host.Run(0.2f);
        Drop(once, 3f);
        once.GetComponent<Rigidbody>().velocity = new Vector3(0f, 0f, 1f);
        Host.Frame();
        Assert.Single(once.GetComponent<AudioSource>().oneShots);
        Assert.False(once.GetComponent<AudioSource>().isPlaying);
    }

    [Fact]
    public void OpsiveLookLockEmptiesOrDisablesTheLookNamesAndRestoresThem()
    {
        var input = Scene.Add<PlayerInput>("Character").With();
        var proxy = Scene.Add<PlayerInputProxy>("Input").With(("m_PlayerInput", input));
        string Names() => input.HorizontalLookInputName + "|" + input.VerticalLookInputName;

        var look = Scene.Add<OpsiveLookLock>("LookLock").With(("m_PlayerInputProxy", proxy));
        // Locking twice and then unlocking once still restores "Mouse X" and "Mouse Y", so the
        // second lock does not overwrite the saved names with the empty ones.
        look.LockLook();
        look.LockLook();
        Assert.Equal("|", Names());
        look.UnlockLook();
        Assert.Equal("Mouse X|Mouse Y", Names());

        // The list collects log lines only from this point on, so the earlier OpsiveLookLock calls
        // are not counted.
        var logs = Scene.Logs(LogType.Log);
        var control = Scene.Add<OpsiveLookLockControl>("LookLockControl").With(("m_PlayerInputProxy", proxy));
        control.LockLook();
        control.LockLook();
        // The control variant writes DisabledLook into both names instead of emptying them. Only
        // one LockLook line is logged for the two calls, so a repeated lock logs nothing.
        Assert.Equal("DisabledLook|DisabledLook", Names());
        control.UnlockLook();
        Assert.Equal("Mouse X|Mouse Y", Names());
        Assert.Equal(new[] { "OpsiveLookLockControl : LockLook", "OpsiveLookLockControl : UnlockLook" }, logs);
    }

    [Fact]
    public void BetterFogHasABoldInspectorLabelAndRendererListsOnItsCamera()
    {
        // The shared label style is checked for bold 12-point text on a separate object from the
        // skin's default label.
        GUIStyle style = BetterFogUtility.centeredBoldLabel;
        Assert.Equal(FontStyle.Bold, style.fontStyle);
        Assert.Equal(12, style.fontSize);
        Assert.NotSame(GUI.skin.label, style);

        var fog = Scene.Add<BetterFogRenderers>("Main Camera").With();
        // No Camera is added here, yet one is expected on the object. Both renderer lists start
        // empty.
        Assert.NotNull(fog.GetComponent<Camera>());
        Assert.Empty(fog.depthRenderers);
        Assert.Empty(fog.fogOffsetRenderers);
    }
}
