/*
 * Runs one use of a smart bomb: it picks the live targets on screen, slows game time while they
 * are hit, kills them in the configured way and awards gauge charge. The constructor copies
 * settings from SmartBombEditorDataBase. Init gathers targets, plays the start sound, stores the
 * current time scale and disables weapon input. The owner then calls Update each frame until it
 * returns true. Subclasses call OnTargetHit as targets are reached and OnDone when finished.
 * Update reports completion only after the time-scale ramp has returned to normal and OnDone has
 * run, and then calls CleanUp to restore time and input.
 */
using UnityEngine;
using MTools;

public class SmartBombBase
{
	public class GaugeReward
	{
		public int numTargets;
		public float charge;
	}
	protected string costumeOnDeath;
	public enum SmartBombType{
		eBombThrow,
		eBombBoomerang,
		eBombAnimatedPivot,
	}
	protected SmartBombType smartBombType;
	public enum DeathType
	{
		eExplode,
		eDissapear,
		eCut,
		eBurn,
	}
	protected DeathType deathType;
	public enum DeathTiming
	{
		eOnHit,
		eOnAllHit,
	}
	protected DeathTiming deathTiming;
	public enum TimeScaleEndTiming
	{
		eOnFirstHit,
		eOnAllHit,
	}
	public enum TimeScaleState
	{
		eTransIn,
		eAtSlow,
		eTransOut,
		eDone,
	}
	/// <summary>
	/// Shared by all instances and created once, on first construction, as a GameObject named
	/// SmartBombs.
	/// </summary>
	public static UnityEngine.Transform SmartBombsParentTransform = null;
	protected MArray bombTargets;
	/// <summary>
	/// Holds indices into bombTargets for targets not yet hit. It starts with one entry per target
	/// and shrinks in OnTargetHit, so an empty list means every target has been hit.
	/// </summary>
	protected MArray targetsToHitIndicies;
	protected Camera targetCamera;
	protected Vector3 cutVelocity;
	protected string prefabName;
	private float explosionForceMin;
	private float explosionForceMax;
	private float explosionForceUpwardsModifier;
	private float cutStrength;
	/// <summary>
	/// True outside an active use: it is set in the constructor and by OnDone and CleanUp, and
	/// cleared by Init. Update needs it true before it can finish.
	/// </summary>
	private bool isDone;
	
	private float startingTimeScale;
	/// <summary>
	/// Time accumulated in the current ramp, whether trans-in or trans-out. It is divided by
	/// transTimeScaleTimeLenth to get the ramp fraction.
	/// </summary>
	private float transTimeScaleCurrentTimeLength;
	private float slowDownTimeScale;
	private float transTimeScaleTimeLenth;
	private TimeScaleEndTiming timeScaleEndTiming;
	private TimeScaleState timeScaleState;
	
	private GaugeReward[] gaugeRewards;
	
	private string onTargetHitAudioName;
	private string onInitAudioName;
	
	protected SmartBombBase(SmartBombEditorDataBase data)
	{
		if(SmartBombsParentTransform == null)
		{
			SmartBombsParentTransform = new GameObject("SmartBombs").transform;
		}
		
		smartBombType = data.SmartBombType;
		deathType = data.DeathType;
		deathTiming = data.DeathTiming;
		prefabName = data.PrefabName;
		bombTargets = new MArray();
		targetsToHitIndicies = new MArray();
		targetCamera = Camera.mainCamera;
		explosionForceMin = data.ExplosionForceMin;
		explosionForceMax = data.ExplosionForceMax;
		explosionForceUpwardsModifier = data.ExplosionForceUpwardsModifier;
		onTargetHitAudioName = data.OnTargetHitAudioName;
		onInitAudioName = data.OnInitAudioName;
		cutStrength = data.CutStrength;
		cutVelocity = Vector3.up;
		costumeOnDeath = data.CostumeOnDeath;
		
		slowDownTimeScale = data.SlowDownTimeScale;
		transTimeScaleTimeLenth = data.TransTimeScaleTimeLenth;
		timeScaleEndTiming = data.TimeScaleEndTiming;
		isDone = true;
		timeScaleState = TimeScaleState.eTransIn;	//<--- It has to be this, since we want to freeze time on all hit but die on first.
		
		int c = data.GaugeRewards.Length;
		gaugeRewards = new GaugeReward[c];
		for(int i=0;i<c;++i)
		{
			GaugeReward g = new GaugeReward();
			g.numTargets = data.GaugeRewards[i].numTargets;
			g.charge = data.GaugeRewards[i].charge;
			gaugeRewards[i] = g;
		}
		
		GaugeReward curGaugeReward = null;
		GaugeReward nextGaugeReward = null;
		GaugeReward tempGaugeReward = null;
		// Exchange sort into ascending numTargets order, so rewards for 5, 2 and 3 targets end up
		// as 2, 3, 5. GetGaugeChargeForTargetKills relies on this order.
		for(int i=0;i<c;++i)
		{
			curGaugeReward = gaugeRewards[i];
			for(int j=i+1;j<c;++j)
			{
				nextGaugeReward = gaugeRewards[j];
				
				if(curGaugeReward.numTargets > nextGaugeReward.numTargets)
				{
					tempGaugeReward = curGaugeReward;
					curGaugeReward = nextGaugeReward;
					nextGaugeReward = tempGaugeReward;
					gaugeRewards[i] = curGaugeReward;
					gaugeRewards[j] = nextGaugeReward;
				}
			}
		}
	}
	
