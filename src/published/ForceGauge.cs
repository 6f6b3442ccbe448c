using System;
using UnityEngine;

/// <summary>
/// Tracks charge toward a list of rewards and, once enough charge is held, runs the reward's smart
/// bomb as a slow-motion phase; while that phase is active, the reward's score multiplier applies.
/// </summary>
public class ForceGauge {
    
    [Serializable]
    public class GaugeReward {
        public float chargeRequired;
        public float chargeToUse;
        public float bonusMultiplier;
        public string smartBombName;
        
        public GaugeReward(float inChargeRequired, float inChargeToUse, float inBonusMultiplier, string inSmartBombName) {
            chargeRequired = inChargeRequired;
            bonusMultiplier = inBonusMultiplier;
            smartBombName = inSmartBombName;
			chargeToUse = inChargeToUse;			
		}
        
        public GaugeReward() {
            chargeRequired = 0.0f;
            bonusMultiplier = 0.0f;
            smartBombName = string.Empty;
            chargeToUse = 0.0f;
        }
    }

	public int gaugeRewardIndex = 0;
	private float chargeInCurrentGauge = 0.0f;
	private GaugeReward[]	gaugeRewards;					//the array of gauge rewards
	private int				curRewardIndex = 0;				//the current reward we are keeping track of
	
	private float			emptyOnMissCharge;				//when a miss is incurred, how much extra emptying is done
	private float			emptyOnFriendlyKillCharge;		//when a friendly is killed, how much extra emptying is done
	private float			emptyOnNonComboKillCharge;		//when a zombie is killed but is not in a combo, how much extra emptying is done
	
	private float			emptyGaugeLifeTimeLimit;		//defines how long the ForceGauge has until it's time to empty itself
	private float			emptyGaugeLifeTimeCharge;		//defines how fast the gauge empties itself when it is time to empty itself
	private float			currentGaugeLifeTime = 0.0f;	//to keep track of how long the gauge has been charged for
	
	public bool				forceStopDrainOverTime	= false;//Revive stops the bar from emptying itself.
	
	private float			slowSpeed;						//How slow the game goes when in slow motion
	private float			slowMoLaunchUpSpeed;			//What the slow motion speed is lerped up or down to (0.5f to make things look slower on very first trigger attempt of slow mo)
	private float			slowMoLaunchUpTimeLength;		//How long this "cutscene" should be (reaching 0.4 and lerping back to 1.0f) //unused
	private float			easeInTime;						//How long it should take to reach the slowSpeed
	private float			easeOutTime;					//How long it should take to reach the norm speed from the slowSpeed
	private bool			isInSlowMo = false;				//Whether we are in slow motion or not
	private float			curSlowMoTime = 0.0f;			//To keep track of how long we are in slow mo
	private float			slowMoTimeStamp = 0.0f; //Keeps track of the real time to calculate time past when slow mo starts.
    
    private AudioSource     forceActiveLoopSource = null;
    
    private Vector3         gaugePos = Vector3.zero;
    private bool            gaugePosSet = false;
	
	public string 			SOUND_GAUGE_ACTIVATE = "gauge_activate";		//The sound played when the gauge is filled completely
	public string 			SOUND_GAUGE_INCREASE = "gauge_increase";		//The sound played when the gauge increases in size to make itself available for the next reward
	public string 			SOUND_GAUGE_DENIED = "gauge_denied";			//The sound played when the gauge is activated but the current reward is not ready to be played
	public string 			SOUND_GAUGE_CHARGED = "gauge_charge";			//The sound played when charge is added to the gauge
	public ParticleEffectID	EFFECT_GUAGE_LEVEL_UP = new ParticleEffectID("gauge_level_up");		//The effect going to the gauge when the next level of gauge has been met.
    public string 			EFFECT_GAUGE_FULL = "gauge_increase";		//The sound played when the gauge becomes usable
    public string 			EFFECT_GAUGE_LOOP = string.Empty;		//The sound looped while the gauge is active
    public string 			EFFECT_GAUGE_DEACTIVATE = string.Empty;		//The sound played when the gauge powers down
    
