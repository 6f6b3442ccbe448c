/*
 * Shows up to three pooled attack objects at a fixed screen height and plays a particle effect
 * partway through each attack's animation. Init fills a repository from attackObjectPrefab.
 * StartGameEffect takes an object from it, clamps its x into the on-screen range, plays the sound
 * and animation, and lists it as active. Update fires the attack effect once per object through
 * ParticleEffectFactoryInterface and returns finished objects to the repository. Screen-space
 * settings are authored for 480x320 and scaled to the current resolution in SetScreenBounds, and
 * the static wrappers forward to the instance stored in Awake.
 */
using UnityEngine;

public class TargetOffscreenEffect : MonoBehaviour 
{
    /// <summary>
    /// Reference resolution for the pixel values in AttackScreenBounds and AttackScreenOffset; on a
    /// 960x640 screen both factors are 2, so bounds (-5, 480) become (-10, 960) pixels and the -30
    /// offset becomes -60.
    /// </summary>
    private const int ExpectedScreenWidth = 480;
    private const int ExpectedScreenHeight = 320;
    private const int MAX_TARGET_ATTACKS = 3;

    public ParticleEffectID attackPFX = new ParticleEffectID("attack_effect");
    public string zombieAttackSound = "attack_sound";
    public GameObject attackObjectPrefab;

    public Vector2 AttackScreenBounds = new Vector2(-5f, 480f);
    public Vector3 AttackScreenOffset = new Vector3(480f / 2f, -30f, 1f);
    public Vector3 AttackPFXOffset = new Vector3(25f, 110f, 0f);
    public float AttackPFXPlayTime = 0.5f;
    
    private int ScreenWidthAtSet;
    private int ScreenHeightAtSet;

    private Vector3 ScreenWorldCameraStart = new Vector3(0,0,0);
    private Vector2 WorldSpawnBounds = new Vector2(0,0);
    private Vector3 WorldPFXAttackOffset = new Vector3(0,0,0);
    private float ScreenAspectX;
    private float ScreenAspectY;
 	
    private MTools.MArray<TargetOffscreenAttack> mObjectRepository = new MTools.MArray<TargetOffscreenAttack>( MAX_TARGET_ATTACKS );
    private MTools.MArray<TargetOffscreenAttack> mActiveObjectArray = new MTools.MArray<TargetOffscreenAttack>( MAX_TARGET_ATTACKS );	

    public class TargetOffscreenAttack
    {
        public GameObject attackObject;
        public Animation anim_Ref;
        public AnimationState animstate;
        public bool pfxHasPlayed;
        public Vector3 attackScreenPos = new Vector3(0,0,0);
    }

    /// <summary>
    /// Static, so TurnEffectOff and TurnEffectOn apply to every instance; StartGameEffect does
    /// nothing while it is false.
    /// </summary>
    private static bool EffectIsOn = true;
	
    public void SetScreenBounds()
    {
        if (Screen.width == ScreenAspectX && Screen.height == ScreenAspectY) return;

        ScreenWidthAtSet = Screen.width;
        ScreenHeightAtSet = Screen.height;
        
        ScreenAspectX =  (float)ScreenWidthAtSet / (float)ExpectedScreenWidth;
        ScreenAspectY = (float)ScreenHeightAtSet / (float)ExpectedScreenHeight;

        float screenOffsetY = AttackScreenOffset.y * ScreenAspectY;

        ScreenWorldCameraStart = Camera.mainCamera.ScreenToWorldPoint(new Vector3(0f, screenOffsetY, 0f));
        Vector3 screenWorldStart = Camera.mainCamera.ScreenToWorldPoint(new Vector3(AttackScreenBounds.x * ScreenAspectX, 0f, 0f));
        Vector3 screenWorldEnd = Camera.mainCamera.ScreenToWorldPoint(new Vector3(AttackScreenBounds.y * ScreenAspectX, 0f, 0f));

        // AttackPFXOffset is converted without aspect scaling and made relative to
        // ScreenWorldCameraStart, which gives a world-space delta that Update adds to an attack's
        // position.
        WorldPFXAttackOffset = Camera.mainCamera.ScreenToWorldPoint(new Vector3(AttackPFXOffset.x, AttackPFXOffset.y, AttackPFXOffset.z));
        WorldPFXAttackOffset.x -= ScreenWorldCameraStart.x;
        WorldPFXAttackOffset.y -= ScreenWorldCameraStart.y;
        WorldPFXAttackOffset.z -= ScreenWorldCameraStart.z;

        WorldSpawnBounds = new Vector2(screenWorldStart.x, screenWorldEnd.x);
    }
	
	private static TargetOffscreenEffect s_Instance;
	
