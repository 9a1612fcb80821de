using UnityEngine;
using UnityEngine.Events;
using UnityStandIn;
using Xunit;

public class Zone1Tests
{
    public Zone1Tests() => Host.Reset();

    static Transform Player(Vector3 at)
    {
        var body = Scene.Add<BoxCollider>("Player");
        body.tag = "Player";
        body.transform.position = at;
        body.gameObject.SetActive(true);
        return body.transform;
    }

    static T Trigger<T>(string name, Vector3 at) where T : Component
    {
        var box = Scene.Add<BoxCollider>(name);
        box.isTrigger = true;
        box.transform.position = at;
        return box.gameObject.AddComponent<T>();
    }

    static GameObject Thing(string name, bool active)
    {
        var go = new GameObject(name);
        go.SetActive(active);
        return go;
    }

    static AutoOpenDoor Door(AudioClip slam, params Collider[] blockers) =>
        Scene.Add<AudioSource>("Door").gameObject.AddComponent<AutoOpenDoor>()
            .With(("slamSE", slam), ("collidersToDisableOnOpen", blockers));

    [Fact]
    public void CollapseTriggerShowsTheCollapseAndFiresItsEventOnce()
    {
        GameObject rubble = Thing("Rubble", false);
        var collapse = Trigger<CollapseTrigger>("Collapse", Vector3.zero);
        int fired = 0;
        Host.Get<UnityEvent>(collapse, "onCollapsed").AddListener(() => fired++);
        collapse.With(("collapseObjects", new[] { rubble, null }), ("oneShot", false));
        Transform player = Player(new Vector3(0f, 0f, 5f));
        Host.Frame();

        player.position = Vector3.zero;
        Host.Frame();
        Assert.True(rubble.activeSelf);
        player.position = new Vector3(0f, 0f, 5f);
        Host.Frame();
        player.position = Vector3.zero;
        Host.Frame();
        Assert.Equal(1, fired);
    }

    [Fact]
    public void CaveHideTriggerSwapsTheEnemiesAroundTheDoor()
    {
        GameObject eventEnemy = Thing("EventEnemy", true), patrol = Thing("PatrolEnemy", false);
        AutoOpenDoor door = Door(null);
        var hide = Trigger<CaveHideTrigger>("CaveHide", Vector3.zero)
            .With(("eventEnemy", eventEnemy), ("normalPatrolEnemy", patrol), ("autoOpenDoor", door));
        Player(Vector3.zero);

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
        Quaternion closed = door.transform.rotation;

        door.OpenDoor();
        Host.Run(4f);
        Assert.True(door.isOpen);
        Assert.True(Quaternion.Angle(closed * Quaternion.Euler(0f, -90f, 0f), door.transform.rotation) < 0.01f);
        Assert.False(blocker.enabled);

        var slammer = Trigger<DoorSlamTrigger>("Slam", Vector3.zero).With(("targetDoor", door));
        Transform player = Player(Vector3.zero);
        Host.Run(1f);
        Assert.False(door.isOpen);
        Assert.True(Quaternion.Angle(closed, door.transform.rotation) < 0.01f);
        Assert.True(blocker.enabled);
        Assert.False(slammer.gameObject.activeSelf);

        door.OpenDoor();
        Host.Run(4f);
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
        var events = Scene.Add<EventManager>("EventManager").With();
        GameObject locked = Thing("LockedMessage", false), prompt = Thing("Prompt", false);
        var rattle = new AudioClip();
        var door = Trigger<AudioSource>("HeavyDoor", Vector3.zero).gameObject.AddComponent<HeavyDoorController>()
            .With(("lockedMessageUI", locked), ("interactPromptUI", prompt), ("lockedRattleSE", rattle));
        Quaternion closed = door.transform.rotation;
        Player(Vector3.zero);
        Host.Frame();

        Host.Tap(KeyCode.E);
        Assert.True(locked.activeSelf);
        Assert.Single(door.GetComponent<AudioSource>().oneShots);
        Host.Run(2.1f);
        Assert.False(locked.activeSelf);

        events.isEscapeEventFinished = true;
        Host.Frame();
        Assert.True(prompt.activeSelf);
        Host.Press(KeyCode.E);
        Host.Run(1f);
        Host.Release(KeyCode.E);
        Host.Frame();
        Host.Press(KeyCode.E);
        Host.Run(1f);
        Assert.Equal(closed, door.transform.rotation);
        Host.Run(0.6f);
        Host.Release(KeyCode.E);
        Assert.False(prompt.activeSelf);
        Host.Run(6f);
        Assert.True(Quaternion.Angle(closed * Quaternion.Euler(0f, 90f, 0f), door.transform.rotation) < 0.01f);
    }

    [Fact]
    public void HideSectionHelpersNameMeshesClassifyFloorsAndTurnNormals()
    {
        Assert.Equal(Zone1HideSectionSettings.MeshFolder + "/HideRoom_Floor_PosY_03.asset",
            Zone1HideSectionSettings.SkinMeshAssetPath("HideRoom_Floor", HideSectionBoxFaceId.PosY, 3));
        Assert.True(Zone1HideSectionSettings.IsFloorInteriorSandRole(HideSectionSurfaceRole.Floor));
        Assert.True(Zone1HideSectionSettings.IsFloorInteriorSandRole(HideSectionSurfaceRole.ConnectorFloor));
        Assert.False(Zone1HideSectionSettings.IsFloorInteriorSandRole(HideSectionSurfaceRole.Ceiling));

        var marker = Scene.Add<HideRoomSurfaceMarker>("HideRoom_Wall_Back").With();
        marker.transform.rotation = Quaternion.Euler(0f, 90f, 0f);
        marker.transform.localScale = new Vector3(3f, 3f, 3f);
        Vector3 normal = marker.GetInteriorNormalWorld();
        Assert.True((normal - Vector3.right).magnitude < 1e-4f);
        marker.InteriorNormalLocal = new Vector3(0f, 0.001f, 0f);
        Assert.Equal(Vector3.zero, marker.GetInteriorNormalWorld());
    }
}
