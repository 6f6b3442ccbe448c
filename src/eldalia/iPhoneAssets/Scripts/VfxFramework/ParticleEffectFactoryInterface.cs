/*
 * Pools and spawns particle effects by name on top of a set of ParticleContainer pools. Awake
 * registers the containers and gives each a child object under a shared "Containers" parent. A
 * ParticleEffectID is resolved once to a container index and then reused. InstantiatePfx draws an
 * instance from that container's pool, and managed instances are recorded in mActiveParticleArray
 * so that the slow-motion handlers can retime them. The particles later leave that list through
 * OnPfxFinished or go back to their pool through OnPfxShouldComplete.
 */
using UnityEngine;
using System;

public class ParticleEffectFactoryInterface : MonoBehaviour
{
    public ParticleContainer[] particleEffectContainers;
    public GameObject particleEffectContainerObject;
	
	/// <summary>
	/// Holds the current slow-motion scale, and is 1.0 when time runs normally. InstantiatePfx
	/// compares it with 1.0 so that a particle spawned during slow motion starts out already
	/// adjusted.
	/// </summary>
	public static float TimeAdjustTime = 1.0f;
    public static MTools.MArray<ParticleInstance> mActiveParticleArray = new MTools.MArray<ParticleInstance>( 32 );
	
	/// <summary>
	/// The containers in lookup order. A resolved ParticleEffectID.EffectID is an index into this
	/// array.
	/// </summary>
	private MTools.MArray<ParticleContainer> validParticleContailers;

    private static ParticleEffectFactoryInterface instance = null;
	
	public static bool ShouldDestroyParticles()
	{
		return false;
	}
	
    public static ParticleEffectFactoryInterface Instance
    {
        get
        {
            // Looked up lazily with FindObjectOfType and then cached. If no instance exists, an
            // error is logged and null is returned, so callers receive null.
            if (instance == null)
            {
                instance = (ParticleEffectFactoryInterface)FindObjectOfType(typeof(ParticleEffectFactoryInterface));

                // Make sure we were able to locate the instance
                if (instance == null)
                {
                    Debug.LogError("Could not locate an ParticleEffectFactoryInterface object.");
                }
            }

            return instance;
        }
    }

    void OnApplicationQuit()
    {
        instance = null;
    }

    public void Awake()
    {
        if (particleEffectContainers == null)
        {
            particleEffectContainers = new ParticleContainer[0];
        }
        validParticleContailers = new MTools.MArray<ParticleContainer>();
		
	    // Containers are registered, given child objects and restocked only when no container
	    // object was assigned. With an assigned object, validParticleContailers stays empty until
	    // AddParticleContainer is called.
	    if (particleEffectContainerObject == null)
        {
            particleEffectContainerObject = new GameObject("Containers");
            particleEffectContainerObject.transform.parent = this.gameObject.transform;


            int containerCount = particleEffectContainers.Length;

            for (int pNArray = 0; pNArray < containerCount; pNArray++)
            {
                ParticleContainer container = particleEffectContainers[pNArray];
                GameObject newContainerObject = new GameObject(string.Empty);
                newContainerObject.transform.parent = particleEffectContainerObject.transform;

                validParticleContailers.addObject(container);

                container.Setup(newContainerObject);

                // Each child object is named after its effect with an "s" added, so a container
                // for "Spark" becomes "Sparks".
                newContainerObject.name = container.particleName + "s";

                container.RestockWarehouse();
            }
        }
    }
	
	/// <summary>
	/// Matches on the prefab's name, not on particleName, and returns the first match or -1. The
	/// index is narrowed to short.
	/// </summary>
	private short GenerateParticleIndex(string effectName)
	{
		short index = -1;

        if (effectName == null)
            return index;

        int len1 = validParticleContailers.count();
		for (int i = 0; i < len1; ++i)
        {
            if (validParticleContailers[i].particlePrefab.name == effectName)
            {
				index = (short)i;
                break;
            }
        }

        return index;
    }
	