    private GameObject      gaugeLvlUpPFX;
    
    private SmartBombBase   smartBomb = null;
    private bool initializedSmartBomb = false;
	
    public ForceGauge() {
        InitializeBlank();
    }
    
	/// <summary>
	/// Null data yields a blank gauge with no rewards, so charging and activation do nothing.
	/// </summary>
	public ForceGauge( CutEditorData.ForceGaugeEditorData data, string[] smartBombNames ) {
        if ( data == null )
        {
            InitializeBlank();
            return;
        }
        
        emptyOnMissCharge = data.emptyOnMissCharge;
        emptyOnFriendlyKillCharge = data.emptyOnFriendlyKillCharge;
        emptyOnNonComboKillCharge = data.emptyOnNonComboKillCharge;
        emptyGaugeLifeTimeLimit = data.emptyGaugeLifeTimeLimit;
        emptyGaugeLifeTimeCharge = data.emptyGaugeLifeTimeCharge;
        
        slowSpeed = data.slowTime;
        slowMoLaunchUpSpeed = 1.75f;
        easeInTime = data.easeInTime;
        easeOutTime = data.easeOutTime;
        isInSlowMo = false;
        curSlowMoTime = slowMoTimeStamp = 0.0f;
        
        forceStopDrainOverTime = false;
        
        // With no reward entries in the data, no rewards exist, whatever smartBombNames holds.
        if ( data.gaugeRewards.Length <= 0 )
        {
            gaugeRewards = new GaugeReward[0];
        }
        else
        {
            // The reward count follows smartBombNames; extra names reuse the last data entry. With
            // 2 entries and 4 names, rewards 2 and 3 both copy entry 1.
            gaugeRewards = new GaugeReward[smartBombNames.Length];
            
            for ( int i = 0; i < gaugeRewards.Length; ++i )
            {
                GaugeReward gaugeData;
                if ( i < data.gaugeRewards.Length )
                    gaugeData = data.gaugeRewards[i];
                else
                    gaugeData = data.gaugeRewards[data.gaugeRewards.Length - 1];
                
                GaugeReward gaugeReward = new GaugeReward(gaugeData.chargeRequired, gaugeData.chargeToUse, gaugeData.bonusMultiplier, smartBombNames[i]);
                SmartBombEditorDataBase smartBombData = 
                        (SmartBombEditorDataBase)GameFactory.Instance.GetObject(
                                GameFactoryBaseObj.GameFactoryObjIDs.eSmartBombEditorData, 
                                smartBombNames[i]);
                
                // The smart bomb's own editor data overrides the multiplier from the gauge data
                // and is returned to the factory once read.
                if ( smartBombData != null )
                {
                    gaugeReward.bonusMultiplier = smartBombData.ScoreBonusMultiplier;
                    
                    GameFactory.Instance.ReturnObject(smartBombData, GameFactoryBaseObj.GameFactoryObjIDs.eSmartBombEditorData, smartBombNames[i]);
                }
                
                gaugeRewards[i] = gaugeReward;
            }
        }
        
        // -1 means no reward is active; it stays so until slow motion starts.
        curRewardIndex = -1;
	}

	public GaugeReward[] GetGaugeRewards()
	{
		return gaugeRewards;
	}
	
	//returns whether or not the game is currently in slow motion
	public bool IsInSlowMo {
		get {
			return isInSlowMo;
		}
	}

