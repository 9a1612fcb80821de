using System.Collections.Generic;
using System.Linq;
using Cinemachine;
using UnityEngine;
using UnityEngine.Playables;
using UnityStandIn;
using Xunit;

public class EnemyTests
{
    public EnemyTests()
    {
        Host.Reset();
        PlayerHidingTracker.Clear();
    }

    /// <summary>The capture rig: gauge, QTE input, the catch sequence and its tutorial prompt.</summary>
    static EnemyCatchSequenceController Catch(PlayerStateController player, EnemyEventChase enemy, out GameObject prompt,
        CameraViewToggle view = null, PlayableDirector fail = null)
    {
        var gauge = Scene.Add<PlayerCaptureGauge>("Gauge").With();
        prompt = new GameObject("QtePrompt");
        var closeUp = Scene.Add<QteCameraSwitcher>("QteCameras").With(("qteCamera", Scene.Add<CinemachineVirtualCamera>("QteCam").With()));
        var sequence = Scene.Add<EnemyCatchSequenceController>("CatchSequence").With(("playerState", player),
            ("playerHealth", player.GetComponent<PlayerHealth>()), ("captureGauge", gauge), ("enemyEventChase", enemy),
            ("qteTutorialUI", prompt), ("viewToggle", view), ("failDirector", fail), ("cameraSwitcher", closeUp),
            ("fpsCamera", Scene.Add<CinemachineVirtualCamera>("FpsCam").With()));
        Scene.Add<CaptureInputController>("CaptureInput").With(("sequenceController", sequence), ("gauge", gauge), ("cameraToggle", view));
        // The enemy is handed the sequence only when there is one; the fail-timeline test passes
        // null and starts the catch through an EnemyCatch trigger instead.
        if (enemy != null) Host.Set(enemy, "catchController", sequence);
        // Callers get a scene that has already been stepped once.
        Host.Frame();
        return sequence;
    }

    /// <summary>
    /// Keeps the lines that hold the marker and cuts each just after it; the marker "State Changed:
    /// " is 15 characters long, so "[Enemy] State Changed: Patrol -&gt; Chase" gives "Patrol -&gt;
    /// Chase".
    /// </summary>
    static List<string> StateChanges(List<string> logs) =>
        logs.Where(l => l.Contains("State Changed: ")).Select(l => l.Substring(l.IndexOf("State Changed: ") + 15)).ToList();

    [Fact]
    public void EnemyPatrolsSeesChasesLosesSightInvestigatesAndReturnsToPatrol()
    {
        // The list is read only after the runs below, so it collects the messages logged from here
        // on.
        var logs = Scene.Logs(LogType.Log);
        var player = Scene.Player(new Vector3(0f, 0f, -30f)).State;
        var enemy = Scene.Enemy(player.transform, Vector3.zero).With(
            ("waypoints", new[] { Scene.Point("W0", new Vector3(10f, 0f, 0f)), Scene.Point("W1", new Vector3(-10f, 0f, 0f)) }));

        // Walking from the origin toward W0 at x=10 for one second should leave the enemy between
        // x=1.5 and 2.5, and the player, 30 units back at z=-30, has caused no state change yet.
        Host.Run(1f);
        Assert.InRange(enemy.transform.position.x, 1.5f, 2.5f);
        Assert.Empty(StateChanges(logs));

        player.transform.position = new Vector3(10f, 0f, 0f);
        Host.Run(0.5f);
        Assert.True(enemy.IsChasing);

        // A wall between them: the enemy goes to where it last saw the player, looks about, and patrols again.
        Scene.Box("Wall", new Vector3(13f, 1f, 0f), new Vector3(0.5f, 4f, 10f)).gameObject.SetActive(true);
        // The player moves to x=17, beyond the wall centred at x=13, so LastSeenPosition should
        // stay at the x=10 point where it was last in view.
        player.transform.position = new Vector3(17f, 0f, 0f);
        Host.Run(4f);
        Assert.False(enemy.IsChasing);
        Assert.Equal(new Vector3(10f, 0f, 0f), enemy.LastSeenPosition);
        Host.Run(8f);
        // Twelve seconds after the wall, the enemy has passed through all four transitions in this
        // exact order.
        Assert.Equal(new[] { "Patrol -> Chase", "Chase -> InvestigateLastSeen", "InvestigateLastSeen -> ReturnToPatrol", "ReturnToPatrol -> Patrol" },
            StateChanges(logs));
    }

