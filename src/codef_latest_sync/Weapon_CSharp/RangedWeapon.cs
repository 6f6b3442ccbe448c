/*
 * Adds muzzle-flash particle effects to a weapon. One flash loops while the weapon is at work, and
 * a one-shot flash is replayed on each attack recoil. Init builds both effects once the base
 * weapon has initialised, and UpdatePosition keeps them at the barrel tip. SetState and Enable
 * switch the looping flash on or off. Its on/off state is copied into weaponBGEffectEnabled, which
 * UpdateDecals reads to spawn missed-shot decals on a timer; each recoil also spawns one decal.
 * OnDestroy hands both effects back to the particle factory.
 */
using System;
using UnityEngine;

public class RangedWeapon : Weapon
{
	private GameObject loopingMuzzleFlashEffect;
	private ParticleInstance loopingMuzzleEmitter;
	private GameObject attackMuzzleFlashEffect;
	private ParticleInstance attackMuzzleFlashEmitter;
	/// <summary>
	/// Z coordinate that every missed decal is moved to after placement, so decals draw at this
	/// depth wherever the collision object sits.
	/// </summary>
	public float decalDrawDepth = 20f;
	/// <summary>
	/// realtimeSinceStartup at the last timed decal spawned by UpdateDecals.
	/// </summary>
	public float muzzleMissedDecalLastTime;
	public ParticleEffectID loopingMuzzleFlashPFXID = new ParticleEffectID("MuzzleFlash");
	public ParticleEffectID attackMuzzleFlashPFXID = new ParticleEffectID(null);
	/// <summary>
	/// Seconds between timed decals while the looping flash is on; -1 turns timed decals off. With
	/// 0.2 there are at most about five decals per second.
	/// </summary>
	public float muzzleMissedDecalTime = 0.2f;
	public ParticleEffectID muzzleFlashDecalPFXID = new ParticleEffectID("MGImpactMissedFlash");

	/// <summary>
	/// Returns false without building effects when base initialisation fails; IsInitialized is set
	/// only after the muzzle flashes exist.
	/// </summary>
	protected override bool Init()
	{
		if (!base.Init())
		{
			return false;
		}
		this.CreateMuzzleFlash();
		this.IsInitialized = true;
		return true;
	}

	private void CreateMuzzleFlash()
	{
		// Without a weapon tip no effect is created, so both emitters stay null and
		// EnableMuzzleFlash and AttackRecoilDidPlay do nothing.
		if (!(this.realWeaponTip != null))
		{
			return;
		}
		if (this.loopingMuzzleFlashPFXID != null)
		{
			this.loopingMuzzleFlashEffect = ParticleEffectFactoryInterface.Instance.InstantiatePfx(this.loopingMuzzleFlashPFXID, null, false);
			if (this.loopingMuzzleFlashEffect)
			{
				// Parented to the weapon so it moves with it; the layer is copied so the same
				// cameras render it.
				this.loopingMuzzleFlashEffect.transform.parent = base.gameObject.transform;
				Weapon.SetLayerRecursively(this.loopingMuzzleFlashEffect, base.gameObject.layer);
				this.loopingMuzzleEmitter = this.loopingMuzzleFlashEffect.GetComponent<ParticleInstance>();
				// Starts switched off; SetState and Enable turn it on later.
				this.EnableMuzzleFlash(false);
			}
		}
		if (this.attackMuzzleFlashPFXID != null)
		{
			this.attackMuzzleFlashEffect = ParticleEffectFactoryInterface.Instance.InstantiatePfx(this.attackMuzzleFlashPFXID, null, false);
			if (this.attackMuzzleFlashEffect)
			{
				Transform transform = this.attackMuzzleFlashEffect.transform;
				transform.parent = base.gameObject.transform;
				if (this.model != null)
				{
					transform.rotation = this.model.transform.rotation;
				}
				// The tip offset is applied in the effect's own rotated space, then lifted 0.2
				// units on Y, as UpdatePosition also does.
				Vector3 vector = transform.TransformPoint(this.modelOffsetToTip);
				transform.position = new Vector3(vector.x, vector.y + 0.2f, vector.z);
				Weapon.SetLayerRecursively(this.attackMuzzleFlashEffect, base.gameObject.layer);
				this.attackMuzzleFlashEmitter = this.attackMuzzleFlashEffect.GetComponent<ParticleInstance>();
			}
		}
	}

	/// <summary>
	/// Effects go back through OnPfxShouldComplete instead of being destroyed here; references are
	/// cleared either way.
	/// </summary>
	private void OnDestroy()
	{
		if (this.loopingMuzzleFlashEffect != null)
		{
			ParticleEffectFactoryInterface.Instance.OnPfxShouldComplete(this.loopingMuzzleFlashEffect);
		}
		this.loopingMuzzleEmitter = null;
		this.loopingMuzzleFlashEffect = null;
		if (this.attackMuzzleFlashEffect != null)
		{
			ParticleEffectFactoryInterface.Instance.OnPfxShouldComplete(this.attackMuzzleFlashEffect);
		}
		this.attackMuzzleFlashEffect = null;
		this.attackMuzzleFlashEmitter = null;
	}

