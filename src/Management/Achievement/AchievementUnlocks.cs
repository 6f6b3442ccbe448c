using UnityEngine;

public class AchievementUnlocks
{
	// Prevent instance creation
	private AchievementUnlocks() {}
	
	
	/// <summary>
	/// The constructor is private, so this static call is the only way in; it builds a throwaway
	/// instance per call.
	/// </summary>
	public static void UnlockAchievements()
	{
		AchievementUnlocks unlocker = new AchievementUnlocks();
		unlocker.UnlockAllValidAchievements();
	}	
	
	
	#region PRIVATE HELPER FUNCTIONS
	// Unlock all achievements that have been earned!
	private void UnlockAllValidAchievements()
	{
	}
	#endregion
}
