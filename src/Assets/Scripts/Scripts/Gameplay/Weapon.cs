/*
 * Drives a first-person melee weapon. A state machine (power up, rest, work, parried, power down)
 * decides each frame where the blade's shank and tip sit: either following the touch point
 * projected into the world, or a fixed pose. The model is then placed along that segment. Touch
 * callbacks from one static WeaponInput, shared by every instance, move the weapon between rest
 * and work. UpdatePhysics keeps a short history of touch samples, derives slash speed and
 * direction, and stretches a box collider along the swing only while the touch moves fast enough.
 * Pause, activation and deactivation run through power down and power up, and UpdateState fires
 * stored callbacks when those timers finish.
 */
using UnityEngine;

public class Weapon : MonoBehaviour{

	/// <summary>
	/// Chooses when EnableCollision may play the attack sound. PlayOnMove tries on every call,
	/// while PlayOnCollisionChange tries only when collision switches from off to on.
	/// </summary>
	public enum AttackSoundPlay
	{
		PlayOnMove,
		PlayOnCollisionChange,
	}
	
	/// <summary>
	/// Sizes the anchors, restShanks, restTips and distancesToCamera arrays, which Awake fills at
	/// indices 0 to 3 and NewAnchor reads by index.
	/// </summary>
	const int kNumConfigs = 4;//must correlate to those set in Awake for models
	
	public string ConsumableTargetPrefabName = string.Empty;
	public string ConsumableIconName = "item_s_sawfuel";
	
	public float comboMultiplier = 2.0f;
	public float meatMultiplier = 1.0f;
	public float weaponForce = 0.0f;
	public float KillCharge = 0.0f;
	
	public string specialWavesIntroText = "BONUS ROUND: Chainsaw Massacre!";
	
	/// <summary>
	/// Seconds of use after which Update ends ammo use and asks the Armory for the primary weapon.
	/// It is timed by weaponAmmoCurrentTime, which SetIsUsingAmmo resets.
	/// </summary>
	public float weaponAmmoTimeLength;
	private float weaponAmmoCurrentTime;
	public float WeaponAmmoCurrentTime { get { return weaponAmmoCurrentTime; } }
	private bool isUsingAmmo;
	/// <summary>
	/// Each sound started by this class checks this flag. It is false until WeaponWillActivate sets
	/// it and false again after WeaponDidDeactivate.
	/// </summary>
	private bool weaponSoundEnabled;
	
	public bool weaponCanCut = true;

	public int WeaponTargetTableIndex = -1;
	
	/// <summary>
	/// Turning sound off stops both looping sources at once. Turning it on starts nothing until the
	/// next state change calls WeaponOnSoundEnable.
	/// </summary>
	public void SetWeaponSoundEnabled(bool enable)
	{
		weaponSoundEnabled = enable;
		if(!weaponSoundEnabled)
		{
			DisableWeaponSounds();
		}
	}

	/// <summary>
	/// A repeated value returns early, so redundant calls do not reset the timer. Any real change
	/// restarts the timer at zero.
	/// </summary>
	public void SetIsUsingAmmo( bool inIsUsingAmmo )
	{
		if( inIsUsingAmmo == isUsingAmmo )
		{
			return;
		}
		isUsingAmmo = inIsUsingAmmo;
		weaponAmmoCurrentTime = 0.0f;
	}
	
	protected Transform realWeaponTip; // this is the derived child attached to the location of the actual model's tip
	protected bool weaponBGEffectEnabled = false;
	public int Damage = 1;
	protected string weaponTipName = "hilt_tip";
	public ParticleEffectID weaponBGHitEffectID = new ParticleEffectID("blood_PFX");
	public ParticleEffectID weaponGibHitEffectID = new ParticleEffectID("z_gib");
	
	
	/// <summary>
	/// UpdatePhysics positions and enables the collider only when the sample history holds more
	/// than this many entries, so with 1 at least two samples are needed.
	/// </summary>
	public int weaponInputCheckAgianst = 1;  //how many past inputs are valid when determining if there is collision
	
	WeaponTrail weaponTrail;
	public string kTrailShaderName = "Shaders/AdditiveFade";
	
	public string audio_WeaponIdleSoundName;
	public string audio_WeaponStartingSoundName;
	public string audio_WeaponStoppingSoundName;
	public string audio_WeaponAttackSoundName;
	/// <summary>
	/// Minimum real-time seconds between attack sounds in EnableCollision; 0 turns the throttle
	/// off.
	/// </summary>
	public float audio_WeaponAttackSoundDelay = 1.5f;
	public AttackSoundPlay audio_AttackSoundDelay = AttackSoundPlay.PlayOnCollisionChange;
	public string audio_WeaponToRestSoundName;
	public string audio_WeaponCutTargetSoundName;
	public string audio_WeaponDidBecomeActiveSoundName;
	public string audio_WeaponActiveSoundName;

	protected AudioSource audio_WeaponIdleSound;
	protected AudioSource audio_WeaponActiveSound;
	/// <summary>
	/// Real-time stamp of the last attack sound played by EnableCollision.
	/// </summary>
	float audio_WeaponAttackSoundTime = 0.0f;
	
	
	/// <summary>
	/// Registered with AudioManager by LoadWeapon and removed by UnloadWeapon.
	/// </summary>
	public AudioManager.Sound[] weaponAudio = new AudioManager.Sound[0];
	
	/// <summary>
	/// Distance from shank to tip. UpdateConsts rescales the rest, powered-down and toss tips to it
	/// and derives kHalfBladeLength by truncation, so both 10 and 11 give 5.
	/// </summary>
	public int kBladeLength = 10;
	private int kHalfBladeLength = 5;
	public float kTipLength = 1.0f;
	protected float kCameraOffset = 0.0f;
	
	/// <summary>
	/// UpdateAnchor keeps the anchor x within anchorX plus or minus kTiltLimitX, and the anchor y
	/// between anchorY minus kTiltLimitUp and anchorY plus kTiltLimitDown.
	/// </summary>
	public float kTiltLimitX = 1.0f;
	public float kTiltLimitUp = 0.5f;
	public float kTiltLimitDown = 0.25f;
	public float kDistToCamera = 10.0f;
	public int kColliderLength = 10;
	public float kPowerUpTime = 1;
	public float kPowerDownTime = 1;
	public float kTransitionFramesGo = 0.25f;
	public float kTransitionFramesStop = 0.25f;
	public float kTransitionFramesParried = 0.25f;
	/// <summary>
	/// Pivot from which the blade direction is taken while following input. Awake copies it into
	/// config 0, and UpdateAnchor moves it within the tilt limits. SetState restores it from
	/// savedAnchorPoint whenever the weapon leaves work.
	/// </summary>
	public Vector3 anchorPoint = new Vector3(0.0f, -2.0f, 2.3f);
	public Vector3 restPositionShank = new Vector3(1.5f, -2.1f, 6.0f);
	public Vector3 restPositionTip = new Vector3(-1.0f, -3.0f, 15.6f);
	public Vector3 poweredDownPositionTip = new Vector3(-2.25f, -4.5f, 15.5f);
	public Vector3 poweredDownPositionShank = new Vector3(0.0f, -2.7f, 7);
	public Vector3 parriedPositionTipRight = new Vector3(1.5f, 2.333f, 4.535f);
	public Vector3 parriedPositionShankRight = new Vector3(1.25f, -0.75f, 2);
	/// <summary>
	/// Parried overwrites these two with offset targets; Awake starts them at the right-side pair.
	/// </summary>
	public Vector3 parriedPositionTip = Vector3.zero;
	public Vector3 parriedPositionShank = Vector3.zero;
	public Vector3 tossPositionShank = new Vector3(-2, -2.5f, 6);
	public Vector3 tossPositionTip = new Vector3(-11, -4, 9.5f);
	/// <summary>
	/// Random offset added to the rest pose and the point it eases toward. UpdateIdleShake picks a
	/// new goal once the offset has reached the goal.
	/// </summary>
	Vector3 weaponIdleShakeOffset = Vector3.zero;
	Vector3 weaponIdleShakeGoal = Vector3.zero;
	public float idleShakeRadius = 0.0f;
	public float idleShakeStrength = 0.0f;
	/// <summary>
	/// World positions of blade base and tip, rebuilt by UpdatePosition every frame and passed to
	/// the model and the trail.
	/// </summary>
	protected Vector3 shankPos;
	protected Vector3 tipPos;
	protected Vector3 savedAnchorPoint;
	/// <summary>
	/// Snapshot taken by BeginTransition; UpdateTransition and UpdateTransitionTipBerp blend from
	/// it toward the pose computed this frame.
	/// </summary>
	protected Vector3 savedPositionShank;
	protected Vector3 savedPositionTip;
	
