/*
 * Runtime base for smart bombs that fly pooled projectile objects from named spawn points toward
 * targets. The constructor copies the editor data and picks the camera that projectile positions
 * are computed for; Init returns leftover projectiles and drops spawn point names that no longer
 * resolve. Subclasses call CreateProjectiles to fetch objects from GameFactory. For each throw
 * they then use GetRandomSpawnPoint, CalculateProjDestination, ReadyProjectileAnimation and
 * OnThrow, and they call OnProjectileDone when a flight ends. Init and CleanUp both call
 * ReturnProjectiles, which ends trail effects and looping audio and hands each object back to
 * GameFactory.
 */
using UnityEngine;
using MTools;


public class SmartBombProjectileBase : SmartBombBase
{
    public enum AnimateToTargetType
    {
        eLoopToTarget,
        eOnePlayToTarget
    }
	
	/// <summary>
	/// One trail effect: the particle name, text searched for among the projectile's descendant
	/// transform names, and the effect ID built from the name.
	/// </summary>
	public class SmartBombTrailParticle
	{
		public string trailParticleName;
		public string trailParticleJointName;
		public ParticleEffectID trailParticleEffectID;
	}
	
    /// <summary>
    /// Per-projectile state. trailParticleJoints lines up index for index with trailParticles.
    /// trailPFXs stays empty until OnThrow fills it, and OnThrow uses that emptiness to decide
    /// whether trails still need spawning.
    /// </summary>
    protected class Projectile
    {
        public GameObject projectileObj;
        public Transform[] trailParticleJoints;
        public Transform spawnTx;
        public GameObject[] trailPFXs;
        public TimeAdjustedAnimation timeAdjustedAnimation;
		public AudioSource onProjectileThrowLoopAudioSource;
    }
    private string[] spawnPointNames;
    private SmartBombTrailParticle[] trailParticles;
    private ParticleEffectID detonateParticleID;
    /// <summary>
    /// Layer of the most recently created projectile object, later applied to trail effects. It
    /// stays 0 until CreateProjectiles gets an object.
    /// </summary>
    private int projectileLayer;
	private string onProjectileThrowAudioName;
	private string onProjectileThrowLoopAudioName;
    protected float travelSpeed;
    protected Camera projectileCamera;
    protected float projectileTravelDepth;
    protected AnimateToTargetType animToTargetType;
    /// <summary>
    /// Holds Projectile instances until ReturnProjectiles gives their objects back to GameFactory
    /// and clears the list.
    /// </summary>
    protected MArray projectiles;

    protected SmartBombProjectileBase(SmartBombEditorDataProjectileBase data) : base(data)
    {
        // Cloned because Init replaces entries it cannot resolve, and this keeps that pruning off
        // the editor data's array.
        spawnPointNames = (string[])data.SpawnPointNames.Clone();
        detonateParticleID = new ParticleEffectID(data.DetonationParticleName);
        travelSpeed = data.TravelSpeed;
        projectiles = new MArray();
        trailParticles = data.TrailParticles;
        projectileTravelDepth = data.TravelDepth;
        projectileLayer = 0;
        animToTargetType = data.AnimToTargetType;
		onProjectileThrowAudioName = data.OnProjectileThrowAudioName;
		onProjectileThrowLoopAudioName = data.OnProjectileThrowLoopAudioName;
        // The main camera is the default. It is replaced only when the tag finds an object that
        // has a Camera component.
        projectileCamera = Camera.main;
        GameObject projectileCameraObj = null;
        if (!string.IsNullOrEmpty(data.ProjectileCameraName))
        {
            // FindWithTag throws UnityException for a tag that is not defined. Catching it lets a
            // bad name fall back to the main camera instead of failing construction.
            try
            {
                projectileCameraObj = GameObject.FindWithTag(data.ProjectileCameraName);
            }
            catch (UnityException)
            {
                projectileCameraObj = null;
            }
        }
        if (projectileCameraObj != null)
        {
            projectileCamera = projectileCameraObj.GetComponent<Camera>();
            if (projectileCamera == null)
            {
                projectileCamera = Camera.main;
            }
        }
    }

