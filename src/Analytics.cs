/*
 * Static front end that forwards game analytics to a FlurryManager; every public call returns
 * early while IsDisabled is true, which is its default. StartAnalyticSystems must succeed first:
 * it reads a versioned JSON config, creates the manager and a persistent user ID, and later calls
 * only restart the session. Padded events are written into two shared static arrays, prefixed with
 * the player ID and a UTC timestamp, and passed with an entry count to the manager.
 */
using MTools;
using UnityEngine;

public class Analytics
{
	/// <summary>
	/// Capacity of the shared arrays: the six-pair LogEvent fills at most 2 + 6 = 8 slots, so
	/// adding a pair or fixed entry needs this raised, or SetKey indexes past the end.
	/// </summary>
	const int MAX_KEY_VAL_SIZE = 8;

	public Analytics() {}
	
	static string [] eventKeys = new string[MAX_KEY_VAL_SIZE];
	static string [] eventValues = new string [MAX_KEY_VAL_SIZE];
	
	static string userID = null;
	
	//flurry
	static FlurryManager manager = null;

	//-- Analytic System is disabled by default
	public static bool IsDisabled = true;

///////////////////////////////////////////////////////////////////////////////////
// External Functions
///////////////////////////////////////////////////////////////////////////////////
	public static void StartAnalyticSystems()
	{
		if (IsDisabled) { return; }

		// A null manager means setup never succeeded, so a failed config load leaves it null and
		// the next call retries.
		if(manager == null )
		{
			MDictionary dict = MJson.LoadVersionedJSONFile("analytics", "system");
			if (dict == null) {
				Debug.Log("Analytics: Failed to open analytics file");
				return;
			}

			string tag = null;
			string key = null;
			
			// The flurry entry is required and supplies the key for SetupFlurry; the tag entry is
			// optional and may stay null.
			MObject levelData = (MObject)dict.objectWithKey("flurry");
			if(null != levelData) {
				key = levelData.valueAsString();
			}
			if(key == null) {
				Debug.Log("Analytics: Failed to load flurry key");
				return;
			}

			levelData = (MObject)dict.objectWithKey("tag");
			if(null != levelData) {
				tag = levelData.valueAsString();
			}

			manager = new FlurryManager();
			manager.SetupFlurry(key, tag);
			userID = GenerateAppID();
		}
		else
		{
			//restart session
			manager.StartSession();
		}
	}

    public static bool IsSessionActive() {
        if (IsDisabled) { return false; }

        if(manager == null) { return false; }
        return manager.IsSessionActive();
    }
	
	//log events with no key/values
	public static void LogEvent(string eventName){
		if (IsDisabled) { return; }

		if(manager == null) return;
		manager.LogEvent(eventName);
	}
	
	//must be 8 key/values or less
	public static void LogEvent(string eventName, string[] keys, string[] val)
	{
		if (IsDisabled) { return; }

		if(manager == null) return;
		manager.LogEvent(eventName, keys, val);
	}


	/// <summary>
	/// Shorter overloads pad unused pairs with nulls, which SetKey skips, so all of them end in the
	/// six-pair version.
	/// </summary>
	public static void LogEvent(string eventName, string e1, string v1)
	{
		if (IsDisabled) { return; }

		LogEvent(eventName, e1, v1, null, null, null, null, null, null, null, null, null, null);
	}
	public static void LogEvent(string eventName, string e1, string v1, 
					    		string e2, string v2)
	{
		if (IsDisabled) { return; }

		LogEvent(eventName, e1, v1, e2, v2, null, null, null, null, null, null, null, null);
	}
	public static void LogEvent(string eventName, string e1, string v1, 
					    		string e2, string v2, 
					    		string e3, string v3)
	{
		if (IsDisabled) { return; }

		LogEvent(eventName, e1, v1, e2, v2, e3, v3, null, null, null, null, null, null);
	}
	public static void LogEvent(string eventName, string e1, string v1, 
					    		string e2, string v2, 
					    		string e3, string v3, 
					    		string e4, string v4)
	{
		if (IsDisabled) { return; }

		LogEvent(eventName, e1, v1, e2, v2, e3, v3, e4, v4, null, null, null, null);
	}
	public static void LogEvent(string eventName, string e1, string v1, 
					    		string e2, string v2, 
					    		string e3, string v3, 
					    		string e4, string v4,
					    		string e5, string v5)
	{
		if (IsDisabled) { return; }

		LogEvent(eventName, e1, v1, e2, v2, e3, v3, e4, v4, e5, v5, null, null);
	}

