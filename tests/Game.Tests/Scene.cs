using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityStandIn;
using Xunit;

// Engine state is static: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Builds objects as a scene file would, and records what the scripts log.</summary>
public static class Scene
{
    /// <summary>A new inactive object with one component; activate it once its fields are set.</summary>
    public static T Add<T>(string name, Transform parent = null) where T : Component
    {
        var go = new GameObject(name);
        go.SetActive(false);
        if (parent != null) go.transform.SetParent(parent, false);
        return go.AddComponent<T>();
    }

    /// <summary>Sets serialized fields by name, then activates the object (Awake, OnEnable).</summary>
    public static T With<T>(this T c, params (string field, object value)[] fields) where T : Component
    {
        foreach (var (field, value) in fields) Host.Set(c, field, value);
        c.gameObject.SetActive(true);
        return c;
    }

    public static Transform Point(string name, Vector3 position, Quaternion rotation = default)
    {
        var t = new GameObject(name).transform;
        t.SetPositionAndRotation(position, rotation == default ? Quaternion.identity : rotation);
        return t;
    }

    /// <summary>An inactive box collider; add components to it, then activate.</summary>
    public static BoxCollider Box(string name, Vector3 at, Vector3 size, bool trigger = false)
    {
        var box = Add<BoxCollider>(name);
        box.transform.position = at;
        box.size = size;
        box.isTrigger = trigger;
        return box;
    }

    /// <summary>An inactive trigger box with a component; activate it with With.</summary>
    public static T Trigger<T>(string name, Vector3 at, Vector3 size) where T : Component =>
        Box(name, at, size, trigger: true).gameObject.AddComponent<T>();

    /// <summary>Holds the keys down for the given seconds, then lets them go.</summary>
    public static void Hold(float seconds, params KeyCode[] keys)
    {
        foreach (KeyCode k in keys) Host.Press(k);
        Host.Run(seconds);
        foreach (KeyCode k in keys) Host.Release(k);
        Host.Frame();
    }

    public static void Near(Vector3 expected, Vector3 actual, float tolerance = 0.01f) =>
        Assert.True((expected - actual).magnitude < tolerance, $"expected {expected}, got {actual}");

    /// <summary>An interactable on the "Interactable" layer with a small box, activated with its fields.</summary>
    public static T Interactable<T>(string name, Vector3 at, params (string, object)[] fields) where T : Component
    {
        var target = Add<T>(name);
        target.gameObject.layer = LayerMask.NameToLayer("Interactable");
        target.transform.position = at;
        target.gameObject.AddComponent<BoxCollider>().size = Vector3.one * 0.5f;
        return target.With(fields);
    }

    /// <summary>The objective label and the ObjectiveManager that shows it.</summary>
    public static TextMeshProUGUI Objectives()
    {
        var label = Add<TextMeshProUGUI>("ObjectiveText").With();
        Add<ObjectiveManager>("Objectives").With(("objectiveText", label));
        return label;
    }

    /// <summary>The BGMManager with its clips; returns the AudioSource it plays on.</summary>
    public static AudioSource Music(AudioClip normal, AudioClip chase)
    {
        var music = Add<AudioSource>("BGM").gameObject.AddComponent<BGMManager>();
        music.With(("normalBGM", normal), ("chaseBGM", chase));
        return music.GetComponent<AudioSource>();
    }

    /// <summary>An inactive enemy with a body renderer, after the given target; activate it with With.</summary>
    public static EnemyEventChase Enemy(Transform target, Vector3 at, float yaw = 0f)
    {
        var enemy = Add<EnemyEventChase>("Enemy");
        enemy.transform.SetPositionAndRotation(at, Quaternion.Euler(0f, yaw, 0f));
        Add<MeshRenderer>("Body", enemy.transform).gameObject.SetActive(true);
        Host.Set(enemy, "target", target);
        return enemy;
    }

    public sealed class PlayerRig
    {
        public PlayerStateController State;
        public PlayerMovement Movement;
        public MouseLook Look;
        public PlayerCarryState Carry;
        public PlayerHealth Health;
        public CharacterController Controller;
        public TextMeshProUGUI Prompt;
        public Transform Body, Pivot;
        public Camera Camera;
    }

    /// <summary>
    /// The player on a floor: body (tag Player, feet at its position) with its state, movement,
    /// look, carry state, health and interactor (and its prompt label), the camera under a pivot
    /// 1.6 m up. Left inactive when asked, to add more before it wakes.
    /// </summary>
    public static PlayerRig Player(Vector3 at, float yaw = 0f, bool active = true)
    {
        Box("Floor", new Vector3(0f, -0.5f, 0f), new Vector3(200f, 1f, 200f)).gameObject.SetActive(true);
        var p = new PlayerRig { State = Add<PlayerStateController>("Player"), Prompt = Add<TextMeshProUGUI>("Prompt").With() };
        GameObject root = p.State.gameObject;
        root.tag = "Player";
        p.Body = root.transform;
        p.Body.SetPositionAndRotation(at, Quaternion.Euler(0f, yaw, 0f));
        p.Controller = root.AddComponent<CharacterController>();
        p.Controller.center = new Vector3(0f, 1f, 0f);
        p.Movement = root.AddComponent<PlayerMovement>();
        p.Look = root.AddComponent<MouseLook>();
        p.Carry = root.AddComponent<PlayerCarryState>();
        p.Health = root.AddComponent<PlayerHealth>();
        Host.Set(root.AddComponent<PlayerInteractor>(), "promptText", p.Prompt);
        p.Pivot = new GameObject("CameraPivot").transform;
        p.Pivot.SetParent(p.Body, false);
        p.Pivot.localPosition = new Vector3(0f, 1.6f, 0f);
        var camera = new GameObject("Camera") { tag = "MainCamera" };
        camera.transform.SetParent(p.Pivot, false);
        p.Camera = camera.AddComponent<Camera>();
        Host.Set(p.Movement, "cameraPivot", p.Pivot);
        Host.Set(p.Look, "playerBody", p.Body);
        Host.Set(p.Look, "cameraPivot", p.Pivot);
        root.SetActive(active);
        return p;
    }

    /// <summary>Collects the log lines of the given type from now on.</summary>
    public static List<string> Logs(LogType type)
    {
        var lines = new List<string>();
        Application.logMessageReceived += (text, _, t) => { if (t == type) lines.Add(text); };
        return lines;
    }
}
