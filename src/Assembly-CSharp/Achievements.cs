/*
 * Tracks achievements and advances them when game events arrive. Achievements are registered by
 * NumericalID into one of two tables and mapped to the TriggerIDs they listen for. TriggerEvent
 * passes each trigger ID in an event to HandleTrigger. HandleTrigger checks only achievements in
 * the unlocked table that are still incomplete. When an achievement completes and names a prefab,
 * the target manager permanently unlocks it and saves. All state lives on one lazily created
 * instance, and Reset must run, as the constructor does, before triggers can be registered.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


public class Achievements
{
    /// <summary>
    /// Values are integer keys into achievmentIDsForTriggers. eNumTriggers is the count, not a
    /// trigger. It bounds both the table built in Reset and the range check in
    /// AddTriggerForAchievement.
    /// </summary>
    public enum TriggerID
    {
        eCombo = 0,
        eComboTargets,
        eReportScore,
        eTargetTypeKillCountSession,
        eTargetTypeKillCountTotal,
        eGameOver,
        eLightKillsSession,
        eLightKillsTotal,
        eDarkKillsSession,
        eDarkKillsTotal,

        eNumTriggers
    }

    /// <summary>
    /// Payload for TriggerEvent: every ID in triggerIDs is handled with the same val, name and
    /// nameList.
    /// </summary>
    public class AchievementTriggerEventData
    {
        public AchievementTriggerEventData(TriggerID[] inTriggerIDs, float inVal)
        {
            triggerIDs = inTriggerIDs;
            val = inVal;
            name = string.Empty;
            nameList = null;
        }

        public AchievementTriggerEventData(TriggerID[] inTriggerIDs, float inVal, string inName)
        {
            triggerIDs = inTriggerIDs;
            val = inVal;
            name = inName;
            nameList = null;
        }

        /// <summary>
        /// Copies inNameList into a new list, so later changes to the caller's list do not alter
        /// this event. A null list stays null.
        /// </summary>
        public AchievementTriggerEventData(TriggerID[] inTriggerIDs, float inVal, string inName, List<string> inNameList)
        {
            triggerIDs = inTriggerIDs;
            val = inVal;
            name = inName;
            nameList = null;
            if (inNameList != null)
            {
                nameList = new List<string>(inNameList.Count);
                for (int i = 0; i < inNameList.Count; i++)
                {
                    nameList.Add(inNameList[i]);
                }
            }
        }

        public TriggerID[] triggerIDs;
        public float val;
        public string name;
        public List<string> nameList;
    }
	
	
	/// <summary>
	/// Maps each TriggerID, as an int, to the list of achievement NumericalIDs registered for it.
	/// </summary>
	public Hashtable achievmentIDsForTriggers;
	/// <summary>
	/// Achievements keyed by NumericalID. Only entries in mUnlockedAchievements are evaluated by
	/// HandleTrigger, and SetAchievementCanBeCompleted moves entries between the two tables.
	/// </summary>
	public Hashtable mLockedAchievements;
	public Hashtable mUnlockedAchievements;

	/// <summary>
	/// NumericalIDs of achievements whose completion unlocked a prefab, appended in completion
	/// order.
	/// </summary>
	public List<int> mAchievementUnlocksToDsplay;
	
	private Achievements()
	{
		Reset();
	}
	
	private static Achievements g_instance = null;
	private static readonly object padlock = new object();

	/// <summary>
	/// Creates the single instance under padlock, so concurrent first calls build only one.
	/// </summary>
	public static Achievements instance
	{
		get
		{
            lock (padlock)
            {
                if (g_instance == null)
                {
                    g_instance = new Achievements();
                }
                return g_instance;
            }
		}
	}
	
	/// <summary>
	/// Drops all registered achievements and trigger mappings. It then creates an empty ID list for
	/// every trigger from 0 to eNumTriggers - 1, so a lookup by any valid trigger finds a list.
	/// </summary>
	public void Reset()
	{
		mLockedAchievements = new Hashtable();
		mUnlockedAchievements = new Hashtable();
		mAchievementUnlocksToDsplay = new List<int>();
		
		achievmentIDsForTriggers = new Hashtable();
		for (int i = 0; i < (int)TriggerID.eNumTriggers; i++)
		{
			achievmentIDsForTriggers.Add(i, new List<int>());
		}
	}

	/// <summary>
	/// Resets only incomplete achievements flagged ResetOnGameModeStart, in both tables. Completed
	/// achievements keep their state.
	/// </summary>
	public void ResetAchievementsForGameMode()
	{
		Achievement achievement = null;
		foreach (DictionaryEntry entry in mLockedAchievements)
		{
			achievement = (Achievement)entry.Value;
			if (achievement != null && !achievement.IsAchievementComplete() && achievement.ResetOnGameModeStart)
			{
				achievement.Reset();
			}
		}
		
		foreach (DictionaryEntry entry in mUnlockedAchievements)
		{
			achievement = (Achievement)entry.Value;
			if (achievement != null && !achievement.IsAchievementComplete() && achievement.ResetOnGameModeStart)
			{
				achievement.Reset();
			}
		}
	}

    /// <summary>
    /// Evaluates each ID registered for triggerID that is in the unlocked table and not yet
    /// complete. Locked or unknown IDs are skipped. unlockIDsHandled keeps an ID from being
    /// evaluated twice in one call.
    /// </summary>
    private void HandleTrigger(TriggerID triggerID, float val, string name, List<string> nameList)
    {
		if (!achievmentIDsForTriggers.ContainsKey((int)triggerID))
		{
			return;
		}
		
		List<int> achievementIDs = (List<int>)achievmentIDsForTriggers[(int)triggerID];
		List<int> unlockIDsHandled = new List<int>();
		for (int i = 0; i < achievementIDs.Count; i++)
		{
			if (!mUnlockedAchievements.ContainsKey(achievementIDs[i]) || unlockIDsHandled.Contains(achievementIDs[i]))
			{
				continue;
			}
			
			Achievement achievement = (Achievement)mUnlockedAchievements[achievementIDs[i]];
			if (achievement == null)
			{
				continue;
			}
			
			if (!achievement.IsAchievementComplete() && achievement.AchievementTriggered(val, name, nameList))
			{
				Debug.Log((achievement.IsOF_GC_Achievement ? "OF_GC " : "UNLOCK ") + "ACHIEVEMENT COMPLETED: ID: " + achievement.NumericalID + " NAME: " + achievement.Name);
				// Completion with a prefab permanently unlocks that target, queues the ID for
				// display and saves the unlock properties at once.
				if (achievement.PrefabToUnlock != null)
				{
					TargetUnlockManager.Instance.SetTargetPermanentUnlocked(achievement.PrefabToUnlock);
					mAchievementUnlocksToDsplay.Add(achievement.NumericalID);
					
					TargetUnlockManager.Instance.SaveUserUnlockProperties();
				}
			}

			unlockIDsHandled.Add(achievementIDs[i]);
		}
    }

	/// <summary>
	/// Searches the unlocked table first and returns null when the ID is in neither table.
	/// </summary>
	public Achievement GetAchievementWithID(int achievementID)
	{
		Achievement achievement = null;
		if (mUnlockedAchievements.ContainsKey(achievementID))
		{
			achievement = (Achievement)mUnlockedAchievements[achievementID];
		}
		else if (mLockedAchievements.ContainsKey(achievementID))
		{
			achievement = (Achievement)mLockedAchievements[achievementID];
		}

		return achievement;
	}
	
	/// <summary>
	/// Ignores a null achievement and out-of-range triggers. An ID is added at most once per
	/// trigger, so registering it again has no effect.
	/// </summary>
	public void AddTriggerForAchievement(Achievement achievement, TriggerID triggerID)
	{
		if (achievement == null || triggerID < 0 || triggerID >= TriggerID.eNumTriggers || !achievmentIDsForTriggers.ContainsKey((int)triggerID))
		{
			return;
		}
		
		List<int> achievementIDs = (List<int>)achievmentIDsForTriggers[(int)triggerID];
		if (!achievementIDs.Contains(achievement.NumericalID))
		{
			achievementIDs.Add(achievement.NumericalID);
		}
	}
	
	/// <summary>
	/// The first registration of a NumericalID wins. A later one with the same ID, in either table,
	/// is ignored.
	/// </summary>
	public void AddAchievement(Achievement achievement, bool isUnlocked)
	{
		if (achievement == null || mLockedAchievements.ContainsKey(achievement.NumericalID) || mUnlockedAchievements.ContainsKey(achievement.NumericalID))
		{
            return;
		}
		
		if (isUnlocked)
		{
			mUnlockedAchievements.Add(achievement.NumericalID, achievement);
		}
		else
		{
			mLockedAchievements.Add(achievement.NumericalID, achievement);
		}
	}
	
	/// <summary>
	/// false moves the achievement from unlocked to locked, and true moves it from locked to
	/// unlocked. If it is already in the target table or absent, nothing changes.
	/// </summary>
	public void SetAchievementCanBeCompleted(int achievementID, bool canBeCompleted)
	{
		if (!canBeCompleted)
		{
			//then if it's in the unlocked, move it to the locked            
			if (mUnlockedAchievements.ContainsKey(achievementID))
			{
				Achievement achievement = (Achievement)mUnlockedAchievements[achievementID];
				mUnlockedAchievements.Remove(achievementID);
				mLockedAchievements.Add(achievementID, achievement);
			}
			return;
		}

		//then if it's in the locked, move it to the unlocked
		if (mLockedAchievements.ContainsKey(achievementID))
		{
			Achievement achievement = (Achievement)mLockedAchievements[achievementID];
			mLockedAchievements.Remove(achievementID);
			mUnlockedAchievements.Add(achievementID, achievement);
		}
	}

    /// <summary>
    /// Null text is ignored, so the existing EarnedDescription is kept.
    /// </summary>
    public void SetUnlockedText(int achievementID, string text)
    {
        if (text == null)
        {
            return;
        }

        Achievement achievement = null;
        if (mUnlockedAchievements.Contains(achievementID))
        {
            achievement = (Achievement)mUnlockedAchievements[achievementID];
        }
        else if (mLockedAchievements.ContainsKey(achievementID))
        {
            achievement = (Achievement)mLockedAchievements[achievementID];
        }

        if (achievement != null)
        {
            achievement.EarnedDescription = text;
        }
    }

	/// <summary>
	/// After storing the prefab name, the achievement is marked complete if the target manager
	/// already reports that prefab unlocked, and incomplete otherwise. An owned target therefore
	/// does not fire again.
	/// </summary>
	public void SetAchievementPrefabToUnlock(int achievementID, string prefabName)
	{
		if (prefabName == null)
		{
			return;
		}
		
		Achievement achievement = null;
		if (mUnlockedAchievements.Contains(achievementID))
		{
			achievement = (Achievement)mUnlockedAchievements[achievementID];
		}
		else if (mLockedAchievements.ContainsKey(achievementID))
		{
			achievement = (Achievement)mLockedAchievements[achievementID];
		}
		
		if (achievement != null)
		{
			achievement.PrefabToUnlock = prefabName;
			if (achievement.PrefabToUnlock != null)
			{
				achievement.SetIsComplete(!TargetUnlockManager.Instance.IsTargetLockedWithPrefab(achievement.PrefabToUnlock));
			}
		}
	}

    /// <summary>
    /// Dispatches each trigger ID in array order. Null data is ignored.
    /// </summary>
    public void TriggerEvent(AchievementTriggerEventData data)
    {
        if (data == null)
        {
            return;
        }

        for (int i = 0; i < data.triggerIDs.Length; i++)
        {
            HandleTrigger(data.triggerIDs[i], data.val, data.name, data.nameList);
        }
    }
}
