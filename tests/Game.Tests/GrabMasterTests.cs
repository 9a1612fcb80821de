/*
 * Tests the GrabMaster parts by building objects in a fresh scene and driving simulated keys,
 * mouse and frames through Host. The parts covered are grabbing, holding, throwing, rotating and
 * pushing props, sockets and their puzzle group, pressure plates, buttons, impact sounds, the
 * crosshair and the first-person input providers. The player is a camera at the origin tagged
 * MainCamera, carrying one grab input component and a GrabSystem whose mask covers only layer 8.
 * Props sit ahead of it along +z. The static GrabEvents are recorded in lists that keep every
 * raised value in order, so assertions compare whole sequences of changes.
 */
using System.Collections.Generic;
using GrabMaster;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityStandIn;
using Xunit;

public class GrabMasterTests
{
    public GrabMasterTests() => Host.Reset();

    /// <summary>
    /// Layer numbers: grabbable props, buttons and impact surfaces. The systems are given masks
    /// built as 1 &lt;&lt; layer, so each one sees only its own kind.
    /// </summary>
    const int Props = 8, Buttons = 9, Floor = 10;
    /// <summary>
    /// Filled by the GrabEvents handlers that Player adds, with one entry per event in the order
    /// raised.
    /// </summary>
    readonly List<bool> inRange = new List<bool>(), holding = new List<bool>();

    // The player's camera at the origin looking along +z, grabbing with the old keys (E, mouse, G) or
    // with Input System actions bound the usual way (E, the mouse's buttons, delta and wheel, G).
    GrabSystem Player(bool actions = false, params (string, object)[] fields)
    {
        // The handlers are added before any prop exists, so the first in-range change is recorded.
        GrabEvents.OnGrabbableInRangeChanged += inRange.Add;
        GrabEvents.OnHoldingChanged += holding.Add;
        // Either input component goes on the player object. With actions, each Input System field
        // gets a reference with a single binding path, and throw and throw-held share the left
        // mouse button.
        var input = actions ? (Component)Scene.Add<NewGrabInput>("Player") : Scene.Add<LegacyGrabInput>("Player");
        if (actions)
            foreach (var (field, path) in new[] { ("grabAction", "<Keyboard>/e"), ("throwAction", "<Mouse>/leftButton"),
                ("throwHeldAction", "<Mouse>/leftButton"), ("rotateHeldAction", "<Mouse>/rightButton"), ("rotationDeltaAction", "<Mouse>/delta"),
                ("pushAction", "<Keyboard>/g"), ("scrollAction", "<Mouse>/scroll/y") })
                Host.Set(input, field, InputActionReference.Create(new InputAction(field, binding: path)));
        // Unity's Camera.main returns an enabled camera tagged MainCamera, so this object becomes
        // the main camera.
        input.tag = "MainCamera";
        input.gameObject.AddComponent<Camera>();
        var grab = input.gameObject.AddComponent<GrabSystem>();
        // The mask holds only the Props layer and is set by field name.
        Host.Set(grab, "grabbableLayer", (LayerMask)(1 << Props));
        // Optional overrides such as holdDistance are applied last through With.
        return grab.With(fields);
    }

    /// <summary>
    /// Makes a box collider of the given size on a layer. If T is a collider type the box itself is
    /// returned; otherwise T is added to the box's object. One helper therefore yields floors,
    /// triggers, rigidbodies and scripts.
    /// </summary>
    static T Body<T>(string name, Vector3 at, int layer, float size = 0.5f, bool trigger = false) where T : Component
    {
        var box = Scene.Box(name, at, Vector3.one * size, trigger);
        box.gameObject.layer = layer;
        return box as T ?? box.gameObject.AddComponent<T>();
    }

    static GrabbableObject Box(Vector3 at, params (string, object)[] fields) =>
        Body<GrabbableObject>("Box", at, Props).With(fields);

    // Turns the wheel for two seconds, then lets the object settle.
    static void Scroll(float notchesPerFrame)
    {
        // Turns the wheel by notchesPerFrame on each of 120 frames, then runs one more second with
        // no turning.
        for (int i = 0; i < 120; i++)
        {
            Host.Scroll(notchesPerFrame);
            Host.Frame();
        }
        Host.Run(1f);
    }

