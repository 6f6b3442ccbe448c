/*
 * Holds the settings of one play mode (gravity, speed, health, time limit, score goal, win
 * rewards) and drives its ordered array of WaveSequence objects during play. LoadModeFromFile
 * fills it from GameModeEditorData, builds the sequences and collects the unlocked target names
 * its waves can spawn. Init then picks the start sequence and starts the first batch. Update,
 * called each frame, advances a window of running sequences that begins at
 * currentWaveSequenceIndex and spans waveSequencesUpdating entries. A sequence whose sequenceType
 * is eWithPrev is started together with the one before it, and Pause freezes active targets by
 * making their rigidbodies kinematic.
 */
using System.Collections.Generic;

using UnityEngine;
using MTools;

public class GameMode
{
	public string id;
	public float gravity;
	public float velocityMultiplier;
	public float speedMultiplier;
	public float speedMultiplierOverTime;
	public int healthVolume;

	public bool hasGauge;

	public float timeLimit;
	public int scoreToWin;

	public bool isDark;
	
	public float additionalDeadGravity;

	/// <summary>
	/// Ordered list of sequences that play walks forward through; entries are indexed up to
	/// endWaveIndex.
	/// </summary>
	public WaveSequence[] waveSequences;
	/// <summary>
	/// First sequence of the running window; it is the only one whose finishing moves the window
	/// forward.
	/// </summary>
	public int currentWaveSequenceIndex;

	/// <summary>
	/// Start index used by Init when not looping; loopedWaveStartIndex is used when looping.
	/// </summary>
	public int waveStartIndex;
	/// <summary>
	/// Number of sequences in the running window, counted from currentWaveSequenceIndex; zero means
	/// Update must start a new batch.
	/// </summary>
	public int waveSequencesUpdating;

	public int loopedWaveStartIndex;
	/// <summary>
	/// Last playable sequence index, set to Length - 1 only by LoadModeFromFile; both constructors
	/// leave it at 0.
	/// </summary>
	public int endWaveIndex;
	/// <summary>
	/// Sum of GetRemainingWaves over all sequences as built at load time.
	/// </summary>
	int totalWaves;

	/// <summary>
	/// While set, Update stops running waves and only counts lastWaveTimer toward
	/// lastWaveTimerLimit.
	/// </summary>
	bool isLastWave;
	float lastWaveTimer;
	float lastWaveTimerLimit;

	WinReward[] winRewards;

	bool isPaused;
	/// <summary>
	/// Velocity snapshot taken by Pause(true) and read back by Pause(false).
	/// </summary>
	MArray pausedTargetOldVelocities;

	/// <summary>
	/// Pending jump target for Update; -1 means no jump is pending.
	/// </summary>
	int goNextIndex;

	/// <summary>
	/// Distinct names of unlocked targets that this mode's waves can spawn, rebuilt on each load.
	/// </summary>
	public List<string> PossibleTargetNames;

	public BossManager bossManager;
	public TargetGroupsManager targetGroupsManager;

	// Used for counting multiple targets occupying a spot
	public List<string> occupiedByTarget = new List<string>();
	/// <summary>
	/// Cleared together with occupiedByTarget in Init and before each new batch of sequences.
	/// </summary>
	public List<string> occupiedByFriendly = new List<string>();
	/// <summary>
	/// Grows by Time.deltaTime on every unpaused Update outside the last-wave state and is reset to
	/// 0 by Init.
	/// </summary>
	public float targetsNotOnScreenTimer;

	public int TotalWaves {
		get{ return totalWaves; }
	}

	public bool IsLastWave {
		get { return isLastWave; }
	}

	/// <summary>
	/// Builds an empty mode with no sequences; health falls back to defaultHealth and scoreToWin
	/// starts at int.MaxValue.
	/// </summary>
	public GameMode()
	{
		id = string.Empty;
		gravity = velocityMultiplier = speedMultiplier = speedMultiplierOverTime = timeLimit = additionalDeadGravity = 0f;
		healthVolume = defaultHealth;
		targetsNotOnScreenTimer = 0f;
		scoreToWin = int.MaxValue;
		isDark = false;
		waveSequences = new WaveSequence[0];
		currentWaveSequenceIndex = waveStartIndex = 0;
		goNextIndex = -1;
		waveSequencesUpdating = loopedWaveStartIndex = endWaveIndex = 0;
		PossibleTargetNames = new List<string>();
		bossManager = new BossManager();
		targetGroupsManager = new TargetGroupsManager();
		hasGauge = true;
		
		isLastWave = false;
		isPaused = false;
		totalWaves = 0;
		pausedTargetOldVelocities = new MArray();
		winRewards = new WinReward[0];
	}
	
