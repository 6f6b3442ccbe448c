/*
 * Tutorial states for the first launch and the first levels, each built on Tutorial.StateBase.
 * Entering a state changes global input, UI, game or physics settings, and leaving undoes them.
 * Every override calls its base first, so subclass changes layer over the base ones.
 * FirstLaunchTutorialState only toggles input, and its subclasses point the tutorial arrow at menu
 * items. ZombieTossGameTutorialState applies five gameplay flags set at construction, and its
 * subclasses add arrows, intro countdown control, health and score resets, and analytics
 * checkpoints.
 */
using UnityEngine;

public class FirstLaunchTutorialState : Tutorial.StateBase 
{
	/// <summary>
	/// Input state this tutorial step requires.
	/// </summary>
	private bool enableInput;
	private bool inputOrriginalState;
	
	/// <summary>
	/// inEnableInput sets the input state that holds while this step is active.
	/// </summary>
	public FirstLaunchTutorialState(bool inEnableInput) 
	{
		enableInput = inEnableInput;
	}
	
	public override void _OnStateEnter(Tutorial.TutorialID inFromStateID) 
	{
		base._OnStateEnter(inFromStateID);
		
		// The prior input state is saved so leaving can restore it.
		inputOrriginalState = InputManager.InputEnabled;
		if(inputOrriginalState != enableInput)
		{
			InputManager.InputEnabled = enableInput;
		}
	}
	
	public override void _OnStateLeave(Tutorial.TutorialID inToStateID) 
	{
		base._OnStateLeave(inToStateID);
		
		// Restores input only if entering changed it and nothing has changed it since; otherwise
		// the current value is kept.
		if(inputOrriginalState != enableInput)
		{
			if(InputManager.InputEnabled == enableInput)
			{
				InputManager.InputEnabled = inputOrriginalState;
			}
		}
	}
}


/// <summary>
/// Points the tutorial arrow at the first menu entry of a chapter, reparenting the arrow so it
/// follows that entry.
/// </summary>
public class ShowChapterState : FirstLaunchTutorialState
{
	private Transform arrowOrriginalParent;
	private int numChapter;
	
	public ShowChapterState(bool inEnableInput, int inNumChapter) : base (inEnableInput) 
	{
		numChapter = inNumChapter;
	}
	
	public override void _OnStateEnter(Tutorial.TutorialID inFromStateID) 
	{       
		base._OnStateEnter(inFromStateID);
		
		TutorialDisplay tutorialDisplay = TutorialDisplay.Instance;
		if(tutorialDisplay != null)
		{
			Vector3 arrowPosTo = Vector3.zero;
			
			GUIManager guiManager = GUIManager.Instance;
			if(guiManager != null)
			{
				ChapterMenuTitleObj chapterTitle = guiManager.GetFirstChapterMenuObj(numChapter);
				if(chapterTitle != null)
				{
					// Offsets upward by the sprite's width (bounds size.x), then the arrow is
					// flipped 180 degrees about Z to point down at the title.
					arrowPosTo = chapterTitle.sprite.transform.position + new Vector3(0.0f, chapterTitle.sprite.GetBounds().size.x, 0.0f);
					
					arrowOrriginalParent = tutorialDisplay.arrow.transform.parent;
					// Unity keeps the world transform when reparenting, so the local scale is
					// forced back to one under the new parent.
					tutorialDisplay.arrow.transform.parent = chapterTitle.transform;
					tutorialDisplay.arrow.transform.localScale = Vector3.one;
					
					tutorialDisplay.ActivateArrow(arrowPosTo, Quaternion.Euler(0.0f, 0.0f, 180.0f), 0.3f);
				}
			}
		}
	}
	
	public override void _OnStateLeave(Tutorial.TutorialID inToStateID) 
	{
		base._OnStateLeave(inToStateID);
		
		TutorialDisplay tutorialDisplay = TutorialDisplay.Instance;
		if(tutorialDisplay != null)
		{
			// Restores the parent saved on enter before dismissing the arrow.
			tutorialDisplay.arrow.transform.parent = arrowOrriginalParent;
			tutorialDisplay.arrow.transform.localScale = Vector3.one;
			tutorialDisplay.DismissArrow();
		}
	}
}


