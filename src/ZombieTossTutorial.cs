/*
 * Runs the game's first-run tutorial as a state machine built on the Tutorial base class, with a
 * single lazily created shared instance. OnLoad registers every trigger and state, wires the
 * transitions between them and sets the start and end states. Game and menu code then send the
 * exposed trigger IDs to move it along. States carry optional messages that ShowMessage routes to
 * TutorialDisplay, and pause requests go to Game. As an IGameFile registered with the user save,
 * Write stores a finished flag plus a section entry state, and Read rebuilds the machine and
 * resumes from that state.
 */
using UnityEngine;

/// <summary>
/// Zombie Toss tutorial.
/// 
/// This is a concrete implementation of a tutorial, designed to run within the context of the
/// Zombie Toss game.
/// </summary>
public class ZombieTossTutorial : Tutorial, IGameFile
{
	/// <summary>
	/// Trigger and state IDs stay null until OnLoad assigns them, so every public getter below
	/// returns null before the tutorial is loaded.
	/// </summary>
	private TutorialID gaugeLevelTrigger = null;
	private TutorialID targetStartedToFallTrigger = null;
	private TutorialID endLevelTrigger = null;
	private TutorialID startLevelTrigger = null;
	private TutorialID nonComboKillTrigger = null;
	private TutorialID comboKillTrigger = null;
	private TutorialID gaugeUsedTrigger = null;
	private TutorialID gaugeReachedFirstRewardTrigger = null;
	private TutorialID forceGaugeDoneTrigger = null;
	private TutorialID waveOverTrigger = null;
	private TutorialID lastCurrencyIconGoneTrigger = null;
	private TutorialID onMessageCloseTrigger = null;
	private TutorialID firstLevelTrigger = null;
	private TutorialID managePlayerDeathTrigger = null;
	private TutorialID playerWonTrigger = null;
	private TutorialID chaptersScrollFinishedTrigger = null;
	private TutorialID firstChapterMenuOpenedTrigger = null;
	private TutorialID firstChapterMenuClosedToMenuTrigger = null;
	private TutorialID chapter1Level1ChosenTrigger = null;
	private TutorialID chapter1CompleteTrigger = null;
	private TutorialID chapter2Level1ChosenTrigger = null;
	private TutorialID secondChapterMenuOpenedTrigger = null;
	private TutorialID secondChapterMenuClosedToMenuTrigger = null;
    private TutorialID waitForGaugeLevelState = null;
	private TutorialID firstGaugeLevelState = null;
	private TutorialID cutForFirstComboState = null;
	private TutorialID firstComboSuccessState = null;
	private TutorialID waitForPeakAfterComboFailState = null;
	private TutorialID cutForFirstComboAgainState = null;
	private TutorialID gaugeFullState = null;
	private TutorialID waitForGaugeUseState = null;
	private TutorialID waitForGaugeUseDoneState = null;
	private TutorialID gaugeUseDoneState = null;
	private TutorialID waitForChapter1CompleteState = null;
	private TutorialID waitForPeakState = null;
	private TutorialID firstLevelGameEndState = null;
	private TutorialID waitForFirstLevelState = null;
	private TutorialID startFirstLevelState = null;
	private TutorialID waitForGaugePeakState = null;
	private TutorialID waitForChaptersScrollInState = null;
	private TutorialID chaptersScrollInFinishedState = null;
	private TutorialID chaptersScrollInFinishedStateTwo = null;
	
	private TutorialID showFirstChapterState = null;
	private TutorialID showFirstLevelState = null;
	private TutorialID waitForChaptersScrollInChapter2State = null;
	private TutorialID showSecondChapterState = null;
	private TutorialID showFirstLevelStateForSecondChapter = null;
	private TutorialID chapter2Level1ChosenState = null;

    /// <summary>
    /// The constructor is private so that Instance is the only way to obtain the tutorial.
    /// </summary>
    private ZombieTossTutorial() { }
    private static ZombieTossTutorial instance = null;
    private static readonly object padlock = new object();
	
