// Stand-in for the Unity engine: static services (Debug, Application, Input, Screen, ...), attributes,
// enums and scene loading. Public setters and methods marked "Player helper" are not Unity API.
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
    public enum LogType { Error = 0, Exception = 4 }

    public enum KeyCode
    {
        Return = 13, BackQuote = 96, C = 99, H = 104, P = 112, Tilde = 126, KeypadEnter = 271
    }

    public static class Debug
    {
        /// <summary>Writes to the console and forwards to Application.logMessageReceivedThreaded.</summary>
        public static void Log(object message)
        {
            var text = message?.ToString() ?? "Null";
            Console.WriteLine(text);
            Application.RaiseLog(text, "", (LogType)3); // 3 is Unity's LogType.Log
        }
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceivedThreaded;

        internal static void RaiseLog(string condition, string stackTrace, LogType type) =>
            logMessageReceivedThreaded?.Invoke(condition, stackTrace, type);

        /// <summary>$UNITY_PERSISTENT_DATA_PATH if set, else ~/.local/share/UnityStandIn (or the temp
        /// folder); created on use.</summary>
        public static string persistentDataPath
        {
            get
            {
                var path = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH");
                if (string.IsNullOrEmpty(path))
                {
                    var root = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                    path = Path.Combine(string.IsNullOrEmpty(root) ? Path.GetTempPath() : root, "UnityStandIn");
                }
                Directory.CreateDirectory(path);
                return path;
            }
        }

        /// <summary>Player helper: set by Application.Quit().</summary>
        public static bool QuitRequested { get; set; }

        public static void Quit() => QuitRequested = true;
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> _keysDown = new HashSet<KeyCode>(), _keysUp = new HashSet<KeyCode>();

        /// <summary>Screen pixels (the setter is a player helper).</summary>
        public static Vector3 mousePosition { get; set; }
        /// <summary>Scroll this frame (the setter is a player helper; EndFrame clears it).</summary>
        public static Vector2 mouseScrollDelta { get; set; }

        public static bool GetKeyDown(KeyCode key) => _keysDown.Contains(key);
        public static bool GetKeyUp(KeyCode key) => _keysUp.Contains(key);
        /// <summary>The console player has no mouse: no button is ever pressed.</summary>
        public static bool GetMouseButtonDown(int button) => false;
        public static bool GetMouseButtonUp(int button) => false;

        /// <summary>Player helpers: mark a key as pressed/released this frame.</summary>
        public static void SetKeyDown(KeyCode key) => _keysDown.Add(key);
        public static void SetKeyUp(KeyCode key) => _keysUp.Add(key);

        /// <summary>Player helper: clears the per-frame state (keys down/up, scroll delta).</summary>
        public static void EndFrame()
        {
            _keysDown.Clear(); _keysUp.Clear();
            mouseScrollDelta = Vector2.zero;
        }
    }

    public static class Screen
    {
        /// <summary>1920 by default (the setter is a player helper).</summary>
        public static int width { get; set; } = 1920;
        /// <summary>1080 by default (the setter is a player helper).</summary>
        public static int height { get; set; } = 1080;
    }

    public static class SystemInfo
    {
        /// <summary>A stable hash of the machine and user names.</summary>
        public static string deviceUniqueIdentifier
        {
            get
            {
                var bytes = SHA1.HashData(Encoding.UTF8.GetBytes(Environment.MachineName + "/" + Environment.UserName));
                return Convert.ToHexString(bytes).ToLowerInvariant();
            }
        }
    }

    public static class GUIUtility
    {
        public static string systemCopyBuffer { get; set; } = "";
    }

    public class MissingComponentException : SystemException
    {
        public MissingComponentException(string message) : base(message) { }
    }

    public class AsyncOperation { }

    [AttributeUsage(AttributeTargets.Field)]
    public class HideInInspector : Attribute { }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header) { }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class CreateAssetMenuAttribute : Attribute
    {
        public string fileName { get; set; }
        public string menuName { get; set; }
        public int order { get; set; }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        internal string _name;
        public string name => _name;
    }

    public static class SceneManager
    {
        /// <summary>Player helper: the scene GetActiveScene() reports. The player sets it once it has
        /// built a scene; LoadScene does not change it.</summary>
        public static string ActiveSceneName { get; set; } = "";

        /// <summary>Player helper: the last scene asked for by LoadScene/LoadSceneAsync, until the player clears it.</summary>
        public static string PendingScene { get; set; }

        public static void LoadScene(string sceneName)
        {
            PendingScene = sceneName;
        }

        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            LoadScene(sceneName);
            return new AsyncOperation();
        }

        public static Scene GetActiveScene() => new Scene { _name = ActiveSceneName };
    }
}
