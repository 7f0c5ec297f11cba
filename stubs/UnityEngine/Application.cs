// Stand-in for Unity's Application, Time and Debug (UnityEngine): level loading, platform, the frame clock, console logging.
using System;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        IPhonePlayer = 8,
        Android = 11
    }

    public enum NetworkReachability
    {
        NotReachable,
        ReachableViaLocalAreaNetwork
    }

    public static class Application
    {
        internal static string _LoadedLevelName = "";
        internal static int _LoadedLevel = -1;

        public static int loadedLevel { get { return _LoadedLevel; } }
        public static string loadedLevelName { get { return _LoadedLevelName; } }
        /// <summary>
        /// Always Android, whatever the host runs on.
        /// </summary>
        public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
        public static bool isEditor { get { return false; } }
        public static bool isWebPlayer { get { return false; } }
        /// <summary>
        /// Settable here, read-only in Unity.
        /// </summary>
        public static NetworkReachability internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;

        public static void LoadLevel(string name)
        {
            Engine.RequestLevel(name, null);
        }

        public static AsyncOperation LoadLevelAsync(string levelName)
        {
            var op = new AsyncOperation();
            Engine.RequestLevel(levelName, op);
            return op;
        }

        public static void OpenURL(string url)
        {
            // Only writes the address to the console; nothing opens, unlike Unity.
            Console.WriteLine("OpenURL: " + url);
        }
    }

    public class WWW
    {
        public static string EscapeURL(string s)
        {
            return System.Net.WebUtility.UrlEncode(s);
        }
    }

    public static class Time
    {
        internal static float _Time;
        internal static float _DeltaTime;
        internal static float _RealTime;
        internal static int _Frame;
        public static float timeScale = 1f;

        public static float time { get { return _Time; } }
        public static float deltaTime { get { return _DeltaTime; } }
        /// <summary>
        /// Advances a fixed FrameStep per Engine.Step, not by wall-clock time as in Unity.
        /// </summary>
        public static float realtimeSinceStartup { get { return _RealTime; } }
        public static int frameCount { get { return _Frame; } }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message ?? "Null");
        }

        public static void LogError(object message)
        {
            Console.WriteLine("Error: " + (message ?? "Null"));
        }

        public static void LogException(Exception exception)
        {
            Console.WriteLine("Error: " + exception);
        }
    }
}
