/*
 * Runs a currency pickup through three timed phases: it scales and fades in, pulses in scale while
 * waiting, then blinks, shrinks and rises while fading out. When a collider named "collision"
 * touches it after the in phase, it plays the cut sound and particle effect and reports itself
 * through the delegate given to Init. When the out phase finishes it reports itself the same way,
 * with currencyAmount zeroed if cutForCash is set.
 */
using UnityEngine;

public class CurrencyDrop : MonoBehaviour
{
	public bool				cutForCash = true;
	public float			transInSpeed = 0.5f;
	public float			transOutSpeed = 1f;
	public float			transOutRiseSpeed;
	public float			lifeTime = 5f;
	public ParticleEffectID	cutEffect = new ParticleEffectID ("currency_drop_1");
	public string			audio_PlayOnDrop = null;
	public string			audio_PlayOnCut = null;
    public int              minCurrency;
    public bool             isHardCurrency;
	
	public delegate void DropDone (CurrencyDrop currencyDrop);
	DropDone				dropDoneDelegate;
	
	PackedSprite			sprite;
	
	float					transTime;
	float					transTotalTime;
	
	enum State
	{
		eTransIn = 0,
		eWait,
		eTransOut,
		eNone
	}
	State					state;
	
	[HideInInspector]public int currencyAmount;
	
	void Awake ()
	{
		sprite = this.gameObject.GetComponent<PackedSprite> ();
		
		// Puts the drop on the Targets layer. If cutting is on and no collider exists, it also
		// gets a trigger box the size of the sprite so cuts can hit it.
		Game.Instance.SetLayerRecursively (this.gameObject, LayerMask.NameToLayer ("Targets"));
		
		if (cutForCash && collider == null)
		{
			BoxCollider col = this.gameObject.AddComponent<BoxCollider> ();
			col.isTrigger = true;
			if (sprite)
			{
				col.size = new Vector3 (sprite.width, sprite.height, 0.1f);
			}
		}
		if (Target.TargetsParent != null)
		{
			this.transform.parent = Target.TargetsParent.transform;
		}
	}
	
	public void Init (DropDone del)
	{
		dropDoneDelegate = del;
		
		// State starts at eTransIn, the enum default, so passing through eNone first makes
		// SetState run the in setup instead of returning early.
		SetState (State.eNone);
		SetState (State.eTransIn);
	}
	
	void SetState (State newState)
	{
		if (state == newState)
			return;
		
		state = newState;
		transTime = 0f;
		
		switch (state)
		{
			case State.eTransIn:
				// The drop sound plays only once a delegate is set, that is, from Init.
				if (!string.IsNullOrEmpty (audio_PlayOnDrop) && dropDoneDelegate != null)
				{
					AudioManager.Play (audio_PlayOnDrop);
				}
				SetScale (0f);
				SetAlpha (0f);
				transTotalTime = transInSpeed;
		    break;
			case State.eTransOut:
				transTotalTime = transOutSpeed;
				SetAlpha (1f);
				SetScale (1f);
		    break;
			case State.eWait:
				transTotalTime = lifeTime;			
		    break;
		}
	}
	