    [Fact]
    public void CaughtPlayerMashesSpaceToEscapeAndTheEnemyChasesAgainFromBehind()
    {
        // The player stands 6 units in front of the enemy at the origin, close enough for the
        // forced chase to reach it within the 1.5 seconds run below.
        var player = Scene.Player(new Vector3(0f, 0f, 6f)).State;
        var enemy = Scene.Enemy(player.transform, Vector3.zero).With();
        var sequence = Catch(player, enemy, out GameObject prompt);
        Renderer body = enemy.GetComponentInChildren<Renderer>();
        var qteCam = Object.FindObjectsOfType<CinemachineVirtualCamera>().Single(c => c.name == "QteCam");

        enemy.StartForcedChase();
        Host.Run(1.5f);
        Assert.True(sequence.IsWaitingForQte);
        Assert.True(enemy.IsAiFrozen);
        Assert.False(body.enabled);
        Assert.True(prompt.activeSelf);
        Assert.True(player.IsCaptured);
        // While the QTE waits, the close-up camera is raised to priority 50; after the escape it
        // is expected back at 0.
        Assert.Equal(50, qteCam.Priority);

        // Nine presses leave the QTE still waiting and the tenth ends it, so ten presses is the
        // count this test expects.
        for (int i = 0; i < 9; i++) Host.Tap(KeyCode.Space);
        Assert.True(sequence.IsWaitingForQte);
        Host.Tap(KeyCode.Space);
        Host.Run(0.6f);
        Assert.False(sequence.IsRunning);
        Assert.False(player.IsCaptured);
        Assert.False(prompt.activeSelf);
        Assert.True(body.enabled);
        Assert.Equal(0, qteCam.Priority);
        Assert.True(enemy.IsChasing);
        // Warped 5 units behind the player, it has only just started running back.
        Assert.InRange(player.transform.position.z - enemy.transform.position.z, 4f, 5f);
    }

    [Fact]
    public void FailedQteSplitsTheDamageOverTheFailTimelineAndReportsGameOverAtZeroHp()
    {
        var player = Scene.Player(Vector3.zero).State;
        // The timeline is 3 seconds long, and the damage below is expected spread over those 3
        // seconds.
        var failTimeline = Scene.Add<PlayableDirector>("FailTimeline").With(("m_Duration", 3.0));
        var pressQ = new GameObject("PressQ");
        Scene.Add<TransitionToGameOver>("GameOver").With(("gameOverPromptUI", pressQ));
        var sequence = Catch(player, null, out _, fail: failTimeline);
        // The hand trigger sits at the origin, where the player stands, so the next frame starts
        // the catch sequence without any enemy.
        Scene.Trigger<EnemyCatch>("EnemyHand", Vector3.zero, Vector3.one)
            .With(("sequence", sequence), ("playerState", player));
        var health = player.GetComponent<PlayerHealth>();

        Host.Frame();
        Assert.True(sequence.IsRunning);
        Assert.False(pressQ.activeSelf);
        // For the first 6.7 seconds no damage lands and the fail timeline plays; then each further
        // second takes a share: 100 to 66 (34), to 33 (33), to 0 (33).
        Host.Run(6.7f);
        Assert.Equal(100, health.CurrentHP);
        Assert.Equal(PlayState.Playing, failTimeline.state);
        Host.Run(1f);
        Assert.Equal(66, health.CurrentHP);
        Host.Run(1f);
        Assert.Equal(33, health.CurrentHP);
        Host.Run(1f);
        Assert.Equal(0, health.CurrentHP);
        // Only at zero HP does the game-over prompt appear.
        Assert.True(pressQ.activeSelf);
    }

