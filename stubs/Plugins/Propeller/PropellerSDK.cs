// Stand-in for the Propeller SDK: there is no Propeller service here, so launches fail and there are never any challenges.
using System.Collections.Generic;
using UnityEngine;

public class PropellerSDK : MonoBehaviour
{
	public static bool Launch(PropellerSDKListener listener)
	{
		return false;
	}

	public static bool LaunchWithMatchResult(Dictionary<string, string> matchResult, PropellerSDKListener listener)
	{
		return false;
	}

	public static void SyncChallengeCounts()
	{
	}

	public static int GetChallengeCounts()
	{
		return 0;
	}
}
