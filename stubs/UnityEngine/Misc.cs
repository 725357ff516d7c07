// Stand-in for Unity's static services and small types: Application, Debug (and its logger), Time (virtual, advanced by
// EngineHost), Input (keys the host presses), Screen, Random (seeded), the enums and the attributes.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public enum LogType { Error, Assert, Warning, Log, Exception }
    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
    public enum KeyCode { None = 0, Backspace = 8, Return = 13, Escape = 27, Space = 32 }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        internal static void Raise(string condition, string stackTrace, LogType type) => logMessageReceived?.Invoke(condition, stackTrace, type);
        internal static void ClearHandlers() => logMessageReceived = null;

        static string Env(string name, string fallback) => Environment.GetEnvironmentVariable(name) is string v && v != "" ? v : fallback;

        public static string persistentDataPath
        {
            get
            {
                string path = Env("UNITY_PERSISTENT_DATA_PATH", Path.Combine(Directory.GetCurrentDirectory(), "persistent"));
                Directory.CreateDirectory(path);
                return path;
            }
        }
        public static string version => Env("UNITY_APP_VERSION", "1.0.0");
        public static string identifier => Env("UNITY_APP_IDENTIFIER", "com.DefaultCompany.App");
        /// <summary>
        /// Settable here and stays at the local-network value unless set. In Unity it is read-only
        /// and reports the device's connection.
        /// </summary>
        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;
        public static int targetFrameRate { get; set; } = -1;
        /// <summary>
        /// Only writes the URL to the host's output, whereas Unity hands it to the system to open.
        /// </summary>
        public static void OpenURL(string url) => EngineHost.Output("OpenURL " + url);
    }

    public interface ILogger
    {
        bool logEnabled { get; set; }
    }

    public class Logger : ILogger
    {
        public bool logEnabled { get; set; } = true;
    }

    // A disabled logger prints nothing and raises nothing, as in Unity.
    public static class Debug
    {
        public static ILogger unityLogger { get; } = new Logger();

        public static void Log(object message) => Write(LogType.Log, "", message?.ToString(), "");
        public static void LogWarning(object message) => Write(LogType.Warning, "Warning: ", message?.ToString(), "");
        public static void LogError(object message) => Write(LogType.Error, "Error: ", message?.ToString(), "");
        public static void LogException(Exception exception) =>
            Write(LogType.Exception, "Exception: ", $"{exception.GetType().Name}: {exception.Message}", exception.StackTrace ?? "");

        static void Write(LogType type, string prefix, string text, string stackTrace)
        {
            if (!unityLogger.logEnabled) return;
            EngineHost.Output(prefix + text + (type == LogType.Exception ? "\n" + stackTrace : ""));
            Application.Raise(text, stackTrace, type);
        }
    }

    public static class Time
    {
        const float FrameSeconds = 1f / 30f;
        static double scaled, unscaled;
        public static float timeScale { get; set; } = 1f;
        /// <summary>
        /// A fixed 1/30 s per frame times timeScale, not the measured frame time as in Unity. At
        /// timeScale 0.5, every frame advances time by about 0.0167 s.
        /// </summary>
        public static float deltaTime => FrameSeconds * timeScale;
        public static float unscaledDeltaTime => FrameSeconds;
        public static float time => (float)scaled;

        internal static void Advance()
        {
            scaled += deltaTime;
            unscaled += FrameSeconds;
        }
        internal static void Reset()
        {
            scaled = unscaled = 0;
            timeScale = 1f;
        }
    }

    // A key the host presses reads as down, held and released during the next frame.
    public static class Input
    {
        static HashSet<KeyCode> pressed = new HashSet<KeyCode>(), current = new HashSet<KeyCode>();
        public static bool multiTouchEnabled { get; set; } = true;
        public static bool GetKeyUp(KeyCode key) => current.Contains(key);

        internal static void Press(KeyCode key) => pressed.Add(key);
        internal static void BeginFrame() => (current, pressed) = (pressed, new HashSet<KeyCode>());
        internal static void EndFrame() => current.Clear();
        internal static void Reset() { pressed.Clear(); current.Clear(); }
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed portrait size and dpi, unlike Unity, which reports the real display.
        /// </summary>
        public static int width => 1080;
        public static int height => 1920;
        public static float dpi => 480f;
    }

    public static class Random
    {
        /// <summary>
        /// Seeded with 0, so every run draws the same sequence until InitState is called. Unity
        /// starts from a seed that differs between runs.
        /// </summary>
        static System.Random random = new System.Random(0);
        public static void InitState(int seed) => random = new System.Random(seed);
        public static int Range(int minInclusive, int maxExclusive) => minInclusive < maxExclusive ? random.Next(minInclusive, maxExclusive) : minInclusive;
        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (float)random.NextDouble() * (maxInclusive - minInclusive);
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public class TooltipAttribute : Attribute
    {
        public readonly string tooltip;
        public TooltipAttribute(string tooltip) { this.tooltip = tooltip; }
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class HeaderAttribute : Attribute
    {
        public readonly string header;
        public HeaderAttribute(string header) { this.header = header; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0, m_Type1, m_Type2;
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
        public RequireComponent(Type requiredComponent, Type requiredComponent2) : this(requiredComponent) { m_Type1 = requiredComponent2; }
        public RequireComponent(Type requiredComponent, Type requiredComponent2, Type requiredComponent3) : this(requiredComponent, requiredComponent2) { m_Type2 = requiredComponent3; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class DefaultExecutionOrder : Attribute
    {
        public int order { get; }
        public DefaultExecutionOrder(int order) { this.order = order; }
    }
}
