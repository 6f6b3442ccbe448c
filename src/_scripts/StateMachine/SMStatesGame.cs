using UnityEngine;

public static class SMRegisterCacheGame {
	public static SMLoadCache CreateInitCache() {
		SMLoadCache cache = new SMLoadCache();

		// Nodes are registered in the order listed here; this list builds the cache used by
		// SMGameState.
		cache.RegisterCacheNode(SMLoadCacheNode.CreateNode(
			new SMLoadCacheNode.OnExecuteDelegate(Load_Essentials),
			new SMLoadCacheNode.OnWaitDelegate(Finalize_Essentials),
			0.05f));
		cache.RegisterCacheNode(SMLoadCacheNode.CreateNode(
			new SMLoadCacheNode.OnExecuteDelegate(Load_Interface),
			new SMLoadCacheNode.OnWaitDelegate(Finalize_Interface),
			0.1f));
		cache.RegisterCacheNode(SMLoadCacheNode.CreateNode(
			new SMLoadCacheNode.OnExecuteDelegate(Load_Targets),
			new SMLoadCacheNode.OnWaitDelegate(Finalize_Targets),
			0.2f));
		cache.RegisterCacheNode(SMLoadCacheNode.CreateNode(
			new SMLoadCacheNode.OnExecuteDelegate(Load_Music),
			new SMLoadCacheNode.OnWaitDelegate(Finalize_Music),
			0.1f));
		cache.RegisterCacheNode(SMLoadCacheNode.CreateNode(
			new SMLoadCacheNode.OnExecuteDelegate(Load_Backgrounds),
			new SMLoadCacheNode.OnWaitDelegate(Finalize_Backgrounds),
			0.1f));
		cache.RegisterCacheNode(SMLoadCacheNode.CreateNode(
			new SMLoadCacheNode.OnExecuteDelegate(Load_ArmoryWeapons),
			new SMLoadCacheNode.OnWaitDelegate(Finalize_ArmoryWeapons),
			0.1f));
		cache.RegisterCacheNode(SMLoadCacheNode.CreateNode(
			new SMLoadCacheNode.OnExecuteDelegate(Load_ArmorySmartbombs),
			new SMLoadCacheNode.OnWaitDelegate(Finalize_ArmorySmartbombs),
			0.1f));
		cache.RegisterCacheNode(SMLoadCacheNode.CreateNode(
			new SMLoadCacheNode.OnExecuteDelegate(Load_FinishCache),
			new SMLoadCacheNode.OnWaitDelegate(Finalize_Cache),
			0.1f));
		
		return cache;
	}
	
	private static void Load_Essentials() {}
	private static bool Finalize_Essentials() { return true; }
	
	private static void Load_Interface() {
		if (!Game.Instance.gameInterfaceLoaded) {
			Game.Instance.gameInterfaceLoaded = true;
		}
	}
	private static bool Finalize_Interface() { return true; }
	
	private static void Load_Targets() {}
	private static bool Finalize_Targets() { return true; }
	
	private static void Load_Music() {
		// OnMusicLoaded is both passed as the load callback and called directly when LoadAsset
		// hands back a non-null object.
		UnityEngine.Object obj = AssetManager.Instance.LoadAsset("AudioBundleMusicGame", "AudioBundleMusicGame", new AssetManager.OnLoadedCallback(AudioBundle.OnMusicLoaded));
		if (obj != null) {
			AudioBundle.OnMusicLoaded(obj);
		}
	}
	private static bool Finalize_Music() { return true; }
	
	private static void Load_Backgrounds() {
		// Data must be set before Init; Finalize_Backgrounds then polls BackgroundLoaded.
		BackgroundManager.Instance.SetBackgroundData(ChapterManager.Instance.CurrentLevelBackground());
		BackgroundManager.Instance.Init();
	}
	private static bool Finalize_Backgrounds() { return BackgroundManager.BackgroundLoaded; }
	
