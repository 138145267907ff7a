// Stand-in for Unity's static services and inspector attributes: Time, Screen, Input, PlayerPrefs
// (kept in memory for the process), Debug (to the console and Host.Logs), Application.OpenURL
// (recorded in Host.OpenedURLs), LayerMask (built-in layers plus the project's own, read from the
// game's ProjectSettings/TagManager.txt), JsonUtility (handed on to Newtonsoft.Json; like Unity's, it
// takes only a JSON object, never an array).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        public static float time { get; internal set; }
        public static int frameCount { get; internal set; }
        public static float timeScale = 1f;
        public static float fixedDeltaTime = 0.02f;

        internal static void Reset()
        {
            deltaTime = unscaledDeltaTime = time = 0f;
            frameCount = 0;
            timeScale = 1f;
            fixedDeltaTime = 0.02f;
        }
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public static class Screen
    {
        public static int width { get; internal set; } = 1920;
        public static int height { get; internal set; } = 1080;
        public static int sleepTimeout = SleepTimeout.SystemSetting;
    }

    public enum KeyCode { None = 0, Escape = 27, Space = 32, A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z }

    public static class Input
    {
        public static bool GetKeyDown(KeyCode key) { return Host.s_KeysDown.Contains(key); }
        public static float GetAxis(string axisName) { return Host.s_Axes.TryGetValue(axisName, out float v) ? v : 0f; }
        public static Vector3 mousePosition { get { return Host.s_PointerPosition; } }
        public static bool GetMouseButton(int button) { return button == 0 && Host.s_PointerPressed; }
    }

    public static class PlayerPrefs
    {
        static readonly Dictionary<string, object> s_Values = new Dictionary<string, object>();
        public static int GetInt(string key, int defaultValue = 0) { return s_Values.TryGetValue(key, out object v) && v is int i ? i : defaultValue; }
        public static void SetInt(string key, int value) { s_Values[key] = value; }
        public static string GetString(string key, string defaultValue = "") { return s_Values.TryGetValue(key, out object v) && v is string s ? s : defaultValue; }
        public static void SetString(string key, string value) { s_Values[key] = value; }
        public static void DeleteAll() { s_Values.Clear(); }
    }

    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Debug
    {
        static void Write(LogType type, string message)
        {
            Host.Logs.Add((type, message));
            Console.WriteLine("[" + type + "] " + message);
        }

        public static void Log(object message) { Write(LogType.Log, message?.ToString()); }
        public static void LogWarning(object message) { Write(LogType.Warning, message?.ToString()); }
        public static void LogError(object message) { Write(LogType.Error, message?.ToString()); }
        public static void LogException(Exception exception) { Write(LogType.Exception, exception.ToString()); }
    }

    public static class Application
    {
        public static void OpenURL(string url)
        {
            Host.OpenedURLs.Add(url);
            Console.WriteLine("[OpenURL] " + url);
        }
    }

    public struct LayerMask
    {
        static Dictionary<string, int> s_Layers;

        public int value;
        public static implicit operator int(LayerMask m) { return m.value; }
        public static implicit operator LayerMask(int v) { return new LayerMask { value = v }; }

        public static int NameToLayer(string layerName)
        {
            if (s_Layers == null)
            {
                s_Layers = new Dictionary<string, int> { { "Default", 0 }, { "TransparentFX", 1 }, { "Ignore Raycast", 2 }, { "Water", 4 }, { "UI", 5 } };
                foreach (string[] parts in Host.ReadSettings("TagManager.txt"))
                    s_Layers[string.Join(" ", parts.Skip(1))] = int.Parse(parts[0]);
            }
            return s_Layers.TryGetValue(layerName, out int layer) ? layer : -1;
        }
    }

    public static class JsonUtility
    {
        public static T FromJson<T>(string json)
        {
            if (!json.TrimStart().StartsWith("{")) throw new ArgumentException("JSON must represent an object type.");
            return Newtonsoft.Json.JsonConvert.DeserializeObject<T>(json);
        }
    }

    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)] public sealed class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Class)] public sealed class ExecuteInEditMode : Attribute { }
    [AttributeUsage(AttributeTargets.Class)] public sealed class SelectionBase : Attribute { }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        internal Type m_Type0, m_Type1;
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
        public RequireComponent(Type requiredComponent, Type requiredComponent2) { m_Type0 = requiredComponent; m_Type1 = requiredComponent2; }
    }

    public abstract class PropertyAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public sealed class HeaderAttribute : PropertyAttribute { public HeaderAttribute(string header) { } }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public sealed class SpaceAttribute : PropertyAttribute { public SpaceAttribute() { } public SpaceAttribute(float height) { } }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class TooltipAttribute : PropertyAttribute { public TooltipAttribute(string tooltip) { } }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class RangeAttribute : PropertyAttribute { public RangeAttribute(float min, float max) { } }
}
