/*
 * Ad platform binding whose overrides all have empty bodies, so routing the facade through it
 * turns each ad call into a no-op.
 */
using UnityEngine;

public class _CBIOS : _CBDelegate 
{
	public _CBIOS()
	{
	}
	
	public override void startChartboost(string appID, string appSignature)
	{
	}

	public override void setDelegate(string delegateName)
	{
	}
	
	public override void setShouldRequestInterstitial(bool b)
	{
	}
	
	public override void setShouldDisplayInterstitial(bool b)
	{
	}
	
	public override void setShouldDisplayLoadingViewForMoreApps(bool b)
	{
	}
	
	public override void setShouldDisplayMoreApps(bool b)
	{
	}
	
	public override void setShouldRequestInterstitialsInFirstSession(bool b)
	{
	}
	
	public override void setTimeout(int timeout)
	{
	}

	public override void cacheInterstitial(string location)
	{
	}
	
	public override void showInterstitial(string location)
	{
	}
	
	/// <summary>
	/// The constant false means any caller that checks for a cached interstitial before showing one
	/// will never show one through this type.
	/// </summary>
	public override bool hasCachedInterstitial(string location)
	{
		return false;
	}
	
	public override void cacheMoreApps() 
	{
	}
	
	public override void showMoreApps()
	{
	}

	public override void RecordPlatformPurchase() {
	}
}