    [Fact]
    public void GrabPullsTheObjectToTheHoldPointScrollMovesItAndItDropsOrIsReleased()
    {
        Player(actions: true);
        // One frame after a box appears 2 units ahead, in-range is raised once with true.
        var box = Box(new Vector3(0f, 0f, 2f));
        Host.Frame();
        Assert.Equal(new[] { true }, inRange);

        // E grabs: holding becomes true and gravity turns off. After a second the box rests within
        // 0.05 of the point 2 units ahead.
        Host.Tap(KeyCode.E);
        Assert.Equal(new[] { true }, holding);
        Assert.False(box.rb.useGravity);
        Host.Run(1f);
        Assert.True(Vector3.Distance(new Vector3(0f, 0f, 2f), box.transform.position) < 0.05f);

        // Long scrolling each way settles the box at about 4 units out and about 0.5 units in, the
        // two ends the wheel reaches.
        Scroll(1f);
        Assert.Equal(4f, box.transform.position.z, 1);
        Scroll(-1f);
        Assert.Equal(0.5f, box.transform.position.z, 1);

        // E again drops the box: holding records false and gravity comes back.
        Host.Tap(KeyCode.E);
        Assert.Equal(new[] { true, false }, holding);
        Assert.True(box.rb.useGravity);

        // After a regrab the box is moved 5 units behind the camera. Within 0.05 s the hold ends
        // by itself, so holding records true and false a second time and gravity is restored.
        Host.Tap(KeyCode.E);
        box.transform.position = new Vector3(0f, 0f, -5f);
        Host.Run(0.05f);
        Assert.Equal(new[] { true, false, true, false }, holding);
        Assert.True(box.rb.useGravity);
    }

    [Fact]
    public void ChargedThrowPullsCloserAndThrowsAtMaxForceNonThrowableStaysAndPushNeedsEmptyHands()
    {
        Player(actions: true);
        var box = Box(new Vector3(0f, 0f, 2f), ("maxThrowForce", 30f));
        Host.Tap(KeyCode.E);
        // Holding the left button for three seconds while holding pulls the box in to 1.5 units.
        // Releasing it sends the box along +z at the maxThrowForce of 30 and ends the hold.
        Host.Press(KeyCode.Mouse0);
        Host.Run(3f);
        Assert.Equal(1.5f, box.transform.position.z, 1);
        Host.Release(KeyCode.Mouse0);
        Host.Frame();
        Assert.Equal(30f, box.rb.velocity.z, 0);
        Assert.Equal(new[] { true, false }, holding);

        // Half a second lets the thrown box move off before another box is placed at the same
        // spot.
        Host.Run(0.5f);
        // With canThrow false, a left click does not launch the held box.
        var kept = Box(new Vector3(0f, 0f, 2f), ("canThrow", false));
        Host.Tap(KeyCode.E);
        Host.Tap(KeyCode.Mouse0);
        Assert.True(kept.rb.velocity.magnitude < 1f);

        // G then gives kept a speed of 5 along +z.
        Host.Press(KeyCode.G);
        Host.Frame();
        Assert.Equal(5f, kept.rb.velocity.z, 0);
    }

