// The headless player: the frame loop, input feeding and paths that the Unity player would provide (not Unity API).
namespace UnityEngine
{
    public static class HeadlessPlayer
    {
        // Every server address the game names is sent to this host[:port] instead: this machine unless set otherwise.
        public static string ServerHost = "127.0.0.1";

        internal static string ToServer(string url)
        {
            var b = new System.UriBuilder(url);
            string[] hp = ServerHost.Split(':');
            b.Host = hp[0];
            if (hp.Length > 1) b.Port = int.Parse(hp[1]);
            return b.Uri.ToString();
        }

        public static void SetPaths(string dataPath, string persistentDataPath)
        {
            Application.dataPath = dataPath;
            Application.persistentDataPath = persistentDataPath;
            PlayerPrefs.Forget();
            Resources.Forget();
        }

        // One frame of 1/30 s: Start, fixed steps, Update, coroutines, LateUpdate, end-of-frame coroutines, destroys.
        public static void Step()
        {
            Time.NextFrame();
            foreach (var b in MonoBehaviour.LiveSnapshot()) if (b.Runs) b.EnsureStarted();
            while (Time.TakeFixedStep())
            {
                Time.s_InFixedStep = true;
                try
                {
                    foreach (var b in MonoBehaviour.LiveSnapshot()) if (b.Runs) { b.EnsureStarted(); if (b.Runs) b.Call("FixedUpdate"); }
                    Physics.Simulate(Time.fixedDeltaTime);
                }
                finally { Time.s_InFixedStep = false; }
            }
            foreach (var b in MonoBehaviour.LiveSnapshot()) if (b.Runs) { b.EnsureStarted(); if (b.Runs) b.Call("Update"); }
            Coroutine.ResumeAll(false);
            foreach (var b in MonoBehaviour.LiveSnapshot()) if (b.Runs && b.m_Started) b.Call("LateUpdate");
            Coroutine.ResumeAll(true);
            Object.ProcessPendingDestroys(false);
            Input.EndFrame();
        }

        public static void Frames(int n)
        {
            for (int i = 0; i < n; i++) Step();
        }

        // Screen pixels, origin bottom-left. Runs two frames: finger (and mouse button 0) down, then up.
        public static void Tap(float x, float y)
        {
            var p = new Vector2(x, y);
            Input.SetPointer(p, Vector2.zero, TouchPhase.Began);
            Step();
            Input.SetPointer(p, Vector2.zero, TouchPhase.Ended);
            Step();
        }

        // Runs frames + 2 frames: down at the start, `frames` moves along the line, up at the end.
        public static void Swipe(float x1, float y1, float x2, float y2, int frames)
        {
            Vector2 from = new Vector2(x1, y1), to = new Vector2(x2, y2), last = from;
            Input.SetPointer(from, Vector2.zero, TouchPhase.Began);
            Step();
            int n = frames < 1 ? 1 : frames;
            for (int i = 1; i <= n; i++)
            {
                Vector2 p = from + (float)i / n * (to - from);
                Input.SetPointer(p, p - last, p == last ? TouchPhase.Stationary : TouchPhase.Moved);
                last = p;
                Step();
            }
            Input.SetPointer(to, Vector2.zero, TouchPhase.Ended);
            Step();
        }

        // GetKeyDown(key) is true during the one frame this runs.
        public static void Key(KeyCode key)
        {
            Input.PressKey(key);
            Step();
        }

        // What the native UnitySendMessage does: the named (active) object gets SendMessage(method, arg).
        public static void SendMessage(string objectName, string method, string arg)
        {
            var go = GameObject.Find(objectName);
            if (go == null) Debug.Log("SendMessage: object " + objectName + " not found!");
            else go.SendMessage(method, arg);
        }

        // The app sent to the background (true) and brought back (false): every running behaviour gets OnApplicationPause.
        public static void Pause(bool paused)
        {
            foreach (var b in MonoBehaviour.LiveSnapshot()) if (b.Runs) Messages.Invoke(b, "OnApplicationPause", paused, true);
        }

        // Set once the application has quit (by the game's Application.Quit or the player's own quit).
        public static bool HasQuit { get; private set; }

        public static void Quit()
        {
            if (HasQuit) return;
            HasQuit = true;
            foreach (var b in MonoBehaviour.LiveSnapshot()) if (b.Runs) b.Call("OnApplicationQuit");
            PlayerPrefs.Save();
        }

        // Destroys every scene object and resets time, input, prefs and loaded resources (for tests).
        public static void Reset()
        {
            Coroutine.StopEverything();
            Object.ClearPendingDestroys();
            GameObject.DestroyAllScene();
            MonoBehaviour.ClearLive();
            Physics.Reset();
            Time.Reset();
            Input.Reset();
            PlayerPrefs.Forget();
            Resources.Forget();
            HasQuit = false;
        }
    }
}
