/*
 * A named on/off switch stored under a "BBDebug_"-prefixed PlayerPrefs key; pressing its button
 * only flips the value in memory until SaveValue runs.
 */
using UnityEngine;

// One line of a debug window: an on/off switch kept in PlayerPrefs.
public class BBDebugOption {

	protected string mName;
	protected bool mValue;
	
	public BBDebugOption(string name, bool defaultValue) {
		mName = name;
		mValue = defaultValue;
	}
	
	public virtual void LoadValue() {
		// The current value is the default when nothing is stored yet.
		mValue = PlayerPrefs.GetInt("BBDebug_" + mName, mValue ? 1 : 0) != 0;
	}
	
	public virtual void SaveValue() {
		PlayerPrefs.SetInt("BBDebug_" + mName, mValue ? 1 : 0);
	}
	
	public virtual float OptionCellHeight() { return 44.0f; }
	
	public virtual void OnGUI(Rect frame) {
		if (GUI.Button(frame, mName + (mValue ? ": ON" : ": OFF"))) {
			mValue = !mValue;
		}
	}
}