	public virtual void Init()
	{
		FindTargets();
		
		if(!string.IsNullOrEmpty(onInitAudioName))
		{
			AudioManager.Play(onInitAudioName);
		}
		isDone = false;
		// Saved so the trans-in ramp starts from the time scale in effect when the bomb fires. The
		// trans-out ramp ends at Game.InitialTimeScale instead.
		startingTimeScale = Time.timeScale;
		timeScaleState = TimeScaleState.eTransIn;
		transTimeScaleCurrentTimeLength = 0.0f;
		
		Armory.Instance.DisableWeaponInput(true);
	}
	/// <summary>
	/// Updates this instance.
	/// </summary>
	/// <returns>True if it's done, false if not.</returns>
	/// <param name="timeDelta">Time delta.</param>
	public virtual bool Update(float timeDelta)
	{
		if(timeScaleState == TimeScaleState.eTransIn)
		{
			transTimeScaleCurrentTimeLength += timeDelta;
			// A zero ramp length jumps straight to the end value instead of dividing by zero.
			float t = transTimeScaleTimeLenth == 0 ? 1:transTimeScaleCurrentTimeLength/transTimeScaleTimeLenth;
			t = Mathf.Clamp01(t);
			
			if(t == 1)
			{
				timeScaleState = TimeScaleState.eAtSlow;
			}
			
			// Linear blend from the starting scale to the slow scale. With start 1, slow 0.01 and
			// length 0.25, after 0.125 elapsed t is 0.5 and the scale is 0.505. The physics step
			// is scaled by the same factor so physics keeps pace with the slower time.
			t = startingTimeScale - (startingTimeScale - slowDownTimeScale) * t;
			
			GameTime.timeScale = t;
			GameTime.fixedDeltaTime	= t * Game.InitialFixedDeltaTime;
			
			ParticleEffectFactoryInterface.Instance.OnBeginSlowMotion();
		}
		else if(timeScaleState == TimeScaleState.eTransOut)
		{
			transTimeScaleCurrentTimeLength += timeDelta;
			float t = transTimeScaleTimeLenth == 0 ? 1:transTimeScaleCurrentTimeLength/transTimeScaleTimeLenth;
			t = Mathf.Clamp01(t);
			
			if(t == 1)
			{
				timeScaleState = TimeScaleState.eDone;
			}
			
			t = slowDownTimeScale + (Game.InitialTimeScale - slowDownTimeScale) * t;
			
			GameTime.timeScale = t;
			GameTime.fixedDeltaTime	= t * Game.InitialFixedDeltaTime;
			
			ParticleEffectFactoryInterface.Instance.OnBeginSlowMotion();
		}
		
		// The eAtSlow state has no branch above, so time stays slowed until BeginTimeScaleTransOut
		// is called from OnTargetHit or OnDone.
		bool ret = timeScaleState == TimeScaleState.eDone && isDone;
		
		if(ret)
		{
			CleanUp();
		}
		
		return ret;
	}
#region -------------------- Bomb Targets
	/// <summary>
	/// Finds the targets.
	/// </summary>
	private void FindTargets()
	{
		bombTargets.clear();
		targetsToHitIndicies.clear();
		
		System.Collections.Generic.List<Target> targets = GameFactory.Instance.activeTargets;
		
		foreach(Target target in targets)
		{
			// Only hit targets of the opposite side
			if(Game.Instance.gameMode != null && target.isDark == Game.Instance.gameMode.isDark)
			{
				continue;
			}
			
			if(target.IsDead())
			{
				continue;
			}
			
			if(target.IgnoredBySmartBomb)
			{
				continue;
			}
			
			// Check if is in frustum started targeting
			if(target.targetModel != null && target.targetModel.isInFrustrum())
			{
				// The index is taken before the add, so it equals the target's position in
				// bombTargets.
				targetsToHitIndicies.addObject(bombTargets.count());
				bombTargets.addObject(target);
			}
		}
	}
	