	public void Update ()
	{
		transTime += Time.deltaTime;
		float percentDone = transTotalTime != 0f ? transTime / transTotalTime : 1f;
		// This value reaches 1 at half the phase time, so during the in phase alpha is full
		// halfway through, e.g. after 0.25 s of 0.5 s.
		float percentDoneHalf = transTotalTime != 0f ? transTime / (transTotalTime * 0.5f) : 1f;
		
		percentDone = Mathf.Clamp01 (percentDone);
		percentDoneHalf = Mathf.Clamp01 (percentDoneHalf);
		
		switch (state)
		{
			case State.eTransIn:
				// Elastic ease from 0 to 1 with overshoot, about 1.05 at the midpoint.
				float scale = (Mathf.Sin (percentDone * Mathf.PI * (0.2f + 2.5f * percentDone * percentDone * percentDone)) * Mathf.Pow (1f - percentDone, 2.2f) + percentDone) * (1f + (1.2f * (1f - percentDone)));
				
				SetScale (scale);
				SetAlpha (percentDoneHalf);
				
				if (percentDone == 1f)
				{
					SetState (State.eWait);
				}
			break;
			case State.eTransOut:
				
				// Two blinks per second of phase time. The loop counts finished blink intervals,
				// flipping direction each time, and keeps the remainder. E.g. 1 s gives intervals
				// of 0.5; at percentDone 0.7 flipFlop is true and the remainder 0.2 becomes 0.4,
				// so alpha is 0.4 and scale is 0.85.
				int blinkTimes = (int)(transTotalTime*2f);
				bool flipFlop = false;
				float timeInc = 1f/blinkTimes;
		
				float currentTime = percentDone;
				
				while (currentTime > timeInc)
				{
					flipFlop = !flipFlop;
					currentTime -= timeInc;
				}

				float blinkPercentDone = Mathf.Clamp01 (currentTime/timeInc);
				
				if (flipFlop)
				{
					SetAlpha (blinkPercentDone);							
				}
				else
				{
					SetAlpha (1f - blinkPercentDone);					
				}
				
				float maxScaleChange = 0.25f;
				blinkPercentDone *= maxScaleChange;
				
				if (flipFlop)
				{
					SetScale (1f-maxScaleChange + blinkPercentDone);
				}
				else
				{
					SetScale (1f-blinkPercentDone);					
				}
				
				transform.Translate (Vector3.up * Time.deltaTime * transOutRiseSpeed);
			
				if (percentDone == 1f)
				{
					// When cutForCash is set, a drop that expires without being cut pays nothing.
					if (cutForCash)
					{
						currencyAmount = 0;
					}
					
					dropDoneDelegate (this);
				}
			break;
			case State.eWait:
				
				// Same interval counting as the out phase, but only the scale pulses, between 0.75
				// and 1. The default 5 s gives ten intervals of 0.1.
				int blinkTimesWait = (int)(transTotalTime*2f);
				
				bool flipFlopWait = false;
				float timeIncWait = 1f/blinkTimesWait;
				
				float currentTimeWait = percentDone;
				
				while (currentTimeWait > timeIncWait)
				{
					flipFlopWait = !flipFlopWait;
					currentTimeWait -= timeIncWait;
				}
				
				float blinkPercentDoneWait = Mathf.Clamp01 (currentTimeWait/timeIncWait);
				
				float maxScaleChangeWait = 0.25f;
				blinkPercentDoneWait *= maxScaleChangeWait;
				
				if (flipFlopWait)
				{
					SetScale (1f-maxScaleChangeWait + blinkPercentDoneWait);
				}
				else
				{
					SetScale (1f-blinkPercentDoneWait);					
				}
				
				if (percentDone == 1f)
				{
					SetState (State.eTransOut);
				}
			break;
		}
	}
	
	void OnTriggerEnter (Collider other)
	{
		// Only colliders named "collision" count, and only once the drop has finished appearing.
		if (other.name != "collision" || state == State.eTransIn)
			return;
		
		if (!string.IsNullOrEmpty (audio_PlayOnCut))
		{
			AudioManager.Play (audio_PlayOnCut);
		}
		
		GameObject pfx = ParticleEffectFactoryInterface.Instance.InstantiatePfx (cutEffect);
		
		if (pfx != null)
		{
			pfx.transform.position = transform.position;
			
			// The effect is destroyed after one second only when the factory asks for it.
			if (ParticleEffectFactoryInterface.ShouldDestroyParticles ())
			{
				Destroy (pfx.gameObject, 1.0f);
			}
		}
		
		// Unlike expiry, a cut keeps currencyAmount when it reports.
		if (dropDoneDelegate != null)
		{
			dropDoneDelegate (this);
		}
	}
	
	void SetAlpha (float alpha)
	{
		// Tints the sprite's material white with the clamped alpha, and does nothing when the
		// sprite, renderer or material is missing.
		if (sprite && sprite.renderer && sprite.renderer.material)
		{
			sprite.renderer.material.SetColor ("_Color", new Color (1f, 1f, 1f, Mathf.Clamp01 (alpha)));
		}
	}
	
	void SetScale (float scale)
	{
		transform.localScale = new Vector3 (scale, scale, scale);
	}
}
