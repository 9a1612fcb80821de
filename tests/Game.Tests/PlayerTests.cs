/*
 * Tests the first-person player rig: walking, crouching and jumping, mouse look, capture states,
 * head bob, the cup and water interaction, the flashlight's toggle, sway and heartbeat, and a key
 * logger. Player builds the rig inactive and puts a HeadBob on the camera and a flashlight under
 * it with FlashlightToggle and FlashlightSway. It then activates the body and runs 0.2 s so the
 * rig settles on the ground. The flashlight and light fields keep the latest rig's parts for the
 * tests that read them. Walk, Bob, MaxOver and Sway each turn a stretch of frames into one number
 * to assert on.
 */
using UnityEngine;
using UnityStandIn;
using Xunit;

public class PlayerTests
{
    public PlayerTests() => Host.Reset();

    Transform flashlight;
    Light light;

    /// <summary>The player rig with a head bob on the camera and a flashlight under it.</summary>
    Scene.PlayerRig Player(Transform enemy = null, AudioSource heartbeat = null)
    {
        // Built inactive so the enemy and heartbeat fields are set before the components on the
        // body are woken.
        var p = Scene.Player(Vector3.zero, active: false);
        p.Camera.gameObject.AddComponent<HeadBob>();
        flashlight = new GameObject("Flashlight").transform;
        flashlight.SetParent(p.Camera.transform, false);
        // This local position is the rest point the sway test measures from.
        flashlight.localPosition = new Vector3(0.3f, -0.2f, 0.4f);
        light = flashlight.gameObject.AddComponent<Light>();
        Host.Set(flashlight.gameObject.AddComponent<FlashlightToggle>(), "flashlightLight", light);
        var sway = flashlight.gameObject.AddComponent<FlashlightSway>();
        Host.Set(sway, "enemy", enemy);
        Host.Set(sway, "heartbeatSource", heartbeat);
        p.Body.gameObject.SetActive(true);
        Host.Run(0.2f);
        return p;
    }

    /// <summary>Holds the keys for a second and returns how far the player went forward.</summary>
    static float Walk(Scene.PlayerRig p, params KeyCode[] keys)
    {
        float start = p.Body.position.z;
        Scene.Hold(1f, keys);
        return p.Body.position.z - start;
    }

    [Fact]
    public void MovementWalksRunsCrouchesJumpsAndStopsWhenLocked()
    {
        var p = Player();
        // Walking covers about 3 units in a second, and sprinting goes more than half as far
        // again.
        float walk = Walk(p, KeyCode.W);
        Assert.InRange(walk, 2.8f, 3.2f);
        Assert.True(Walk(p, KeyCode.W, KeyCode.LeftShift) > walk * 1.5f);

        // C crouches to height 1 with the bottom still at 0, so the capsule shrinks from the top.
        // Crouched walking covers between 0.1 and 0.6 of a normal walk.
        Host.Tap(KeyCode.C);
        Host.Run(0.5f);
        Assert.True(p.Movement.IsCrouching);
        Assert.Equal(1f, p.Controller.height, 3);
        Assert.Equal(0f, p.Controller.bounds.min.y, 2);
        Assert.InRange(Walk(p, KeyCode.W), 0.1f, walk * 0.6f);
        // LeftControl also toggles crouch, back to height 2.
        Host.Tap(KeyCode.LeftControl);
        Host.Run(0.5f);
        Assert.Equal(2f, p.Controller.height, 3);

        // A jump is already rising within the tap, is above 0.5 after 0.3 s and is back on the
        // ground at 0 within 1.5 s more.
        Host.Tap(KeyCode.Space);
        Assert.True(p.Body.position.y > 0.05f);
        Host.Run(0.3f);
        Assert.True(p.Body.position.y > 0.5f);
        Host.Run(1.5f);
        Assert.Equal(0f, p.Body.position.y, 2);
        Assert.True(p.Controller.isGrounded);

        // With movement locked, W moves nothing and IsMoving stays false.
        p.State.SetCanMove(false);
        Assert.Equal(0f, Walk(p, KeyCode.W));
        Assert.False(p.Movement.IsMoving);
    }

    /// <summary>
    /// DeltaAngle maps localEulerAngles.x from 0..360 into -180..180, so a pitch of 280 reads as
    /// -80.
    /// </summary>
    static float Pitch(Transform pivot) => Mathf.DeltaAngle(0f, pivot.localEulerAngles.x);