	// Hit detection
	protected bool AllTargetsHit()
	{
		return targetsToHitIndicies.count() <= 0;
	}
	
	/// <summary>
	/// OnDone is called just before destroying this instance.
	/// </summary>
	protected virtual void OnDone()
	{
		// This guard means a second call neither restarts the ramp nor adds charge twice.
		if(isDone)
		{
			return;
		}
		isDone = true;
		
		BeginTimeScaleTransOut();
		
		// Add charge to Gauge
		float charge = GetGaugeChargeForTargetKills(bombTargets.count());
		Game.Instance.cutManager.forceGauge.AddCharge(charge, true);
	}
	
	/// <summary>
	/// Called when a target is hit
	/// </summary>
	/// <param name="target">Target.</param>
	protected virtual void OnTargetHit(Target target)
	{
		int targetCount = bombTargets.count();
		int hitsToGetCount = targetsToHitIndicies.count();
		bool targetHit = false;
		
		// First find the target index for this target
		for(int i=0;i<targetCount;++i)
		{
			Target iTarget = (Target)bombTargets.objectAtIndex(i);
			if(iTarget == target)
			{
				// Now find that index in the targetsToHit array, and delete it.
				for(int j=0;j<hitsToGetCount;++j)
				{
					int hitIndex = (int)targetsToHitIndicies.objectAtIndex(j);
					if(hitIndex == i)
					{
						targetsToHitIndicies.removeObjectAtIndex(j);
						targetHit = true;
						break;
					}
				}
				break;
			}
		}
		
		if(!targetHit)
		{
			return;
		}
		
		bool allHit = AllTargetsHit();
		
		if(allHit)
		{
			Armory.Instance.DisableWeaponInput(false);
		}
		
		switch (deathTiming)
		{
			case DeathTiming.eOnAllHit:
			{
				// Nothing dies until the last target is hit; then every found target is killed.
				// OnTargetKill skips targets that are already dead.
				if(allHit)
				{
					for(int i=0;i<targetCount;++i)
					{
						Target iTarget = (Target)bombTargets.objectAtIndex(i);
						OnTargetKill(iTarget);
					}
				}
				break;
			}
			case DeathTiming.eOnHit:
			{
				OnTargetKill(target);
				break;
			}
		}
		
		if(!string.IsNullOrEmpty(onTargetHitAudioName))
		{
			AudioManager.Play(onTargetHitAudioName);
		}
		
		if(timeScaleEndTiming == TimeScaleEndTiming.eOnAllHit)
		{
			if(allHit)
			{
				BeginTimeScaleTransOut();
			}
		}
		else if(timeScaleEndTiming == TimeScaleEndTiming.eOnFirstHit)
		{
			BeginTimeScaleTransOut();
		}
	}
	
	private void BeginTimeScaleTransOut()
	{
		if(timeScaleState == TimeScaleState.eTransOut || timeScaleState == TimeScaleState.eDone)
		{
			return;
		}
		timeScaleState = TimeScaleState.eTransOut;
		// Starts the trans-out at the point matching the current slowdown, so the scale does not
		// jump. With length 0.25, a scale running from 1 to 0.01, and 0.1 elapsed in trans-in, the
		// scale is 0.604. Trans-out then starts at 0.15, giving t 0.6 and 0.01 + 0.99 × 0.6 =
		// 0.604 when the initial scale is 1. After a full trans-in it starts at 0.
		transTimeScaleCurrentTimeLength = Mathf.Max(0.0f, transTimeScaleTimeLenth - transTimeScaleCurrentTimeLength);
	}
	
