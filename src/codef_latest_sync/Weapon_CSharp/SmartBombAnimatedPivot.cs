/*
 * Runs a scripted smart-bomb sequence: a prefab is placed at a screen-relative point, its
 * animation plays, and timed events fire against a playback clock. The constructor copies editor
 * data and converts the stored screen position to world space. Init fetches and activates the
 * prefab, picks the primary animation state and restarts the clock. Each Update reads
 * GetPlaybackTime and runs each event whose time has come; kill events hit all bomb targets and
 * end events finish the bomb. When the clock reports -1 every target is hit and the bomb finishes,
 * and OnDone and CleanUp reset the events for another run.
 */
using System;
using UnityEngine;

public class SmartBombAnimatedPivot : SmartBombBase
{
	public enum EventDataType
	{
		eParticle,
		eSound,
		eGameObject
	}

	/// <summary>
	/// Payload holder; each accessor casts event_data and throws InvalidCastException when it holds
	/// another type.
	/// </summary>
	private class AnimatedEventData
	{
		public SmartBombAnimatedPivot.EventDataType type;
		public object event_data;
		public bool managed;

		public AudioSource audioSource()
		{
			return (AudioSource)this.event_data;
		}

		public GameObject gameObject()
		{
			return (GameObject)this.event_data;
		}
	}

	public enum AnimatedPivotEvent
	{
		ePlayNone,
		eKillAllTargets,
		eKillTarget_DA,
		eGameEnd,
		ePlaySound,
		ePlayAnimation,
		ePlayEffect,
		eFadeSoundIn_DA,
		eFadeSoundOut_DA,
		eStopSound_DA,
		eStopEffect_DA
	}

	public enum TimeFrom
	{
		eAnimation,
		eRealtime
	}

	/// <summary>
	/// Chooses how PlayEffect places a spawned effect relative to the attach transform.
	/// </summary>
	public enum PossitionSet
	{
		eParrentTransform,
		eSetPossition,
		eSetAndParrent
	}

	/// <summary>
	/// One timed event; eventDidRun makes it fire at most once until Reset.
	/// </summary>
	public class SmartBombAnimatedEvent
	{
		public SmartBombAnimatedPivot.AnimatedPivotEvent eventID;
		public string playDataName1 = string.Empty;
		public string playDataName2 = string.Empty;
		public string attachToName = string.Empty;
		public float eventTime;
		public float interval;
		private bool eventDidRun;
		public bool managed = true;
		public SmartBombAnimatedPivot.PossitionSet possitionSet = SmartBombAnimatedPivot.PossitionSet.eSetPossition;

		public SmartBombAnimatedEvent()
		{
		}

		/// <summary>
		/// Copy constructor that also copies the run flag, so a copy of an event that already ran
		/// will not fire.
		/// </summary>
		public SmartBombAnimatedEvent(SmartBombAnimatedPivot.SmartBombAnimatedEvent e)
		{
			this.eventID = e.eventID;
			this.playDataName1 = e.playDataName1;
			this.playDataName2 = e.playDataName2;
			this.attachToName = e.attachToName;
			this.eventTime = e.eventTime;
			this.eventDidRun = e.eventDidRun;
			this.interval = e.interval;
			this.managed = e.managed;
			this.possitionSet = e.possitionSet;
		}

		public void Reset()
		{
			this.eventDidRun = false;
		}

		public bool ShouldKillTargets()
		{
			return this.eventID == SmartBombAnimatedPivot.AnimatedPivotEvent.eKillAllTargets;
		}

		public bool ShouldEventsEnd()
		{
			return this.eventID == SmartBombAnimatedPivot.AnimatedPivotEvent.eGameEnd;
		}