    [Fact]
    public void MouseTurnsBodyAndClampedPivotUnlessLookIsLocked()
    {
        var p = Player();
        // 100 of horizontal mouse yaws the body by 10 degrees, a tenth of a degree per unit. A
        // very large vertical move stops the pivot at -80.
        Host.MoveMouse(100f, 0f);
        Host.Frame();
        Assert.Equal(10f, p.Body.eulerAngles.y, 2);
        Host.MoveMouse(0f, 5000f);
        Host.Frame();
        Assert.Equal(-80f, Pitch(p.Pivot), 2);

        // With look locked, neither angle changes.
        p.State.SetCanLook(false);
        Host.MoveMouse(100f, 300f);
        Host.Frame();
        Assert.Equal(10f, p.Body.eulerAngles.y, 2);
        Assert.Equal(-80f, Pitch(p.Pivot), 2);

        // A script turns the view, then hands it back: look goes on from that pose.
        p.Body.rotation = Quaternion.Euler(0f, 90f, 0f);
        p.Pivot.localRotation = Quaternion.Euler(20f, 0f, 0f);
        // ResetLookInstant takes the pose set here as its starting point. A mouse move of -50 then
        // adds 5 to the pitch, from 20 to 25, and the yaw stays at 90.
        p.Look.ResetLookInstant();
        p.State.SetCanLook(true);
        Host.MoveMouse(0f, -50f);
        Host.Frame();
        Assert.Equal(90f, p.Body.eulerAngles.y, 2);
        Assert.Equal(25f, Pitch(p.Pivot), 2);
    }

    [Fact]
    public void CapturedPlayerNeitherMovesNorLooksUntilReleased()
    {
        var p = Player();
        // While captured, W does not move the player and the mouse does not turn it.
        p.State.EnterCaptured_QTE();
        Assert.True(p.State.IsCaptured);
        Host.MoveMouse(100f, 0f);
        Assert.Equal(0f, Walk(p, KeyCode.W));
        Assert.Equal(0f, p.Body.eulerAngles.y, 2);

        // Leaving capture returns the phase to Carry, and walking works again.
        p.State.ExitCaptured();
        Assert.Equal(PlayerPhase.Carry, p.State.CurrentPhase);
        Assert.True(Walk(p, KeyCode.W) > 1f);

        // Forcing everything off also lifts the control locks.
        p.State.SetCanMove(false);
        p.State.EnterCaptured_Damage();
        p.State.ForceExitAllStates();
        Assert.True(Walk(p, KeyCode.W) > 1f);
    }

    /// <summary>How far the camera strays from its rest height over the given seconds.</summary>
    static float Bob(Scene.PlayerRig p, float seconds) => MaxOver(seconds, () => Mathf.Abs(p.Camera.transform.localPosition.y));

    /// <summary>The largest value read after each frame over the given seconds.</summary>
    static float MaxOver(float seconds, System.Func<float> read)
    {
        float most = 0f;
        // Steps by Host.DefaultFrame until the span is covered, reading once after each frame.
        for (float t = 0f; t < seconds; t += Host.DefaultFrame)
        {
            Host.Frame();
            most = Mathf.Max(most, read());
        }
        return most;
    }

    [Fact]
    public void ETakesTheCupInViewAndFillsItAtTheWaterSource()
    {
        // The cup is 2 ahead at eye height and the water source 2 behind, both made before the
        // player so its first frames see them.
        var objective = Scene.Objectives();
        var cup = Scene.Interactable<CupPickup>("Cup", new Vector3(0f, 1.6f, 2f));
        Scene.Interactable<WaterSource>("WaterPipe", new Vector3(0f, 1.6f, -2f));
        var p = Player();

        // Hands full: the cup shows nothing and E does nothing.
        p.Carry.SetItem(PlayerCarryState.CarryItemType.WaterCup);
        Host.Tap(KeyCode.E);
        Assert.False(p.Prompt.gameObject.activeSelf);
        // Unity's overloaded equality treats a destroyed object as null, so this reads false once
        // the cup has been picked up.
        Assert.True(cup != null);
        p.Carry.SetItem(PlayerCarryState.CarryItemType.None);
        // One frame after the hands are emptied, the prompt comes back.
        Host.Frame();
        Assert.True(p.Prompt.gameObject.activeSelf);
        Assert.Equal("E : Get Cup", p.Prompt.text);

        // E takes the cup: the hands hold an empty cup, the objective moves on, the cup object is
        // destroyed and the prompt hides.
        Host.Tap(KeyCode.E);
        Assert.Equal(PlayerCarryState.CarryItemType.EmptyCup, p.Carry.CurrentItem);
        Assert.Equal("Fill the cup at the water source", objective.text);
        Assert.True(cup == null);
        Assert.False(p.Prompt.gameObject.activeSelf);

        // Turned around to the water source.
        Host.MoveMouse(1800f, 0f);
        Host.Frame();
        Assert.Equal("E : Get Water", p.Prompt.text);
        Host.Tap(KeyCode.E);
        Assert.Equal(PlayerCarryState.CarryItemType.WaterCup, p.Carry.CurrentItem);
        Assert.Equal("Pour water on the altar", objective.text);
        Assert.False(p.Prompt.gameObject.activeSelf);

        // Nothing in view: no prompt, and E changes nothing.
        Host.MoveMouse(900f, 0f);
        p.Carry.SetItem(PlayerCarryState.CarryItemType.EmptyCup);
        Host.Tap(KeyCode.E);
        Assert.False(p.Prompt.gameObject.activeSelf);
        Assert.Equal(PlayerCarryState.CarryItemType.EmptyCup, p.Carry.CurrentItem);
    }