/// <summary>
/// Points an upright arrow at the first level select tile, placed below the tile by its background
/// height plus the arrow's own height.
/// </summary>
public class ShowFirstLevelState : FirstLaunchTutorialState
{
	public ShowFirstLevelState(bool inEnableInput) : base (inEnableInput)
	{
	
	}
	
	public override void _OnStateEnter(Tutorial.TutorialID inFromStateID) 
	{
		base._OnStateEnter(inFromStateID);
		
		TutorialDisplay tutorialDisplay = TutorialDisplay.Instance;
		if(tutorialDisplay != null)
		{
			Vector3 arrowPosTo = Vector3.zero;
			
			GUIManager guiManager = GUIManager.Instance;
			if(guiManager != null)
			{
				LevelSelectTile levelSelectTile = guiManager.GetLevelSelectTile(0);
				if(levelSelectTile != null)
				{
					arrowPosTo = levelSelectTile.transform.position - new Vector3(0.0f, levelSelectTile.background.GetBounds().size.y + tutorialDisplay.arrow.GetBounds().size.y, 0.0f);
					
					tutorialDisplay.ActivateArrow(arrowPosTo, Quaternion.Euler(0.0f, 0.0f, 0.0f), 0.3f);
				}
			}
		}
	}
		
	public override void _OnStateLeave(Tutorial.TutorialID inToStateID) 
	{
		base._OnStateLeave(inToStateID);
		
		TutorialDisplay tutorialDisplay = TutorialDisplay.Instance;
		if(tutorialDisplay != null)
		{
			tutorialDisplay.DismissArrow();
		}
		
		// Logs the chapter 2 checkpoint only when the next state is the chapter 2 level 1 choice.
		if ( inToStateID.GetIntID() == ZombieTossTutorial.Instance.Chapter2Level1ChosenState.GetIntID() ) {
			Analytics.LogEvent( "tutorial_checkpoint", "name", "start chapter 2 level 1" );
		}
	}
}


/// <summary>
/// Turns off the game's death handling and its death background while the tutorial runs. Leaving
/// sets both back to true rather than to their earlier values.
/// </summary>
public class FirstLevelTutorialState : ZombieTossGameTutorialState
{
	public FirstLevelTutorialState(
		bool inPauseGameMode, 
		bool inCanNotCutTargets, 
		bool inStopGaugeDrainOverTime, 
		bool inDisableGaugeButton, 
		bool inDisableWeapon) : 
			base (inPauseGameMode, inCanNotCutTargets, inStopGaugeDrainOverTime, inDisableGaugeButton, inDisableWeapon) {}
	
	public FirstLevelTutorialState() : 
			base (false, false, false, false, false) {}
			
	public override void _OnStateEnter(Tutorial.TutorialID inFromStateID) 
	{
		base._OnStateEnter(inFromStateID);
				
		Game game = Game.Instance;
		if(game != null)
		{
			game.manageDeath = game.doDeathAlphaBackground = false;
		}				
	}

	public override void _OnStateLeave(Tutorial.TutorialID inToStateID) 
	{
		base._OnStateLeave(inToStateID);
		
		Game game = Game.Instance;
		if(game != null)
		{
			game.manageDeath = game.doDeathAlphaBackground = true;
		}		
	}
}

/// <summary>
/// Suppresses the level intro countdown during this step and logs the chapter 1 start checkpoint.
/// </summary>
public class FirstLevelIntroState : FirstLevelTutorialState
{
	public FirstLevelIntroState(
		bool inPauseGameMode, 
		bool inCanNotCutTargets, 
		bool inStopGaugeDrainOverTime, 
		bool inDisableGaugeButton, 
		bool inDisableWeapon) : 
			base (inPauseGameMode, inCanNotCutTargets, inStopGaugeDrainOverTime, inDisableGaugeButton, inDisableWeapon) {}
			
	public FirstLevelIntroState() : 
			base (false, false, false, false, false) {}
		
	public override void _OnStateEnter(Tutorial.TutorialID inFromStateID) 
	{
		base._OnStateEnter(inFromStateID);
				
		Game game = Game.Instance;
		if(game != null)
		{
			game.doIntroCountdown = false;
		}

		Analytics.LogEvent( "tutorial_checkpoint", "name", "start chapter 1 level 1" );
	}
	