	public static TargetOffscreenEffect Instance
	{
		get
		{
			return TargetOffscreenEffect.s_Instance;
		}
	}

	public void Awake()
	{
		// Each Awake overwrites the static instance, so the static methods use the component that
		// woke last.
		s_Instance = this;
	}
	
	public static void InitAttacks()
	{
        if (TargetOffscreenEffect.s_Instance == null)
            return;
		
		TargetOffscreenEffect.s_Instance.Init();
	}
	
	public void Init()
	{
		// Returns early when there is no prefab or when either list has entries, so the repeated
		// calls from StartGameEffect build the pool only once.
		if (attackObjectPrefab == null) return;

        if (mObjectRepository.count() != 0 || mActiveObjectArray.count() != 0) return;

		for( int attackIndex = 0 ; attackIndex<MAX_TARGET_ATTACKS ; ++attackIndex )
		{
			TargetOffscreenAttack attack = new TargetOffscreenAttack();
			
			attack.attackObject = (GameObject)Instantiate( attackObjectPrefab );
			// Attacks start inactive and parented to this object. The Animation and the state of
			// its default clip are cached, and Update and ReturnAttackObject read both, so the
			// prefab needs an Animation with a clip.
			attack.attackObject.active = false;
			attack.attackObject.transform.parent = this.transform;
			
			attack.anim_Ref = attack.attackObject.GetComponent<Animation>();
			
			if( attack.anim_Ref != null )
			{
				attack.animstate = attack.anim_Ref[ attack.anim_Ref.clip.name ] as AnimationState;
			}
			
			mObjectRepository.addObject( attack );
		}
    }
	
	/// <summary>
	/// Takes the last repository entry and activates it; returns null when all are in use, which
	/// caps live attacks at MAX_TARGET_ATTACKS.
	/// </summary>
	private TargetOffscreenAttack GetAttackObject()
	{
		TargetOffscreenAttack attack = null;
		int repoLen = mObjectRepository.count();
		
		if( mObjectRepository.count() > 0 )
		{
			attack = mObjectRepository.objectAtIndex( repoLen - 1 );
			mObjectRepository.removeObjectAtIndex(repoLen - 1);
			
			attack.attackObject.SetActiveRecursively( true );
		}
		
		return attack;
	}
	
	/// <summary>
	/// Removes the attack from the active list, rewinds and stops its animation, deactivates it and
	/// clears its effect flag. It is appended to the repository only if it is not already there, so
	/// returning it twice cannot duplicate it.
	/// </summary>
	private void ReturnAttackObject( TargetOffscreenAttack attack )
	{			
		for( int emptyAttackIndex = 0 ; emptyAttackIndex < mActiveObjectArray.count() ; ++emptyAttackIndex )
		{
			if( mActiveObjectArray.objectAtIndex( emptyAttackIndex ) == attack )
			{
				mActiveObjectArray.removeObjectAtIndex( emptyAttackIndex );
				break;
			}
		}
		
		attack.animstate.time = 0;
		attack.anim_Ref.Stop();
			
		attack.attackObject.SetActiveRecursively( false );
		
		attack.pfxHasPlayed = false;
		
		int arrayLen = mObjectRepository.count();
		
		for( int index = 0 ; index < arrayLen ; ++index )
		{
			if( mObjectRepository.objectAtIndex( index ) == attack )
			{
				return;
			}
		}
		
		mObjectRepository.addObject( attack );
	}
	
	public static void Clear()
	{
        if (TargetOffscreenEffect.s_Instance == null)
		{
			return;
		}
		
		TargetOffscreenEffect.s_Instance.ClearAttacks();
	}
	
	public void ClearAttacks()
	{
        // Resets every active attack the way ReturnAttackObject does and empties the active list
        // only after the loop, so no entry is removed during iteration.
        for (int index = 0, counter = mActiveObjectArray.count(); index < counter; ++index)
		{
			TargetOffscreenAttack attack = mActiveObjectArray.objectAtIndex( index );
			
			attack.animstate.time = 0;
			attack.anim_Ref.Stop();
				
			attack.attackObject.SetActiveRecursively( false );
			
			attack.pfxHasPlayed = false;
			
			bool foundDuplicate = false;

            int repoLen = mObjectRepository.count();
			for( int innerIndex = 0 ; innerIndex < repoLen ; ++innerIndex )
			{
				TargetOffscreenAttack repoAttack = mObjectRepository.objectAtIndex( innerIndex );
				
				if (repoAttack == attack)
				{
					foundDuplicate = true;
					break;
				}
			}
			
			if (!foundDuplicate)
			{
				mObjectRepository.addObject( attack );
			}
		}
		
		mActiveObjectArray.clear();
    }
	
	public static void TurnEffectOff()
	{
		EffectIsOn = false;
	}
	