	public bool PrepareParticleEffectID(ParticleEffectID id)
	{
        // A cached index is thrown away if it is out of range or if the prefab now at that slot
        // has a different name. This catches the shift of positions after RemoveParticleContainer.
        if (id.EffectID >= validParticleContailers.count() || (id.EffectID >= 0 && validParticleContailers[id.EffectID].particlePrefab.name != id.effectName))
        {
            id.EffectID = -1;
        }

        if (id.EffectID < 0)
		{
			// -2 marks a name that was already looked up and not found. That state stays and
			// returns false without searching again.
			if (id.EffectID == -2)
			{
				return false;
			}
			
			if (!String.IsNullOrEmpty(id.effectName))
			{
				id.EffectID = GenerateParticleIndex(id.effectName);
				
				// A failed lookup is saved as -2 so that later calls with this id return false at
				// once.
				if (id.EffectID == -1)
				{
					id.EffectID = -2;
					return false;
				}
			}
			else
			{
				return false;
			}
		}
		
		return true;
	}

    /// <summary>
    /// Matches on particleName, which is the key that AddParticleContainer and
    /// RemoveParticleContainer use for duplicates.
    /// </summary>
    private ParticleContainer FindParticleContainer(string name)
    {
        int len1 = validParticleContailers.count();
        for( int pNArray = 0 ; pNArray < len1 ; ++pNArray )
        {
            {
                if (validParticleContailers[pNArray].particleName == name)
                {
                    return validParticleContailers[pNArray];
                }
            }
        }

        return null;
    }

    private GameObject FindParticlePrefab(string name)
    {
        int len1 = validParticleContailers.count();
        for (int pNArray = 0; pNArray < len1; ++pNArray)
        {
            {
                if (validParticleContailers[pNArray].particlePrefab.name == name)
                {
                    return validParticleContailers[pNArray].particlePrefab;
                }
            }
        }

        return null;
    }

    public GameObject InstantiatePfx(ParticleEffectID pfx_id, Transform where)
    {
        return InstantiatePfx(pfx_id, where, null);
    }

    public GameObject InstantiatePfx(ParticleEffectID pfx_id, Transform where, string soundName)
    {
        GameObject gob = InstantiatePfx(pfx_id, soundName, true);
        if (gob != null && where != null)
        {
            gob.transform.position = where.position;
            gob.transform.rotation = where.rotation;
        }
        return gob;
    }

    public GameObject InstantiatePfx(ParticleEffectID pfx_id, Vector3 position)
    {
        GameObject gob = InstantiatePfx(pfx_id);
        if (gob != null)
        {
            gob.transform.position = position;
        }
        return gob;
    }

    public GameObject InstantiatePfx(ParticleEffectID pfx_id, Vector3 position, bool managed)
    {
        GameObject gob = InstantiatePfx(pfx_id, null, managed);
        if (gob != null)
            gob.transform.position = position;
        return gob;
    }

    public GameObject InstantiatePfx(ParticleEffectID pfx_id, Vector3 position, Quaternion rotation)
    {
        // Goes through the position overload, so the instance is managed and no sound is played.
        GameObject gob = InstantiatePfx(pfx_id, position);
        if (gob != null)
        {
            gob.transform.rotation = rotation;
        }
        return gob;
    }

    public GameObject InstantiatePfx(ParticleEffectID pfx_id)
    {
        return InstantiatePfx(pfx_id, string.Empty, true);
    }

    public GameObject InstantiatePfx(ParticleEffectID pfx_id, string soundName)
    {
        return InstantiatePfx(pfx_id, soundName, true);
    }

    public GameObject InstantiatePfx(ParticleEffectID pfx_id, string soundName, bool managed)
    {
        if (pfx_id == null)
        {
            return null;
        }
		
		// Resolves or rechecks the cached index, so effectID below is always a valid index into
		// validParticleContailers.
		if (!PrepareParticleEffectID(pfx_id))
		{
			return null;
		}

        {
			int effectID = pfx_id.EffectID;
			
			ParticleContainer pc = validParticleContailers[effectID];

            ParticleInstance pfxInstance = pc.RequestParticle();
            
			GameObject go = pfxInstance.gameObject;
			
			if (managed)
			{
				// Managed instances are tracked so that OnBeginSlowMotion and OnEndSlowMotion can
				// reach them. Unmanaged ones are only marked and are not added to the list.
				pfxInstance.TimeAdjustParticle( TimeAdjustTime != 1.0f );
                
				mActiveParticleArray.addObject( pfxInstance );
			}
			else
			{
				pfxInstance.SetAsUnmanaged( true );
			}
			
            if (go != null)
            {
                go.name = pc.particleName;
                // Each spawned object is placed under the factory's transform. The callers that
                // take a position or a Transform set it after this method returns.
                go.transform.parent = this.transform;
                // A sound plays only when soundName is neither null nor empty. The overloads
                // without a sound pass null or string.Empty.
                if (soundName != null && !soundName.Equals(string.Empty))
                {
					AudioManager.Play(soundName);
                }
            }

            return go;
        }
    }

