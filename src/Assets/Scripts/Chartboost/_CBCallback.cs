using UnityEngine;

/// <summary>
/// Default callback component. Each handler only logs its message, so an override that calls base
/// keeps the log line.
/// </summary>
public class _CBCallback : MonoBehaviour 
{
	// Gets called when the Chartboost servers have been contacted
	// and Chartboost has determined it has an Interstitial to show
	// for the user.
	public virtual void shouldRequestInterstitial(string message)
	{
	    Debug.Log("_CBCallback: shouldRequestInterstitial: " + message);
	}
	
	// Gets called when Chartboost is about to display an Interstital
	// for the current user.
	public virtual void shouldDisplayInterstitial(string message)
	{
	    Debug.Log("_CBCallback: shouldDisplayInterstitial: " + message);
	}
	
	// Called when an Interstitial has been dismissed.
	public virtual void didDismissInterstitial(string message)
	{
	    Debug.Log("_CBCallback: didDismissInterstitial: " + message);
	}
	
	// Called after an Interstitial has been closed.
	public virtual void didCloseInterstitial(string message)
	{
	    Debug.Log("_CBCallback: didCloseInterstitial: " + message);
	}
	
	// Called when the user clicked on the Interstitial.
	public virtual void didClickInterstitial(string message)
	{
	    Debug.Log("_CBCallback: didClickInterstitial: " + message);
	}
	
	// Called when the user attempts to show MoreApps
	public virtual void shouldDisplayMoreApps(string message)
	{
	    Debug.Log("_CBCallback: shouldDisplayMoreApps: " + message);
	}
	
	// Called when the MoreApps screen has been dismissed.
	public virtual void didDismissMoreApps(string message)
	{
	    Debug.Log("_CBCallback: didDismissMoreApps: " + message);
	}
	
	// Called after the MoreApps screen has closed
	public virtual void didCloseMoreApps(string message)
	{
	    Debug.Log("_CBCallback: didCloseMoreApps: " + message);
	}
	
	// Called after the user clicks on the MoreApps screen.
	public virtual void didClickMoreApps(string message)
	{
	    Debug.Log("_CBCallback: didClickMoreApps: " + message);
	}
	
	// A failure has taken place that has prevented Chartboost from providing an Interstital to the user.
	public virtual void didFailToLoadInterstitial(string message)
	{
	    Debug.Log("_CBCallback: didFailToLoadInterstitial: " + message);
	}
}
