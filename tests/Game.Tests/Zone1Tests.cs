/*
 * Checks the first zone's scripted events in small scenes built in code: collapse and hide
 * triggers, doors, the heavy locked door, the tutorial chain, two encounters, the cave and
 * hide-hole cinematics, the demo ending and the hide-section helpers. Each test creates objects
 * through Scene and sets their fields by name with With. It then moves the player or taps keys
 * through Host and advances time with Host.Frame or Host.Run. Finally it asserts on active flags,
 * rotations, texts, sounds and logs.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityStandIn;
using Xunit;

public class Zone1Tests
{
    /// <summary>
    /// xUnit builds a new instance for each test, so this reset runs before every test body.
    /// </summary>
    public Zone1Tests() => Host.Reset();

    /// <summary>
    /// Makes an active one-unit box tagged Player; tests later teleport it by setting position and
    /// then step a frame so triggers see it enter or leave.
    /// </summary>
    static Transform Walker(Vector3 at)
    {
        var body = Scene.Box("Player", at, Vector3.one);
        body.tag = "Player";
        body.gameObject.SetActive(true);
        return body.transform;
    }

    static T Trigger<T>(string name, Vector3 at) where T : Component => Scene.Trigger<T>(name, at, Vector3.one);

    /// <summary>
    /// A bare object with a chosen start state; tests only read its activeSelf to see whether a
    /// script showed or hid it.
    /// </summary>
    static GameObject Thing(string name, bool active)
    {
        var go = new GameObject(name);
        go.SetActive(active);
        return go;
    }

    /// <summary>
    /// Adds AutoOpenDoor beside an AudioSource, whose recorded one-shots the slam test counts; slam
    /// may be null, and the blockers are the colliders the door turns off while open and back on
    /// when slammed.
    /// </summary>
    static AutoOpenDoor Door(AudioClip slam, params Collider[] blockers) =>
        Scene.Add<AudioSource>("Door").gameObject.AddComponent<AutoOpenDoor>()
            .With(("slamSE", slam), ("collidersToDisableOnOpen", blockers));

    [Fact]
    public void CollapseTriggerShowsTheCollapseAndFiresItsEventOnce()
    {
        GameObject rubble = Thing("Rubble", false);
        int fired = 0, firedAgain = 0;
        // Two triggers share the same rubble: a one-shot one at x=0 counting into fired and a
        // repeating one at x=10 counting into firedAgain; the trailing null in collapseObjects
        // must be tolerated.
        foreach (var (x, oneShot) in new[] { (0f, true), (10f, false) })
        {
            var collapse = Trigger<CollapseTrigger>("Collapse", new Vector3(x, 0f, 0f));
            Host.Get<UnityEvent>(collapse, "onCollapsed").AddListener(() => { if (oneShot) fired++; else firedAgain++; });
            collapse.With(("collapseObjects", new[] { rubble, null }), ("oneShot", oneShot));
        }
        // The player starts at z=5, outside both unit boxes, so the first frame registers no
        // entry.
        Transform player = Walker(new Vector3(0f, 0f, 5f));
        Host.Frame();

        player.position = Vector3.zero;
        Host.Frame();
        Assert.True(rubble.activeSelf);
        // Leaving and re-entering the one-shot trigger must not raise the count again, so fired
        // stays at 1.
        player.position = new Vector3(0f, 0f, 5f);
        Host.Frame();
        player.position = Vector3.zero;
        Host.Frame();
        Assert.Equal(1, fired);

        // Not one-shot: each entry fires it.
        foreach (float x in new[] { 10f, 5f, 10f })
        {
            // x=10 enters the repeating trigger, x=5 is outside both boxes, and x=10 enters again:
            // two entries, two firings.
            player.position = new Vector3(x, 0f, 0f);
            Host.Frame();
        }
        Assert.Equal(2, firedAgain);
    }

    [Fact]
    public void CaveHideTriggerSwapsTheEnemiesAroundTheDoor()
    {
        GameObject eventEnemy = Thing("EventEnemy", true), patrol = Thing("PatrolEnemy", false);
        AutoOpenDoor door = Door(null);
        var hide = Trigger<CaveHideTrigger>("CaveHide", Vector3.zero)
            .With(("eventEnemy", eventEnemy), ("normalPatrolEnemy", patrol), ("autoOpenDoor", door));
        Walker(Vector3.zero);

        // After 0.55 s both enemies are hidden; only within the next 3 s does the door open, the
        // patrol enemy appear and the trigger switch its own object off.
        Host.Run(0.55f);
        Assert.False(eventEnemy.activeSelf);
        Assert.False(patrol.activeSelf);
        Host.Run(3f);
        Assert.True(door.isOpen);
        Assert.True(patrol.activeSelf);
        Assert.False(hide.gameObject.activeSelf);
    }

    [Fact]
    public void DoorsSwingOpenAndSlamShutOnce()
    {
        var blocker = Scene.Add<BoxCollider>("Blocker").With();
        var slam = new AudioClip();
        AutoOpenDoor door = Door(slam, blocker);
        Host.Frame();
        // Reference rotation for both checks: open is this turned −90° about y, slammed is this
        // again, each within 0.01°.
        Quaternion closed = door.transform.rotation;

        door.OpenDoor();
        Host.Run(4f);
        Assert.True(door.isOpen);
        Assert.True(Quaternion.Angle(closed * Quaternion.Euler(0f, -90f, 0f), door.transform.rotation) < 0.01f);
        Assert.False(blocker.enabled);

        // The slam trigger is created only after the door is fully open; the player entering it
        // closes the door within a second, re-enables the blocker and deactivates the trigger
        // object.
        var slammer = Trigger<DoorSlamTrigger>("Slam", Vector3.zero).With(("targetDoor", door));
        Transform player = Walker(Vector3.zero);
        Host.Run(1f);
        Assert.False(door.isOpen);
        Assert.True(Quaternion.Angle(closed, door.transform.rotation) < 0.01f);
        Assert.True(blocker.enabled);
        Assert.False(slammer.gameObject.activeSelf);

        door.OpenDoor();
        Host.Run(4f);
        // With the trigger object now inactive, leaving and re-entering its spot leaves the
        // reopened door open, and the door's AudioSource holds only the first slam.
        player.position = new Vector3(0f, 0f, 5f);
        Host.Frame();
        player.position = Vector3.zero;
        Host.Run(1f);
        Assert.True(door.isOpen);
        Assert.Single(door.GetComponent<AudioSource>().oneShots);
    }

    [Fact]
    public void HeavyDoorRattlesUntilTheEscapeEventThenOpensOnAFullHold()
    {
        // isEscapeEventFinished on this EventManager decides the door's mode: false keeps it
        // locked, true lets a hold of E open it.
        var events = Scene.Add<EventManager>("EventManager").With();
        GameObject locked = Thing("LockedMessage", false), prompt = Thing("Prompt", false);
        var rattle = new AudioClip();
        var door = Trigger<AudioSource>("HeavyDoor", Vector3.zero).gameObject.AddComponent<HeavyDoorController>()
            .With(("lockedMessageUI", locked), ("interactPromptUI", prompt), ("lockedRattleSE", rattle));
        Quaternion closed = door.transform.rotation;
        Walker(Vector3.zero);
        Host.Frame();

        // While locked, E shows the locked message and plays one rattle; the message is gone again
        // after 2.1 s.
        Host.Tap(KeyCode.E);
        Assert.True(locked.activeSelf);
        Assert.Single(door.GetComponent<AudioSource>().oneShots);
        Host.Run(2.1f);
        Assert.False(locked.activeSelf);

        events.isEscapeEventFinished = true;
        Host.Frame();
        Assert.True(prompt.activeSelf);
        // Neither the one-second hold nor the first second of the next press moves the door; once
        // the hold reaches 1.6 s and E is released the prompt is hidden, and within 6 s the door
        // reaches +90° yaw.
        Scene.Hold(1f, KeyCode.E);
        Host.Press(KeyCode.E);
        Host.Run(1f);
        Assert.Equal(closed, door.transform.rotation);
        Host.Run(0.6f);
        Host.Release(KeyCode.E);
        Assert.False(prompt.activeSelf);
        Host.Run(6f);
        Assert.True(Quaternion.Angle(closed * Quaternion.Euler(0f, 90f, 0f), door.transform.rotation) < 0.01f);
    }

    /// <summary>
    /// Builds a CanvasGroup with a TMP label child under the hint canvas; tests read the hint's
    /// text through that child and its visibility through activeSelf.
    /// </summary>
    static GameObject Hint(string name, Transform canvas)
    {
        var group = Scene.Add<CanvasGroup>(name, canvas);
        Scene.Add<TextMeshProUGUI>("Label", group.transform).With();
        return group.With().gameObject;
    }

    [Fact]
    public void TutorialWaitsForTheOpeningThenLeadsFromTheFlashlightThroughTheCrouchPassage()
    {
        Scene.PlayerRig player = Scene.Player(Vector3.zero);
        TextMeshProUGUI prompt = player.Prompt;
        TextMeshProUGUI objective = Scene.Objectives();
        TextMeshProUGUI page = Scene.Add<TextMeshProUGUI>("BodyText").With();
        TextMeshProUGUI next = Scene.Add<TextMeshProUGUI>("NextText", page.transform).With();
        var opening = Scene.Add<OpeningTextManager>("Opening").With(("openingRoot", page.gameObject), ("openingText", page), ("nextText", next));
        var canvas = new GameObject("Tutorial_HintCanvas").transform;
        GameObject keys = Hint("KeyboardHint", canvas), light = Hint("FlashlightHint", canvas), crouch = Hint("CrouchHint", canvas);
        var pickup = Scene.Add<TutorialFlashlightPickup>("Flashlight").With();
        // Placed 2 m straight ahead at y=1.6, the height the rig's camera pivot sits at in the
        // ambush test, so it lies in front of the player's view at the start.
        pickup.transform.position = new Vector3(0f, 1.6f, 2f);
        BoxCollider gate = Scene.Box("CrouchGate", new Vector3(0f, 1f, 30f), Vector3.one).With();
        var entrance = Trigger<TutorialHintTrigger>("CrouchEntrance", new Vector3(10f, 1f, 0f)).With();
        var exit = Trigger<TutorialHintTrigger>("CrouchExit", new Vector3(20f, 1f, 0f)).With();
        var tutorial = Scene.Add<TutorialProgressController>("Tutorial").With(("flashlightPickup", pickup), ("crouchGate", gate));
        // Hands the entrance and exit triggers to the controller; entering them at x=10 and x=20
        // later advances the crouch hint and finishes the tutorial.
        tutorial.BindCrouchTriggers(entrance, exit);
        Host.Frame();
        Assert.StartsWith("You were playing in the forest", page.text);
        Assert.Equal("Press Enter to continue", next.text);
        Assert.False(keys.activeSelf);
        Assert.False(player.State.OwnsFlashlight);

        // Return closes the opening; after one more frame the movement hint, the first objective,
        // the enabled gate and the pickup prompt are all in place.
        Host.Tap(KeyCode.Return);
        Host.Frame();
        Assert.True(opening.IsFinished);
        Assert.False(page.gameObject.activeSelf);
        Assert.True(keys.activeSelf);
        Assert.Equal("Move    WASD\nJump    Space\nSprint  Shift", keys.GetComponentInChildren<TMP_Text>().text);
        Assert.Equal("Find the flashlight", objective.text);
        Assert.True(gate.enabled);
        Assert.Equal("E: Pick up flashlight", prompt.text);

        // Picking up sets OwnsFlashlight, turns off the gate, hides the pickup and changes the
        // objective at once; the keyboard hint gives way to the flashlight hint by 2.1 s.
        Host.Tap(KeyCode.E);
        Assert.True(player.State.OwnsFlashlight);
        Assert.False(gate.enabled);
        Assert.False(pickup.gameObject.activeSelf);
        Assert.Equal("Crouch through and keep going", objective.text);
        Host.Run(2.1f);
        Assert.False(keys.activeSelf);
        Assert.True(light.activeSelf);
        Assert.Equal("F: Toggle flashlight", light.GetComponentInChildren<TMP_Text>().text);

        // Teleporting into the entrance at x=10 swaps the flashlight hint for the crouch hint
        // within 2.2 s; the exit at x=20 hides it and ends the tutorial.
        player.Body.position = new Vector3(10f, 0f, 0f);
        Host.Run(2.2f);
        Assert.False(light.activeSelf);
        Assert.True(crouch.activeSelf);
        Assert.Equal("Crouch / Stand    C / Ctrl", crouch.GetComponentInChildren<TMP_Text>().text);

        player.Body.position = new Vector3(20f, 0f, 0f);
        Host.Run(2.2f);
        Assert.False(crouch.activeSelf);
        Assert.Equal(TutorialProgressController.Phase.TutorialComplete, tutorial.CurrentPhase);
    }

    [Fact]
    public void CollapseEncounterRevealsTheEnemyBehindThePlayerThenStartsTheChaseOnce()
    {
        var logs = Scene.Logs(LogType.Log);
        // The player starts 6 m before the trigger at z=0; the reveal point at z=−4 lies behind a
        // player facing +z at the trigger.
        Scene.PlayerRig player = Scene.Player(new Vector3(0f, 0f, -6f));
        EnemyEventChase enemy = Scene.Enemy(player.Body, new Vector3(0f, 0f, 30f)).With();
        TextMeshProUGUI objective = Scene.Objectives();
        GameObject wall = Thing("CollapseWall", true);
        Renderer body = enemy.GetComponentInChildren<Renderer>();
        Trigger<Zone1CollapseEncounterTrigger>("Encounter", new Vector3(0f, 1f, 0f)).With(("targetEnemy", enemy),
            ("enemyRevealPoint", Scene.Point("Reveal", new Vector3(0f, 0f, -4f))), ("collapseWall", wall));
        Host.Frame();
        Assert.False(wall.activeSelf);
        Assert.False(body.enabled);

        // Timeline after entering: by 0.5 s the wall is up and movement locked; by 0.7 s the enemy
        // is visible at the reveal point; by 2.3 s the view has turned to 180° yaw with looking
        // locked; by 4.8 s control is back and the chase has started.
        player.Body.position = Vector3.zero;
        Host.Run(0.5f);
        Assert.True(wall.activeSelf);
        Assert.False(player.State.canMove);
        Host.Run(0.2f);
        Assert.True(body.enabled);
        Scene.Near(new Vector3(0f, 0f, -4f), enemy.transform.position, 0.05f);
        Host.Run(1.6f);
        Assert.Equal(180f, player.Body.eulerAngles.y, 1);
        Assert.False(player.State.canLook);

        Host.Run(2.5f);
        Assert.True(player.State.canMove && player.State.canLook);
        Assert.True(enemy.IsChasing);
        Assert.Equal("Run", objective.text);
        // Facing −z toward the enemy, the two back steps carry the player from z=0 to between 1.05
        // and 1.2.
        Assert.InRange(player.Body.position.z, 1.05f, 1.2f);
        Assert.Contains(logs, l => l.StartsWith("[Zone1Encounter] Enemy Walk Step start dist=0.85"));
        var steps = new[] { "Collapse", "Player Control Locked", "Enemy Revealed", "Camera Facing Enemy", "Player Back Step 1",
            "Enemy Walk Step Complete", "Player Back Step 2", "Player Control Restored", "Forced Chase Start" };
        // Substring(17) strips the 17-character "[Zone1Encounter] " prefix, so each matched step
        // must appear exactly once and in this order.
        Assert.Equal(steps, logs.Where(l => steps.Any(x => l == "[Zone1Encounter] " + x)).Select(l => l.Substring(17)));

        // Stepping out to z=8 and back in does not replay the encounter: Collapse is logged once.
        player.Body.position = new Vector3(0f, 0f, 8f);
        Host.Frame();
        player.Body.position = Vector3.zero;
        Host.Run(1f);
        Assert.Single(logs, "[Zone1Encounter] Collapse");
    }

    [Fact]
    public void AmbushKicksTheCanSealsTheWayBackFreezesThePlayerThenStartsTheChase()
    {
        Scene.PlayerRig player = Scene.Player(new Vector3(0f, 0f, -6f));
        EnemyEventChase enemy = Scene.Enemy(player.Body, new Vector3(0f, 0f, 25f)).With();
        var can = Scene.Add<Rigidbody>("Can").With();
        // The can starts kinematic; the kick must clear isKinematic and push it along +z within
        // 0.1 s.
        can.isKinematic = true;
        GameObject blocker = Thing("RetreatBlocker", true);
        AudioSource voice = Scene.Add<AudioSource>("EnemyVoice").With();
        AudioClip shout = new AudioClip(), step = new AudioClip();
        Trigger<EncounterTrigger>("Ambush", new Vector3(0f, 1f, 0f)).With(("targetEnemy", enemy), ("canRigidbody", can),
            ("retreatBlocker", blocker), ("panicCameraTarget", player.Pivot), ("enemyVoiceSource", voice),
            ("enemyVoiceClip", shout), ("footstepClip", step));
        Host.Frame();
        Assert.False(blocker.activeSelf);

        player.Body.position = Vector3.zero;
        Host.Run(0.1f);
        Assert.False(can.isKinematic);
        Assert.True(can.velocity.z > 0f);
        Host.Run(0.2f);
        Assert.True(blocker.activeSelf);
        // By 0.3 s the blocker is up and the movement and look components themselves are disabled.
        Assert.False(player.Movement.enabled || player.Look.enabled);
        var heights = new HashSet<float>();
        // Twenty frames of pivot heights must spread by more than 3 cm, showing the camera pivot
        // moves while the player is frozen.
        for (int i = 0; i < 20; i++) { Host.Frame(); heights.Add(player.Pivot.localPosition.y); }
        Assert.True(heights.Max() - heights.Min() > 0.03f);

        // Over the next second the enemy voice plays its shout once; three seconds later four
        // footstep clips have played, control is back, the pivot is restored to (0, 1.6, 0) and
        // the chase is on.
        Host.Run(1f);
        Assert.Equal(new[] { shout }, voice.oneShots.Select(s => s.clip));
        Host.Run(3f);
        Assert.Equal(4, voice.oneShots.Count(s => s.clip == step));
        Assert.True(player.Movement.enabled && player.Look.enabled);
        Assert.Equal(new Vector3(0f, 1.6f, 0f), player.Pivot.localPosition);
        Assert.True(enemy.IsChasing);
    }

    [Fact]
    public void CaveCinematicHoldsThePlayerAtTheAnchorSwapsTheEnemiesOpensTheDoorAndGivesControlBack()
    {
        var logs = Scene.Logs(LogType.Log);
        Scene.PlayerRig player = Scene.Player(new Vector3(0f, 0f, -6f));
        EnemyEventChase eventEnemy = Scene.Enemy(player.Body, new Vector3(0f, 0f, 40f)).With();
        GameObject patrol = Thing("PatrolEnemy", false);
        AutoOpenDoor door = Door(null);
        var cinematic = new GameObject("CinematicCamera");
        cinematic.AddComponent<Camera>();
        cinematic.SetActive(false);
        Image fade = Scene.Add<Image>("Fade").With();
        fade.color = new Color(0f, 0f, 0f, 0f);
        // The anchor at (5, 0, 5) with 90° yaw is where the player is warped and held for the
        // cinematic.
        var cave = Trigger<CaveCinematicTrigger>("Cave", new Vector3(0f, 1f, 0f)).With(("playerState", player.State),
            ("playerWarpAnchor", Scene.Point("Anchor", new Vector3(5f, 0f, 5f), Quaternion.Euler(0f, 90f, 0f))),
            ("cinematicCamera", cinematic), ("fadeImage", fade), ("eventEnemy", eventEnemy),
            ("normalPatrolEnemy", patrol), ("autoDoor", door));
        Host.Frame();

        // Timeline after entering: mid-fade at 0.3 s, then by 0.65 s the player is at the anchor
        // and captured, the cinematic camera has replaced the player camera, and the event enemy
        // has been sent back to patrol.
        player.Body.position = Vector3.zero;
        Host.Run(0.3f);
        Assert.InRange(fade.color.a, 0.3f, 0.9f);
        Host.Run(0.35f);
        Assert.Equal(new Vector3(5f, 0f, 5f), player.Body.position);
        Assert.Equal(90f, player.Body.eulerAngles.y, 1);
        Assert.True(player.State.IsCaptured);
        Assert.True(cinematic.activeSelf);
        Assert.False(player.Camera.enabled);
        Assert.Contains(logs, l => l.Contains("StartReturnToPatrol"));

        // By 5.15 s the event enemy is gone and the patrol enemy shown; by 6.65 s the door has
        // turned while the player is still captured; by 9.65 s everything is handed back and the
        // fade is clear and hidden.
        Host.Run(4.5f);
        Assert.False(eventEnemy.gameObject.activeSelf);
        Assert.True(patrol.activeSelf);
        Host.Run(1.5f);
        Assert.NotEqual(Quaternion.identity, door.transform.rotation);
        Assert.True(player.State.IsCaptured);

        Host.Run(3f);
        Assert.False(player.State.IsCaptured);
        Assert.True(player.Camera.enabled);
        Assert.False(cinematic.activeSelf);
        Assert.False(fade.gameObject.activeSelf);
        Assert.Equal(0f, fade.color.a);
        Assert.False(cave.gameObject.activeSelf);
    }

    [Fact]
    public void HideHoleLetsTheEnemyPassByThenLeavesThePlayerCrouchedAndStartsTheDemoEnd()
    {
        var logs = Scene.Logs(LogType.Log);
        Scene.PlayerRig player = Scene.Player(new Vector3(6f, 0f, 0f));
        EnemyEventChase enemy = Scene.Enemy(player.Body, new Vector3(-10f, 0f, 30f)).With();
        TextMeshProUGUI objective = Scene.Objectives();
        var canvas = Scene.Add<Canvas>("DemoEndCanvas").With();
        var demoEnd = Scene.Add<DemoEndController>("DemoEnd").With(("demoEndCanvas", canvas));

        // Nested setup: Zone1_EncounterEscape holds _HideCinematic, which holds HideRoom with its
        // floor, the return blocker and the hole trigger.
        Transform config = new GameObject("Zone1_EncounterEscape").transform, cage = new GameObject("_HideCinematic").transform;
        cage.SetParent(config, false);
        Transform room = new GameObject("HideRoom").transform;
        room.SetParent(cage, false);
        var floor = Scene.Add<BoxCollider>("HideRoom_Floor", room);
        floor.size = new Vector3(4.4f, 0.2f, 4.2f);
        floor.transform.localPosition = new Vector3(0f, -0.1f, 0f);
        floor.gameObject.SetActive(true);
        var blocker = Scene.Add<BoxCollider>("HideReturnBlocker", cage);
        blocker.transform.localPosition = new Vector3(0f, 1f, -8f);
        blocker.gameObject.SetActive(true);
        var hole = Scene.Add<BoxCollider>("Trig_HideCinematic", cage);
        hole.gameObject.AddComponent<CaveCinematicTrigger>().With(("zone1HideMode", true), ("eventEnemy", enemy),
            ("playerWarpAnchor", Scene.Point("Anchor", new Vector3(0f, 0f, 0f))),
            ("enemyPassByApproach", Scene.Point("Approach", new Vector3(-3f, 0f, 20f))),
            ("enemyPassByCross", Scene.Point("Cross", new Vector3(0f, 0f, 20f))),
            ("enemyPassByExit", Scene.Point("Exit", new Vector3(3f, 0f, 20f))), ("demoEndController", demoEnd));
        // In hide mode, setting the fields rebuilds the hole collider: it lands at local (1.45, 1,
        // 0) with size (1.2, 2.2, 4.55) as a trigger, and the return blocker is switched off,
        // rather than left as created.
        Assert.Equal(new Vector3(1.45f, 1f, 0f), hole.transform.localPosition);
        Scene.Near(new Vector3(1.2f, 2.2f, 4.55f), hole.size, 1e-4f);
        Assert.True(hole.isTrigger);
        Assert.False(blocker.enabled);
        Host.Frame();

        // Entering the moved hole at x=1.45 warps the player to the anchor at the origin, puts the
        // frozen enemy at the approach point and locks movement within a second.
        player.Body.position = new Vector3(1.45f, 0f, 0f);
        Host.Run(1f);
        Assert.Equal(Vector3.zero, player.Body.position);
        Scene.Near(new Vector3(-3f, 0f, 20f), enemy.transform.position, 0.05f);
        Assert.True(enemy.IsAiFrozen);
        Assert.False(player.State.canMove);

        Host.Run(7f);
        var passBy = new[] { "[HideCinematic] PassBy Started", "[HideCinematic] Enemy reached Cross", "[HideCinematic] Enemy reached Exit" };
        Assert.Equal(passBy, logs.Where(passBy.Contains));
        // Waits up to 300 frames for the return-to-patrol log; after it the enemy is unfrozen, the
        // player left crouched, the blocker re-enabled and the new objective set.
        for (int i = 0; i < 300 && !logs.Contains("[HideCinematic] Return To Patrol"); i++) Host.Frame();
        Assert.False(enemy.IsAiFrozen);
        Assert.True(player.Movement.IsCrouching);
        Assert.True(blocker.enabled);
        Assert.Equal("Keep moving", objective.text);
        Assert.False(canvas.gameObject.activeSelf);
        // The demo-end canvas appears only 1.2 s later, by which time the hole trigger has
        // switched itself off.
        Host.Run(1.2f);
        Assert.True(canvas.gameObject.activeSelf);
        Assert.False(hole.gameObject.activeSelf);
    }

    /// <summary>
    /// Builds a demo-end canvas with a blackout group and title, full-version and return texts;
    /// canvas.With() runs only after its children exist, and the controller is wired to the player
    /// state and the event enemy.
    /// </summary>
    static DemoEndController DemoEnd(out Scene.PlayerRig player, out EnemyEventChase enemy, out TextMeshProUGUI objective, out CanvasGroup blackout, out TMP_Text[] texts)
    {
        player = Scene.Player(Vector3.zero);
        enemy = Scene.Enemy(player.Body, new Vector3(0f, 0f, 30f)).With();
        objective = Scene.Objectives();
        var canvas = Scene.Add<Canvas>("DemoEndCanvas");
        blackout = Scene.Add<CanvasGroup>("Blackout", canvas.transform).With();
        texts = new TMP_Text[] { Scene.Add<TextMeshProUGUI>("Title", canvas.transform).With(),
            Scene.Add<TextMeshProUGUI>("FullVersion", canvas.transform).With(), Scene.Add<TextMeshProUGUI>("Return", canvas.transform).With() };
        canvas.With();
        return Scene.Add<DemoEndController>("DemoEnd").With(("demoEndCanvas", canvas), ("blackoutGroup", blackout),
            ("titleText", texts[0]), ("fullVersionText", texts[1]), ("returnText", texts[2]),
            ("playerState", player.State), ("eventEnemy", enemy));
    }

    [Fact]
    public void DemoEndLocksEverythingBlacksOutAndReturnsToTheTitleOnEnterOrAfterTheDelay()
    {
        var loads = new List<string>();
        SceneManager.sceneLoaded += (scene, _) => loads.Add(scene.name);
        DemoEndController demoEnd = DemoEnd(out Scene.PlayerRig player, out EnemyEventChase enemy, out TextMeshProUGUI objective,
            out CanvasGroup blackout, out TMP_Text[] texts);
        ObjectiveManager.Instance.SetObjective("UI", "OBJECTIVE_RUN", "逃げろ");
        Host.Frame();
        Assert.False(blackout.gameObject.activeInHierarchy);

        // Within 0.1 s every player control is off, the enemy AI is frozen, the earlier objective
        // is cleared and the three demo-end texts are filled; the blackout reaches full alpha by
        // 1.1 s.
        demoEnd.BeginDemoEnd();
        Host.Run(0.1f);
        Assert.False(player.State.canMove || player.State.canLook || player.State.canHeadBob);
        Assert.True(enemy.IsAiFrozen);
        Assert.Equal("", objective.text);
        Assert.Equal(new[] { "End of Demo", "Continue the story in the full version.", "Press Enter to return to the title" },
            texts.Select(t => t.text));
        Assert.True(blackout.gameObject.activeInHierarchy);
        Host.Run(1f);
        Assert.Equal(1f, blackout.alpha);
        demoEnd.BeginDemoEnd(); // a second call does nothing
        Host.Run(0.1f);
        Assert.Equal(1f, blackout.alpha);
        Host.Run(0.9f);
        // Two seconds in there is still no load; Return loads TitleScene at once.
        Assert.Empty(loads);
        Host.Tap(KeyCode.Return);
        Assert.Equal(new[] { "TitleScene" }, loads);

        // Second scenario on a fresh scene: the listener is added again and loads cleared, then
        // timeScale is set to 0 before the ending starts.
        Host.Reset();
        loads.Clear();
        SceneManager.sceneLoaded += (scene, _) => loads.Add(scene.name);
        demoEnd = DemoEnd(out _, out _, out _, out _, out _);
        Time.timeScale = 0f;
        demoEnd.BeginDemoEnd();
        // With timeScale 0 the automatic return still happens between 6.9 and 7.2 s, and timeScale
        // is put back to 1.
        Host.Run(6.9f);
        Assert.Empty(loads);
        Host.Run(0.3f);
        Assert.Equal(new[] { "TitleScene" }, loads);
        Assert.Equal(1f, Time.timeScale);
    }

    [Fact]
    public void HideSectionHelpersNameMeshesClassifyFloorsAndTurnNormals()
    {
        // The path is MeshFolder, the object name, the face id and the index padded to two digits:
        // index 3 gives 03.
        Assert.Equal(Zone1HideSectionSettings.MeshFolder + "/HideRoom_Floor_PosY_03.asset",
            Zone1HideSectionSettings.SkinMeshAssetPath("HideRoom_Floor", HideSectionBoxFaceId.PosY, 3));
        Assert.True(Zone1HideSectionSettings.IsFloorInteriorSandRole(HideSectionSurfaceRole.Floor));
        Assert.True(Zone1HideSectionSettings.IsFloorInteriorSandRole(HideSectionSurfaceRole.ConnectorFloor));
        Assert.False(Zone1HideSectionSettings.IsFloorInteriorSandRole(HideSectionSurfaceRole.Ceiling));

        var marker = Scene.Add<HideRoomSurfaceMarker>("HideRoom_Wall_Back").With();
        marker.transform.rotation = Quaternion.Euler(0f, 90f, 0f);
        marker.transform.localScale = new Vector3(3f, 3f, 3f);
        // At 90° yaw and 3× scale the world normal is unit +x, which is a local +z turned about y,
        // so the scale does not change its length.
        Vector3 normal = marker.GetInteriorNormalWorld();
        Assert.True((normal - Vector3.right).magnitude < 1e-4f);
        // A local normal as short as 0.001 yields zero rather than being normalised into a unit
        // vector.
        marker.InteriorNormalLocal = new Vector3(0f, 0.001f, 0f);
        Assert.Equal(Vector3.zero, marker.GetInteriorNormalWorld());
    }
}