	private static void Load_ArmoryWeapons() {
		Armory.Instance.Init(Inventory.Instance.GetEquipedWeapons());
	}
	private static bool Finalize_ArmoryWeapons() {
		
		// Returns false until both weapons report loaded, so the cache keeps polling;
		// UsePrimaryWeapon(false) runs only on the call that returns true.
		if (Armory.IsPrimaryWeaponLoaded && Armory.IsSecondaryWeaponLoaded) {
			Armory.Instance.UsePrimaryWeapon(false);
			return true;
		}
		return false;
	}
	
	private static void Load_ArmorySmartbombs() {
		// With the old loading system nothing is started here, yet Finalize still waits on
		// SmartBombLoad.DidFinishLoading.
		if (!SmartBombLoad.IsOldLoadingSystem) {
			string id = Inventory.Instance.GetCurrentSmartBomb();
			SmartBombEditorDataBase bombData = (SmartBombEditorDataBase)GameFactory.Instance.GetObject(GameFactoryBaseObj.GameFactoryObjIDs.eSmartBombEditorData, id);

			if (bombData != null && !string.IsNullOrEmpty(bombData.PrefabName)) {
				SmartBombLoad.LoadSmartbomb(bombData.PrefabName);
				// The editor data object is handed back to the factory only after the prefab load
				// has been started.
				GameFactory.Instance.ReturnObject(bombData, GameFactoryBaseObj.GameFactoryObjIDs.eSmartBombEditorData, id);
			}
		}
	}
	private static bool Finalize_ArmorySmartbombs() { return SmartBombLoad.DidFinishLoading; }
	
	
	/// <summary>
	/// Registered as the final node of the game cache; sets the flag that allows Game to
	/// initialize.
	/// </summary>
	private static void Load_FinishCache() {
		Game.GameCanInitialize = true;
	}
	
	// nothing to wait on
	private static bool Finalize_Cache() { return true; }
}

public static class SMRegisterCacheInit {
    /// <summary>
    /// Builds the cache that SMInitState drives every frame from OnUpdate; registration order sets
    /// the node order.
    /// </summary>
    public static SMLoadCache CreateInitCache() {
        SMLoadCache cache = new SMLoadCache();

        cache.RegisterCacheNode(SMLoadCacheNode.CreateNode(
            new SMLoadCacheNode.OnExecuteDelegate(Load_Registers),
            new SMLoadCacheNode.OnWaitDelegate(Finalize_Registers),
            0.1f));
        cache.RegisterCacheNode(SMLoadCacheNode.CreateNode(
            new SMLoadCacheNode.OnExecuteDelegate(Load_Essentials),
            new SMLoadCacheNode.OnWaitDelegate(Finalize_Essentials),
            0.1f));
        cache.RegisterCacheNode(SMLoadCacheNode.CreateNode(
            new SMLoadCacheNode.OnExecuteDelegate(Load_WebContent),
            new SMLoadCacheNode.OnWaitDelegate(Finalize_WebContent),
            0.1f));
        // Only node with a progress delegate; its progress comes from
        // AssetManager.GetPercentLoaded.
        cache.RegisterCacheNode(SMLoadCacheNode.CreateNode(
            null, null,
            new SMLoadCacheNode.OnExecuteDelegate(Load_AssetBundles),
            new SMLoadCacheNode.OnWaitDelegate(Finalize_AssetBundles),
            new SMLoadCacheNode.OnProgressDelegate(AssetBundleProgress),
            0.4f, false));
        cache.RegisterCacheNode(SMLoadCacheNode.CreateNode(
            new SMLoadCacheNode.OnExecuteDelegate(Load_Backgrounds),
            new SMLoadCacheNode.OnWaitDelegate(Finalize_Backgrounds),
            0.2f));
        cache.RegisterCacheNode(SMLoadCacheNode.CreateNode(
            new SMLoadCacheNode.OnExecuteDelegate(Load_Notifications),
            new SMLoadCacheNode.OnWaitDelegate(Finalize_Notifications),
            0.1f));
        cache.RegisterCacheNode(SMLoadCacheNode.CreateNode(
            new SMLoadCacheNode.OnExecuteDelegate(Load_3rdParty),
            new SMLoadCacheNode.OnWaitDelegate(Finalize_3rdParty),
            0.1f));
        cache.RegisterCacheNode(SMLoadCacheNode.CreateNode(
            new SMLoadCacheNode.OnExecuteDelegate(Load_Sessions),
            new SMLoadCacheNode.OnWaitDelegate(Finalize_Sessions),
            0.01f));
        return cache;
    }
	
