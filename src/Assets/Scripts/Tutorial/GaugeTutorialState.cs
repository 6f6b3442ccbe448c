/*
 * Defines the tutorial states for the combo-gauge lesson; the Tutorial state machine calls their
 * _OnStateEnter and _OnStateLeave hooks as it switches states. The states steer the shared
 * GameMode by rewriting loopedWaveStartIndex and endWaveIndex, so the wave range is narrowed to
 * the current wave, narrowed to only the last wave, or opened to the whole sequence. The first two
 * states capture GameFactory's active targets on enter, play their falling animation and point the
 * tutorial arrow at the targets or at the combo gauge button. They read that captured list again
 * on leave. The closing states pause and rebuild the game mode, then start the intro countdown and
 * unpause it.
 */
using System.Collections.Generic;
using UnityEngine;

public class GaugeStateCutForFirstCombo : GaugeTutorialState
{
	/// <summary>
	/// Filled in _OnStateEnter and read again in _OnStateLeave, so leave must follow an enter on
	/// the same instance.
	/// </summary>
	List<Target> targets;
	
	public GaugeStateCutForFirstCombo(bool inPauseGameMode, bool inCanNotCutTargets, bool inStopGaugeDrainOverTime, bool inDisableGaugeButton, bool inDisableWeapon) : base(inPauseGameMode, inCanNotCutTargets, inStopGaugeDrainOverTime, inDisableGaugeButton, inDisableWeapon)
	{
	}
	
	/// <summary>
	/// The five flags are stored by the base GaugeTutorialState; this overload passes them all as
	/// false.
	/// </summary>
	public GaugeStateCutForFirstCombo() : base(false, false, false, false, false)
	{
	}
	
	public override void _OnStateEnter(Tutorial.TutorialID inFromStateID)
	{
		base._OnStateEnter(inFromStateID);
		
		TutorialDisplay display = TutorialDisplay.Instance;
		
		// loop only the current wave
		GameMode gameMode = Game.Instance.gameMode;
		// Start and end both point at the current sequence index, so the range is exactly one
		// wave; _OnStateLeave widens endWaveIndex again only on the success transition.
		gameMode.loopedWaveStartIndex = gameMode.currentWaveSequenceIndex;
		gameMode.endWaveIndex = gameMode.loopedWaveStartIndex;
		
		// position arrows pointing toward the targets
		targets = GameFactory.Instance.activeTargets;
		int targetCount = targets.Count;
		
		// With no active targets the method returns before any arrow is placed and before the
		// analytics checkpoint is logged.
		if (targetCount <= 0)
		{
			return;
		}
		
		Vector3[] arrowPositions = new Vector3[targetCount];
		
		Target target = null;
		for (int i = 0; i < targetCount; ++i)
		{
			target = targets[i];
			
			if (target == null)
			{
				// A null entry keeps a zero position so the array stays index-aligned with the
				// list; the next target then compares its x against 0.
				arrowPositions[i] = Vector3.zero;
				continue;
			}
			
			// One adjacent comparison per step: a target further right than the previous slot
			// moves one slot forward. For x values 1, 2, 3 the pass gives slots 2, 3, 1, because
			// the smaller value is carried backward.
			if (i > 0 && target.Transform_Ref.position.x > arrowPositions[i - 1].x)
			{
				Vector3 swap = arrowPositions[i - 1];
				
				arrowPositions[i - 1] = target.Transform_Ref.position;
				arrowPositions[i] = swap;	
			}
			else
			{
				arrowPositions[i] = target.Transform_Ref.position;
			}
			
			// The position is recorded before this state check, so pre-launch, dead or already
			// falling targets still get an arrow; they only skip the falling animation.
			if (target.targetState == Target.TargetStates.ePreLaunch ||
			    target.targetState == Target.TargetStates.eDead ||
			    target.targetState == Target.TargetStates.eFalling)
			{
				continue;	
			}
			
			target.targetModel.PlayAnimation(TargetModel.TargetAnimGroupIDs.eFalling, true);
		}
		
		if (display != null)
		{
			Camera uiCamera = null;
			if (GUIManager.Instance != null)
			{
				uiCamera = GUIManager.Instance.UICamera;	
			}
			
			// Without a UI camera the positions cannot be converted, so the method returns here;
			// this also skips the analytics event below.
			if (uiCamera == null)
			{
				return;	
			}
			
			int count = arrowPositions.Length;
			for (int i = 0; i < count; ++i)
			{
				// Each position is shifted right by one arrow width in world units, projected to
				// screen space by the main camera, then brought back into world space by the UI
				// camera; z is then forced to 5.0.
				arrowPositions[i] = arrowPositions[i] + new Vector3(display.arrow.GetBounds().size.x * 1f, 0.0f, 0.0f);
				arrowPositions[i] = Camera.main.WorldToScreenPoint(arrowPositions[i]);
				arrowPositions[i] = uiCamera.ScreenToWorldPoint(arrowPositions[i]);
				arrowPositions[i] = new Vector3(arrowPositions[i].x, arrowPositions[i].y, 5.0f);
			}
			
			display.ActivateArrow(arrowPositions, Quaternion.Euler(0.0f, 0.0f, 90.0f), 1.5f, iTween.LoopType.loop);
		}
		
		Analytics.LogEvent("tutorial_checkpoint", "name", "cut for first combo");
	}
	