	protected virtual void OnTargetKill(Target target)
	{
		if(target.IsDead())
		{
			return;
		}
		
		TargetModel model = target.targetModel;
		
		// The target is marked dead before the visual handling, so later calls for it return at
		// the check above.
		model.target.Die();
		
		// This name takes priority over deathType: the model is hidden and a pop effect is placed
		// at the target's x and y, keeping the effect's own z.
		if(target.name == "hazmat_zombie")
		{
			target.targetModel.SetRenderersEnabled(false);
			GameObject hazmatDeathPFX = ParticleEffectFactoryInterface.Instance.InstantiatePfx(Target.hazmatPopPFXID, "bloody_pop");
			if(hazmatDeathPFX)
			{
				hazmatDeathPFX.transform.position = new Vector3(target.Transform_Ref.position.x,target.Transform_Ref.position.y,hazmatDeathPFX.transform.position.z);
				if(ParticleEffectFactoryInterface.ShouldDestroyParticles()) { UnityEngine.Object.Destroy(hazmatDeathPFX.gameObject, 1f); }
			}
		}
		else if(deathType == DeathType.eExplode)
		{
			if(!string.IsNullOrEmpty(costumeOnDeath))
			{
				model.ApplyCostume(costumeOnDeath,false);
			}
			model.ExplodeModel(explosionForceMin, explosionForceMax, model.transform.position, 0f, explosionForceUpwardsModifier, ForceMode.Impulse);
		}
		else if(deathType == DeathType.eDissapear)
		{
			model.SetRenderersEnabled(false);
		}
		else if(deathType == DeathType.eCut)
		{
			if(!string.IsNullOrEmpty(costumeOnDeath))
			{
				model.ApplyCostume(costumeOnDeath,false);
			}
			model.Cut(cutVelocity * cutStrength,true);
		}
		else if(deathType == DeathType.eBurn)
		{
			model.IgniteModel();
		}
		
		ForceGauge forceGauge = Game.Instance.cutManager.forceGauge;
		
		// Bosses on the opposing side, or any boss when there is no game mode, post a boss_hit
		// event instead of scoring. Every other target scores ScorePoints times the gauge
		// multiplier, truncated to an int, so 150 × 1.5 gives 225.
		if(target.isBoss && (Game.Instance.gameMode == null || target.isDark != Game.Instance.gameMode.isDark))
		{
			StateMachine SM = StateMachine.MainInstance();
			SMEvent e = SM.CreateEvent("boss_hit", target);
			SM.PostEvent(e, null);
		}
		else
		{
			Game.Instance.AddScore((int)(target.ScorePoints * forceGauge.GetCurrentMultiplier()), true, false);
			Vector3 pos = target.transform.position;
			pos.z = 0.5f;
			Game.Instance.cutManager.CreateKillText(
			pos, "X"+forceGauge.GetCurrentMultiplier().ToString()
			, null
			, (int)(target.ScorePoints * forceGauge.GetCurrentMultiplier()), false, true, (int)(forceGauge.GetCurrentMultiplier() - 1), null);
			Inventory.Instance.HandleKill(target.transform.position, 1);
		}
	}
	
	/// <summary>
	/// Maps a kill count to gauge charge using the sorted reward table. A count below the first
	/// threshold gives 0, a count at or above the last threshold gives the last charge, and a count
	/// between two thresholds interpolates linearly. With rewards (2 targets, 10) and (5 targets,
	/// 40) and 3 kills, the scan steps down from index 1 to index 0. Then t = (3 − 2) / 3, and the
	/// result is 10 + 30 × 1/3 = 20. Seven kills return 40.
	/// </summary>
	private float GetGaugeChargeForTargetKills(int numKills)
	{
		int gaugeRewardsSize = gaugeRewards.Length;
		
		if(gaugeRewardsSize <= 0)
		{
			return 0;
		}
		
		if(gaugeRewards[0].numTargets > numKills)
		{
			return 0;
		}
		
		float charge = 0.0f;
		int gaugeRewardsSizeIndex = gaugeRewardsSize - 1;
		
		GaugeReward gaugeReward = gaugeRewards[gaugeRewardsSizeIndex];
		
		// Walks down from the largest threshold to the highest one not above numKills. The earlier
		// check guarantees index 0 qualifies.
		while(gaugeRewardsSizeIndex > 0 && numKills < gaugeReward.numTargets)
		{
			gaugeReward = gaugeRewards[--gaugeRewardsSizeIndex];
		}
		
		if(gaugeReward.numTargets != numKills && gaugeRewardsSizeIndex >= 0 && gaugeRewardsSizeIndex + 1 < gaugeRewards.Length)
		{
			GaugeReward nextGaugeReward = gaugeRewards[gaugeRewardsSizeIndex + 1];
			
			float chargeDifference = nextGaugeReward.charge - gaugeReward.charge;
			
			if(charge < 0)
			{
				return gaugeReward.charge;
			}
			
			int numTargetDifference = nextGaugeReward.numTargets - gaugeReward.numTargets;
			// Two entries with the same threshold would divide by zero, so the lower entry's
			// charge is returned.
			if(numTargetDifference <= 0)
			{
				return gaugeReward.charge;
			}
			
			float t = ((float)(numKills - gaugeReward.numTargets))/((float)numTargetDifference);
			
			return gaugeReward.charge + chargeDifference * t;
		}
		
		return gaugeReward.charge;
	}
#endregion
	public virtual void CleanUp()
	{
		// Restores weapon input, the initial time scale and the physics step directly, whatever
		// state the ramp was in.
		Armory.Instance.DisableWeaponInput(false);
		
		bombTargets.clear();
		isDone = true;
		GameTime.timeScale = Game.InitialTimeScale;
		GameTime.fixedDeltaTime = Game.InitialFixedDeltaTime;
	}
}