    [Fact]
    public void RotateKeyTurnsTheHeldObjectWithTheMouseAndRaisesRotateMode()
    {
        var grab = Player(actions: true);
        var modes = new List<bool>();
        // The rotate-mode event is read by field name, and each bool it raises is recorded.
        Host.Get<UnityEvent<bool>>(grab, "onRotateModeChanged").AddListener(modes.Add);
        var box = Box(new Vector3(0f, 0f, 2f));
        Host.Tap(KeyCode.E);

        // Holding the right button enters rotate mode. A mouse move of 3 over a second of frames
        // yaws the box by about 10 degrees, and the release leaves rotate mode, so modes reads
        // true then false.
        Host.Press(KeyCode.Mouse1);
        Host.Frame();
        Host.MoveMouse(3f, 0f); // the action reads the delta itself, the old "Mouse X" axis a tenth of it
        Host.Run(1f);
        Host.Release(KeyCode.Mouse1);
        Host.Frame();
        Assert.Equal(new[] { true, false }, modes);
        Assert.True(Quaternion.Angle(Quaternion.Euler(0f, 10f, 0f), box.transform.rotation) < 0.5f);

        // About an offset pivot every frame's turn counts, also at four frames a physics step.
        Host.Tap(KeyCode.E);
        // One second after the drop lets the first box fall before the pivoted body is placed at
        // the same spot.
        Host.Run(1f);
        var pivoted = Body<GrabbableObject>("Pivoted", new Vector3(0f, 0f, 2f), Props);
        // The pivot sits 0.2 off the body's centre along x. It is parented with its world position
        // kept, then set as grabPivot.
        Transform pivot = Scene.Point("Pivot", new Vector3(0.2f, 0f, 2f));
        pivot.SetParent(pivoted.transform, true);
        pivoted.With(("grabPivot", pivot));
        Host.Tap(KeyCode.E);
        Host.Press(KeyCode.Mouse1);
        // 200 frames of 1/200 s each add 0.3 of mouse movement, 60 in all. With several frames per
        // physics step, the turn must still total about 60 degrees of yaw.
        for (int i = 0; i < 200; i++)
        {
            Host.MoveMouse(0.3f, 0f);
            Host.Frame(1f / 200f);
        }
        Host.Release(KeyCode.Mouse1);
        Host.Frame();
        Assert.True(Quaternion.Angle(Quaternion.Euler(0f, 60f, 0f), pivoted.transform.rotation) < 1f);
    }

    /// <summary>
    /// A socket-ready prop: its type, a GrabbableObject on the same object, made active once set
    /// up, and gravity off so it stays where it is placed until a socket takes it.
    /// </summary>
    static SocketableItem Item(SocketType type, Vector3 at)
    {
        var item = Body<SocketableItem>("Item", at, Props);
        item.type = type;
        item.gameObject.AddComponent<GrabbableObject>();
        item.gameObject.SetActive(true);
        item.GetComponent<Rigidbody>().useGravity = false;
        return item;
    }

    [Fact]
    public void SocketsSnapTheirTypeReleaseOnGrabWaitCooldownNotifyTheGroupAndEject()
    {
        // Uses the old-key input with a hold distance of 3.
        Player(fields: ("holdDistance", 3f));
        var group = Scene.Add<PuzzleSocketGroup>("Group");
        var sockets = new ObjectSocket[2];
        // Two Cube sockets 5 units apart. Each is a trigger on layer 0 with an ejector, the shared
        // group and a snap point 0.1 above it.
        for (int i = 0; i < 2; i++)
        {
            var at = new Vector3(i * 5f, 0f, 2f);
            var trigger = Body<ObjectSocket>("Socket", at, 0, trigger: true);
            trigger.gameObject.AddComponent<SocketEjector>();
            sockets[i] = trigger.With(("acceptedSocketType", SocketType.Cube), ("puzzleGroup", group),
                ("snapPoint", Scene.Point("Snap", at + Vector3.up * 0.1f)));
        }
        int filled = 0, unfilled = 0;
        // The group's two events count how often it becomes full and how often it loses an item.
        group.With(("sockets", sockets), ("onAllSocketsFilled", Listen(() => filled++)), ("onAnySocketUnfilled", Listen(() => unfilled++)));

        // After one frame, a Cube overlapping socket 0 is parented to it, moved to its snap point
        // and made kinematic. The Sphere at socket 1 is not accepted.
        var first = Item(SocketType.Cube, new Vector3(0.1f, 0f, 2f));
        var sphere = Item(SocketType.Sphere, new Vector3(5.1f, 0f, 2f));
        Host.Frame();
        Assert.Equal(sockets[0].transform, first.transform.parent);
        Assert.Equal(new Vector3(0f, 0.1f, 2f), first.transform.position);
        Assert.True(first.GetComponent<Rigidbody>().isKinematic);
        Assert.False(sockets[1].IsFilled());

        // A second Cube fills socket 1, so the group reports full once.
        var second = Item(SocketType.Cube, new Vector3(5.1f, 0f, 2f));
        Host.Frame();
        Assert.Equal((1, 0), (filled, unfilled));

        // E grabs the socketed item in view, which unparents it, makes it dynamic and makes the
        // group report unfilled once.
        Host.Tap(KeyCode.E);
        Assert.Null(first.transform.parent);
        Assert.False(first.GetComponent<Rigidbody>().isKinematic);
        Assert.Equal((1, 1), (filled, unfilled));
        // Ejecting socket 0 after its item was grabbed leaves the held item's gravity off.
        sockets[0].GetComponent<SocketEjector>().Eject();
        Assert.False(first.GetComponent<Rigidbody>().useGravity);
        // third overlaps socket 0 at once. It is still not taken after 0.1 s but is taken by 0.3
        // s, which is the wait after a grab. The group then reports full a second time.
        var third = Item(SocketType.Cube, new Vector3(0f, -0.1f, 2f));
        Host.Run(0.1f);
        Assert.False(sockets[0].IsFilled());
        Host.Run(0.2f);
        Assert.Equal(sockets[0].transform, third.transform.parent);
        Assert.Equal((2, 1), (filled, unfilled));

        // Ejecting socket 1 unparents second and gives it an upward velocity of 2, and the group
        // reports unfilled again.
        sockets[1].GetComponent<SocketEjector>().Eject();
        Assert.Null(second.transform.parent);
        Assert.Equal(new Vector3(0f, 2f, 0f), second.GetComponent<Rigidbody>().velocity);
        Assert.Equal((2, 2), (filled, unfilled));
    }