	public override void _OnStateLeave(Tutorial.TutorialID inToStateID)
	{
		base._OnStateLeave(inToStateID);
		
		GameMode gameMode = Game.Instance.gameMode;
		// Only the move to the first-combo success state sets endWaveIndex to the second-to-last
		// sequence, for example 4 when there are 6 sequences. Other exits keep the single-wave
		// range set on enter.
		if (inToStateID.GetIntID() == ZombieTossTutorial.Instance.FirstComboSuccessState.GetIntID())
		{
        	gameMode.endWaveIndex = gameMode.waveSequences.Length - 2;	
		}
		
		// restore target gravity
		int targetCount = targets.Count;
		
		Target target = null;
		for (int i = 0; i < targetCount; ++i)
		{
			target = targets[i];
			
			// Falling targets are not skipped here, unlike on enter, so they also get their
			// gravity restored.
			if (target == null || target.targetState == Target.TargetStates.ePreLaunch || target.targetState == Target.TargetStates.eDead)
			{
				continue;	
			}
			
			// Gravity points straight down with the magnitude of additionalDeadGravity.
			target.gravityVector = new Vector3(0.0f, -gameMode.additionalDeadGravity, 0.0f);
			
			// A target now in the eFalling state keeps its falling animation; the others have the
			// looped animation started on enter stopped.
			if (target.targetState != Target.TargetStates.eFalling)
			{
				target.targetModel.StopAnimation(TargetModel.TargetAnimGroupIDs.eFalling);
			}
		}

		// hide arrow
		TutorialDisplay display = TutorialDisplay.Instance;
		if (display != null)
		{
			display.DismissArrow();
		}
	}
}

public class GaugeStateWaitForUseGauge : GaugeTutorialState
{
	List<Target> targets;
	
	public GaugeStateWaitForUseGauge(bool inPauseGameMode, bool inCanNotCutTargets, bool inStopGaugeDrainOverTime, bool inDisableGaugeButton, bool inDisableWeapon) : base(inPauseGameMode, inCanNotCutTargets, inStopGaugeDrainOverTime, inDisableGaugeButton, inDisableWeapon)
	{
	}
	
	public GaugeStateWaitForUseGauge() : base(false, false, false, false, false)
	{
	}
	
	public override void _OnStateEnter(Tutorial.TutorialID inFromStateID)
	{
		base._OnStateEnter(inFromStateID);
		
		TutorialDisplay display = TutorialDisplay.Instance;
		
		// position arrow pointing toward the combo gauge
		if (display != null)
		{
			// These defaults stay in use when there is no GUIManager, and the arrow is then placed
			// relative to the origin.
			Vector3 arrowPos = Vector3.zero;
			float offset = 0.0f;
			float verticalOffset = 0.0f;
			
			GUIManager guiMgr = GUIManager.Instance;
			if (guiMgr != null)
			{
				arrowPos = guiMgr.GetComboGaugeButtonPos();
				Bounds bounds = guiMgr.GetComboGaugeButtonBounds();
				offset = bounds.size.x * 0.5f;
				verticalOffset = bounds.size.y * 0.5f;
			}
			
			// The arrow moves left by its own width plus half the button width, and up by the full
			// button height. Example: arrow width 1 and a 2 by 1 button give an offset of (-2, +1)
			// from the button position.
			arrowPos = arrowPos - new Vector3(display.arrow.GetBounds().size.x * 1f + offset, -verticalOffset * 2.0f, 0.0f);
			
			display.ActivateArrow(arrowPos, Quaternion.Euler(0.0f, 0.0f, -135.0f), 0.3f);
		}
		
		// targets falling anim
		targets = GameFactory.Instance.activeTargets;
		int targetCount = targets.Count;
		
		Target target = null;
		for (int i = 0; i < targetCount; ++i)
		{
			target = targets[i];
			
			// The same skip rule is used on leave, so the animations started here are the ones
			// stopped there, as long as target states have not changed in between.
			if (target == null || target.targetState == Target.TargetStates.ePreLaunch || target.targetState == Target.TargetStates.eDead || target.targetState == Target.TargetStates.eFalling)
			{
				continue;	
			}
			
			target.targetModel.PlayAnimation(TargetModel.TargetAnimGroupIDs.eFalling, true);
		}
	}
	
	public override void _OnStateLeave(Tutorial.TutorialID inToStateID)
	{
		base._OnStateLeave(inToStateID);
		
		// hide arrow
		TutorialDisplay display = TutorialDisplay.Instance;
		if (display != null)
		{
			display.DismissArrow();
		}
		
		// targets falling anim
		int targetCount = targets.Count;
		
		Target target = null;
		for (int i = 0; i < targetCount; ++i)
		{
			target = targets[i];
			
			if (target == null || target.targetState == Target.TargetStates.ePreLaunch || target.targetState == Target.TargetStates.eDead || target.targetState == Target.TargetStates.eFalling)
			{
				continue;	
			}
			
			// Unlike GaugeStateCutForFirstCombo, gravity is not changed when this state is left.
			target.targetModel.StopAnimation(TargetModel.TargetAnimGroupIDs.eFalling);
		}
	}
}

