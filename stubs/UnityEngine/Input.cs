// Stand-in for UnityEngine's Input: one pointer (touch and mouse button 0) and keys, fed frame by frame by HeadlessPlayer.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Input
    {
        static Vector3 s_MousePosition;
        static bool s_Held, s_Down, s_Up;
        static Touch[] s_Touches = System.Array.Empty<Touch>();
        static readonly HashSet<KeyCode> s_KeysDown = new HashSet<KeyCode>();

        public static Vector3 mousePosition => s_MousePosition;
        public static Vector3 acceleration => new Vector3(0, 0, -1);
        public static int touchCount => s_Touches.Length;
        public static Touch[] touches => (Touch[])s_Touches.Clone();
        public static bool multiTouchEnabled { get; set; } = true;
        public static bool GetMouseButton(int button) => button == 0 && s_Held;
        public static bool GetMouseButtonDown(int button) => button == 0 && s_Down;
        public static bool GetMouseButtonUp(int button) => button == 0 && s_Up;
        public static bool GetKeyDown(KeyCode key) => s_KeysDown.Contains(key);
        public static bool GetButton(string buttonName) => buttonName == "Fire1" && s_Held;
        public static bool GetButtonDown(string buttonName) => buttonName == "Fire1" && s_Down;

        // The finger (and mouse button 0) for the next frame: position, movement since the last frame and phase.
        internal static void SetPointer(Vector2 position, Vector2 delta, TouchPhase phase)
        {
            s_MousePosition = new Vector3(position.x, position.y, 0);
            s_Down = phase == TouchPhase.Began;
            s_Up = phase == TouchPhase.Ended || phase == TouchPhase.Canceled;
            s_Held = !s_Up;
            s_Touches = new[] { new Touch(position, delta, phase) };
        }
        internal static void PressKey(KeyCode key) => s_KeysDown.Add(key);

        // After a frame: edges clear, a lifted finger is gone, a held one stays put.
        internal static void EndFrame()
        {
            s_Down = s_Up = false;
            s_KeysDown.Clear();
            if (!s_Held) s_Touches = System.Array.Empty<Touch>();
            else s_Touches[0] = new Touch(s_Touches[0].position, Vector2.zero, TouchPhase.Stationary);
        }
        internal static void Reset()
        {
            s_MousePosition = Vector3.zero;
            s_Held = s_Down = s_Up = false;
            s_Touches = System.Array.Empty<Touch>();
            s_KeysDown.Clear();
        }
    }
}