	// Triggers - sent by external objects to inform the tutorial that something has happened that it might want to
	// take notice of.
	public TutorialID GaugeLevelTrigger {
		get { return gaugeLevelTrigger; }
	}
	public TutorialID TargetStartedToFallTrigger {
		get { return targetStartedToFallTrigger; }
	}
	public TutorialID EndLevelTrigger {
		get { return endLevelTrigger; }
	}
	public TutorialID StartLevelTrigger {
		get { return startLevelTrigger; }
	}
	public TutorialID NonComboKillTrigger {
		get { return nonComboKillTrigger; }
	}
	public TutorialID ComboKillTrigger {
		get { return comboKillTrigger; }
	}
	public TutorialID GaugeUsedTrigger {
		get { return gaugeUsedTrigger; }
	}
	public TutorialID GaugeReachedFirstRewardTrigger {
		get { return gaugeReachedFirstRewardTrigger; }
	}
	public TutorialID ForceGaugeDoneTrigger {
		get { return forceGaugeDoneTrigger; }
	}
	public TutorialID WaveOverTrigger {
		get { return waveOverTrigger; }
	}
	public TutorialID LastCurrencyIconGoneTrigger {
		get { return lastCurrencyIconGoneTrigger; }
	}
	public TutorialID OnMessageCloseTrigger {
		get { return onMessageCloseTrigger; }
	}
	public TutorialID FirstLevelTrigger {
		get { return firstLevelTrigger; }
	}
	public TutorialID ManagePlayerDeathTrigger {
		get { return managePlayerDeathTrigger; }
	}
	public TutorialID PlayerWonTrigger {
		get { return playerWonTrigger; }
	}
	public TutorialID ChaptersScrollFinishedTrigger {
		get { return chaptersScrollFinishedTrigger; }
	}
	public TutorialID FirstChapterMenuOpenedTrigger {
		get { return firstChapterMenuOpenedTrigger; }
	}
	public TutorialID FirstChapterMenuClosedToMenuTrigger {
		get { return firstChapterMenuClosedToMenuTrigger; }
	}
	public TutorialID Chapter1Level1ChosenTrigger {
		get { return chapter1Level1ChosenTrigger; }
	}
	public TutorialID Chapter1CompleteTrigger {
		get { return chapter1CompleteTrigger; }
	}
	public TutorialID Chapter2Level1ChosenTrigger {
		get { return chapter2Level1ChosenTrigger; }
	}
	public TutorialID SecondChapterMenuOpenedTrigger {
		get { return secondChapterMenuOpenedTrigger; }
	}
	public TutorialID SecondChapterMenuClosedToMenuTrigger {
		get { return secondChapterMenuClosedToMenuTrigger; }
	}
	
	// States - the values of this instance's state machine
	public TutorialID WaitForGaugeLevelState {
		get { return waitForGaugeLevelState; }
	}
	public TutorialID FirstGaugeLevelState {
		get { return firstGaugeLevelState; }
	}
	public TutorialID CutForFirstComboState {
		get { return cutForFirstComboState; }
	}
	public TutorialID FirstComboSuccessState {
		get { return firstComboSuccessState; }
	}
	public TutorialID WaitForPeakAfterComboFailState {
		get { return waitForPeakAfterComboFailState; }
	}
	public TutorialID CutForFirstComboAgainState {
		get { return cutForFirstComboAgainState; }
	}
	public TutorialID GaugeFullState {
		get { return gaugeFullState; }
	}
	public TutorialID WaitForGaugeUseState {
		get { return waitForGaugeUseState; }
	}
	public TutorialID WaitForGaugeUseDoneState {
		get { return waitForGaugeUseDoneState; }
	}
	public TutorialID GaugeUseDoneState {
		get { return gaugeUseDoneState; }
	}
	public TutorialID WaitForChapter1CompleteState {
		get { return waitForChapter1CompleteState; }
	}
	public TutorialID WaitForPeakState {
		get { return waitForPeakState; }
	}
	public TutorialID FirstLevelGameEndState {
		get { return firstLevelGameEndState; }
	}
	public TutorialID WaitForFirstLevelState {
		get { return waitForFirstLevelState; }
	}
	public TutorialID Chapter2Level1ChosenState {
		get { return chapter2Level1ChosenState; }
	}
	