    [Fact]
    public void HiddenPlayerIsFoundByANearEnemyWhileAFarOneInvestigatesTheLastSeenPoint()
    {
        var logs = Scene.Logs(LogType.Log);
        var player = Scene.Player(new Vector3(40f, 0f, 0f)).State;
        var enemy = Scene.Enemy(player.transform, Vector3.zero, 90f).With(("allowLoseSightDuringForcedChase", true), ("searchSpeed", 10f));
        var sequence = Catch(player, enemy, out _);
        // The spot, centred at (40, 1, 5) with size 2, contains the point (40, 0, 5) the player
        // steps to below.
        var spot = Scene.Trigger<HidingSpotTrigger>("HideHole", new Vector3(40f, 1f, 5f), new Vector3(2f, 2f, 2f)).With();

        // Far and out of sight for over a second: the enemy goes to where it last saw the player.
        enemy.StartForcedChase();
        Host.Run(1.2f);
        player.transform.position = new Vector3(40f, 0f, 5f);
        Host.Run(0.1f);
        Assert.True(PlayerHidingTracker.IsHiding);
        Assert.Equal(spot.GetComponent<HidingSpot>(), PlayerHidingTracker.CurrentSpot);
        // Hiding after more than a second out of sight sends the forced chase to
        // InvestigateLastSeen.
        Assert.Equal("ForcedChase -> InvestigateLastSeen", StateChanges(logs).Last());

        Host.Run(3f);
        // Moving to x=80 takes the player out of the spot, and one frame is enough to clear the
        // tracker.
        player.transform.position = new Vector3(80f, 0f, 0f);
        Host.Frame();
        Assert.False(PlayerHidingTracker.IsHiding);
        Assert.Null(PlayerHidingTracker.CurrentSpot);

        // Hiding again with the enemy near: it walks to the spot and catches the player.
        player.transform.position = new Vector3(40f, 0f, 5f);
        Host.Run(1.5f);
        Assert.True(sequence.IsRunning);
        Assert.True(player.IsCaptured);
        // Being caught also clears the hiding state.
        Assert.False(PlayerHidingTracker.IsHiding);
    }

    [Fact]
    public void DuringTheQteEMovesTheViewToTheAlternateAnchorAndBackOutsideItNothing()
    {
        var player = Scene.Player(Vector3.zero).State;
        var rig = Scene.Point("Rig", new Vector3(0f, 2f, -3f));
        var director = Scene.Add<CameraDirector>("CameraDirector").With(("cameraRig", rig));
        var anchor = Scene.Point("FirstPerson", new Vector3(0f, 1.6f, 0.2f), Quaternion.Euler(10f, 180f, 0f));
        var toggle = Scene.Add<CameraViewToggle>("ViewToggle").With(("cameraDirector", director), ("altCameraTarget", anchor));
        var sequence = Catch(player, null, out _, view: toggle);

        // Before any QTE, E leaves the rig where it is.
        Host.Tap(KeyCode.E);
        Assert.Equal(new Vector3(0f, 2f, -3f), rig.position);

        sequence.StartCatchSequence();
        // 0.6 seconds into the sequence, E is expected to take the rig to the anchor, yaw 180, and
        // a second E to restore the rig's first position and identity rotation.
        Host.Run(0.6f);
        Host.Tap(KeyCode.E);
        Assert.Equal(anchor.position, rig.position);
        Assert.Equal(180f, rig.eulerAngles.y, 2);
        Host.Tap(KeyCode.E);
        Assert.Equal(new Vector3(0f, 2f, -3f), rig.position);
        Assert.Equal(Quaternion.identity, rig.rotation);
    }

    [Fact]
    public void CaptureActorFollowsTheEnemyPoseOnlyBetweenStartAndEnd()
    {
        var actor = Scene.Point("Actor", Vector3.zero);
        var enemy = Scene.Point("Enemy", new Vector3(5f, 0f, 0f), Quaternion.Euler(0f, 90f, 0f));
        var anchor = Scene.Point("Anchor", new Vector3(5f, 0f, 1f));
        var handler = Scene.Add<CaptureSequenceHandler>("Capture")
            .With(("captureActorRoot", actor), ("enemyActorRoot", enemy), ("catchAnchor", anchor));

        // Starting snaps the actor straight to catchAnchor; after each frame it takes the enemy's
        // position and rotation.
        handler.StartCaptureSequence();
        Assert.Equal(anchor.position, actor.position);
        enemy.SetPositionAndRotation(new Vector3(6f, 0f, 2f), Quaternion.Euler(0f, 45f, 0f));
        Host.Frame();
        Assert.Equal(enemy.position, actor.position);
        Assert.Equal(enemy.rotation, actor.rotation);

        handler.EndCaptureSequence();
        enemy.position = new Vector3(9f, 0f, 9f);
        Host.Frame();
        // After EndCaptureSequence the enemy's move to (9, 0, 9) is ignored, and the actor keeps
        // the last pose it copied.
        Assert.Equal(new Vector3(6f, 0f, 2f), actor.position);
    }