	public override void _OnStateLeave(Tutorial.TutorialID inToStateID) 
	{
		base._OnStateLeave(inToStateID);
				
		Game game = Game.Instance;
		if(game != null)
		{
			game.doIntroCountdown = true;
		}
	}
}

/// <summary>
/// Points an arrow below the meat gauge and holds back the intro countdown until this step ends.
/// </summary>
public class FirstLevelShowMeatGaugeState : FirstLevelTutorialState
{
	public FirstLevelShowMeatGaugeState(
		bool inPauseGameMode, 
		bool inCanNotCutTargets, 
		bool inStopGaugeDrainOverTime, 
		bool inDisableGaugeButton, 
		bool inDisableWeapon) : 
			base (inPauseGameMode, inCanNotCutTargets, inStopGaugeDrainOverTime, inDisableGaugeButton, inDisableWeapon) {}
			
	public FirstLevelShowMeatGaugeState() : 
			base (false, false, false, false, false) {}
		
	public override void _OnStateEnter(Tutorial.TutorialID inFromStateID) 
	{
		base._OnStateEnter(inFromStateID);
				
		TutorialDisplay tutorialDisplay = TutorialDisplay.Instance;
		if(tutorialDisplay != null)
		{
			Vector3 arrowPosTo = Vector3.zero;
			float gaugeBackgroundHeight = 0.0f;
			
			GUIManager guiManager = GUIManager.Instance;
			if(guiManager != null)
			{
				 arrowPosTo = guiManager.GetMeatGaugePos();
				 
				Bounds bounds = guiManager.GetMeatGaugeBounds();
				
				gaugeBackgroundHeight = bounds.size.y;
			}
			
			// If GUIManager is missing, the position stays at the origin, shifted down only by the
			// arrow height.
			arrowPosTo -= new Vector3(0.0f, gaugeBackgroundHeight + tutorialDisplay.arrow.GetBounds().size.y, 0.0f);
			
			tutorialDisplay.ActivateArrow(arrowPosTo, Quaternion.Euler(0.0f, 0.0f, 0.0f), 0.3f);
		}
		
		Game game = Game.Instance;
		if(game != null)
		{
			game.doIntroCountdown = false;
		}
	}
	
	public override void _OnStateLeave(Tutorial.TutorialID inToStateID) 
	{
		base._OnStateLeave(inToStateID);
		
		TutorialDisplay tutorialDisplay = TutorialDisplay.Instance;
		if(tutorialDisplay != null)
		{
			tutorialDisplay.DismissArrow();
		}
		
		Game game = Game.Instance;
		if(game != null)
		{
			game.doIntroCountdown = true;
			// The countdown was suppressed on enter, so leaving both re-enables it and starts it.
			game.StartIntroCountdown();
		}
	}
}

/// <summary>
/// Points an arrow below the health bar. Leaving resets health, score and the game mode so the
/// level can start over.
/// </summary>
public class FirstLevelPlayerDieState : FirstLevelTutorialState
{
	public FirstLevelPlayerDieState(
		bool inPauseGameMode, 
		bool inCanNotCutTargets, 
		bool inStopGaugeDrainOverTime, 
		bool inDisableGaugeButton, 
		bool inDisableWeapon) : 
			base (inPauseGameMode, inCanNotCutTargets, inStopGaugeDrainOverTime, inDisableGaugeButton, inDisableWeapon) {}
			
	public FirstLevelPlayerDieState() : 
			base (false, false, false, false, false) {}
		
	public override void _OnStateEnter(Tutorial.TutorialID inFromStateID) 
	{
		base._OnStateEnter(inFromStateID);
		
		TutorialDisplay tutorialDisplay = TutorialDisplay.Instance;
		if(tutorialDisplay != null)
		{
			Vector3 arrowPosTo = Vector3.zero;
			float backgroundHeight = 0.0f;
			
			GUIManager guiManager = GUIManager.Instance;
			if(guiManager != null)
			{
				arrowPosTo = guiManager.GetHealthBarPos();
				
				backgroundHeight = guiManager.GetHealthBarBounds().size.y;
			}
			
			arrowPosTo -= new Vector3(0.0f, backgroundHeight + tutorialDisplay.arrow.GetBounds().size.y, 0.0f);
			
			tutorialDisplay.ActivateArrow(arrowPosTo, Quaternion.Euler(0.0f, 0.0f, 0.0f), 0.3f);
		}
	}
	