	/// <summary>
	/// Acts only on a change of state, so calling it again with true does not restart the timer.
	/// Entering the last-wave state restarts lastWaveTimer at 0 with the new limit. Leaving it
	/// keeps the old timer values.
	/// </summary>
	public void SetIsLastWave(bool lastWave, float timer)
	{
		if(isLastWave == lastWave)
			return;
		
		isLastWave = lastWave;
		if(isLastWave)
		{
			lastWaveTimer = 0f;
			lastWaveTimerLimit = timer;
		}
	}
	
	/// <summary>
	/// Indices at or past the array length are ignored. Passing -1 clears a pending jump, because
	/// Update treats -1 as none.
	/// </summary>
	public void SetGoNextIndex(int index)
	{
		if(index >= waveSequences.Length)
			return;
		
		goNextIndex = index;
	}
	
	
	/// <summary>
	/// Takes the settings and sequences as given but leaves endWaveIndex and totalWaves at 0. A
	/// health of 0 or less is replaced by defaultHealth.
	/// </summary>
	public GameMode(string inID, bool inIsDark, bool inHasGauge, 
		float inGravity, float inVelocityMultiplier, float inSpeedMultiplier, float inSpeedMultiplierOverTime, int inHealthVolume,
		float inTimeLimit, int inScoreToWin, WaveSequence[] inWaveSequences)
	{
		id = inID;
		isDark = inIsDark;
		gravity = inGravity;
		velocityMultiplier = inVelocityMultiplier;
		speedMultiplier = inSpeedMultiplier;
		speedMultiplierOverTime = inSpeedMultiplierOverTime;
		healthVolume = inHealthVolume;
		timeLimit = inTimeLimit;
		waveSequences = inWaveSequences;
		scoreToWin = inScoreToWin;
		hasGauge = inHasGauge;
		
		waveSequencesUpdating = currentWaveSequenceIndex = waveStartIndex = loopedWaveStartIndex = endWaveIndex = 0;
		goNextIndex = -1;
		targetsNotOnScreenTimer = 0f;
		PossibleTargetNames = new List<string>();
		bossManager = new BossManager();
		targetGroupsManager = new TargetGroupsManager();
		
		isLastWave = false;
		isPaused = false;
		
		winRewards = new WinReward[0];
		
		pausedTargetOldVelocities = new MArray();
		
		totalWaves = 0;
		
		if(healthVolume <= 0){
			healthVolume = defaultHealth;
		}
	}