	// Singleton accessor
	public static ZombieTossTutorial Instance
	{
	    get
	    {
	        // The lock is taken before the null check, so concurrent first calls still create just
	        // one instance.
	        lock (padlock)
	        {
	            if (instance == null)
	            {
	                instance = new ZombieTossTutorial();
	            }
	            return instance;
	        }
	    }
	}
	
	// A variation of the base class' AddState() method that takes one additional argument (restartState) that causes a
	// state transition from the newly created state to be added - this transition will be performed if the
	// endLevelTrigger trigger is sent (i.e. the round is lost or the player quits the round forcibly).
	private TutorialID AddRestartOnEndState (string inName, TutorialID restartState, StateBase inStateBase,
		string inMessage, Vector3 inMessageStartPos, Vector3 inMessageEndPos, bool inUserCloseMessage,
		bool inPauseGameOnMessage)
	{
		// The restart transition is added only when the base class returns a state ID; a null
		// result is passed back unchanged.
		TutorialID newStateID = AddState(inName, inStateBase, inMessage, inMessageStartPos, inMessageEndPos,
			inUserCloseMessage, inPauseGameOnMessage);
		if (newStateID != null) {
			// This reads endLevelTrigger at call time, so OnLoad must create every trigger before
			// any state that uses this helper.
			AddStateTransition(newStateID, restartState, endLevelTrigger, false);
		}
		return newStateID;
	}
	