	public WeaponRecoil recoil = new WeaponRecoil();

	/// <summary>
	/// ePowerUp grows the blade and ends in eAtRest. eToWork and eToRest blend between the rest
	/// pose and the input-driven pose over kTransitionFramesGo and kTransitionFramesStop seconds.
	/// eParried blends toward a knocked-aside pose, ePowerDown shrinks the blade, and eDisabled
	/// makes Update skip everything after its checks.
	/// </summary>
	protected enum SaberState
	{
		ePowerUp,
		eAtRest,
		eToRest,
		eAtWork,
		eToWork,
		eDisabled,
		ePowerDown,
		eParried,
	}

	protected SaberState currentState = SaberState.eDisabled;

	protected GameObject model;
	public GameObject modelPrefab = null;
	protected GameObject tipGO;
	protected GameObject collisionGO;
	protected BoxCollider colliderComponent;
	/// <summary>
	/// Negative local position of the named tip child. UpdatePosition shifts the model by it
	/// through TransformPoint, so that child lands exactly on shankPos.
	/// </summary>
	protected Vector3 modelOffsetToTip = Vector3.zero;

	/// <summary>
	/// Counts up to kPowerUpTime during power up and down toward zero during power down;
	/// UpdatePowerUpDown scales the blade by its ratio.
	/// </summary>
	protected float currentPowerUpTime = 0;
	/// <summary>
	/// Accumulates Game.Instance.GetRealDeltaTime in UpdateState and is compared with the
	/// kTransitionFrames limits.
	/// </summary>
	protected float transitionFrameCount = 0;
	protected float anchorX;
	protected float anchorY;
	
	/// <summary>
	/// Plane facing +z through the preset anchor; UpdateAnchor raycasts onto it to tilt the pivot.
	/// </summary>
	protected Plane anchorPlane = new Plane();

	/// <summary>
	/// Converts the screen input and depth into the world tip position; the rays themselves come
	/// from Camera.main.
	/// </summary>
	protected Camera weaponCamera;

	Vector3[] anchors = new Vector3[ kNumConfigs ];
	Vector3[] restShanks = new Vector3[ kNumConfigs ];
	Vector3[] restTips = new Vector3[ kNumConfigs ];
	float[] distancesToCamera = new float[ kNumConfigs ];

	/// <summary>
	/// One touch sample: screen position plus real-time stamp.
	/// </summary>
	protected struct SaberInput
	{
		public Vector2 pos;
		public float timeStamp;
	}
	/// <summary>
	/// Samples stored in an MArray and cast back to SaberInput when read. The history is emptied by
	/// slow movement and by any move to rest, disabled or power down.
	/// </summary>
	protected MTools.MArray saberInputs = new MTools.MArray();
	protected float saberInputSlashSpeed = 0.0f;
	protected Vector2 saberInputSlashVelocity = Vector2.zero;
	private float lastUpdateTime = 0;
	/// <summary>
	/// Minimum per-sample movement in screen units for collision to stay on. The field below holds
	/// its square (6 × 6 = 36) for comparing against sqrMagnitude, so the two must change together.
	/// </summary>
	protected const float saberInputSlashSpeedCollisionRequirement = 6.0f;
	protected float saberInputSlashSpeedCollisionRequirementSqr = 36.0f;
	/// <summary>
	/// Samples closer than this to the previous one are dropped, which keeps the history to at most
	/// about 40 samples per second.
	/// </summary>
	protected const float saberMinInputDelay = 0.025f;

	public Vector2 SaberInputSlashVelocity { get { return saberInputSlashVelocity; } }
	
	/// <summary>
	/// Jumps straight to eAtWork, without the eToWork blend, when a touch is currently down.
	/// </summary>
	public void AtWorkIfInput()
	{
		if( weaponInput != null && weaponInput.IsInputDown() )
		{
			SetState( SaberState.eAtWork );
		}
	}

	/// <summary>
	/// Enabling from eDisabled starts power up and resets the real-time clock used under time
	/// scaling. From any other state except power up, enabling snaps the weapon to rest. Disabling
	/// clears the pause and input-block flags and drops any pending resume callback so a stale one
	/// is not invoked, then dismisses the trail. The model's hierarchy is shown or hidden to match
	/// in every case.
	/// </summary>
	public virtual void Enable( bool bEnable )
	{
		if( bEnable )
		{
			// Could be just a new game and we're getting woken up by the msg "menu returned", or on resume.
			if( currentState == SaberState.eDisabled )
			{
				if(model == null && IsInitialized)
				{
					Init();
				}
				SetState( SaberState.ePowerUp );
				lastUpdateTime = Time.realtimeSinceStartup;
			}
			else if( currentState != SaberState.ePowerUp )
			{
				SetState( SaberState.eAtRest );
			}
		}
		else
		{
			bDisableInput = bPaused = bHardPaused = false;
			pauseResumeCallback = null;

			SetState( SaberState.eDisabled );

			if( weaponTrail != null )
			{
				weaponTrail.GoAway();
			}
		}

		if( model != null )
		{
			model.SetActiveRecursively( bEnable );
		}
	}

	/// <summary>
	/// Tracks whether the collider currently has depth kColliderLength; EnableCollision resizes
	/// only when this changes.
	/// </summary>
	bool bCollisionEnabled = false;

	protected bool bPaused = false;
	protected bool bDisableInput = false;
	protected bool bHardPaused = false;
	protected PauseResumeCallback pauseResumeCallback = null;

	/// <summary>
	/// Shared by all Weapon instances and created by the first Awake. WeaponWillActivate rebinds
	/// its delegates to whichever weapon is activating.
	/// </summary>
	static WeaponInput weaponInput = null;
	protected static Rect zeroRect = new Rect( 0, 0, 0, 0 );
	protected Rect pauseButtonRect = zeroRect;
	protected Rect gaugeButtonRect = zeroRect;
	protected Rect weaponSwitchRect = zeroRect;
	protected Vector3 gaugeButtonExtents = Vector3.zero;
	protected GameObject gaugeButton = null;

	//--------------------

	public delegate void PauseResumeCallback();

	public Bounds GetColliderBounds() 

	{
		return colliderComponent != null ? colliderComponent.bounds : new Bounds();
	}

	/// <summary>
	/// When collision is off the collider depth is 0, so this reports bounds with depth
	/// kColliderLength, as if collision were on.
	/// </summary>
	public Bounds GetActiveColliderBounds()
	{
		if( colliderComponent == null )
			return new Bounds();

		if( bCollisionEnabled )
			return colliderComponent.bounds;

		Bounds t = colliderComponent.bounds;
		t.size = new Vector3( t.size.x, t.size.y, kColliderLength );
		return t;
	}
	
	public GameObject GetSaberTipObj(){
		return tipGO;
	}

	/// <summary>
	/// Hands both looping sources back to AudioManager when the weapon object goes away.
	/// </summary>
	void OnDestroy()
	{
		if(audio_WeaponActiveSound != null)
		{
			AudioManager.OnClipCompleted(audio_WeaponActiveSound);
		}
		
		if(audio_WeaponIdleSound != null)
		{
			AudioManager.OnClipCompleted(audio_WeaponIdleSound);
		}
	}

