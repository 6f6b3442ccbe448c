/*
 * Wraps a FlurryDelegate with a session flag, so a repeated start or stop reaches the platform
 * only once. Every event is written to the Unity log with the tag from SetupFlurry and then passed
 * to the delegate.
 */
using UnityEngine;

// Flurry analytics session, used by Analytics.  Events are written to the log as well as
// handed to the platform's Flurry.
public class FlurryManager
{
	private FlurryDelegate mDelegate = null;
	private string mTag = null;
	private bool mSessionActive = false;
	
	public FlurryManager() 
	{
		mDelegate = new FlurryDelegate();
	}
	
	public void SetupFlurry(string key, string tag)
	{
		mTag = tag;
		mDelegate.InitializeFlurry(key);
		StartSession();
	}
	
	public void StartSession()
	{
		if(mSessionActive)
			return;
		
		mDelegate.StartSession();
		mSessionActive = true;
	}
	
	public void StopSession()
	{
		if(!mSessionActive)
			return;
		
		mDelegate.StopSession();
		mSessionActive = false;
	}
	
	public bool IsSessionActive()
	{
		return mSessionActive;
	}
	
	public void LogEvent(string eventName)
	{
		Debug.Log("Flurry[" + mTag + "]: " + eventName);
		mDelegate.LogEvent(eventName);
	}
	
	public void LogEvent(string eventName, string[] keys, string[] values)
	{
		// Pairs are cut to the shorter array, and a null array means no pairs; for example, 3 keys
		// with 2 values gives a size of 2.
		int size = (keys == null || values == null) ? 0 : Mathf.Min(keys.Length, values.Length);
		LogEvent(eventName, keys, values, size);
	}
	
	public void LogEvent(string eventName, string[] keys, string[] values, int size)
	{
		string text = eventName;
		for(int i = 0; i < size; i++)
		{
			// Builds "name k1=v1, k2=v2" for the log; this overload indexes both arrays directly,
			// so size must not exceed either length.
			text += (i == 0 ? " " : ", ") + keys[i] + "=" + values[i];
		}
		Debug.Log("Flurry[" + mTag + "]: " + text);
		mDelegate.LogEvent(eventName, keys, values, size);
	}
}