	//turns the ForceGauge into a blank shell of itself when their data does not exist
	private void InitializeBlank() {
		emptyGaugeLifeTimeLimit = currentGaugeLifeTime =
		slowSpeed = slowMoLaunchUpSpeed = slowMoLaunchUpTimeLength = 
		easeInTime = easeOutTime = 0.0f;
		chargeInCurrentGauge = 0.0f;
		
		gaugeRewards = new GaugeReward[0];
		gaugeRewardIndex = 0;
		
	    emptyOnMissCharge = emptyOnFriendlyKillCharge = emptyOnNonComboKillCharge = 0.0f;
		
		isInSlowMo = false;
		curSlowMoTime = slowMoTimeStamp = 0.0f;
		curRewardIndex = -1;
        forceStopDrainOverTime = false;
	}
    
    /// <summary>
    /// Ending slow motion first returns the smart bomb to the factory and releases the loop sound.
    /// </summary>
    public void ShutDown()
    {
        EndSlowMotion();
        
        if ( gaugeLvlUpPFX != null )
        {
            if ( ParticleEffectFactoryInterface.ShouldDestroyParticles() )
            {
                GameObject.Destroy(gaugeLvlUpPFX.gameObject);
            }
            else
            {
                ParticleEffectFactoryInterface.Instance.OnPfxShouldComplete(gaugeLvlUpPFX);
            }
            gaugeLvlUpPFX = null;
        }
    }
    
    public void GameDidPause()
    {
        if ( forceActiveLoopSource != null )
            forceActiveLoopSource.Pause();    
    }
    
    public void GameDidUnpause()
    {
        if ( forceActiveLoopSource != null )
            forceActiveLoopSource.Play();    
    }
	
	//Update the ForceGauge
	public void Update(float dt) {
        // Lifetime drain runs before the slow-motion update in each frame.
        if ( !GUIManager.Instance.inGameLoaded || (Game.Instance.gameMode != null && !Game.Instance.gameMode.hasGauge) )
            return;
        
		UpdateGaugeLifeTime(dt);
		CheckInput();
		UpdateSlowMo();
	}
	
	//check the input from the player to see if the gauge's slow motion is wanted
	private void CheckInput() {
		if ( Game.Instance.gameMode != null && !Game.Instance.gameMode.hasGauge) {
			return;
		}
	}
	
	//Handle the UI button for the gauge being pressed
	public void GaugeButtonPressed() {
		StartSlowMotion();
        
        Game.Instance.Analytic_TrackUserPressedGuage();
	}
	
	public void GaugeButtonDenied() {
		AudioManager.Play(SOUND_GAUGE_DENIED);
	}
	
	private void UpdateSlowMo() {
		// Slow motion is never ended here during boss mode; the smart bomb is not updated until
		// boss mode ends.
		if ( !isInSlowMo || (Game.Instance.gameMode != null && Game.Instance.gameMode.bossManager.IsInBossMode) || 
                (Game.Instance.gameMode != null && !Game.Instance.gameMode.hasGauge) )
            return;
        
        // With no smart bomb, slow motion ends on the next update; otherwise it ends when Update
        // returns true. Real delta time keeps the bomb's timing independent of the time scale it
        // changes.
        bool endSlowMo = (smartBomb == null || 
                (initializedSmartBomb && smartBomb.Update(Game.Instance.GetRealDeltaTime())));
        
        if ( endSlowMo )
        {
			EndSlowMotion();
        }
	}
    
	/// <summary>
	/// Starts a given reward without checking charge; out-of-range levels are ignored. The gauge is
	/// still emptied.
	/// </summary>
	public void ForceStartSlowMotionWithPowerLevel(int level)
    {
		if ( isInSlowMo || (Game.Instance.gameMode != null && !Game.Instance.gameMode.hasGauge) )
			return;
        
        if ( level <= -1 || level >= gaugeRewards.Length )
            return;
        
		AudioSource returnedSource = AudioManager.Play(SOUND_GAUGE_ACTIVATE);
        
        // The loop sound starts only when the activate sound actually played.
        if ( returnedSource != null )
        {
            forceActiveLoopSource = AudioManager.Play(EFFECT_GAUGE_LOOP, 0.0f, false);
            if ( forceActiveLoopSource != null )
                forceActiveLoopSource.loop = true;
        }

		isInSlowMo = true;
		curSlowMoTime = 0.0f;
		slowMoTimeStamp = Time.realtimeSinceStartup;
		curRewardIndex = level;

		GaugeReward reward = gaugeRewards[level];

        EmptyGauge();
        
        if ( reward != null )
        {
            smartBomb = (SmartBombBase)GameFactory.Instance.GetObject(
                    GameFactoryBaseObj.GameFactoryObjIDs.eSmartBomb, reward.smartBombName);
        }

        if ( smartBomb != null )
        {
            smartBomb.Init();
            initializedSmartBomb = true;
        }
    }
    