	/// <summary>
	/// Falls back to Camera.main if no tagged camera exists or the tagged object has no Camera. It
	/// then fills the four presets and applies preset 0. The first instance creates the shared
	/// input and binds its own handlers. Init can fail while the model is missing, and Update keeps
	/// retrying it.
	/// </summary>
	protected virtual void Awake()
	{
		GameObject camObj = GameObject.FindWithTag( "LightSaberCamera" );
		if( camObj == null )
		{
			weaponCamera = Camera.main;
		}
		else
		{
			weaponCamera = camObj.GetComponent <Camera>();
			if( weaponCamera == null )
			{
				weaponCamera = Camera.main;
			}
		}

		// Preset 0 takes the inspector values, so NewAnchor(0) leaves them unchanged.
		anchors[ 0 ] = anchorPoint;
		restShanks[ 0 ] = restPositionShank;
		restTips[ 0 ] = restPositionTip;
		distancesToCamera[ 0 ] = kDistToCamera;

		anchors[ 1 ] = new Vector3( 0.0f, -3.0f, 6.0f );
		restShanks[ 1 ] = new Vector3( 0.2f, -2.0f, 6.0f );
		restTips[ 1 ] = new Vector3( -1.0f, 4.0f, 12.0f );
		distancesToCamera[ 1 ] = 10.0f;

		anchors[ 2 ] = new Vector3( 0.0f, -2.5f, 3.0f );
		restShanks[ 2 ] = new Vector3( 0.45f, -2.0f, 6.0f );
		restTips[ 2 ] = new Vector3( 0.5f, 2.5f, 13.5f );
		distancesToCamera[ 2 ] = 7.0f;

		anchors[ 3 ] = new Vector3( 0.0f, -2.0f, 0.0f );
		restShanks[ 3 ] = new Vector3( 0.7f, -2.0f, 6.0f );
		restTips[ 3 ] = new Vector3( 2.22f, 0.928f, 15.5f );
		distancesToCamera[ 3 ] = 10.5f;

		NewAnchor( 0 );
		// Seeds the shake goal at the bare rest shank, so the first UpdateIdleShake picks a random
		// goal.
		weaponIdleShakeGoal = restPositionShank;
		
		parriedPositionTip = parriedPositionTipRight;
		parriedPositionShank = parriedPositionShankRight;

		if( weaponInput == null )
		{
			weaponInput = new WeaponInput();
			weaponInput.InitLineRenderer( (LayerMask) Camera.main.gameObject.layer );
			weaponInput.SetInputBeginDelegate( inputDidBegin );
			weaponInput.SetInputEndDelegate( inputDidEnd );
			weaponInput.SetInputCanceledDelegate( inputDidCancel );
		}

		Init();
	}

	/// <summary>
	/// Applies preset `which` and recentres the tilt plane and clamp centre on it; any index
	/// outside 0 to kNumConfigs-1 throws.
	/// </summary>
	void NewAnchor( int which )
	{
		anchorPoint = anchors[ which ];
		restPositionShank = restShanks[ which ];
		restPositionTip = restTips[ which ];
		kDistToCamera = distancesToCamera[ which ];
		anchorPlane.SetNormalAndPosition( Vector3.forward, anchorPoint );
		anchorX = anchorPoint.x;
		anchorY = anchorPoint.y;
		savedAnchorPoint = anchorPoint;
	}

	/// <summary>
	/// Records the current touch, walks the sample history in pairs, and derives the slash figures
	/// from it. Any step shorter than six screen units empties the history, so collision stays on
	/// only while the touch keeps moving quickly. Speed and velocity sum the squared lengths and
	/// vectors of the last three steps, then divide by the total step count. With 5 samples, steps
	/// 2 to 4 are summed and divided by 4.
	/// </summary>
	protected void UpdatePhysics( Ray touchRay )
	{
		SaberInput thisInput = new SaberInput();
		Vector3 inputPos = weaponInput.GetInputPos();
		thisInput.pos = new Vector2( inputPos.x, inputPos.y );
		thisInput.timeStamp = Time.realtimeSinceStartup;
		
		// Samples arriving within saberMinInputDelay of the newest stored one are discarded.
		if( saberInputs.count() > 0 )
		{
			if( thisInput.timeStamp - ((SaberInput) saberInputs.objectAtIndex(saberInputs.count()-1) ).timeStamp > saberMinInputDelay )
			{
				saberInputs.addObject( thisInput );
			}
		}
		else
		{
			saberInputs.addObject( thisInput );
		}
		
		saberInputSlashSpeed = 0;
		saberInputSlashVelocity = Vector2.zero;
		
		// The first loop pass overwrites prevInput, and its comparison is skipped.
		SaberInput prevInput = new SaberInput();
		prevInput.pos = Vector2.zero;
		
		int inputCount = saberInputs.count();
		Vector2 diff;
		int backwardsTimeLimit = 4;  //based on the past 4 inputscheck them to see if there was slash speed
		// When no clear happens, thisInput and prevInput end up as the two newest samples, which
		// the collider placement below uses.
		for( int i = 0 ; i < inputCount ; i++ )
		{
			prevInput = thisInput;
			thisInput = (SaberInput) saberInputs.objectAtIndex( i );
			
			// the first touch will have nothing to compare to
			if( i == 0 )
				continue;
			
			diff = thisInput.pos - prevInput.pos;

			//if any slice occurs within the interval, then the entire interval has no collision
			if( diff.sqrMagnitude < saberInputSlashSpeedCollisionRequirementSqr )
			{
				// Zeroing inputCount makes the averages below zero and sends control to the branch
				// that turns collision off.
				saberInputs.clear();
				inputCount = 0;
				break;
			}
			
			//show slashspeed ;
			if(inputCount - i < backwardsTimeLimit){
				// Only steps with i above inputCount-4 are summed, which is the newest three.
				saberInputSlashSpeed += diff.sqrMagnitude;
				saberInputSlashVelocity += diff;
			}
			
		}
		
		// With zero or one sample there are no steps, so both results fall back to zero.
		saberInputSlashSpeed = ( inputCount - 1 ) <= 0 ? 0 : saberInputSlashSpeed / ( inputCount - 1 );
		saberInputSlashVelocity = ( inputCount - 1 ) <= 0 ? Vector2.zero : saberInputSlashVelocity / ( inputCount - 1 );
		
		// Centres the collider between the ray origin and the previous sample's world point at
		// zero depth. It faces the collider along the ray, with its up axis on the latest screen
		// step, and sets the y size to that distance but never below the x size.
		if( collisionGO != null && inputCount > weaponInputCheckAgianst )
		{
			Vector2 delt = thisInput.pos - prevInput.pos;

			Vector3 touchRayOrigin = touchRay.origin;
			Vector3 position = Camera.main.ScreenToWorldPoint( prevInput.pos );

			collisionGO.transform.position = ( ( touchRayOrigin + position ) * 0.5f );
			collisionGO.transform.rotation = Quaternion.LookRotation( touchRay.direction, new Vector3( delt.x, delt.y, 0 ) );
	
			float dist = Vector3.Distance( touchRayOrigin, position );
			colliderComponent.size = new Vector3( colliderComponent.size.x, Mathf.Clamp( dist, colliderComponent.size.x, dist ), colliderComponent.size.z );

			// Called every qualifying frame, which also drives the attack sound and recoil rules
			// in EnableCollision.
			EnableCollision( true );
		}
		else
		{
			EnableCollision( false );
		}
	}

	/// <summary>
	/// Waits for the game to start, then retries Init once per frame until it succeeds, skipping
	/// the rest of that frame. Disabled weapons stop there. Otherwise it polls input, runs the ammo
	/// timer, advances timers and state, then positions the blade before decals and trail read it.
	/// </summary>
	protected virtual void Update()
	{
		if( !Game.Instance.GameStarted )
		{
			return;
		}

		if(!IsInitialized)
		{
			Init();
			return;
		}

		if( currentState == SaberState.eDisabled )
		{
			return;
		}

		weaponInput.Update();
		
		if( isUsingAmmo )
		{
			// Ammo time uses scaled deltaTime. On expiry the frame returns before any state or
			// position update.
			weaponAmmoCurrentTime += Time.deltaTime;
			if( weaponAmmoCurrentTime >= weaponAmmoTimeLength )
			{
				isUsingAmmo = false;
				Armory.Instance.UsePrimaryWeapon( true );
				return;
			}

		}

		UpdateState();
		UpdatePosition();
		UpdateDecals();

		if( weaponTrail != null )
		{
			weaponTrail.DoUpdate( shankPos, tipPos );
		}
	}