		/// <summary>
		/// Example: eventTime 1.5 fires on the first update whose playback time is at least 1.5,
		/// then never again until Reset. interval is not consulted.
		/// </summary>
		public bool ShouldPlayEvent(float fTime)
		{
			if (this.eventDidRun)
			{
				return false;
			}
			if (this.eventTime > fTime)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// IDs without a case here do nothing and never set eventDidRun, so they pass
		/// ShouldPlayEvent on every later update. The return value is always true.
		/// </summary>
		public bool RunEvent(GameObject obj)
		{
			switch (this.eventID)
			{
			case SmartBombAnimatedPivot.AnimatedPivotEvent.ePlayAnimation:
				this.PlayAnimation(obj);
				break;
			case SmartBombAnimatedPivot.AnimatedPivotEvent.ePlaySound:
				this.PlaySound(obj);
				break;
			case SmartBombAnimatedPivot.AnimatedPivotEvent.ePlayEffect:
				this.PlayEffect(obj);
				break;
			case SmartBombAnimatedPivot.AnimatedPivotEvent.eKillAllTargets:
				this.eventDidRun = true;
				break;
			case SmartBombAnimatedPivot.AnimatedPivotEvent.eGameEnd:
				this.eventDidRun = true;
				break;
			}
			return true;
		}

		public void PlaySound(GameObject obj)
		{
			if (!string.IsNullOrEmpty(this.playDataName1))
			{
				AudioManager.Play(this.playDataName1, 0f, this.managed);
			}
			this.eventDidRun = true;
		}

		/// <summary>
		/// A named clip plays only if the component has it and it isn't already playing; with no
		/// name the default clip plays if nothing is playing. playDataName2 is played as a sound,
		/// and any exception is swallowed so the event is still marked as run.
		/// </summary>
		public void PlayAnimation(GameObject obj)
		{
			try
			{
				Animation component = obj.GetComponent<Animation>();
				if (component != null)
				{
					if (!string.IsNullOrEmpty(this.playDataName1))
					{
						AnimationState animationState = component[this.playDataName1];
						if (animationState != null && !component.IsPlaying(this.playDataName1))
						{
							component.Play(this.playDataName1);
						}
					}
					else if (!component.isPlaying)
					{
						component.Play();
					}
				}
				if (!string.IsNullOrEmpty(this.playDataName2))
				{
					AudioManager.Play(this.playDataName2);
				}
			}
			catch
			{
			}
			this.eventDidRun = true;
		}

		/// <summary>
		/// playDataName1 names the effect and playDataName2 is passed to the factory as well. The
		/// attach point is the first transform in obj's hierarchy, including obj itself, whose name
		/// equals attachToName; with no match the effect stays where the factory put it.
		/// </summary>
		public void PlayEffect(GameObject obj)
		{
			if (!string.IsNullOrEmpty(this.playDataName1))
			{
				ParticleEffectID pfxID = new ParticleEffectID(this.playDataName1);
				GameObject gameObject = ParticleEffectFactoryInterface.Instance.InstantiatePfx(pfxID, this.playDataName2, this.managed);
				if (gameObject != null && !string.IsNullOrEmpty(this.attachToName))
				{
					Transform transform = null;
					Transform[] componentsInChildren = obj.GetComponentsInChildren<Transform>();
					Transform[] array = componentsInChildren;
					for (int i = 0; i < array.Length; i++)
					{
						Transform transform2 = array[i];
						if (transform2.name == this.attachToName)
						{
							transform = transform2;
							break;
						}
					}
					if (transform != null)
					{
						if (this.possitionSet == SmartBombAnimatedPivot.PossitionSet.eSetPossition)
						{
							gameObject.transform.position = transform.position;
						}
						else if (this.possitionSet == SmartBombAnimatedPivot.PossitionSet.eParrentTransform)
						{
							gameObject.transform.parent = transform;
						}
						else if (this.possitionSet == SmartBombAnimatedPivot.PossitionSet.eSetAndParrent)
						{
							gameObject.transform.rotation = transform.rotation;
							gameObject.transform.position = transform.position;
							gameObject.transform.parent = transform;
						}
					}
				}
			}
			this.eventDidRun = true;
		}
	}

	private Animation primaryAnimationInterface;
	private AnimationState primaryAnimationState;
	private string primaryAnimationName;
	private float animationLength;
	private float startAnimationTime;
	private SmartBombAnimatedPivot.TimeFrom pullTimeFrom;
	private GameObject animatedPrefabObj;
	/// <summary>
	/// Per-bomb copies of the editor events, so run flags are not stored on the shared data
	/// objects.
	/// </summary>
	private SmartBombAnimatedPivot.SmartBombAnimatedEvent[] Events = new SmartBombAnimatedPivot.SmartBombAnimatedEvent[0];
	private string cameraName;
	private TimeAdjustedAnimation timeAdjustAnimateion;
	/// <summary>
	/// Holds screen fractions plus a depth offset until the constructor turns it into a world
	/// position.
	/// </summary>
	private Vector3 screenPos;
	private bool done;