	private static void Load_Registers() {
		// The debug purchase setting is read only on Android; elsewhere DebugPurchaseID is left
		// unchanged.
		if (Application.platform == RuntimePlatform.Android) {
			PurchaseManager.DebugPurchaseID = ApplicationSettings.Instance.BoolWithKey("StoreDebugMode");
		}
		// These delegates are assigned in the first init node, before StartPurchaseService runs in
		// the later 3rdParty node.
		PurchaseManager.LoadDelegate = ZombieRegisters.RegisterPurchases;
		PurchaseManager.CanPurchaseDelegate = ZombieRegisters.CanPurchaseItem;
		PurchaseManager.HandlePurchaseRestored = ZombieRegisters.HandleRestore;
		
		Mobclix.DisableMobclix = true;
		Chartboost.IsDisabled = true;
		SocialNetworkFacebook.IsDisabled = true;
		
		ApplicationSettings.Instance.BoolWithKey("FacebookIsDisabled");
		TapjoyManager.IsDisabled = true;
		Analytics.IsDisabled = true;
		
		ChapterManager.unlockAllLevels = ApplicationSettings.Instance.BoolWithKey("UnlockAllLevels");
		// Read here so the flag is set before the Sessions node, registered last, uploads saved
		// session data.
		ZombieCSVParser.IsSessionEnabled = ApplicationSettings.Instance.BoolWithKey(Common.SessionsEnabled);
		
	    // The disable flags above are set before this start call.
	    Chartboost.StartChartboost(null, null);
	}
	private static bool Finalize_Registers() { return true; }
	
	private static void Load_Essentials() {
		MTools.MTime.LoadCurrentTime();

		if(!UIPreferences.IsDisableTutorial) {
			ZombieTossTutorial.Instance.Load(null);
			ZombieTossTutorial.Instance.Start();
		}
	}
	private static bool Finalize_Essentials() { return true; }
	
	private static void Load_WebContent() {
	}
	private static bool Finalize_WebContent() {
		return true;
	}
	
	private static void Load_AssetBundles() {
		AssetManager.Instance.StartLoadingAssetBundles();
	}
	private static bool Finalize_AssetBundles() {
		if (AssetManager.Instance.AssetsLoadingError() && AssetManager.Instance.AssetsProccessingFinished()) {
		}
		return AssetManager.Instance.FinishedLoading();
	}
	
	private static float AssetBundleProgress() {
		return AssetManager.Instance.GetPercentLoaded();
	}
	
	private static void Load_Backgrounds() {
		// In the editor, the "Game" scene is added additively when another scene is active.
		if (Application.isEditor && "Game" != Application.loadedLevelName) {
			Application.LoadLevelAdditive("Game");
		}
		// Background data is set only when no background is loaded yet; Finalize polls until
		// BackgroundLoaded.
		if (!BackgroundManager.BackgroundLoaded) {
			BackgroundManager.Instance.SetBackgroundData(ChapterManager.Instance.CurrentLevelBackground());
		}
	}
	
	private static bool Finalize_Backgrounds() {
		if (!BackgroundManager.BackgroundLoaded) {
			return false;
		}
		return true;
	}
	
	
	private static void Load_Notifications() {
		Game game = Game.Instance;
		// Push notifications are initialized before local notifications are registered.
		PushNotifications.InitPushNotifications();
		if (game != null) {
			game = null;
		}
		PushNotifications.RegisterLocalNotifications();
	}
	private static bool Finalize_Notifications() { return true; }
	
	
	private static void Load_Sessions() {
		SessionTracker.Instance.UploadSavedSessionData(ZombieCSVParser.ParseUploadData, null);
	}
	private static bool Finalize_Sessions() { return true; }
	
	
	private static void Load_3rdParty() {
		StateMachine.MainInstance().InitTapjoy();
		PurchaseManager.Instance.StartPurchaseService();
		Achievements.instance.GetType();
		AchievementUnlocks.UnlockAchievements();
		PurchaseManager.Instance.HandleRestoredProducePurchase();
	}
	private static bool Finalize_3rdParty() { return true; }
	
}