	/// <summary>
	/// The target groups must be initialised before the sub-wave scan below looks up group names.
	/// If the editor data fails to load, the method returns and leaves the mode's other fields
	/// unchanged.
	/// </summary>
	public void LoadModeFromFile(string fileName)
	{
		targetGroupsManager.Init();

		GameModeEditorData theEditorData = new GameModeEditorData();
		if(!theEditorData.Load(fileName))
			return;

		// fileName will become the id of this mode.
		id = fileName;
		isDark = theEditorData.IsDark;
		gravity = theEditorData.Gravity;
		velocityMultiplier = theEditorData.VelocityMultiplier;
		speedMultiplier = theEditorData.SpeedMultiplier;
		speedMultiplierOverTime = theEditorData.SpeedMultiplierOverTime;
		healthVolume = theEditorData.HealthVolume;
		if(healthVolume <= 0){
			healthVolume = defaultHealth;
		}
		timeLimit = theEditorData.TimeLimit;
		scoreToWin = theEditorData.ScoreWinCount;
		additionalDeadGravity = theEditorData.additionalDeadGravity;
		PossibleTargetNames.Clear();
		bossManager.Reset();
		waveStartIndex = theEditorData.WaveStartIndex;
		loopedWaveStartIndex = theEditorData.LoopedWaveStartIndex;
		hasGauge = theEditorData.HasGauge;
		
		isLastWave = false;
		isPaused = false;
		pausedTargetOldVelocities = new MArray();
		
		winRewards = theEditorData.WinRewards;
				
		// With no sequences, endWaveIndex becomes -1, so Init starts nothing and Update reports
		// the mode finished on its first call.
		waveSequences = new WaveSequence[theEditorData.WaveSequencesCount];
		endWaveIndex = waveSequences.Length - 1;
		
		goNextIndex = -1;
		totalWaves = 0;
		
		// For each wave sequence in the current Editor Data, create a Game Wave Sequence.
		for (int i = 0; i < theEditorData.WaveSequencesCount; i++)
		{
			WaveSequenceEditorData theWaveSequenceEditorData = theEditorData.WaveSequences[i];			
			WaveSequence aWaveSequence = new WaveSequence(theWaveSequenceEditorData.minInterval, theWaveSequenceEditorData.maxInterval, theWaveSequenceEditorData.waveTypes, theWaveSequenceEditorData.sequenceType, theWaveSequenceEditorData.waveSelectionType);
			waveSequences[i] = aWaveSequence;

			// Counted from each freshly built sequence, so totalWaves reflects the waves before
			// any play.
			totalWaves += aWaveSequence.GetRemainingWaves();
			
			for(int j = 0; j < theWaveSequenceEditorData.waveTypes.Length; j++) 
			{
				
				// The wave data is borrowed from GameFactory and must be handed back with
				// ReturnObject once its sub waves have been scanned.
				WaveEditorData waveEditorData = (WaveEditorData)GameFactory.Instance.GetObject(GameFactoryBaseObj.GameFactoryObjIDs.eWaveEditorData, theWaveSequenceEditorData.waveTypes[j]);
				for(int k = 0; k < waveEditorData.SubWaves.Length; k++) 
				{
					SubWaveEditorData subWaveEditorData = waveEditorData.SubWaves[k];
					if(subWaveEditorData.targetSelectionType == SubWaveEditorData.SubWaveTargetSelectionType.eTargetGroup)
					{
						// A group that is unknown, or not loaded, yields null and contributes no
						// names.
						List<string> targetNamesInGroup = targetGroupsManager.GetTargetGroup(subWaveEditorData.targetGroupName);
						if(targetNamesInGroup == null)
							continue;
						for(int ii = 0; ii < targetNamesInGroup.Count; ii++) 
						{
							// Locked targets are skipped, and the Contains check keeps the list
							// distinct. For example, group [A, B] plus manual [B, C] with C locked
							// gives [A, B].
							if(TargetUnlockManager.Instance.IsTargetLocked(targetNamesInGroup[ii]))
								continue;
							if(!PossibleTargetNames.Contains(targetNamesInGroup[ii]))
							{
								PossibleTargetNames.Add(targetNamesInGroup[ii]);
							}
						}
					}
					else {
						for(int m = 0; m < subWaveEditorData.targetTypes.Length; m++) 
						{
							if(TargetUnlockManager.Instance.IsTargetLocked(subWaveEditorData.targetTypes[m]))
								continue;
							if(!PossibleTargetNames.Contains(subWaveEditorData.targetTypes[m])) 
							{
								PossibleTargetNames.Add(subWaveEditorData.targetTypes[m]);
							}
						}
					}
				}
				GameFactory.Instance.ReturnObject(waveEditorData, GameFactoryBaseObj.GameFactoryObjIDs.eWaveEditorData, theWaveSequenceEditorData.waveTypes[j]);
			}
		
		}
	}
	
	/// <summary>
	/// CleanUp runs first so the sequences of the previous window are released before the indices
	/// are reset. Physics.gravity is set to (0, -gravity, 0), so a positive gravity pulls down.
	/// </summary>
	public void Init(bool isLoop)
	{
		CleanUp();
		
		targetGroupsManager.Init();
		
		Physics.gravity = new Vector3(0.0f, -gravity, 0.0f);
		
		currentWaveSequenceIndex = isLoop ? loopedWaveStartIndex : waveStartIndex;
		
		waveSequencesUpdating = 0;
		targetsNotOnScreenTimer = 0f;
		goNextIndex = -1;
		isLastWave = false;
		isPaused = false;
		
		pausedTargetOldVelocities = new MArray();
		
		occupiedByTarget.Clear();
		occupiedByFriendly.Clear();
		
		// Starts the start sequence and each directly following eWithPrev sequence, stopping at
		// the first that is not. With types [any, eWithPrev, eAfterPrev] from index 0, the window
		// holds 2. Here each sequence keeps its own waveDelay; only batches started from Update
		// chain their delays.
		for(int i = currentWaveSequenceIndex; i <= endWaveIndex; i++)
		{
			if(i == currentWaveSequenceIndex || waveSequences[i].sequenceType == WaveSequenceEditorData.WaveSequenceSequenceType.eWithPrev)
			{
				waveSequencesUpdating++;
				waveSequences[i].Init();
			}
			else 
			{
				break;
			}
		}
	}
	
