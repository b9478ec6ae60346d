// Unity engine stand-in: Application (paths under a data folder set by EngineLoop.Reset), Screen,
// SystemInfo and Input (no device: no touches, no keys).
using System;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, OSXWebPlayer = 3, OSXDashboardPlayer = 4, WindowsWebPlayer = 5, WindowsEditor = 7, IPhonePlayer = 8, Android = 11,
        LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17
    }

    public enum NetworkReachability { NotReachable = 0, ReachableViaCarrierDataNetwork = 1, ReachableViaLocalAreaNetwork = 2 }
    public enum SystemLanguage { Japanese = 22, English = 10, Unknown = 42 }

    public static class Application
    {
        static string s_DataRoot, s_OwnedTemp, s_Persistent, s_Cache, s_Data;

        static string Root(ref string path) { if (s_DataRoot == null) SetDataRoot(null); return path; }

        /// The folder under which this run's data, persistent and cache folders lie (EngineLoop.Reset sets it;
        /// until then a fresh temp folder).
        public static string dataRoot { get { return Root(ref s_DataRoot); } }
        public static string persistentDataPath { get { return Root(ref s_Persistent); } }
        public static string temporaryCachePath { get { return Root(ref s_Cache); } }
        public static string dataPath { get { return Root(ref s_Data); } }
        public static string streamingAssetsPath { get { return Path.Combine(dataPath, "StreamingAssets"); } }

        /// A null root makes a fresh temp folder; the temp folder made before is deleted.
        internal static void SetDataRoot(string root)
        {
            if (s_OwnedTemp != null)
            {
                try { Directory.Delete(s_OwnedTemp, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
                s_OwnedTemp = null;
            }
            if (root == null)
            {
                root = s_OwnedTemp = Path.Combine(Path.GetTempPath(), "unity-standin-" + Guid.NewGuid().ToString("N"));
                if (!s_CleanupHooked)
                {
                    s_CleanupHooked = true;
                    AppDomain.CurrentDomain.ProcessExit += (s, e) => { if (s_OwnedTemp != null) try { Directory.Delete(s_OwnedTemp, true); } catch (Exception) { } };
                }
            }
            s_DataRoot = Path.GetFullPath(root);
            s_Persistent = Path.Combine(s_DataRoot, "persistent");
            s_Cache = Path.Combine(s_DataRoot, "cache");
            s_Data = Path.Combine(s_DataRoot, "data");
            Directory.CreateDirectory(s_Persistent);
            Directory.CreateDirectory(s_Cache);
            Directory.CreateDirectory(s_Data);
            isQuitting = false;
        }

        static bool s_CleanupHooked;

        public static RuntimePlatform platform { get; set; } = RuntimePlatform.LinuxPlayer;
        public static string version { get; set; } = "1.0";
        public static string productName { get; set; } = "Game";
        public static string identifier { get; set; } = "";
        public static bool isPlaying { get { return true; } }
        public static int targetFrameRate { get; set; } = -1;

        /// No integrity check exists for this build, so none is available and it is not claimed genuine.
        public static bool genuineCheckAvailable { get { return false; } }
        public static bool genuine { get { return false; } }

        public static NetworkReachability internetReachability
        {
            get { return System.Net.NetworkInformation.NetworkInterface.GetIsNetworkAvailable() ? NetworkReachability.ReachableViaLocalAreaNetwork : NetworkReachability.NotReachable; }
        }

        /// The URL the program last asked to open (this engine opens no browser).
        public static string openedURL { get; private set; }
        public static void OpenURL(string url) { openedURL = url; Debug.Log("OpenURL: " + url); }

        /// Set by Quit; the start program ends its frame loop when it sees it.
        public static bool isQuitting { get; private set; }
        public static void Quit()
        {
            isQuitting = true;
            foreach (var go in EngineLoop.GameObjects)
                foreach (var mb in go.GetComponents<MonoBehaviour>()) EngineLoop.CallMessage(mb, "OnApplicationQuit", null);
        }
    }

    public enum ScreenOrientation { Unknown = 0, Portrait = 1, PortraitUpsideDown = 2, LandscapeLeft = 3, LandscapeRight = 4, AutoRotation = 5 }

    public static class Screen
    {
        public static int width { get; set; } = 1136;
        public static int height { get; set; } = 640;
        public static float dpi { get; set; } = 326f;
        public static int sleepTimeout { get; set; } = -1;
        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;
        public static bool fullScreen { get; set; } = true;
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public static class SystemInfo
    {
        public static string operatingSystem { get { return Environment.OSVersion.ToString(); } }
        public static string deviceModel { get { return "PC"; } }
    }

    public enum TouchPhase { Began = 0, Moved = 1, Stationary = 2, Ended = 3, Canceled = 4 }

    public struct Touch
    {
        public Vector2 position { get; set; }
        public TouchPhase phase { get; set; }
    }

    public enum KeyCode { None = 0, Backspace = 8, Return = 13, Escape = 27, Space = 32 }

    /// No input device: the tests set touches, mouse and keys here.
    public static class Input
    {
        public static Touch[] touches = new Touch[0];
        public static Vector3 mousePosition { get; set; }
        public static Vector2 mouseScrollDelta { get; set; }
        public static bool[] mouseButtons = new bool[3];
        public static int touchCount { get { return touches.Length; } }
        public static Touch GetTouch(int index) { return touches[index]; }
        public static bool GetMouseButton(int button) { return mouseButtons[button]; }
        public static bool GetMouseButtonDown(int button) { return false; }
        public static bool GetMouseButtonUp(int button) { return false; }
        /// The keys that went down this frame (the host's back key sets Escape for one frame).
        public static KeyCode[] keysDown = new KeyCode[0];
        public static bool GetKeyDown(KeyCode key) { return Array.IndexOf(keysDown, key) >= 0; }
        public static bool GetKey(KeyCode key) { return false; }
    }
}
