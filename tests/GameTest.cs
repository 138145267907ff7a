using System;
using System.Linq;
using TimingEvents;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Base of every test: the engine's state is static, so it is reset before and after each test,
/// with the game's own static state (the GameManager and the timing event managers).
/// </summary>
public abstract class GameTest : IDisposable
{
    protected GameTest()
    {
        Reset();
        Host.SetScreen(1920, 1080);
    }

    public void Dispose() { Reset(); }

    static void Reset()
    {
        Host.Reset();
        GameManager.Instance = null;
        ClearTimings<CannonTimingEvent>();
        ClearTimings<GameTimingEvent>();
        ClearTimings<PuzzleTimingEvent>();
        ClearTimings<SoundboardTimingEvent>();
    }

    static void ClearTimings<T>()
    {
        typeof(TimingEventManager<T>).GetField("_instance", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
    }

    /// <summary>A new object under the parent (none: a scene root).</summary>
    protected static GameObject Obj(string name, GameObject parent = null, params Type[] components)
    {
        var go = new GameObject(name, components);
        if (parent != null) go.transform.SetParent(parent.transform, false);
        return go;
    }

    /// <summary>A tap at a screen point: pointer down for one frame, then up, as a finger (or the mouse) would.</summary>
    protected static void Tap(Vector2 screen, bool overUI = false, bool touch = false)
    {
        Host.SetPointer(screen, true, overUI, touch);
        Host.Step();
        Host.SetPointer(screen, false, overUI, touch);
        Host.Step();
    }

    /// <summary>The screen point where the main camera sees a world point.</summary>
    protected static Vector2 ScreenOf(Vector3 world)
    {
        Camera cam = Camera.main;
        Vector3 local = Quaternion.Inverse(cam.transform.rotation) * (world - cam.transform.position);
        float halfHeight = cam.orthographic ? cam.orthographicSize : local.z * Mathf.Sin(cam.fieldOfView * Mathf.Deg2Rad / 2f) / Mathf.Cos(cam.fieldOfView * Mathf.Deg2Rad / 2f);
        return new Vector2((local.x / (halfHeight * cam.aspect) + 1f) / 2f * Screen.width, (local.y / halfHeight + 1f) / 2f * Screen.height);
    }

    protected static bool Logged(LogType type, string text) { return Host.Logs.Any(l => l.type == type && l.message.Contains(text)); }

    protected static void NoErrors()
    {
        Assert.Empty(Host.Logs.Where(l => l.type == LogType.Error || l.type == LogType.Exception).Select(l => l.message));
    }
}