    /// <summary>
    /// Wraps a callback in a UnityEvent, so it can be set into an event field by name.
    /// </summary>
    static UnityEvent Listen(UnityAction call)
    {
        var e = new UnityEvent();
        e.AddListener(call);
        return e;
    }

    [Fact]
    public void PressurePlateActivatesAtItsWeightAndDeactivatesBelowOncePerChange()
    {
        int on = 0, off = 0;
        // The floor's top is at 0: centre -1, size 2. The plate is a 1-unit trigger centred at the
        // origin and activates at a weight of 5.
        Body<BoxCollider>("Floor", new Vector3(0f, -1f, 0f), 0, 2f).With();
        var plate = Body<PressurePlate>("Plate", Vector3.zero, 0, 1f, trigger: true);
        plate.With(("activationWeight", 5f), ("onPlateActivated", Listen(() => on++)), ("onPlateDeactivated", Listen(() => off++)));
        // Each weight is a 0.5 box given its mass before it is made active, starting at 0.4 inside
        // the plate's volume.
        Rigidbody Weight(float mass)
        {
            var rb = Body<Rigidbody>("Weight", new Vector3(0f, 0.4f, 0f), 0);
            rb.mass = mass;
            rb.gameObject.SetActive(true);
            return rb;
        }

        // The weights fall onto the plate and rest on the floor under it.
        Weight(3f);
        // A weight of 3 alone is under 5, so nothing fires. Adding 2 makes exactly 5 and activates
        // once, so reaching the weight counts. The second box rests at 0.25, half its size above
        // the floor.
        Host.Run(1f);
        Assert.Equal((0, 0), (on, off));
        var second = Weight(2f);
        Host.Run(1f);
        Assert.Equal((1, 0), (on, off));
        Assert.Equal(0.25f, second.position.y, 3);
        // Moving the 2 away leaves 3, below 5, and deactivates once.
        second.transform.position = new Vector3(3f, 0f, 0f);
        Host.Run(0.1f);
        Assert.Equal((1, 1), (on, off));

        // A body of two colliders weighs on the plate while one of them is still inside.
        var twoPart = Body<Rigidbody>("Weight", new Vector3(0f, 0.4f, 0f), 0);
        // A mass of 2 with a 0.2 child box brings the total back to 5 and activates a second time.
        twoPart.mass = 2f;
        var part = Scene.Box("Part", new Vector3(0f, 0.4f, 0f), Vector3.one * 0.2f);
        part.transform.SetParent(twoPart.transform, true);
        part.gameObject.SetActive(true);
        twoPart.gameObject.SetActive(true);
        Host.Run(1f);
        Assert.Equal((2, 1), (on, off));
        // Lifting only the child out leaves the body's main box inside, so its mass still counts
        // and no deactivation follows.
        part.transform.localPosition = new Vector3(0f, 2f, 0f);
        Host.Run(0.1f);
        Assert.Equal((2, 1), (on, off));
    }