public class SMBaseState : ISMEventDelegate {
	
	private string[] mLoadAssetsOnLoad;
	private string[] mLoadAssetsOnUnload;

	private bool mIsLoadingAssetBundles;
	private bool mIsUnloadingAssetBundles;
	
	public SMBaseState() {
		
	}
	
	public virtual void OnApplicationPause() {}
	public virtual void OnApplicationResume() {}
	public virtual void OnApplicationQuit() {}
	
	// called from the loading screen to determine if a transition to this state can happen
	public virtual bool CanOpenLoadingScreen() { return true; }
	
	// this will be called when the loading screen is ready to be closed.  If the loading
	// state needs more time to completely load, return false, which will ask the loading
	// screen to not shut down, until the loading screen actually calls ForceRemoveLoading
	public virtual bool CanCloseLoadingScreen() { return true; }
	
	// called when the loading screen is entered for this state
	// can be used to control the animation to be used for the loadng screen
	public virtual StateMachine.SMLoadAnimation EnterLoadingScreenWithAnimation() {
		return StateMachine.SMLoadAnimation.NONE;
	}
	
	// called when the loading screen is done with this state
	// can be used to control the animation to be used for the loadng screen
	public virtual StateMachine.SMLoadAnimation ExitLoadingScreenWithAnimation() {
		return StateMachine.SMLoadAnimation.NONE;
	}
	
	// called when the lading screen calls LoadingScreen.DidHandleCanChangeState()
	// signifies that the loading screen is open
	public virtual void LoadingScreenOpened() {}
	
	// called when the loading screen calls LoadingScreen.ForceRemoveLoading()
	// signifies that the loading screen is closed
	public virtual void LoadingScreenRemoved() {}
	
	// called when the state is registered with the state machine
	public virtual void OnRegister() {
		// Registered under the runtime class name, so each subclass uses its own name and two
		// instances of one class share a key.
		StateMachine.MainInstance().RegisterEventDelegate((GetType()).Name, this);
	}
	
	public bool HasAssetsToUnload() {
		// Null and empty arrays both count as nothing to unload.
		if (mLoadAssetsOnUnload == null) return false;
		return mLoadAssetsOnUnload.Length == 0? false: true;
	}
	public bool HasAssetsToLoad() {
		// Null and empty arrays both count as nothing to load.
		if (mLoadAssetsOnLoad == null) return false;
		return mLoadAssetsOnLoad.Length == 0? false: true;
	}
	
	public bool HandleLoadingAssetBundles() {
		if (mIsLoadingAssetBundles) {
			return false;
		}
		return false;
	}
	public bool IsLoadedAssetBundles() {
		return mIsLoadingAssetBundles;
	}
	public void UnloadAssetBundles() {
		
	}
	public bool IsUnloadedAssetBundles() {
		return mIsUnloadingAssetBundles;
	}
	
	// Called when an assetbundle is done loading inside state.
	public virtual void AssetBundleDidLoad(string assetBundle) {}
	
	// Called when an assetbundle failed to load.
	public virtual void AssetBundleFailedToLoad(string assetBundle, string error) {}
	
	// called when the state should be beginning the loadingdings
	// will call OnLoadingState() until it either returns false, or has taken X seconds
	public virtual void OnLoadingBegin() {}
	
	// called until it returns false
	public virtual bool OnLoadingState() { return AssetManager.Instance.AreLoadsPending(); }
	
	// called once loading has completed, and its is safe to continue
	public virtual void OnLoadingEnd() {}
	
	// called when the state should start unloading assets it loaded
	// will call OnUnloadingState() until it either returns false, or has taken X seconds
	public virtual void OnUnloadingBegin() {}
	
