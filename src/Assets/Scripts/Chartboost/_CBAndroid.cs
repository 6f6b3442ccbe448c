/*
 * Forwards the ad facade's calls to a Java class through Unity's JNI bridge. startChartboost
 * creates the Java class handle and passes the credentials plus the current Unity activity to it.
 * The other forwarding methods reuse that handle. Every JNI failure is caught and logged, so it
 * never reaches the caller.
 */
using System;
using UnityEngine;

public class _CBAndroid : _CBDelegate 
{
	public _CBAndroid()
	{
	}
	
	/// <summary>
	/// Created lazily by startChartboost; the other forwarding methods return without doing
	/// anything while it is null, so calls made before the first start have no effect.
	/// </summary>
	private AndroidJavaClass cls_ChartBoost;
	
	public override void startChartboost(string appID, string appSignature)
	{
		// Missing credentials return here before any JNI object is created, so the handle stays
		// null.
		if(String.IsNullOrEmpty(appID) || String.IsNullOrEmpty(appSignature)) return;
		
		try 
		{
			if(cls_ChartBoost == null) cls_ChartBoost = new AndroidJavaClass("com.ralvovia.ChartboostQUASADEX");
			
			// The Java side receives the current Unity activity; the using blocks release both JNI
			// references once the call returns.
			using(AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
			{
			    using (AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity")) 
				{
			    	cls_ChartBoost.CallStatic("StartChartboost", appID, appSignature, jo);
			    }
			}
		} 
		catch(Exception e) 
		{
			// Logging instead of rethrowing keeps a failed native start from stopping the caller.
			Debug.Log("Chartboost: " + e.Message);
		}
	}
	
	public override void setDelegate(string delegateName)
	{
		if(cls_ChartBoost == null) return;
		try 
		{
			cls_ChartBoost.CallStatic("SetDelegate", delegateName);
		} 
		catch(Exception e) 
		{
			Debug.Log("Chartboost: " + e.Message);
		}
	}
	
	/// <summary>
	/// This setter and the four that follow have empty bodies, so these options do nothing on this
	/// platform.
	/// </summary>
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
		if(cls_ChartBoost == null) return;
		try 
		{
			cls_ChartBoost.CallStatic("SetTimeout", timeout);
		} 
		catch(Exception e) 
		{
			Debug.Log("Chartboost: " + e.Message);
		}
	}

	public override void cacheInterstitial(string location)
	{
		if(cls_ChartBoost == null) return;
		try 
		{
			cls_ChartBoost.CallStatic("CacheInterstitial", location);
		} 
		catch(Exception e) 
		{
			Debug.Log("Chartboost: " + e.Message);
		}
	}
	
	public override void showInterstitial(string location)
	{
		if(cls_ChartBoost == null) return;
		try 
		{
			cls_ChartBoost.CallStatic("ShowInterstitial", location);
		} 
		catch(Exception e) 
		{
			Debug.Log("Chartboost: " + e.Message);
		}
	}
	
	/// <summary>
	/// Returns false both when not started and when the Java call throws, because ret starts false
	/// and the catch leaves it unchanged.
	/// </summary>
	public override bool hasCachedInterstitial(string location)
	{
		if(cls_ChartBoost == null) return false;
		
		bool ret = false;
		try 
		{
			ret = cls_ChartBoost.CallStatic<bool>("HasCachedInterstitial", location);
		} 
		catch(Exception e) 
		{
			Debug.Log("Chartboost: " + e.Message);
		}
		return ret;
	}
	
	public override void cacheMoreApps() {
		if (cls_ChartBoost == null) return;
		try {
			cls_ChartBoost.CallStatic("CacheMoreApps");
		}
		catch(Exception e) {
			Debug.Log("Chartboost: " + e.Message);
		}
	}
	
	public override void showMoreApps()
	{
		if(cls_ChartBoost == null) return;
		try
		{
			cls_ChartBoost.CallStatic("ShowMoreApps");
		}
		catch (Exception e)
		{
			Debug.Log("Chartboost: " + e.Message);
		}
	}
}