	// Load implementation to create the state machine instance.
    protected override void OnLoad()
    {
		// Triggers are registered first because the transitions and AddRestartOnEndState calls
		// below read these fields.
		gaugeLevelTrigger = AddTrigger("GaugeLevelTrigger");
		targetStartedToFallTrigger = AddTrigger("TargetStartedToFallTrigger");
		endLevelTrigger = AddTrigger("EndLevelTrigger");
		startLevelTrigger = AddTrigger("StartLevelTrigger");
		comboKillTrigger = AddTrigger("ComboKillTrigger");
		nonComboKillTrigger = AddTrigger("NonComboKillTrigger");
		gaugeReachedFirstRewardTrigger = AddTrigger("GaugeReachedFirstRewardTrigger");
		gaugeUsedTrigger = AddTrigger("GaugeUsedTrigger");
		forceGaugeDoneTrigger = AddTrigger("ForceGaugeDoneTrigger");
		waveOverTrigger = AddTrigger("WaveOverTrigger");
		lastCurrencyIconGoneTrigger = AddTrigger("lastCurrencyIconGoneTrigger");
		onMessageCloseTrigger = AddTrigger("OnMessageCloseTrigger");
		firstLevelTrigger = AddTrigger("FirstLevelTrigger");
		managePlayerDeathTrigger = AddTrigger("ManagePlayerDeathTrigger");
		playerWonTrigger = AddTrigger("PlayerWonTrigger");
		chaptersScrollFinishedTrigger = AddTrigger("ChaptersScrollFinishedTrigger");
		firstChapterMenuOpenedTrigger = AddTrigger("FirstChapterMenuOpenedTrigger");
		firstChapterMenuClosedToMenuTrigger = AddTrigger("FirstChapterMenuClosedToMenuTrigger");
		chapter1Level1ChosenTrigger = AddTrigger("Chapter1Level1ChosenTrigger");
		chapter1CompleteTrigger = AddTrigger("Chapter1CompleteTrigger");
		chapter2Level1ChosenTrigger = AddTrigger("Chapter2Level1ChosenTrigger");
		secondChapterMenuOpenedTrigger = AddTrigger("SecondChapterMenuOpenedTrigger");
		secondChapterMenuClosedToMenuTrigger = AddTrigger("SecondChapterMenuClosedToMenuTrigger");
		
		// Generic message positions that are used when creating states
		Vector3 zeroX16PosOffset = new Vector3(0.0f, -1.6f, 0.0f);
		// Most states use zeroX16PosOffset as the start position and zero as the end. The three
		// peak-wait states end at yPosOffset instead, and the gauge one also starts from
		// lessX5PosOffset.
		Vector3 zero = Vector3.zero;
		Vector3 lessX5PosOffset = new Vector3(-0.525f, -1.6f, 0.0f);
		Vector3 yPosOffset = new Vector3(0.0f, -0.575f, 0.0f);
		
		// Intro states, shown on the chapter menu before the first level is started.
        waitForChaptersScrollInState = AddState("WaitForChaptersScrollIn", null, null, zeroX16PosOffset, zero, true, false);
        // The two intro messages are chained: closing the first one moves to the second, and
        // closing that one moves to showFirstChapterState.
        chaptersScrollInFinishedState = AddState("ChaptersScrollInFinished", new FirstLaunchTutorialState(false),
		"先生你好，我是你的厨师投手！", zeroX16PosOffset, zero, true, false);
        chaptersScrollInFinishedStateTwo = AddState("ChaptersScrollInFinishedTwo", new FirstLaunchTutorialState(false),
		"快来！你会看到我的秘密\n末日食谱！", zeroX16PosOffset, zero, true, false);
		
		// ShowChapterState receives 0 here and 1 for the second chapter state further down.
		showFirstChapterState = AddState("ShowFirstChapterState", new ShowChapterState(true, 0), null, zeroX16PosOffset,
			zero, true, false);
		showFirstLevelState = AddState("ShowFirstLevel", new ShowFirstLevelState(true), null, zeroX16PosOffset, zero,
			true, false);
		// Menu flow into this bit, and the waitForFirstLevelState state will last until the game is started
		// from that menu
		AddStateTransition(waitForChaptersScrollInState, chaptersScrollInFinishedState, chaptersScrollFinishedTrigger, false); //Chapters scrolled in for 1st time
		
		AddStateTransition(chaptersScrollInFinishedState, chaptersScrollInFinishedStateTwo, onMessageCloseTrigger, false);
		
		AddStateTransition(chaptersScrollInFinishedStateTwo, showFirstChapterState, onMessageCloseTrigger, false);
		
		AddStateTransition(showFirstChapterState, showFirstLevelState, firstChapterMenuOpenedTrigger, false);
		// The chapter menu and its level view can be toggled back and forth any number of times
		// until level 1 of chapter 1 is chosen.
		AddStateTransition(showFirstLevelState, showFirstChapterState, firstChapterMenuClosedToMenuTrigger, false);
		
		// This state is the entry of the first-level section and the fallback that every
		// first-level restart state returns to. Write also uses its ID as a section boundary.
		waitForFirstLevelState = AddState("WaitForFirstLevel", null, null, zeroX16PosOffset, zero, true, false);
		// Choosing level 1 of chapter 1 leaves the menu part; the first-level states start only
		// when firstLevelTrigger arrives.
		AddStateTransition(showFirstLevelState, waitForFirstLevelState, chapter1Level1ChosenTrigger, false);
		
		
		// This state is reached from waitForFirstLevelState on firstLevelTrigger. ShowMessage
		// passes preForTransition as true for its message.
		startFirstLevelState = AddState("StartFirstLevel", new FirstLevelIntroState(true,false,false,false,false), "看！前面一群疯狂的亡灵！",
			zeroX16PosOffset, zero, true, true);
		
		// First level states - ending the level returns to waitForFirstLevelState.
		Tutorial.TutorialID firstLevelShowMeatGaugeState = AddRestartOnEndState("FirstLevelShowMeatGauge", waitForFirstLevelState, new FirstLevelShowMeatGaugeState(true, false, false, false, false), "切僵尸收集肉！",
			zeroX16PosOffset, zero, true, true);
		// Play-to-win has no message. It branches to the death message on managePlayerDeathTrigger
		// or to the end screen on playerWonTrigger.
		Tutorial.TutorialID firstLevelPlayToWinState = AddRestartOnEndState("FirstLevelPlayToWin", waitForFirstLevelState, new FirstLevelTutorialState(), null, zeroX16PosOffset,
			zero, false, false);
		Tutorial.TutorialID firstLevelPlayerDieState = AddRestartOnEndState("FirstLevelPlayerDie", waitForFirstLevelState,
			new FirstLevelPlayerDieState(), "哎哟，你需要抗菌剂！记得关注生命条！", zeroX16PosOffset, zero, true, true);
		// This uses plain AddState, so endLevelTrigger here does not restart the level. Both
		// closing the message and ending the level go to waitForGaugeLevelState.
		firstLevelGameEndState = AddState("FirstLevelGameEndState", new FirstLevelShowEndScreenState(), "收集的肉越多，你的钥匙和\n金钱就越多！",
			zeroX16PosOffset, zero, true, true);
		
		// Parent state of the gauge tutorial, reached once the first level has been won.
        waitForGaugeLevelState = AddState("WaitForGaugeLevel", null, null, zeroX16PosOffset, zero, true, false);
		AddStateTransition(waitForFirstLevelState, startFirstLevelState, firstLevelTrigger, false);
		
		// Each early first-level step advances when its message is closed, so the meat gauge
		// message follows the level intro message.
		AddStateTransition(startFirstLevelState, firstLevelShowMeatGaugeState, onMessageCloseTrigger, false);
		AddStateTransition(firstLevelShowMeatGaugeState, firstLevelPlayToWinState, onMessageCloseTrigger, false);
		// A death shows its message and, once closed, returns to play-to-win within the same
		// level. For example: die, close, keep playing, then win to reach the end screen.
		AddStateTransition(firstLevelPlayToWinState, firstLevelPlayerDieState, managePlayerDeathTrigger, false);
		AddStateTransition(firstLevelPlayToWinState, firstLevelGameEndState, playerWonTrigger, false);
		AddStateTransition(firstLevelPlayerDieState, firstLevelPlayToWinState, onMessageCloseTrigger, false);
		// Whether the end message is closed or the level is left, move on to the gauge tutorial states.
		AddStateTransition(firstLevelGameEndState, waitForGaugeLevelState, onMessageCloseTrigger, false);
		AddStateTransition(firstLevelGameEndState, waitForGaugeLevelState, endLevelTrigger, false);
		
		// Every gauge state from here to gaugeUseDoneState uses AddRestartOnEndState. Leaving or
		// losing the level midway drops back to waitForGaugeLevelState, and the sequence replays
		// from firstGaugeLevelState on the next gaugeLevelTrigger.
		firstGaugeLevelState = AddRestartOnEndState("FirstGaugeLevel", waitForGaugeLevelState,
			new GaugeTutorialState(false,true,false,true, false), null, zeroX16PosOffset, zero, false, false);
		
		cutForFirstComboState = AddRestartOnEndState("CutForFirstCombo", waitForGaugeLevelState, new GaugeStateCutForFirstCombo(true, false, false, true, false)
		, null, zeroX16PosOffset, zero, false, false);
		
		// Two separate wait states record whether the last cut was a combo, so the same
		// waveOverTrigger leads either to success or to a retry.
		Tutorial.TutorialID waitForWaveOverComboSuccess = AddRestartOnEndState("WaitForWaveOverComboSuccess", waitForGaugeLevelState, new GaugeTutorialState(), null, zeroX16PosOffset,
		zero, true, false);
		
		Tutorial.TutorialID waitForWaveOverComboFail = AddRestartOnEndState("WaitForWaveOverComboFail", waitForGaugeLevelState, new GaugeTutorialState(), null, zeroX16PosOffset,
		zero, true, false);
		
		
		// Waits for the zombies to reach the peak of their arc
		Tutorial.TutorialID waitForPeakStateZombies = AddRestartOnEndState("WaitForPeakState", waitForGaugeLevelState, new GaugeTutorialState(false,true,false,true,false), "通过一次杀掉\n3个或者更多的\n僵尸积累超级攻击！",
			zeroX16PosOffset, yPosOffset, false, false);
		// This time we ask the player to slice quickly after the throw to get the combo
		waitForPeakAfterComboFailState = AddRestartOnEndState("WaitForPeakAfterComboFail", waitForGaugeLevelState, new GaugeTutorialState(false,true,false,true,false), "再试一下，\n一刀把他们3个\n都杀掉！",
			zeroX16PosOffset, yPosOffset, false, false);
		
		firstComboSuccessState = AddRestartOnEndState("FirstComboSuccess", waitForGaugeLevelState, new GaugeTutorialState(false, false, false, true, false), null, zeroX16PosOffset,
			zero, false, false);
		// Another chance at the combo after a failed one
		cutForFirstComboAgainState = AddRestartOnEndState("CutForFirstComboAgain", waitForGaugeLevelState, new GaugeStateCutForFirstCombo(true, false, false, true, false), null,
			zeroX16PosOffset, zero, false, false);
		
		gaugeFullState = AddRestartOnEndState("GaugeFull", waitForGaugeLevelState, new GaugeStateUseGauge(true,true, true, true, true), null,
			zeroX16PosOffset, zero, false, false);
		
		// This state starts from the shifted lessX5PosOffset position and gets the 500 by 200 size
		// override in ShowMessage.
		waitForGaugePeakState = AddRestartOnEndState("WaitForGaugePeakState", waitForGaugeLevelState, new GaugeTutorialState(false, true, true, true, true), "点击发起超级攻击",
			lessX5PosOffset, yPosOffset, false, false);
		waitForGaugeUseState = AddRestartOnEndState("WaitForGaugeUse", waitForGaugeLevelState, new GaugeStateWaitForUseGauge(true, true, true, false, true), null,
			zeroX16PosOffset, zero, false, false);
		
		waitForGaugeUseDoneState = AddRestartOnEndState("WaitForGaugeUseDone", waitForGaugeLevelState, new GaugeStateGaugeUsed(false, true, false, false, true), null,
		zeroX16PosOffset, zero, true, false);
		
		gaugeUseDoneState = AddRestartOnEndState("GaugeUseDone", waitForGaugeLevelState, new GaugeStateGaugeUseDone(true, false, false, false, false), "连击和超级攻击让你赚取\n更多的肉和金钱",
			zeroX16PosOffset, zero, true, true);
		
		// This uses plain AddState, so once the gauge tutorial is done, ending a level no longer
		// sends it back.
		waitForChapter1CompleteState = AddState("WaitForChapter1Complete", new GaugeStatesOver(), null, zeroX16PosOffset, zero, false, false);
		
		
		// Gauge tutorial flow - every state falls back to waitForGaugeLevelState when the level ends.
		AddStateTransition(waitForGaugeLevelState, firstGaugeLevelState, gaugeLevelTrigger, false); // combat started

		// This uses the inherited stateChangedTrigger rather than one registered in this method,
		// as does the gaugeFullState transition below.
		AddStateTransition(firstGaugeLevelState, waitForPeakStateZombies, stateChangedTrigger, false);// combat core
		// CutForFirstComboState is the property over the same field as cutForFirstComboState.
		AddStateTransition(waitForPeakStateZombies, CutForFirstComboState, targetStartedToFallTrigger, true);
		// A non-combo kill goes to waitForWaveOverComboFail, and waveOverTrigger then shows the
		// retry message. The next fall enters cutForFirstComboAgainState, whose two transitions
		// repeat this loop until a combo kill reaches the success path.
		AddStateTransition(cutForFirstComboState, waitForWaveOverComboFail, nonComboKillTrigger, false);
		AddStateTransition(cutForFirstComboState, waitForWaveOverComboSuccess, comboKillTrigger, false);
		AddStateTransition(waitForWaveOverComboSuccess, firstComboSuccessState, waveOverTrigger, false);
		AddStateTransition(waitForWaveOverComboFail, waitForPeakAfterComboFailState, waveOverTrigger, false);
		AddStateTransition(waitForPeakAfterComboFailState, cutForFirstComboAgainState, targetStartedToFallTrigger, true);
		AddStateTransition(cutForFirstComboAgainState, waitForWaveOverComboFail, nonComboKillTrigger, false);
		AddStateTransition(cutForFirstComboAgainState, waitForWaveOverComboSuccess, comboKillTrigger, false);

		// The gauge part starts only when the gauge reaches its first reward level after a
		// successful combo.
		AddStateTransition(firstComboSuccessState, gaugeFullState, gaugeReachedFirstRewardTrigger, false); 
		
		AddStateTransition(gaugeFullState, waitForGaugePeakState, stateChangedTrigger, false);
		// As with the two combo peaks, this fall transition passes true as its last argument,
		// unlike the other transitions.
		AddStateTransition(waitForGaugePeakState, waitForGaugeUseState, targetStartedToFallTrigger, true);
		AddStateTransition(waitForGaugeUseState, waitForGaugeUseDoneState, gaugeUsedTrigger, false);
		// gaugeUsedTrigger only reaches waitForGaugeUseDoneState; forceGaugeDoneTrigger is what
		// ends the gauge-use wait.
		AddStateTransition(waitForGaugeUseDoneState, gaugeUseDoneState, forceGaugeDoneTrigger, false);
		
		AddStateTransition(gaugeUseDoneState, waitForChapter1CompleteState, onMessageCloseTrigger, false); // End of 1st chapter

		// hand off to chapter 2
		waitForChaptersScrollInChapter2State = AddState("WaitForChaptersScrollInChapter2", null, null, zeroX16PosOffset,
			zero, true, false);
		
		showSecondChapterState = AddState("ShowSecondChapterState", new ShowChapterState(true, 1), null,
			zeroX16PosOffset, zero, true, false);
		
		showFirstLevelStateForSecondChapter = AddState("ShowFirstLevelForSecondChapter", new ShowFirstLevelState(true),
			null, zeroX16PosOffset, zero, true, false);
		
		chapter2Level1ChosenState = AddState("Chapter2Level1Chosen", null, null, zeroX16PosOffset,
			zero, true, false);
		
		// chapter1CompleteTrigger is the only way out of waitForChapter1CompleteState. The chapter
		// 2 states below repeat the chapter menu flow without any messages.
		AddStateTransition(waitForChapter1CompleteState, waitForChaptersScrollInChapter2State, chapter1CompleteTrigger, false);
		// chaptersScrollFinishedTrigger is reused: from waitForChaptersScrollInState it starts the
		// intro, and from here it starts the chapter 2 hand-off.
		AddStateTransition(waitForChaptersScrollInChapter2State, showSecondChapterState, chaptersScrollFinishedTrigger,
			false); //Chapters scrolled from chapter 1 -> 2
		AddStateTransition(showSecondChapterState, showFirstLevelStateForSecondChapter,
			secondChapterMenuOpenedTrigger, false);
		AddStateTransition(showFirstLevelStateForSecondChapter, showSecondChapterState,
			secondChapterMenuClosedToMenuTrigger, false);
		// This uses the public property, which returns the same chapter2Level1ChosenTrigger field.
		AddStateTransition(showFirstLevelStateForSecondChapter, chapter2Level1ChosenState,
			Chapter2Level1ChosenTrigger, false);
		
		// Read can override this start, since it calls SetStartingState with a saved name after
		// Load.
		SetStartingState(waitForChaptersScrollInState);
		// Until IsFinished is true, Write saves any state from the chapter 2 hand-off onward, this
		// one included, as waitForChaptersScrollInChapter2State.
		SetEndingState(chapter2Level1ChosenState);
    }

