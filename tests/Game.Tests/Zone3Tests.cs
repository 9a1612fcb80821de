using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.AI;
using UnityStandIn;
using Xunit;

public class Zone3Tests
{
    /// <summary>
    /// xUnit runs the constructor before every test, so Host.Reset clears earlier scene objects,
    /// recorded sounds and objectives before each test.
    /// </summary>
    public Zone3Tests() => Host.Reset();

    /// <summary>
    /// Allows ±0.02 around the expected value, which covers frame-step rounding in speeds computed
    /// from elapsed time.
    /// </summary>
    static void Near(float expected, float actual) => Assert.InRange(actual, expected - 0.02f, expected + 0.02f);

    static Transform Player(Vector3 at)
    {
        // The trigger components find the player through this body, which carries the "Player" tag
        // and a controller centred one unit up.
        var body = Scene.Add<CharacterController>("Player");
        body.tag = "Player";
        body.center = new Vector3(0f, 1f, 0f);
        body.transform.position = at;
        return body.With().transform;
    }

    /// <summary>An enemy with a body and a collider, and the Zone 3 ramp on it when asked; left inactive when asked.</summary>
    static EnemyEventChase Enemy(Transform player, Vector3 at, bool ramp = false, bool active = true)
    {
        // The capsule collider gives the enemy a body that the obstacle's enemy trigger can
        // detect.
        var enemy = Scene.Enemy(player, at);
        enemy.gameObject.AddComponent<CapsuleCollider>();
        // The ramp lasts 10 seconds, which the Ramp() expectation in the first test divides by.
        if (ramp) Host.Set(enemy.gameObject.AddComponent<Zone3ChaseRampController>(), "rampDuration", 10f);
        enemy.gameObject.SetActive(active);
        return enemy;
    }

    /// <summary>
    /// Every trigger is a 4×4×4 box named after its component type, centred on the given point, so
    /// it spans ±2 on each axis.
    /// </summary>
    static T Trigger<T>(Vector3 at, params (string, object)[] fields) where T : Component =>
        Scene.Trigger<T>(typeof(T).Name, at, new Vector3(4f, 4f, 4f)).With(fields);

    // Job 1
    [Fact]
    public void ChaseRampSpeedsTheEnemyUpOverTimeByDistancePausesForAnObstacleAndClearsAtTheEnd()
    {
        Transform player = Player(new Vector3(0f, 0f, 100f));
        var enemy = Enemy(player, Vector3.zero, ramp: true);
        var ramp = enemy.GetComponent<Zone3ChaseRampController>();
        var agent = enemy.GetComponent<NavMeshAgent>();
        // Mirrors the ramp's base speed: 3.5 rising linearly to 5.8 over the 10-second ramp. At 5
        // s this gives 3.5 + 2.3 × 0.5 = 4.65.
        float Ramp() => Mathf.Lerp(3.5f, 5.8f, ramp.ElapsedTime / 10f);

        enemy.StartForcedChase();
        Host.Frame();
        Assert.True(ramp.IsChaseActive);
        // The player is 100 units away, which adds 0.4 on top of the base. Elapsed time is about
        // zero after one frame, so the speed is about 3.9.
        Near(3.5f + 0.4f, agent.speed);
        Host.Run(5f);
        Near(Ramp() + 0.4f, agent.speed);
        // 4.65 + 0.4 = 5.05, which checks the time ramp independently of the Ramp() helper.
        Assert.InRange(agent.speed, 5f, 5.1f);

        // The enemy takes up the ramp's speed on its next update.
        player.position = enemy.transform.position + new Vector3(0f, 0f, 6f);
        Host.Run(0.05f);
        // At 6 units the bonus is gone and the speed equals the base.
        Near(Ramp(), agent.speed);
        player.position = enemy.transform.position + new Vector3(0f, 0f, 2f);
        Host.Run(0.05f);
        // At 2 units the base is scaled down to 85%.
        Near(Ramp() * 0.85f, agent.speed);

        // The player is moved to 8 units first, so the motion check after the delay is not
        // affected by the close-range slowdown.
        player.position = enemy.transform.position + new Vector3(0f, 0f, 8f);
        ramp.BeginObstacleDelay(1f);
        Vector3 held = enemy.transform.position;
        Host.Run(1f);
        // While the delay holds, the enemy's position does not change at all over a full second.
        Assert.Equal(held, enemy.transform.position);
        ramp.EndObstacleDelay();
        Host.Run(0.2f);
        // Once released, the enemy covers more than half a unit in 0.2 s.
        Assert.True(enemy.transform.position.z > held.z + 0.5f);

        // Once the chase is over the enemy runs at its own chase speed again.
        enemy.StartReturnToPatrol();
        Assert.False(ramp.IsChaseActive);
        enemy.ResumeChaseImmediate();
        // After the chase ends, the ramp no longer writes the speed, and a new chase uses the
        // enemy's own value of 6.
        Assert.Equal(6f, agent.speed);
    }