    public override void Init()
    {
        base.Init();
        // Runs before the spawn point check so a re-initialised bomb starts with an empty
        // projectile list.
        ReturnProjectiles();
		int count = spawnPointNames.Length;
        // Collects the indices of names that SpawnPointManager cannot find.
        MArray badIndicies = MTools.MArrayFactory.MArray(count);
        for (int i = 0; i < count; ++i)
        {
            SpawnPointManager.SpawnPoint spawnPoint = SpawnPointManager.Instance.GetSpawnPointByName(spawnPointNames[i]);
            if (spawnPoint == null)
            {
                badIndicies.addObject(i);
                Debug.Log("Smart Bomb Projectile Base : failed to locate spawn point with name " + spawnPointNames[i] + ".");
            }
        }
        // Rebuilds the name array from the resolvable names only, keeping their order. For
        // example, names [A, B, C] with B missing give bad indices [1] and a new array [A, C].
        if (badIndicies.count() != 0)
        {
            // skip the bad indicies
            int numBad = badIndicies.count();
            int numValid = count - numBad;
            MArray goodPoints = MTools.MArrayFactory.MArray(numValid);
            bool foundBad = true;
            for (int i = 0; i < count; ++i)
            {
                // foundBad ends up true when index i is not in the bad list, and only those names
                // are kept.
                foundBad = true;
                for (int j = 0; j < numBad; ++j)
                {
                    if ((int)badIndicies.objectAtIndex(j) == i)
                    {
                        foundBad = false;
                        break;
                    }
                }
                if (foundBad)
                {
                    goodPoints.addObject(spawnPointNames[i]);
                }
            }
            spawnPointNames = new string[numValid];
            for (int i = 0; i < numValid; ++i)
            {
                spawnPointNames[i] = (string)goodPoints.objectAtIndex(i);
            }
        }
    }

    public override bool Update(float timeDelta)
    {
        return base.Update(timeDelta);
    }

    /// <summary>
    /// Picks uniformly among the names left after Init and returns null when none remain.
    /// Random.Range with int arguments excludes the upper bound, so the index stays inside the
    /// array.
    /// </summary>
    protected Transform GetRandomSpawnPoint()
    {
        Transform spawnPoint = null;
        if (spawnPointNames.Length > 0)
        {
            spawnPoint = SpawnPointManager.Instance.GetSpawnPointByName(spawnPointNames[UnityEngine.Random.Range(0, spawnPointNames.Length)]).transform;
        }
        return spawnPoint;
    }

    /// <summary>
    /// Asks GameFactory for num objects of prefabName. A null result is skipped, so fewer than num
    /// projectiles may be added. Each object is parented under the shared smart bomb transform and
    /// gets one joint per trail setting.
    /// </summary>
    protected void CreateProjectiles(int num)
    {
        for (int i = 0; i < num; ++i)
        {
            GameObject go = (GameObject)GameFactory.Instance.GetObject(GameFactoryBaseObj.GameFactoryObjIDs.eSmartBombProjectile, prefabName);
            if (go != null)
            {
                go.transform.parent = SmartBombBase.SmartBombsParentTransform;
            }
            else
            {
                continue;
            }

            Projectile projectile = new Projectile();
            projectile.spawnTx = null;
            projectile.projectileObj = go;
			projectile.trailParticleJoints = new Transform[trailParticles.Length];
			// An empty array marks the trails as not yet spawned, for OnThrow.
			projectile.trailPFXs = new GameObject[0];
			projectile.onProjectileThrowLoopAudioSource = null;
            // Overwritten for each object, so the last created projectile decides the trail layer.
            projectileLayer = go.layer;

			for(int j = 0;j < trailParticles.Length;j++)
			{
				Transform trailParticleJoint = FindTransformWithName(go, trailParticles[j].trailParticleJointName);

				if (trailParticleJoint != null)
				{
					projectile.trailParticleJoints[j] = trailParticleJoint;
				}
				else
				{
					// When no descendant name contains the joint name, the trail attaches to the
					// projectile's root instead.
					projectile.trailParticleJoints[j] = projectile.projectileObj.transform;
				}
			}

            // A TimeAdjustedAnimation is looked up or added only when the Animation sits on a
            // child. If the root has its own Animation or there is none, timeAdjustedAnimation
            // stays null and ReadyProjectileAnimation returns without doing anything.
            Animation animation = go.GetComponent<Animation>();
            TimeAdjustedAnimation timeAdjustedAnimation = null;
            if (animation == null)
            {
                animation = go.GetComponentInChildren<Animation>();
                if (animation != null)
                {
                    timeAdjustedAnimation = animation.gameObject.GetComponent<TimeAdjustedAnimation>();
                    if (timeAdjustedAnimation == null)
                    {
                        timeAdjustedAnimation = animation.gameObject.AddComponent<TimeAdjustedAnimation>();
                    }
                }
            }
            projectile.timeAdjustedAnimation = timeAdjustedAnimation;
            projectiles.addObject(projectile);
        }
    }