	// Game-specific implementations - message display goes through the TutorialDisplay singleton and pausing
	// through the Game singleton.
	
    protected override void OnStart()
    {

    }

    protected override void OnPause(bool inPaused)
    {
		
    }
	
	protected override void ShowMessage (string inMessage, TutorialID inForState, Vector3 inStartPos,
		Vector3 inEndPos, bool allowUserClose, TutorialDisplayCompleteDelegate inCallback)
	{
		TutorialDisplay tutorialDisplay = TutorialDisplay.Instance;
		Vector2 size = Vector2.zero;
		bool preForTransition = false;
		// With no display or an empty message, nothing is shown and the callback is invoked at
		// once with the state. This applies, for example, to every state created with a null
		// message.
		if (tutorialDisplay == null || string.IsNullOrEmpty(inMessage)) {
			if (inCallback != null) {
				inCallback(inForState);
			}
			return;
		}
		// Only the start-of-first-level state and the first intro message state open with
		// preForTransition set.
		if (inForState == startFirstLevelState || inForState == chaptersScrollInFinishedState) {
			preForTransition = true;
		}
		// Just a few messages are different sizes, using custom sizes
		if (inForState == waitForGaugePeakState || inForState == waitForGaugeUseState) {
			// A zero size selects the overload without a size; only the two gauge prompts get a
			// 500 by 200 box.
			size = new Vector2(500, 200);
		}
		if (size != Vector2.zero) {
			tutorialDisplay.Open(inMessage, inForState, inEndPos, inStartPos, allowUserClose, preForTransition, size, inCallback);
		} else {
			tutorialDisplay.Open(inMessage, inForState, inEndPos, inStartPos, allowUserClose, preForTransition, inCallback);
		}
	}
	