	// called until it returns false
	public virtual bool OnUnloadingState() { return AudioManager.Instance.IsFadeActive(); }
	
	// called once loading has completed, and its is safe to continue
	public virtual void OnUnloadingEnd() {}

	// a state has been entered, do initial stuff here..
	public virtual void OnEnter() {}
	
	// a state has finished, do your deinit stuff here
	public virtual void OnExit() {}

	// run the actual game stuff for the state is done here
	// runs every frame in the main loop
	public virtual void OnUpdate() {}
	
	public virtual void OnPause(bool isPaused) {}
	
    public bool OnPost(SMEvent ev) {
        return false;
    }

    public bool OnPostedEvent(SMEvent ev) {
        return false;
    }

    public bool OnBroadcaseEvent(SMEvent ev) {
        return false;
    }
}

public class SMEventTemplate<T> : SMEvent where T : new() {
    protected static int mEventID = -1;
	
	public static int Event_ID() {
		return mEventID;
	}

    public static int RegisterEvent() {
        // mEventID is static per closed generic type, so each T gets its own ID; -1 means not yet
        // registered, and both RegisterEvent and CreateEvent register lazily on first use.
        if (mEventID == -1) {
            mEventID = StateMachine.RegisterEvent(typeof(T));
        }
        return mEventID;
    }

    public static T CreateEvent() {
        // new T() runs only between UnLock_New and Lock_New.
        UnLock_New();
        T ev = new T();
        Lock_New();
		
		if (mEventID == -1) {
			mEventID = StateMachine.RegisterEvent(typeof(T));
		}
		
        return ev;
    }

    public override int EventID() {
        return mEventID;
    }
}

public class SMEventGeneric : SMEventTemplate<SMEventGeneric> {
    /// <summary>
    /// Hides the inherited CreateEvent but shares its static ID field, since
    /// SMEventGeneric.mEventID is the field of SMEventTemplate&lt;SMEventGeneric&gt;.
    /// </summary>
    public static SMEventGeneric CreateEvent() {
        UnLock_New();
        SMEventGeneric ev = new SMEventGeneric();
        Lock_New();
		
		if (SMEventGeneric.mEventID == -1) {
			SMEventGeneric.mEventID = StateMachine.RegisterEvent(typeof(SMEventGeneric));
		}
		
        return ev;
    }
}

public class SMGameState : SMBaseState {
	SMLoadCache mLoadCache;
	
	// called when the state is registered with the state machine
	public override void OnRegister() {
		base.OnRegister();
		// The cache is built once at registration and reused on every entry into this state.
		mLoadCache = SMRegisterCacheGame.CreateInitCache();
	}
	
	public override void OnLoadingBegin() {
		mLoadCache.OnLoadCacheBegin();
		
		// Game loading starts the bar at half; OnLoadingEnd sets it to full.
		LoadingScreen.SetPercentLoaded(0.5f);
		GUIManager.Instance.LoadInGame();
	}
	
	
	// called until it returns false
	public override bool OnLoadingState() {
		
		// Until the in-game GUI requested in OnLoadingBegin exists, the cache is not advanced at
		// all.
		if (!GUIManager.Instance.inGameLoaded) {
			return true;
		}
		
		// UpdateCache returns true while work remains (SMInitState leaves the state only when it
		// returns false), so true here keeps this state loading; once it is false, the base check
		// waits on pending asset loads.
		bool done = mLoadCache.UpdateCache();

		// GameStarted is forced false on every loading frame and becomes true only in
		// LoadingScreenRemoved.
		Game.Instance.GameStarted = false;
		
		if (done) {
			return true;
		}
		
		return base.OnLoadingState();
	}
	
	// called once loading has completed, and its is safe to continue
	public override void OnLoadingEnd() {
		Game.Instance.GameStarted = false;

		LoadingScreen.SetPercentLoaded(1.0f);
		
		// Weapons are enabled only once loading has completed.
		Armory.Instance.WeaponEnabled(true);
		
		
		if (UIPreferences.IsShowDebugMenuBug == UIPreferences.DebugMenuBug.AlwaysShow) {
			BBDebugRegister.SetGameAsDebugBug();
		}
		
		mLoadCache.OnLoadCacheEnd();
	}
	
