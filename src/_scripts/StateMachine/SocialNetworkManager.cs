using UnityEngine;
using System.Collections.Generic;

// Posts to Facebook (through SocialNetworkFacebook) and Twitter.  There is no Twitter on this platform.
public class SocialNetworkManager
{
	private bool mIsInitialized = false;
	
	public void Initialize()
	{
		mIsInitialized = true;
	}
	
	// FACEBOOK: a feed post, shown only once a session is open
	public void LaunchPost(string description, string link, string icon, string appName)
	{
		if(!mIsInitialized || SocialNetworkFacebook.IsDisabled)
			return;
		
		SocialNetworkFacebook facebook = SocialNetworkFacebook.Instance;
		if(!facebook.IsSessionValid())
		{
			Debug.Log("SocialNetwork: no Facebook session, post not sent");
			return;
		}
		
		Dictionary<string, string> parameters = new Dictionary<string, string>();
		parameters.Add("description", description);
		if(link != null) parameters.Add("link", link);
		if(icon != null) parameters.Add("picture", icon);
		if(appName != null) parameters.Add("name", appName);
		facebook.ShowDialog("feed", parameters);
	}
	
	// TWITTER
	public void LaunchTwitter()
	{
		Debug.Log("SocialNetwork: Twitter not available");
	}
	
	public bool IsTwitterAuthorized()
	{
		return false;
	}
	
	public void Tweet(string text)
	{
		Debug.Log("SocialNetwork: Twitter not available, tweet not sent: " + text);
	}
}
