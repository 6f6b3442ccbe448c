/*
 * Drives one pooled effect object. SetupParticle binds it to its container and collects its
 * particle systems; Play marks it active so Update has work, and Stop clears that flag. While time
 * adjustment is on, Update steps each system itself using real elapsed time. Unmanaged effects
 * restart once all their systems finish, while managed ones stop and go back to their container
 * through RestockParticle, which also removes them from the factory's active list.
 */
using UnityEngine;

public class ParticleInstance : MonoBehaviour 
{
	public GameObject particleObject;
	
	public ParticleSystem primarySystem;
	public ParticleSystem[] particleSystems;
	public float[] particleLifeTimes;
	
	private bool isParticleActive = false;
	
	float lastParticleUpdate = 0;
	float timeAtAdjust = 0;
	bool timeAdjustOn = false;
	
	public bool unmanaged = false;
	
	private ParticleContainer container;
	
	public void SetupParticle( ParticleContainer c, GameObject obj)
	{
		particleObject = obj;
		
		container = c;
		
        if (particleObject == null)
        {
            return;
        }

		// primarySystem is the root's own system, or else the first one found among the children;
		// Play, Stop, Clear and the duration check all go through it.
		primarySystem = particleObject.GetComponent<ParticleSystem>();
		particleSystems = particleObject.GetComponentsInChildren<ParticleSystem>();

        if (primarySystem == null && particleSystems != null && particleSystems.Length > 0)
		{
			primarySystem = particleSystems[0];
		}
	}
	
	/// <summary>
	/// Without a container the object is destroyed instead of pooled. Otherwise the unmanaged flag
	/// and time adjustment are cleared, and then the factory drops it from its active list.
	/// </summary>
	public void RestockParticle()
	{
		if( container == null )
		{
			Destroy( this.gameObject );
			
			return;
		}

		unmanaged = false;
		
		container.RestockParticle( this );
		
		timeAdjustOn = false;
		
		ParticleEffectFactoryInterface.Instance.OnPfxFinished( this );
	}
	
	public void SetAsUnmanaged( bool um )
	{
		unmanaged = um;
	}
	
	// Call after deactivation to reset the particle to its original state.
	public void Reset()
	{
        if (particleObject == null)
        {
            return;
        }

		Transform objTrans = particleObject.transform;
		
        if (container != null)
        {
            // Puts the object back to the container's stored local position and rotation.
            objTrans.localPosition = container.OrriginalLocalPosition;
            objTrans.localRotation = container.OrriginalLocalRotation;
        }
        else
        {
            objTrans.position = new Vector3(0, 0, 0);
            objTrans.localPosition = new Vector3(0, 0, 0);
            objTrans.position = new Vector3(0, 0, 0);
            objTrans.localRotation = Quaternion.identity;
        }

		timeAdjustOn = false;
		
        if (IsPlaying())
        {
            Stop();
            Clear();
        }
	}
	
	public void Update()
	{
		if( !isParticleActive )
		{
			return;
		}
		
		if( unmanaged )
		{
			if( timeAdjustOn )
			{
				// Zero means no sample has been taken yet, so the first frame measures from now
				// and gets a delta of 0.
				if( lastParticleUpdate == 0 )
				{
					lastParticleUpdate = Time.realtimeSinceStartup;
				}
				
				float deltaTime = Time.realtimeSinceStartup - lastParticleUpdate;
				lastParticleUpdate = Time.realtimeSinceStartup;
				
		        timeAtAdjust += deltaTime;

		        bool isPlaying = false;

                for (int partInd = 0, partLen = particleSystems.Length; partInd<partLen; ++partInd)
		        {
                    ParticleSystem ps = particleSystems[partInd];
                    // A system counts as finished once the adjusted clock passes its start delay
                    // plus duration; with a delay of 0.2 and a duration of 1.0 it stops after the
                    // clock passes 1.2.
                    float pTime = ps.startDelay + ps.duration;
                    if (timeAtAdjust > pTime)
                    {
                        if (ps.isPlaying)
                        {
                            ps.Stop(false);
                            ps.Clear(false);
                        }
                    }
                    else
                    {
                        ps.Simulate(deltaTime, false);
                        ps.Play(false);
                        isPlaying = true;
                    }
		        }

                if (!isPlaying)
                {
                    // When every system has finished, the clock restarts at 0 and the primary
                    // system replays, so an unmanaged effect loops for as long as adjustment stays
                    // on.
                    timeAtAdjust = 0;
                    Clear();
                    Play();
                    return;
                }
			}
		}
		else
		{
			if( timeAdjustOn )
			{
				if( lastParticleUpdate == 0 )
				{
					lastParticleUpdate = Time.realtimeSinceStartup;
				}
				
				float deltaTime = Time.realtimeSinceStartup - lastParticleUpdate;
				lastParticleUpdate = Time.realtimeSinceStartup;
	
		        timeAtAdjust += deltaTime;

                bool isPlaying = false;

                int len = particleSystems.Length;
                for (int i = 0; i < len; ++i)
                {
                    ParticleSystem ps = particleSystems[i];
                    float pTime = ps.startDelay + ps.duration;
                    // Unlike the unmanaged path, looping systems never count as finished here, so
                    // a single looping system keeps the whole effect alive.
                    if (timeAtAdjust > pTime && !ps.loop)
                    {
                        if (ps.isPlaying)
                        {
                            ps.Stop(false);
                            ps.Clear(false);
                        }
                    }
                    else
                    {
                        ps.Simulate(deltaTime, false);
                        ps.Play(false);
                        isPlaying = true;
                    }
                }

		        if( !isPlaying )
				{
		            Stop();
		            Clear();
		            RestockParticle();
				    return;
				}
			}
			
			// This check also runs after the adjusted branch: the effect ends when the primary
			// system's time reaches its duration.
			if( primarySystem.time >= primarySystem.duration )
			{
                Stop();
				Clear();
				RestockParticle();
			}
		}
	}
	
	public void Stop()
	{
		primarySystem.Stop();
		isParticleActive = false;
	}
	
	public void Pause()
	{
		primarySystem.Pause();
	}
	
	public void Play()
	{
		primarySystem.Play();
		isParticleActive = true;
	}

	public void Clear()
	{
		primarySystem.Clear();
	}
	
	public void Restart()
	{
		Clear();
		Play();
	}
	
	public bool IsPlaying()
	{
		return primarySystem.isPlaying;
	}
	
	/// <summary>
	/// Asking for the current state does nothing, so the clock is not reset. A real change seeds
	/// lastParticleUpdate with the current time and starts timeAtAdjust at the primary system's
	/// current time, so stepping continues from where the effect already is.
	/// </summary>
	public void TimeAdjustParticle( bool enable )
	{
		if( enable == timeAdjustOn )
		{
			return;
		}
		
		timeAdjustOn = enable;
		lastParticleUpdate = Time.realtimeSinceStartup;
		
		timeAtAdjust = primarySystem.time;
	}
}