	public static void LogEvent(string eventName, string e1, string v1, 
					    		string e2, string v2, 
					    		string e3, string v3, 
					    		string e4, string v4,
					    		string e5, string v5,
					    		string e6, string v6)
	{
		if (IsDisabled) { return; }

		// Only this overload starts the systems on demand, and it returns silently if that setup
		// fails.
		if(manager == null) { 
			StartAnalyticSystems();
			if(manager == null) { return; }
		}
		
		// Each SetKey fills the given slot and returns the next free one, while pairs with an
		// empty key are skipped. With e1="level", v1=null and e2=null, the slots are player_id,
		// timestamp and level="", and key ends at 3.
		int key = SetKey("player_id", userID, 0);
		string timestamp = System.DateTime.UtcNow.ToString("yyyy/MM/dd HH:mm:ss");
		key = SetKey("timestamp", timestamp, key);
		key = SetKey(e1, v1, key);
		key = SetKey(e2, v2, key);
		key = SetKey(e3, v3, key);
		key = SetKey(e4, v4, key);
		key = SetKey(e5, v5, key);
		key = SetKey(e6, v6, key);

		// Slots past the count may still hold entries from an earlier event, because the arrays
		// are not cleared here.
		manager.LogEvent(eventName, eventKeys, eventValues, key);
	}
	
	static void ClearKeysAndValues()
	{
		if (IsDisabled) { return; }

		for(int i=0; i<MAX_KEY_VAL_SIZE; i++)
		{
			eventKeys[i] = null;
			eventValues[i] = null;
		}
	}
	
	/// <summary>
	/// Returns -1 when disabled.
	/// </summary>
	public static int SetKey(string e, string val, int key)
	{
		if (IsDisabled) { return -1; }

		string entry = e;
		string value = val;
		
		if(string.IsNullOrEmpty(entry)) { return key; }
		
		if(string.IsNullOrEmpty(value)) { 
			//either a removed key or a forgot to add value to key
			value = string.Empty;
		}
		
		eventKeys[key] 	= entry;
		eventValues[key]= value;
		
		return (key+1);
	}
	
	public static void StopAnalyticSystems()
	{
		if (IsDisabled) { return; }

		if(manager == null)
			return;

		manager.StopSession();
	}
	
////////////////////////////////////////////////////////////////////////////////////
// Internal Functions
////////////////////////////////////////////////////////////////////////////////////
	private static string GenerateAppID () {
		if (IsDisabled) { return null; }

		// The saved ID is reused across runs, and a new one is built only when none is stored.
		string id = PlayerPrefs.GetString("ApAnUsID", null);
		if(string.IsNullOrEmpty(id))
		{
			string stamp = MTools.MTime.ConstantTimeStamp().ToString() + 
					  		SystemInfo.deviceModel + 
							SystemInfo.graphicsDeviceID + 
							MTools.MTime.ConstantTimeStamp().ToString() + 
							SystemInfo.operatingSystem + 
							SystemInfo.systemMemorySize + 
							MTools.MTime.ConstantTimeStamp().ToString();
			int length = stamp.Length;
			long value = MTools.MTime.ConstantTimeStamp();
			// Adds the low byte of each character to a timestamp; for example, a timestamp of 1000
			// and a byte sum of 5000 give 6000, prefixed with the platform name's first letter.
			for(int i = 0; i<length; i++) value += (byte)stamp[i];
			id = Application.platform.ToString()[0] + value.ToString();
			
			PlayerPrefs.SetString("ApAnUsID", id);
		}
		return id;
	}
}
