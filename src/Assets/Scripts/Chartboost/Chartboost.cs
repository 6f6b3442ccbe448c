using System;
using UnityEngine;

/// <summary>
/// Static facade over the platform delegate. While IsDisabled is true, nearly every call returns
/// before reaching mPlatformDelegate.
/// </summary>
public static class Chartboost {
	
	/// <summary>
	/// Builds the Android bridge. Its methods return early until startChartboost has created its
	/// Java class.
	/// </summary>
	static Chartboost() {
		mPlatformDelegate = new _CBAndroid();
		
		if(mPlatformDelegate == null)
		{
			mPlatformDelegate = new _CBDelegate();
		}
	}
	
    // Load settings for chartboost if data is null
    static bool LoadAppIDData(ref string appID, ref string appSignature) {
		
		if (IsDisabled) {
		    return false;
		}
		
		// Reset strings
		appID = null; appSignature = null;
		
		MTools.MDictionary chartboostData = MTools.MJson.LoadVersionedJSONFile("chartboost", "system");
		if (chartboostData == null) {
		    return false;
		}
		
		MTools.MObject tObj = (MTools.MObject)chartboostData.objectWithKey("AppID");
		if (tObj != null) appID = tObj.valueAsString();

		tObj = (MTools.MObject)chartboostData.objectWithKey("AppSig");
		if (tObj != null) appSignature = tObj.valueAsString();
		
		if (String.IsNullOrEmpty(appID) || String.IsNullOrEmpty(appSignature)) {
		    return false;
		}

		return true;
    }
	
	// Handles calling platform specific Chartboost
	public static void StartChartboost(string appID, string appSignature) {
		
		if (IsDisabled) {
		    return;
		}
		
		// mHasLoaded is set only after the platform start call. A start that found no credentials
		// can therefore be retried later.
		if (mHasLoaded) {
		    return;
		}
		
		// Values passed by the caller win. The settings file is read only when either one is
		// empty.
		if (String.IsNullOrEmpty(appID) || String.IsNullOrEmpty(appSignature)) {
		    if (!LoadAppIDData(ref appID, ref appSignature)) {
		        return;
		    }
		}
		
		// Which platform are we on
		mPlatformDelegate.startChartboost(appID, appSignature);
		mHasLoaded = true;
	}
	
	// Called to set the ChartBoost delegate.
	public static void SetDelegate(string delegateName) {
		if(IsDisabled) return;
		mPlatformDelegate.setDelegate(delegateName);
	}
	
	/// <summary>
	/// The GameObject's name is what the platform delegate receives, so the two strings must stay
	/// identical.
	/// </summary>
	public static void SetDelegate(Type type) {
		
		if (IsDisabled) return;
		if (type == null) return;
		
		GameObject objc = new GameObject("ChartboostGO");
		Component component = objc.AddComponent(type);
		
		mPlatformDelegate.setDelegate("ChartboostGO");
	}
	
	// Should an Interstitial be requested from the Chartboost backend?
	public static void SetShouldRequestInterstitial(bool b) {
		if(IsDisabled) return;
		mPlatformDelegate.setShouldRequestInterstitial(b);
	}
	
	// Should an Interstitial be displayed if one is available (some exceptions note)
	public static void SetShouldDisplayInterstitial(bool b) {
		if(IsDisabled) return;
		mPlatformDelegate.setShouldDisplayInterstitial(b);
	}
	
	// Should a loading view be shown during MoreApps requests ?
	public static void SetShouldDisplayLoadingViewForMoreApps(bool b) {
		if(IsDisabled) return;
		mPlatformDelegate.setShouldDisplayLoadingViewForMoreApps(b);
	}
	
	// Should the More Apps button/preference be shown.
	public static void SetShouldDisplayMoreApps(bool b) {
		if(IsDisabled) return;
		mPlatformDelegate.setShouldDisplayMoreApps(b);
	}
	
	// Should an interstitial be immediately request in the first session?
	public static void SetShouldRequestInterstitialsInFirstSession(bool b) {
		mPlatformDelegate.setShouldRequestInterstitialsInFirstSession(b);
	}
	
	// ChartBoost Timeout
	// Typically this defaults to 3000 ms.  Official Android demos provided
	// by chartboost apparently use 0 ms. Zero the timeout to display right away
	public static void SetTimeout(int timeout) {
		if(IsDisabled) return;
		mPlatformDelegate.setTimeout(timeout);
	}
	
	// Call this to request an interstitial from the backend i.e. we may display on later
	public static void CacheInterstitial(string location)
	{
		if(IsDisabled) return;
		mPlatformDelegate.cacheInterstitial(location);
	}
	
	// Call this to display an interstitial if one is available
	public static void ShowInterstitial(string location)	
	{
		if(IsDisabled) return;
		mPlatformDelegate.showInterstitial(location);
	}
	
	// Has the interstitial been download and cached?
	public static bool HasCachedInterstitial(string location)
	{
		if(IsDisabled) return false;
		return mPlatformDelegate.hasCachedInterstitial(location);
	}
	
	// Call this to request an interstitial from the backend i.e. we may display on later
	public static void CacheInterstitial()
	{
		mPlatformDelegate.cacheInterstitial(String.Empty);
	}
	
	// Call this to display an interstitial if one is available
	public static void ShowInterstitial()
	{
		if(IsDisabled) return;
		mPlatformDelegate.showInterstitial(String.Empty);
	}
	
	// Has the interstitial been download and cached?
	public static bool HasCachedInterstitial()
	{
		if(IsDisabled) return false;
		return mPlatformDelegate.hasCachedInterstitial(String.Empty);
	}
	
	public static void CacheMoreApps() {
		if (IsDisabled) return;
		mPlatformDelegate.cacheMoreApps();
	}
	
	public static void ShowMoreApps()
	{
		if(IsDisabled) return;
		mPlatformDelegate.showMoreApps();
	}
	
	/// @brief Callback for any purchase. 
	public static void RecordPlatformPurchase() {
		if (IsDisabled) return;
		if (mPlatformDelegate != null) {
			mPlatformDelegate.RecordPlatformPurchase();
		}
	}
	
	private static _CBDelegate mPlatformDelegate;
	private static bool mHasLoaded;
	public static bool IsDisabled = false;
}