	public override void _OnStateLeave(Tutorial.TutorialID inToStateID) 
	{
		base._OnStateLeave(inToStateID);
		
		Game game = Game.Instance;
		if(game != null)
		{
			// Passes CurrentHealth - TotalHealth, which is negative when health is below full,
			// e.g. 3 of 5 gives -2.
			game.RemoveHealth(game.CurrentHealth - game.TotalHealth);
			game.AddScore (-game.CurrentScore, true, true); // reset score to zero
		}
		
		GameMode gameMode = Game.Instance.gameMode;		
		if(gameMode != null)
		{
			// Clean up first, then re-initialize, so the mode restarts from a fresh state.
			gameMode.CleanUp();
			gameMode.Init(false);
		}
		
		TutorialDisplay tutorialDisplay = TutorialDisplay.Instance;
		if(tutorialDisplay != null)
		{
			tutorialDisplay.DismissArrow();
		}
	}
}

/// <summary>
/// Pauses the end screen's score count audio and blocks input while this step shows.
/// </summary>
public class FirstLevelShowEndScreenState : FirstLevelTutorialState
{
	public FirstLevelShowEndScreenState(
		bool inPauseGameMode, 
		bool inCanNotCutTargets, 
		bool inStopGaugeDrainOverTime, 
		bool inDisableGaugeButton, 
		bool inDisableWeapon) : 
			base (inPauseGameMode, inCanNotCutTargets, inStopGaugeDrainOverTime, inDisableGaugeButton, inDisableWeapon) {}
			
	public FirstLevelShowEndScreenState() : 
			base (false, false, false, false, false) {}
		
	public override void _OnStateEnter(Tutorial.TutorialID inFromStateID) 
	{
		base._OnStateEnter(inFromStateID);
				
		GUIManager guiManager = GUIManager.Instance;
		if(guiManager != null)
		{
			guiManager.PauseGameOverSuccessScoreCountAudio(true);
		}
		
		// usually there while the end is happening
		InputManager.InputEnabled = false;
	}
	
	public override void _OnStateLeave(Tutorial.TutorialID inToStateID) 
	{
		base._OnStateLeave(inToStateID);
		
		GUIManager guiManager = GUIManager.Instance;
		if(guiManager != null)
		{
			guiManager.PauseGameOverSuccessScoreCountAudio(false);
			// Input is re-enabled only when GUIManager exists, inside the same check as the audio.
			InputManager.InputEnabled = true;
		}



		Analytics.LogEvent( "tutorial_checkpoint", "name", "beat chapter 1 level 1" );
	}
}


/// <summary>
/// Applies up to five gameplay restrictions chosen at construction, and undoes them on leave.
/// </summary>
public class ZombieTossGameTutorialState : Tutorial.StateBase 
{
	private bool pauseGameMode;
	private bool canNotCutTargets;
	private bool stopGaugeDrainOverTime;
	private bool disableGaugeButton;
	private bool disableWeaponInput;
	/// <summary>
	/// Saved on enter so leaving restores the earlier currency drop setting, not a fixed value.
	/// </summary>
	private bool currencyDropsWereEnabled;
	
	public ZombieTossGameTutorialState(
		bool inPauseGameMode, 
		bool inCanNotCutTargets, 
		bool inStopGaugeDrainOverTime, 
		bool inDisableGaugeButton, 
		bool inDisableWeapon) :
			this() 
	{
		pauseGameMode = inPauseGameMode;
		canNotCutTargets = inCanNotCutTargets;
		stopGaugeDrainOverTime = inStopGaugeDrainOverTime;
		disableGaugeButton = inDisableGaugeButton;
		disableWeaponInput = inDisableWeapon;
	}
	
	public ZombieTossGameTutorialState() 
	{
		pauseGameMode = canNotCutTargets = stopGaugeDrainOverTime = disableGaugeButton = disableWeaponInput = false;
	}
	