    // Job 2
    [Fact]
    public void ChaseObstacleArmsAsThePlayerPassesThenHoldsTheEnemyForItsDelayAndBreaks()
    {
        // The player starts 20 units behind the enemy, outside the pass trigger at z 8.
        Transform player = Player(new Vector3(0f, 0f, -20f));
        var enemy = Enemy(player, Vector3.zero, ramp: true);
        // The blocker sits across the path at z 6, between the enemy at 0 and the player's later
        // position at 40.
        var blocker = Scene.Box("Blocker", new Vector3(0f, 1f, 6f), new Vector3(4f, 2f, 0.5f));
        var carve = blocker.gameObject.AddComponent<NavMeshObstacle>();
        blocker.gameObject.SetActive(true);
        // The player-pass trigger is at z 8. The enemy trigger is at z 5, so its front face at 4.5
        // lies just ahead of the blocker.
        BoxCollider pass = Scene.Box("PlayerPass", new Vector3(0f, 1f, 8f), new Vector3(4f, 4f, 1f)), hit = Scene.Box("EnemyHit", new Vector3(0f, 1f, 5f), new Vector3(4f, 4f, 1f));
        pass.gameObject.SetActive(true);
        hit.gameObject.SetActive(true);
        GameObject intact = new GameObject("Intact"), broken = new GameObject("Broken");
        var obstacle = Scene.Add<Zone3ChaseObstacle>("Obstacle").With(("chaseController", enemy.GetComponent<Zone3ChaseRampController>()),
            ("blockerCollider", blocker), ("navMeshObstacle", carve), ("playerPassTrigger", pass), ("enemyTrigger", hit),
            ("enemyDelaySeconds", 2f), ("disableAfterBreak", new[] { intact }), ("enableAfterBreak", new[] { broken }));
        // Before it is armed, the obstacle keeps the blocker's collider and its navmesh carving
        // off and the broken visuals hidden.
        Assert.False(blocker.enabled || carve.enabled || broken.activeSelf);

        player.position = new Vector3(0f, 0f, 8f);
        Host.Frame();
        // Standing in the pass trigger for one frame arms the block and turns both the collider
        // and the carving on.
        Assert.True(obstacle.IsBlockArmed && blocker.enabled && carve.enabled);

        player.position = new Vector3(0f, 0f, 40f);
        enemy.StartForcedChase();
        // By 1.5 s the enemy has reached the enemy trigger and stopped at about z 4.
        Host.Run(1.5f);
        float heldAt = enemy.transform.position.z;
        Assert.InRange(heldAt, 3.9f, 4.2f);
        // 2.8 s in total is still inside the 2-second delay, which is counted from when the enemy
        // was stopped, so its position has not changed.
        Host.Run(1.3f);
        Assert.Equal(heldAt, enemy.transform.position.z);
        Assert.True(intact.activeSelf && blocker.enabled);

        // 3.3 s in total is past the delay, so the obstacle has broken and released the enemy.
        Host.Run(0.5f);
        Assert.True(obstacle.IsBroken);
        // Breaking disables the blocker, the carving, the intact visuals and the enemy trigger, so
        // it cannot fire again.
        Assert.False(blocker.enabled || carve.enabled || intact.activeSelf || hit.enabled);
        Assert.True(broken.activeSelf);
        Assert.True(enemy.transform.position.z > heldAt + 0.5f);
        // Once broken, the obstacle ignores a later interact call, so no block can reappear that
        // nothing could break.
        obstacle.ActivateBlockFromInteract(); // broken for good: no block that nothing could break
        Assert.False(blocker.enabled || carve.enabled || obstacle.IsBlockArmed);
    }

