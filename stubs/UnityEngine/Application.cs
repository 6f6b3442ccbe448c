// Stand-in for UnityEngine's Application, Screen, SystemInfo, Profiler and Caching, as the headless MM Android player.
using System;

namespace UnityEngine
{
    public sealed class Application
    {
        public static bool isEditor => false;
        public static RuntimePlatform platform => RuntimePlatform.Android;
        public static string dataPath { get; internal set; }
        public static string persistentDataPath { get; internal set; }
        public static string loadedLevelName => "Game";
        public static int targetFrameRate { get; set; } = -1;
        public static NetworkReachability internetReachability => NetworkReachability.ReachableViaLocalAreaNetwork;

        public static void Quit()
        {
            Debug.Log("Application.Quit");
            HeadlessPlayer.Quit();
        }
        public static void OpenURL(string url) => Debug.Log("Application.OpenURL: " + url);
        public static AsyncOperation LoadLevelAsync(string levelName)
        {
            Debug.Log("Application.LoadLevelAsync: no scene '" + levelName + "' in this player");
            return new AsyncOperation();
        }
        public static void LoadLevelAdditive(string name) => Debug.Log("Application.LoadLevelAdditive: no scene '" + name + "' in this player");
    }

    public sealed class Screen
    {
        public static int width => 960;
        public static int height => 640;
        public static ScreenOrientation orientation => ScreenOrientation.LandscapeLeft;
        public static int sleepTimeout { get; set; }
    }

    public sealed class SystemInfo
    {
        public static int systemMemorySize => 1024;
        public static string deviceModel => "Headless";
        public static DeviceType deviceType => DeviceType.Handheld;
        public static string operatingSystem => Environment.OSVersion.ToString();
        public static int graphicsDeviceID => 0;
    }

    public sealed class Profiler
    {
        /// <summary>
        /// Only managed GC memory is counted, unlike Unity's player heap figure.
        /// </summary>
        public static uint usedHeapSize => (uint)Math.Min(GC.GetTotalMemory(false), uint.MaxValue);
        public static int GetRuntimeMemorySize(Object o)
        {
            // An estimate of 4 bytes per texel and 2 per audio sample, 0 for other objects; Unity
            // reports the object's actual memory use.
            if (o is Texture t) return t.width * t.height * 4;
            if (o is AudioClip c) return (int)(c.length * c.frequency * 2);
            return 0;
        }
    }

    public sealed class Caching
    {
        public static bool CleanCache() => true;
    }
}