	public SmartBombAnimatedPivot(SmartBombEditorDataPivotBase data) : base(data)
	{
		this.smartBombType = SmartBombBase.SmartBombType.eBombAnimatedPivot;
		this.prefabName = data.PrefabName;
		this.cameraName = data.CameraName;
		this.screenPos = data.ScreenPos;
		// Uses the named camera when found, otherwise the main camera.
		Camera camera = null;
		if (!string.IsNullOrEmpty(this.cameraName))
		{
			GameObject gameObject = GameObject.Find(this.cameraName);
			if (gameObject != null)
			{
				camera = gameObject.GetComponent<Camera>();
			}
		}
		if (camera == null)
		{
			camera = Camera.mainCamera;
		}
		int num = data.Events.Length;
		this.Events = new SmartBombAnimatedPivot.SmartBombAnimatedEvent[num];
		for (int i = 0; i < num; i++)
		{
			this.Events[i] = new SmartBombAnimatedPivot.SmartBombAnimatedEvent(data.Events[i]);
		}
		// Stored X and Y are fractions of the screen size, so (0.5, 0.5) is the screen centre. The
		// resulting world Z then gets the camera's near distance plus the stored Z added.
		float z = this.screenPos.z;
		this.screenPos = camera.ScreenToWorldPoint(new Vector3(this.screenPos.x * (float)Screen.width, this.screenPos.y * (float)Screen.height, 0f));
		this.screenPos.z += camera.near;
		this.screenPos.z += z;
		UnityEngine.Debug.Log(this.screenPos);
		this.primaryAnimationName = data.PrimaryAnimation;
		this.startAnimationTime = data.StartAnimationTime;
		this.animationLength = data.AnimationLength;
		this.pullTimeFrom = data.PullTimeFrom;
	}

	/// <summary>
	/// Returns -1 when playback has finished. In animation mode it is the state's time while the
	/// animation plays. In realtime mode it is seconds since Init: with Init at 100 and length 4,
	/// 103.5 gives 3.5 and 104.1 gives -1.
	/// </summary>
	public float GetPlaybackTime()
	{
		float result = -1f;
		if (this.pullTimeFrom == SmartBombAnimatedPivot.TimeFrom.eAnimation)
		{
			if (this.primaryAnimationState != null)
			{
				result = this.primaryAnimationState.time;
				if (!this.primaryAnimationInterface.isPlaying)
				{
					result = -1f;
				}
			}
		}
		else if (this.pullTimeFrom == SmartBombAnimatedPivot.TimeFrom.eRealtime)
		{
			result = Time.realtimeSinceStartup - this.startAnimationTime;
			if (result > this.animationLength)
			{
				result = -1f;
			}
		}
		return result;
	}

	public override void Init()
	{
		base.Init();
		// The prefab is fetched only on the first Init and reused on later runs.
		if (this.animatedPrefabObj == null && this.prefabName != null)
		{
			this.animatedPrefabObj = (GameObject)GameFactory.Instance.GetObject(GameFactoryBaseObj.GameFactoryObjIDs.eSmartBombProjectile, this.prefabName);
			if (this.animatedPrefabObj != null)
			{
				this.animatedPrefabObj.transform.parent = SmartBombBase.SmartBombsParentTransform;
				this.animatedPrefabObj.transform.position = this.screenPos;
			}
		}
		if (this.animatedPrefabObj != null)
		{
			this.animatedPrefabObj.SetActiveRecursively(true);
		}
		// Looks for an Animation on the root, then in children, and adds TimeAdjustedAnimation
		// once to the object that owns it.
		if (this.animatedPrefabObj != null && this.timeAdjustAnimateion == null)
		{
			GameObject gameObject = null;
			this.primaryAnimationInterface = this.animatedPrefabObj.GetComponent<Animation>();
			if (this.primaryAnimationInterface != null)
			{
				gameObject = this.primaryAnimationInterface.gameObject;
			}
			else
			{
				this.primaryAnimationInterface = this.animatedPrefabObj.GetComponentInChildren<Animation>();
				if (this.primaryAnimationInterface != null)
				{
					gameObject = this.primaryAnimationInterface.gameObject;
				}
			}
			if (gameObject != null)
			{
				this.timeAdjustAnimateion = gameObject.AddComponent<TimeAdjustedAnimation>();
			}
		}
		if (this.pullTimeFrom == SmartBombAnimatedPivot.TimeFrom.eAnimation)
		{
			if (this.primaryAnimationState == null && this.primaryAnimationInterface != null)
			{
				if (!string.IsNullOrEmpty(this.primaryAnimationName))
				{
					this.primaryAnimationState = this.primaryAnimationInterface[this.primaryAnimationName];
				}
				else
				{
					this.primaryAnimationState = this.primaryAnimationInterface[this.primaryAnimationInterface.clip.name];
				}
				// With no usable state the clock switches to realtime. If there is no Animation
				// component at all, the state stays null and the first Update ends the bomb.
				if (this.primaryAnimationState == null)
				{
					this.pullTimeFrom = SmartBombAnimatedPivot.TimeFrom.eRealtime;
				}
			}
			if (this.primaryAnimationState != null && this.primaryAnimationInterface != null)
			{
				this.primaryAnimationInterface.Play(this.primaryAnimationState.name);
			}
		}
		this.done = false;
		// The realtime clock is measured from here, replacing the StartAnimationTime copied from
		// the data.
		this.startAnimationTime = Time.realtimeSinceStartup;
	}