	private void StartSlowMotion() {
		if ( isInSlowMo || (Game.Instance.gameMode != null && !Game.Instance.gameMode.hasGauge) )
			return;

		int rewardIndex = GetCurrentRewardIndex();
		if ( rewardIndex == -1 )
			return;

		GaugeReward reward = gaugeRewards[rewardIndex];
		// Activation needs chargeToUse, not chargeRequired.
		if ( chargeInCurrentGauge < reward.chargeToUse ) {
			GaugeButtonDenied();
			return;
		}

		AudioSource returnedSource = AudioManager.Play(SOUND_GAUGE_ACTIVATE);
        
        if ( returnedSource != null )
        {
            forceActiveLoopSource = AudioManager.Play(EFFECT_GAUGE_LOOP, 0.0f, false);
            if ( forceActiveLoopSource != null )
                forceActiveLoopSource.loop = true;
        }

		Debug.Log("START SLOW MOTION");
		ZombieTossTutorial.Instance.Trigger(ZombieTossTutorial.Instance.GaugeUsedTrigger);
		isInSlowMo = true;
		curSlowMoTime = 0.0f;
		slowMoTimeStamp = Time.realtimeSinceStartup;
		curRewardIndex = rewardIndex;
		
		EmptyGauge();
        
        if ( reward != null )
        {
            smartBomb = (SmartBombBase)GameFactory.Instance.GetObject(
                    GameFactoryBaseObj.GameFactoryObjIDs.eSmartBomb, reward.smartBombName);
        }

        if ( smartBomb != null )
        {
            smartBomb.Init();
            initializedSmartBomb = true;
        }
	}
	
	public void EndSlowMotion() {
		if ( !isInSlowMo )
			return;
        
        AudioManager.Play(EFFECT_GAUGE_DEACTIVATE);
        
  		if ( forceActiveLoopSource != null )
  		{
            AudioManager.OnClipCompleted(forceActiveLoopSource);
            forceActiveLoopSource = null;
  		}
		
		Debug.Log("END SLOW MOTION");
		isInSlowMo = false;
		curSlowMoTime = slowMoTimeStamp = 0.0f;
        
        // The reward is read before the index is reset so the smart bomb goes back under the name
        // it was fetched with.
        GaugeReward reward = gaugeRewards[curRewardIndex];
		curRewardIndex = -1;

		ZombieTossTutorial.Instance.Trigger(ZombieTossTutorial.Instance.ForceGaugeDoneTrigger);

        if ( reward != null && smartBomb != null )
            GameFactory.Instance.ReturnObject(smartBomb, GameFactoryBaseObj.GameFactoryObjIDs.eSmartBomb, reward.smartBombName);
        
        smartBomb = null;
        initializedSmartBomb = false;
        
        ParticleEffectFactoryInterface.Instance.OnEndSlowMotion();
    }
    
    public bool IsCurrentRewardMaxed()
    {
        // Without rewards the gauge is never maxed.
        if ( gaugeRewards.Length <= 0 )
            return false;
        
        GaugeReward reward = gaugeRewards[GetCurrentRewardIndex()];
        
        return ( chargeInCurrentGauge >= reward.chargeToUse );
    }
             