	/// <summary>
	/// Uses real elapsed time since lastUpdateTime instead of deltaTime whenever GameTime.timeScale
	/// is not 1.
	/// </summary>
	private void UpdateIdleShake()
	{
		float dt = Time.deltaTime;
		if( GameTime.timeScale != 1.0f )
		{
			dt = Time.realtimeSinceStartup - lastUpdateTime;
		}

		// Update the idle shake
		if(
			( weaponIdleShakeGoal == restPositionShank )
			|| ( weaponIdleShakeGoal == weaponIdleShakeOffset + restPositionShank )
		)
		{
			weaponIdleShakeGoal = restPositionShank + new Vector3
			(
				Random.Range( -idleShakeRadius, idleShakeRadius ),
				Random.Range( -idleShakeRadius, idleShakeRadius ),
				Random.Range( -idleShakeRadius, idleShakeRadius )
			);
		}

		// Eases the shaken shank toward the goal by a fraction dt × idleShakeStrength, which Lerp
		// caps at 1. With dt 0.016 and strength 10, the offset covers 16% of the remaining gap.
		weaponIdleShakeOffset = Vector3.Lerp( restPositionShank + weaponIdleShakeOffset, weaponIdleShakeGoal, dt * idleShakeStrength ) - restPositionShank;
	}

	/// <summary>
	/// Computes shankPos, tipPos and the blade direction for the current state, then places the
	/// model so the blade runs from shank along that direction.
	/// </summary>
	protected virtual void UpdatePosition()
	{
		Vector3 unit;

		if( currentState == SaberState.eAtWork || currentState == SaberState.eToWork )
		{
			Vector3 inputPosition = weaponInput.GetInputPos();

			kCameraOffset = recoil.UpdateRecoilPossition();
			// Update Position
			float distance = kDistToCamera + kCameraOffset + kHalfBladeLength;

			Ray r = Camera.main.ScreenPointToRay( inputPosition );
			distance *= Vector3.Dot( r.direction, Vector3.forward );
			Vector3 pos = new Vector3( inputPosition.x, inputPosition.y, distance );

			tipPos = weaponCamera.ScreenToWorldPoint( pos );
			
			if( currentState == SaberState.eAtWork )
			{
				// The pivot tilts only once fully at work, not while blending in.
				UpdateAnchor();
			}
		
			unit = ( tipPos - anchorPoint );
			unit.Normalize();
			// The shank sits kBladeLength back from the tip on the line from the pivot through the
			// tip.
			shankPos = tipPos + unit * -kBladeLength;

			if( currentState == SaberState.eAtWork )
			{
				UpdatePhysics( r );
			}
			else
			{
				// Blends from the pose saved when eToWork began toward the input-driven pose just
				// computed.
				UpdateTransition( transitionFrameCount / kTransitionFramesGo );

				unit = tipPos - shankPos;
				unit.Normalize();
			}

		}
		else if( currentState == SaberState.eParried )
		{
			// Builds the same input-driven pose as at work, then adds the eased displacement from
			// the saved pose to the parried targets. The knocked-aside blade therefore still
			// follows the finger, and once the blend ends the full displacement stays applied.
			Vector3 inputPosition = weaponInput.GetInputPos();

			kCameraOffset = recoil.UpdateRecoilPossition();

			// Update Position
			float distance = kDistToCamera + kCameraOffset + kHalfBladeLength;

			Ray r = Camera.main.ScreenPointToRay( inputPosition );
			distance *= Vector3.Dot( r.direction, Vector3.forward );
			Vector3 pos = new Vector3( inputPosition.x, inputPosition.y, distance );
			pos = weaponCamera.ScreenToWorldPoint( pos );
			
			UpdateAnchor();
			
			unit = ( pos - anchorPoint );
			unit.Normalize();
			Vector3 realShank = pos + unit * -kBladeLength;;
			
			tipPos = parriedPositionTip;
			shankPos = parriedPositionShank;
			
			if( transitionFrameCount < kTransitionFramesParried )
			{
				UpdateTransitionTipBerp( transitionFrameCount / kTransitionFramesParried );
			}

			tipPos = pos + tipPos - savedPositionTip;
			shankPos = realShank + shankPos - savedPositionShank;

			unit = tipPos - shankPos;
			unit.Normalize();

			UpdatePhysics( r );
		}
		else if( currentState == SaberState.eAtRest || currentState == SaberState.eToRest )
		{
			// eToRest blends from the saved pose to the rest pose; once the blend time has passed,
			// or in eAtRest, the idle shake is applied instead.
			tipPos = restPositionTip;
			shankPos = restPositionShank;

			if( transitionFrameCount < kTransitionFramesStop && currentState == SaberState.eToRest )
			{
				UpdateTransition( transitionFrameCount / kTransitionFramesStop );
			}
			else
			{
				UpdateIdleShake();
				tipPos = restPositionTip + weaponIdleShakeOffset;
				shankPos = restPositionShank + weaponIdleShakeOffset;
			}
			
			unit = tipPos - shankPos;
			unit.Normalize();
		}
		else if(( currentState == SaberState.ePowerUp ) || ( currentState == SaberState.ePowerDown ))
		{
			// Power down aims at the powered-down pose and power up at the rest pose;
			// UpdatePowerUpDown then shortens the tip by the timer ratio.
			if( currentState == SaberState.ePowerDown )
			{
				tipPos = poweredDownPositionTip;
				shankPos = poweredDownPositionShank;
			}	
			else
			{
				tipPos = restPositionTip;
				shankPos = restPositionShank;
			}
			
			float powerUpTime = kPowerUpTime;
			if( currentState == SaberState.ePowerDown )
			{
				powerUpTime = kPowerDownTime;
			}

			// The blend is skipped at zero time and at the full duration, leaving the base pose
			// unblended.
			if( currentPowerUpTime != 0.0f && ( currentPowerUpTime != powerUpTime ))
			{
				float transition = currentPowerUpTime / powerUpTime;
				if( currentState == SaberState.ePowerDown )
				{
					// Power down counts its timer downward, so inverting the ratio makes the blend
					// still run from 0 to 1.
					transition = 1-transition;
				}
				UpdateTransition( transition );
			}

			unit = tipPos - shankPos;
			unit.Normalize();
			
			UpdatePowerUpDown( unit );
		}
		else
		{
			// Any other state gets a fixed diagonal direction.
			unit = Vector3.one;
		}

		if( model != null )
		{
			// LookRotation points local z down the blade, and the 90-degree turn about local y
			// puts local x there instead. The final shift puts the named tip child on shankPos.
			Transform modelXform = model.transform;
			modelXform.position = shankPos;
			modelXform.rotation = Quaternion.LookRotation( unit );
			modelXform.Rotate( Vector3.up * 90.0f );
			modelXform.position = modelXform.TransformPoint( modelOffsetToTip );
		}
	}

	/// <summary>
	/// Moves each end the given fraction from its saved position toward the value already in tipPos
	/// and shankPos. For example, 0.25 covers a quarter of the way, and values above 1 are not
	/// clamped.
	/// </summary>
	void UpdateTransition( float percentDone )
	{
		Vector3 trans = tipPos - savedPositionTip;
		tipPos = savedPositionTip + trans * percentDone;

		trans = shankPos - savedPositionShank;
		shankPos = savedPositionShank + trans * percentDone;
	}

	/// <summary>
	/// The shank moves linearly while the tip follows an overshooting curve. Tracing p = 0 gives 0
	/// and p = 1 gives 1. At p = 0.5, sin(0.5π × 0.5125) ≈ 0.721 times 0.5^2.2 ≈ 0.218 is about
	/// 0.157; adding 0.5 and multiplying by 1.6 gives about 1.05, just past the target.
	/// </summary>
	void UpdateTransitionTipBerp( float percentDone )
	{
		percentDone = Mathf.Clamp01( percentDone );
	
		float playPoint = ( Mathf.Sin( percentDone * Mathf.PI * (0.2f + 2.5f * percentDone * percentDone * percentDone ))
							* Mathf.Pow( 1.0f - percentDone, 2.2f ) + percentDone )
						  * ( 1.0f + 1.2f * ( 1.0f - percentDone ));

		Vector3 trans = tipPos - savedPositionTip;
		tipPos = savedPositionTip + trans * playPoint;

		trans = shankPos - savedPositionShank;
		shankPos = savedPositionShank + trans * percentDone;
	}