    /// <summary>
    /// Loop mode resets the animation to its own lengths. One-play mode sets its lengths to
    /// timeLength, which callers pass as the flight time. Both modes restart the animation.
    /// </summary>
    protected void ReadyProjectileAnimation(Projectile projectile, float timeLength)
    {
        if (projectile == null || projectile.timeAdjustedAnimation == null)
        {
            return;
        }
        TimeAdjustedAnimation anim = projectile.timeAdjustedAnimation;
        switch (animToTargetType)
        {
            case AnimateToTargetType.eLoopToTarget:
                anim.ResetLengths();
                anim.Restart();
                break;
            case AnimateToTargetType.eOnePlayToTarget:
                anim.SetAnimLengths(timeLength);
                anim.Restart();
                break;
        }
    }

    /// <summary>
    /// Depth-first search below obj, not counting obj itself, for the first transform whose name
    /// contains the given text. Each child is tested before its own descendants. An empty name
    /// matches any child, because Contains with an empty string is true.
    /// </summary>
    private Transform FindTransformWithName(GameObject obj, string name)
    {
        Transform o = null;
        foreach (Transform t in obj.transform)
        {
            if (t.gameObject.name.Contains(name))
            {
                return t;
            }

            o = FindTransformWithName(t.gameObject, name);
            if (o != null)
            {
                return o;
            }
        }
        return null;
    }

    /// <summary>
    /// Puts the target's position at projectileTravelDepth on z, then passes it with targetCamera
    /// and projectileCamera to ConvertCamWorldPntToCamWorldPnt.
    /// </summary>
    protected Vector3 CalculateProjDestination(Target target)
    {
        Vector3 pos = target.transform.position;
        pos.z = projectileTravelDepth;

        return Game.Instance.ConvertCamWorldPntToCamWorldPnt(targetCamera, pos, projectileCamera);
    }

    protected override void OnDone()
    {
        base.OnDone();
    }
	
	/// <summary>
	/// For each projectile, trail effects are either destroyed or handed to the particle factory to
	/// finish, depending on ShouldDestroyParticles. The looping throw sound is completed and the
	/// object goes back to GameFactory under its own name. Clearing the list afterwards keeps a
	/// later call from returning the same objects again.
	/// </summary>
	void ReturnProjectiles()
	{
		if (projectiles == null)
			return;
		int bombsCount = projectiles.count();
		GameObject bombGO = null;
		for (int i = 0; i < bombsCount; ++i)
		{
			Projectile proj = (Projectile)projectiles.objectAtIndex(i);
			// destroy the trails
            if (ParticleEffectFactoryInterface.ShouldDestroyParticles())
            {
                for (int j = 0; j < proj.trailPFXs.Length; j++)
                {
                    if (proj.trailPFXs[j] != null)
                    {
                        GameObject.Destroy(proj.trailPFXs[j].gameObject);
                    }
                }
            }
            else
            {
                for (int j = 0; j < proj.trailPFXs.Length; j++)
                {
                    if (proj.trailPFXs[j] != null)
                    {
                        ParticleEffectFactoryInterface.Instance.OnPfxShouldComplete(proj.trailPFXs[j]);
                    }
                }
            }
			proj.trailPFXs = new GameObject[0];
			
            if (proj.onProjectileThrowLoopAudioSource != null)
            {
                AudioManager.OnClipCompleted(proj.onProjectileThrowLoopAudioSource);
                proj.onProjectileThrowLoopAudioSource = null;
            }

            // return the projectile
			bombGO = proj.projectileObj;
            GameFactory.Instance.ReturnObject(bombGO, GameFactoryBaseObj.GameFactoryObjIDs.eSmartBombProjectile, bombGO.name);
		}
		projectiles.clear();
	}
	
