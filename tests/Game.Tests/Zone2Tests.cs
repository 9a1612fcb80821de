/*
 * Drives the second zone's puzzle in small scenes built in code: pouring water on the altar fire,
 * the enemy director's rising alert levels, hearing footsteps by gait and distance, the altar key
 * and key door, and noise traps. Player builds the rig and stores its prompt and objective labels
 * in fields; Director attaches a Zone2EnemyDirector to a given enemy; Pour fills the cup and taps
 * E. Heard rebuilds a whole scene per call and leaves the listener and hearing position in fields
 * for the assertion that follows it.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.AI;
using UnityStandIn;
using Xunit;

public class Zone2Tests
{
    /// <summary>
    /// Runs before each test; Heard also resets on its own, so one test can build several scenes.
    /// </summary>
    public Zone2Tests() => Host.Reset();

    /// <summary>
    /// Set by Player so tests can read the interaction prompt and objective text.
    /// </summary>
    TextMeshProUGUI prompt, objective;
    /// <summary>
    /// The enemy and player position from the latest Heard call, for checks made after it returns.
    /// </summary>
    EnemyEventChase listener;
    Vector3 heardAt;

    /// <summary>The player rig, its prompt and the objective label.</summary>
    PlayerCarryState Player(Vector3 at, float yaw = 0f)
    {
        objective = Scene.Objectives();
        var p = Scene.Player(at, yaw);
        prompt = p.Prompt;
        Host.Frame();
        // The carry state doubles as the player's transform, which tests move and turn.
        return p.Carry;
    }

    /// <summary>
    /// Appends the enemy to the caller's field pairs, so callers pass only the extras.
    /// </summary>
    static Zone2EnemyDirector Director(EnemyEventChase enemy, params (string, object)[] fields) =>
        Scene.Add<Zone2EnemyDirector>("Zone2Director").With(fields.Append(("enemy", enemy)).ToArray());

    static NavMeshAgent Agent(EnemyEventChase enemy) => enemy.GetComponent<NavMeshAgent>();

    /// <summary>
    /// Gives the player a full cup and taps E at whatever it faces, which in these tests is the
    /// altar 1.5 m ahead.
    /// </summary>
    static void Pour(PlayerCarryState carry)
    {
        carry.SetItem(PlayerCarryState.CarryItemType.WaterCup);
        Host.Tap(KeyCode.E);
    }

    [Fact]
    public void PouringWaterDimsTheAltarFireUntilTheLastPourPutsItOut()
    {
        var carry = Player(Vector3.zero);
        var light = Scene.Add<Light>("FlameLight").With();
        light.intensity = 3f;
        var flame = new GameObject("Flame");
        var fire = new GameObject("FireBlock");
        var passage = new GameObject("Passage");
        passage.SetActive(false);
        var sizzle = new AudioClip();
        var altar = Scene.Interactable<WaterTarget>("Altar", new Vector3(0f, 1.6f, 1.5f), ("flameLights", new[] { light }),
            ("flameVisuals", new[] { flame }), ("objectsToDisable", new[] { fire }), ("objectsToEnable", new[] { passage }),
            ("sizzleSE", sizzle));
        Host.Frame();

        // An empty cup (or empty hands) shows no prompt, and E pours nothing.
        carry.SetItem(PlayerCarryState.CarryItemType.EmptyCup);
        Host.Tap(KeyCode.E);
        Assert.False(prompt.gameObject.activeSelf);
        Assert.Equal(3f, light.intensity, 3);

        carry.SetItem(PlayerCarryState.CarryItemType.WaterCup);
        Host.Frame();
        // The prompt counts the pours still needed: 3 before the first, 2 before the second.
        Assert.Equal("E : Use Water (3 left)", prompt.text);
        Host.Tap(KeyCode.E);
        // One pour leaves an empty cup, lowers intensity from 3 to 2 and scales the flame x to 1 −
        // 0.4/3 ≈ 0.867.
        Assert.Equal(PlayerCarryState.CarryItemType.EmptyCup, carry.CurrentItem);
        Assert.Equal(2f, light.intensity, 3);
        Assert.Equal(1f - 0.4f / 3f, flame.transform.localScale.x, 3);
        Assert.Single(altar.GetComponent<AudioSource>().oneShots);
        Assert.False(prompt.gameObject.activeSelf);

        carry.SetItem(PlayerCarryState.CarryItemType.WaterCup);
        Host.Frame();
        Assert.Equal("E : Use Water (2 left)", prompt.text);
        Host.Tap(KeyCode.E);
        Assert.Equal(1f, light.intensity, 3);
        // Two pours are not enough: the fire block is still up.
        Assert.True(fire.activeSelf);

        Pour(carry);
        // The last pour consumes the cup itself, leaving None rather than EmptyCup, and finishes
        // the altar: light off, flame and fire hidden, passage shown, three sizzles in all.
        Assert.Equal(PlayerCarryState.CarryItemType.None, carry.CurrentItem);
        Assert.False(light.enabled);
        Assert.False(flame.activeSelf);
        Assert.False(fire.activeSelf);
        Assert.True(passage.activeSelf);
        Assert.Equal("Move onward", objective.text);
        Assert.Equal(3, altar.GetComponent<AudioSource>().oneShots.Count);

        // A put-out fire takes no more water.
        carry.SetItem(PlayerCarryState.CarryItemType.WaterCup);
        Host.Tap(KeyCode.E);
        Assert.False(prompt.gameObject.activeSelf);
        Assert.Equal(PlayerCarryState.CarryItemType.WaterCup, carry.CurrentItem);
    }

    [Fact]
    public void EachPourRaisesTheEnemyAlertFromFasterReversedPatrolToFireCheckToLoopingAltarSearch()
    {
        var logs = Scene.Logs(LogType.Log);
        var carry = Player(Vector3.zero);
        // Two waypoints along x with a 0.1 s wait; after one second the enemy is past x=40.5,
        // heading for W1.
        var enemy = Scene.Enemy(null, new Vector3(40f, 0f, 40f)).With(("waitTimeAtPoint", 0.1f),
            ("waypoints", new[] { Scene.Point("W0", new Vector3(40f, 0f, 40f)), Scene.Point("W1", new Vector3(50f, 0f, 40f)) }));
        Transform extra = Scene.Point("W2", new Vector3(40f, 0f, 50f));
        Transform fire = Scene.Point("FirePoint", new Vector3(20f, 0f, 20f));
        Transform[] altarPoints = { Scene.Point("A0", new Vector3(20f, 0f, 24f)), Scene.Point("A1", new Vector3(24f, 0f, 20f)) };
        var director = Director(enemy, ("additionalPatrolPoints", new List<Transform> { extra }),
            ("fireInvestigationPoint", fire), ("altarSearchPoints", altarPoints.ToList()), ("searchDuration", 1f));
        Scene.Interactable<WaterTarget>("Altar", new Vector3(0f, 1.6f, 1.5f), ("zone2EnemyDirector", director));
        Host.Run(1f);
        float x = enemy.transform.position.x;
        Assert.True(x > 40.5f);

        // Pour 1: a pause, then back the other way, faster, and on to the added waypoint.
        Pour(carry);
        Assert.Equal(Zone2EnemyDirector.Zone2AlertLevel.AlertLevel1, director.CurrentAlert);
        Host.Run(0.5f);
        // Equal to one decimal: the first half second after the pour is a pause in place.
        Assert.Equal(x, enemy.transform.position.x, 1);
        Host.Run(1f);
        Assert.True(enemy.transform.position.x < x);
        // Level 1 reverses the patrol toward W0 at speed 2.5, and later sends the enemy to the
        // added waypoint W2.
        Assert.Equal(2.5f, Agent(enemy).speed, 3);
        Host.Run(3f);
        Assert.Equal(extra.position, Agent(enemy).destination);

        // Pour 2: it walks to the fire.
        Pour(carry);
        Assert.Equal(Zone2EnemyDirector.Zone2AlertLevel.AlertLevel2, director.CurrentAlert);
        Host.Frame();
        Assert.Equal(fire.position, Agent(enemy).destination);
        Assert.Equal(2f, Agent(enemy).speed, 3);

        // Pour 3: it searches the altar points, and each time the search ends it starts again.
        Pour(carry);
        Assert.Equal(Zone2EnemyDirector.Zone2AlertLevel.AlertLevel3, director.CurrentAlert);
        Host.Frame();
        // With searchDuration 1, by 2.5 s the search has ended and restarted at least once, back
        // to A0 each time, while its start is logged only once.
        Assert.Equal(altarPoints[0].position, Agent(enemy).destination);
        Host.Run(2.5f);
        Assert.Equal(altarPoints[0].position, Agent(enemy).destination);
        Assert.True(logs.Count(l => l.Contains("StartReturnToPatrol")) >= 2);
        Assert.Single(logs, l => l == "[Zone2Enemy] Altar search started");

        // Levels only rise.
        director.OnWaterApplied(1);
        Assert.Equal(Zone2EnemyDirector.Zone2AlertLevel.AlertLevel3, director.CurrentAlert);
    }

    /// <summary>
    /// A fresh scene: the enemy stands at the origin looking along +z at the given alert level, the
    /// player starts behind it facing +x and moves with the keys. Returns whether the enemy heard it.
    /// </summary>
    bool Heard(int level, Vector3 from, float seconds, params KeyCode[] keys)
    {
        Host.Reset();
        var logs = Scene.Logs(LogType.Log);
        var carry = Player(from, 90f);
        // proximityRadius 0.3 stays below the closest approach of every start point used (0.5 m at
        // best), so detection must come from hearing.
        var enemy = listener = Scene.Enemy(null, Vector3.zero).With(("proximityRadius", 0.3f));
        // The fire point is the enemy's own transform, so the level-2 walk to the fire leaves it
        // in place; OnWaterApplied(level) sets the alert directly.
        Director(enemy, ("fireInvestigationPoint", enemy.transform)).OnWaterApplied(level);
        Host.Frame();
        foreach (KeyCode key in keys)
        {
            // C is tapped once to switch to crouching; every other key stays held for the whole
            // run.
            if (key == KeyCode.C) Host.Tap(key);
            else Host.Press(key);
        }
        // Steps frames of Host.DefaultFrame until the time runs out, recording where the player
        // stood at the first Heard player log.
        for (float t = 0f; t < seconds; t += Host.DefaultFrame)
        {
            Host.Frame();
            if (logs.Any(l => l.StartsWith("[Zone2Enemy] Heard player")))
            {
                heardAt = carry.transform.position;
                return true;
            }
        }
        return false;
    }

    [Fact]
    public void FromAlertLevelTwoTheEnemyHearsStepsByGaitDistanceAndStepInterval()
    {
        // The player faces +x, so W walks it past the enemy's back. A sprint is heard from about
        // 8.1 m within 0.5 s, a walk there not within a second, and at about 3.2 m a walk is first
        // heard between 0.4 and 0.6 s.
        Assert.True(Heard(2, new Vector3(-4f, 0f, -7f), 0.5f, KeyCode.W, KeyCode.LeftShift));
        Assert.False(Heard(2, new Vector3(-4f, 0f, -7f), 1f, KeyCode.W));
        Assert.False(Heard(2, new Vector3(-1f, 0f, -3f), 0.4f, KeyCode.W));
        Assert.True(Heard(2, new Vector3(-1f, 0f, -3f), 0.6f, KeyCode.W));
        // It walks to the point where it heard the steps.
        Assert.True(Vector3.Distance(heardAt, Agent(listener).destination) < 0.1f);
        // Crouched steps go unheard from 3.2 m but are heard from about 0.78 m within 0.8 s; level
        // 3 hears like level 2, level 1 not at all.
        Assert.False(Heard(2, new Vector3(-1f, 0f, -3f), 1f, KeyCode.C, KeyCode.W));
        Assert.True(Heard(2, new Vector3(-0.6f, 0f, -0.5f), 0.8f, KeyCode.C, KeyCode.W));
        Assert.True(Heard(3, new Vector3(-1f, 0f, -3f), 0.6f, KeyCode.W));
        Assert.False(Heard(1, new Vector3(-1f, 0f, -3f), 1f, KeyCode.W));
    }

    [Fact]
    public void TheAltarKeyStartsTheChaseAndOpensTheKeyDoorThatWasLockedWithoutIt()
    {
        var carry = Player(Vector3.zero);
        Scene.Add<Zone2PuzzleState>("Zone2State").With();
        var enemy = Scene.Enemy(null, new Vector3(30f, 0f, 30f)).With();
        var doorPanel = new GameObject("DoorPanel");
        Scene.Interactable<Zone2KeyDoorController>("KeyDoor", new Vector3(0f, 1.6f, 1.5f), ("doorObjectsToDisable", new[] { doorPanel }));
        var key = Scene.Interactable<AltarKeyPickup>("AltarKey", new Vector3(0f, 1.6f, -1.5f), ("chaseEnemy", enemy));
        Host.Frame();

        // The door is straight ahead at the start; without the key, E only sets a hint objective
        // and leaves the door and prompt as they were.
        Assert.Equal("E : Examine Door", prompt.text);
        Host.Tap(KeyCode.E);
        Assert.Equal("You need a key to open the door", objective.text);
        Assert.True(doorPanel.activeSelf);
        Assert.True(prompt.gameObject.activeSelf);

        // Turning 180° puts the key in front; taking it sets HasAltarKey, hides the key, updates
        // the objective and sends the enemy chasing toward the player's position.
        carry.transform.rotation = Quaternion.Euler(0f, 180f, 0f);
        Host.Frame();
        Assert.Equal("E : Get Key", prompt.text);
        Host.Tap(KeyCode.E);
        Assert.True(Zone2PuzzleState.Instance.HasAltarKey);
        Assert.False(key.gameObject.activeSelf);
        Assert.Equal("Use the key to open the door", objective.text);
        Assert.True(enemy.IsChasing);
        Assert.Equal(carry.transform.position, Agent(enemy).destination);

        carry.transform.rotation = Quaternion.identity;
        Host.Frame();
        Assert.Equal("E : Open Door", prompt.text);
        Host.Tap(KeyCode.E);
        Assert.False(doorPanel.activeSelf);
        Assert.Equal("Move onward", objective.text);
        Assert.False(prompt.gameObject.activeSelf);
    }

    [Fact]
    public void SteppingIntoANoiseTrapPlaysItAndSendsTheEnemyThereOnceOrAfterItsCooldown()
    {
        var logs = Scene.Logs(LogType.Log);
        var carry = Player(Vector3.zero);
        var enemy = Scene.Enemy(null, new Vector3(30f, 0f, 30f)).With();
        Director(enemy);

        // A one-shot trap whose trigger is a child collider (the trap binds a relay to it).
        var trap = Scene.Add<Zone2Trap>("NoiseTrap");
        trap.transform.position = new Vector3(0f, 0f, 3f);
        var audio = trap.gameObject.AddComponent<AudioSource>();
        audio.clip = new AudioClip { length = 5f };
        var zone = Scene.Add<BoxCollider>("TriggerZone", trap.transform);
        zone.size = new Vector3(2f, 2f, 1f);
        zone.isTrigger = true;
        zone.gameObject.SetActive(true);
        trap.With(("debugLog", true));
        // After With the child collider carries a relay, so the zone has to be added before With.
        Assert.NotNull(zone.GetComponent<Zone2TrapTriggerRelay>());

        // Holding W for 0.8 s walks the player into the zone: the clip plays and the enemy is sent
        // to the trap's position without chasing.
        Scene.Hold(0.8f, KeyCode.W);
        Assert.True(audio.isPlaying);
        Assert.Equal(trap.transform.position, Agent(enemy).destination);
        Assert.False(enemy.IsChasing);

        // Out and in again: a one-shot trap stays silent.
        carry.transform.position = Vector3.zero;
        Host.Frame();
        // z=2.5 is back inside the zone, but the consumed one-shot trap only logs that it ignored
        // the entry.
        carry.transform.position = new Vector3(0f, 0f, 2.5f);
        Host.Frame();
        Assert.Single(logs, l => l.Contains("activated Noise"));
        Assert.Contains(logs, l => l.EndsWith("ignored: already consumed (Trigger Once)"));

        // A repeating trap with its own trigger fires again only once its cooldown has passed.
        var repeating = Scene.Box("RepeatingTrap", new Vector3(10f, 1f, 0f), new Vector3(2f, 2f, 2f));
        repeating.gameObject.AddComponent<Zone2Trap>().With(("triggerOnce", false), ("cooldown", 2f), ("debugLog", true));
        // Two quick entries within two frames give one activation, since the 2 s cooldown has not
        // passed; after Host.Run(2f) a third entry activates again.
        for (int i = 0; i < 2; i++)
        {
            carry.transform.position = new Vector3(10f, 0f, 0f);
            Host.Frame();
            carry.transform.position = Vector3.zero;
            Host.Frame();
        }
        Assert.Single(logs, l => l.StartsWith("[Zone2Trap] RepeatingTrap: activated Noise"));
        Host.Run(2f);
        carry.transform.position = new Vector3(10f, 0f, 0f);
        Host.Frame();
        Assert.Equal(2, logs.Count(l => l.StartsWith("[Zone2Trap] RepeatingTrap: activated Noise")));
    }
}