	protected override void OnTargetHit(Target target)
	{
		base.OnTargetHit(target);
	}

	protected override void OnTargetKill(Target target)
	{
		base.OnTargetKill(target);
	}

	/// <summary>
	/// Removes the added component, deactivates the prefab while keeping it for reuse, and resets
	/// every event before base cleanup.
	/// </summary>
	public override void CleanUp()
	{
		if (this.timeAdjustAnimateion != null)
		{
			UnityEngine.Object.Destroy(this.timeAdjustAnimateion);
		}
		this.timeAdjustAnimateion = null;
		if (this.primaryAnimationInterface != null && !this.primaryAnimationInterface.isPlaying)
		{
			this.primaryAnimationInterface.Stop();
		}
		if (this.animatedPrefabObj != null)
		{
			this.animatedPrefabObj.SetActiveRecursively(false);
		}
		int num = this.Events.Length;
		for (int i = 0; i < num; i++)
		{
			this.Events[i].Reset();
		}
		base.CleanUp();
	}

	protected override void OnDone()
	{
		int num = this.Events.Length;
		for (int i = 0; i < num; i++)
		{
			this.Events[i].Reset();
		}
		// Set after the reset so the next Update returns early without re-running events.
		this.done = true;
		base.OnDone();
	}

	/// <summary>
	/// Returns true only when the bomb is done and the base update also returned true.
	/// </summary>
	public override bool Update(float timeDelta)
	{
		bool result = base.Update(timeDelta);
		if (this.done)
		{
			return result;
		}
		float playbackTime = this.GetPlaybackTime();
		// A finished clock hits every target with no effect and ends the bomb.
		if (playbackTime == -1f)
		{
			this.KillAllTargets(null);
			this.OnDone();
			return this.done && result;
		}
		if (this.done)
		{
			return result;
		}
		int num = this.Events.Length;
		// Events are checked in array order and several can fire in one update; events after a
		// game-end event still run in the same pass.
		for (int i = 0; i < num; i++)
		{
			SmartBombAnimatedPivot.SmartBombAnimatedEvent smartBombAnimatedEvent = this.Events[i];
			if (smartBombAnimatedEvent.ShouldPlayEvent(playbackTime))
			{
				smartBombAnimatedEvent.RunEvent(this.animatedPrefabObj);
				if (smartBombAnimatedEvent.ShouldKillTargets())
				{
					this.KillAllTargets(smartBombAnimatedEvent);
				}
				else if (smartBombAnimatedEvent.ShouldEventsEnd())
				{
					this.OnDone();
				}
			}
		}
		return this.done && result;
	}

	/// <summary>
	/// ev is null when the clock ran out, so no effect spawns. Otherwise each target gets the named
	/// effect at its position, and OnTargetHit is called for every target.
	/// </summary>
	private void KillAllTargets(SmartBombAnimatedPivot.SmartBombAnimatedEvent ev)
	{
		ParticleEffectID pfxID = null;
		if (ev != null && !string.IsNullOrEmpty(ev.playDataName1))
		{
			pfxID = new ParticleEffectID(ev.playDataName1);
		}
		int num = this.bombTargets.count();
		for (int i = 0; i < num; i++)
		{
			Target target = (Target)this.bombTargets.objectAtIndex(i);
			if (pfxID != null)
			{
				ParticleEffectFactoryInterface.Instance.InstantiatePfx(pfxID, target.transform.position);
			}
			this.OnTargetHit((Target)this.bombTargets.objectAtIndex(i));
		}
	}
}