	public override void _OnStateEnter(Tutorial.TutorialID inFromStateID) 
	{
		base._OnStateEnter(inFromStateID);
		
		if( Armory.Instance != null && disableWeaponInput )
		{	
			Armory.Instance.DisableWeaponInput(true);
		}
		
		if(GUIManager.Instance != null)
		{
			GUIManager.Instance.disableGaugeButton = disableGaugeButton;
		}
		
		Game game = Game.Instance;		
		if(game != null)
		{
			ForceGauge forceGauge = null;
			if(game.cutManager != null)
			{
				forceGauge = game.cutManager.forceGauge;
			}
			
			if(forceGauge != null)
			{
				forceGauge.forceStopDrainOverTime = stopGaugeDrainOverTime;
			}
		}
		
		if(canNotCutTargets)
		{
			// Stops collisions between the LightSaber and Targets layers, so targets can't be cut
			// during this step.
			Physics.IgnoreLayerCollision(LayerMask.NameToLayer("LightSaber"), LayerMask.NameToLayer("Targets"), true);
		}
		
		if(pauseGameMode)
		{
			GameMode gameMode = Game.Instance.gameMode;		
			if(gameMode != null)
			{
				gameMode.Pause(true);
			}
		}
		
		currencyDropsWereEnabled = Economy.CurrencyDropsEnabled;
		// Currency drops are always off during these states, whatever the flags say.
		Economy.CurrencyDropsEnabled = false;
	}
	
	public override void _OnStateLeave(Tutorial.TutorialID inToStateID) 
	{
		base._OnStateLeave(inToStateID);
		
		if(GUIManager.Instance != null)
		{
			// Gauge button and gauge drain are reset to false on leave, not to their values from
			// before enter.
			GUIManager.Instance.disableGaugeButton = false;
		}
		
		if( Armory.Instance != null && disableWeaponInput )
		{	
			Armory.Instance.DisableWeaponInput(false);
		}
		
		Game game = Game.Instance;		
		if(game != null)
		{
			ForceGauge forceGauge = null;
			if(game.cutManager != null)
			{
				forceGauge = game.cutManager.forceGauge;
			}
			
			if(forceGauge != null)
			{
				forceGauge.forceStopDrainOverTime = false;
			}
		}

		// Collision, weapon input and pause are undone only when the matching flag applied them on
		// enter.
		if(canNotCutTargets)
		{
			Physics.IgnoreLayerCollision(LayerMask.NameToLayer("LightSaber"), LayerMask.NameToLayer("Targets"), false);
		}
		
		if(pauseGameMode)
		{
			GameMode gameMode = Game.Instance.gameMode;		
			if(gameMode != null)
			{
				gameMode.Pause(false);
			}
		}
	
		Economy.CurrencyDropsEnabled = currencyDropsWereEnabled;
	}
}


/// <summary>
/// Sets up gauge practice: hides the HUD and the offscreen target effect, blocks health loss and
/// scoring, and loops the waves.
/// </summary>
public class GaugeTutorialState : ZombieTossGameTutorialState
{	
	public GaugeTutorialState(
		bool inPauseGameMode, 
		bool inCanNotCutTargets, 
		bool inStopGaugeDrainOverTime, 
		bool inDisableGaugeButton, 
		bool inDisableWeapon) : 
			base (inPauseGameMode, inCanNotCutTargets, inStopGaugeDrainOverTime, inDisableGaugeButton, inDisableWeapon) {}
	
	public GaugeTutorialState() : 
			base (false, false, false, false, false) {}

	public override void _OnStateEnter(Tutorial.TutorialID inFromStateID) 
	{
		base._OnStateEnter(inFromStateID);

		TargetOffscreenEffect.TurnEffectOff();

		Game game = Game.Instance;		
		if(game != null)
		{
			game.canRemoveHealth = false;
			game.canAddScore = false;
			game.loopWaves = true;
		}
		
		if(GUIManager.Instance != null)
		{
			GUIManager.Instance.ShowHud(false);
		}
	}
	
	public override void _OnStateLeave(Tutorial.TutorialID inToStateID) 
	{
		base._OnStateLeave(inToStateID);
		
		// Leaving sets these back to fixed defaults, not to their values from before enter.
		TargetOffscreenEffect.TurnEffectOn();

		Game game = Game.Instance;		
		if(game != null)
		{
			game.canRemoveHealth = true;
			game.canAddScore = true;
			game.loopWaves = false;
		}
		
		if(GUIManager.Instance != null)
		{
			GUIManager.Instance.ShowHud(true);
		}
	}
}
