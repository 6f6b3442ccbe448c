/*
 * Tracks which unlockable targets are locked, temporarily unlocked or permanently unlocked,
 * derives time-based unlock progress, and stores unlock state in a versioned binary prefs file. A
 * single lazily created instance owns the array of TargetUnlockData. RefreshDates recomputes
 * expiry and progress against MTools.MTime.ConstantTimeStamp and sets the index that the FindNext
 * methods start scanning from. Load and Save both call RefreshDates first, and Save writes only
 * entries whose unlocked byte is nonzero, which are the records Load reads back. Each public
 * setter forwards to SetTargetUnlocked, which resolves a name, marks the entry unlocked and stamps
 * temporary unlock windows.
 */
using UnityEngine;

public class TargetUnlockManager {
	/// <summary>
	/// Content categories, matching the values noted on TargetUnlockData.contentType.
	/// </summary>
	public const int kCharacterType = 0;
	public const int kHiltType = 1;
	public const int kBGType = 2;
	public const int kObjectType = 3;

	/// <summary>
	/// Bytes stored in both unlocked and unlockCurrentState. Forced and Permanent share the value
	/// 1, so a test against Permanent also matches entries that RefreshDates forced open when their
	/// progress reached 1.
	/// </summary>
	public const byte UnlockType_None = 0;
	public const byte UnlockType_Permanent = 1;
	public const byte UnlockType_Forced = 1;
	public const byte UnlockType_EasterEgg = 2;
	public const byte UnlockType_Temporary = 3;

	private TargetUnlockManager() {
	}
	
	/// <summary>
	/// Created on first access to Instance; padlock guards that creation.
	/// </summary>
	private static TargetUnlockManager instance = null;
	private static readonly object padlock = new object ();

	private MTools.MArray<TargetUnlockData> mUnlockableArray;
	/// <summary>
	/// -1 means no current entry. RefreshDates sets it, and ReloadUnlockProperties clears it back
	/// to -1.
	/// </summary>
	private int mCurrentUnlockedIndex = -1;

	/// <summary>
	/// Yields -2 while the current index is -1.
	/// </summary>
	public int LastUnlockedIndex {
		get {
			return mCurrentUnlockedIndex - 1;
		}
	}

	public int CurrentUnlockedIndex {
		get {
			return mCurrentUnlockedIndex;
		}
	}

	/// <summary>
	/// Takes the lock on every read, not only on first creation.
	/// </summary>
	public static TargetUnlockManager Instance {
			get {
					lock (padlock) {
					if (instance == null) {
					instance = new TargetUnlockManager ();
						}
				return instance;
					}
			}
	}

	/// <summary>
	/// Needs 0 &lt;= idx &lt; count. If the previous entry unlocks earlier and is still in state
	/// None, that entry is returned. Otherwise the scan walks back from idx-1 to 1 (never 0) and
	/// takes the nearest entry whose time differs from entry 0's, is earlier than idx's, and is
	/// still None. When nothing matches, it returns 0. Example: times [0,10,10,20], idx 3, entry 2
	/// in state None: 10 &lt; 20, so 2.
	/// </summary>
	public int FindLastValidUniqueTargetUpdatedIndex(int idx) {
		if (idx == 0) {
			return 0;
		}

		if (mUnlockableArray [idx - 1].unlockTime < mUnlockableArray [idx].unlockTime
		    && mUnlockableArray [idx - 1].unlockCurrentState == UnlockType_None) {
			// last unlocked is last time so no difference between both.
			return idx - 1;
		}

		// foundIndex stays 0 until the break, so the first test always compares against entry 0's
		// unlockTime.
		int counter = 0;
		int foundIndex = 0;
		counter = idx - 1;
		for (; counter > 0; counter--) {
			if (mUnlockableArray [counter].unlockTime != mUnlockableArray [foundIndex].unlockTime
			    && mUnlockableArray [counter].unlockTime < mUnlockableArray [idx].unlockTime
			    && mUnlockableArray [counter].unlockCurrentState == UnlockType_None) {
				foundIndex = counter;
				break;
			}
		}

		return foundIndex;
	}