	protected override void CloseMessage ()
	{
		TutorialDisplay tutorialDisplay = TutorialDisplay.Instance;
		if (tutorialDisplay == null) {
			return;
		}

		tutorialDisplay.Close();
	}

    protected override void PauseGame(bool inPaused)
    {
        Game game = Game.Instance;
        // This returns early when there is no Game or it is already in the requested state, so
        // PauseTheGame and UnPauseTheGame are only called when the request differs from isPaused.
        if (game == null || game.isPaused == inPaused)
        {
            return;
        }

        if (inPaused)
        {
            game.PauseTheGame();
        }
        else
        {
            // Unpausing from here always resumes with eResume.
            game.UnPauseTheGame(Game.ResumeState.eResume);
        }
    }
	
	// IGameFile interface implementation
	
	public string FileID ()
	{
		// This is the ID this object reports to the GameFile it is registered with.
		return "ZT_TUT";
	}
	
	// Write stores the current state collapsed to the first state of its section, so Read resumes from there.
	public void Read (GameFile.GameFileReader file)
	{
		// The layout is an int finished flag, followed by the saved state name only when the flag
		// is 0.
		int finished = file.ReadInt();
		string startingState = null;
		if (finished == 0) {
			startingState = file.ReadString();
		}
		// We reset the tutorial here, to avoid a lot of state transitions for states we're
		// going directly back to.
		Reset();
		// A finished save, or the disabled-tutorial preference, ends the tutorial without loading
		// the state machine.
		if (UIPreferences.IsDisableTutorial || startingState == null) {
			Finish();
			return;
		}
		if (!UIPreferences.IsDisableTutorial) {
			// Loading comes before SetStartingState, which receives the name that Write took from
			// GetStringID.
			Load(null);
			SetStartingState(startingState);
			Start();
		}
	}
	