	public float GetChargeAtFull(bool smartBombGauge)
	{
		// The smart bomb gauge reports the last reward's chargeRequired; the normal gauge reports
		// the current reward's chargeToUse. Both give 0 when there are no rewards.
		if(smartBombGauge)
		{
			if ( gaugeRewards.Length <= 0 )
				return 0.0f;
			return gaugeRewards[gaugeRewards.Length - 1].chargeRequired;
		}
		else
		{
			int rewardIndex = GetCurrentRewardIndex();
			if(rewardIndex<0)
				return 0;
			GaugeReward reward = gaugeRewards[rewardIndex];
			return reward.chargeToUse;
		}
	}
	
	/// <summary>
	/// Returns -1 only when there are no rewards; otherwise gaugeRewardIndex as set from outside.
	/// </summary>
	private int GetCurrentRewardIndex() {
        if ( gaugeRewards.Length <= 0 )
            return -1;

        return gaugeRewardIndex;
	}

	private void UpdateGaugeLifeTime(float dt) {
		// While the secondary weapon is equipped, the timer stays at zero and nothing drains.
		if(Armory.Instance.GetCurrentWeapon() == Armory.Instance.GetSecondaryWeapon()){
			currentGaugeLifeTime = 0;
			return;
		}
			
		// A limit of 0 disables drain. Only AddCharge resets the timer, so once past the limit,
		// draining repeats every update until charge reaches 0 or more is added;
		// forceStopDrainOverTime pauses it without resetting the timer.
		if ( chargeInCurrentGauge > 0.0f && emptyGaugeLifeTimeLimit > 0.0f) {
			currentGaugeLifeTime += dt;
			if ( currentGaugeLifeTime >= emptyGaugeLifeTimeLimit && !forceStopDrainOverTime ) {
                
                // A full gauge past the limit loses half its charge at once: 10 drops to 5 before
                // the per-second drain applies.
                if ( IsCurrentRewardMaxed() )
                {
                    RemoveCharge(chargeInCurrentGauge * 0.5f, false);
                }
                
				RemoveCharge( emptyGaugeLifeTimeCharge * dt, false );
			}
		}
	}

	private void RemoveCharge(float chargeAmount, bool smartBombGauge) {
		
		if ( Game.Instance.gameMode != null && !Game.Instance.gameMode.hasGauge)
			return;
		// Non-positive amounts are ignored, and charge is kept while the secondary weapon is
		// equipped.
		if ( chargeAmount <= 0.0f || Armory.Instance.GetCurrentWeapon() == Armory.Instance.GetSecondaryWeapon() )
			return;
        
        if ( !smartBombGauge )
		{
			// The clamp keeps charge from going below 0.
			chargeInCurrentGauge = Mathf.Clamp(chargeInCurrentGauge - chargeAmount, 0.0f, chargeInCurrentGauge);
		}
	}

