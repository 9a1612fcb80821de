using System;
using System.Collections.Generic;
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

    /// <summary>Collects the log lines of the given type from now on.</summary>
    public static List<string> Logs(LogType type)
    {
        var lines = new List<string>();
        Application.logMessageReceived += (text, _, t) => { if (t == type) lines.Add(text); };
        return lines;
    }
}
