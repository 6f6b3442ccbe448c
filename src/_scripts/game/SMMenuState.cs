/*
 * Menu state for the state machine: it loads menu assets, music and user data, waits for the GUI
 * menu to finish loading, then starts online services and decides when to show interstitial ads.
 * Leaving it fades in the loading screen, and finishing its load fades it out. The
 * canShowChartboost counter spaces out the wake-from-pause interstitial so that it shows at most
 * on every third eligible check.
 */
using UnityEngine;
using System;

public class SMMenuState : SMBaseState
{
	public bool isLoading = true;
	public bool isLoadingFirstRun = true;
	public int canShowChartboost = 0;
	
	public override void OnLoadingBegin()
	{
		MTools.MArray.SaveArrayReport();
		BackgroundManager.Instance.SetBackgroundData(null);
		AddressKeeper.RequestAddresses();
		
		string audioResource = "AudioBundleMusicMenu";
		UnityEngine.Object abaMusic = AssetManager.Instance.LoadAsset(audioResource, audioResource, AudioBundle.OnMusicLoaded);
		// When LoadAsset returns the asset, it is also handed straight to the music handler that
		// was passed as the callback.
		if(abaMusic != null)
		{
			AudioBundle.OnMusicLoaded(abaMusic);
		}
		
		Armory.Instance.DisableAllWeapons();
		BGSwapper.BGActive(false);
		GUIManager.Instance.LoadMenu();
		User.MainUser().LoadUserData();
	}
	
	public override void OnLoadingEnd()
	{
		ApplicationSettings appSettings = ApplicationSettings.Instance;
		
		StateMachine.MainInstance().InitUAirship(true);
		SocialGamingNetwork.Instance.AuthenticateLocalPlayer();
		
		Debug.Log("================= Facebook Starting");
		// The FreemiumVersion setting selects which Facebook app ID key is used.
		if (appSettings.BoolWithKey("FreemiumVersion"))
			SocialNetworkFacebook.Instance.Init("FACEBOOK_APP_ID_FREEMIUM");
		else
			SocialNetworkFacebook.Instance.Init("FACEBOOK_APP_ID");
		Debug.Log("================= Facebook Done");
		
		LoadingScreen.SetPercentLoaded(1.0f);
		Analytics.StartAnalyticSystems();
		if(UIPreferences.IsShowDebugMenuBug == UIPreferences.DebugMenuBug.AlwaysShow)
		{
			BBDebugRegister.SetMenuAsDebugBug();
		}
		
		User.MainUser().CanSaveUserData();
		// On the first load, an unlocked level 0,3 shows the Boot interstitial and counts toward
		// canShowChartboost, and the wake interstitial is cached either way; later loads show it
		// only when CanShowChartboost allows. The UseW3i setting suppresses every show and cache.
		if(isLoadingFirstRun)
		{
			// First play level tracking
			if(ChapterManager.Instance.GetLevelUnlocked(0, 3))
			{
				canShowChartboost++;
				if(!appSettings.BoolWithKey("UseW3i"))
				{
					Chartboost.ShowInterstitial("Boot");
				}
			}
			
			isLoadingFirstRun = false;
			if(!appSettings.BoolWithKey("UseW3i"))
			{
				Chartboost.CacheInterstitial("WakeFromPause");
			}
		}
		else
		{
			if(CanShowChartboost())
			{
				if(!appSettings.BoolWithKey("UseW3i"))
				{
					Chartboost.ShowInterstitial("WakeFromPause");
				}
			}
		}
	}
	
	public override bool OnLoadingState()
	{
		// Wait until the GUI Manager is reporting that it is done loading all assets
		// for the menu system.
		if (!GUIManager.Instance.menuLoaded)
		{
			// Returning true keeps the machine in its loading step; once the GUI menu has loaded,
			// the result comes from the base state.
			return true;
		}
		
		// Tell the game class the menu is loaded
		Game.Instance.menuLoaded = true;
		isLoading = false;
		
		return isLoading || base.OnLoadingState();
	}
	
	public override StateMachine.SMLoadAnimation EnterLoadingScreenWithAnimation()
	{
		return StateMachine.SMLoadAnimation.FADE_IN;
	}
	
	public override StateMachine.SMLoadAnimation ExitLoadingScreenWithAnimation()
	{
		return StateMachine.SMLoadAnimation.FADE_OUT;
	}
	
	public override void LoadingScreenRemoved()
	{
	}
	
	public override void OnUnloadingBegin()
	{
	}

	/// <summary>
	/// Unloads the menu music bundle loaded in OnLoadingBegin.
	/// </summary>
	public override void OnUnloadingEnd()
	{
		AssetManager.Instance.UnloadBundle("AudioBundleMusicMenu");
	}
	
	public override void OnEnter()
	{
		//Once we are done loading, enter this State
		String menuMusicID = "menu_music";
		AudioManager.Instance.FadeInMusic(menuMusicID);
		
		Mobclix.OpenMoblixBanner();
	}
	
	public override void OnExit()
	{
		Mobclix.CloseMobclixBanner();
		Game.Instance.menuLoaded = false;
		GUIManager.Instance.UnloadMenu();
		AudioManager.Instance.FadeOutMusic();
	}
	
	public void UpdateStatusDelegate(bool status, string api, System.Object date) 
	{
		TargetUnlockManager.Instance.RefreshDates();
	}
	public void UpdateNewsDelegate() 
	{
	}
	
	public override void OnApplicationResume() 
	{
		Debug.Log("========= OnApplicationResume");
		
		base.OnApplicationResume();
		// Resume does nothing while the menu is loading, and a resume flagged by
		// Common.OnGCButtonResume skips the ad check once and then clears the flag.
		if(isLoading)
			return;
		
		if(!Common.OnGCButtonResume)
		{
			if(CanShowChartboost())
			{
				if(!ApplicationSettings.Instance.BoolWithKey("UseW3i"))
				{
					Chartboost.ShowInterstitial("WakeFromPause");
				}
				Debug.Log("============= Chartboost Finish");
			}
		}
		Common.OnGCButtonResume = false;
	}
	
	private bool CanShowChartboost()
	{
		// Only the chapter-select screen counts, and a purchase in progress resets the count. Each
		// call there adds one, and every third returns true and restarts: counts 1 and 2 return
		// false, and 3 returns true.
		if(GUIManager.Instance.menuState != GUIManager.MenuStates.ChapterSelect)
		{
			Debug.Log("CanShowChartboost: " + GUIManager.Instance.menuState.ToString());
			return false;
		}
		
		if(PurchaseManager.Instance.IsPurchasing)
		{
			// If we are in the middle of a purchase, don't show anything
			canShowChartboost = 0;
			return false;
		}
		canShowChartboost++;
		
		// Default to three times
		if(canShowChartboost >= 3)
		{
			canShowChartboost = 0;
			return true;
		}
		
		return false;
	}
}