	public void AddCharge(float chargeAmount, bool smartBombGauge) {

        // The normal gauge cannot be charged while its slow motion runs.
        if ( (!smartBombGauge && isInSlowMo) ||
            (Game.Instance.gameMode != null && !Game.Instance.gameMode.hasGauge) || 
            Armory.Instance.GetCurrentWeapon() == Armory.Instance.GetSecondaryWeapon() )
        {
			return;
        }
        
        // This local hides the field of the same name; the field is not changed here.
        int curRewardIndex = GetCurrentRewardIndex();
        if ( curRewardIndex < 0  )
        {
            return;
        }
        
		float prevChargeInCurrentGauge = chargeInCurrentGauge;
        
        // Smart bomb charge is accepted but not stored.
        if ( smartBombGauge )
		{
			return;
		}
		else
		{
			chargeInCurrentGauge += chargeAmount;
		}
		
		// Any charge restarts the drain countdown.
		currentGaugeLifeTime = 0.0f;
		
		AudioManager.Play(SOUND_GAUGE_CHARGED);
			
        int postRewardIndex = GetCurrentRewardIndex();
        GaugeReward currentReward = gaugeRewards[postRewardIndex];
        
        
		if ( postRewardIndex != curRewardIndex ) { //new GAUGE!, play fancy effects
            // Pitch rises with the reward index: index 1 of 4 rewards gives (1+2)/(4+2) = 0.5.
            float uiGaugePitch = ((float)postRewardIndex + 2.0f) / ((float)gaugeRewards.Length + 2.0f);
            AudioManager.Play(SOUND_GAUGE_INCREASE, 0.0f, uiGaugePitch, true);
            
            GameObject newGaugePFX = ParticleEffectFactoryInterface.Instance.InstantiatePfx(EFFECT_GUAGE_LEVEL_UP);
            if ( newGaugePFX != null )
                newGaugePFX.transform.position = gaugePos;
		}
		
		// The button position is looked up once, on the first charge, and cached.
		if(!gaugePosSet) {
			gaugePos = Common.GUICameraObj().GetComponent<GUIManager>().GetBombButtonPFXPos();
			gaugePosSet = true;
		}
        
        //plays the full gauge feedback when the current reward just became usable
		if (chargeInCurrentGauge >= currentReward.chargeToUse && prevChargeInCurrentGauge < currentReward.chargeToUse) {
            ZombieTossTutorial.Instance.Trigger(ZombieTossTutorial.Instance.GaugeReachedFirstRewardTrigger);
            AudioManager.Play(EFFECT_GAUGE_FULL);
		}
	}
    
    public void HandleMiss()
    {
        RemoveCharge(emptyOnMissCharge, false);
    }
    
    public void HandleFriendlyKill()
    {
        RemoveCharge(emptyOnFriendlyKillCharge, false);
    }
    
    public void HandleNonComboKill()
    {
        RemoveCharge(emptyOnNonComboKillCharge, false);
    }
    
	private void EmptyGauge() {
		if ( Game.Instance.gameMode != null && !Game.Instance.gameMode.hasGauge)
			return;

		chargeInCurrentGauge = 0.0f;
	}
    
    public float GetCurrentMultiplier() {
        // Outside slow motion curRewardIndex is -1, so the multiplier is 1.
        if ( curRewardIndex < 0 || gaugeRewards[curRewardIndex] == null )
            return 1.0f;
        
        return gaugeRewards[curRewardIndex].bonusMultiplier;
    }
    
    public float GetMaxMultiplier() {
        if ( gaugeRewards.Length <= 0 )
            return 1.0f;
        
        // Uses the last reward's multiplier as the maximum.
        return gaugeRewards[gaugeRewards.Length - 1].bonusMultiplier;
    }
    
    //gets the percentages related to the gauge and its rewards
    //currentRewardIndex -- current reward set, one-based
    //percentToNextReward -- always set to zero
    //percentToUseGauge -- how much of the charge needed to use the gauge has been filled (0 to 1)
    public void GetGaugeProgress(ref int currentRewardIndex, ref float percentToNextReward, ref float percentToUseGauge) {
		percentToNextReward = 0.0f;
		
        currentRewardIndex = GetCurrentRewardIndex();
		
        if ( currentRewardIndex < 0 || currentRewardIndex >= gaugeRewards.Length) {
            percentToUseGauge = 0.0f;
        } else {
            // A chargeToUse of 0 gives 0 rather than dividing; otherwise the ratio is clamped, so
            // 3 of 6 gives 0.5 and 9 of 6 gives 1.
            percentToUseGauge = Mathf.Clamp01( gaugeRewards[currentRewardIndex].chargeToUse == 0.0f ? 
                    0.0f : chargeInCurrentGauge / gaugeRewards[currentRewardIndex].chargeToUse);
        }
		
        // Converts to one-based, so no rewards reports 0.
        ++currentRewardIndex;
    }
}
