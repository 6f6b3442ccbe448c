/*
 * Runs one round of play as a Unity singleton component. Awake records the baseline time scale,
 * fixed step, camera size and best scores. Update waits until the state machine is in its game
 * state, GameCanInitialize is set and assets have loaded, then calls Init once. After that, each
 * frame it advances the clock, the cut manager, any slow-time transition, the primary GameMode and
 * an optional secondary-weapon GameMode. When the primary mode reports a finished last wave,
 * GameEnded picks the win, loss, revive or survival outcome. Reset restarts a round in place, and
 * Shutdown tears it down so the next round starts again with Init.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Main core game singleton. Performs all functionality related to
/// the actual game play. This mostly consists of coordinating
/// several smaller systems to produce the level the player plays.
/// It is also responsible for level time, updating health and score
/// values as the player progresses through targets.
/// </summary>
public class Game : MonoBehaviour
{
	#region public fields
    
    //Shared variables, don't know how to handle this better right now.
    public const string MenuMusicName = "menu_music";
    public const string GameMusicName = "ambient_1";
    
    public SocialTwitterUpdate socialTwitterUpdate;     // hook for game status twitter updates
    /// <summary>
    /// Once DisableSocialTwitterUpdate sets this, CreateSocialTwitterUpdate and
    /// DestroySocialTwitterUpdate both return at once; nothing in this class clears it again.
    /// </summary>
    private bool socialTwitterUpdateDisabled = false;
    /// <summary>
    /// Init creates a new one, Reset reloads the same object and Shutdown sets it to null. Update
    /// dereferences it without a check, so it must exist whenever the round is initialized and
    /// started.
    /// </summary>
    public GameMode gameMode; // whether the mode is static or survival
    /// <summary>
    /// Set at the end of Init and cleared only by Shutdown. While it is false, Update calls Init on
    /// the first frame that all of its gates pass.
    /// </summary>
    private bool bInitialized = false;
    public bool menuLoaded;
    public bool gameInterfaceLoaded;
    public bool gameIsChallenge = false;
    /// <summary>
    /// Null until the first tracked Init. The previous ID is passed into StartNewSession each time
    /// a new round session begins.
    /// </summary>
    private SessionTracker.SessionID gameSessionID = null;
    /// <summary>
    /// Appended to the event name as "Gauge_0", "Gauge_1" and so on, so that each gauge press gets
    /// its own event key. Reset to 0 whenever a tracked session starts.
    /// </summary>
    private int gaugePressedCount = 0;
    /// <summary>
    /// Builds "PlayerHit_N" event keys the same way as the gauge counter. It only grows while hits
    /// are recorded during an unpaused, started round.
    /// </summary>
    private int playerHitCount = 0;
    private int fpsHigh = 0;
    private int fpsAverage = 0;
    private int fpsLow = 0;
    /// <summary>
    /// Logged as the "GameID" event and incremented after each tracked Init or Reset, so each round
    /// in this Game instance gets a new number.
    /// </summary>
    private int gamePlayCount = 0;
    /// <summary>
    /// Static, so the device type, model and platform events are written at most once per process,
    /// even if another Game instance is created.
    /// </summary>
    private static bool iAlreadyKnowTheDevice = false;
    public bool updateTime; // whether or not the clock should be updating
    public float startOfTimer; // when the clock started ticking
    public float currentTime; // the current time on the clock
    /// <summary>
    /// Copied from the current chapter's survival flag. When true, a finished non-final wave set is
    /// reinitialized instead of ending the round, and RemainingWaves is always reported as 0.
    /// </summary>
    public bool loopWaves;

    /// <summary>
    /// RemoveHealth keeps this within 0..totalHealth, and Update treats a value of 0 or less as
    /// player death.
    /// </summary>
    private int currentHealth; // currently only affected by game objects
    /// <summary>
    /// Recomputed at the end of every playing Update from the mode, or forced to 0 for looping
    /// levels.
    /// </summary>
    public int RemainingWaves;
    /// <summary>
    /// Used to report wave progress as TotalWaves - RemainingWaves; for example, 10 total waves
    /// with 7 remaining logs wave 3.
    /// </summary>
    private int TotalWaves;
    private int currentScore;	// actual number of points player has earned in the game.
    /// <summary>
    /// AddScore clamps this so it never exceeds currentScore.
    /// </summary>
    private int displayScore;	// the number currently displaying on the score, used for doing the points counting up effect
    // Track in PlayerPrefs, loaded/saved via ChapterManager (for now (maybe), simpler to 
    // store all in PlayerPrefs).
    public int bestScore;               //Used by ChapterManager, no reason to init.
    public int bestLightSurvivalScore;          //survival best score, light mode
    public int bestDarkSurvivalScore;           //survival best score, dark mode
    public int bestLightTimeScore;                  //time best score, light mode
    public int bestDarkTimeScore;                   //time best score, dark mode
    public int totalLightKills;                 //A stat for achievements.
    public int totalDarkKills;                  //A stat for achievements.
    public int totalAccidentalKills;
    /// <summary>
    /// Static gate that must be set elsewhere before Update is allowed to call Init. Shutdown
    /// clears it again, so each round needs it set anew.
    /// </summary>
    public static bool GameCanInitialize = false;
    /// <summary>
    /// Recorded once in Awake. TimeScaleDidChange divides by this value, and Reset and EndSlowTime
    /// restore it.
    /// </summary>
    private static float initialTimeScale;
    /// <summary>
    /// The baseline fixed step. Time transitions and resume set the fixed step to the current scale
    /// times this value.
    /// </summary>
    private static float initialFixedDeltaTime;
    /// <summary>
    /// Captured from the main camera in Awake and written back to it by Reset.
    /// </summary>
    private static float initialCameraOrthoSize;
    
    /// <summary>
    /// Equal to initialTimeScale divided by the current GameTime scale. For example, a baseline of
    /// 1 with the scale slowed to 0.01 gives 100.
    /// </summary>
    private static float realTimeScale = 1.0f;
    /// <summary>
    /// realTimeScale multiplied by Time.deltaTime. Update recomputes it every frame and uses it as
    /// the step for the game clock, the time transition and both GameModes.
    /// </summary>
    private static float realTimeScaleDelta = 1.0f;
    
    /// <summary>
    /// Created in Init and dropped in Shutdown. Update, GameEnded and the slow-time methods
    /// dereference it and its forceGauge.
    /// </summary>
    public CutManager cutManager;
    /// <summary>
    /// Computed once from the main camera in Awake, and only if nothing assigned it beforehand.
    /// </summary>
    public Plane[] cameraPlanes;
    
    /// <summary>
    /// Uses the wall-clock time since the last Update while GameTime's scale is 0, and
    /// Time.deltaTime otherwise.
    /// </summary>
    public float deltaTime;
    private float lastUpdateTime = 0.0f;
    /// <summary>
    /// Grows by deltaTime on every Update, including paused frames and frames outside the game
    /// state.
    /// </summary>
    public float timeFromStart = 0.0f;
    /// <summary>
    /// Set each frame to the wall-clock seconds since the previous Update. Init and Reset briefly
    /// store Time.realtimeSinceStartup in it instead.
    /// </summary>
    private float realDeltaTime = 0.0f;
    
    /// <summary>
    /// Reset, Shutdown and GameEnded stop this, report it to AudioManager and clear it. Pause and
    /// unpause only pause it or seek within it.
    /// </summary>
    public AudioSource endOfGameAudio;
    /// <summary>
    /// Loaded from the level's secondaryFileName, or null when that name is empty. It is
    /// initialized only when Update starts bonus waves.
    /// </summary>
    public GameMode secondaryWeaponGameMode;
    /// <summary>
    /// True while bonus waves run. During that time RemoveHealth ignores all hits, and primary
    /// last-wave endings are held off.
    /// </summary>
    private bool secondaryWeaponWavesUpdating;
    /// <summary>
    /// Score at the moment bonus waves began, so the bonus shown at the end is currentScore minus
    /// this.
    /// </summary>
    private int secondaryWeaponWaveStartScore;
    
    public bool doIntroCountdown = true;		// Does the game do a 3..2..1..Go! countdown before starting the player's timer?
    /// <summary>
    /// While true, Update stops before any gameplay step. Only EndIntroCountdown clears it.
    /// </summary>
    bool inIntroCountdown = false;
    /// <summary>
    /// Stops Update from opening the revive menu again on every frame while the finished last wave
    /// keeps being reported.
    /// </summary>
    bool inReviveMenu = false;
    /// <summary>
    /// Set when a pause request arrives with FreezeFrameOn. While it stays true, UnPauseTheGame
    /// returns before resuming time.
    /// </summary>
    private bool bIsFrozen = false;
    #endregion
    
    #region singleton instance
    /// <summary>
    /// Backing field for Instance. OnApplicationQuit clears it.
    /// </summary>
    private static Game instance;

    /// <summary>
    /// Returns the cached instance, otherwise the first Game found in the scene, otherwise a new
    /// GameObject named "Game" with this component added. The result is cached for later calls.
    /// </summary>
    public static Game Instance {
        get {
            if (instance == null) {
                instance = (Game)FindObjectOfType(typeof(Game));
            }
            if (instance == null) {
                GameObject go = new GameObject("Game");
                instance = (Game)go.AddComponent(typeof(Game));
                Debug.Log("Could not locate an Game object. \n Game was Generated Automaticly.");
            }
            return instance;
        }
    }
    #endregion
    
    #region properties
    /// <summary>
    /// Set to TRUE to cheat for trims
    /// </summary>
    public static bool IsGodMode = false;
    
    /// <summary>
    /// whether or not the game has been initialized for a round of play.
    /// </summary>
    public bool isInitialized {
        get {
            return bInitialized;
        }
    }
    
    /// <summary>
    /// whether player has paused game or not
    /// </summary>
    public bool isPaused {
        // Only PauseTheGame sets this to true, and only ResumeGameDelegate sets it back to false.
        get; private set;
    }
    
    /// <summary>
    /// Plain flag with no side effects. True means the light side and starts as true.
    /// </summary>
    private bool allegiance = true; //Default to start on light.
    /// <summary>
    /// Gets or sets the allegiance. True is Light side, False is Dark side.
    /// </summary>
    /// <value>
    /// The allegiance.
    /// </value>
    public bool Allegiance {
        get {
            return allegiance;
        }
        set {
            allegiance = value;
        }
    }
    
    /// <summary>
    /// Public field for the player and external accessors to use to determine if the round has started for them.
    /// </summary>
    public bool GameStarted {
        // Awake sets this to the opposite of UIPreferences.IsMenuEnabled, and Reset sets it to
        // true. GameEnded and Shutdown set it to false, which stops Update before the gameplay
        // step.
        get; set;
    }
    
    /// <summary>
    /// Convenience property for unlockables to the current mode. Returns NULL If currentMode has been set to null
    /// </summary>
    public GameMode.WinReward[] winRewards {
        get {
            if (gameMode != null)
                return gameMode.GetWinRewards();
            return null;
        }
    }
    
    /// <summary>
    /// Convenience property for number of unlockables, only affects the template for the endOfGame overlay.
    /// </summary>
    public int winRewardsUnlocked {
        get {
            // Asks the mode how many rewards currentScore earns, or returns 0 when no mode is
            // loaded.
            if (gameMode != null)
                return gameMode.GetWinRewardsWithScore(currentScore);
            return 0;
        }
    }
    
    /// <summary>
    /// Property accessor for current health.
    /// </summary>
    public int CurrentHealth {
        get {
            return currentHealth;
        }
    }
    
    /// <summary>
    /// Property accessor for total current health.
    /// </summary>
    public int TotalHealth {
        get {
            return totalHealth;
        }
    }
    
    /// <summary>
    /// Convenience function for subtracting health from current health, keeping it clamped
    /// between 0 and the total health.
    /// </summary>
    /// <param name='amount'></param>
    public void RemoveHealth(int amount) {
        // Hits are dropped entirely, with no tracking and no health change, while removal is
        // disabled or bonus waves are running.
        if(!canRemoveHealth || secondaryWeaponWavesUpdating)
            return;
        
        // Records the hit only while tracking is enabled and the round is started and unpaused.
        // The wave index is made one-based.
        if(ZombieCSVParser.IsSessionEnabled && gameSessionID != null && gameMode != null && GameStarted && !isPaused) {
            SessionTracker.Instance.CreateSessionEvent(gameSessionID, "PlayerHit_" + playerHitCount, "Waves",  gameMode.currentWaveSequenceIndex + 1);
            SessionTracker.Instance.CreateSessionEvent(gameSessionID, "PlayerHit_" + playerHitCount, "Quantity", amount.ToString());
            playerHitCount++;
        }
        
        // Clamping keeps health in range both ways. For example, 2 health minus 5 gives 0, and
        // with a total of 3, 2 health minus -3 gives 3 rather than 5.
        currentHealth = Mathf.Clamp(currentHealth - amount, 0, totalHealth);
        GUIManager.Instance.UpdateHealth();
        // Only real damage pulses the bar; zero or negative amounts just refresh the display.
        if ( amount > 0 ) {
            GUIManager.Instance.PulseHealthBar();
        }
    }
    
    public float totalTime = 61f;
    /// <summary>
    /// Init and Reset recompute this as the mode's healthVolume plus health from purchased
    /// upgrades.
    /// </summary>
    int totalHealth = 3; 		// requires between 1 and 3 lives
    public bool canRemoveHealth = true;			// editor this to make hits impossible....
    public bool canAddScore = true;				// editor this to make hits impossible....
    /// <summary>
    /// When false, a dead player at the last wave fires the tutorial's death trigger instead of
    /// ending the round.
    /// </summary>
    public bool manageDeath = true;				// used by tutorial to initiate end of round
    public bool doDeathAlphaBackground = true;
    
    /// <summary>
    /// Property accessor for the current score.
    /// </summary>
    public int CurrentScore {
        get {
            return currentScore;
        }
    }
    
    /// <summary>
    /// Property accessor for the current DISPLAYED score.
    /// </summary>
    public int DisplayScore {
        get {
            return displayScore;
        }
    }
    
    /// <summary>
    /// Proper accessor for current game's score to win.
    /// </summary>
    public int ScoreToWin {
        // Returns 0 when no mode is loaded. AddScore instead reads gameMode.scoreToWin directly.
        get {
            if (gameMode != null)
                return gameMode.scoreToWin;
            else
                return 0;
        }
    }
    
    /// <summary>
    /// Invoked once by EndTimeTransition when a slow-time transition completes or is cut short.
    /// </summary>
    public delegate void TimeTransitionCallback ();
    
    /// <summary>
    /// Changes how PauseTheGame and UnPauseTheGame treat a pause-menu request; see bIsFrozen.
    /// </summary>
    public bool FreezeFrameOn { get; set; }
    /// <summary>
    /// Overwrites the baseline fixed step that time transitions, resume and Reset scale from.
    /// </summary>
    public static void _DebugSet_InitialFixedDeltaTime ( float fSet ) {
        Game.initialFixedDeltaTime = fSet;
    }
    
    public static float InitialTimeScale {
        get {
            return Game.initialTimeScale;
        }
    }
    
    /// <summary>
    /// Scalar modifier when all time effects are factored in.
    /// </summary>
    public static float RealTimeScale {
        get {
            return realTimeScale;
        }
    }
    
    /// <summary>
    /// Gets the real time scale delta, which is realTimeScale * deltaTime
    /// </summary>
    public static float RealTimeScaleDelta {
        get {
            return realTimeScaleDelta;
        }
    }
    
    /// <summary>
    /// Prop representing the default initial fixed delta time (fdt), that is independant of all other time flows.
    /// </summary>
    public static float InitialFixedDeltaTime {
        get {
            return Game.initialFixedDeltaTime;
        }
    }
    
    public static float InitialCameraOrthoSize {
        get {
            return Game.initialCameraOrthoSize;
        }
    }
    /// <summary>
    /// Reports true when no mode is loaded, and otherwise the mode's own setting.
    /// </summary>
    public bool hasGauge { get { if (gameMode == null) return true; return gameMode.hasGauge; } }
    
    #endregion

    public float GetRealDeltaTime() {
        return this.realDeltaTime;
    }
    
    #region secondary weapon support
    public bool SecondaryWeaponWavesUpdating {
        get {
            return secondaryWeaponWavesUpdating;
        }
    }
    #endregion
    
    #region start and end of round UI
    /// <summary>
    /// Cached consumable ID, where -1 means not yet found. The lookup by name repeats on each
    /// revive attempt for as long as it stays -1.
    /// </summary>
    private int reviveConsumableID = -1;
    
    public bool InIntroCountdown { get { return inIntroCountdown; } }
    /// <summary>
    /// Sets the flag before telling the GUI, so Update is already holding gameplay when the
    /// countdown appears.
    /// </summary>
    public void StartIntroCountdown() {
        inIntroCountdown = true;
        GUIManager.Instance.StartIntroCountdown();
    }
    
    public void EndIntroCountdown() {
        inIntroCountdown = false;
    }
    
    /// <summary>
    /// Returns true only if the revive menu was opened. The caller then waits for EndReviveMenu; on
    /// false it ends the round as a loss straight away.
    /// </summary>
    bool DoReviveMenu() {
        Inventory inventory = Inventory.Instance;
        if (inventory == null || gameIsChallenge) // no need to revive on these challenge games
            return false;
        
        if(reviveConsumableID == -1)
            reviveConsumableID = inventory.GetConsumableID("Resurrect");
        
        // The menu needs at least one "Resurrect" consumable in stock; otherwise the player goes
        // straight to the loss.
        if (reviveConsumableID == -1 || !inventory.ConsumableContainsQuantity(reviveConsumableID, 1, false, false))
            return false;
        
        inReviveMenu = true;
        GUIManager.Instance.OpenReviveMenu(EndReviveMenu);
        
        return true;   
    }
    
    /// <summary>
    /// Called by the GUI with the player's choice. A revive that is both chosen and successfully
    /// consumed leaves the round running; declining, or a failed consume, ends the round as a loss.
    /// </summary>
    void EndReviveMenu(bool useRevive) {
        inReviveMenu = false;
        
        if (useRevive && Inventory.Instance.UseConsumable(reviveConsumableID, 1, false, false))
            return;
        
        GameEnded(false);
        
    }
    #endregion
    
    /// <summary>
    /// Stops the purchase service and saves user data. Clearing the static reference makes a later
    /// Instance access search the scene again.
    /// </summary>
    void OnApplicationQuit() {
        PurchaseManager.Instance.StopPurchaseService();
        User.MainUser().SaveUserData();
        instance = null;
    }
    
    /// <summary>
    /// On resume, restarts analytics if no session is active and logs the resume. On suspend, saves
    /// user data, uploads tracked session data, stops analytics and logs the suspend. Target unlock
    /// properties are saved in both directions.
    /// </summary>
    void OnApplicationPause(bool paused) {
        if ( !paused ) {
            if(!Analytics.IsSessionActive()) {
                Analytics.StartAnalyticSystems();
            }
            Analytics.LogEvent("session_resumed", "app_session_id", AppSessionID.ToString());
        } else {
            User.MainUser().SaveUserData();
            if(ZombieCSVParser.IsSessionEnabled) {
                SessionTracker.Instance.UploadSessionData(ZombieCSVParser.ParseUploadData, ZombieCSVParser.FileName);
                
            }
            if(Analytics.IsSessionActive()) {
                Analytics.StopAnalyticSystems();
            }
            Analytics.LogEvent("session_suspended", "app_session_id", AppSessionID.ToString());
        }
        
        TargetUnlockManager.Instance.SaveUserUnlockProperties();
        
        if ( StateMachine.MainInstance().isInGameState() && paused && !isPaused ) {
        }
    }
    
    /// <summary>
    /// Registered with GameTime in Awake. A new scale of 0 is replaced with 1e-9 so the division
    /// stays finite. For example, a baseline of 1 with a new value of 0.5 gives realTimeScale 2,
    /// and a new value of 0 gives 1e9.
    /// </summary>
    void TimeScaleDidChange(float newValue) {
        if ( newValue == 0 )
            newValue = .000000001f;
        
        Game.realTimeScale = Game.initialTimeScale / newValue;
        Game.realTimeScaleDelta = Game.realTimeScale* Time.deltaTime;
        
    }
    
    // Use this for initialization
    void Awake() {
        // With the menu disabled, the round counts as started from the first frame.
        GameStarted = !UIPreferences.IsMenuEnabled;
        
        // Targets pass through each other, and the LightSaber layer ignores the Friendly layer.
        // Both settings stay in place for the process.
        Physics.IgnoreLayerCollision(LayerMask.NameToLayer("Targets"), LayerMask.NameToLayer("Targets"), true);
        Physics.IgnoreLayerCollision(LayerMask.NameToLayer("LightSaber"), LayerMask.NameToLayer("Friendly"), true );

        //Setup our notification delegate.
        GameTime.TimeScaleDelegate = TimeScaleDidChange;
        
        // Captures the baselines before anything changes the scale, so later restores and
        // transitions have a reference point. Camera.main must already exist here.
        Game.initialTimeScale = GameTime.timeScale;
        Game.initialFixedDeltaTime = GameTime.fixedDeltaTime;
        Game.initialCameraOrthoSize = Camera.main.orthographicSize;
        
        Game.realTimeScale = 1.0f;
        Game.realTimeScaleDelta = Game.realTimeScale * Time.deltaTime;
        
        // Frustum planes are computed once from the main camera's pose at this moment, and only
        // when not already assigned.
        if ( this.cameraPlanes == null )
            this.cameraPlanes = GeometryUtility.CalculateFrustumPlanes( Camera.main );

        // The four best scores come from PlayerPrefs and default to 0.
        bestDarkSurvivalScore = PlayerPrefs.GetInt("Darkside_BSV", 0);
        bestLightSurvivalScore = PlayerPrefs.GetInt("Lightside_BSV", 0);
        bestDarkTimeScore = PlayerPrefs.GetInt("Darkside_BTT", 0);
        bestLightTimeScore =PlayerPrefs.GetInt("Lightside_BTT", 0);


        realDeltaTime = 0;
        
        // SessionID carries over between launches. AppSessionID is bumped and saved on every
        // launch, so the first launch, with the default of -1, becomes 0.
        SessionID = PlayerPrefs.GetInt("SessionID", 0);
        AppSessionID = PlayerPrefs.GetInt("AppSessionID", -1);
        AppSessionID++;
        PlayerPrefs.SetInt("AppSessionID", AppSessionID);
        
        Analytics.LogEvent("session_resumed", "app_session_id", AppSessionID.ToString());
    }
    
    /// <summary>
    /// Trims the string, then keeps only letter and digit characters, so " level_01.txt " becomes
    /// "level01txt". Init and Reset pass level file names through this before loading.
    /// </summary>
    private string CleanInputString(string inStr)
    {
        inStr = inStr.Trim();

        string output = string.Empty;
        for (int i = 0, n = inStr.Length; i < n; i++)
        {
            char character = inStr[i];
            if (char.IsLetterOrDigit(character))
                output += character;
        }
        return output;
    }
    
    private int LastChapterID = -1;
    private int LastLevelID = -1;
    /// <summary>
    /// -1 means no analytics game session is open. ApplyGameEndAnalytics does nothing in that
    /// state.
    /// </summary>
    private int RetriesThisSession = -1;
    private int SessionID = 0;
    private int AppSessionID = -1;
    
    /// <summary>
    /// When the chapter or level differs from the last one seen, this closes any open session,
    /// opens a new one with 0 retries and logs one-based names, so chapter 0 level 2 becomes
    /// "chapter_1_level_3". Otherwise it counts a retry of the same level.
    /// </summary>
    public void ApplyGameStartAnalytics() {
        ChapterManager cManager = ChapterManager.Instance;
        int curChapID = cManager.GetCurrentChapterID();
        int curLvlID = cManager.GetCurrentLevelID();
        
        if(curChapID != LastChapterID || curLvlID != LastLevelID) {
            ApplyGameEndAnalytics();
            // Chapters flagged as survival are logged as "colosseum", and all others as
            // "campaign".
            String levelName = "campaign"; // and colosseum
            if(ChapterManager.Instance.GetIsChapterSurvival(curChapID)) {
                levelName = "colosseum";
            }
            LastChapterID = curChapID;
            LastLevelID = curLvlID;
            RetriesThisSession = 0;
            Analytics.LogEvent("game_session_started", "game_mode", levelName, "session_id", SessionID.ToString(), "level", "chapter_" + (LastChapterID + 1) + "_level_" + (LastLevelID+1));
        } else {
            RetriesThisSession++;
        }
    }
    /// <summary>
    /// Logs completion with the retry count and the displayed score, then advances and persists
    /// SessionID. Resetting the retry count to -1 makes a second call a no-op until the next start.
    /// </summary>
    public void ApplyGameEndAnalytics() {
        if(RetriesThisSession == -1)
            return;
        Analytics.LogEvent("game_session_complete", "retries_per_level", RetriesThisSession.ToString(), "session_id", SessionID.ToString(), "score_earned", displayScore.ToString(), "level", "chapter_" + (LastChapterID + 1) + "_level_" + (LastLevelID+1));
        SessionID++;
        PlayerPrefs.SetInt("SessionID", SessionID);
        RetriesThisSession = -1;
    }
    
    /// <summary>
    /// Builds a fresh round. It starts session tracking, loads and initializes a new GameMode from
    /// the cleaned level file name and derives health and waves from it. It then creates the cut
    /// manager and gauge, resets score, health and flags, and fires tutorial triggers. The order
    /// matters: the mode must be loaded before health, waves and the gauge are read from it.
    /// </summary>
    void Init() {
        if(ZombieCSVParser.IsSessionEnabled) {
            SessionTracker sessionTracker = SessionTracker.Instance;
            // Data from the previous session is saved before a new session ID replaces it.
            if(gameSessionID != null) {
                sessionTracker.SaveSessionData(ZombieCSVParser.ParseUploadData);
            }

            gameSessionID = sessionTracker.StartNewSession(gameSessionID, "Play");
            sessionTracker.CreateSessionEvent(gameSessionID, "Level", "Chapter", ChapterManager.Instance.GetCurrentChapterID());
            sessionTracker.CreateSessionEvent(gameSessionID, "Level", "Level", ChapterManager.Instance.GetCurrentLevelID());
            sessionTracker.CreateSessionEvent(gameSessionID, "Level", "GameID", gamePlayCount.ToString());
            gamePlayCount++;
            if(!iAlreadyKnowTheDevice) {
                sessionTracker.CreateSessionEvent(gameSessionID, "DeviceType", "DeviceType", SystemInfo.deviceType.ToString());
                sessionTracker.CreateSessionEvent(gameSessionID, "DeviceType", "DeviceModel", SystemInfo.deviceModel);
                sessionTracker.CreateSessionEvent(gameSessionID, "DeviceType", "DevicePlat", Application.platform.ToString());
                iAlreadyKnowTheDevice = true;
            }
            gaugePressedCount = 0;
            playerHitCount = 0;
        }
        
        ChapterManager cManager = ChapterManager.Instance;
        string mode = cManager.GetCurrentLevel().fileName;
        // Takes the best score from the current level, so GameEnded compares against that level's
        // record.
        bestScore = cManager.GetCurrentLevel().bestScore;
        loopWaves = cManager.GetCurrentChapter().isSurvival;
        
        ApplyGameStartAnalytics();

        // A new GameMode is created on each Init, and the level file name is cleaned before
        // loading.
        gameMode = new GameMode();
        mode = CleanInputString(mode);
        gameMode.LoadModeFromFile(mode);
        
        // Five targets are preloaded before the mode is initialized.
        GameFactory.Instance.PreloadTargets(5, true);

        gameMode.Init(false);
        
        RemainingWaves = loopWaves ? 0 : gameMode.RemainingWaves();
        // For example, a healthVolume of 3 plus 1 from upgrades gives 4, which is also the
        // starting health set below.
        totalHealth = gameMode.healthVolume + Inventory.Instance.GetHealthFromPurchasedUpgrades();
        Achievements.instance.ResetAchievementsForGameMode();        
        TotalWaves = gameMode.TotalWaves;

        TargetOffscreenEffect.InitAttacks();
        // A new CutManager is created, and its forceGauge drives the gauge GUI, which is shown
        // only if the mode has a gauge.
        this.cutManager = new CutManager();
        GUIManager.Instance.InitGauge(cutManager.forceGauge, gameMode.hasGauge);
        bInitialized = true;
          
        currentHealth = totalHealth;
        currentScore = displayScore = 0;
        // Chained assignment that turns all four round flags back on, undoing any earlier tutorial
        // or editor changes.
        canRemoveHealth  = this.canAddScore = this.manageDeath = this.doDeathAlphaBackground = true;
        currentTime = 0.0f;
        this.inReviveMenu = false;
        GUIManager.Instance.GameInitialized();
        doIntroCountdown = true;
        
        Inventory.Instance.StartRound();
        ZombieTossTutorial.Instance.Trigger(ZombieTossTutorial.Instance.StartLevelTrigger);
        // The cleaned file name is compared with the first level's file to fire the first-level
        // tutorial trigger.
        if(ChapterManager.Instance.LevelFile(0, 0) == mode) {
            ZombieTossTutorial.Instance.Trigger(ZombieTossTutorial.Instance.FirstLevelTrigger);
        }
        
        // On gauge levels, the countdown is skipped if the tutorial is already waiting for a gauge
        // level. The gauge trigger is fired in either case.
        if ( gameMode.hasGauge ) {
            if(ZombieTossTutorial.Instance.IsStarted && ZombieTossTutorial.Instance.GetCurrentStateID() == ZombieTossTutorial.Instance.WaitForGaugeLevelState) {
                doIntroCountdown = false;
            }
            ZombieTossTutorial.Instance.Trigger(ZombieTossTutorial.Instance.GaugeLevelTrigger);
        }
        
        if ( doIntroCountdown )
            StartIntroCountdown();

        Armory.Instance.DisableWeaponInput(false);

        // A timestamp, not a delta; the next Update overwrites it with a real delta.
        realDeltaTime = Time.realtimeSinceStartup;

        secondaryWeaponWavesUpdating = false;

        // The secondary mode is only loaded here. Update initializes it when bonus waves begin.
        string secondaryMode = ChapterManager.Instance.GetCurrentLevel().secondaryFileName;

        if (string.IsNullOrEmpty(secondaryMode))
            secondaryWeaponGameMode = null;
        else
        {
            secondaryWeaponGameMode = new GameMode();
            secondaryWeaponGameMode.LoadModeFromFile(secondaryMode);
        }
    }
    
    /// <summary>
    /// Restarts the current level without Shutdown. It reuses the existing GameMode object, reloads
    /// its file and recomputes health and waves. It restores the baseline time scale, fixed step
    /// and camera size and rebuilds the secondary mode, then resets the cut manager, factories and
    /// tutorial triggers.
    /// </summary>
    public void Reset() {
        // A paused game is resumed in the restart state first, so the time scale and pause flags
        // are cleared before the rest of the reset.
        if (isPaused) {
			UnPauseTheGame(ResumeState.eRestart);
        }
        // Applies the current endTimeScale and runs any pending transition callback. The baseline
        // scale is written again a few steps later.
        EndTimeTransition();	// turn off any current slow effects etc...
        BackgroundManager.Instance.SetBackgroundData( ChapterManager.Instance.CurrentLevelBackground() );
        BackgroundManager.Instance.ResetScrollSpeedScale();
        
        if(endOfGameAudio != null) {
            endOfGameAudio.Stop();
            AudioManager.OnClipCompleted(endOfGameAudio);
            endOfGameAudio = null;
        }
        
        Armory.Instance.UsePrimaryWeapon(false);
        
        Inventory.Instance.EndRound();
        
        ZombieTossTutorial.Instance.Trigger(ZombieTossTutorial.Instance.EndLevelTrigger);
        
        /// Core Machine
        
        /// Configure Game
        
        // Reload modes, so any changes made to the moodes hot get reloaded
        ChapterManager cManager = ChapterManager.Instance;
        this.loopWaves = cManager.GetCurrentChapter().isSurvival;
        
        // Counts as a retry when the level is unchanged, or opens a new analytics session when it
        // differs.
        ApplyGameStartAnalytics();
        
        GUIManager.Instance.EnableGauge( this.gameMode.hasGauge );
        GUIManager.Instance.DismissAlertText(); // dismiss any alert incase player lost, win overlays use it too
        Armory.Instance.DisableWeaponInput(false);
        this.GameStarted = true;
        //reset scores
        canRemoveHealth = this.canAddScore = this.manageDeath = this.doDeathAlphaBackground = true;
        currentScore = displayScore = 0;
        currentTime = 0.0f;
        this.inReviveMenu = false;
        currentHealth = totalHealth;
        // Restores the time baselines captured in Awake and stops any transition in progress.
        GameTime.timeScale = Game.initialTimeScale;
        GameTime.fixedDeltaTime = Game.initialFixedDeltaTime;
        bDoTimeTransition = false;
        Camera.main.orthographicSize = Game.initialCameraOrthoSize;
        //reset health (must be after we find the last mode)
        RemainingWaves = 0;
        bestScore = cManager.GetCurrentLevel().bestScore;
        // When no mode exists, health keeps the totalHealth value from before and RemainingWaves
        // stays 0.
        if(gameMode != null) {
            gameMode.CleanUp();
            String mode = cManager.GetCurrentLevel().fileName;
            mode = CleanInputString(mode);
            gameMode.LoadModeFromFile(mode);
            gameMode.Init( false );
            totalHealth = gameMode.healthVolume + Inventory.Instance.GetHealthFromPurchasedUpgrades();
            currentHealth = totalHealth;
            Achievements.instance.ResetAchievementsForGameMode();
            RemainingWaves = loopWaves ? 0 : gameMode.RemainingWaves();
            if(ChapterManager.Instance.LevelFile(0, 0) == mode) {
                ZombieTossTutorial.Instance.Trigger(ZombieTossTutorial.Instance.FirstLevelTrigger);
            }
            TotalWaves = gameMode.TotalWaves;
        }
        
        // The old secondary mode is cleaned before being replaced or dropped, based on the level's
        // secondaryFileName.
        if(secondaryWeaponGameMode != null)
        {
            secondaryWeaponGameMode.CleanUp();
        }
        
        secondaryWeaponWavesUpdating = false;

        string secondaryMode = ChapterManager.Instance.GetCurrentLevel().secondaryFileName;

        if (string.IsNullOrEmpty(secondaryMode))
            secondaryWeaponGameMode = null;
        else
        {
            secondaryWeaponGameMode = new GameMode();
            secondaryWeaponGameMode.LoadModeFromFile(secondaryMode);
        }
        
        /// Targets
        // Init all the components of the game, cutManger and such
        if(this.cutManager != null) {
            this.cutManager.Reset();
        }
        
        doIntroCountdown = true;
        Inventory.Instance.StartRound();
        ZombieTossTutorial.Instance.Trigger(ZombieTossTutorial.Instance.StartLevelTrigger);
        if(gameMode.hasGauge ) {
            if(ZombieTossTutorial.Instance.IsStarted && ZombieTossTutorial.Instance.GetCurrentStateID() == ZombieTossTutorial.Instance.WaitForGaugeLevelState) {
                doIntroCountdown = false;
            }
            ZombieTossTutorial.Instance.Trigger(ZombieTossTutorial.Instance.GaugeLevelTrigger);
        }
        
        /// Ui
        
        TargetOffscreenEffect.Clear();
        ParticleEffectFactoryInterface.Instance.DeleteLiveAutoDestructs(); // Don't want to match to be spoiled by existing artifact from previous match done earlier.
        // Orb-to-gauge objects are cleared, then four are preloaded again.
        GameFactory.Instance.ClearType(GameFactoryBaseObj.GameFactoryObjIDs.eOrbToGauge);
        GameFactory.Instance.PreloadType(GameFactoryBaseObj.GameFactoryObjIDs.eOrbToGauge, string.Empty, 4);
        
        if ( doIntroCountdown )
            StartIntroCountdown();
        
        // A timestamp only; the next Update turns it back into a per-frame delta.
        realDeltaTime = Time.realtimeSinceStartup;
        if(ZombieCSVParser.IsSessionEnabled) {
            gameSessionID = SessionTracker.Instance.StartNewSession(gameSessionID, "Play");
            SessionTracker.Instance.CreateSessionEvent(gameSessionID, "Level", "Chapter", ChapterManager.Instance.GetCurrentChapterID());
            SessionTracker.Instance.CreateSessionEvent(gameSessionID, "Level", "Level", ChapterManager.Instance.GetCurrentLevelID());
            SessionTracker.Instance.CreateSessionEvent(gameSessionID, "Level", "GameID", gamePlayCount.ToString());
            gamePlayCount++;
            gaugePressedCount = 0;
            playerHitCount = 0;
        }
    }
    
    /// <summary>
    /// Tears the round down. It closes analytics, stops the end-of-game audio and snaps the time
    /// scale back to the baseline, then clears the cut manager, both modes, projectiles, factory
    /// pools and cached models. Clearing bInitialized and GameCanInitialize means Update will not
    /// start a round until the gate is set again.
    /// </summary>
    public void Shutdown() {        
        ApplyGameEndAnalytics();
        
        if(endOfGameAudio != null) {
            endOfGameAudio.Stop();
            AudioManager.OnClipCompleted(endOfGameAudio);
            endOfGameAudio = null;
        }
        
        // Setting the target to the baseline before EndTimeTransition makes the game leave any
        // slow motion at normal speed and still run a pending callback.
        endTimeScale = Game.initialTimeScale;
        EndTimeTransition();
        
        Inventory.Instance.EndRound();
        
        ZombieTossTutorial.Instance.Trigger(ZombieTossTutorial.Instance.EndLevelTrigger);
        
        GUIManager.Instance.DismissAlertText(); // dismiss any alert incase player lost, win overlays use it too
        
        /// Targets
        if(cutManager != null) {
            cutManager.Reset(); 
        }
        cutManager = null; // forceGauge dead...
        
        /// Core Machine
        bInitialized = false;			// prevents init from being invoked in udpate
        GameCanInitialize = false;
        if(gameMode != null) {
            gameMode.CleanUp();
        }       
        if(secondaryWeaponGameMode != null) {
            secondaryWeaponGameMode.CleanUp();
        }        
        SmartBombLoad.ClearProjectiles();
        GameFactory.Instance.ClearType(GameFactoryBaseObj.GameFactoryObjIDs.eOrbToGauge);
        GameFactory.Instance.Clear();
        TargetModel.Clear();  // free cached models (otherwise stored in memory)
        gameMode = null;
        GameStarted = false;
        TargetOffscreenEffect.Clear();
    }
    
    /// <summary>
    /// Measures wall-clock seconds since the last call and restarts the measurement. PauseTheGame
    /// calls it.
    /// </summary>
    public void SetupDeltaTime() {
        deltaTime = Time.realtimeSinceStartup - lastUpdateTime;
        lastUpdateTime = Time.realtimeSinceStartup;
    }
    
    public void HandleBackButtonPressed() {
    }
    
    /// <summary>
    /// Computes time deltas every frame. It then returns early unless in the game state,
    /// initialized, started, unpaused and out of the countdown. Past those gates it handles death,
    /// the start and end of bonus waves, the clock, the cut manager, time transitions, both modes,
    /// round endings and background scroll speed.
    /// </summary>
    void Update() {
        
        if(Input.GetKeyDown(KeyCode.Escape)) {
            HandleBackButtonPressed();
        }
        
        realDeltaTime = Time.realtimeSinceStartup - lastUpdateTime;
        
        // With the game scale at 0, deltaTime uses wall-clock time so it keeps a value while game
        // time is stopped.
        if(GameTime.timeScale == 0) {
            deltaTime = Time.realtimeSinceStartup - lastUpdateTime;
        } else {
            // Update Game

            if(GameTime.timeScale == initialTimeScale && GameTime.fixedDeltaTime != initialFixedDeltaTime) {
                GameTime.fixedDeltaTime = Game.initialFixedDeltaTime;
            }
            
            deltaTime = Time.deltaTime;
           
        }
        
        lastUpdateTime = Time.realtimeSinceStartup;
        timeFromStart += deltaTime;
        
        // Recomputed every frame, because Time.deltaTime changes even when the scale does not.
        realTimeScaleDelta = realTimeScale * Time.deltaTime;
        
            // Ideally this should get invoked per game state not per update stack
            // in fact it should know about sub-states
            // the reason we can safely make this check is because StateMachine will launch the target 
            // game state and then immediately return itself;  so the state we are in when we are processing 
            // these updates really is just the object at the end of the state stack which is the state
            // that was launched by the state machine.


        
            /// Bootstrap game.
        
        if ( !StateMachine.MainInstance().isInGameState() )
            return;
        
        
        // Init waits for both the static gate and the asset manager; until both pass, no gameplay
        // step runs.
        if (!bInitialized) {
            
            if ( !GameCanInitialize )
                return;
            
            if ( !AssetManager.Instance.FinishedLoading() )
                return;
            
            Init();
        }
        
        if(!GameStarted) {    //time to stop, next frame ends the game
            return;
        }
        
        if (isPaused) {
            return;
        }
        
        if(InIntroCountdown) {
            return;
        }
        
        GUIManager guiManager = GUIManager.Instance;
        
        // God mode refills health every frame, so death can never be detected.
        if ( IsGodMode ) {
            currentHealth = totalHealth;
            guiManager.UpdateHealth();
        }

        bool isPlayerDead = currentHealth <= 0;
        // True when the armory's current weapon is its secondary weapon. This decides when bonus
        // waves start and end.
        bool hasDefaultWeaponEquipped = Armory.Instance.GetCurrentWeapon() == Armory.Instance.GetSecondaryWeapon();
        
        // On each frame with health at 0, the primary mode is marked as on its last wave, weapon
        // input is disabled and a dark red background fades in. Any running bonus waves are also
        // marked last.
        if(isPlayerDead) {
            // Start Game Destruction
            gameMode.SetIsLastWave(true, 1); // kill game now - this is the player death, we will get a ticking
            // clock for duration of 'force spawn timer' before the game actually ends.
            Armory.Instance.DisableWeaponInput(true);
            
            if(doDeathAlphaBackground) {
                guiManager.StartAlphaBackgroundTrans(new Color(0.25f, 0.0f, 0.0f, 0.0f), new Color(0.25f, 0.0f, 0.0f, 0.5f), 1.0f, false);
            }
            
            if(secondaryWeaponGameMode != null && secondaryWeaponWavesUpdating) {
                secondaryWeaponGameMode.SetIsLastWave(true, 0);
            }
        } else if(secondaryWeaponGameMode != null && hasDefaultWeaponEquipped && !secondaryWeaponWavesUpdating) {
            secondaryWeaponGameMode.CleanUp();
            secondaryWeaponGameMode.Init(false);
            secondaryWeaponWavesUpdating = true;
            
            secondaryWeaponWaveStartScore = currentScore;
            
            Vector3 pos = Camera.mainCamera.transform.position;
            pos.z = 20.0f;
            guiManager.StartAlphaBackgroundTrans(new Color(0, 0, 0, 0.0f), new Color(0, 0, 0, 0.35f), 1.0f, false, pos);
            guiManager.BringInAlertText(Armory.Instance.GetCurrentWeapon().specialWavesIntroText, pos, 0.8f);
            
            gameMode.SetIsLastWave(true, 0);
            
            List<Target> activeTargets = GameFactory.Instance.activeTargets;
            foreach (Target current in activeTargets) {
                current.dontDoDamageOnMiss = true;
            }
            
        } else if(secondaryWeaponWavesUpdating && !hasDefaultWeaponEquipped && !secondaryWeaponGameMode.IsLastWave) {
            Vector3 pos = Camera.mainCamera.transform.position;
            pos.z = 20.0f;
            guiManager.BringInAlertText("BONUS MEAT:\n" + (currentScore - secondaryWeaponWaveStartScore).ToString(), pos, 0.8f);
            
            // don't end alpha back if hit last target with special weapon to indicate finished and going back to normal
            if(!isPlayerDead) {
                guiManager.EndAlphaBackgroundTrans();
                guiManager.StartAlphaBackgroundTrans(new Color(0, 0, 0, 0.35f), new Color(0, 0, 0, 0.0f), 1.0f, true, pos);
            }
            secondaryWeaponGameMode.SetIsLastWave(true, 0);
        }
        
        // The game clock and both modes advance by the real-time-scaled step, while the cut
        // manager receives Time.deltaTime.
        float dt = realTimeScaleDelta;
        /// Update game timer
        currentTime += dt;
        
        cutManager.Update(Time.deltaTime);
        
        if ( this.bDoTimeTransition )
            this.UpdateTimeTransition ( dt );
        
        // A true result from the secondary mode's Update is treated as its wave set finishing. If
        // that was its last wave, bonus waves end and the primary mode's last-wave mark is
        // cleared; otherwise the bonus set restarts.
        if(this.secondaryWeaponWavesUpdating && secondaryWeaponGameMode.Update(dt)) {
            if(secondaryWeaponGameMode.IsLastWave) {
                secondaryWeaponGameMode.CleanUp();
                secondaryWeaponWavesUpdating = false;
                gameMode.SetIsLastWave(false, 0); // return to default state
            } else {
                secondaryWeaponGameMode.CleanUp();
                secondaryWeaponGameMode.Init(true);
            }
            
        }
        // If the game level or level timer update expired
        if(gameMode.Update(dt)) {
            isPlayerDead = currentHealth <= 0;
            if(gameMode.IsLastWave) {
                if(!secondaryWeaponWavesUpdating) {
                    // Start Game Destruction
                    if(!isPlayerDead) {
                        GameEnded(true); // player success
                    } else if(!manageDeath) {
                        ZombieTossTutorial.Instance.Trigger(ZombieTossTutorial.Instance.ManagePlayerDeathTrigger);
                    } else if(!inReviveMenu && !DoReviveMenu()) {
                        GameEnded(false);
                    }
                }
                
            } else if(!isPlayerDead) {  // player not dead start next wave
                if(loopWaves) {
                    gameMode.CleanUp();
                    gameMode.Init(true);
                    
                } else {
                    GameEnded(true);
                }
            }
        }
        RemainingWaves = loopWaves? 0 : gameMode.RemainingWaves();
        
        // Scroll speed runs at full scale with the secondary weapon. Otherwise it follows wave
        // progress: 10 total waves with 4 remaining gives 0.6, and 0 total waves gives 1. Looping
        // levels report 0 remaining, which also gives 1.
        if(hasDefaultWeaponEquipped) {
            BackgroundManager.Instance.UpdateScrollSpeedScale(GameTime.timeScale, 1.0f);
        } else {
            BackgroundManager.Instance.UpdateScrollSpeedScale(GameTime.timeScale, gameMode.TotalWaves == 0? 1.0f : Mathf.Clamp01((float)(gameMode.TotalWaves- RemainingWaves) / (float)gameMode.TotalWaves));
        }
    }
    
    /// <summary>
    /// Removes the first queued achievement ID if there is one. Each call, including the one from
    /// AchievementWindowClosed, takes the next entry.
    /// </summary>
    public void CheckForEOGAchievementUnlockToShow() {
        if(Achievements.instance.mAchievementUnlocksToDsplay.Count <= 0) {
            return;
        }
        
        Achievement achievement = Achievements.instance.GetAchievementWithID(Achievements.instance.mAchievementUnlocksToDsplay[0]);
        
        Achievements.instance.mAchievementUnlocksToDsplay.RemoveAt(0);
    }
    
    private void AchievementWindowClosed(int buttonID, object data) {
        CheckForEOGAchievementUnlockToShow();
    }
    
    #region internal analytics
    /// <summary>
    /// With tracking enabled, records remaining waves, wave index, looping flag and displayed score
    /// under a numbered "Gauge_N" key. It always logs the current smart bomb, or "unknown" if there
    /// is none, with the wave number computed as TotalWaves - RemainingWaves.
    /// </summary>
    public void Analytic_TrackUserPressedGuage() {
        
        if(ZombieCSVParser.IsSessionEnabled) {
            SessionTracker.Instance.CreateSessionEvent(gameSessionID, "Gauge_"  + gaugePressedCount, "RemainingWaves", RemainingWaves);
            SessionTracker.Instance.CreateSessionEvent(gameSessionID, "Gauge_"  + gaugePressedCount, "Waves", gameMode.currentWaveSequenceIndex);
            SessionTracker.Instance.CreateSessionEvent(gameSessionID, "Gauge_"  + gaugePressedCount, "Looping", loopWaves.ToString());
            SessionTracker.Instance.CreateSessionEvent(gameSessionID, "Gauge_"  + gaugePressedCount, "Score", this.DisplayScore);
            gaugePressedCount++;
        }
        
        String SmartBomb = Inventory.Instance.GetCurrentSmartBomb();
        if(SmartBomb == null)
            SmartBomb = "unknown";
            
        Analytics.LogEvent("gauge_used", "name", SmartBomb, "session_id", SessionID.ToString(), "wave_id", (TotalWaves - RemainingWaves).ToString());
    }
    
    /// <summary>
    /// Null or empty names are ignored. Otherwise the consumable is logged with the session and the
    /// current wave number.
    /// </summary>
    public void Analytic_DidUseConsumable(string consumable) {
        if(String.IsNullOrEmpty(consumable))
            return;
        Analytics.LogEvent("consumable_used", "name", consumable, "session_id", SessionID.ToString(), "wave_id", (TotalWaves - RemainingWaves).ToString());
    }
    
    public void Analytic_DidEnterStore(bool wasInGame) {
        Analytics.LogEvent("enter_store", "location", wasInGame? "game":"menu", "session_id", SessionID.ToString());
    }
    
    #endregion
    /// <summary>
    /// Ends the round. It cleans up the mode, audio and particles, lets the weapon react, raises
    /// bestScore if beaten and clears GameStarted so Update stops next frame. It then reports cut
    /// and session stats and chooses an outcome: challenge finish, survival overlay, win overlay or
    /// failure. User data is saved last, except on the challenge path, which returns earlier.
    /// </summary>
    private void GameEnded(bool win) { // to disable everything, clean up game and manage end of game gui and logic
        
        if(gameMode != null) {
            gameMode.CleanUp();
        }
        
        if(endOfGameAudio != null) {
            endOfGameAudio.Stop();
            AudioManager.OnClipCompleted(endOfGameAudio);
            endOfGameAudio = null;
        }

        ChapterManager cManager = ChapterManager.Instance;
        
        ParticleEffectFactoryInterface.Instance.DeleteLiveAutoDestructs();
        
        Armory.Instance.GetCurrentWeapon().HandleGameEnded();
        
        if(currentScore > bestScore) { //this is the best score, save it!
            bestScore = currentScore;
        }
        GameStarted = false;
        
        cutManager.ReportEndOfGameStats();
        this.cutManager.forceGauge.ShutDown();
        
        CheckForEOGAchievementUnlockToShow();
        
        if(ZombieCSVParser.IsSessionEnabled) {
            SessionTracker.Instance.CreateSessionEvent(gameSessionID, "Combo", "Quantity", cutManager.GetTotalCombos());
            int minCombo = cutManager.MinComboToRegister();
            int maxCombo = cutManager.MaxComboToRegister();
            
            int numCombos = cutManager.GetNumberPossibleCombos();
            
            SessionTracker.Instance.CreateSessionEvent(gameSessionID, "Combo", "Min", minCombo);
            SessionTracker.Instance.CreateSessionEvent(gameSessionID, "Combo", "Max", maxCombo);
            // Combo event names are offset by the minimum combo, so with a minimum of 2 the counts
            // are written as "Combo_2", "Combo_3" and so on.
            for(int i = 0; i < numCombos; i++) {
                SessionTracker.Instance.CreateSessionEvent(gameSessionID, "Combo", "Combo_" + (i + cutManager.MinComboToRegister()), cutManager.GetComboCount(i));
            }
            
            SessionTracker.Instance.CreateSessionEvent(gameSessionID, "EndOfGame", "Status", win? "Won" : "Lost");
            SessionTracker.Instance.CreateSessionEvent(gameSessionID, "EndOfGame", "Score", this.DisplayScore.ToString());
            SessionTracker.Instance.CreateSessionEvent(gameSessionID, "FPS", "FPS", fpsAverage);
            SessionTracker.Instance.CreateSessionEvent(gameSessionID, "FPS", "FPSHigh", fpsHigh);
            SessionTracker.Instance.CreateSessionEvent(gameSessionID, "FPS", "FPSLow", fpsLow);
        }
        
        // Survival chapters and challenge games share one path. An active challenge match is
        // finished with the score and the game quits, returning before any best-score update or
        // save. Otherwise the previous chapter best is kept for the overlay before the level best
        // is updated.
        if(cManager.GetCurrentChapter().isSurvival || this.gameIsChallenge) {
            if(ApplicationSettings.Instance.BoolWithKey("UsePropeller") || gameIsChallenge) {
                if(PropellerChallenges.InMatch) {
                    PropellerChallenges.FinishChallenge(currentScore);
                    GUIManager.Instance.QuitSurvivalGame();
                    return;
                }
            }
            
            GUIManager.Instance.previousBestScore = cManager.BestScoreInChapter();
            
            cManager.UpdateBestScoreForLevel(cManager.GetCurrentLevelID(), cManager.GetCurrentChapterID(), currentScore);
            GUIManager.Instance.activeOverlay = GUIManager.OverlayStates.GameOverSurvival;
        } else if(win) {
            AudioManager.Play("game_won");
            cManager.UpdateBestScoreForLevel(cManager.GetCurrentLevelID(), cManager.GetCurrentChapterID(), currentScore);  //Check for best score
            GUIManager.Instance.activeOverlay = GUIManager.OverlayStates.GameOverSuccess;
            ZombieTossTutorial.Instance.Trigger(ZombieTossTutorial.Instance.PlayerWonTrigger);
            ApplyGameEndAnalytics();
        } else {
            AudioManager.Play("game_lost");
            GUIManager.Instance.GameFailed();
        }
        User.MainUser().SaveUserData();
    }
    
    #region pausing game
    /// <summary>
    /// Passed to UnPauseTheGame and stored as currentResumeState, which ResumeGameDelegate reads
    /// later.
    /// </summary>
    public enum ResumeState {
        eResume = 0,
        eQuit = 1,
        eRestart = 2,
        eMenu = 3,
        ePaused = 4,
    }
    
    private ResumeState currentResumeState = ResumeState.ePaused;
    
    public void PauseTheGame() {
        PauseTheGame(true);
    }
    
    /// <summary>
    /// Does nothing if already paused. A pause-menu request is dropped while a tutorial message is
    /// pending. It pauses the end audio, notifies the gauge, zeroes the game scale and fades the
    /// music, then passes ResumeGameDelegate-style control to the weapon, with a callback only when
    /// a menu is shown.
    /// </summary>
    public void PauseTheGame(bool bDoPauseMenu) {
        
        if(isPaused) {
            return;
        }
        
        bDoPauseMenu = (bDoPauseMenu && !ZombieTossTutorial.Instance.MessagePending());
        
        if(endOfGameAudio != null) {
            endOfGameAudio.Pause();
        }
        
        if(cutManager != null && cutManager.forceGauge != null) {
            cutManager.forceGauge.GameDidPause();        
        }
        SetupDeltaTime(); //reset the deltaTime to 0 to ensure movement stops.
        
        if(this.FreezeFrameOn) {
            if(isPaused) {
                // remove pause frame
                if(bDoPauseMenu) {
                    bIsFrozen = false;
                    
                    UnPauseTheGame(ResumeState.eResume);
                }
                return;
            } else {
                // With freeze frame on, a menu request marks the game frozen and is turned into a
                // plain pause without a menu.
                if(bDoPauseMenu) {
                    this.bIsFrozen = true;
                }
                bDoPauseMenu = false;
            }
        }
        
        currentResumeState = ResumeState.ePaused;
        
        GameTime.timeScale = 0f; // You dont need to call SetupDeltaTime, since time scale is now at zero.
        
        isPaused = true;
        
        AudioManager.Instance.FadeOutMusic();

        if(bDoPauseMenu) {
            Armory.Instance.GetCurrentWeapon().OnPause(PauseGameDelegate);
        } else {
            Armory.Instance.GetCurrentWeapon().OnPause();
        }
    }
    
    public void PauseGameDelegate() {
    }
    
    /// <summary>
    /// The tutorial can veto unpausing. Otherwise this stores the resume state, seeks the
    /// end-of-game audio to the clip length minus currentTime (a 30 second clip with 12 seconds
    /// elapsed starts at 18) and notifies the gauge. Time resumes through ResumeGameDelegate,
    /// called by the weapon when the round is started or directly otherwise.
    /// </summary>
    public void UnPauseTheGame(ResumeState resumeState) {
        if(!ZombieTossTutorial.Instance.CanUnPauseGame()) {
            return;
        }
        
        currentResumeState = resumeState;
        
        
        if(endOfGameAudio != null) {
            endOfGameAudio.time = endOfGameAudio.clip.length - currentTime;
            endOfGameAudio.Play();
        }
        
        if(cutManager != null && cutManager.forceGauge != null) {
            cutManager.forceGauge.GameDidUnpause();        
        }
        
        // A frozen frame stays paused, since the method returns before any resume call is made.
        if(FreezeFrameOn && bIsFrozen) {
            //Still OK to handle the button press. But just Bail early
            return;
        }

        if(this.GameStarted) {
            Armory.Instance.GetCurrentWeapon().OnResume(ResumeGameDelegate);
            AudioManager.Instance.FadeInMusic();
        } else
            ResumeGameDelegate();
    }
    
    /// <summary>
    /// Both branches restore a scale of 1, and the fixed step becomes 1 times the baseline. Pause
    /// and frozen flags are cleared last.
    /// </summary>
    public void ResumeGameDelegate() {
        
        if(currentResumeState == ResumeState.eResume) {
            GameTime.timeScale = 1f;
        } else {
            GameTime.timeScale = 1f;
        }
        
        GameTime.fixedDeltaTime = GameTime.timeScale * Game.initialFixedDeltaTime;
        
        isPaused = false;
        bIsFrozen = false;
    }
    
    public void CheckTempPanelOpen(int inCurrent) {
    }
    
    #endregion
    
    #region Slow Time
    /// <summary>
    /// Reciprocal of the slow-motion scale, so 100 gives a target scale of 0.01.
    /// </summary>
    private float kOneOverSlowSpeed = 100f;
    /// <summary>
    /// Default ease-in and ease-out times in seconds, used when the caller passes a negative value.
    /// </summary>
    private float kSpeedTransitionTimeIn = 0.5f;
    private float kSpeedTransitionTimeOut = 1.5f;
    private float speedTransitionTime;
    /// <summary>
    /// While true, Update advances UpdateTimeTransition each frame, and the Begin and End slow-time
    /// calls refuse to start another transition.
    /// </summary>
    private bool bDoTimeTransition;
    private float startTimeScale;
    private float endTimeScale;
    private float transitionTime;
    private Game.TimeTransitionCallback timeTransitionCallback;
    
    // Debug Properties
    
    public float OneOverSlowSpeed {
        get {
            return this.kOneOverSlowSpeed;
        }
        set {
            this.kOneOverSlowSpeed = value;
        }
    }
    
    public float EaseInSlow {
        get {
            return this.kSpeedTransitionTimeIn;
        }
        set {
            this.kSpeedTransitionTimeIn = value;
        }
    }
    
    public float EaseOutSlow {
        get {
            return this.kSpeedTransitionTimeOut;
        }
        set {
            this.kSpeedTransitionTimeOut = value;
        }
    }
    
    // End Debug Properties
    
    public bool BeginSlowTime() {
        return this.BeginSlowTime ( -1.0f, -1.0f, null );
    }
    
    /// <summary>
    /// Refuses, returning false, if a transition is running or the force gauge is in slow motion. A
    /// negative slowTime uses 1 / kOneOverSlowSpeed, and a reciprocal of 0 is replaced with 1000,
    /// giving 0.001. A negative easeIn uses the default.
    /// </summary>
    public bool BeginSlowTime ( float slowTime, float easeIn, Game.TimeTransitionCallback callback ) {
        
        if ( this.bDoTimeTransition || this.cutManager.forceGauge.IsInSlowMo ) {
            return false;
        }
        
        if ( this.kOneOverSlowSpeed == 0f )
            this.kOneOverSlowSpeed = 1000f;
        
        endTimeScale = (slowTime < 0) ? 1f / this.kOneOverSlowSpeed : slowTime;
        speedTransitionTime = easeIn < 0 ? this.kSpeedTransitionTimeIn : easeIn;
        this.BeginTimeTransition ( callback );
        
        return true;
        
    }
    
    public bool EndSlowTime() {
        return this.EndSlowTime( -1.0f, null );
    }
    
    /// <summary>
    /// Targets the baseline scale and refuses only while another transition is running. A negative
    /// easeOut uses the default 1.5 seconds.
    /// </summary>
    public bool EndSlowTime ( float easeOut, Game.TimeTransitionCallback callback ) {
        
        if ( this.bDoTimeTransition ) {
            return false;
        }
        
        this.endTimeScale = Game.initialTimeScale;
        this.speedTransitionTime = easeOut < 0 ? this.kSpeedTransitionTimeOut : easeOut;
        this.BeginTimeTransition ( callback );
        
        return true;
    }
    
    private void BeginTimeTransition() {
        this.BeginTimeTransition ( null );
    }
    
    /// <summary>
    /// Starts from the current scale and resets the elapsed time. Any earlier callback that has not
    /// run yet is replaced.
    /// </summary>
    private void BeginTimeTransition ( Game.TimeTransitionCallback callback ) {
        this.startTimeScale = GameTime.timeScale;
        this.transitionTime = 0;
        this.bDoTimeTransition = true;
        this.timeTransitionCallback = callback;
        
        
    }
    
    /// <summary>
    /// Snaps to the target scale and scales the fixed step to match. The callback is cleared before
    /// it is invoked, so it can start a new transition itself.
    /// </summary>
    private void EndTimeTransition() {
        GameTime.timeScale = this.endTimeScale;
        GameTime.fixedDeltaTime = GameTime.timeScale * Game.InitialFixedDeltaTime;
        
        this.bDoTimeTransition = false;
        if ( this.timeTransitionCallback != null ) {
            Game.TimeTransitionCallback callback = this.timeTransitionCallback;
            this.timeTransitionCallback = null;
            callback();
        }
    }
    
    /// <summary>
    /// Eases with a sine curve over speedTransitionTime. At 0.25 of 0.5 seconds the factor is
    /// sin(pi/4), about 0.707, so going from 1 to 0.01 gives about 0.30. The transition ends early
    /// if the duration is 0 or the gauge enters slow motion.
    /// </summary>
    private void UpdateTimeTransition ( float dt ) {
        this.transitionTime += dt;
        if ( this.transitionTime > this.speedTransitionTime || this.speedTransitionTime == 0 || this.cutManager.forceGauge.IsInSlowMo ) {
            this.EndTimeTransition();
            return;
        }
        
        float timeScale = Mathf.Sin ( this.transitionTime / this.speedTransitionTime * Mathf.PI * 0.5f );
        
        GameTime.timeScale = Mathf.Lerp ( this.startTimeScale, this.endTimeScale, timeScale );
        
        GameTime.fixedDeltaTime = GameTime.timeScale * Game.InitialFixedDeltaTime;
    }

    /// <summary>
    /// True if any active target's model is in the frustum. When doCurrency is set, any active
    /// currency drop also counts, whether or not it is visible.
    /// </summary>
    public bool isActiveTargetInFrustum(bool doCurrency) {
        List<Target> activeTargets = GameFactory.Instance.activeTargets;
        foreach (Target current in activeTargets) {
            if(current.targetModel.isInFrustrum()) {
                return true;
            }
        }
        if(doCurrency) {
            List<CurrencyDrop> drops = GameFactory.Instance.activeCurrencyDrops;
            if(drops.Count>0) {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// The true score is clamped to 0..scoreToWin, and the display score to 0..currentScore. With a
    /// target of 1000, 950 plus 100 gives 1000. When both flags are set, the display clamp uses the
    /// already updated true score.
    /// </summary>
    public void AddScore(int score, bool toTotalScore, bool toDisplayScore) {
        if ( !this.canAddScore )
            return;
        
        if(toTotalScore) {
            currentScore = Mathf.Clamp(currentScore + score, 0, gameMode.scoreToWin);
        }
        
        if(toDisplayScore) {
            displayScore = Mathf.Clamp(Instance.displayScore + score, 0, currentScore);
        }
    }
    #endregion
    #region socialTwitterUpdate
    public void CreateSocialTwitterUpdate() {
        if(socialTwitterUpdateDisabled) {
            return;
        }
        
        // Adds the component to this GameObject only if none is referenced yet, so repeated calls
        // do not stack copies.
        if(socialTwitterUpdate == null) {
            socialTwitterUpdate = (SocialTwitterUpdate)gameObject.AddComponent(typeof(SocialTwitterUpdate));
        }
    }
    
    public void DestroySocialTwitterUpdate() {
        if(socialTwitterUpdateDisabled) {
            return;
        }
        
        if(socialTwitterUpdate) {
            Destroy(socialTwitterUpdate);
        }
    }
    
    public void DisableSocialTwitterUpdate() {
        socialTwitterUpdateDisabled = true;
    }
    
    public void SocialTwitterUpdatePanel(string msg) {
        string tweetStr = msg.Replace("(R)",";");
        tweetStr = tweetStr.Replace("(TM)", "$");
        StateMachine.MainInstance().PostTweet(msg);
    }
    
    void SocialInput(int buttonID, object data) {
    }
    #endregion
    
    #region ASSET RELATED
    
    /// <summary>
    /// Logs the names of loaded textures starting with "Backgrounds_", GameObjects starting with
    /// "Hilts_" and audio clips ending with "_loop". It only writes to the log and returns nothing.
    /// </summary>
    public static void IndexAssets() {
        
        List<UnityEngine.Object> objects = new List<UnityEngine.Object>();
        
        // fetch all textures
        UnityEngine.Object[] list = Resources.FindObjectsOfTypeAll(typeof(Texture));
        
        // keep only background textures
        for(int i = 0; i < list.Length; i++) {
            
            if(list[ i ].name.StartsWith("Backgrounds_")) {
                objects.Add(list[i]);
            }
            
        }
        
        // fetch all game objects
        list = Resources.FindObjectsOfTypeAll(typeof(GameObject));
        
        // keep only hilt objects
        for(int i = 0; i < list.Length; i++) {
            
            if(list[i].name.StartsWith("Hilts_")) {
                objects.Add(list[i]);
            }
            
        }
        
        // fetch all sounds
        list = Resources.FindObjectsOfTypeAll(typeof(AudioClip));
        
        // keep only looping sounds
        for(int i = 0; i < list.Length; i++) {
            
            if(list[i].name.EndsWith("_loop")) {
                objects.Add(list[i]);
            }
            
        }
        
        Debug.Log("BEGIN ASSET INDEX");
        foreach(UnityEngine.Object obj in objects) {
            Debug.Log(obj.name);
        }
        
    }
    
    #endregion
#region Utils
    /// <summary>
    /// Maps a world postion from one camera into viewspace, then back into a new different camera's world space.
    /// </summary>
    /// <returns>
    /// World Position mapped to new camera.
    /// </returns>
    /// Used for BG scaling.
    /// <param name='cam1'>
    /// Camera one.
    /// </param>
    /// <param name='pnt1'>
    /// point within cam1 world.
    /// </param>
    /// <param name='cam2'>
    /// Camera two.
    /// </param>
    public Vector3 ConvertCamWorldPntToCamWorldPnt(Camera cam1, Vector3 pnt1, Camera cam2) {
        // Goes through screen space: a world point from cam1 becomes screen coordinates, then
        // cam2's world point at that screen position and depth. The same camera returns the point
        // unchanged.
        if(cam1 == cam2) {
            return pnt1;
        }
        Vector3 pnt2 = cam1.WorldToScreenPoint(pnt1);
        return cam2.ScreenToWorldPoint(pnt2);
    }

    /// <summary>
    /// Sets all children of GO to a specific layer
    /// </summary>
    /// <param name="go"></param>
    /// <param name="layer"></param>
    public void SetLayerRecursively(GameObject go, int layer) {
        // Sets the layer on the object, then recurses depth-first through every descendant.
        go.layer = layer;
        foreach(Transform child in go.transform) {
            SetLayerRecursively(child.gameObject, layer);
        }
    }
#endregion
}
