using UnityEngine;

// Mobclix banner ad shown on the menu and hidden in the store.
public static class Mobclix 
{
	public static bool DisableMobclix = false;
	
	private static MobclixDelegate mPlatformDelegate = null;
	private static bool mBannerOpen = false;
	
	private static bool InitDelegate()
	{
		if(DisableMobclix)
			return false;
		
		if(mPlatformDelegate == null)
		{
		#if UNITY_IPHONE
			mPlatformDelegate = new MobclixIOS();
		#else
			mPlatformDelegate = new MobclixDelegate();
		#endif
			mPlatformDelegate.Init();
		}
		return true;
	}
	
	public static void OpenMoblixBanner()
	{
		if(mBannerOpen || !InitDelegate())
			return;
		
		mPlatformDelegate.OpenMoblixBanner();
		mBannerOpen = true;
	}
	
	public static void CloseMobclixBanner()
	{
		if(!mBannerOpen || !InitDelegate())
			return;
		
		mPlatformDelegate.CloseMobclixBanner();
		mBannerOpen = false;
	}
}