	/// <summary>
	/// Returns the first entry at or after the current index that isn't an Easter egg and is either
	/// still locked (None) or temporary. Returns null when none qualifies.
	/// </summary>
	public TargetUnlockData FindNextUnlockable() {
		if (mUnlockableArray == null) {
			return null;
		}

		TargetUnlockData r_unlockData = null;

		int count = mUnlockableArray.count();
		int start = mCurrentUnlockedIndex;

		TargetUnlockData temp;
		for (int i = start; i < count; i++) {
			// The start can be -1, so negative indices are skipped.
			if (i < 0) {
				continue;
			}
			temp = mUnlockableArray [i];

			// Filtered by initial type, so an Easter egg is skipped whatever its current state.
			if (temp.unlockInitialType == UnlockType_EasterEgg) {
				continue;
			}

			if (temp.unlockCurrentState == UnlockType_None || temp.unlockCurrentState == UnlockType_Temporary) {
				r_unlockData = temp;
				break;
			}

		}

		return r_unlockData;
	}

	// looks through data stuff and gets the next unlockable app.
	public int FindNextUnlockableIndex() {
		// Same scan as FindNextUnlockable, but returns the index, or -1 if the array is null or
		// nothing qualifies.
		if (mUnlockableArray == null) {
			return -1;
		}
		int count = mUnlockableArray.count();
		int r_unlockData = -1;

		int start = mCurrentUnlockedIndex;

		TargetUnlockData temp;
		for (int i = start; i < count; i++) {
			if (i < 0) {
				continue;
			}
			temp = mUnlockableArray [i];
			if (temp.unlockInitialType == UnlockType_EasterEgg) {
				continue;
			}

			if (temp.unlockCurrentState == UnlockType_None 
			    || temp.unlockCurrentState == UnlockType_Temporary) {
				r_unlockData = i;
				break;
			}

		}
		return r_unlockData;
	}

	/// <summary>
	/// C# string == is an ordinal, case-sensitive match. The first matching entry wins, and a null
	/// name returns -1.
	/// </summary>
	public int FindUnlockableIndexWithPrefabName(string name) {
		if (mUnlockableArray == null || name == null) {
			return -1;
		}
		int count = mUnlockableArray.count();
		int r_Data = -1;

		TargetUnlockData temp;
		for (int i = 0; i < count; i++) {
			temp = mUnlockableArray [i];
			if (temp.prefabName == name) {
				r_Data = i;
				break;
			}
		}
		return r_Data;
	}

	// unlock array stuff
	public TargetUnlockData[] GetTargetUnlockArray() {
		return mUnlockableArray.array();
	}

	// user prefs
	// end of app loads user prefs file...
	public void LoadUserUnlockProperties() {
		if (mUnlockableArray == null) {
			return;
		}
		if (mUnlockableArray.count() == 0) {
			return;
		}
		
		// Dates are refreshed against current data before the file is applied, so loaded values
		// are not re-evaluated here.
		RefreshDates();
		
		MTools.MBinaryReader fileReader = ResourceUtils.GetVersionedFileStream ("prefs", "/System/", "t");
		if (fileReader == null) {
			return;
		}
		
		if (fileReader.IsOpen() == false) {
			return;
		}
		
		// Only versions 0 and 1 are accepted; anything newer aborts the load.
		byte VersionNum = fileReader.ReadByte ();
		if (VersionNum > (byte)1) {
			return;
		}
		
		// check time stamps
		long temp_time = fileReader.ReadLong ();
		// A save stamp later than now rejects the whole file.
		if (temp_time > MTools.MTime.ConstantTimeStamp ()) {
			return;
		}
		
		TargetUnlockData[] items = mUnlockableArray.array();
		int count = mUnlockableArray.count();
		
		// go through and load!
		int item_count = fileReader.ReadInt ();
		
		for (int i = 0; i < item_count; i++) {
			string prefabName = fileReader.ReadCharArrayAsString ();
			ushort temp_data = fileReader.ReadUShort ();
			// Low byte holds the current state, high byte the unlocked flag.
			byte current_state = (byte)(temp_data & 0xff);
			byte unlocked = (byte)((temp_data >> 8) & 0xff);
			
			
			// The end stamp comes before the start stamp, matching the order Save writes them.
			long temp_end = fileReader.ReadLong ();
			long temp_start = fileReader.ReadLong ();
			
			
			// Every entry with this name is updated. A record with no matching entry is still
			// fully read, which keeps the stream aligned for the next record.
			for (int j = 0; j < count; j++) {
				TargetUnlockData temp = items [j];
				if (temp.prefabName == prefabName) {
					temp.unlockCurrentState = current_state;
					// Version 1 files carry 0 in the high byte, and only unlocked entries get
					// saved, so they are restored as Permanent.
					if (VersionNum == (byte)0) {
						temp.unlocked = unlocked;
					} else {
						temp.unlocked = UnlockType_Permanent;
					}
					temp.unlockTempTimeEnd = temp_end;
					temp.unlockTempTimeStart = temp_start;
				} else {
					
				}
			}
		}
		
		fileReader.Close ();
		fileReader = null;
	}