	/// <summary>
	/// Puts the tip along unit from the shank at the timer's fraction of the blade length, so 0.3 s
	/// of a 1 s power up with blade 10 gives 3.
	/// </summary>
	void UpdatePowerUpDown( Vector3 unit )
	{
		float powerUpTime = kPowerUpTime;
		if( currentState == SaberState.ePowerDown )
		{
			powerUpTime = kPowerDownTime;
		}

		float percentDone = currentPowerUpTime / powerUpTime;
		tipPos = shankPos + ( unit * percentDone * kBladeLength );
	}

	/// <summary>
	/// Starts the looping source only if it is not already playing, so repeated calls do not
	/// restart it.
	/// </summary>
	private void _SubPlayActiveSound()
	{
		if(audio_WeaponActiveSound == null)
			return;
		
		if( audio_WeaponActiveSound.isPlaying == false )
		{
			audio_WeaponActiveSound.Play();
		}
	}
	
	/// <summary>
	/// Completion callback passed to AudioManager for the become-active clip. It starts the loop
	/// only if the weapon is still at work with sound on, and its argument is not used.
	/// </summary>
	public void WeaponShouldPlayActive(AudioSource a)
	{
		if(weaponSoundEnabled && currentState == SaberState.eAtWork)
		{
			_SubPlayActiveSound();
		}
	}
	
	/// <summary>
	/// Creates the looping source once: AudioManager plays it, it is set to loop, then stopped so
	/// it waits for a later Play. When a become-active clip is named, the loop waits for that
	/// clip's completion callback.
	/// </summary>
	private void PlayActiveSound()
	{
		if(audio_WeaponActiveSoundName == null || weaponSoundEnabled == false)
			return;
		
		if(audio_WeaponActiveSound == null)
		{
			audio_WeaponActiveSound = AudioManager.Play(audio_WeaponActiveSoundName, -1.0f, -1.0f, false);
			if(audio_WeaponActiveSound != null)
			{
				audio_WeaponActiveSound.loop = true;
				audio_WeaponActiveSound.Stop();
			}
		}
		
		if(!string.IsNullOrEmpty(audio_WeaponDidBecomeActiveSoundName))
		{
			AudioManager.Play( audio_WeaponDidBecomeActiveSoundName, -1.0f, -1.0f, 0.0f, WeaponShouldPlayActive, true );
		}
		else
		{
			_SubPlayActiveSound();
		}	
	}
	
	/// <summary>
	/// Same lazy creation as the active loop; if AudioManager returns no source, nothing plays.
	/// </summary>
	private void PlayIdleSound()
	{
		if( audio_WeaponIdleSoundName == null || weaponSoundEnabled == false)
			return;
		
		if(audio_WeaponIdleSound == null)
		{
			audio_WeaponIdleSound = AudioManager.Play(audio_WeaponIdleSoundName, -1.0f, -1.0f, false);
			if(audio_WeaponIdleSound != null)
			{
				audio_WeaponIdleSound.loop = true;
				audio_WeaponIdleSound.Stop();
			}
		}
		
		if( audio_WeaponIdleSound == null )
			return;
		
		if( audio_WeaponIdleSound.isPlaying == false )
		{
			audio_WeaponIdleSound.Play();
		}
	}
	
	private void StopActiveSound()
	{
		if(audio_WeaponActiveSound == null)
			return;
		
		if( audio_WeaponActiveSound.isPlaying == true )
		{
			audio_WeaponActiveSound.Stop();
		}
	}
	
	private void StopIdleSound()
	{
		if(audio_WeaponIdleSound == null)
			return;
		
		if( audio_WeaponIdleSound.isPlaying == true )
		{		
			audio_WeaponIdleSound.Stop();
		}
	}
	
	/// <summary>
	/// At work the idle loop gives way to the active loop; leaving work swaps them back.
	/// </summary>
	private void WeaponOnSoundEnable(bool enabled)
	{
		if(enabled)
		{
			StopIdleSound();
			PlayActiveSound();
		}
		else
		{
			StopActiveSound();
			PlayIdleSound();
		}
	}
	
	/// <summary>
	/// Stops both loops but keeps the sources for reuse.
	/// </summary>
	private void DisableWeaponSounds()
	{
		if(audio_WeaponActiveSound != null)
		{
			if(audio_WeaponActiveSound.isPlaying)
			{
				audio_WeaponActiveSound.Stop();
			}
		}
		
		if(audio_WeaponIdleSound != null)
		{
			if(audio_WeaponIdleSound.isPlaying)
			{
				audio_WeaponIdleSound.Stop();
			}
		}
	}	

	/// <summary>
	/// Casts a ray from the tip toward the model's current position onto the anchor plane. It then
	/// clamps the hit's x and y around anchorX and anchorY, keeping z. If the ray misses the plane,
	/// which is parallel or behind, the pivot stays where it was.
	/// </summary>
	void UpdateAnchor()
	{
		if( model == null )
		{
			return;
		}

		Vector3 unit = ( model.transform.position - tipPos );
		unit.Normalize();
		Ray r = new Ray( tipPos, unit );

		float rayDist = 0.0f;
		bool bRayCast = anchorPlane.Raycast( r, out rayDist );
		if( !bRayCast )
		{
			return;
		}

		Vector3 pt = r.GetPoint( rayDist );
		float hitX = pt.x;
		hitX = Mathf.Min( hitX, anchorX + kTiltLimitX );
		hitX = Mathf.Max( hitX, anchorX - kTiltLimitX );

		float hitY = pt.y;
		hitY = Mathf.Min( hitY, anchorY + kTiltLimitDown );
		hitY = Mathf.Max( hitY, anchorY - kTiltLimitUp );

		anchorPoint = new Vector3( hitX, hitY, anchorPoint.z );
	}
	
	/// <summary>
	/// Empty hook for subclasses, called every active frame after the blade is positioned.
	/// </summary>
	protected virtual void UpdateDecals()
	{
	}

	/// <summary>
	/// Saves last frame's pose as the blend start, so it has to run when a state changes and before
	/// that state's first UpdatePosition.
	/// </summary>
	void BeginTransition()
	{
		transitionFrameCount = 0.0f;
		savedPositionShank = shankPos;
		savedPositionTip = tipPos;
	}

	/// <summary>
	/// Applies side effects for newState and only then stores it, so every check here still sees
	/// the previous state. A request for eAtWork or eToWork during an unfinished parried blend
	/// returns without changing state.
	/// </summary>
	protected virtual void SetState( SaberState newState )
	{
		switch( newState )
		{
			case SaberState.eAtWork:
				if( currentState == SaberState.eParried && transitionFrameCount < kTransitionFramesParried )
				{
					return;
				}
				WeaponOnSoundEnable(true);
				EnableTrail( true );
				break;
			case SaberState.eAtRest:
			case SaberState.eToRest:
			case SaberState.eDisabled:
			case SaberState.ePowerDown:
				EnableTrail( false );
				WeaponOnSoundEnable(false);

				EnableCollision( false );
				saberInputs.clear();
				anchorPoint = savedAnchorPoint;

				// The rest sound and the blend to rest happen only when the weapon was not already
				// at rest.
				if(( newState == SaberState.eToRest ) && ( currentState != SaberState.eAtRest ))
				{
					if( audio_WeaponToRestSoundName != null && weaponSoundEnabled)
					{
						AudioManager.Play( audio_WeaponToRestSoundName );
					}
					
					BeginTransition();
				}

				if( newState == SaberState.ePowerDown )
				{
					BeginTransition();

					// Powering down in the middle of power up keeps the partial timer, so
					// shrinking starts from the partly grown blade; otherwise it starts from full.
					if( currentState != SaberState.ePowerUp )
					{
						currentPowerUpTime = kPowerDownTime;
					}
				}
				
				break;

			case SaberState.eToWork:
				if( currentState == SaberState.eParried && transitionFrameCount < kTransitionFramesParried )
				{
					return;
				}
				// A zero go time skips the blend. The recursive call stores eAtWork, and returning
				// skips the final assignment.
				if( kTransitionFramesGo == 0 )
				{
					SetState( SaberState.eAtWork );
					return;
				}
				else
				{
					BeginTransition();
				}
				break;
			
			case SaberState.ePowerUp:
				// Powering up from power down continues from the remaining timer instead of from
				// zero.
				if( currentState != SaberState.ePowerDown )
				{
					currentPowerUpTime = 0.0f;
				}

				// Sets the pose to powered-down before BeginTransition, so the power up blend
				// starts there.
				tipPos = poweredDownPositionTip;
				shankPos = poweredDownPositionShank;
				
				BeginTransition();
				break;
			
			case SaberState.eParried:
				BeginTransition();
				break;
				
			default:
				break;
		}

		currentState = newState;
	}
	