    [Fact]
    public void LookingAtAButtonRaisesInRangeAndTheGrabActionPressesASinglePressButtonOnce()
    {
        var interactable = new List<bool>();
        GrabEvents.OnInteractableInRangeChanged += interactable.Add;
        var interaction = Scene.Add<InteractionSystem>("Player"); // its required IGrabInput comes after
        interaction.tag = "MainCamera";
        interaction.gameObject.AddComponent<Camera>();
        Host.Set(interaction, "interactableLayer", (LayerMask)(1 << Buttons));
        // Only the grab action is set, and it is the one that presses buttons.
        interaction.gameObject.AddComponent<NewGrabInput>().With(("grabAction", InputActionReference.Create(new InputAction("Grab", InputActionType.Button, "<Keyboard>/e"))));
        int presses = 0;
        Body<PhysicalButton>("Button", new Vector3(0f, 0f, 2f), Buttons)
            .With(("allowMultiplePresses", false), ("onButtonPressed", Listen(() => presses++)));

        // One frame raises interactable-in-range. Two E taps on a single-press button give one
        // press.
        Host.Frame();
        Assert.Equal(new[] { true }, interactable);
        Host.Tap(KeyCode.E);
        Host.Tap(KeyCode.E);
        Assert.Equal(1, presses);
    }

    [Fact]
    public void FastImpactOnAListedLayerPlaysLouderWithSpeedAndSlowOrUnlistedPlaysNothing()
    {
        var clip = new AudioClip();
        Body<BoxCollider>("Floor", new Vector3(0f, -2.5f, 0f), Floor, 4f).With();
        Body<BoxCollider>("Wall", new Vector3(10f, -2.5f, 0f), 0, 4f).With();
        // Each can has gravity off and a constant downward speed, with its own AudioEventPlayer
        // and a mask that lists only the Floor layer.
        AudioSource Drop(float x, float speed)
        {
            var rb = Body<Rigidbody>("Can", new Vector3(x, 0f, 0f), 0);
            rb.useGravity = false;
            rb.velocity = Vector3.down * speed;
            var player = rb.gameObject.AddComponent<AudioEventPlayer>();
            rb.gameObject.AddComponent<ImpactSound>().With(("audioPlayer", player), ("surfaceLayers", (LayerMask)(1 << Floor)),
                ("impactClip", new AudioClipSettings { clip = clip }));
            return rb.GetComponent<AudioSource>();
        }

        // Cans at x 0, -1 and 1 drop onto the Floor-layer box. The can at x 10 hits a wall on
        // layer 0, which is outside the mask.
        var fast = Drop(0f, 5.75f);
        var faster = Drop(-1f, 20f);
        var slow = Drop(1f, 1f);
        var unlisted = Drop(10f, 5.75f);
        Host.Run(0.5f);
        // A speed of 5.75 plays at volume 0.5 and a speed of 20 plays at 1. Speed 1 and the wall
        // impact play nothing. oneShots records clip and volume.
        Assert.Equal(new[] { (clip, 0.5f) }, fast.oneShots);
        Assert.Equal(new[] { (clip, 1f) }, faster.oneShots);
        Assert.Empty(slow.oneShots);
        Assert.Empty(unlisted.oneShots);
    }

