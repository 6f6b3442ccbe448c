/*
 * Analytics interface whose members do nothing by default, and IsSessionActive returns false.
 * Overrides supply real behaviour.
 */
using UnityEngine;

public class FlurryDelegate {
	public virtual void InitializeFlurry(string key) {}
	public virtual void StartSession() {}
	public virtual void StopSession() {}
	public virtual bool IsSessionActive() { return false; }
	
	public virtual void LogEvent(string eventName) {}
	public virtual void LogEvent(string eventName, string[] keys, string[] val, int size) {}
}