	/// <summary>
	/// Advances power timers and blend times, and moves to the next state when they run out. When
	/// time is scaled it measures real elapsed time and updates lastUpdateTime here.
	/// </summary>
	void UpdateState()
	{
		float dt = Time.deltaTime;
		if( GameTime.timeScale != 1.0f )
		{
			dt = Time.realtimeSinceStartup - lastUpdateTime;
			lastUpdateTime = Time.realtimeSinceStartup;
		}

		if( currentState == SaberState.ePowerUp )
		{
			currentPowerUpTime += dt;

			if( currentPowerUpTime > kPowerUpTime )
			{
				// Clamping to the full time means a power down started later shrinks from the
				// whole blade. The callbacks run after the move to rest and are cleared so they
				// fire once.
				currentPowerUpTime = kPowerUpTime;

				SetState( SaberState.eAtRest );
				
				// pauseResumeCallback may be set after we've changed state to either eAtRest or eToRest
				if( pauseResumeCallback != null )
				{
					pauseResumeCallback();
					pauseResumeCallback = null;
				}

				if( callback_WeaponActivating != null )
				{
					callback_WeaponActivating();
					callback_WeaponActivating = null;
				}
			}
		}
		else if( currentState == SaberState.ePowerDown )
		{
			// The timer only falls while positive, so with a zero power down time the callbacks
			// never fire here; WeaponWillDeactivate calls its delegate directly in that case.
			if( currentPowerUpTime > 0 )
			{
				currentPowerUpTime -= dt;

				if( currentPowerUpTime < 0.0f )
				{
					currentPowerUpTime = 0.0f;
	
					if( pauseResumeCallback != null )
					{
						pauseResumeCallback();
						pauseResumeCallback = null;
					}

					if( callback_WeaponDeactivating != null )
					{
						callback_WeaponDeactivating();
						callback_WeaponDeactivating = null;
					}
				}
			}
		}
		else if( currentState == SaberState.eToWork )
		{
			transitionFrameCount += Game.Instance.GetRealDeltaTime();
			if( transitionFrameCount >= kTransitionFramesGo )
			{
				SetState( SaberState.eAtWork );
			}
		}
		else if( currentState == SaberState.eToRest )
		{
			transitionFrameCount += Game.Instance.GetRealDeltaTime();
			if( transitionFrameCount >= kTransitionFramesStop )
			{
				SetState( SaberState.eAtRest );
			}
		}
		else if( currentState == SaberState.eParried )
		{
			transitionFrameCount += Game.Instance.GetRealDeltaTime();
			if( transitionFrameCount >= kTransitionFramesParried )
			{
				// When the parried blend ends, a held touch returns to work; otherwise the weapon
				// goes to rest.
				if( weaponInput.IsInputDown() )
				{
					SetState( SaberState.eToWork );
				}
				else
				{
					SetState( SaberState.eToRest );
				}
			}
		}
	}
	
	/// <summary>
	/// Set when a touch began over UI; inputDidUpdate then retries inputDidBegin on each update
	/// until the touch begins off the UI.
	/// </summary>
	private bool mInputShouldBegin = false;
	/// <summary>
	/// Work and the blend into work go to rest, with a blend when kTransitionFramesStop is
	/// positive. Ending a touch during power up changes nothing. A pending UI-blocked begin is
	/// always dropped.
	/// </summary>
	void _handleEndOfInput()
	{
		if( currentState == SaberState.ePowerUp )
		{
		}
		else if( currentState == SaberState.eAtWork || currentState == SaberState.eToWork )
		{
			if( kTransitionFramesStop > 0.0f )
			{
				SetState( Weapon.SaberState.eToRest );
			}
			else
			{
				SetState( Weapon.SaberState.eAtRest );
			}
		}

		mInputShouldBegin = false;
	}

	/// <summary>
	/// Bound only by WeaponWillActivate. While input is disabled it ends any work on every update.
	/// </summary>
	void inputDidUpdate( WeaponInput e, WeaponInput.InputData d )
	{
		if( bDisableInput )
		{
			_handleEndOfInput();
		}
		else if( mInputShouldBegin )
		{
			inputDidBegin( e, d );
		}
	}

	void inputDidCancel( WeaponInput e, WeaponInput.InputData d )
	{
		_handleEndOfInput();
	}

	void inputDidEnd( WeaponInput e, WeaponInput.InputData d )
	{
		_handleEndOfInput();
	}

	/// <summary>
	/// Blocked input is ignored. A touch over UI is deferred via mInputShouldBegin. During power up
	/// the touch is swallowed; otherwise it moves to work, blended when kTransitionFramesGo is
	/// positive.
	/// </summary>
	void inputDidBegin( WeaponInput e, WeaponInput.InputData d )
	{
		if( bDisableInput )
		{
			return;
		}

		Vector3 inputPos = weaponInput.GetInputPos();

		if( GUIManager.Instance.TestInputAgainstUI( inputPos ) )
		{
			mInputShouldBegin = true;
			return;
		}

		if( currentState == SaberState.ePowerUp )
		{
		}
		else if( kTransitionFramesGo > 0.0f )
		{
			SetState( Weapon.SaberState.eToWork );
		}
		else
		{
			SetState( Weapon.SaberState.eAtWork );
		}

		mInputShouldBegin = false;
	}

	/// <summary>
	/// Keeps the direction of each preset blade but sets its length to kBladeLength. For the
	/// default rest pose, shank (1.5, -2.1, 6) to tip (-1, -3, 15.6) is about 9.96 long, so the tip
	/// moves out slightly to make it 10.
	/// </summary>
	void UpdateConsts()
	{
		Vector3 diff = restPositionTip - restPositionShank;
		diff.Normalize();
		restPositionTip = restPositionShank + ( diff * kBladeLength );

		diff = poweredDownPositionTip - poweredDownPositionShank;
		diff.Normalize();
		poweredDownPositionTip = poweredDownPositionShank + ( diff * kBladeLength );

		diff = tossPositionTip - tossPositionShank;
		diff.Normalize();
		tossPositionTip = tossPositionShank + ( diff * kBladeLength );

		kHalfBladeLength = (int)( kBladeLength * 0.5f );
	}
	
	/// <summary>
	/// Becomes true only after Init has built the model, collider, tip and trail.
	/// </summary>
	public bool IsInitialized { get; protected set; }
	public static bool IsLoadPending { get; private set; }

	/// <summary>
	/// Builds the model first and returns false while it cannot be created, and Update keeps
	/// calling again. The collider, blade constants, tip and trail follow, since positioning needs
	/// all of them, and the weapon then starts powering up.
	/// </summary>
	protected virtual bool Init()
	{
		if( pauseButtonRect == zeroRect )
		{
			if(!SetupMenuButtonRects())
			{
				return false;
			}
		}
		
		CreateModel();		//note this can fail to create the model
		
		if( model == null )
		{
			//We have not yet loaded the prefab from the resources, not a big deal, still continue
			return false;
		}

		CreateCollision();

		UpdateConsts();
		CreateTip();
		CreateTrail();
		
		SetState( SaberState.ePowerUp );
		IsInitialized = true;
		
		return true;
	}
	
	/// <summary>
	/// Caches the half-size of the button's collider; a null button or missing collider leaves the
	/// previous extents in place.
	/// </summary>
	public void SetGaugeButton(GameObject go)
	{
		//go is the gauge button.
		gaugeButton = go;
		
		if(gaugeButton == null)
			return;
		
		if(gaugeButton.collider == null)
			return;
		
		gaugeButtonExtents = gaugeButton.collider.bounds.extents;
	}
	
	private bool SetupMenuButtonRects()
	{
		return true;
	}

	/// <summary>
	/// Creates the empty "tip" child only once.
	/// </summary>
	void CreateTip()
	{
		if( tipGO == null )
		{
			tipGO = CreateLine( "tip", kTipLength, 0, null, transform );
		}
	}