    [Fact]
    public void CrosshairIsDefaultThenOpenHandInRangeThenClosedHandWhileHolding()
    {
        Player();
        var shapes = new[] { new GameObject("Default"), new GameObject("Open"), new GameObject("Closed") };
        Scene.Add<UIManager>("UI").With(("defaultCrosshair", shapes[0]), ("openHandCrosshair", shapes[1]), ("closedHandCrosshair", shapes[2]));
        bool[] Shown() => new[] { shapes[0].activeSelf, shapes[1].activeSelf, shapes[2].activeSelf };
        // Before anything is in range, only the default shape is active.
        Assert.Equal(new[] { true, false, false }, Shown());

        // One frame after a box appears ahead the open hand shows, and E switches it to the closed
        // hand.
        Box(new Vector3(0f, 0f, 2f));
        Host.Frame();
        Assert.Equal(new[] { false, true, false }, Shown());
        Host.Tap(KeyCode.E);
        Assert.Equal(new[] { false, false, true }, Shown());
    }

    // Reads a provider each frame, as the FPS controller the providers are made for does.
    class Reader : MonoBehaviour
    {
        public Vector2 move, look;
        public bool jump, sprint;
        public InputDevice device;
        void Update()
        {
            // Reads whichever provider is on the object, and asks for the look device only when
            // that provider also implements ILookDeviceInput.
            var input = GetComponent<IFPSInput>();
            (move, look, jump, sprint) = (input.GetMoveInput(), input.GetLookInput(), input.JumpPressed(), input.IsSprinting());
            device = (input as ILookDeviceInput)?.GetCurrentLookDevice();
        }
    }

    [Fact]
    public void FpsInputsGiveMoveLookOneFrameJumpHeldSprintGamepadLatchAndTheLookDevice()
    {
        var legacy = Scene.Add<LegacyFPSInput>("Legacy").gameObject.AddComponent<Reader>();
        legacy.gameObject.SetActive(true);
        // Move is a WASD composite. Sprint is bound to both left shift and the gamepad's stick
        // press.
        var move = new InputAction("Move");
        move.AddCompositeBinding("2DVector").With("Up", "<Keyboard>/w").With("Down", "<Keyboard>/s")
            .With("Left", "<Keyboard>/a").With("Right", "<Keyboard>/d");
        var sprint = new InputAction("Sprint", InputActionType.Button, "<Keyboard>/leftShift");
        sprint.AddBinding("<Gamepad>/leftStickPress");
        var fresh = Scene.Add<NewFPSInput>("New").With(("moveAction", InputActionReference.Create(move)),
            ("lookAction", InputActionReference.Create(new InputAction("Look", binding: "<Mouse>/delta"))),
            ("jumpAction", InputActionReference.Create(new InputAction("Jump", InputActionType.Button, "<Keyboard>/space"))),
            ("sprintAction", InputActionReference.Create(sprint))).gameObject.AddComponent<Reader>();

        // W gives up, Space jump and shift sprint. The mouse move of 10, -5 reaches the legacy
        // look as a tenth and the new look in full, and the new provider reports the mouse as its
        // look device.
        Host.Press(KeyCode.W);
        Host.Press(KeyCode.Space);
        Host.Press(KeyCode.LeftShift);
        Host.MoveMouse(10f, -5f);
        Host.Frame();
        foreach (var r in new[] { legacy, fresh })
            Assert.Equal((Vector2.up, true, true), (r.move, r.jump, r.sprint));
        Assert.Equal((new Vector2(1f, -0.5f), new Vector2(10f, -5f)), (legacy.look, fresh.look));
        Assert.Same(Mouse.current, fresh.device);

        // One frame later jump is false on both although Space is still down, and sprint is off
        // once shift is released. With no mouse movement the look device is null.
        Host.Release(KeyCode.LeftShift);
        Host.Frame();
        Assert.Equal((false, false, false, false), (legacy.jump, fresh.jump, legacy.sprint, fresh.sprint));
        Assert.Null(fresh.device);

        // Each JoystickButton8 tap flips the new provider's sprint, and the value stays after the
        // button is released.
        Host.Tap(KeyCode.JoystickButton8);
        Assert.True(fresh.sprint);
        Host.Tap(KeyCode.JoystickButton8);
        Assert.False(fresh.sprint);
    }
}
