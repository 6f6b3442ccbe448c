using UnityEngine;

// Leaderboards for the game (Game Center on iOS, see SGN_GameCenter).  This base is the
// platform without one: the player is never signed in and scores are not sent.
public class SocialGamingNetwork
{
	private static SocialGamingNetwork sInstance = null;
	
	public static SocialGamingNetwork Instance
	{
		get
		{
			if (sInstance == null)
			{
#if UNITY_IPHONE
				sInstance = new SGN_GameCenter();
#else
				sInstance = new SocialGamingNetwork();
#endif
			}
			return sInstance;
		}
	}
	
	public virtual void AuthenticateLocalPlayer()
	{
		Debug.Log("SocialGamingNetwork: not available, player not signed in");
	}
	
	public virtual void ReportScore(long score, string leaderboardID)
	{
		Debug.Log("SocialGamingNetwork: not signed in, score " + score + " for " + leaderboardID + " not sent");
	}
}