	/// <summary>
	/// Writes version 1. The unlocked byte isn't stored, because every written entry is unlocked by
	/// definition.
	/// </summary>
	public void SaveUserUnlockProperties() {
		if (mUnlockableArray == null) {
			return;
		}
		
		if (mUnlockableArray.count() == 0) {
			return;
		}
		
		string _path = ResourceUtils.GetVersionedWritePath ("prefs.t", "/System/");
		
		string directoryName = System.IO.Path.GetDirectoryName (_path);
		
		// CreateDirectory builds any missing parent folders too.
		if (!System.IO.Directory.Exists (directoryName)) {
			System.IO.Directory.CreateDirectory (directoryName);
		}
		
		MTools.MBinaryWriter fileWriter = new MTools.MBinaryWriter (_path);
		if (fileWriter == null) {
			return;
		}
		
		if (fileWriter.isOpen() == false) {
			return;
		}
		
		// Runs after the writer opens, so temporary unlocks that expired are relocked and
		// therefore left out of the file.
		RefreshDates ();
		
		fileWriter.Write ((byte)1);
		int count = mUnlockableArray.count ();
		fileWriter.Write (MTools.MTime.ConstantTimeStamp ());
		
		// write unlocked entries here
		int dataToWrite = 0;
		// The first pass counts the records so the count can be written before them; both passes
		// must use the same unlocked != 0 test.
		for (int i = 0; i < count; i++) {
			TargetUnlockData temp = mUnlockableArray [i];
			if (temp.unlocked != 0) {
				dataToWrite++;
			}
		}
		fileWriter.Write (dataToWrite);
		for (int i = 0; i < count; i++) {
			TargetUnlockData temp = mUnlockableArray [i];
			if (temp.unlocked == 0) {
				continue;
			} else {
				fileWriter.WriteCharArrayAsString (temp.prefabName);
				ushort temp_data = 0;
				// Only the state goes in; the high byte stays 0, which Load's version 1 branch
				// expects.
				temp_data |= (ushort)temp.unlockCurrentState;
				fileWriter.Write (temp_data);
				
				fileWriter.Write (temp.unlockTempTimeEnd);
				fileWriter.Write (temp.unlockTempTimeStart);
			}
		}
		
		fileWriter.Close ();
		fileWriter = null;
	}
	
	/// <summary>
	/// Saves first, then clears the current index until the next RefreshDates.
	/// </summary>
	public void ReloadUnlockProperties() {
		SaveUserUnlockProperties();
		mCurrentUnlockedIndex = -1;
	}

	/// <summary>
	/// Relocks every entry and restores its initial type as its state. Easter eggs therefore return
	/// to state EasterEgg, not None.
	/// </summary>
	public void ResetLockDates() {
		// reset all unlocked data
		int count = mUnlockableArray.count ();
		for (int i = 0; i < count; i++) {
			mUnlockableArray [i].unlocked = 0;
			mUnlockableArray [i].unlockCurrentState = mUnlockableArray [i].unlockInitialType;
		}

		RefreshDates ();
	}