	public void Write (GameFile.GameFileWriter file)
	{
		// A finished tutorial writes only the flag, so Read sees a non-zero value and reads no
		// name.
		file.Write(IsFinished ? 1 : 0);
		if (IsFinished) {
			return;
		}
		string startingState = null;
		TutorialID currentStateID = GetCurrentStateID();
		if (currentStateID != null) {
			// States with a positive int ID are collapsed to their section entry by comparing IDs
			// with boundary states. For example, an ID between those of waitForFirstLevelState and
			// firstLevelGameEndState saves as waitForFirstLevelState, while firstLevelGameEndState
			// itself saves as waitForGaugeLevelState.
			if (currentStateID.GetIntID() > 0) {
				if (currentStateID.GetIntID() < waitForFirstLevelState.GetIntID()) {
					currentStateID = waitForChaptersScrollInState;
				} else if (currentStateID.GetIntID() < firstLevelGameEndState.GetIntID()) {
					currentStateID = waitForFirstLevelState;
				} else if (currentStateID.GetIntID() < waitForChapter1CompleteState.GetIntID()) {
					currentStateID = waitForGaugeLevelState;
				} else if (currentStateID.GetIntID() < waitForChaptersScrollInChapter2State.GetIntID()) {
					currentStateID = waitForChapter1CompleteState;
				} else {
					currentStateID = waitForChaptersScrollInChapter2State;
				}
			}
			// A non-positive ID skips the collapsing, and that state's own name is saved.
			startingState = currentStateID.GetStringID();
		}
		// With no current state, an empty name is written so that Read always finds a string after
		// a 0 flag.
		if (startingState == null) {
			startingState = string.Empty;
		}
		file.Write(startingState);
	}
	
	public void OnFailToLoad ()
	{
		// Treat it as a new game and start the tutorial from its default starting state.
		if (!UIPreferences.IsDisableTutorial) {
			// This uses the same disabled-tutorial check as Read, but applies no saved name, so
			// the machine starts from the state OnLoad set with SetStartingState.
			Load(null);
			Start();
		}
	}
	
	public void OnFailToSave ()
	{
	}
	
	public bool VersionCheck (int v)
	{
		// Only data written with version 0 is accepted.
		return v == FileVersion();
	}
	
	public short FileVersion ()
	{
		return 0;
	}
}