	// Should move the targets, update the current wave sequences, and make sure state is valid.
	public bool Update(float dt)
	{
		// The boss manager is updated even while paused; everything below is skipped when paused.
		bossManager.Update(dt);
		if(isPaused)
			return false;
		
		if(isLastWave)
		{
			// The timer grows only while no active target is in view, and it uses Time.deltaTime
			// rather than dt. With a limit of 2, the method returns true after 2 seconds of
			// accumulated time with nothing in view.
			if(!Game.Instance.isActiveTargetInFrustum(false))
				lastWaveTimer += Time.deltaTime;
			
			if(lastWaveTimer >= lastWaveTimerLimit)
				return true;
			
			return false;
		}
		
		targetsNotOnScreenTimer += Time.deltaTime;
		
		// Update all wave sequences that are within the game mode's update range (waveSequencesUpdating).
		if(goNextIndex != -1 && !Game.Instance.isActiveTargetInFrustum(false))
		{
			// A pending jump waits until no active target is in view, then cleans up every
			// sequence in the running window.
			for(int i = currentWaveSequenceIndex; i < waveSequences.Length && i < (currentWaveSequenceIndex + waveSequencesUpdating); i++)
			{
				waveSequences[i].CleanUp();
			}

			// Zeroing waveSequencesUpdating makes the start block below launch the batch at
			// goNextIndex in this same call.
			currentWaveSequenceIndex = goNextIndex;
			waveSequencesUpdating = 0;
			goNextIndex = -1;
		}
		else
		{
			// Only the first sequence of the window finishing, with health above 0, moves the
			// window forward. Index and count shift together, so the loop bound stays put. With
			// index 2 and count 3 (sequences 2 to 4), if 2 finishes the window becomes 3 to 4 and
			// sequence 4 is still updated this call.
			for(int i = currentWaveSequenceIndex; i <= endWaveIndex && i < (currentWaveSequenceIndex + waveSequencesUpdating); i++)
			{
				WaveSequence aWaveSequence = waveSequences[i];
				if(aWaveSequence.Update(dt, this))
				{
					// We want to go to the next one since a wave has finished
					if(i == currentWaveSequenceIndex && Game.Instance.CurrentHealth > 0)
					{
						currentWaveSequenceIndex++;
						waveSequencesUpdating--;
						aWaveSequence.CleanUp();
					}
				}
			}
		}

		if(currentWaveSequenceIndex <= endWaveIndex)
		{
			// We start the next wave sequence(s).
			if(waveSequencesUpdating == 0)
			{
				// The new batch waits while secondary-weapon waves are running; later calls retry.
				if(!Game.Instance.SecondaryWeaponWavesUpdating)
				{
					float waveDelay = 0.0f;
					
					// Occupancy lists and per-target state are reset between batches, so the new
					// batch starts with all spots free.
					occupiedByTarget.Clear();
					occupiedByFriendly.Clear();
					TargetModel.HandleBetweenWaveCleanup();
					
					// Go through every wave sequence set to concurrent and set them to start right after the previous one.
					for(int i = currentWaveSequenceIndex; i <= endWaveIndex; i++)
					{
						if(i == currentWaveSequenceIndex || waveSequences[i].sequenceType == WaveSequenceEditorData.WaveSequenceSequenceType.eWithPrev)
						{
							waveSequencesUpdating++;
							waveSequences[i].Init();
							// Delays accumulate along the batch. Delays 1, 2 and 0.5 become 1, 3
							// and 3.5, so each concurrent sequence starts after the previous one's
							// delay.
							waveSequences[i].waveDelay += waveDelay;
							waveDelay = waveSequences[i].waveDelay;
						}
						else 
						{
							break;
						}
					}
				}
			}
		}
		
		// If we have run through all the wave sequences (including the last looped one) and there are no more 
		// waves left, return true indicating that we are done this game mode.
		if(currentWaveSequenceIndex > endWaveIndex)
		{
			// If isLastWave became true during this call, false is returned and later calls go
			// through the last-wave timer instead.
			return !isLastWave;
		}
		
		return false;
	}
	
	/// <summary>
	/// Releases the boss state, hands the target group data back to the factory and cleans each
	/// sequence in the running window. The Length bound keeps the loop inside the array.
	/// </summary>
	public void CleanUp()
	{
		bossManager.Reset();
		
		// Clean the target groups
		targetGroupsManager.CleanUp();
		
		for(int i = currentWaveSequenceIndex; i < waveSequences.Length && i < (currentWaveSequenceIndex + waveSequencesUpdating); i++)
		{
			waveSequences[i].CleanUp();
		}
	}
	
	/// <summary>
	/// Resets the current wave of each sequence in the running window, leaving the window itself
	/// unchanged.
	/// </summary>
	public void ResetCurrentWaves() 
	{
		for(int i = currentWaveSequenceIndex; i < waveSequences.Length && i < (currentWaveSequenceIndex + waveSequencesUpdating); i++)
		{
			waveSequences[i].ResetCurrentWave();
		}
	}
	