    protected override void OnTargetHit(Target target)
    {
        base.OnTargetHit(target);
    }

    /// <summary>
    /// When detonateParticleID is null, the base kill handling is skipped as well. Otherwise the
    /// detonation effect is spawned at the target's position.
    /// </summary>
    protected override void OnTargetKill(Target target)
    {
        if (detonateParticleID == null)
        {
            return;
        }
        base.OnTargetKill(target);
        GameObject detonateParticle = ParticleEffectFactoryInterface.Instance.InstantiatePfx(detonateParticleID, target.transform.position);
        if (detonateParticle != null)
        {
        }
    }

    /// <summary>
    /// Plays the one-shot throw sound, then restarts this projectile's looping sound, completing
    /// any earlier source first so each projectile holds at most one loop. Trail effects are
    /// spawned only while trailPFXs is empty, so repeated calls keep the existing ones.
    /// </summary>
    protected virtual void OnThrow(Projectile projectile)
    {
		if (!string.IsNullOrEmpty(onProjectileThrowAudioName))
		{
			AudioManager.Play(onProjectileThrowAudioName);
		}
		if (!string.IsNullOrEmpty(onProjectileThrowLoopAudioName))
		{
            if (projectile.onProjectileThrowLoopAudioSource != null)
            {
                AudioManager.OnClipCompleted(projectile.onProjectileThrowLoopAudioSource);
                projectile.onProjectileThrowLoopAudioSource = null;
            }
            // Whatever source comes back is forced to loop and started if it is not already
            // playing.
            projectile.onProjectileThrowLoopAudioSource = AudioManager.Play(onProjectileThrowLoopAudioName, 0.0f, false);
            if (projectile.onProjectileThrowLoopAudioSource != null)
            {
                projectile.onProjectileThrowLoopAudioSource.loop = true;
                if (!projectile.onProjectileThrowLoopAudioSource.isPlaying)
                {
                    projectile.onProjectileThrowLoopAudioSource.Play();
                }
            }
		}

		// if trail particles are already there, just return
		if (projectile.trailPFXs.Length > 0)
		{
			return;
		}

		// Instantiate the PFXs
		projectile.trailPFXs = new GameObject[projectile.trailParticleJoints.Length];
        for (int i = 0; i < projectile.trailPFXs.Length; i++)
        {
            projectile.trailPFXs[i] = ParticleEffectFactoryInterface.Instance.InstantiatePfx(trailParticles[i].trailParticleEffectID, projectile.trailParticleJoints[i].position);
            if (projectile.trailPFXs[i] != null)
            {
                // Gives the effect the projectile's layer. Parenting it to the joint makes it
                // follow the projectile in flight.
                Game.Instance.SetLayerRecursively(projectile.trailPFXs[i].gameObject, projectileLayer);
                projectile.trailPFXs[i].transform.parent = projectile.trailParticleJoints[i]; // attach to the joint
            }
        }
    }

    /// <summary>
    /// Only stops the looping throw sound. The object stays in the list until ReturnProjectiles.
    /// </summary>
    protected virtual void OnProjectileDone(Projectile projectile)
    {
		if (projectile == null)
			return;
			
        if (projectile.onProjectileThrowLoopAudioSource != null)
        {
            AudioManager.OnClipCompleted(projectile.onProjectileThrowLoopAudioSource);
            projectile.onProjectileThrowLoopAudioSource = null;
        }
    }

    public override void CleanUp()
    {
        base.CleanUp();
        // Runs after the base cleanup and returns every pooled projectile.
        ReturnProjectiles();
    }
}
