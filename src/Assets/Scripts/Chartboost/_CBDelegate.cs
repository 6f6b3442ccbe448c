/// <summary>
/// Base for the platform bridges. Every method is a no-op and hasCachedInterstitial returns false,
/// so an instance of this class turns all calls into no-ops. Subclasses override only what they
/// support.
/// </summary>
public class _CBDelegate 
{ 
	public _CBDelegate()
	{
	}

	// This will initialize the Chartboost UIViewController with your
	// app id and signature.
	public virtual void startChartboost(string appID, string appSignature)
	{
	}

	// Called to set the a derived CBDelegate class name
	public virtual void setDelegate(string delegateName)
	{
	}
	
	// Used to request an Interstitial for the current user.
	// Some exceptions apply and Chartboost may not always have
	// an Interstitial to show to the user.
	public virtual void setShouldRequestInterstitial(bool b)
	{
	}
	
	// Whether or not an Interstitial should display as soon as it is available.
	// Caching still occurs. Call {@link #showInterstitial} programmatically to display it.
	public virtual void setShouldDisplayInterstitial(bool b)
	{
	}
	
	// Determines whether a loading view should be displayed when the MoreApps
	// Activity is shown.
	public virtual void setShouldDisplayLoadingViewForMoreApps(bool b)
	{
	}
	
	// Used to determine whether the More Apps button is visible to the user
	public virtual void setShouldDisplayMoreApps(bool b)
	{
	}
	
	// Used to configure the behavior of Interstitials in the first user session.
	// @param b - should request interstitials in the first user session
	public virtual void setShouldRequestInterstitialsInFirstSession(bool b)
	{
	}
	
	// Handles how long in milliseconds to wait before CB times out
	public virtual void setTimeout(int timeout)
	{
	}
	
	// Use this function to request and download an Interstitial from the Chartboost
	// server in the background before showing an Interstitial to the user.
	// This is usually called after initializing Chartboost on loading your app.
	public virtual void cacheInterstitial(string location)
	{
	}
	
	// This will attempt to display an Interstitial to the user if one is available
	// locally on their device. If one is not available locally no Interstitial will appear.
	public virtual void showInterstitial(string location)
	{
	}
	
	// This will return true if an Interstitial is locally available for your user.
	// Your app will usually decide to show an Interstitial based on if there is one
	// available yet.
	public virtual bool hasCachedInterstitial(string location)
	{
		return false;
	}
	
	// Will request a More Apps from Chartboost.
	// This is usually called after initializing Chartboost on loading your app.
	public virtual void cacheMoreApps() 
	{
	}
	
	// Will displayMoreApps when it's available
	public virtual void showMoreApps() 
	{
	}
	
	/// <summary>
	/// _CBAndroid does not override this, so on Android a purchase record does nothing.
	/// </summary>
	public virtual void RecordPlatformPurchase() {
	}
}
