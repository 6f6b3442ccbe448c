// Stand-in for the Propeller SDK's listener: the base the game's PropellerChallenges overrides for the SDK's answers.
using System.Collections.Generic;

public abstract class PropellerSDKListener
{
	public abstract void SdkCompletedWithMatch(Dictionary<string, string> matchResult);
	public abstract void SdkCompletedWithExit();
	public abstract void SdkFailed(string reason);
}
