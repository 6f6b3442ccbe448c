/*
 * Tracks the current Propeller match and tournament IDs and a challenge count, and opens the
 * Propeller SDK either normally or with a match result. init() lazily creates the single instance,
 * and that instance is passed to the SDK as the listener. SdkCompletedWithMatch stores the IDs and
 * can switch the GUI to multiplayer, and LaunchFinishChallenge later reports a score under those
 * stored IDs.
 */
using UnityEngine;
using System.Collections.Generic;

public class PropellerChallenges : PropellerSDKListener
{
	/// <summary>
	/// Until something calls init(), ChallengesCount reads 0 and ignores writes.
	/// </summary>
	static PropellerChallenges	sInstance 			= null;

	public string				mCurrentMatchID;
	public string				mCurrentTournamentID;	
	
	private int					challengeCount		= 0;

	public PropellerChallenges()
	{
	}

	public static int ChallengesCount
	{
		get
		{
			if (null == sInstance)
				return 0;
			
			return sInstance.challengeCount;
		}
		
		set
		{
			if (null == sInstance)
				return;
			
			sInstance.challengeCount	= value;
		}
	}
	
	static PropellerChallenges init()
	{
		if (sInstance == null)
		{
			sInstance		= new PropellerChallenges();
		}
	
		return sInstance;
	}
	
	public static void UpdateChallenges()
	{
		PropellerSDK.SyncChallengeCounts();
	}
	
	public static bool InMatch
	{
		get
		{
			return !string.IsNullOrEmpty(PropellerChallenges.init().mCurrentMatchID);
		}
	}
	
	public static bool InTournament
	{
		get
		{
			// Any tournament ID other than the string "0" counts, null included, as long as a
			// match ID is set.
			if (!string.IsNullOrEmpty(PropellerChallenges.init().mCurrentMatchID) && PropellerChallenges.init().mCurrentTournamentID != "0")
			{
					return true;
			}
	
			return false;
		}
	}
	
	public static void Launch()
	{
		PropellerChallenges.init().LaunchPropeller();
	}
	
	public static void FinishChallenge(long score)
	{
		PropellerChallenges.init().LaunchFinishChallenge(score);
	}

	public void LaunchPropeller()
	{
		if (!PropellerSDK.Launch(this))
		{
			Debug.Log("Propeller: Failed To Launch");
		}
		else
		{
			Analytics.LogEvent("entered_propeller");
		}

	}
	
	public override void SdkCompletedWithMatch(Dictionary<string, string> matchResult)
	{
		Analytics.LogEvent("began_propeller_match");
		// The dictionary indexer throws KeyNotFoundException if either key is missing.
		mCurrentTournamentID			= matchResult["tournamentID"];
		mCurrentMatchID					= matchResult["matchID"];
		
		Debug.Log("Propeller: SdkCompletedWithMatch: " + mCurrentTournamentID + " : " + mCurrentMatchID);
		
		if (InMatch || InTournament)
			GUIEventManager.multiplayerSelected(0);
	}
	
	public override void SdkCompletedWithExit()
	{
		Analytics.LogEvent("exited_propeller");
		PropellerChallenges.UpdateChallenges();
	}
	
	/// <summary>
	/// Runs the same match-start path as the SDK callback, using IDs given by the caller.
	/// </summary>
	public static void LaunchEditorChallenge(string tournamentID, string matchID)
	{
		Dictionary<string, string> matchResult			= new Dictionary<string, string>();
		matchResult.Add("tournamentID"					, tournamentID);
		matchResult.Add("matchID"						, matchID);
		
		init().SdkCompletedWithMatch(matchResult);
	}

	
	public override void SdkFailed(string reason)
	{
		Debug.Log("Propeller: SdkFailed: " + reason);
	}	
	
	public bool LaunchFinishChallenge(long score)
	{
		// Without both IDs the score is not sent and Propeller opens normally; otherwise the score
		// goes out as a string together with the stored IDs.
		if (string.IsNullOrEmpty(mCurrentTournamentID) || string.IsNullOrEmpty(mCurrentMatchID))
		{
			return PropellerSDK.Launch(this);
		}
		
		Dictionary<string, string> matchResult			= new Dictionary<string, string>();
		matchResult.Add("matchID"							, mCurrentMatchID);
		matchResult.Add("tournamentID"						, mCurrentTournamentID);
		matchResult.Add("score"							, score.ToString());

		return PropellerSDK.LaunchWithMatchResult(matchResult, this);
	}
}