	/// <summary>
	/// Tries shaderName, falling back to defaultShaderName when it is empty or not found. Returns
	/// null if neither shader exists.
	/// </summary>
	Material CreateMaterialWithShader( string shaderName, string defaultShaderName )
	{
		string realShaderName = defaultShaderName;
		if( string.IsNullOrEmpty( shaderName ) == false )
		{
			realShaderName = shaderName;
		}
		
		// create the shader
		Shader shader = Shader.Find( realShaderName );
		if(shader == null)
		{
			realShaderName = defaultShaderName;
			shader = Shader.Find( realShaderName );
		}
		
		if(shader == null)
		{
			return null;
		}

		return new Material( shader );
	}

	/// <summary>
	/// Builds the slash collider once. It is parked far away, sized from the cut data width or a
	/// small default, and has zero depth until EnableCollision switches it on. A kinematic
	/// rigidbody with continuous detection lets the transform-driven collider sweep quickly.
	/// </summary>
	void CreateCollision()
	{
		if( collisionGO != null )
			return;

		collisionGO = new GameObject( "collision" );
		collisionGO.transform.parent = transform;
		collisionGO.transform.position = new Vector3( 100000000.0f, 100000000.0f, 100000000.0f ); // move it way out of the way
		collisionGO.layer = gameObject.layer;

		colliderComponent = collisionGO.AddComponent<BoxCollider>();
		if( UIPreferences.IsDrawCollision == true )
		{
			collisionGO.AddComponent<DrawBoxColliders>();
			// Adds the collider's layer to the main camera culling mask; the mask with 31 keeps
			// the shift in the 0 to 31 range.
			Camera.mainCamera.cullingMask |= ( 1 << ( collisionGO.layer & 31 ) );
		}

		CutEditorData cut = (CutEditorData)GameFactory.Instance.GetObject( GameFactoryBaseObj.GameFactoryObjIDs.eCutEditorData, "CutData01" );
		if( cut != null )
		{
			colliderComponent.size = new Vector3( cut.saberWidth, cut.saberWidth, 0 );
			// The pooled cut data goes back to the factory as soon as its width is read.
			GameFactory.Instance.ReturnObject( cut, GameFactoryBaseObj.GameFactoryObjIDs.eCutEditorData, "CutData01" );
		}
		else
		{
			colliderComponent.size = new Vector3( 0.05f, 0.05f, 0 );
		}

		EnableCollision( false );
	
		Rigidbody mRigidbody = collisionGO.AddComponent<Rigidbody>();
		mRigidbody.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;
		mRigidbody.isKinematic = true;
	}
	
	/// <summary>
	/// Instantiates the prefab once as a child on this object's layer. If the named tip child is
	/// missing, modelOffsetToTip stays zero.
	/// </summary>
	void CreateModel()
	{
		if( modelPrefab == null )
		{
			return;
		}
		
		if( model != null )
		{
			return;
		}
		
		model = Instantiate( modelPrefab ) as GameObject;
		model.name = modelPrefab.name;
		
		model.transform.parent = transform;
		
		//must move to the proper layer for rendering camera
		SetLayerRecursively( model, gameObject.layer );
		
		realWeaponTip = model.transform.Find( weaponTipName );
		if( realWeaponTip != null)
		{
			modelOffsetToTip = -realWeaponTip.localPosition;
		}
	}

	/// <summary>
	/// Creates an empty named child under parent and moves it to parent's layer.
	/// </summary>
	public static GameObject CreateLine( string objName, float length, float halfWidth, Material mat, Transform parent )
	{
		GameObject newObj = new GameObject( objName );
		newObj.transform.parent = parent;
		SetLayerRecursively( newObj, parent.gameObject.layer );		//must move to the proper layer for rendering camera
		return newObj;
	}

	/// <summary>
	/// Looks up the WeaponTrail on this object once and starts it not emitting; the trail material
	/// is rebuilt on every call.
	/// </summary>
	void CreateTrail()	
	{
		if(weaponTrail == null)
		{
			weaponTrail = GetComponent<WeaponTrail>();
			if( weaponTrail != null )
				SetLayerRecursively( weaponTrail.gameObject, gameObject.layer );
			
			EnableTrail(false);
			
		}
		if( weaponTrail != null )
		{
			Material trailMaterial = CreateMaterialWithShader( weaponTrail.trailShader, kTrailShaderName );
			weaponTrail.SetMaterial( trailMaterial );
			weaponTrail.SetTexture( weaponTrail.trailTexture );
		}
	}
	
	void EnableTrail( bool bEnable ){
		if( weaponTrail != null ){
			weaponTrail.Emit( bEnable );
		}
	}

	public virtual void AttackSoundDidPlay()
	{}

	public virtual void AttackRecoilDidPlay()
	{}

	/// <summary>
	/// Changes the collider depth only when the enabled state flips. Sound and recoil then follow
	/// the chosen AttackSoundPlay mode, and are throttled to one per audio_WeaponAttackSoundDelay
	/// real seconds. With a delay of 1.5, a sound at 10 s suppresses a move at 11 s, and a move at
	/// 11.6 s plays again.
	/// </summary>
	protected void EnableCollision( bool bEnable )
	{
		bool bRecoil = false;
		if( bCollisionEnabled != bEnable )
		{
			colliderComponent.size = new Vector3( colliderComponent.size.x, colliderComponent.size.y, (bEnable ? kColliderLength : 0) );
			
			bCollisionEnabled = bEnable;

			if(audio_AttackSoundDelay == AttackSoundPlay.PlayOnCollisionChange)
			{
				bRecoil = bEnable;
			}
		}

		if(audio_AttackSoundDelay == AttackSoundPlay.PlayOnMove)
		{
			bRecoil = true;
		}
		
		if(bRecoil && weaponSoundEnabled)
		{
			if(audio_WeaponAttackSoundDelay != 0)
			{
				float theTime = Time.realtimeSinceStartup;
				
				if(theTime - audio_WeaponAttackSoundTime > audio_WeaponAttackSoundDelay)
				{
					audio_WeaponAttackSoundTime = theTime;
					bRecoil = true;
				}
				else
				{
					bRecoil = false;
				}
			}
			
			if(bRecoil == true)
			{
				AudioManager.Play( audio_WeaponAttackSoundName );
				if(recoil.recoilType == WeaponRecoil.RecoilType.RecoilOnMove)
				{
					recoil.ActivateRecoil();
					AttackRecoilDidPlay();
				}
			    AttackSoundDidPlay();
			}
		}
	}

	/// <summary>
	/// Spawns the background hit effect at position. It is rotated about its own right axis by the
	/// angle between the slash velocity and screen right, negated for downward slashes, so (0, -5)
	/// gives -90 degrees. The effect's original z is then restored.
	/// </summary>
	public void StartCutDecal( Vector3 position )
	{
		if( weaponBGHitEffectID != null )
		{
			GameObject s = ParticleEffectFactoryInterface.Instance.InstantiatePfx( weaponBGHitEffectID );
			if( s )
			{
				Transform sfxTrans = s.transform;
				float zsave = sfxTrans.position.z;
				sfxTrans.position = position;

				float angle = Vector3.Angle( new Vector3( SaberInputSlashVelocity.x, SaberInputSlashVelocity.y, 0 ), Vector3.right );
				if( SaberInputSlashVelocity.y < 0 )
				{angle = -angle;}
				sfxTrans.RotateAround( sfxTrans.position, sfxTrans.right, angle );
				sfxTrans.position = new Vector3( sfxTrans.position.x, sfxTrans.position.y, zsave );
				
				if( ParticleEffectFactoryInterface.ShouldDestroyParticles() )
				{
					Destroy( s.gameObject, 1.0f ); // they are non-looping
				}
			}
		}
	}

	public void OnPause()
	{
		OnPause( null );
	}

	public void OnPause( PauseResumeCallback callback )
	{
		OnPause( callback, false );
	}

	/// <summary>
	/// Only the first pause acts. With no callback and no opt-out it counts as a hard pause, and
	/// input is blocked. The callback is stored and runs when the power down timer reaches zero. A
	/// pause while already paused calls any given callback at once.
	/// </summary>
	public void OnPause( PauseResumeCallback callback, bool noHardPause )
	{
		if( bPaused == false )
		{
			if( callback == null && !noHardPause )
			{
				bHardPaused = true;
			}
			bDisableInput = true;
			bPaused = true;

			pauseResumeCallback = callback;

			HandlePause();
			
			// No sound while paused.
			if(audio_WeaponActiveSound != null)
			{
				if( audio_WeaponActiveSound.isPlaying)
				{
					audio_WeaponActiveSound.Stop();
				}
			}
			
			if(audio_WeaponIdleSound != null)
			{
				if( audio_WeaponIdleSound.isPlaying)
				{
					audio_WeaponIdleSound.Stop();
				}
			}
		}
		else if( callback != null ) // shouldn't happen
		{
			callback();
		}
	}