    public void OnPfxShouldComplete(GameObject o)
    {
        // Objects that carry no ParticleInstance are destroyed at once. Pooled ones are handed
        // back to their container.
        ParticleInstance pi = o.GetComponent<ParticleInstance>();
        if (pi == null)
        {
            DestroyImmediate(o);
            return;
        }
        
		pi.RestockParticle();
    }
	
    public void OnPfxFinished(ParticleInstance i)
	{
        // Removes only the first matching entry and then stops the loop.
        int count = mActiveParticleArray.count();
        for( int index = 0 ; index < count ; ++index )
        {
            if( mActiveParticleArray[ index ] == i )
            {
                mActiveParticleArray.removeObjectAtIndex( index );
                break;
            }
        }
	}
	
	public void DeleteLiveAutoDestructs()
	{
    }
	
	private float GenerateAdjustedParticleTime( float fNewTime )
	{
		if( fNewTime == 0 )
		{
			return 0;
		}
		
		// For an input in (0,1), 1 minus the input is scaled by the power of ten found by the
		// loop. For example, 0.25 gives 0.75, the loop stops at divider 0.1 with mult 10, and the
		// result is 7.5. An input of 1 or more skips the loop and returns 1 minus the input.
		float result = 1.0f - fNewTime;
		
		float divider = 1f;
		int mult = 1;
		
		while( divider > fNewTime )
		{
			divider = divider / 10f;
			mult = mult * 10;
		}
		
		float end = result * mult;
		
		return end;
	}
	
	public void OnBeginSlowMotion()
	{
		// The scale is saved first so that particles spawned during slow motion pick up the
		// adjustment as well.
		TimeAdjustTime = GameTime.timeScale;
		
		for( int index = 0 ; index < mActiveParticleArray.count() ; ++index)
		{
            if (mActiveParticleArray[index] == null)
                continue;

			mActiveParticleArray[index].TimeAdjustParticle( true );
		}
	}
	
	public void OnEndSlowMotion()
	{
		TimeAdjustTime = 1.0f;
		
		for( int index = 0 ; index < mActiveParticleArray.count() ; ++index)
		{
            if (mActiveParticleArray[index] == null)
                continue;

			mActiveParticleArray[index].TimeAdjustParticle( false );
		}
	}

    public void AddParticleContainer(ParticleContainer c)
    {
        if (c == null)
        {
            return;
        }

        // A container whose particleName is already registered is ignored. This uses
        // particleEffectContainerObject as the parent, so it depends on Awake having created that
        // object or on one being assigned.
        ParticleContainer test = FindParticleContainer( c.particleName );
        if(test == null)
        {
            GameObject newContainerObject = new GameObject(string.Empty);
            newContainerObject.transform.parent = particleEffectContainerObject.transform;

            validParticleContailers.addObject(c);

            c.Setup(newContainerObject);

            newContainerObject.name = c.particleName + "s";

            c.RestockWarehouse();
        }
    }

    public void RemoveParticleContainer(ParticleContainer c)
    {
        if (c == null)
        {
            return;
        }
		
        int len = validParticleContailers.count();
        for (int pNArray = 0 ; pNArray < len ; ++pNArray)
        {
            // Removing a container moves every later container down one slot.
            // PrepareParticleEffectID's name check then resets the cached ids that pointed past
            // it.
            if( validParticleContailers[pNArray].particleName == c.particleName )
            {
                validParticleContailers.removeObjectAtIndex( pNArray );
                break;
            }
        }
    }
}