    // Job 3
    [Fact]
    public void FinalChaseAmbushBlocksTheWayBackAndSetsTheEnemyOnThePlayerOnce()
    {
        // Only the noise clip is checked against recorded one-shots. The other two clips let the
        // test see which track the music source is playing.
        AudioClip normal = new AudioClip { name = "Normal" }, chase = new AudioClip { name = "Chase" }, noise = new AudioClip { name = "Noise" };
        AudioSource music = Scene.Music(normal, chase);
        TextMeshProUGUI objective = Scene.Objectives();
        Transform player = Player(new Vector3(0f, 0f, -10f));
        // The enemy starts inactive and far away, so the ambush has to activate it and move it to
        // the spawn point.
        var enemy = Enemy(player, new Vector3(50f, 0f, 50f), ramp: true, active: false);
        Transform spawn = Scene.Point("Spawn", new Vector3(0f, 0f, 20f));
        var block = new GameObject("ReturnBlock");
        Trigger<Zone3FinalChaseTrigger>(Vector3.zero, ("finalChaseEnemy", enemy), ("spawnPoint", spawn), ("returnBlock", block), ("noiseSE", noise));
        // A freshly created GameObject is active, so this false shows that the trigger hid the
        // return block during setup.
        Assert.False(block.activeSelf);

        player.position = Vector3.zero;
        Host.Frame();
        // Entering raises the return block at once, while the noise and the enemy come later.
        Assert.True(block.activeSelf);
        Assert.Empty(AudioSource.playedAtPoint);
        // Out and in again while the ambush is under way: it does not start over.
        player.position = new Vector3(0f, 0f, -10f);
        Host.Frame();
        player.position = Vector3.zero;
        Host.Frame();

        Host.Run(0.3f);
        // After 0.3 s there is exactly one recorded sound: the noise clip, played at the spawn
        // point. This proves that the re-entry above did not start a second ambush.
        Assert.Equal((noise, spawn.position), (AudioSource.playedAtPoint.Single().clip, AudioSource.playedAtPoint.Single().position));
        Assert.True(enemy.gameObject.activeSelf && enemy.IsChasing);
        Assert.InRange(Vector3.Distance(enemy.transform.position, spawn.position), 0f, 0.5f);
        Assert.True(enemy.GetComponent<Zone3ChaseRampController>().IsChaseActive);
        Assert.True(music.clip == chase && music.isPlaying);
        // The objective text is still empty at this point and is set slightly later.
        Assert.Equal("", objective.text);

        Host.Run(0.3f);
        // About 0.6 s after entry, the objective changes to the chase line.
        Assert.Equal("Don't get caught!", objective.text);
        Host.Run(1f);
        // A second later, nothing else has played, because the default trigger is one-shot.
        Assert.Single(AudioSource.playedAtPoint);

        // Not one-shot: once its ambush is over, the next entry sets it off again.
        Trigger<Zone3FinalChaseTrigger>(new Vector3(0f, 0f, 20f), ("finalChaseEnemy", enemy), ("noiseSE", noise), ("oneShot", false));
        // The player goes 0 → 20 (entry), 20 → 10 (exit), 10 → 20 (entry), which gives two
        // ambushes once each has finished. The earlier sound plus these two makes the count of 3.
        foreach (float z in new[] { 20f, 10f, 20f })
        {
            player.position = new Vector3(0f, 0f, z);
            Host.Run(1f);
        }
        Assert.Equal(3, AudioSource.playedAtPoint.Count);
    }