    [Fact]
    public void HeadBobsOnlyWhileWalkingOnTheGroundAndAllowed()
    {
        var p = Player();
        // Standing still, the camera stays at rest. Walking makes it bob by between 0.03 and
        // 0.051, and after release it is back at 0 within a second.
        Assert.Equal(0f, Bob(p, 0.5f), 4);
        Host.Press(KeyCode.W);
        Assert.InRange(Bob(p, 0.5f), 0.03f, 0.051f);
        Host.Release(KeyCode.W);
        Host.Run(1f);
        Assert.Equal(0f, p.Camera.transform.localPosition.y, 3);

        // With head bob disallowed, walking leaves the camera still.
        p.State.SetCanHeadBob(false);
        Host.Press(KeyCode.W);
        Assert.Equal(0f, Bob(p, 0.5f), 4);
    }

    [Fact]
    public void FlashlightTogglesOnlyWhenOwnedAndHandsFree()
    {
        // The light starts off, and without ownership F does nothing.
        var p = Player();
        Assert.False(light.enabled);
        p.State.SetFlashlightOwned(false);
        Host.Tap(KeyCode.F);
        Assert.False(light.enabled);

        // Once granted, each F tap flips the light.
        p.State.GrantFlashlight();
        Host.Tap(KeyCode.F);
        Assert.True(light.enabled);
        Host.Tap(KeyCode.F);
        Assert.False(light.enabled);
        Host.Tap(KeyCode.F);
        Assert.True(light.enabled);

        // A cup in the hands puts the light out and keeps F from lighting it.
        p.Carry.SetItem(PlayerCarryState.CarryItemType.EmptyCup);
        // One frame with a cup in hand turns the light off.
        Host.Frame();
        Assert.False(light.enabled);
        Host.Tap(KeyCode.F);
        Assert.False(light.enabled);
        p.Carry.SetItem(PlayerCarryState.CarryItemType.None);
        Host.Tap(KeyCode.F);
        Assert.True(light.enabled);
    }

    /// <summary>The largest distance of the flashlight from its rest point over the given seconds.</summary>
    float Sway(Scene.PlayerRig p, Vector3 rest, float seconds) => MaxOver(seconds, () => Vector3.Distance(flashlight.localPosition, rest));

    [Fact]
    public void FlashlightSwayAndHeartbeatGrowAsTheEnemyNearsOnlyInCarry()
    {
        // With the enemy 40 away the light sways a little, but the heartbeat is silent at volume 0
        // and pitch 1.
        Transform enemy = Scene.Point("Enemy", new Vector3(0f, 1.6f, 40f));
        var heartbeat = new GameObject("Heartbeat").AddComponent<AudioSource>();
        var p = Player(enemy, heartbeat);
        var rest = new Vector3(0.3f, -0.2f, 0.4f);

        float far = Sway(p, rest, 1f);
        Assert.True(far > 0f);
        Assert.Equal(0f, heartbeat.volume);
        Assert.Equal(1f, heartbeat.pitch);

        // At 2 away the sway is more than 2.5 times as large, the heartbeat volume rises above 0.7
        // and its pitch above 1.4.
        enemy.position = new Vector3(0f, 1.6f, 2f);
        Assert.True(Sway(p, rest, 1f) > far * 2.5f);
        Assert.True(heartbeat.volume > 0.7f);
        Assert.True(heartbeat.pitch > 1.4f);

        // Within one frame of a cinematic capture the heartbeat is muted and the flashlight is
        // back exactly at rest.
        p.State.EnterCaptured_Cinematic();
        Host.Frame();
        Assert.Equal(0f, heartbeat.volume);
        Assert.Equal(rest, flashlight.localPosition);
        p.State.ExitCaptured();

        // A damage shock shakes the light far harder, then fades in about two seconds.
        enemy.position = new Vector3(0f, 1.6f, 40f);
        // The shock is tested with the enemy far away, so only the shock adds to the sway.
        flashlight.GetComponent<FlashlightSway>().AddDamageShock();
        Assert.True(Sway(p, rest, 0.5f) > far * 3f);
        Host.Run(2f);
        Assert.True(Sway(p, rest, 1f) < far * 1.5f);
        Assert.Equal(0f, heartbeat.volume);
    }

    [Fact]
    public void InputTestLogsSpaceThroughBothInputApis()
    {
        // One Space tap logs three lines: two from the old input API, naming Jump and Space, and
        // one from the new API, naming Space.
        Scene.Add<InputTest>("InputTest").With();
        var logs = Scene.Logs(LogType.Log);
        Host.Tap(KeyCode.Space);
        Assert.Equal(3, logs.Count);
        Assert.Contains(logs, l => l.Contains("Old") && l.Contains("Jump"));
        Assert.Contains(logs, l => l.Contains("Old") && l.Contains("Space"));
        Assert.Contains(logs, l => l.Contains("New") && l.Contains("Space"));
    }
}
