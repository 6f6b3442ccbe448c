/*
 * Runs the game's 2D interface as a singleton that persists across scenes. It tracks one menu
 * state and one overlay, and assigning either one runs the exit handler of the old value and then
 * the enter handler of the new one. Screens and overlays are GameObjects that register through
 * SetGUIObject and RegisterContainer, while the menu and in-game containers come from asset
 * bundles that AssetManager loads and hands back through OnGUIObjectLoaded. Each frame, Update
 * runs the hook for the current state and overlay and sends the Escape key to HandleBackButton. A
 * coroutine rescales the interface to the screen until play starts, and button handlers below
 * start levels, open the store, run a Facebook invite flow and a confirmation dialog, and forward
 * HUD queries to InGameHUD.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public partial class GUIManager : MonoBehaviour {
    /// <summary>
    /// Full screens. One value is current at a time, held in _menuState and changed only through
    /// the menuState setter.
    /// </summary>
    public enum MenuStates {
        None,
        ChapterSelect,
        LevelSelect,
        InGame,
        Credits,
        Store
    }

    /// <summary>
    /// Overlays drawn on top of the current menu state, where None means no overlay. The store
    /// variants have no case in SwitchOverlay or Update, so they have no behavior here.
    /// </summary>
    public enum OverlayStates {
        None,
        Loading,
        Options,
        StoreUpgrade,
        StoreBuy,
        StoreNeedMoney,
        StoreNeedRoom,
        Pause,
        GameOverSuccess,
        GameOverFailure,
        GameOverVaccine,
        GameOverSurvival,
		GetTeeth,	// For buying cracked teeth
    }

    /// <summary>
    /// Keys for SetGUIObject, which stores the registered GameObject for each key, and for
    /// LoadGUIObject, which maps a key to the bundle that holds it.
    /// </summary>
    public enum GUIObjects {
        ChapterSelect,
        LevelSelect,
        InGame,
        Credits,
        Store,
        Loading,
        Options,
        StoreUpgrade,
        StoreBuy,
        StoreNeedMoney,
        StoreNeedRoom,
        Pause,
        GameOverSuccess,
        GameOverFailure,
        IntroText,
        GameOverVaccine,
        AlertText,
        GameOverSurvival,
		GetTeeth,	// For buying cracked teeth
    }

    /// <summary>
    /// Yes/no callback, used both for the confirmation window and for the revive choice.
    /// </summary>
    public delegate void ConfirmationDelegate(bool confirmed);

    /// <summary>
    /// When true, ActivateBomb ignores presses instead of forwarding them to the force gauge.
    /// </summary>
    public bool disableGaugeButton = false;

    /// <summary>
    /// Names passed to AssetManager.LoadAsset. inGameBundleObj caches the loaded prefab so that
    /// later LoadInGame calls can instantiate it directly.
    /// </summary>
    public static string inGameBundleName = "GUIInGame";
    public static string inGameAssetName = "InGameContainer";
    GameObject inGameBundleObj;

    /// <summary>
    /// Menu counterparts of the in-game names. menuBundleObj is set by MenuLoaded.
    /// </summary>
    public static string menuBundleName = "GUIMenu";
    public static string menuAssetName = "MenuContainer";
    GameObject menuBundleObj;

    public GameObject blackBars;
    private MenuStates _menuState; // use this.menuState
    /// <summary>
    /// Set by the menuState setter to the state being left, which lets CloseCredits return to it.
    /// </summary>
    public MenuStates lastMenuState { get; private set; }

    private OverlayStates _activeOverlay; // use this.activeOverlay
    /// <summary>
    /// Overlay left at the latest change. OpenStore checks it for GameOverSuccess to decide which
    /// level to resume after the store.
    /// </summary>
    public OverlayStates lastOverlay { get; private set; }

    GameObject inGameContainer;
    GameObject menuContainer;

    GameObject chapterSelectScreen;
    GameObject levelSelectScreen;
    GameObject inGameScreen;
    InGameHUD _inGameHUD;    // to be accessed through inGameHUD
    GameObject creditsScreen;
    GameObject storeScreen;
    GameObject introText;
    GameObject alertText;

    public GameObject loadingOverlay;
    GameObject pauseOverlay;
    GameObject optionsOverlay;
    GameObject gameOverFailureOverlay;
    GameObject gameOverSuccessOverlay;
    GameObject gameOverVaccineOverlay;
    GameObject gameOverSurvivalOverlay;
	GameObject getTeethOverlay;
    public ConfirmationWindow confirmationWindow;

    public ProgressBar loadingBar;

    public bool isQuitting;

    // Singleton
    static GUIManager s_Instance = null;
    /// <summary>
    /// True once an instance has been stored, either by Awake or by the Instance getter. It never
    /// creates one.
    /// </summary>
    public static bool instanceLoaded
    {
    	get { return (s_Instance != null); }
    }
	/// <summary>
	/// Resolves the singleton lazily: first any GUIManager in the scene, then one instantiated from
	/// the Resources prefab named UI Camera, logging an error if both fail. Awake also assigns the
	/// field unconditionally, so the instance that wakes last replaces any earlier one.
	/// </summary>
	public static GUIManager Instance {
		get {
        	if (!s_Instance) {
            	s_Instance = FindObjectOfType(typeof(GUIManager)) as GUIManager;
	            if (!s_Instance) {
	            	GameObject go = Instantiate(Resources.Load("UI Camera")) as GameObject;
	                s_Instance = go.GetComponent<GUIManager>();
	            }

	            if (!s_Instance) {
	                Debug.LogError("Failed to load UI Camera.");
	            }
        	}

        	return s_Instance;
    	}
	}

	/// <summary>
	/// Resolution last applied by SetScreenScale. It starts at zero, so the first CheckResolution
	/// pass always rescales.
	/// </summary>
	private Vector2 currentResolution = Vector2.zero;
	/// <summary>
	/// Raw screen size read at class initialization. SetScreenScale replaces it with the longer
	/// side as width and the shorter side as height.
	/// </summary>
	private static float ScreenWidth = Screen.width;
	private static float ScreenHeight = Screen.height;

    /// <summary>
    /// An equal value is ignored. Otherwise the old state's exit handler runs, lastMenuState
    /// records the old state, and the new state's enter handler runs, in that order.
    /// </summary>
    public MenuStates menuState {
        get {
			return this._menuState;
        }
        set {
			if (this._menuState == value) {
				return;
			}
			SwitchMenuState(this._menuState, false);
			this.lastMenuState = this._menuState;
            this._menuState = value;
			SwitchMenuState(this._menuState, true);
        }
    }

    /// <summary>
    /// Uses the same exit, record, enter order as menuState. SwitchOverlay reads activeOverlay
    /// rather than its argument, so the exit call must come before the field changes and the enter
    /// call after it, or the wrong handler runs.
    /// </summary>
    public OverlayStates activeOverlay
    {
        get
        {
            return this._activeOverlay;
        }
        set
        {
			if (this._activeOverlay == value) {
				return;
			}
			SwitchOverlay(this.activeOverlay, false);
			this.lastOverlay = this._activeOverlay;
            this._activeOverlay = value;
			SwitchOverlay(this._activeOverlay, true);
        }
    }

    /// <summary>
    /// Caches the InGameHUD from inGameScreen on first use and returns null while no in-game screen
    /// is registered. SetGUIObject clears the cache when that screen is unregistered.
    /// </summary>
    InGameHUD inGameHUD {
        get {
            if (!inGameScreen) {
                return null;
            }

            if (!_inGameHUD) {
                _inGameHUD = inGameScreen.GetComponent<InGameHUD>();
            }
            return _inGameHUD;
        }
    }

    /// <summary>
    /// menuLoading and inGameLoading are set while an AssetManager request is pending. MenuLoaded
    /// and InGameLoaded clear them and set the matching Loaded flag, and the Unload methods clear
    /// that Loaded flag again.
    /// </summary>
    public bool menuLoaded { get; private set; }
    public bool inGameLoaded { get; private set; }
    public bool inGameLoading { get; private set; }
    public bool menuLoading { get; private set; }

    Camera uiCamera;
    public Camera UICamera {
        get {
            return this.uiCamera;
        }
    }

	/// <summary>
	/// Chapter and level to resume when the store closes, where -1 in either field means return to
	/// chapter select instead. OpenStore writes them and CloseStore consumes and resets them.
	/// </summary>
	private int gameToStoreChapter = -1;
	private int gameToStoreLevel = -1;
    public int selectedChapter {get; private set;}
    public bool hasLoadedMenu {get; set;}	// Used for splash sequence
    public int finishedChapter{get; set;}	// Used for meta game, indicates which chapter was finished. On quick plat, we need = 0
													// to trigger a different presentation at the end of the game.

	public static float screenScaleFactor { get; private set; }
	/// <summary>
	/// Uniform scale built from screenScaleFactor with z fixed at 1. It is applied to the black
	/// bars, both containers and every GUI root instantiated here.
	/// </summary>
	public static Vector3 screenScale { get; private set; }

	/// <summary>
	/// Visible UI size in scaled units: the landscape-normalized screen size times
	/// screenScaleFactor.
	/// </summary>
	public static float screenHeight {get{return ScreenHeight*screenScaleFactor;}}
	public static float screenWidth{get{return ScreenWidth*screenScaleFactor;}}

	/// <summary>
	/// Top-left corner of the scaled area, pushed down by half the gap between the raw
	/// Screen.height and the scaled height so the area is vertically centered. Example: a 1024 x
	/// 768 landscape screen scales the height to about 682.7, giving a y of about 42.7.
	/// </summary>
	public static Vector2 screenUpperLeft{
		get{
			return new Vector2(0, 0 + (Screen.height - GUIManager.screenHeight) * 0.5f);
		}
	}
	/// <summary>
	/// Bottom-right corner of the same centered area: the scaled width, and the scaled height plus
	/// the same half-gap offset.
	/// </summary>
	public static Vector2 screenLowerRight{
		get{
			return new Vector2(GUIManager.screenWidth, GUIManager.screenHeight + (Screen.height - GUIManager.screenHeight) * 0.5f);
		}
	}

    /// <summary>
    /// Claims the singleton and survives scene loads. menuLoaded starts true so that UnloadMenu can
    /// run before any bundle has loaded. CloseConfirmationWindow(false) hides the window while no
    /// callback is stored yet, so confirmationWindow must already be assigned on the prefab.
    /// </summary>
    void Awake()
    {
        s_Instance = this;
        DontDestroyOnLoad(gameObject);

        menuLoaded = true;
        lastOverlay = OverlayStates.None;
        uiCamera = Common.GUICamera();
        if(loadingOverlay){
        	loadingOverlay.SetActiveRecursively(false);
        }
        // Rescaling keeps polling until play starts; see CheckResolution.
        StartCoroutine(CheckResolution());
        CloseConfirmationWindow(false);
        finishedChapter = -1;

        // Calls a static init method on the Android activity class through the Java bridge; the
        // using block disposes the class reference afterwards.
        using(AndroidJavaClass jc = new AndroidJavaClass("com.lorrazo.altario.zombietoss.mm.ZombieTossActivity"))
        {
            jc.CallStatic("init");
        }
    }

    // Use this for initialization
    void Start()
    {
        // The initial state is chosen only after AssetManager exists; see WaitForAssetManager.
        StartCoroutine(WaitForAssetManager());
    }

    /// <summary>
    /// Subscriptions follow the component's enabled state, so selection events reach these handlers
    /// only while the component is enabled.
    /// </summary>
    void OnEnable() {
        GUIEventManager.LevelSelected += LevelSelected;
        GUIEventManager.ChapterSelected += ChapterSelected;
        GUIEventManager.MultiplayerSelected += MultiplayerSelected;
    }

    void OnDisable() {
        GUIEventManager.LevelSelected -= LevelSelected;
        GUIEventManager.ChapterSelected -= ChapterSelected;
        GUIEventManager.MultiplayerSelected -= MultiplayerSelected;
    }

	/// <summary>
	/// Every 0.15 seconds, rescales when the resolution differs from the last one applied. The loop
	/// ends the first time the menu state is InGame, and it is started only from Awake.
	/// </summary>
	private IEnumerator CheckResolution() {
		while (this._menuState != MenuStates.InGame) {
			if (this.currentResolution != new Vector2(Screen.width, Screen.height)) {
				SetScreenScale();
			}
			yield return new WaitForSeconds (0.150f);
		}
		yield break;
	}

	/// <summary>
	/// Normalizes the screen to landscape, then compares it with a 960 x 640 reference. If the
	/// height ratio is at least the width ratio (an aspect of 3:2 or less), the factor is width /
	/// (1.5 x height); otherwise it stays 1. Example: 1024 x 768 gives ratios of 1.2 and about
	/// 1.067, so the factor is 1024 / 1152, about 0.889. A 1136 x 640 screen gives 1.0 and about
	/// 1.18, so the factor is 1.
	/// </summary>
	private void SetScreenScale() {
		Debug.Log (Camera.allCameras[0].rect);
    	float newWidth = Screen.width;
		float newHeight = Screen.height;
		this.currentResolution = new Vector2 (newWidth, newHeight);
		GUIManager.screenScaleFactor = 1f;
		// Make sure height & width are lowest dimension to make resolution independent
		if (newWidth < newHeight) {
            newWidth = Screen.height;
            newHeight = Screen.width;
        }
        // Stored normalized, so screenWidth and screenHeight stay landscape whatever the
        // orientation.
        GUIManager.ScreenWidth = newWidth;
		GUIManager.ScreenHeight = newHeight;
		float currentHeightRatio = (newHeight / 640f);
		float currentWidthRatio = (newWidth / 960f);	// 640 x 960 is minimum required screen dimensions to contain atlas src image.
		// Check to see if we're taller or wider than our minimum required screen size
		if (currentHeightRatio >= currentWidthRatio) {
            GUIManager.screenScaleFactor = newWidth / (newHeight / 0.6666667f);
		} 
		GUIManager.screenScale = new Vector3 (GUIManager.screenScaleFactor, GUIManager.screenScaleFactor, 1f);
		Debug.Log("Current Resolution: " + currentResolution + " Screen Scale: " + screenScale + ", Screen Width & Height (" 
			+ GUIManager.screenWidth + ", " + GUIManager.screenHeight + ") corners " + GUIManager.screenUpperLeft 
			+ " & " + GUIManager.screenLowerRight + " Width ChecK: " + currentWidthRatio + " Height Check: " + currentHeightRatio
            + " Orientation: " + Screen.orientation);
			// Pushes the new scale to the black bars and to whichever containers exist. Roots
			// instantiated later get the scale through ScaleObjectToScreen instead.
			blackBars.transform.localScale = GUIManager.screenScale;			

			if (inGameContainer) {
				inGameContainer.transform.localScale = GUIManager.screenScale;
			}
		
			if (menuContainer) {
				menuContainer.transform.localScale = GUIManager.screenScale;
			}
	}

	/// <summary>
	/// Multiplies the transform's local scale component by component by screenScale and returns the
	/// same transform. Calling it twice on one object applies the scale twice.
	/// </summary>
	public static Transform ScaleObjectToScreen(Transform t)
	{
		Vector3 tempScale = t.localScale;
		tempScale.x *= screenScale.x;
		tempScale.y *= screenScale.y;
		tempScale.z *= screenScale.z;
		t.localScale = tempScale;
		return t;
	}

    // Update is called once per frame
    void Update()
    {
        // While the loading screen is up, nothing below runs, including the back button check.
        if (LoadingScreen.IsLoadingScreenUp()) {
            return;
        }

        // Per-state hooks. The screen hooks re-activate their screen each frame if something has
        // deactivated it.
        switch (menuState) {
            case MenuStates.ChapterSelect:
                ChapterSelectUpdate();
                break;
            case MenuStates.Credits:
                CreditsUpdate();
                break;
            case MenuStates.InGame:
                InGameUpdate();
                break;
            case MenuStates.LevelSelect:
                LevelSelectUpdate();
                break;
            case MenuStates.Store:
                StoreUpdate();
                break;
        }

        // Per-overlay hooks, most of which are empty.
        switch (activeOverlay) {
            case OverlayStates.Loading:
                LoadingUpdate();
                break;
            case OverlayStates.Pause:
                OverlayPauseUpdate();
                break;
            case OverlayStates.Options:
                OverlayOptionsUpdate();
                break;
            case OverlayStates.GameOverFailure:
                OverlayGameOverFailureUpdate();
                break;
            case OverlayStates.GameOverSuccess:
                OverlayGameOverSuccessUpdate();
                break;
            case OverlayStates.GameOverVaccine:
                OverlayGameOverVaccineUpdate();
                break;
            case OverlayStates.GameOverSurvival:
                OverlayGameOverSurvivalUpdate();
                break;
            case OverlayStates.GetTeeth:
                OverlayGetTeethUpdate();
                break;
        }
        
		// In Unity, the Android back key also arrives as Escape.
		if(Input.GetKeyDown(KeyCode.Escape)){
			HandleBackButton();
		}
    }

    /// <summary>
    /// Runs enter or exit for one menu state; None has no handler.
    /// </summary>
    private void SwitchMenuState(MenuStates state, bool enter)
    {
        switch (state) {
            case MenuStates.ChapterSelect:
                ChapterSelectSwitch(enter);
                break;
            case MenuStates.Credits:
                CreditsSwitch(enter);
                break;
            case MenuStates.InGame:
                InGameSwitch(enter);
                break;
            case MenuStates.LevelSelect:
                LevelSelectSwitch(enter);
                break;
            case MenuStates.Store:
                StoreSwitch(enter);
                break;
        }
    }

    /// <summary>
    /// Registers a container root by type so that SetScreenScale can rescale it and the Unload
    /// methods can destroy it. Other container types are ignored.
    /// </summary>
    public void RegisterContainer(GUIContainer.ContainerTypes containerTypes, GameObject go)
    {
        switch (containerTypes) {
            case GUIContainer.ContainerTypes.InGame:
                inGameContainer = go;
                break;
            case GUIContainer.ContainerTypes.Menu:
                menuContainer = go;
                break;
        }
    }

    /// <summary>
    /// Stores the reference for one GUI key, or clears it when go is null. StoreUpgrade, StoreBuy,
    /// StoreNeedMoney and StoreNeedRoom have no case, so they fall to the default, which only logs
    /// when an object is given. Clearing InGame also drops the cached HUD.
    /// </summary>
    public void SetGUIObject(GUIObjects objectType, GameObject go)
    {
        switch (objectType) {
            case GUIObjects.ChapterSelect:
                chapterSelectScreen = go;
                break;
            case GUIObjects.Credits:
                creditsScreen = go;
                break;
            case GUIObjects.GameOverFailure:
                gameOverFailureOverlay = go;
                break;
            case GUIObjects.GameOverSuccess:
                gameOverSuccessOverlay = go;
                break;
            case GUIObjects.GameOverVaccine:
                gameOverVaccineOverlay = go;
                break;
            case GUIObjects.GameOverSurvival:
                gameOverSurvivalOverlay = go;
                break;
            case GUIObjects.InGame:
                inGameScreen = go;
                if (!go) {
                    _inGameHUD = null;
                }
                break;
            case GUIObjects.IntroText:
                introText = go;
                break;
            case GUIObjects.AlertText:
                alertText = go;
                break;
            case GUIObjects.LevelSelect:
                levelSelectScreen = go;
                break;
            case GUIObjects.Loading:
                loadingOverlay = go;
                break;
            case GUIObjects.Options:
                optionsOverlay = go;
                break;
            case GUIObjects.Pause:
                pauseOverlay = go;
                break;
            case GUIObjects.Store:
                storeScreen = go;
                break;
            case GUIObjects.GetTeeth:
                getTeethOverlay = go;
                break;
            default:
                if (go) {
                    Debug.Log ("Unknown GUI Object: " + go.name, this.gameObject);
                }
                break;
        }
    }

    /// <summary>
    /// Maps a key to its bundle. Pause, the success, failure and survival game-over overlays, and
    /// the in-game screen load the in-game bundle. Every other key, GameOverVaccine included, loads
    /// the menu bundle.
    /// </summary>
    void LoadGUIObject(GUIObjects objectToLoad)
    {
        switch (objectToLoad) {
            case GUIObjects.Pause:
            case GUIObjects.GameOverSuccess:
            case GUIObjects.GameOverFailure:
            case GUIObjects.GameOverSurvival:
            case GUIObjects.InGame:
                LoadInGame();
                break;
            default:
                LoadMenu();
                break;
        }
    }

    /// <summary>
    /// If the prefab is already cached and a container exists, it does nothing. If the prefab is
    /// cached but no container exists, it instantiates and scales a new copy and re-runs
    /// InGameLoaded when that copy is an in-game container. If the prefab is not cached, it starts
    /// one asynchronous load, and inGameLoading blocks repeat requests until OnGUIObjectLoaded
    /// answers.
    /// </summary>
    public void LoadInGame()
    {
        if (inGameBundleObj) {
            if (inGameContainer) {
                return;
            }
            GameObject tempObj = Instantiate(inGameBundleObj) as GameObject;
			ScaleObjectToScreen(tempObj.transform);

            GUIContainer guiContainer = tempObj.GetComponent<GUIContainer>();
            if (guiContainer) {
                if (guiContainer.containerType == GUIContainer.ContainerTypes.InGame) {
                    InGameLoaded(inGameBundleObj);
                }
            }
        } else if (!inGameLoading) {
            Debug.Log ("Loading InGame UI", this.gameObject);
            AssetManager.Instance.LoadAsset(inGameBundleName, inGameAssetName, OnGUIObjectLoaded);
            inGameLoading = true;
        }
    }

    /// <summary>
    /// Destroys the live container immediately and unloads the bundle. The whole method is skipped
    /// when inGameLoaded is already false, and the bundle unload is skipped when
    /// AssetManager.Instance is null.
    /// </summary>
    public void UnloadGame()
    {
        if (!inGameLoaded) {
            return;
        }

        // Unload temporary container
        Debug.Log("Unloading InGame UI", this.gameObject);
        if (inGameContainer) {
            DestroyImmediate(inGameContainer);
        }
        inGameContainer = null;

        // Unload bundle
        if (AssetManager.Instance != null)
        {
            AssetManager.Instance.UnloadBundle(inGameBundleName);
        }
        inGameLoaded = false;
    }

    /// <summary>
    /// Menu counterpart of LoadInGame, with the same rules for the cached prefab and the pending
    /// load.
    /// </summary>
    public void LoadMenu()
    {
        if (menuBundleObj) {
            if (menuContainer) {
                return;
            }
            GameObject tempObj = Instantiate(menuBundleObj) as GameObject;
			ScaleObjectToScreen(tempObj.transform);
            GUIContainer guiContainer = tempObj.GetComponent<GUIContainer>();
            if (guiContainer && guiContainer.containerType == GUIContainer.ContainerTypes.Menu) {
                MenuLoaded(menuBundleObj);
            }
        } else if (!menuLoading) {
            Debug.Log("Loading Menu UI", this.gameObject);
            AssetManager.Instance.LoadAsset(menuBundleName, menuAssetName, OnGUIObjectLoaded);
            menuLoading = true;
        }
    }

    /// <summary>
    /// Menu counterpart of UnloadGame, guarded by menuLoaded.
    /// </summary>
    public void UnloadMenu()
    {
        if (!menuLoaded) {
            return;
        }

        // Unload temporary container
        Debug.Log("Unloading Menu UI", this.gameObject);
        if (menuContainer) {
            DestroyImmediate(menuContainer);
        }
        menuContainer = null;

        // Unload bundle
        if (AssetManager.Instance != null) {
	        AssetManager.Instance.UnloadBundle(menuBundleName);
        }
        menuLoaded = false;
    }

    /// <summary>
    /// Shared AssetManager callback for both bundles. A result that is not a GameObject only logs a
    /// warning. Otherwise it clears any overlay, instantiates and scales the prefab, and passes the
    /// prefab, not the instance, to MenuLoaded or InGameLoaded according to the container type, so
    /// that later Load calls can clone it.
    /// </summary>
    public static void OnGUIObjectLoaded(Object obj)
    {
        GameObject gameObj = obj as GameObject;

        if (gameObj == null) {
            Debug.LogWarning("GUI Bundle failed to load GUI asset.");
            return;
        } else {
            Debug.Log("Loaded: " + obj.name);
        }

        // Reset the active overlay state in case we're in the loading screen overlay state
        GUIManager.Instance.activeOverlay = OverlayStates.None;

        // Instantiate the GameObject
        GameObject guiObject = Instantiate(gameObj) as GameObject;
		ScaleObjectToScreen(guiObject.transform);

        GUIContainer container = guiObject.GetComponent<GUIContainer>();
        if (container) {
            if (container.containerType == GUIContainer.ContainerTypes.Menu) {
                GUIManager.Instance.MenuLoaded(gameObj);
            } else if (container.containerType == GUIContainer.ContainerTypes.InGame) {
                GUIManager.Instance.InGameLoaded(gameObj);
            }
        }
    }

    /// <summary>
    /// When a real overlay enters, buttons on the in-game, chapter-select and level-select screens
    /// are disabled so only the overlay takes input, and they are re-enabled when it exits.
    /// Entering or leaving None skips this step.
    /// </summary>
    private void SwitchOverlay(OverlayStates overlay, bool enter)
    {
        if (overlay != OverlayStates.None) {
            SetButtonsActive(inGameScreen, !enter);
            SetButtonsActive(chapterSelectScreen, !enter);
            SetButtonsActive(levelSelectScreen, !enter);
        }

        switch (activeOverlay) {
            case OverlayStates.Loading:
                LoadingSwitch(enter);
                break;
            case OverlayStates.Pause:
                OverlayPauseSwitch(enter);
                break;
            case OverlayStates.Options:
                OverlayOptionsSwitch(enter);
                break;
            case OverlayStates.GameOverFailure:
                OverlayGameOverFailureSwitch(enter);
                break;
            case OverlayStates.GameOverSuccess:
                OverlayGameOverSuccessSwitch(enter);
                break;
            case OverlayStates.GameOverVaccine:
                OverlayGameOverVaccineSwitch(enter);
                break;
            case OverlayStates.GameOverSurvival:
                OverlayGameOverSurvivalSwitch(enter);
                break;
            case OverlayStates.GetTeeth:
                OverlayGetTeethSwitch(enter);
                break;
        }
    }

    /// <summary>
    /// Enables or disables every tk2dButton under go, inactive children included. A missing or
    /// inactive go is left alone.
    /// </summary>
    void SetButtonsActive(GameObject go, bool buttonsActive)
    {
        if (!go || !go.active) {
            return;
        }

        tk2dButton[] buttons = go.GetComponentsInChildren<tk2dButton>(true);
        foreach (tk2dButton button in buttons) {
            button.enabled = buttonsActive;
        }
    }

    private void ChapterSelectSwitch(bool enter)
    {
            if (chapterSelectScreen) {
                chapterSelectScreen.SetActiveRecursively(enter);
            }
    }

    /// <summary>
    /// Runs each frame in ChapterSelect and re-activates the screen if it was turned off.
    /// </summary>
    void ChapterSelectUpdate()
    {
        if (!chapterSelectScreen) {
            return;
        }

        if (!chapterSelectScreen.active) {
            chapterSelectScreen.SetActiveRecursively(true);
        }
    }

    /// <summary>
    /// Returns the chapter title object at index from ChapterSelectScreen, or null before the
    /// screen registers.
    /// </summary>
    public ChapterMenuTitleObj GetFirstChapterMenuObj(int index)
    {
        if (!chapterSelectScreen) {
            return null;
        }

        return chapterSelectScreen.GetComponent<ChapterSelectScreen>().GetChapterMenuTitleObj(index);
    }

    private void CreditsSwitch(bool enter)
    {
            creditsScreen.SetActiveRecursively(enter);
    }

    void CreditsUpdate()
    {
    }

    /// <summary>
    /// On exit, the combo gauge is reset through the cached _inGameHUD, so the reset happens only
    /// if the HUD was fetched at least once while the screen was registered.
    /// </summary>
    private void InGameSwitch(bool enter)
    {
        if (inGameScreen) {
            inGameScreen.SetActiveRecursively(enter);
        }
        if (!enter) { // on exit...
            if (_inGameHUD != null && _inGameHUD.comboGauge != null) {
                _inGameHUD.comboGauge.Reset();
            }
        }
    }

    /// <summary>
    /// Background transition wrappers; each one is a no-op when no HUD is available.
    /// </summary>
    public void StartAlphaBackgroundTrans(Color startColor, Color endColor, float timeLength, bool endOnDone) {
        if (inGameHUD != null) {
            inGameHUD.StartAlphaBackgroundTrans(startColor, endColor, timeLength, endOnDone);
        }
    }
    public void StartAlphaBackgroundTrans(Color startColor, Color endColor, float timeLength, bool endOnDone, Vector3 pos) {
        if (inGameHUD != null) {
            inGameHUD.StartAlphaBackgroundTrans(startColor, endColor, timeLength, endOnDone, pos);
        }
    }
    public void EndAlphaBackgroundTrans() {
        if (inGameHUD != null) {
            inGameHUD.EndAlphaBackgroundTrans();
        }
    }

    void InGameUpdate()
    {
        if (!inGameScreen) {
            return;
        }

        if (!inGameScreen.active) {
            inGameScreen.SetActiveRecursively(true);
        }
    }

    /// <summary>
    /// Shows or hides the level select screen and, on enter, re-initializes its LevelSelect
    /// component with that component's own levelSelectObject. A missing screen only logs.
    /// </summary>
    private void LevelSelectSwitch(bool enter)
    {
        if (!levelSelectScreen) {
            Debug.Log("Failed to enter/exit LevelSelect (" + enter + ")");
            return;
        }

        if (levelSelectScreen) {
            levelSelectScreen.SetActiveRecursively(enter);
        }

        if (enter) {
            LevelSelect lsComponent = levelSelectScreen.GetComponent<LevelSelect>();
            lsComponent.Init(lsComponent.levelSelectObject);
        }
    }

    void LevelSelectUpdate()
    {
        if (!levelSelectScreen) {
            return;
        }

        if (!levelSelectScreen.active) {
            levelSelectScreen.SetActiveRecursively(true);
        }
    }

    /// <summary>
    /// Returns the tile at index from the LevelSelect component, or null before the screen
    /// registers.
    /// </summary>
    public LevelSelectTile GetLevelSelectTile(int index)
    {
        if (!levelSelectScreen) {
            return null;
        }

        return levelSelectScreen.GetComponent<LevelSelect>().GetTile(index);
    }
	
	#region Get Teeth
   private void OverlayGetTeethSwitch(bool enter)
    {
        if (getTeethOverlay) {
            getTeethOverlay.SetActiveRecursively(enter);
        }
    }

    void OverlayGetTeethUpdate()
    {
        if (!getTeethOverlay) {
            return;
        }
    }
	
	#endregion

    /// <summary>
    /// Exit does not change visibility here. On enter, loadingOverlay must be assigned.
    /// </summary>
    private void LoadingSwitch (bool enter)
    {
    	print ("LoadingSwitch: " + enter);
        if (enter) {
            loadingOverlay.SetActiveRecursively(enter);
        }
    }

    /// <summary>
    /// Each frame while Loading is active, feeds AssetManager's percentage into loadingBar. Once
    /// AssetManager reports finished, it clears the overlay, which runs LoadingSwitch(false).
    /// </summary>
    private void LoadingUpdate()
    {
        float progress = AssetManager.Instance.GetPercentLoaded();
        print ("progress: " + progress);
        loadingBar.SetBar(progress);

        if (AssetManager.Instance.FinishedLoading()) {
            print ("Finished loading");
			activeOverlay = OverlayStates.None;
		}
    }

    private void StoreSwitch (bool enter)
    {
            if (storeScreen) {
                storeScreen.SetActiveRecursively(enter);
            }
    }

    void StoreUpdate()
    {
        if (!storeScreen) {
            return;
        }

        if (!storeScreen.active) {
            storeScreen.SetActiveRecursively(true);
        }
    }

    /// <summary>
    /// Each game-over switch shows or hides its overlay object, which must be registered before the
    /// overlay is set.
    /// </summary>
    private void OverlayGameOverFailureSwitch(bool enter)
    {
        gameOverFailureOverlay.SetActiveRecursively(enter);
    }

    void OverlayGameOverFailureUpdate()
    {
        // NOTE: Should not be here, logic should be in mono behaviour.
        // They should just be triggered by the GUIEventManager.
    }

    private void OverlayGameOverSuccessSwitch(bool enter)
    {
        gameOverSuccessOverlay.SetActiveRecursively(enter);
    }

    void OverlayGameOverSuccessUpdate()
    {
        // NOTE: Should not be here, logic should be in mono behaviour.
        // They should just be triggered by the GUIEventManager.
    }

    /// <summary>
    /// Forwards to the GameOverSuccess component and does nothing when that overlay is not
    /// registered.
    /// </summary>
    public void PauseGameOverSuccessScoreCountAudio(bool pause)
    {
        if (gameOverSuccessOverlay == null) {
            return;
        }
        gameOverSuccessOverlay.GetComponent<GameOverSuccess>().PauseScoreCountAudio(pause);
    }
    
    private void OverlayGameOverSurvivalSwitch(bool enter)
    {
        gameOverSurvivalOverlay.SetActiveRecursively(enter);
    }

    void OverlayGameOverSurvivalUpdate()
    {
        // NOTE: Should not be here, logic should be in mono behaviour.
        // They should just be triggered by the GUIEventManager.
    }

    private void OverlayGameOverVaccineSwitch(bool enter)
    {
        gameOverVaccineOverlay.SetActiveRecursively(enter);
    }

    void OverlayGameOverVaccineUpdate()
    {
        // NOTE: Should not be here, logic should be in mono behaviour.
        // They should just be triggered by the GUIEventManager.
    }

    /// <summary>
    /// Entering pauses the game. Leaving does not unpause it; Resume does that.
    /// </summary>
    private void OverlayPauseSwitch(bool enter)
    {
        // Enable/disable overlay's visibility
        pauseOverlay.SetActiveRecursively(enter);

        // Pause the game
        if (enter) {
            Game.Instance.PauseTheGame();
        }
    }

    void OverlayPauseUpdate()
    {
        // NOTE: Should not be here, logic should be in mono behaviour.
        // They should just be triggered by the GUIEventManager.
    }

    private void OverlayOptionsSwitch(bool enter)
    {
        optionsOverlay.SetActiveRecursively(enter);
    }

    void OverlayOptionsUpdate()
    {
        // NOTE: Should not be here, logic should be in mono behaviour.
        // They should just be triggered by the GUIEventManager.
    }

    private void DrawMenuMoney(bool enable)
    {
	}

    private void OpenOptions()
    {
        activeOverlay = OverlayStates.Options;
    }

    /// <summary>
    /// Clears any overlay before switching. CloseCredits later returns to the state recorded in
    /// lastMenuState.
    /// </summary>
    private void OpenCredits()
    {
        activeOverlay = OverlayStates.None;
        menuState = MenuStates.Credits;
    }

    private void CloseCredits()
    {
        menuState = lastMenuState;
    }

	/// <summary>
	/// Returns to the level recorded by OpenStore only when both values are set and the chapter's
	/// unlock animation has played, then resets them. Example: after a successful level 2 of
	/// chapter 1 that has a next level, closing plays chapter 1, level 3. In every other case
	/// chapter select opens and the stored values stay as they are.
	/// </summary>
	public void CloseStore()
	{
		// Go back to game instead of menu if we entered the store after finishing level
		if(gameToStoreChapter >= 0 && gameToStoreLevel >= 0 && ChapterManager.Instance.HasPlayedUnlockAnimation(gameToStoreChapter))
		{
			PlayLevel(gameToStoreChapter, gameToStoreLevel);
			gameToStoreLevel = -1;
			gameToStoreChapter = -1;
		}
		else
		{
			menuState = MenuStates.ChapterSelect;
		}
	}

    private void CloseOptions()
    {
        activeOverlay = OverlayStates.None;
    }

    private void OpenPause()
    {
        if (CanOpenPause()) {
            activeOverlay = OverlayStates.Pause;
        }
    }

    /// <summary>
    /// Static flags for the invite flow: whether publish permission was obtained, and whether a
    /// login or a reauthorization is in progress. They are shared by all instances.
    /// </summary>
    private static bool hasDonePublishPermissionsFB = false;
    private static bool isLoggingIntoFB = false;
    private static bool isReauthorizingFB = false;
    /// <summary>
    /// Shows the Facebook app request dialog with a message naming the store address for the
    /// current store type. It returns early unless publish permission is held and no login or
    /// reauthorization is pending.
    /// </summary>
    private void FBSendFriendAppRequests() {
        if (!hasDonePublishPermissionsFB || isReauthorizingFB || isLoggingIntoFB) {
            return;
        }

        Dictionary<string, string> reqParams = new Dictionary<string, string>();
        reqParams.Add("message", "Download at " + (PurchaseManager.storeType == StoreType.Amazon ? AddressKeeper.AmazonReviewHtml : AddressKeeper.GoogleStoreHtml));
        SocialNetworkFacebook.Instance.ShowDialog("apprequests", reqParams);
    }

    /// <summary>
    /// Login success: detaches both one-shot login handlers, marks the permission as obtained and
    /// sends the requests.
    /// </summary>
    private void FBLoginOnInviteFriendsSuccess() {
        FacebookManager.sessionOpenedEvent -= FBLoginOnInviteFriendsSuccess;
        FacebookManager.loginFailedEvent -= FBLoginOnInviteFriendsFail;
        isLoggingIntoFB = false;
        hasDonePublishPermissionsFB = true;
        FBSendFriendAppRequests();
    }

    /// <summary>
    /// Login failure: detaches both handlers and clears the in-progress flag, leaving the
    /// permission flag false.
    /// </summary>
    private void FBLoginOnInviteFriendsFail(string error) {
        FacebookManager.sessionOpenedEvent -= FBLoginOnInviteFriendsSuccess;
        FacebookManager.loginFailedEvent -= FBLoginOnInviteFriendsFail;
        isLoggingIntoFB = false;
    }
    /// <summary>
    /// Reauthorization counterparts of the login handlers, with the same one-shot detach.
    /// </summary>
    private void FBReauthorizeOnInviteFriendsSuccess() {
        FacebookManager.reauthorizationSucceededEvent -= FBReauthorizeOnInviteFriendsSuccess;
        FacebookManager.reauthorizationFailedEvent -= FBReauthorizeOnInviteFriendsFail;
        hasDonePublishPermissionsFB = true;
        isReauthorizingFB = false;
        FBSendFriendAppRequests();
    }

    private void FBReauthorizeOnInviteFriendsFail(string error) {
        FacebookManager.reauthorizationSucceededEvent -= FBReauthorizeOnInviteFriendsSuccess;
        FacebookManager.reauthorizationFailedEvent -= FBReauthorizeOnInviteFriendsFail;
        isReauthorizingFB = false;
    }

    /// <summary>
    /// Entry point for the invite button, ignored while a login or reauthorization is pending.
    /// Without a valid session it logs in asking for publish_stream. With a session but no
    /// permission yet it reauthorizes, and otherwise it sends at once. The success handlers send
    /// once permission arrives.
    /// </summary>
    private void OpenFacebook()
    {
        if (isLoggingIntoFB || isReauthorizingFB) {
            return;
        }
        if (!SocialNetworkFacebook.Instance.IsSessionValid()) {
            hasDonePublishPermissionsFB = false;
            FacebookManager.sessionOpenedEvent += FBLoginOnInviteFriendsSuccess;
            FacebookManager.loginFailedEvent += FBLoginOnInviteFriendsFail;
            isLoggingIntoFB = true;
            SocialNetworkFacebook.Instance.LoginWithRequestedPermissions(new string[]{"publish_stream"});
        }
        else {
            if (hasDonePublishPermissionsFB) {
                FBSendFriendAppRequests();
            }
            else {
                FacebookManager.reauthorizationSucceededEvent += FBReauthorizeOnInviteFriendsSuccess;
                FacebookManager.reauthorizationFailedEvent += FBReauthorizeOnInviteFriendsFail;
                isReauthorizingFB = true;
                SocialNetworkFacebook.Instance.ReauthorizeWithPermissions(new string[]{"publish_stream"});
            }
        }
    }

    private void OpenTwitter()
    {
            StateMachine.MainInstance().PostTweet("null");
    }

    /// <summary>
    /// Clears the overlay before showing the offer wall through the state machine.
    /// </summary>
    private void OpenTapjoy()
    {
        activeOverlay = OverlayStates.None;
        StateMachine.MainInstance().ShowTapjoyOfferWall();
    }
	
	// For cracked teeth
	private void OpenGetTeeth()
	{
        // Does nothing when GoldTeethDisabled is set. Otherwise, the UsePropeller setting chooses
        // between launching the external challenge screen and showing the GetTeeth overlay.
        ApplicationSettings appSettings = ApplicationSettings.Instance;
        if (!ApplicationSettings.Instance.BoolWithKey("GoldTeethDisabled")) {
            if (appSettings.BoolWithKey("UsePropeller")) {
                // Launch Propeller Walls
                PropellerChallenges.Launch();
            }
            else {
                activeOverlay = OverlayStates.GetTeeth;
	        }
        }
	}

    /// <summary>
    /// Pause is allowed only during play and only while no tutorial is open.
    /// </summary>
    private bool CanOpenPause()
    {
        return (menuState == MenuStates.InGame && !TutorialDisplay.Instance.isTutorialOpen);
    }

    /// <summary>
    /// Clears the overlay, which hides pause, and resumes with eResume.
    /// </summary>
    private void Resume()
    {
        activeOverlay = OverlayStates.None;
        Game.Instance.UnPauseTheGame(Game.ResumeState.eResume);
    }

    private void OpenChapterSelect()
    {
        activeOverlay = OverlayStates.None;
        menuState = MenuStates.ChapterSelect;
    }

    private void OpenLevelSelect()
    {
        activeOverlay = OverlayStates.None;
        menuState = MenuStates.LevelSelect;
    }

    /// <summary>
    /// Leaves play for chapter select: clears the overlay, switches the GUI state, then pauses the
    /// game and switches the state machine to MENU.
    /// </summary>
    private void QuitGame()
    {
        // go back to chapter select
        activeOverlay = OverlayStates.None;
        menuState = MenuStates.ChapterSelect;
        OpenMenu();
    }

    public void QuitSurvivalGame()
    {
        QuitGame();
    }

	/// <summary>
	/// From play, it records the chapter and the level to resume, switches to the store and leaves
	/// play through OpenMenu. The level is the next one after a successful finish when one exists,
	/// -1 when none exists, and otherwise the current one. From a menu, it clears both values so
	/// that CloseStore goes to chapter select. Each path tells analytics whether the store was
	/// entered from play.
	/// </summary>
	private void OpenStore()
    {
        if (menuState == MenuStates.InGame) {
            Game.Instance.Analytic_DidEnterStore(true);
            activeOverlay = OverlayStates.None;
            menuState = MenuStates.Store;
			
			// Keep track of chapter/level we were at before hitting the store so we can start the game after exiting the store
			// otherwise the player is confused and thinks it's automatically bringing them to the next level
			gameToStoreChapter = ChapterManager.Instance.CurrentPlayedChapterID();
			
			if(lastOverlay == OverlayStates.GameOverSuccess)
			{
				// If player finished the game successfully they entered the store to get another spinner item so advance
				// to the next level (to try if they for some reason stay in the store)
				// If the player finished the last level in the game, -1 so the store menu stays open
				if(ChapterManager.Instance.HasNextLevel() == true)
				{
					// Advance to the next level to try after exiting the store
					gameToStoreLevel = ChapterManager.Instance.CurrentPlayedLevelID() + 1;
				}
				else
				{
					// No next level, stay in the store menu
					gameToStoreLevel = -1;
				}
			}
			else
			{
				// Last overlay for some reason wasn't success game over screen (e.g. this wasn't accessed from the game over screen)
				// just play the same level you were playing
				gameToStoreLevel = ChapterManager.Instance.CurrentPlayedLevelID();
			}
			
            OpenMenu();
        } else {
            Game.Instance.Analytic_DidEnterStore(false);
            gameToStoreChapter = -1;
            gameToStoreLevel = -1;
            menuState = MenuStates.Store;
        }
    }

    /// <summary>
    /// Sets the store category to Currency before opening the store.
    /// </summary>
    private void OpenStoreCurrency()
    {
        activeOverlay = OverlayStates.None;
        storeCategory = StoreCategory.StoreCategories.Currency;

        OpenStore();
    }

    /// <summary>
    /// Pauses the game before switching the main state machine to MENU.
    /// </summary>
    private void OpenMenu()
    {
        Game.Instance.PauseTheGame();
        StateMachine.MainInstance().SwitchState("MENU");
    }

    public bool IsLoading()
    {
        return activeOverlay == OverlayStates.Loading;
    }

    /// <summary>
    /// Fires the tutorial trigger for the first level of chapter index 0 or 1, then starts the
    /// level in selectedChapter, which ChapterSelected set.
    /// </summary>
    private void LevelSelected(int level)
    {
        // Kind of terrible, but works for
        // setting flags in the ZTT class.

        if (selectedChapter == 0 && level == 0) {
            ZombieTossTutorial.Instance.Trigger(ZombieTossTutorial.Instance.Chapter1Level1ChosenTrigger);
        }
        else if (selectedChapter == 1 && level == 0) {
            ZombieTossTutorial.Instance.Trigger(ZombieTossTutorial.Instance.Chapter2Level1ChosenTrigger);
        }
        PlayLevel(selectedChapter, level);
    }
    
    /// <summary>
    /// Marks the game as a challenge and enters play before ChapterManager starts the survival
    /// level.
    /// </summary>
    private void PlaySurvival(bool multiplayer)
    {
        Game.Instance.gameIsChallenge = true;
        menuState = MenuStates.InGame;
        ChapterManager.Instance.PlaySurvivalLevel();
    }

    /// <summary>
    /// Clears the challenge flag and enters InGame before ChapterManager starts the chosen level.
    /// </summary>
    private void PlayLevel(int chapter, int level)
    {
        Game.Instance.gameIsChallenge = false;
        menuState = MenuStates.InGame;
        ChapterManager.Instance.PlayLevel(chapter, level);
    }

    /// <summary>
    /// Unpauses with eRestart, then runs the same reset path as StartGame.
    /// </summary>
    private void PlayAgain()
    {
        Game.Instance.UnPauseTheGame(Game.ResumeState.eRestart);
        StartGame();
    }
    
    /// <summary>
    /// Advances when ChapterManager has a next level. Otherwise it records the finished chapter in
    /// finishedChapter and quits to chapter select.
    /// </summary>
    private void NextLevel()
    {
        ChapterManager chapManager = ChapterManager.Instance;

        if (chapManager.HasNextLevel()) {
            chapManager.NextLevel();
            StartGame();
        } else {
            finishedChapter = chapManager.GetCurrentChapterID();
            QuitGame();    
        }
    }

    /// <summary>
    /// Closes the tutorial, resets the game and the HUD, clears any overlay and enters InGame. The
    /// in-game screen must be registered, since the HUD reset goes through inGameHUD.
    /// </summary>
    public void StartGame()
    {
        Debug.Log("Starting Game, Chapter " + ChapterManager.Instance.GetCurrentChapter().chapterID + " Level " + ChapterManager.Instance.GetCurrentLevel().levelID);
        TutorialDisplay.Instance.CloseImmediate();
        Game.Instance.Reset();
        inGameHUD.Reset();
        activeOverlay = OverlayStates.None;
        menuState = MenuStates.InGame;
    }

    /// <summary>
    /// This and the other HUD wrappers below return early while no in-game screen is registered.
    /// </summary>
    public void EnableGauge(bool gaugeEnabled)
    {
        if (!inGameScreen) {
            return;
        }

        inGameScreen.GetComponent<InGameHUD>().EnableGauge(gaugeEnabled);
    }
    
    /// <summary>
    /// Releases both bundles on quit; each Unload method returns early if its UI is not marked
    /// loaded.
    /// </summary>
    void OnApplicationQuit()
    {
        UnloadMenu();
        UnloadGame();
    }

    /// <summary>
    /// Test the screen position of an input object against the GUI to see
    /// if it is on the other side of the UI.
    /// </summary>
    public bool TestInputAgainstUI(Vector3 inputPos)
    {
        // Casts an unbounded ray from the UI camera through the screen point, masked to the GUI
        // layer. True means the point lies over a GUI collider.
        return Physics.Raycast(uiCamera.ScreenPointToRay(inputPos), Mathf.Infinity, (1 << LayerMask.NameToLayer("GUI")));
    }
    
    /// <summary>
    /// This and the following position and bounds getters return Vector3.zero or an empty Bounds
    /// until the in-game bundle is loaded, then read from the HUD.
    /// </summary>
    public Vector3 GetComboGaugePos()
    {
        if (!inGameLoaded) {
            return Vector3.zero;
        }

        return inGameHUD.comboGauge.transform.position;
    }

	public Vector3 GetComboGaugePosMainCamera()
	{
        if (!inGameLoaded) {
            return Vector3.zero;
        }

		return inGameHUD.ComboGaugePosMainCamera;
	}

	public Vector3 GetGaugePFXPos()
	{
		if( !inGameLoaded ){
            return Vector3.zero;
		}
		return inGameHUD.comboGauge.GetGaugePFXPos();
	}

	public Vector3 GetBombButtonPFXPos()
	{
		if( !inGameLoaded ){
            return Vector3.zero;
		}
		return inGameHUD.comboGauge.GetBombButtonPFXPos();
	}

    public Vector3 GetComboGaugeButtonPos()
    {
        if (!inGameLoaded) {
            return Vector3.zero;
        }

        return inGameHUD.comboGaugeButton.transform.position;
    }

    /// <summary>
    /// The bounds come from the sprite mesh, so they are in the sprite's local space.
    /// </summary>
    public Bounds GetComboGaugeButtonBounds()
    {
        if (!inGameLoaded) {
            return new Bounds();
        }

        return inGameHUD.comboGaugeButton.GetComponent<tk2dSprite>().mesh.bounds;
    }

	public Vector3 GetHealthBarPos() {
		if (!inGameLoaded) {
			return Vector3.zero;
		}
		
		return inGameHUD.healthBar.bar.transform.position; //bar = anim tracker
	}
	public Bounds GetHealthBarBounds() {
		if (!inGameLoaded) {
			return new Bounds();
		}
		
		return inGameHUD.healthBar.bar.mesh.bounds;
	}

	public Vector3 GetMeatGaugePos()
    {
        if (!inGameLoaded) {
            return Vector3.zero;
        }

        return inGameHUD.scoreText.transform.position;
    }

    public Vector2 GetMeatGaugePosMainCamera()
    {
        if (!inGameLoaded) {
            return (Vector2)Vector3.zero;
        }

        return (Vector2)inGameHUD.ScoreTextPosMainCamera;
    }

    public Bounds GetMeatGaugeBounds()
    {
        if (!inGameLoaded) {
            return new Bounds();
        }

        return inGameHUD.scoreText.mesh.bounds;
    }

	// Welcome text is no longer triggered; level splash screens show mission goals at start
    public void GameInitialized()
    {
        if (!inGameScreen) {
            return;
        }
    }

    public void UpdateHealth()
    {
        if (!inGameScreen) {
            return;
        }

        inGameHUD.UpdateHealth();
    }

    public void PulseHealthBar()
    {
        if (!inGameScreen) {
            return;
        }

        inGameHUD.PulseHealthBar();
    }

    /// <summary>
    /// Initializes the combo gauge from Game.Instance.cutManager.forceGauge and applies hasGauge.
    /// Before the in-game screen registers, it only warns.
    /// </summary>
    public void InitGauge(ForceGauge forceGauge, bool hasGauge)
    {
        if (inGameScreen) {
            inGameHUD.comboGauge.Init(Game.Instance.cutManager.forceGauge);
            inGameHUD.EnableGauge(hasGauge);
        } else {
            Debug.LogWarning("Attempted to init gauge before gauge was accesible.", this.gameObject);
        }
    }

    /// <summary>
    /// Forwards a bomb press to the force gauge unless the cut manager or its gauge is missing, or
    /// disableGaugeButton is set.
    /// </summary>
    public void ActivateBomb()
    {
        if (Game.Instance.cutManager == null || Game.Instance.cutManager.forceGauge == null) {
            return;
        }

        if (!disableGaugeButton) {
            Game.Instance.cutManager.forceGauge.GaugeButtonPressed();            
        }
    }

    public void EnableComboGaugeButton(bool toEnable)
    {
        if (!inGameScreen) {
            return;
        }
        
        inGameHUD.EnableComboButton(toEnable);
    }

    /// <summary>
    /// Caches the prefab for later LoadMenu calls, marks the menu as loaded and the request as
    /// finished, and turns InputManager input off.
    /// </summary>
    public void MenuLoaded(GameObject prefab)
    {
        menuBundleObj = prefab;
        menuLoaded = true;
		menuLoading = false;
		InputManager.InputEnabled = false;
    }

    /// <summary>
    /// Caches the in-game prefab and marks it as loaded and no longer loading.
    /// </summary>
    public void InGameLoaded(GameObject prefab)
    {
        inGameBundleObj = prefab;
        inGameLoaded = true;
        inGameLoading = false;
    }

    /// <summary>
    /// Stores the chapter for LevelSelected and clears any overlay. Survival chapters skip level
    /// select and start level 0 directly.
    /// </summary>
    private void ChapterSelected(int chapter)
    {
        selectedChapter = chapter;
        activeOverlay = OverlayStates.None;

        // Don't open the level select screen for survival mode
        if (!ChapterManager.Instance.GetIsChapterSurvival(chapter)) {
            menuState = MenuStates.LevelSelect;
        } else {
            PlayLevel(selectedChapter, 0);
        }
    }

    /// <summary>
    /// Ignores its argument, sets selectedChapter to 3 and starts survival.
    /// </summary>
    public void MultiplayerSelected(int chapter)
    {
        selectedChapter = 3;
        activeOverlay = OverlayStates.None;
        PlaySurvival(true);
    }

    public GameObject GetLoadingScreen()
    {
        return loadingOverlay;
    }

    /// <summary>
    /// Polls once per frame until AssetManager exists. Then it enters chapter select when
    /// UIPreferences enables the menu, or goes straight to InGame otherwise.
    /// </summary>
    IEnumerator WaitForAssetManager()
    {
        while (!AssetManager.Instance) {
            yield return null;
        }

        if (UIPreferences.IsMenuEnabled) {
            menuState = MenuStates.ChapterSelect;
        } else {
            menuState = MenuStates.InGame;
        }
    }

    /// <summary>
    /// Both fade helpers run FadeScreen as a coroutine on this component.
    /// </summary>
    public void StartFadeOut(GameObject go, float fadeTime)
    {
        StartCoroutine(FadeScreen(go, fadeTime, 1f, 0f));
    }

    public void StartFadeIn(GameObject go, float fadeTime)
    {
        StartCoroutine(FadeScreen(go, fadeTime, 0f, 1f));
    }

    /// <summary>
    /// Fades the alpha of every active tk2dSprite and tk2dTextMesh under go, timed with
    /// realtimeSinceStartup so it runs even at a zero time scale. The lerp weight is the remaining
    /// fraction: with fadeTime 0.5 and 0.25 seconds left, alpha is halfway, and a fadeTime of 0
    /// skips the loop. At the end every alpha is set back to 1 and, for a fade-out, the object is
    /// deactivated.
    /// </summary>
    IEnumerator FadeScreen(GameObject go, float fadeTime, float fadeStart, float fadeEnd)
    {
        float endTime = Time.realtimeSinceStartup + fadeTime;

        tk2dSprite[] sprites = go.GetComponentsInChildren<tk2dSprite>();
        tk2dTextMesh[] textMeshes = go.GetComponentsInChildren<tk2dTextMesh>();

        while (Time.realtimeSinceStartup < endTime) {
            float scale = Mathf.Lerp(fadeEnd, fadeStart, ((endTime - Time.realtimeSinceStartup) / fadeTime));

            foreach (tk2dBaseSprite sprite in sprites) {
                Color newColor = sprite.color;
                newColor.a = scale;
                sprite.color = newColor;
            }
            foreach (tk2dTextMesh textMesh in textMeshes) {
                Color newColor = textMesh.color;
                newColor.a = scale;
                textMesh.color = newColor;
            }

            yield return null;
        }
        foreach (tk2dSprite sprite in sprites) {
            Color newColor = sprite.color;
            newColor.a = 1f;
            sprite.color = newColor;
        }
        foreach (tk2dTextMesh textMesh in textMeshes) {
            Color newColor = textMesh.color;
            newColor.a = 1f;
            textMesh.color = newColor;
        }

        if (fadeEnd < fadeStart) {
            go.SetActiveRecursively(false);
        }
    }

    /// <summary>
    /// Re-shows the chapter select screen only if it is registered and ChapterSelect is the current
    /// state.
    /// </summary>
    public void ActivateChapterSelect()
    {
        if (chapterSelectScreen && menuState == MenuStates.ChapterSelect) {
            chapterSelectScreen.SetActiveRecursively(true);
        }
    }

    /// <summary>
    /// Sets Common.OnGCButtonResume, then opens the promo address for the current store type.
    /// </summary>
    public void OpenGGee()
    {
        Common.OnGCButtonResume = true;
        string promoLink = PurchaseManager.storeType == StoreType.Amazon ? AddressKeeper.AmazonPromoAddress : AddressKeeper.PromoAddress;
        Application.OpenURL(promoLink);
    }

    /// <summary>
    /// Shows the alert only during play and only once the alert object has registered.
    /// </summary>
    public void BringInAlertText(string text, Vector3 pos, float scale)
    {
        if (menuState != MenuStates.InGame || !alertText) {
            return;
        }

        alertText.GetComponent<AlertText>().Init(text, 2f, pos, scale);
    }

    public void DismissAlertText()
    {
        if (!alertText) {
            return;
        }

        alertText.GetComponent<AlertText>().DismissText();
    }

    /// <summary>
    /// Activates the intro splash only during play and only once it has registered.
    /// </summary>
    public void StartIntroCountdown()
    {
        if (menuState != MenuStates.InGame || !introText) {
            return;
        }

        introText.SetActiveRecursively(true);
        introText.GetComponent<LevelStartSplash>().Activate();
    }
    
    /// <summary>
    /// Reports whether the combo gauge button's object is active, or false before the in-game
    /// screen registers.
    /// </summary>
    public bool GaugeHudActive()
    {
        if (!inGameScreen) {
            return false;
        }
        
        return inGameScreen.GetComponent<InGameHUD>().comboGaugeButton.gameObject.active;
    }
    
    public bool ScoreHudActive()
    {
        if (!inGameScreen) {
            return false;
        }

        return inGameScreen.GetComponent<InGameHUD>().ShowMeat;
    }

    /// <summary>
    /// Applies one flag to all four HUD parts.
    /// </summary>
    public void ShowHud(bool showHud)
    {
        ShowHud(showHud, showHud, showHud, showHud);
    }

    public void ShowHud(bool inShowMeat, bool inShowHealthBar, bool inShowWaveText, bool inShowConsumableButtons)
    {
        if (!inGameScreen) {
            return;
        }
        inGameScreen.GetComponent<InGameHUD>().ShowHud(inShowMeat, inShowHealthBar, inShowWaveText, inShowConsumableButtons);
    }

    /// <summary>
    /// Consumable wrappers forward to the HUD's consumable buttons. Before registration they do
    /// nothing or return false.
    /// </summary>
    public void ConsumableTargetCutAndUsed(Target.ConsumableData data)
    {
        if (!inGameScreen) {
            return;
        }

        inGameScreen.GetComponent<InGameHUD>().consumableButtonsGUI.ConsumableTargetCutAndUsed(data);
    }

    public bool ConsumableIconTimerUpdating()
    {
        if (!inGameScreen) {
            return false;
        }

        return inGameScreen.GetComponent<InGameHUD>().consumableButtonsGUI.TimerUpdating();
    }

    /// <summary>
    /// Handles Escape by priority: pause during play with no overlay; then confirm an open
    /// confirmation window, so back counts as yes; then return to chapter select from level select,
    /// credits or the store; then close options over chapter select. Anything else goes to
    /// GUIEventManager.backButtonPressed.
    /// </summary>
    private void HandleBackButton()
    {
        if (menuState == MenuStates.InGame && this.activeOverlay == OverlayStates.None && this.CanOpenPause()) {
            OpenPause();
        }
        else if (IsConfirmationWindowOpen()) {
            ConfirmationConfirmed();
        }
        else if (menuState == MenuStates.LevelSelect && this.activeOverlay == OverlayStates.None && !IsConfirmationWindowOpen()) {
            menuState = MenuStates.ChapterSelect;
        }
        else if (menuState == MenuStates.Credits && this.activeOverlay == OverlayStates.None && !IsConfirmationWindowOpen()) {
            menuState = MenuStates.ChapterSelect;
        }
        else if (menuState == MenuStates.ChapterSelect && this.activeOverlay == OverlayStates.Options) {
            activeOverlay = OverlayStates.None;
        }
        else if (menuState == MenuStates.Store && this.activeOverlay == OverlayStates.None) {
            menuState = MenuStates.ChapterSelect;
        }
        else {
            GUIEventManager.backButtonPressed();
        }
    }
    
    private void ConfirmationConfirmed()
    {
        CloseConfirmationWindow(true);
    }

    private void ConfirmationCancelled()
    {
        CloseConfirmationWindow(false);
    }

    /// <summary>
    /// State for the single confirmation window, which holds one callback at a time. A new
    /// OpenConfirmation replaces a pending callback without calling it.
    /// </summary>
    bool confirmationWindowOpen = false;
    ConfirmationDelegate confirmationCallback;
    public void OpenConfirmation(string desc, ConfirmationDelegate callback)
    {
        confirmationCallback = callback;
        OpenConfirmationWindow(desc);
    }

    void OpenConfirmationWindow(string desc)
    {
        confirmationWindowOpen = true;
        confirmationWindow.SetText(desc);
        confirmationWindow.gameObject.SetActiveRecursively(true);
    }
    
    /// <summary>
    /// Calls the callback with the result first, then hides the window and drops the callback, so
    /// each callback runs at most once.
    /// </summary>
    void CloseConfirmationWindow(bool success)
    {
        if (confirmationCallback != null) {
            confirmationCallback(success);
        }
        confirmationWindowOpen = false;
        confirmationWindow.gameObject.SetActiveRecursively(false);
        confirmationCallback = null;
    }

    public bool IsConfirmationWindowOpen()
    {
        return confirmationWindowOpen;
    }

    public int previousBestScore = 0;

    public void GameFailed()
    {
        activeOverlay = OverlayStates.GameOverFailure;
    }

    /// <summary>
    /// Revive flow: OpenReviveMenu shows the vaccine overlay and stores the callback. UseVaccine
    /// answers true and DieAlready answers false, and each one clears the stored callback.
    /// </summary>
    ConfirmationDelegate reviveCallback;
    public void OpenReviveMenu(ConfirmationDelegate callback)
    {
        activeOverlay = OverlayStates.GameOverVaccine;
        reviveCallback = callback;
    }

    /// <summary>
    /// Acts only when at least one Resurrect consumable is held; otherwise the overlay stays open.
    /// </summary>
    void UseVaccine()
    {
        if (Inventory.Instance.GetConsumableQuantity("Resurrect", false, false) > 0) {
            inGameHUD.EndAlphaBackgroundTrans();
            activeOverlay = OverlayStates.None;
            reviveCallback(true);
            reviveCallback = null;
        }
    }

    /// <summary>
    /// Relies on OpenReviveMenu having stored a callback.
    /// </summary>
    public void DieAlready()
    {
        reviveCallback(false);
        reviveCallback = null;
    }
    
    /// <summary>
    /// Store category; OpenStoreCurrency sets it to Currency before opening the store.
    /// </summary>
    public StoreCategory.StoreCategories storeCategory;
}