    // Job 4
    [Fact]
    public void SafeEntryCallsOffTheChasersSetsTheNextObjectiveAndCalmsTheMusicOnce()
    {
        AudioClip normal = new AudioClip { name = "Normal" }, chase = new AudioClip { name = "Chase" };
        AudioSource music = Scene.Music(normal, chase);
        TextMeshProUGUI objective = Scene.Objectives();
        Transform player = Player(new Vector3(0f, 0f, -30f));
        // Both enemies are placed 30 units behind the player, so they are still chasing when the
        // player reaches the trigger.
        EnemyEventChase a = Enemy(player, new Vector3(-5f, 0f, -60f)), b = Enemy(player, new Vector3(5f, 0f, -60f));
        Trigger<Zone3SafeEntryTrigger>(Vector3.zero);
        a.StartForcedChase();
        b.StartForcedChase();
        Host.Frame();
        // An active chase has switched the music to the chase clip before the safe entry happens.
        Assert.Equal(chase, music.clip);

        player.position = Vector3.zero;
        Host.Frame();
        // A single entry calls off every chasing enemy, not just one of them.
        Assert.False(a.IsChasing || b.IsChasing);
        Assert.Equal("Investigate the large room ahead", objective.text);
        Assert.True(music.clip == normal && music.isPlaying);

        // The objective is overwritten here so the test can see whether the one-shot trigger sets
        // it again on re-entry.
        ObjectiveManager.Instance.SetObjective("UI", "OBJECTIVE_RUN", "Run");
        player.position = new Vector3(0f, 0f, -10f);
        Host.Frame();
        player.position = Vector3.zero;
        Host.Frame();
        // The one-shot trigger did not fire again, so the overwritten objective remains.
        Assert.Equal("Run", objective.text);

        // Not one-shot: every entry sets the next objective again.
        Trigger<Zone3SafeEntryTrigger>(new Vector3(0f, 0f, 20f), ("oneShot", false));
        player.position = new Vector3(0f, 0f, 20f);
        Host.Frame();
        ObjectiveManager.Instance.SetObjective("UI", "OBJECTIVE_RUN", "Run");
        player.position = new Vector3(0f, 0f, 10f);
        Host.Frame();
        player.position = new Vector3(0f, 0f, 20f);
        Host.Frame();
        // The trigger set to not one-shot restores its objective on the second entry as well.
        Assert.Equal("Investigate the large room ahead", objective.text);
    }

    // Job 5
    [Fact]
    public void MuralHintShowsTheLocalizedHintWhileInsideAndSetsTheObjectiveOnce()
    {
        TextMeshProUGUI objective = Scene.Objectives();
        var hint = Scene.Add<TextMeshProUGUI>("MuralHint").With();
        Trigger<Zone3HintTrigger>(Vector3.zero, ("hintUI", hint.gameObject), ("hintLabel", hint));
        // The trigger hides its hint UI during setup, before any entry.
        Assert.False(hint.gameObject.activeSelf);
        Transform player = Player(new Vector3(0f, 0f, -10f));

        player.position = Vector3.zero;
        Host.Frame();
        Assert.True(hint.gameObject.activeSelf);
        // The label shows the localized hint text, and the objective is set on the same entry.
        Assert.Equal("Look at the mural.\nThe passage to the right (south) is the correct path.\nStraight ahead is a dead end.", hint.text);
        Assert.Equal("Use the hint to find the way", objective.text);

        player.position = new Vector3(0f, 0f, -10f);
        Host.Frame();
        // Leaving the volume hides the hint.
        Assert.False(hint.gameObject.activeSelf);

        ObjectiveManager.Instance.SetObjective("UI", "OBJECTIVE_RUN", "Run");
        player.position = Vector3.zero;
        Host.Frame();
        Assert.True(hint.gameObject.activeSelf);
        // On re-entry the hint shows again, but the objective is only set on the first entry, so
        // "Run" remains.
        Assert.Equal("Run", objective.text);
    }

    /// <summary>
    /// Returns null when the named child wall object is absent. The test for a turned-off wall
    /// relies on this.
    /// </summary>
    static MeshCollider Wall(Component ramp, string name) => ramp.transform.Find(name)?.GetComponent<MeshCollider>();

    /// <summary>
    /// For each triangle, the cross product of its two edges, taken in winding order, must have a
    /// positive Y, so every face is wound to point upward. An empty mesh passes this check with
    /// nothing to test.
    /// </summary>
    static void AssertAllFaceUp(Mesh mesh)
    {
        Vector3[] v = mesh.vertices;
        int[] t = mesh.triangles;
        for (int i = 0; i < t.Length; i += 3)
            Assert.True(Vector3.Cross(v[t[i + 1]] - v[t[i]], v[t[i + 2]] - v[t[i]]).y > 0f);
    }

    sealed class Breach
    {
        public FinalTunnelBreachQTE Qte;
        public PlayerStateController Player;
        public EnemyEventChase Enemy;
        public GameObject Panel, Blocker, Prompt, GameOverPrompt;
        public Transform Hold, Spawn, Grab;
        public TextMeshProUGUI Objective;
        public Animator Animator;
        public bool Triggered(string name) => Host.Get<Dictionary<string, object>>(Animator, "values").ContainsKey(name);
    }

