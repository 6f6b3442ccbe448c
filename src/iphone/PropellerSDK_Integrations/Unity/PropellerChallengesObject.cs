/*
 * Receives the challenge-count update message, logs it, and copies the SDK's current count into
 * PropellerChallenges.
 */
using UnityEngine;

public class PropellerChallengesObject : MonoBehaviour
{
	public PropellerChallengesObject()
	{
		
	}
	
	public void OnPropellerSDKChallengeCountUpdated(string count)
	{
		Debug.Log("Propeller: OnPropellerSDKChallengeCountUpdated: " + count);
		
		// The string argument is only logged; the stored count comes from PropellerSDK itself.
		PropellerChallenges.ChallengesCount = PropellerSDK.GetChallengeCounts();
	}
}