	/// <summary>
	/// Does nothing unless the state changes. Pausing snapshots the velocities of live targets that
	/// have a rigidbody and makes them kinematic; dead targets are left to keep moving. Unpausing
	/// clears isKinematic on every listed target with a rigidbody, including dead ones.
	/// </summary>
	public void Pause(bool inPaused)
	{
		if(isPaused == inPaused)
			return;
		
		isPaused = inPaused;

		List<Target> allTargets = GameFactory.Instance.activeTargets;
		int num = allTargets.Count;

		if(inPaused)
		{
			// A new snapshot replaces the previous one on each pause.
			pausedTargetOldVelocities = new MArray(num);
		}
		
		Target aTarget = null;
		for(int i = 0; i < num; i++)
		{
			aTarget = allTargets[i];
			if(aTarget == null || aTarget.Rigidbody_Ref == null || (inPaused && aTarget.targetState == Target.TargetStates.eDead))
				continue;
			
			if(inPaused)
			{
				pausedTargetOldVelocities.addObject(new PausedTargetOldVelocities(aTarget.Rigidbody_Ref));
			}
			aTarget.Rigidbody_Ref.isKinematic = isPaused;
		}
		
		if(!inPaused)
		{
			num = pausedTargetOldVelocities.count();
			PausedTargetOldVelocities targetInfo = null;
			for(int i = 0; i < num; i++)
			{
				targetInfo = (PausedTargetOldVelocities)pausedTargetOldVelocities.objectAtIndex(i);
				// The loop above already cleared isKinematic for targets still listed. A stored
				// body no longer in the list may still be kinematic, so the flag is dropped only
				// while the velocities are written and then restored.
				bool wasKinematic = targetInfo.rigidbody.isKinematic;
				targetInfo.rigidbody.isKinematic = false;
				targetInfo.rigidbody.velocity = targetInfo.velocity;
				targetInfo.rigidbody.angularVelocity = targetInfo.angularVelocity;
				targetInfo.rigidbody.isKinematic = wasKinematic;
			}
		}	
	}
	
	public WinReward[] GetWinRewards()
	{
		return winRewards;
	}
	
	/// <summary>
	/// Counts the reward thresholds met, not the currency earned. With thresholds 100, 250 and 500
	/// and a score of 300, it returns 2. A null or empty reward list gives 0.
	/// </summary>
	public int GetWinRewardsWithScore(float score) 
	{
		int numRewards = 0;
		
		if(winRewards == null ||  winRewards.Length <= 0)
			return numRewards;
		
		for(int i = 0; i < winRewards.Length; i++) 
		{
			if(score >= winRewards[i].scoreNeeded) 
			{
				numRewards++;
			}
		}
		
		return numRewards;
	}
	
	/// <summary>
	/// Sums the remaining waves from the current sequence to endWaveIndex. Running sequences after
	/// the first are counted only when IsWaveNull is false. The first sequence and every sequence
	/// past the window are always counted.
	/// </summary>
	public int RemainingWaves()
	{
		int remaining = 0;
		for(int i = currentWaveSequenceIndex; i <= endWaveIndex; i++)
		{
			if(i > currentWaveSequenceIndex && i < (currentWaveSequenceIndex + waveSequencesUpdating))
			{
				if(!waveSequences[i].IsWaveNull()) 
				{
					remaining += waveSequences[i].GetRemainingWaves();
				}
			}
			else 
			{
				remaining += waveSequences[i].GetRemainingWaves();
			}
		}
		return remaining;
	}
	
	/// <summary>
	/// One score threshold and its currency payout; only scoreNeeded is read in this class.
	/// </summary>
	public class WinReward {
		public int scoreNeeded;
		public int currencyReward;
		
		public WinReward() 
		{
			
		}
	}
	
	/// <summary>
	/// Health used when none is given or the given value is 0 or less.
	/// </summary>
	private static int defaultHealth = 3;
	
	/// <summary>
	/// Snapshot of one rigidbody's linear and angular velocity. A null body leaves both at Vector3
	/// zero.
	/// </summary>
	private class PausedTargetOldVelocities
	{
		public Vector3 velocity;
		public Vector3 angularVelocity;
		public Rigidbody rigidbody;
		
		public PausedTargetOldVelocities(Rigidbody inRigidbody)
		{
			rigidbody = inRigidbody;
			if(rigidbody == null)
				return;
			
			velocity = rigidbody.velocity;
			angularVelocity = rigidbody.angularVelocity;
		}
	}
}
