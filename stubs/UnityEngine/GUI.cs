// Stand-in for UnityEngine's immediate-mode GUI and Gizmos: nothing is drawn headless and no button is ever pressed.
namespace UnityEngine
{
    public sealed class GUI
    {
        public static Color color { get; set; } = Color.white;
        /// <summary>
        /// This always returns false here, while Unity returns true when the button is clicked.
        /// </summary>
        public static bool Button(Rect position, string text) => false;
        public static void DrawTexture(Rect position, Texture image) { }
        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode, bool alphaBlend) { }
        public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect, bool alwaysShowHorizontal, bool alwaysShowVertical) => scrollPosition;
        public static void EndScrollView() { }
    }

    public sealed class GUILayout
    {
        public static void Label(string text, params GUILayoutOption[] options) { }
    }
    public sealed class GUILayoutOption { }

    public sealed class GUIStyle
    {
        public Font font { get; set; }
        public TextAnchor alignment { get; set; }
        public GUIStyleState normal { get; set; } = new GUIStyleState();
    }
    public sealed class GUIStyleState
    {
        public Color textColor { get; set; }
    }

    public sealed class Gizmos
    {
        public static void DrawLine(Vector3 from, Vector3 to) { }
    }
}