    [Fact]
    public void YawStaysAsOnEnableWhileThePitchFollows()
    {
        var head = Scene.Add<LockYawDuringCatch>("Head");
        // The 30° yaw is set before With(), so it is the yaw held; a later rotation of pitch 20°
        // and yaw 120° comes back after one frame as pitch 20° and yaw 30°.
        head.transform.rotation = Quaternion.Euler(0f, 30f, 0f);
        head.With();

        head.transform.rotation = Quaternion.Euler(20f, 120f, 0f);
        Host.Frame();
        Assert.Equal(30f, head.transform.eulerAngles.y, 2);
        Assert.Equal(20f, head.transform.eulerAngles.x, 2);
    }

    [Fact]
    public void SightingPlaysTheChaseMusicAndReturnToPatrolTheNormalOne()
    {
        AudioClip normal = new AudioClip { name = "Normal" }, chase = new AudioClip { name = "Chase" };
        var source = Scene.Music(normal, chase);
        var player = Scene.Player(new Vector3(0f, 0f, 8f)).State;
        var enemy = Scene.Enemy(player.transform, Vector3.zero).With();

        // With the player 8 units ahead, half a second is enough for a sighting to switch the
        // source to the chase clip.
        Host.Run(0.5f);
        Assert.Equal(chase, source.clip);
        Assert.True(source.isPlaying);
        // The normal clip is expected back at once, without stepping a frame.
        enemy.StartReturnToPatrol();
        Assert.Equal(normal, source.clip);
        Assert.True(source.isPlaying);
    }

    [Fact]
    public void SightingTriggerTurnsTheEnemyThenChasesAndTheTrapSoundsAndChases()
    {
        var player = Scene.Player(new Vector3(0f, 0f, -50f)).State;
        // The watcher starts 20 units along -x from the zone, so when the player steps into the
        // zone at the origin it should turn to face +x.
        var watcher = Scene.Enemy(player.transform, new Vector3(-20f, 0f, 0f), 270f).With();
        var hunter = Scene.Enemy(player.transform, new Vector3(0f, 0f, 40f)).With();
        Scene.Trigger<SightingTrigger>("Sighting", Vector3.zero, new Vector3(4f, 4f, 4f))
            .With(("targetEnemy", watcher), ("chaseDelay", 2f));
        var alarm = new AudioClip { name = "Alarm" };
        Scene.Trigger<DetectionTrapTrigger>("Trap", new Vector3(0f, 0f, 10f), new Vector3(4f, 4f, 4f))
            .With(("targetEnemy", hunter), ("alarmSE", alarm));

        player.transform.position = Vector3.zero;
        Host.Frame();
        Assert.True(Vector3.Dot(watcher.transform.forward, Vector3.right) > 0.99f);
        // chaseDelay is 2 seconds: after about 1.9 seconds the watcher is not chasing yet, and by
        // about 2.1 seconds it is.
        Host.Run(1.9f);
        Assert.False(watcher.IsChasing);
        Host.Run(0.2f);
        Assert.True(watcher.IsChasing);

        Assert.False(hunter.IsChasing);
        player.transform.position = new Vector3(0f, 0f, 10f);
        Host.Frame();
        // Entering the trap zone at z=10 plays the alarm once at a point and starts the hunter's
        // chase in the same frame.
        Assert.Equal(alarm, AudioSource.playedAtPoint.Single().clip);
        Assert.True(hunter.IsChasing);

        // Not one-shot: after its sequence the zone sets the enemy on the player again.
        var again = Scene.Enemy(player.transform, new Vector3(-20f, 0f, -30f), 270f).With();
        Scene.Trigger<SightingTrigger>("Sighting", new Vector3(0f, 0f, -30f), new Vector3(4f, 4f, 4f))
            .With(("targetEnemy", again), ("chaseDelay", 0f), ("oneShot", false));
        // The player enters the zone, leaves it and enters again, one frame each, while the enemy
        // is already chasing.
        foreach (float z in new[] { -30f, -50f, -30f }) // in, out and in again while it chases
        {
            player.transform.position = new Vector3(0f, 0f, z);
            Host.Frame();
        }
        Assert.True(again.IsChasing);
        again.StartReturnToPatrol();
        Assert.True(again.CanInvestigateNoise()); // no sighting left over from the second entry
        // Leaving and entering the zone again after the enemy returns to patrol sets it chasing
        // once more.
        player.transform.position = new Vector3(0f, 0f, -50f);
        Host.Frame();
        player.transform.position = new Vector3(0f, 0f, -30f);
        Host.Frame();
        Assert.True(again.IsChasing);
    }
}