    /// <summary>The tunnel: the player rig on a floor facing the exit (+X), the breach panel in the side wall, the enemy away.</summary>
    static Breach TunnelBreach()
    {
        var b = new Breach { Objective = Scene.Objectives() };
        // The rig starts at x −10 with a yaw of 90°, facing +X toward the exit.
        var p = Scene.Player(new Vector3(-10f, 0f, 0f), 90f);
        b.Player = p.State;
        b.Enemy = Enemy(p.Body, new Vector3(20f, 0f, 20f));
        b.Animator = b.Enemy.gameObject.AddComponent<Animator>();
        // The enemy's animator declares the Catch, Success and Fail triggers, so the QTE can set
        // them and Triggered can find them.
        Host.Set(b.Animator, "controllerParameters", new[] { "Catch", "Success", "Fail" }
            .Select(n => new AnimatorControllerParameter { name = n, type = AnimatorControllerParameterType.Trigger }).ToArray());
        var gauge = Scene.Add<PlayerCaptureGauge>("Gauge").With();
        b.GameOverPrompt = new GameObject("PressQ");
        var gameOver = Scene.Add<TransitionToGameOver>("GameOver").With(("gameOverPromptUI", b.GameOverPrompt));
        b.Panel = Scene.Box("BreachPanel", new Vector3(-4f, 1f, 3f), new Vector3(1.5f, 2f, 0.3f)).gameObject;
        b.Panel.AddComponent<MeshRenderer>();
        b.Panel.SetActive(true);
        // This also starts active. Both tests expect it inactive until a successful QTE, so the
        // QTE hides it.
        b.Blocker = new GameObject("PostBreachBlocker");
        b.Prompt = new GameObject("QtePrompt");
        b.Prompt.SetActive(false);
        b.Hold = Scene.Point("Hold", new Vector3(-4f, 0f, 0f));
        b.Spawn = Scene.Point("EnemySpawn", new Vector3(-4f, 0f, 6f));
        b.Grab = Scene.Point("GrabAnchor", new Vector3(-4f, 0f, 1.2f));
        // The breach trigger spans x −6 to −4, and the panel sits beside it in the wall at z 3.
        BoxCollider trigger = Scene.Box("BreachTrigger", new Vector3(-5f, 1f, 0f), new Vector3(2f, 4f, 4f), trigger: true);
        b.Qte = Scene.Add<FinalTunnelBreachQTE>("FinalTunnelBreachEvent").With(("breachTrigger", trigger), ("playerHoldPoint", b.Hold),
            ("cameraLookTarget", Scene.Point("LookAt", new Vector3(-4f, 1.5f, 3f))), ("enemyBreachSpawn", b.Spawn), ("enemyGrabAnchor", b.Grab),
            ("breachPanelGameObject", b.Panel), ("postBreachBlocker", b.Blocker), ("playerState", b.Player), ("playerMovement", p.Movement),
            ("mouseLook", p.Look), ("playerHealth", p.Health), ("captureGauge", gauge), ("qteTutorialUI", b.Prompt),
            ("gameOverTransition", gameOver), ("eventEnemy", b.Enemy));
        trigger.gameObject.AddComponent<FinalTunnelBreachTrigger>().With(("qte", b.Qte));
        // One frame lets the components run their startup, which hides the blocker, before a test
        // moves the player.
        Host.Frame();
        return b;
    }

    /// <summary>The player walks into the breach trigger; the camera turns, the wall opens, the enemy lunges and the QTE starts.</summary>
    static void EnterAndReachTheQte(Breach b)
    {
        // The rig keeps its +X facing while it steps into the trigger.
        b.Player.transform.position = new Vector3(-5f, 0f, 0f);
        Host.Frame();
        // In the entry frame the player is locked, forced into a crouch and snapped to the hold
        // point, and the enemy appears at the breach spawn.
        Assert.False(b.Player.canMove || b.Player.canLook);
        Assert.True(b.Player.GetComponent<PlayerMovement>().IsCrouching);
        Assert.Equal(b.Hold.position, b.Player.transform.position);
        Assert.Equal(b.Spawn.position, b.Enemy.transform.position);
        Host.Run(1f);
        // A second later, the panel's renderer and collider are both off. The enemy has lunged to
        // the grab anchor, the prompt is showing and Catch has fired.
        Assert.False(b.Panel.GetComponent<Renderer>().enabled || b.Panel.GetComponent<Collider>().enabled);
        Assert.Equal(b.Grab.position, b.Enemy.transform.position);
        Assert.True(b.Prompt.activeSelf);
        Assert.True(b.Triggered("Catch"));
    }

