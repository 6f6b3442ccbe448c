/*
 * Keeps one persistent debug host that draws either the open window or a corner "Bug" button,
 * never both. The button opens the window given to ShowDebugBugButton. Opening a window loads its
 * option values, and closing it saves them. Update and OnGUI reach only the open window.
 */
using UnityEngine;

// The debug system: a small "bug" button in the corner of the screen that opens a debug window.
public class BBDebug : MonoBehaviour {

	private const float kBugButtonSize = 64.0f;
	
	private static BBDebug sInstance = null;
	
	private BBDebugBaseWindow mBugWindow = null;
	private BBDebugBaseWindow mOpenWindow = null;
	private bool mShowBugButton = false;
	
	/// <summary>
	/// Creates the host lazily and keeps it across scene loads; OnDestroy clears the reference, so
	/// the next call builds a new host.
	/// </summary>
	public static BBDebug instance() {
		if (sInstance == null) {
			GameObject go = new GameObject("BBDebug");
			DontDestroyOnLoad(go);
			sInstance = go.AddComponent<BBDebug>();
		}
		return sInstance;
	}
	
	// Shows the bug button; pressing it opens the given window
	public void ShowDebugBugButton(BBDebugBaseWindow window) {
		// Options are rebuilt only when the window changes, so showing the same window again keeps
		// its registered options.
		if (mBugWindow != window && window != null) {
			window.ClearDebugOptions();
			window.OnInit();
			window.RegisterDebugOptions();
		}
		mBugWindow = window;
		mShowBugButton = (window != null);
	}
	
	public void HideDebugBugButton() {
		mShowBugButton = false;
	}
	
	void OpenDebugWindow(BBDebugBaseWindow window) {
		if (window == null || mOpenWindow == window) return;
		CloseDebugWindow();
		mOpenWindow = window;
		mOpenWindow.LoadOptionValues();
		mOpenWindow.OnOpen();
	}
	
	public void CloseDebugWindow() {
		if (mOpenWindow == null) return;
		// The field is cleared before the window's callbacks run, so a nested CloseDebugWindow
		// call from OnClose returns at once.
		BBDebugBaseWindow window = mOpenWindow;
		mOpenWindow = null;
		window.SaveOptionValues();
		window.OnClose();
	}
	
	void Update() {
		if (mOpenWindow != null) {
			mOpenWindow.OnUpdate();
		}
	}
	
	void OnGUI() {
		if (mOpenWindow != null) {
			Rect frame = mOpenWindow.WindowFrame();
			Rect content = new Rect(0.0f, 0.0f, frame.width, frame.height);
			GUI.BeginScrollView(frame, Vector2.zero, content, false, false);
			mOpenWindow.OnGUI(content);
			GUI.EndScrollView();
		}
		else if (mShowBugButton) {
			if (GUI.Button(new Rect(Screen.width - kBugButtonSize, 0.0f, kBugButtonSize, kBugButtonSize), "Bug")) {
				OpenDebugWindow(mBugWindow);
			}
		}
	}
	
	void OnDestroy() {
		if (sInstance == this) sInstance = null;
	}
}