public class GaugeStateUseGauge : GaugeTutorialState
{
	public GaugeStateUseGauge(bool inPauseGameMode, bool inCanNotCutTargets, bool inStopGaugeDrainOverTime, bool inDisableGaugeButton, bool inDisableWeapon) : base(inPauseGameMode, inCanNotCutTargets, inStopGaugeDrainOverTime, inDisableGaugeButton, inDisableWeapon)
	{
	}
	
	public GaugeStateUseGauge() : base(false, false, false, false, false)
	{
	}
	
	public override void _OnStateEnter(Tutorial.TutorialID inFromStateID)
	{
		base._OnStateEnter(inFromStateID);
		
		GameMode gameMode = Game.Instance.gameMode;
		// Without a game mode the wave range is left unchanged.
		if (gameMode == null)
		{
			return;	
		}
		
		// CleanUp runs before the indices change and Init(true) runs after, so the rebuilt mode
		// starts with the last sequence as both loop start and end; with 6 sequences both become
		// 5.
		gameMode.CleanUp();
		gameMode.loopedWaveStartIndex = gameMode.waveSequences.Length - 1;
		gameMode.endWaveIndex = gameMode.waveSequences.Length - 1;
		gameMode.Init(true);
	}
}

public class GaugeStateGaugeUsed : GaugeTutorialState
{
	public GaugeStateGaugeUsed(bool inPauseGameMode, bool inCanNotCutTargets, bool inStopGaugeDrainOverTime, bool inDisableGaugeButton, bool inDisableWeapon) : base(inPauseGameMode, inCanNotCutTargets, inStopGaugeDrainOverTime, inDisableGaugeButton, inDisableWeapon)
	{
	}
	
	public GaugeStateGaugeUsed() : base(false, false, false, false, false)
	{
	}
	
	public override void _OnStateEnter(Tutorial.TutorialID inFromStateID)
	{
		base._OnStateEnter(inFromStateID);
		
		GameMode gameMode = Game.Instance.gameMode;
		if (gameMode != null)
		{
			// The loop restarts from sequence 0 and may run through the last one, which restores
			// the full wave range.
			gameMode.loopedWaveStartIndex = 0;
			gameMode.endWaveIndex = gameMode.waveSequences.Length - 1;
		}	
	}
}

public class GaugeStateGaugeUseDone : GaugeTutorialState
{
	public GaugeStateGaugeUseDone(bool inPauseGameMode, bool inCanNotCutTargets, bool inStopGaugeDrainOverTime, bool inDisableGaugeButton, bool inDisableWeapon) : base(inPauseGameMode, inCanNotCutTargets, inStopGaugeDrainOverTime, inDisableGaugeButton, inDisableWeapon)
	{
	}
	
	public GaugeStateGaugeUseDone() : base(false, false, false, false, false)
	{
	}
	
	public override void _OnStateEnter(Tutorial.TutorialID inToStateID)
	{
		base._OnStateEnter(inToStateID);
		
		GameMode gameMode = Game.Instance.gameMode;
		if (gameMode != null)
		{
			// The mode is paused on enter. On leave it is rebuilt and paused again, so it stays
			// paused until another call to Pause(false), such as the one in GaugeStatesOver.
			gameMode.Pause(true);
		}
	}
	
	public override void _OnStateLeave(Tutorial.TutorialID inToStateID)
	{
		base._OnStateLeave(inToStateID);
		
		GameMode gameMode = Game.Instance.gameMode;
		if (gameMode != null)
		{
			// CleanUp then Init(true) resets the mode with the wave range left by the earlier
			// states; Pause(true) comes after Init, so the rebuilt mode stays paused.
			gameMode.CleanUp();
			gameMode.Init(true);
			gameMode.Pause(true);
		}
	}
}

/// <summary>
/// Derives directly from Tutorial.StateBase rather than GaugeTutorialState, so it takes none of the
/// five flags.
/// </summary>
public class GaugeStatesOver : Tutorial.StateBase
{
	public GaugeStatesOver() : base()
	{
	}
	
	public override void _OnStateEnter(Tutorial.TutorialID inToStateID)
	{
		base._OnStateEnter(inToStateID);
		
		Game game = Game.Instance;
		if (game != null)
		{
			// The intro countdown is started before the game mode is unpaused, and then the final
			// checkpoint is logged.
			game.StartIntroCountdown();
		}
		
		GameMode gameMode = Game.Instance.gameMode;
		if (gameMode != null)
		{
			gameMode.Pause(false);
		}
		
		Analytics.LogEvent("tutorial_checkpoint", "name", "finish first gauge level");
	}
}