    // Job 6
    [Fact]
    public void TunnelBreachHoldsThePlayerAndMashingSpaceThrowsTheEnemyOutAndSealsTheHole()
    {
        var b = TunnelBreach();
        Assert.False(b.Blocker.activeSelf);
        EnterAndReachTheQte(b);

        // Twelve Space taps, with 0.6 s to settle, complete the mash.
        for (int i = 0; i < 12; i++) Host.Tap(KeyCode.Space);
        Host.Run(0.6f);
        Assert.True(b.Qte.HasSucceeded && b.Triggered("Success"));
        Assert.False(b.Prompt.activeSelf);
        Assert.False(b.Enemy.GetComponentInChildren<Renderer>().enabled);
        // On success the enemy is hidden and thrown more than 6 units from the player. The blocker
        // seals the hole and control is handed back.
        Assert.True(Vector3.Distance(b.Enemy.transform.position, b.Hold.position) > 6f);
        Assert.True(b.Blocker.activeSelf);
        Assert.True(b.Player.canMove && b.Player.canLook);
        Assert.Equal("Run for the exit", b.Objective.text);
        // Health is still at its starting 100, so success costs no damage.
        Assert.Equal(100, b.Player.GetComponent<PlayerHealth>().CurrentHP);
    }

    [Fact]
    public void TunnelBreachWaitsForAPlayerHeadingToTheExitAndRunningOutOfTimeKillsAndHandsOverToGameOver()
    {
        var b = TunnelBreach();
        // Entering while facing −X, away from the exit, does not start the event, so the player
        // keeps moving freely.
        b.Player.transform.SetPositionAndRotation(new Vector3(-5f, 0f, 0f), Quaternion.Euler(0f, -90f, 0f));
        Host.Frame();
        Assert.True(b.Player.canMove);
        Assert.NotEqual(b.Hold.position, b.Player.transform.position);

        // Stepping out of the trigger facing +X for a frame lets the next entry count as a fresh
        // one.
        b.Player.transform.SetPositionAndRotation(new Vector3(-10f, 0f, 0f), Quaternion.Euler(0f, 90f, 0f));
        Host.Frame();
        EnterAndReachTheQte(b);

        // Five seconds with no input lets the QTE time run out.
        Host.Run(5f);
        Assert.Equal(0, b.Player.GetComponent<PlayerHealth>().CurrentHP);
        Assert.True(b.Triggered("Fail") && !b.Triggered("Success"));
        Assert.True(b.GameOverPrompt.activeSelf);
        Assert.False(b.Prompt.activeSelf || b.Player.canMove);
        // On failure, health drops to 0, Fail fires without Success and the game-over prompt
        // appears. The player stays locked and the hole stays unsealed.
        Assert.False(b.Blocker.activeSelf);
    }