	public static void TurnEffectOn()
	{
		EffectIsOn = true;
	}
	
	public void StartGameEffect(Vector3 position)
	{
		// only have to do this once...
		Init();
		
		if (!EffectIsOn)
		{	
			Debug.Log("TargetOffscreenEffect: Effect Is Off");
	
			return;
		}
		
        SetScreenBounds();

        Vector3 worldPos = new Vector3(position.x, position.y, position.z);

        // Clamps x into the world spawn range; with a range of (-3, 3), an x of 5 becomes 3.
        if (worldPos.x < WorldSpawnBounds.x)
        {
            worldPos.x = WorldSpawnBounds.x;
        }
        else if (worldPos.x > WorldSpawnBounds.y)
        {
            worldPos.x = WorldSpawnBounds.y;
        }

		// y is replaced by the height derived from the scaled screen offset, and z moves forward
		// by the camera's near distance plus AttackScreenOffset.z.
		worldPos.y = ScreenWorldCameraStart.y;
        worldPos.z += Camera.mainCamera.near + AttackScreenOffset.z;

		TargetOffscreenAttack attack = GetAttackObject();
		
		// We are out of attack objects.
		if( attack == null )
		{
			Debug.Log("TargetOffscreenEffect: Count Not Get Attack Object");
			return;
		}
		
		GameObject attackObj = attack.attackObject;
		
		attackObj.transform.position = worldPos;

        AudioManager.Play(zombieAttackSound);
		
		attack.anim_Ref.Play();
		
		// add to the active attacks
		mActiveObjectArray.addObject( attack );
	}
	
	public void Update ()
	{
		if (mActiveObjectArray == null)
		{
			return;
		}

        if (mActiveObjectArray.count() == 0)
        {
            return;
        }
		
        for( int index = 0 ; index < mActiveObjectArray.count() ; ++index )
        {
            TargetOffscreenAttack attack = mActiveObjectArray.objectAtIndex(index);
			
			// The effect fires once, on the first frame whose animation time exceeds
			// AttackPFXPlayTime; with the default of 0.5 it appears half a second into the clip.
			if( AttackPFXPlayTime < attack.animstate.time && !attack.pfxHasPlayed )
			{
                GameObject pfxObj = ParticleEffectFactoryInterface.Instance.InstantiatePfx(attackPFX);
                if (pfxObj != null && ParticleEffectFactoryInterface.ShouldDestroyParticles())
				{
					Destroy (pfxObj.gameObject, 1.5f);
				}
                
				Vector3 v = attack.attackObject.transform.position + WorldPFXAttackOffset;
				
				if (pfxObj != null)
				{
					pfxObj.transform.position = v;
				}
				attack.pfxHasPlayed = true;
			}
		    else if (attack.animstate.time >= attack.anim_Ref.clip.length || !attack.anim_Ref.isPlaying)
		    {
		    	ReturnAttackObject(attack);
				index--;
		    }
		}
	}
	
	public static void StartEffect(Vector3 position)
	{
        if (TargetOffscreenEffect.s_Instance == null)
        {
            return;
        }

        TargetOffscreenEffect.s_Instance.StartGameEffect(position);
	}

	/// <summary>
	/// Signed angle in degrees from v1 to v2 about axis n: for v1 = (1,0,0), v2 = (0,1,0) and n =
	/// (0,0,1), the cross product dotted with n is 1 and the dot product is 0, giving atan2(1,0) =
	/// 90; flipping n gives -90.
	/// </summary>
	private static float AngleSigned(Vector3 v1, Vector3 v2, Vector3 n)
	{
		return Mathf.Atan2(Vector3.Dot(n, Vector3.Cross(v1, v2)), Vector3.Dot(v1, v2)) * Mathf.Rad2Deg;
	}

	/// <summary>
	/// Projects vPoint onto the segment from vA to vB and clamps the result to its ends: with vA =
	/// (0,0,0) and vB = (10,0,0), the point (4,3,0) gives (4,0,0), while (-2,1,0) gives vA and
	/// (12,0,0) gives vB.
	/// </summary>
	private static Vector3 ClosestPointOnLine(Vector3 vA, Vector3 vB, Vector3 vPoint)
	{
		Vector3 vVector1 = vPoint - vA;
		Vector3 vVector2 = (vB - vA).normalized;
		
		var d = Vector3.Distance(vA, vB);
		
		var t = Vector3.Dot(vVector2, vVector1);
		
		if (t <= 0)
			return vA;
		
		if (t >= d)
			return vB;
		
		Vector3 vVector3 = vVector2 * t;
		
		Vector3 vClosestPoint = vA + vVector3;
		
		return vClosestPoint;
	}
}