	protected override void UpdatePosition()
	{
		base.UpdatePosition();
		// Nothing is repositioned without a model, because the rotation is copied from it.
		if (!(this.model != null))
		{
			return;
		}
		// Only one effect is placed per update: the looping flash when it exists, otherwise the
		// attack flash. Setting position and then rotation first makes TransformPoint map the tip
		// offset along the weapon's orientation.
		if (this.loopingMuzzleFlashEffect != null)
		{
			Transform transform = this.loopingMuzzleFlashEffect.transform;
			transform.position = this.shankPos;
			transform.rotation = this.model.transform.rotation;
			transform.position = transform.TransformPoint(this.modelOffsetToTip);
			transform.position = new Vector3(transform.position.x, transform.position.y + 0.2f, transform.position.z);
		}
		else if (this.attackMuzzleFlashEffect != null)
		{
			Transform transform2 = this.attackMuzzleFlashEffect.transform;
			transform2.position = this.shankPos;
			transform2.rotation = this.model.transform.rotation;
			transform2.position = transform2.TransformPoint(this.modelOffsetToTip);
			transform2.position = new Vector3(transform2.position.x, transform2.position.y + 0.2f, transform2.position.z);
		}
	}

	protected override void SetState(Weapon.SaberState newState)
	{
		// Previous state is captured before base.SetState overwrites currentState.
		Weapon.SaberState saberState = this.currentState;
		base.SetState(newState);
		Weapon.SaberState saberState2 = newState;
		if (saberState2 != Weapon.SaberState.eAtWork)
		{
			this.EnableMuzzleFlash(false);
		}
		else
		{
			// Returning to work from a parry within kTransitionFramesParried transition frames
			// returns early, leaving the looping flash as the parried state left it.
			if (saberState == Weapon.SaberState.eParried && this.transitionFrameCount < this.kTransitionFramesParried)
			{
				return;
			}
			this.EnableMuzzleFlash(true);
		}
	}

	public override void Enable(bool bEnable)
	{
		base.Enable(bEnable);
		this.EnableMuzzleFlash(bEnable);
	}

	/// <summary>
	/// Stopping a still-playing flash before Play makes a quick second recoil restart it. Each
	/// recoil adds one decal, separate from the UpdateDecals timer.
	/// </summary>
	public override void AttackRecoilDidPlay()
	{
		if (this.attackMuzzleFlashEmitter != null)
		{
			if (this.attackMuzzleFlashEmitter.IsPlaying())
			{
				this.attackMuzzleFlashEmitter.Stop();
			}
			this.attackMuzzleFlashEmitter.Play();
			this.CreateMissedDecal();
		}
	}

	public override void AttackSoundDidPlay()
	{
	}

	/// <summary>
	/// Both emission and the renderer are toggled; weaponBGEffectEnabled changes only when a
	/// looping emitter exists.
	/// </summary>
	private void EnableMuzzleFlash(bool enable)
	{
		if (this.loopingMuzzleEmitter != null)
		{
			if (enable)
			{
				this.loopingMuzzleEmitter.Play();
			}
			else
			{
				this.loopingMuzzleEmitter.Stop();
			}
			if (this.loopingMuzzleEmitter.renderer != null)
			{
				this.loopingMuzzleEmitter.renderer.enabled = enable;
			}
			this.weaponBGEffectEnabled = enable;
		}
	}

	protected override void UpdateDecals()
	{
		// Uses unscaled real time. Example: last decal at 10.0 with interval 0.2 gives the next
		// decal on the first update after 10.2.
		if (this.weaponBGEffectEnabled && Time.realtimeSinceStartup - this.muzzleMissedDecalLastTime > this.muzzleMissedDecalTime && this.muzzleMissedDecalTime != -1f)
		{
			this.CreateMissedDecal();
			this.muzzleMissedDecalLastTime = Time.realtimeSinceStartup;
		}
	}

	/// <summary>
	/// Places a decal at the collision object, rotated about its own right axis by the slash
	/// direction in the XY plane. Vector3.Angle gives 0 to 180 and a negative Y flips the sign, so
	/// velocity (0,-1) gives -90.
	/// </summary>
	public void CreateMissedDecal()
	{
		if (this.muzzleFlashDecalPFXID != null)
		{
			if (!this.muzzleFlashDecalPFXID.IsValid())
			{
				return;
			}
			GameObject gameObject = ParticleEffectFactoryInterface.Instance.InstantiatePfx(this.muzzleFlashDecalPFXID);
			if (gameObject)
			{
				Transform transform = gameObject.transform;
				transform.position = this.collisionGO.transform.position;
				float num = Vector3.Angle(new Vector3(this.SaberInputSlashVelocity.x, this.SaberInputSlashVelocity.y, 0f), Vector3.right);
				if (this.SaberInputSlashVelocity.y < 0f)
				{
					num = -num;
				}
				transform.RotateAround(transform.position, transform.right, num);
				transform.position = new Vector3(transform.position.x, transform.position.y, this.decalDrawDepth);
				// The decal is destroyed after one second only when the factory asks for it;
				// otherwise its lifetime is left to the factory.
				if (ParticleEffectFactoryInterface.ShouldDestroyParticles())
				{
					UnityEngine.Object.Destroy(gameObject.gameObject, 1f);
				}
			}
		}
	}
}