    // Job 7
    [Fact]
    public void SpiralWalkRampBuildsFloorAndWallCollidersRebuildsThemOnChangeAndReleasesThemOnDisable()
    {
        // With no fields set, the ramp builds the floor and both wall colliders from its defaults.
        var ramp = Scene.Add<Zone3SpiralWalkRamp>("WalkRamp").With();
        var floor = ramp.GetComponent<MeshCollider>();
        MeshCollider inner = Wall(ramp, Zone3SpiralWalkRamp.InnerWallObjectName);
        MeshCollider outer = Wall(ramp, Zone3SpiralWalkRamp.OuterWallObjectName);
        Mesh firstFloor = floor.sharedMesh;

        // Defaults: radii 1.4..3.6, heights 0..3.2 lifted by 0.03, walls 1.2 high and 0.08 thick.
        Assert.Same(firstFloor, ramp.GetComponent<MeshFilter>().sharedMesh);
        Assert.False(floor.isTrigger || floor.convex);
        // Floor height 0 + 0.03 = 0.03, and top 3.2 + 0.03 = 3.23.
        Assert.Equal(0.03f, floor.bounds.min.y, 3);
        Assert.Equal(3.23f, floor.bounds.max.y, 3);
        Assert.Equal(3.6f, floor.bounds.max.x, 3);
        Assert.Equal(1.4f, inner.bounds.max.x, 3);
        // The outer wall adds 0.08 thickness past the 3.6 radius, giving 3.68. Its top is 3.23 +
        // 1.2 = 4.43.
        Assert.Equal(3.68f, outer.bounds.max.x, 3);
        Assert.Equal(4.43f, outer.bounds.max.y, 3);
        Assert.False(inner.isTrigger || outer.isTrigger);

        // The floor's max x of 5 and its min y of 1.03 below come from these values: an outer
        // radius of 5 and a base of 1 plus the 0.03 lift.
        ramp.ApplyAutoFit(Vector3.zero, 2f, 5f, 0f, 180f, 1f, 4f, false);
        Host.Frame();
        // Unity's overloaded == treats a destroyed object as null, so the rebuild destroyed the
        // old floor mesh rather than leaving it behind.
        Assert.True(firstFloor == null);
        Assert.Equal(5f, floor.bounds.max.x, 3);
        Assert.Equal(1.03f, floor.bounds.min.y, 3);
        // 5 + 0.08 = 5.08: the outer wall follows the new radius.
        Assert.Equal(5.08f, outer.bounds.max.x, 3);

        Mesh built = floor.sharedMesh, innerMesh = inner.sharedMesh;
        ramp.enabled = false;
        Host.Frame();
        // Disabling clears every mesh reference and destroys the meshes that were built.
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
        // With generateOuterWall off, no outer wall child is created.
        Assert.Null(ramp.transform.Find(Zone3SpiralWalkRamp.OuterWallObjectName));

        // 0..90 set clockwise sweeps to -90: the floor lies on the -Z side.
        ramp.ApplyAutoFit(Vector3.zero, 1f, 2f, 0f, 90f, 0f, 1f, true);
        var floor = ramp.GetComponent<MeshCollider>();
        // The clockwise flag negates the 0..90 sweep into 0..−90.
        Assert.Equal(-90f, ramp.EffectiveEndAngleDeg, 3);
        // Angle 0 lies on +X, so a sweep to −90° puts the floor between z −2 and 0 at radius 2.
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
        // The renderer is added before the fields are applied, and the ramp is expected to switch
        // it off because it is collision-only.
        generator.With(("segments", 100));
        var filter = generator.GetComponent<MeshFilter>();
        var collider = generator.GetComponent<MeshCollider>();

        Mesh mesh = filter.sharedMesh;
        Assert.Same(mesh, collider.sharedMesh);
        Assert.False(collider.convex);
        Assert.False(renderer.enabled);
        // A segment count of 100 is reduced to 48, at six indices (two triangles) per segment.
        Assert.Equal(48 * 6, mesh.triangles.Length);
        Assert.Equal(2f, collider.bounds.max.y, 3);
        AssertAllFaceUp(mesh);

        // Turning the other way still faces up; too few segments become 32.
        generator.Configure(1f, 3f, 0f, 4f, 90f, -270f, 10);
        generator.Rebuild();
        Assert.Equal(32 * 6, filter.sharedMesh.triangles.Length);
        Assert.Same(filter.sharedMesh, collider.sharedMesh);
        AssertAllFaceUp(filter.sharedMesh);

        // A full-turn guard: its outer wall faces away from the axis and its inner wall toward it.
        Mesh guard = SpiralStairMeshUtil.BuildSpiralOuterGuard(1f, 2f, 0f, 1f, 0f, 360f, 8, 1f);
        Vector3[] v = guard.vertices;
        int[] t = guard.triangles;
        for (int i = 0; i < t.Length; i += 3)
        {
            Vector3 a = v[t[i]], normal = Vector3.Cross(v[t[i + 1]] - a, v[t[i + 2]] - a), radial = new Vector3(a.x, 0f, a.z);
            // Only the vertical wall faces are checked. A face beyond radius 1.5 belongs to the
            // outer wall and must point away from the axis; a face inside it must point toward the
            // axis.
            if (Mathf.Abs(normal.y) < 1e-4f)
                Assert.Equal(radial.magnitude > 1.5f, Vector3.Dot(normal, radial) > 0f);
        }
    }
}