	Armory.ArmorySwitchDelegate callback_WeaponActivating = null;
	Armory.ArmorySwitchDelegate callback_WeaponDeactivating = null;
	
	/// <summary>
	/// Snaps to rest and stops ammo use, which also resets the ammo timer.
	/// </summary>
	public void HandleGameEnded()
	{
		SetState( SaberState.eAtRest );
		SetIsUsingAmmo( false );
	}
	
	public void OnResume()
	{
		OnResume( null );
	}

	/// <summary>
	/// Only an actual resume unblocks input and starts power up; the callback runs when power up
	/// completes, and when not paused it is called at once.
	/// </summary>
	public void OnResume( PauseResumeCallback callback )
	{
		if( bPaused == true )
		{
			HandleResume();

			bDisableInput = false;
			bPaused = false;
			bHardPaused = false;
			pauseResumeCallback = callback;
		}
		else if( callback != null ) // shouldn't happen
		{
			callback();
		}
	}

	/// <summary>
	/// Resetting the clock keeps the first real-time delta from including time spent before the
	/// pause.
	/// </summary>
	protected virtual void HandlePause()
	{
		lastUpdateTime = Time.realtimeSinceStartup;

		SetState( SaberState.ePowerDown );
	}

	protected virtual void HandleResume()
	{
		lastUpdateTime = Time.realtimeSinceStartup;

		SetState( SaberState.ePowerUp );
	}

	void ResetToPowerDownPossition()
	{}

	/// <summary>
	/// Depth-first: the object and every descendant get the same layer.
	/// </summary>
	protected static void SetLayerRecursively( GameObject obj, int newLayer )
	{
		obj.layer = newLayer;
		foreach( Transform child in obj.transform )
		{ 
			SetLayerRecursively( child.gameObject, newLayer );
		} 
	}
	
	/// <summary>
	/// A cut moving left uses the right-side pose, and any other direction mirrors its x. Each
	/// target is then replaced by a point one unit from the current tip or shank toward it. For
	/// example, a tip at the origin aimed at (3, 4, 0) gets target (0.6, 0.8, 0).
	/// </summary>
	public void Parried( Vector3 cutVelocity )
	{
		if( currentState == SaberState.eParried )
		{
			return;
		}

		if( Vector3.Dot( Vector3.right, cutVelocity.normalized ) < 0.0f )
		{
			parriedPositionTip = parriedPositionTipRight;
			parriedPositionShank = parriedPositionShankRight;
		}
		else
		{
			parriedPositionTip = new Vector3( -parriedPositionTipRight.x, parriedPositionTipRight.y, parriedPositionTipRight.z );
			parriedPositionShank = new Vector3( -parriedPositionShankRight.x, parriedPositionShankRight.y, parriedPositionShankRight.z );
		}

		float parryWeaponSizeIncrease = 1.0f;

		Vector3 unit = ( parriedPositionTip - tipPos );
		unit.Normalize();
		Vector3 weaponTipOffset = tipPos + unit * parryWeaponSizeIncrease;
		parriedPositionTip = weaponTipOffset;

		unit = ( parriedPositionShank - shankPos );
		unit.Normalize();
		Vector3 weaponShankOffset = shankPos + unit * parryWeaponSizeIncrease;
		parriedPositionShank = weaponShankOffset;
		
		SetState( SaberState.eParried );
	}

	/// <summary>
	/// Rebinds the shared input to this weapon and turns sound on. With no power up time the
	/// delegate runs at once; otherwise UpdateState calls it when a power up completes.
	/// </summary>
	public virtual void WeaponWillActivate( Armory.ArmorySwitchDelegate del )
	{
		if( weaponInput != null )
		{
			weaponInput.SetInputBeginDelegate( inputDidBegin );
			weaponInput.SetInputUpdateDelegate( inputDidUpdate );
			weaponInput.SetInputEndDelegate( inputDidEnd );
			weaponInput.SetInputCanceledDelegate( inputDidCancel );
		}
		
		SetWeaponSoundEnabled(true);
			
		if(kPowerUpTime <= 0)
		{
			del();
		}
		else
		{
			callback_WeaponActivating = del;
			if( audio_WeaponStartingSoundName != null && weaponSoundEnabled )
			{
				AudioManager.Play( audio_WeaponStartingSoundName );
			}
		}
	}

	/// <summary>
	/// Starts the idle loop now that the weapon is in hand.
	/// </summary>
	public virtual void WeaponDidActivate()
	{
		WeaponOnSoundEnable(false);
	}

	/// <summary>
	/// Starts power down. With no power down time the delegate runs at once; otherwise UpdateState
	/// calls it when the timer reaches zero. Any recoil is reset.
	/// </summary>
	public virtual void WeaponWillDeactivate( Armory.ArmorySwitchDelegate del )
	{
		SetState( SaberState.ePowerDown );
		if( kPowerDownTime <= 0 )
		{
			del();
		}
		else
		{
			callback_WeaponDeactivating = del;
		}

		if( audio_WeaponStoppingSoundName != null && weaponSoundEnabled )
		{
			AudioManager.Play( audio_WeaponStoppingSoundName );
		}

		recoil.Reset();
	}

	public virtual void WeaponDidDeactivate()
	{
		// Turning sound off already stops both loops.
		SetWeaponSoundEnabled(false);

		if(audio_WeaponActiveSound != null)
		{
			if(audio_WeaponActiveSound.isPlaying)
			{
				audio_WeaponActiveSound.Stop();
			}
		}
		
		if(audio_WeaponIdleSound != null)
		{
			if(audio_WeaponIdleSound.isPlaying)
			{
				audio_WeaponIdleSound.Stop();
			}
		}
		
		if( audio_WeaponStoppingSoundName != null && weaponSoundEnabled )
		{
			AudioManager.Play( audio_WeaponStoppingSoundName );
		}
	}

	public virtual void WeaponWillCutTarget()
	{}

	/// <summary>
	/// Flashes the trail, plays the cut sound, and applies recoil when its type is RecoilOnCut.
	/// </summary>
	public virtual void WeaponDidCutTarget()
	{
		if( weaponTrail != null)
			weaponTrail.WeaponSlashTrail();

		if( audio_WeaponCutTargetSoundName != null && weaponSoundEnabled )
		{
			AudioManager.Play( audio_WeaponCutTargetSoundName );
		}

		if( recoil.recoilType == WeaponRecoil.RecoilType.RecoilOnCut )
		{
			recoil.ActivateRecoil();
			AttackRecoilDidPlay();
		} 
	}

	public virtual bool WeaponCanCutTargets()
	{
		return weaponCanCut;
	}
	
	public virtual float WeaponForce()
	{
		return weaponForce;
	}

	/// <summary>
	/// Blocking input pulls the weapon toward rest unless it is already at rest; unblocking leaves
	/// it where it is until the next touch.
	/// </summary>
	public void DisableWeaponInput( bool bInput )
	{
		bDisableInput = bInput;
		if( bDisableInput && currentState != SaberState.eAtRest )
		{
			SetState( SaberState.eToRest );
		}
	}
	
	/// <summary>
	/// Registers each sound entry with AudioManager; UnloadWeapon removes the same entries.
	/// </summary>
	public virtual void LoadWeapon()
	{
		Debug.Log("Loading Audio For: " + name);
		if( weaponAudio != null )
		{
			for(int i = 0; i < weaponAudio.Length; i++)
			{
				AudioManager.AddSound(weaponAudio[i]);
			}
		}
	}
	
	public virtual void UnloadWeapon()
	{
		Debug.Log("Unloading Audio For: " + name);

		if( weaponAudio != null )
		{
			for(int i = 0; i < weaponAudio.Length; i++)
			{
				AudioManager.RemoveSound(weaponAudio[i]);
			}
		}
	}
}