	/// <summary>
	/// Entry 0 is always complete. For entries 1 and up, expired temporaries are relocked and
	/// progress is computed. The first entry visited, index 1 whenever count &gt; 1, becomes the
	/// current index. Its progress is (now - unlockTimeStart) / (unlockTime - unlockTimeStart),
	/// e.g. start 1000, time 2000, now 1500 gives 0.5. Later entries sharing its unlockTime reuse
	/// that value; the rest get 0. An entry that reaches 1 is forced open.
	/// </summary>
	public void RefreshDates() {
		long currentTimeStamp = MTools.MTime.ConstantTimeStamp ();
		mUnlockableArray [0].unlockTimeStart = mUnlockableArray [0].unlockTime;
		mUnlockableArray [0].unlockProgress = 1.0f;

		int count = mUnlockableArray.count ();

		float lastTimeProgress = 0.0f;
		mCurrentUnlockedIndex = -1;
		for (int i = 1; i < count; i++) {
			TargetUnlockData temp = mUnlockableArray [i];
			long unlockableTime = temp.unlockTime;
			
			// A window whose end is still at or after now counts as unlocked. Otherwise both
			// stamps are zeroed, so the next temporary unlock stamps fresh ones.
			if (temp.unlockCurrentState == UnlockType_Temporary) {
				// temp unlocks!
				if (temp.unlockTempTimeEnd >= currentTimeStamp) {
					// permanent unlock
					temp.unlocked = UnlockType_Permanent;
					// Overwritten below by the computed progress.
					temp.unlockProgress = 1.0f;
				} else {
					// no longer available, relock
					temp.unlocked = UnlockType_None;
					temp.unlockTempTimeEnd = 0;
					temp.unlockTempTimeStart = 0;
					temp.unlockCurrentState = UnlockType_None;
					temp.unlockProgress = 0;
				}
			}
			
			float temp_progress = 0.0f;
			
			// get last unlock progress values  here...
			if (mCurrentUnlockedIndex != -1) {
				if (mUnlockableArray [mCurrentUnlockedIndex].unlockTime == unlockableTime) {
					temp_progress = lastTimeProgress;
				} else {
					temp_progress = 0.0f;
				}
			} else {
				// The first visited entry becomes current.
				mCurrentUnlockedIndex = i;
				// lats refresh time change temp_time_start, so ignore it and setup things a bit
				float temp_elapsed = (float)currentTimeStamp - (float)temp.unlockTimeStart;
				float temp_max = (float)unlockableTime - (float)temp.unlockTimeStart;
				if (temp_max != 0) {
					temp_progress = temp_elapsed / temp_max;
					lastTimeProgress = temp_progress;
				} else {
					temp_progress = 0.0f;
					lastTimeProgress = temp_progress;
				}
			}
			
			// Clamped to 0..1, e.g. an elapsed time beyond the span gives 1.
			if (temp_progress > 1) {
				temp_progress = 1;
			} else if (temp_progress < 0) {
				temp_progress = 0;
			}
			
			if (temp_progress >= 1) {
				temp.unlockCurrentState = UnlockType_Forced;
				temp.unlocked = UnlockType_Permanent;
			}
			temp.unlockProgress = temp_progress;
			
		}
	}
	
	/// <summary>
	/// Per-target unlock record. unlocked and unlockCurrentState hold the manager's UnlockType
	/// bytes, and unlockInitialType is the state ResetLockDates restores.
	/// </summary>
	public class TargetUnlockData {
		public TargetUnlockData() {
		}

		
		/// <summary>
		/// True while unlocked under a temporary window. RefreshDates relocks the entry once the
		/// window has passed.
		/// </summary>
		public bool IsTemporaryUnlock () {
			if (unlocked == TargetUnlockManager.UnlockType_Permanent
			    && unlockCurrentState == TargetUnlockManager.UnlockType_Temporary) {
				return true;
			}
			return false;
		}
		
		/// <summary>
		/// Also true for entries forced open by progress, since Forced equals Permanent.
		/// </summary>
		public bool IsPermanentUnlock () {
			if (unlocked == TargetUnlockManager.UnlockType_Permanent
			    && unlockCurrentState == TargetUnlockManager.UnlockType_Permanent) {
				return true;
			}
			return false;
		}
		
		public bool IsEasterEgg () {
			if (unlockInitialType == UnlockType_EasterEgg) {
				return true;
			}
			return false;
		}
		
		/// <summary>
		/// Requires both the current state and the unlocked flag to be 1, not only the unlocked
		/// flag.
		/// </summary>
		public bool IsEasterEggUnlocked () {
			if (unlockInitialType == UnlockType_EasterEgg
			    && unlockCurrentState == UnlockType_Permanent
			    && unlocked == UnlockType_Permanent) {
				return true;
			}
			return false;
		}
		
		public bool IsUnlocked () {
			if (unlocked == UnlockType_Permanent) {
				return true;
			}
			return false;
		}

		public string prefabName;
		public string targetName;
		public string unlockRawTime;
		public long unlockTime;
		public long unlockTimeStart;
		public long unlockAchievement;
		public float unlockLocalTime;
		
		public byte unlockCurrentState;
		public byte unlockInitialType;
		public byte contentType; // character(0), hilt (1), background (2) , object (3) // for huds
		public byte unlocked;
		
		public float unlockProgress;
		
		public string unlockAlliegence;
		public string unlockColor;
		public string achievementDescription;
		