	// called when the loading screen calls LoadingScreen.ForceRemoveLoading()
	// signifies that the loading screen is closed
	public override void LoadingScreenRemoved() {
		Game.Instance.GameStarted = true;
	}
	
	// using transitions now, so they need to fade in/out, and simply remove/add them well they are hidden
	public override StateMachine.SMLoadAnimation EnterLoadingScreenWithAnimation() {
		return StateMachine.SMLoadAnimation.FADE_IN;
	}
	
	public override StateMachine.SMLoadAnimation ExitLoadingScreenWithAnimation() {
		return StateMachine.SMLoadAnimation.FADE_OUT;
	}
	
	public override void OnEnter() {
		AudioManager.Instance.FadeInMusic("ambient_1");
	}
	
	public override void OnExit() {
		// Cleared so Load_Interface sets it again the next time the game state loads.
		Game.Instance.gameInterfaceLoaded = false;
		
		AudioManager.Instance.FadeOutMusic();
		
		GUIManager.Instance.UnloadGame();
	}
	
	public override void OnUnloadingBegin() {
		base.OnUnloadingBegin();
		// Weapon sounds are stopped before the base unloading check waits for the music fade.
		Armory.Instance.DisableAllWeaponsSound();
	}
	
	public override void OnUnloadingEnd() {
		
		// Unloading leaves the bar at half, the same value game loading starts from.
		LoadingScreen.SetPercentLoaded(0.5f);
		
		Game.Instance.Shutdown();
		
		// Releases the music bundle requested by the game cache's Load_Music node.
		AssetManager.Instance.UnloadBundle("AudioBundleMusicGame");
	}
}

public class SMInitState : SMBaseState {
	const string NEXT_SCENE_NAME = "Game";
	
	private float loadingTextTimeStart;
	
	SMLoadCache mLoadCache;
	
	// called when the state is registered with the state machine
	public override void OnRegister() {
		base.OnRegister();
		// The cache is built once at registration; OnUpdate advances it.
		mLoadCache = SMRegisterCacheInit.CreateInitCache();
	}
	
	public override void OnLoadingBegin() {
		mLoadCache.OnLoadCacheBegin();
	}
	
	public override void OnLoadingEnd() {
		mLoadCache.OnLoadCacheEnd();
	}
	
	/// <summary>
	/// Always false, so the loading screen stays up until it is removed through ForceRemoveLoading.
	/// </summary>
	public override bool CanCloseLoadingScreen() { return false; }
	
	private void RegisterEvents() {
	}
	
	public override StateMachine.SMLoadAnimation EnterLoadingScreenWithAnimation() {
		return StateMachine.SMLoadAnimation.NONE;
	}
	
	public override StateMachine.SMLoadAnimation ExitLoadingScreenWithAnimation() {
		return StateMachine.SMLoadAnimation.NONE;
	}
	
	public override void OnEnter() {
		MTools.MTime.LoadCurrentTime();
		RegisterEvents();
	}
	
	public override void OnExit() {
	}
	
	public void FirstDownloadBegin() {
		MTools.MDialogs.OpenDialog("Connection Error", "Failed to connect to the server. The application must download assets before you can play. Please shutdown the App, check your connection, and try again.", "OK");
	}
	
	public override void OnUpdate() {
		// Progress is pushed to the loading screen before the cache is advanced each frame.
		LoadingScreen.SetPercentLoaded(mLoadCache.Progress());

		// False means no cache node is left, so the state switches once; GameWasInited is set
		// after the switch is requested.
		if (!mLoadCache.UpdateCache()) {
			if (UIPreferences.IsMenuEnabled) {
				Debug.Log("OnEnter... About to go into Menu State");
				StateMachine.MainInstance().SwitchState("MENU");
			} else {
				Debug.Log("OnEnter... About to go into Game State");
				StateMachine.MainInstance().SwitchState("GAME");
			}
			StateMachine.GameWasInited = true;
		}
	}
}