		/// <summary>
		/// -1 counts as unset: SetTargetUnlocked stamps a new window whenever the start is &lt;= 0.
		/// </summary>
		public long unlockTempTimeStart = -1;
		public long unlockTempTimeEnd = -1;
	}
	
	public bool IsTargetLocked(string name) {
		return false;
	}
	
	public bool IsTargetLockedWithPrefab(string name) {
		return false;
	}
	
	bool IsTargetLocked(string name, bool isFileName) {
		return false;
	}
	
	/// <summary>
	/// With isFileName true the name is a TargetEditorData key, resolved to its prefab name; the
	/// ...WithPrefab variants take the prefab name directly. Every forwarder passes locked = true.
	/// </summary>
	public void SetTargetTemporaryUnlocked(string name) { // keep forwardings for now...
		SetTargetUnlocked (name, true, false, true);
	}
	
	public void SetTargetPermanentUnlocked(string name) { // keep forwardings for now...
		SetTargetUnlocked (name, true, true, true);
	}
	
	public void SetTargetTemporaryUnlockedWithPrefab(string name) { // keep forwardings for now...
		SetTargetUnlocked (name, true, false, false);
	}
	
	public void SetTargetPermanentUnlockedWithPrefab(string name) { // keep forwardings for now...
		SetTargetUnlocked (name, true, true, false);
	}
	
	
	/// <summary>
	/// Marks the named entry unlocked. A permanent unlock sets state Permanent. A temporary one
	/// sets state Temporary and pushes the end stamp forward by unlockLocalTime hours (default 1,
	/// capped at 128). An unknown name is only logged.
	/// </summary>
	private void SetTargetUnlocked(string name, bool locked, bool permanent, bool isFileName) {
		if (isFileName) {
			TargetEditorData editorData = (TargetEditorData)(GameFactory.Instance.GetObject(GameFactoryBaseObj.GameFactoryObjIDs.eTargetEditorData, name));
			if (editorData != null) {
				GameFactory.Instance.ReturnObject (editorData, GameFactoryBaseObj.GameFactoryObjIDs.eTargetEditorData, name);
				
				name = editorData.TargetPrefab;
			}
		}
		
		if (name != null) {
			// Despite the name, true maps to Permanent (unlocked) and false maps to None.
			int lockedType = locked ? (int)UnlockType_Permanent : UnlockType_None;
			
			TargetUnlockData temp = UnlockDataWithName (name);
			if (temp != null) {
				temp.unlocked = (byte)lockedType;
				if (temp.unlocked != UnlockType_None) {
					if (permanent) {
						temp.unlockCurrentState = UnlockType_Permanent;
					} else {
						temp.unlockCurrentState = UnlockType_Temporary;
						// Only an unset start gets stamped. If a window already exists, its end is
						// extended again on every call.
						if (temp.unlockTempTimeStart <= 0) {
							// set unlock time stamps! for that day at least!
							temp.unlockTempTimeStart = MTools.MTime.ConstantTimeStamp ();
							temp.unlockTempTimeEnd = temp.unlockTempTimeStart;
						}
						 
						float time = 1; // assume one hour
						if (temp.unlockLocalTime > 0) { // else default to 1 hr
							time = temp.unlockLocalTime;
						}
						if (time > 128) {
							time = 128; // cap at 128 hours
						}
						
						// Example: unlockLocalTime 2 adds 7200 to the end stamp; 200 is capped to
						// 128, adding 460800.
						temp.unlockTempTimeEnd += (long)(time * 3600);
					}
				}
			} else {
				Debug.Log ("TargetUnlockManager: Error: Not Found" + name);
			}
		}
	}

	/// <summary>
	/// Returns the first entry whose prefab name matches exactly, or null if none does.
	/// </summary>
	public TargetUnlockData UnlockDataWithName(string name) {
		int count = mUnlockableArray.count();
		for (int i = 0; i < count; i++) {
			if (mUnlockableArray[i].prefabName == name) {
				return mUnlockableArray[i];
			}
		}
		return null;
	}

	/// <summary>
	/// Same lookup, but locked entries are skipped, so a locked match returns null.
	/// </summary>
	public TargetUnlockData GetUnlockedTargetData(string name) {
		int count = mUnlockableArray.count();
		for (int i = 0; i < count; i++) {
			if (mUnlockableArray[i].unlocked == UnlockType_None) {
				continue;
			}
			if (mUnlockableArray[i].prefabName == name) {
				return mUnlockableArray[i];
			}
		}
		return null;
	}

}
