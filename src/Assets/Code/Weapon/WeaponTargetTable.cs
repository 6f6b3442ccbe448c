/*
 * Maps each pair of target and weapon to a cut reaction and runs that reaction in two phases. A
 * lazily created singleton builds a two-level MArray on first use: one row per entry of
 * cUniqueTargetNames, and in each row one CutReaction per entry of cUniqueWeaponNames.
 * ExecutePreCut can turn a hit into a block with a parry. ExecuteEndCut applies the cut, posts
 * state-machine events, can call Game.Instance.RemoveHealth and runs death handling. Both phases
 * find their reaction through GetCutReaction, which caches the row and column indices on the
 * Target and the Weapon. Particles and sounds go out through WeaponTargetPFX objects, whose
 * placement delegates are the FirePFX_ methods at the end.
 */
using UnityEngine;
using MTools;
using System.Collections.Generic;
public class WeaponTargetTable
{
//---------------------------
//---------------------------
// MEMBERS
//---------------------------
//---------------------------
	private MArray Table;

	/// <summary>
	/// Filled from the static arrays in the constructor; a name's position is its table index, and
	/// index 0 ("default") is the fallback for any name not listed.
	/// </summary>
	private List<string>		uniqueTargetNames	= new List<string>();
	private List<string>		uniqueWeaponNames	= new List<string>();
	
	/// <summary>
	/// Row order of Table: the constructor adds exactly seven rows, one per entry, in this order.
	/// </summary>
	private static string[]		cUniqueTargetNames	=
	{
		"default", "secondary_ammo", "fill_gauge_pickup", "slow_motion_pickup", "health_pickup", "hazmat_zombie", "barrel"
	};

	/// <summary>
	/// Column order of every row; the twelve entries match the twelve reactions in the default row
	/// and the width ReactionToWeaponData gives the other rows.
	/// </summary>
	private static string[]		cUniqueWeaponNames	=
	{
		"default", "Katana", "Chainsaw", "MachineGun", "ButcherKnife", "Machete", "Axe", "Claymore", "SledgeHammer", "Bat", "Shotgun", "Flamethrower"
	};

	/// <summary>
	/// Decides, before a cut lands, whether the target blocks it, and fires the matching effect;
	/// with doBlocks false a hit is never blocked.
	/// </summary>
	private class PreCut
	{
		private bool					doBlocks;
		private WeaponTargetPFX			blockPFX;
		private WeaponTargetPFX			willCutPFX;
		
		public PreCut(bool inDoBlocks, WeaponTargetPFX inBlockPFX, WeaponTargetPFX inWillCutPFX)
		{
			doBlocks		= inDoBlocks;
			blockPFX		= inBlockPFX;
			willCutPFX		= inWillCutPFX;
		}
		
		public PreCutReturnType Execute(Target target, Weapon weapon)
		{
			if (target == null || weapon == null)
			{
				return PreCutReturnType.eError;
			}
			
			PreCutReturnType	returnType	= PreCutReturnType.eCut;
			
			// The weapon's slash velocity is both what the target tests its block against and what
			// the parry receives.
			if (doBlocks && target.TestCutBlocks(weapon.SaberInputSlashVelocity))
			{
				returnType	= PreCutReturnType.eBlock;
			}
			
			WeaponTargetPFX		pfx			= null;
			
			
			switch (returnType)
			{
		    	case PreCutReturnType.eBlock:
					pfx	= blockPFX;
					weapon.Parried(weapon.SaberInputSlashVelocity);
		    		break;
		    	case PreCutReturnType.eCut:
					pfx	= willCutPFX;
		    		break;
			}
			
			// Either effect may be null; standardPreCut passes no will-cut effect, so an unblocked
			// hit fires nothing there.
			if (null != pfx)
			{
				pfx.Fire(target, weapon);
			}
			
			return returnType;
		}		
	}
	
	/// <summary>
	/// Applies a landed cut: damages the target, reports the result and, on a kill, runs the
	/// configured death handling. cutThroughBlockModel chooses which argument slot the target's
	/// block transforms go to when pieces are cut.
	/// </summary>
	private class EndCut
	{
		private Target.DeathType		deathType;
		private WeaponTargetPFX			cutPFX;
		private WeaponTargetPFX			killPFX;
		private bool					cutThroughBlockModel;				
		
		public EndCut(Target.DeathType inDeathType, WeaponTargetPFX inCutPFX, WeaponTargetPFX inKillPFX, bool inCutThroughBlockModel)
		{
			deathType			= inDeathType;
			cutPFX				= inCutPFX;
			killPFX				= inKillPFX;
			cutThroughBlockModel= inCutThroughBlockModel;
		}
		
		public EndCutReturnType Execute(Target target, Weapon weapon)
		{
			if (target == null || weapon == null)
			{
				return EndCutReturnType.eError;
			}
			
			// Velocity is read before HandleCut, so the same value drives the hit and any piece
			// cutting below.
			Vector3				velocity			= target.targetModel.GetCutVelocity();
			bool				wasDead				= target.IsDead();
			EndCutReturnType	returnType			= EndCutReturnType.eCut;
			
			target.HandleCut(velocity, false);			
			
			// A kill is reported only when the target goes from alive to dead during this call;
			// cutting a target that was already dead counts as eCut.
			if (wasDead != target.IsDead())
			{
				returnType	= EndCutReturnType.eKill;
			}

			StateMachine	stateMachine	= StateMachine.MainInstance();

			// post an event letting the game mode now this boss has been hit
			if (target.isBoss && !target.IsFriendly())
			{
				SMEvent	endgameEvent	= stateMachine.CreateEvent("boss_hit", target);
				stateMachine.PostEvent(endgameEvent);				
			}
			
			// Body parts are left null, so listeners of the "cut" event get only the target and
			// whether this call killed it.
			CutEventData	cutInfo				= new CutEventData();
			cutInfo.target						= target;
			cutInfo.bodyPart1					= null;
			cutInfo.bodyPart2					= null;
			cutInfo.isKill						= (returnType == EndCutReturnType.eKill);
			
			SMEvent			eventData			= stateMachine.CreateEvent("cut", cutInfo);
			stateMachine.PostEvent(eventData);
			
			// Health is removed only when all of these hold: the target is not neutral, a game
			// mode exists, the target's isDark equals the mode's, this call killed the target, and
			// the current weapon is not the secondary weapon. The amount removed is the target's
			// AttackPoints.
			if (!target.IsNeutral && Game.Instance.gameMode != null && target.isDark == Game.Instance.gameMode.isDark && cutInfo.isKill && Armory.Instance.GetSecondaryWeapon() != Armory.Instance.GetCurrentWeapon())
			{
				Game.Instance.RemoveHealth(target.AttackPoints);
			}
			
			WeaponTargetPFX		pfx					= null;
			
			switch (returnType)
			{
			    case EndCutReturnType.eCut:
					// cut pfx
					pfx			= cutPFX;
					
					// A target that was dead before this cut and whose death type is eCut gets its
					// remaining pieces cut again; a living target that survives gets only the
					// effect.
					if (wasDead && deathType == Target.DeathType.eCut)
					{
						target.targetModel.CutCurrentPiecesToCut(velocity, false, cutThroughBlockModel ? null : target.GetBlockTransforms(), null);
					}
			        break;
					
			    case EndCutReturnType.eKill:
					// kill pfx and death type
					pfx			= killPFX;
					
					// The glow image, if there is one, is switched off once the target dies.
					if (target.glowImg != null)
						target.glowImg.gameObject.SetActiveRecursively(false);
			
					// this is a bit of a hack, but it works...
					if (target.IsFriendly() && !Game.Instance.gameMode.bossManager.IsInBossMode && !Game.Instance.cutManager.forceGauge.IsInSlowMo)
					{
						// FriendCutEffectDone is the callback that ends this slow time again; it
						// is only started for friendly kills outside boss mode while the force
						// gauge is not in slow motion.
						Game.Instance.BeginSlowTime(-1.0f, 0.0f, FriendCutEffectDone);
					}
					
					// if dontManageKillCut is set, then we want to display a 
					// different target model's cut
					if (target.targetModel.dontManageKillCut)
					{
						// Leaving the switch here skips all death-type handling, but the kill
						// effect below still fires.
						break;
					}
					
					switch (deathType)
					{
					    case Target.DeathType.eCut:
			                // With cutThroughBlockModel false the block transforms go in the third
			                // argument, otherwise in the fourth; the other slot gets null.
			                target.targetModel.CutCurrentPiecesToCut(velocity, false, cutThroughBlockModel ? null : target.GetBlockTransforms(), cutThroughBlockModel ? target.GetBlockTransforms() : null);
							break;
					    case Target.DeathType.eDissapear:
							target.targetModel.SetRenderersEnabled(false);
							break;
					    case Target.DeathType.eExplode:
							// Explodes the model around the target's world position with impulse
							// force.
							target.targetModel.ExplodeModel(1.5f, 2.0f, target.Transform_Ref.position, 0.0f, 0.5f, ForceMode.Impulse);
							break;
					    case Target.DeathType.eBurn:
							target.targetModel.IgniteModel();
							break;
					}
					
			        break;
			}

			if (null != pfx)
			{
				pfx.Fire(target, weapon);
			}
			
			return returnType;
		}
		
		/// <summary>
		/// Handed to BeginSlowTime above and ends that slow time.
		/// </summary>
		private void FriendCutEffectDone()
		{
			Game.Instance.EndSlowTime(-1.0f, null);
		}
	}
	
	// this represents the entire reaction between a weapon and a class of targets
	// This includes pre-cut actions like blocks and stuff
	// it also includes end cut actions like spawing blood and killing targets or
	// turning them into body parts etc.
	private class CutReaction
	{
		/// <summary>
		/// If either part is null, that phase returns eError instead of running.
		/// </summary>
		private PreCut			preCut;
		private EndCut			endCut;
		
		public CutReaction(PreCut inPreCut, EndCut inEndCut)
		{
			preCut		= inPreCut;
			endCut		= inEndCut;
		}
		
		public PreCutReturnType ExecutePreCut(Target target, Weapon weapon)
		{
			if (preCut == null)
			{
				return PreCutReturnType.eError;
			}
			
			return preCut.Execute(target, weapon);
		}
		
		public EndCutReturnType ExecuteEndCut(Target target, Weapon weapon)
		{
			if (endCut == null)
			{
				return EndCutReturnType.eError;
			}
			
			return endCut.Execute(target, weapon);
		}
	}
	
	/// <summary>
	/// Pairs a particle effect ID and an optional sound with a delegate that places the spawned
	/// effect.
	/// </summary>
	private class WeaponTargetPFX
	{
		public delegate void	FirePFXDelegate(ParticleEffectID pfxID, Target target, Weapon weapon);
		
		private ParticleEffectID	ID;
		private string				soundName;
		private FirePFXDelegate		firePFXDelegate;
		
		public WeaponTargetPFX(string pfxName, string inSoundName, FirePFXDelegate inFirePFXDelegate)
		{
			// The ID is built once, when the table is constructed, and reused on every hit.
			ID					= new ParticleEffectID(pfxName);
			soundName			= inSoundName;
			firePFXDelegate		= inFirePFXDelegate;
		}

		public void Fire(Target target, Weapon weapon)
		{
			// The delegate places the particles; a null or empty sound name skips only the sound,
			// as with the blood effects built with null.
			if (firePFXDelegate != null)
			{
				firePFXDelegate(ID, target, weapon);
			}
			
			if (!string.IsNullOrEmpty(soundName))
			{
				AudioManager.Play(soundName);
			}
		}
	}
	
//---------------------------
//---------------------------
// Singleton Stuff
//---------------------------
//---------------------------
	private static WeaponTargetTable instance	= null;
    /// <summary>
    /// Used with lock so that concurrent first accesses still create only one table.
    /// </summary>
    private static readonly object padlock		= new object();
	
    public static WeaponTargetTable Instance
    {
        get
        {
			lock(padlock)
	        {
	            if (instance == null)
	            {
	                instance	= new WeaponTargetTable();
	            }
	            return instance;
	        }			
		}
	}
	
//---------------------------
//---------------------------
// FUNCTIONS
//---------------------------
//---------------------------
	private WeaponTargetTable()
	{
		// init our table
		Table = new MTools.MArray();

		// Reused to hold each non-default row as ReactionToWeaponData builds it.
		MArray		uniqueWeaponData	= null;
		
		for (int iii=0;iii<cUniqueTargetNames.Length;++iii)
		{
			uniqueTargetNames.Add(cUniqueTargetNames[iii]);
		}
		for (int iii=0;iii<cUniqueWeaponNames.Length;++iii)
		{
			uniqueWeaponNames.Add(cUniqueWeaponNames[iii]);
		}
		
		// Capacity of the default row, which gets one reaction per weapon name.
		int		uniqueWeaponCount	= uniqueWeaponNames.Count;
		
		
		// create all the different number of PFX combinations
		// /////////////////////////////////////////////////////
		
		// pre cut pfx
    	WeaponTargetPFX	shieldDeflectPFX				= new WeaponTargetPFX("deflect", "shield_deflect", FirePFX_TargetXY_PFX_Z_NoRot);


		// end cut pfx
    	WeaponTargetPFX	dropsBleedPFX					= new WeaponTargetPFX("blood_drops", null, FirePFX_TargetXY_PFX_Z_CutVelRot);
    	WeaponTargetPFX	spurtBleedPFX					= new WeaponTargetPFX("blood_PFX", null, FirePFX_TargetXY_PFX_Z_CutVelRot);
    	WeaponTargetPFX	explosionToxicPFX				= new WeaponTargetPFX("Explosion_toxic", "zmolotov_explode", FirePFX_TargetXYZ_NoRot);
    	
    	WeaponTargetPFX	dropsBleedSawPFX				= new WeaponTargetPFX("blood_drops", "zsaw_hit", FirePFX_TargetXY_PFX_Z_CutVelRot);
    	WeaponTargetPFX	spurtBleedSawPFX				= new WeaponTargetPFX("blood_PFX", "zsaw_hit", FirePFX_TargetXY_PFX_Z_CutVelRot);
    	WeaponTargetPFX	dropsBleedKatanaPFX				= new WeaponTargetPFX("blood_drops", "zkat_hit", FirePFX_TargetXY_PFX_Z_CutVelRot);
    	WeaponTargetPFX	spurtBleedKatanaPFX				= new WeaponTargetPFX("blood_PFX", "zkat_hit", FirePFX_TargetXY_PFX_Z_CutVelRot);
    	WeaponTargetPFX	dropsBleedMGPFX					= new WeaponTargetPFX("blood_drops", "zmg_hit", FirePFX_TargetXY_PFX_Z_CutVelRot);
    	WeaponTargetPFX	spurtBleedMGPFX					= new WeaponTargetPFX("blood_PFX", "zmg_hit", FirePFX_TargetXY_PFX_Z_CutVelRot);
    	WeaponTargetPFX	dropsBleedButcherKnifePFX		= new WeaponTargetPFX("blood_drops", "zbutcher_hit", FirePFX_TargetXY_PFX_Z_CutVelRot);
    	WeaponTargetPFX	spurtBleedButcherKnifePFX		= new WeaponTargetPFX("blood_PFX", "zbutcher_hit", FirePFX_TargetXY_PFX_Z_CutVelRot);
    	WeaponTargetPFX	dropsBleedMachetePFX			= new WeaponTargetPFX("blood_drops", "zmachete_hit", FirePFX_TargetXY_PFX_Z_CutVelRot);
    	WeaponTargetPFX	spurtBleedMachetePFX			= new WeaponTargetPFX("blood_PFX", "zmachete_hit", FirePFX_TargetXY_PFX_Z_CutVelRot);
    	WeaponTargetPFX	dropsBleedAxePFX				= new WeaponTargetPFX("blood_drops", "zaxe_hit", FirePFX_TargetXY_PFX_Z_CutVelRot);
    	WeaponTargetPFX	spurtBleedAxePFX				= new WeaponTargetPFX("blood_PFX", "zaxe_hit", FirePFX_TargetXY_PFX_Z_CutVelRot);
    	WeaponTargetPFX	dropsBleedClaymorePFX			= new WeaponTargetPFX("blood_drops", "zcm_hit", FirePFX_TargetXY_PFX_Z_CutVelRot);
    	WeaponTargetPFX	spurtBleedClaymorePFX			= new WeaponTargetPFX("blood_PFX", "zcm_hit", FirePFX_TargetXY_PFX_Z_CutVelRot);
    	WeaponTargetPFX	dropsBleedSledgeHammerPFX		= new WeaponTargetPFX("blood_drops", "zsledge_hit", FirePFX_TargetXY_PFX_Z_CutVelRot);
    	WeaponTargetPFX	spurtBleedSledgeHammerPFX		= new WeaponTargetPFX("blood_PFX", "zsledge_hit", FirePFX_TargetXY_PFX_Z_CutVelRot);
    	WeaponTargetPFX	dropsBleedBatPFX				= new WeaponTargetPFX("blood_drops", "zbat_hit", FirePFX_TargetXY_PFX_Z_CutVelRot);
    	WeaponTargetPFX	spurtBleedBatPFX				= new WeaponTargetPFX("blood_PFX", "zbat_hit", FirePFX_TargetXY_PFX_Z_CutVelRot);
    	WeaponTargetPFX	dropsBleedShotGunPFX			= new WeaponTargetPFX("blood_drops", "zsg_hit", FirePFX_TargetXY_PFX_Z_CutVelRot);
		WeaponTargetPFX	explosionPyroZombiePFX			= new WeaponTargetPFX(null, "zmolotov_explode", FirePFX_TargetXY_PFX_Z_CutVelRot);
		
		
		// These strike effects are placed off the target centre along the cut direction by
		// FirePFX_TargetCenter_PFX_CutVelRot.
		WeaponTargetPFX	strikePFX_consumable_cut		= new WeaponTargetPFX("hit_strike", "consumable_cut", FirePFX_TargetCenter_PFX_CutVelRot);
		WeaponTargetPFX	strikePFX_cut_damage			= new WeaponTargetPFX("hit_strike", "cut_damage", FirePFX_TargetCenter_PFX_CutVelRot);
		
		WeaponTargetPFX	hazmatPuffPFX					= new WeaponTargetPFX("hazmat_pop 2", "bloody_pop", FirePFX_TargetXY_PFX_Z_CutVelRot);
		
		// PRECUTS
		// /////////////////////////////////////////////////////
		PreCut		standardPreCut				= new PreCut(true,	shieldDeflectPFX,		null);
		// Never blocks and fires no effect, so with a non-null target and weapon it always returns
		// eCut.
		PreCut		nonblockablePreCut			= new PreCut(false,	null,					null);
		
		// END CUTS
		// /////////////////////////////////////////////////////
		EndCut		standardCut					= new EndCut(Target.DeathType.eCut, dropsBleedPFX, spurtBleedPFX, false);
		// The target dies by disappearing; the drops effect fires on a non-fatal cut and the
		// strike effect on a kill.
		EndCut		barrelExplosion				= new EndCut(Target.DeathType.eDissapear, dropsBleedPFX, strikePFX_consumable_cut, false);
		
		EndCut		healthPack					= new EndCut(Target.DeathType.eDissapear, strikePFX_cut_damage, hazmatPuffPFX, false);	// cut, strike on cut, blood pop on kill
		EndCut		endCut						= new EndCut(Target.DeathType.eDissapear, strikePFX_cut_damage, explosionToxicPFX, false);	// cut, strike on cut, barrel explode on kill
		
		EndCut		arrowEndCut					= new EndCut(Target.DeathType.eCut, dropsBleedSawPFX, spurtBleedSawPFX, true);
		EndCut		machineGunEndCut			= new EndCut(Target.DeathType.eCut, dropsBleedKatanaPFX, spurtBleedKatanaPFX, false);
		EndCut		shotGunEndCut				= new EndCut(Target.DeathType.eCut, dropsBleedMGPFX, spurtBleedMGPFX, true);
		EndCut		butcherKnifeEndCut			= new EndCut(Target.DeathType.eCut, dropsBleedButcherKnifePFX, spurtBleedButcherKnifePFX, false);
		EndCut		machetteEndCut				= new EndCut(Target.DeathType.eCut, dropsBleedMachetePFX, spurtBleedMachetePFX, false);
		EndCut		axeEndCut					= new EndCut(Target.DeathType.eCut, dropsBleedAxePFX, spurtBleedAxePFX, false);
		EndCut		claymoreEndCut				= new EndCut(Target.DeathType.eCut, dropsBleedClaymorePFX, spurtBleedClaymorePFX, false);
		EndCut		sledgeHammerEndCut			= new EndCut(Target.DeathType.eCut, dropsBleedSledgeHammerPFX, spurtBleedSledgeHammerPFX, false);
		EndCut		batEndCut					= new EndCut(Target.DeathType.eCut, dropsBleedBatPFX, spurtBleedBatPFX, false);
		// Death by explosion; one effect object serves both cut and kill, so both fire the same
		// particles and sound.
		EndCut		flameDudeEndCut				= new EndCut(Target.DeathType.eExplode, dropsBleedShotGunPFX, dropsBleedShotGunPFX, true);
		// Death by burning; here too one effect object serves both cut and kill.
		EndCut		pyroZombieEndCut			= new EndCut(Target.DeathType.eBurn, explosionPyroZombiePFX, explosionPyroZombiePFX, true);
		
		// REACTIONS
		// /////////////////////////////////////////////////////
		
		// zombies & head dudes		(tough sound, standard cut)
		CutReaction	defaultTargetWithSaberReaction			= new CutReaction(standardPreCut, standardCut);
		
		// zombies & head dudes		(katana cut)
		CutReaction	defaultTargetWithKatanaReaction			= new CutReaction(standardPreCut, machineGunEndCut);
		
		// zombies & head dudes		(cannot be blocked, cuts through block model)
		CutReaction	defaultTargetWithChainsawReaction		= new CutReaction(nonblockablePreCut, arrowEndCut);
		
		// zombies & head dudes		(cannot be blocked, cuts through block model)
		CutReaction	defaultTargetWithMachineGunReaction		= new CutReaction(nonblockablePreCut, shotGunEndCut);

		// zombies & head dudes		(tough sound, standard cut)
		CutReaction	defaultTargetWithButcherKnifeReaction	= new CutReaction(standardPreCut, butcherKnifeEndCut);
		
		// zombies & head dudes		(tough sound, standard cut)
		CutReaction	defaultTargetWithMacheteReaction		= new CutReaction(standardPreCut, machetteEndCut);
		
		// zombies & head dudes		(tough sound, standard cut)
		CutReaction	defaultTargetWithAxeReaction			= new CutReaction(standardPreCut, axeEndCut);
		
		// zombies & head dudes		(tough sound, standard cut)
		CutReaction	defaultTargetWithClaymoreReaction		= new CutReaction(standardPreCut, claymoreEndCut);
		
		// zombies & head dudes		(tough sound, standard cut)
		CutReaction	defaultTargetWithSledgeHammerReaction	= new CutReaction(standardPreCut, sledgeHammerEndCut);
		
		// zombies & head dudes		(tough sound, standard cut)
		CutReaction	defaultTargetWithBatReaction			= new CutReaction(standardPreCut, batEndCut);
		
		// flamedude				(cannot be blocked, standard explode)
		CutReaction	explosionFlameDudeReaction				= new CutReaction(nonblockablePreCut, flameDudeEndCut);

		// pyrozombie				(cannot be blocked, standard burn)
		CutReaction	explodePyroZombieReaction				= new CutReaction(nonblockablePreCut, pyroZombieEndCut);
				
		
		// fill the MTools Array with our CutReactions
		
			MArray		defaultItemWeaponData	= new MArray(uniqueWeaponCount);
			
			// Order here is the column order: index i must hold the reaction for
			// cUniqueWeaponNames[i], so index 0 ("default") gets the saber reaction and index 1
			// ("Katana") the one built from machineGunEndCut.
			defaultItemWeaponData.addObject(defaultTargetWithSaberReaction);
			defaultItemWeaponData.addObject(defaultTargetWithKatanaReaction);
			defaultItemWeaponData.addObject(defaultTargetWithChainsawReaction);
			defaultItemWeaponData.addObject(defaultTargetWithMachineGunReaction);
			defaultItemWeaponData.addObject(defaultTargetWithButcherKnifeReaction);
			defaultItemWeaponData.addObject(defaultTargetWithMacheteReaction);
			defaultItemWeaponData.addObject(defaultTargetWithAxeReaction);
			defaultItemWeaponData.addObject(defaultTargetWithClaymoreReaction);
			defaultItemWeaponData.addObject(defaultTargetWithSledgeHammerReaction);
			defaultItemWeaponData.addObject(defaultTargetWithBatReaction);
			
			// These land at indices 10 and 11, so they serve "Shotgun" and "Flamethrower"
			// respectively.
			defaultItemWeaponData.addObject(explosionFlameDudeReaction);
			defaultItemWeaponData.addObject(explodePyroZombieReaction);
			
			// Row 0, used for the "default" target and for every target ID that is not listed.
			Table.addObject(defaultItemWeaponData);
			
			// Rows 1 to 4 are separate arrays, but all hold reactions built from the same PreCut
			// and EndCut objects.
			uniqueWeaponData						= ReactionToWeaponData(standardPreCut, barrelExplosion);
			Table.addObject(uniqueWeaponData);			// secondary ammo
			
			uniqueWeaponData						= ReactionToWeaponData(standardPreCut, barrelExplosion);
			Table.addObject(uniqueWeaponData);			// fill gauge pickup
			
			uniqueWeaponData						= ReactionToWeaponData(standardPreCut, barrelExplosion);
			Table.addObject(uniqueWeaponData);			// slow motion pickup
			
			uniqueWeaponData						= ReactionToWeaponData(standardPreCut, barrelExplosion);
			Table.addObject(uniqueWeaponData);			// health pickup
			
			// Row 5: cuts are never blocked, and a kill fires hazmatPuffPFX.
			uniqueWeaponData						= ReactionToWeaponData(nonblockablePreCut, healthPack);
			Table.addObject(uniqueWeaponData);			// hazmat zombies
			
			// Row 6, matching the last target name.
			uniqueWeaponData						= ReactionToWeaponData(standardPreCut, endCut);
			Table.addObject(uniqueWeaponData);			// barrels
	}
	
	/// <summary>
	/// Builds a row whose every weapon column holds one shared CutReaction, so all weapons react
	/// the same way to that target; the row width equals the weapon name count, so any column index
	/// from GetCutReaction is in range.
	/// </summary>
	private MArray ReactionToWeaponData(PreCut preCut, EndCut endCut)
	{
		MArray			array			= new MArray(uniqueWeaponNames.Count);
		CutReaction 	reaction		= new CutReaction(preCut, endCut);
		
		for (int iii=0;iii<uniqueWeaponNames.Count;++iii)
		{
			array.addObject(reaction);
		}
		
		return array;
	}
	
	public enum PreCutReturnType
	{
	    eCut = 0,
	    eBlock,
		
		eError,
	}
	
	/// <summary>
	/// Looks up the reaction and runs its block check; eBlock means the weapon was parried, and
	/// eCut means nothing stopped the hit.
	/// </summary>
	public PreCutReturnType	ExecutePreCut(Target target, Weapon weapon)
	{
		CutReaction		reaction	= GetCutReaction(target, weapon);
		
		if (null == reaction)
		{
			return PreCutReturnType.eError;
		}
		
		return reaction.ExecutePreCut(target, weapon);
	}
	
	
	
	public enum EndCutReturnType
	{
	    eCut			= 0,
	    eKill,
	    
	    eError,
	}
	
	/// <summary>
	/// Runs the landed-cut phase for the same lookup; eKill comes back only when this call took the
	/// target from alive to dead.
	/// </summary>
	public EndCutReturnType ExecuteEndCut(Target target, Weapon weapon)
	{
		CutReaction		reaction	= GetCutReaction(target, weapon);
		
		if (null == reaction)
		{
			return EndCutReturnType.eError;
		}
		
		return reaction.ExecuteEndCut(target, weapon);
	}
	
	/// <summary>
	/// Resolves the row and column by name and caches each index on the object, with -1 meaning not
	/// yet cached. A name that is not found maps to 0, and that 0 is cached as well. For example,
	/// target ID "barrel" with weapon name "Axe" gives Table[6][6], and an unlisted weapon name on
	/// the same target gives Table[6][0].
	/// </summary>
	private CutReaction GetCutReaction(Target target, Weapon weapon)
	{
		// first we get and cache the target type
		int			targetType			= target.WeaponTargetTableIndex;
		
		if (-1 == targetType)
		{
			int		count	= uniqueTargetNames.Count;
			
			for (int iii=0;iii<count;++iii)
			{
				// Exact, case-sensitive string comparison; the first match wins.
				if (uniqueTargetNames[iii] == target.ID)
				{
					targetType	= iii;
					target.WeaponTargetTableIndex	= iii;
					break;
				}
			}
			
			if (-1 == targetType)
			{
				targetType							= 0;
				target.WeaponTargetTableIndex		= 0;
			}
		}

		// then we get and cache the weapon type
		int			weaponType			= weapon.WeaponTargetTableIndex;
		
		// Once cached, the index is reused on later calls without checking the name again.
		if (-1 == weaponType)
		{
			int		count	= uniqueWeaponNames.Count;
			
			for (int iii=0;iii<count;++iii)
			{
				if (uniqueWeaponNames[iii] == weapon.name)
				{
					weaponType	= iii;
					weapon.WeaponTargetTableIndex	= iii;
					break;
				}
			}
			
			if (-1 == weaponType)
			{
				weaponType							= 0;
				weapon.WeaponTargetTableIndex		= 0;
			}
		}

		// then we lookup the cached location		
		MArray			reactionsForTarget	= (MArray)Table.objectAtIndex(targetType);
		CutReaction		func				= (CutReaction)reactionsForTarget.objectAtIndex(weaponType);
		
	
		return func;
	}
	
	
	// FIRING
	// /////////////////////////////////////////////////////

	
	private void FirePFX_TargetXY_PFX_Z_NoRot(ParticleEffectID pfxID, Target target, Weapon weapon)
	{
		// The effect is placed at the target's x and y but keeps the z it was spawned with.
		GameObject			pfx		= ParticleEffectFactoryInterface.Instance.InstantiatePfx(pfxID);

		if (pfx)
		{
			pfx.transform.position	= new Vector3(target.Transform_Ref.position.x, target.Transform_Ref.position.y, pfx.transform.position.z);
			
			if (ParticleEffectFactoryInterface.ShouldDestroyParticles())
			{
				GameObject.Destroy(pfx.gameObject, 1.0f);
			}
		}
	}
	
	private void FirePFX_TargetXYZ_NoRot(ParticleEffectID pfxID, Target target, Weapon weapon)
	{
		GameObject			pfx		= ParticleEffectFactoryInterface.Instance.InstantiatePfx(pfxID);
		
		if (pfx)
		{
			// Uses the full target position, z included.
			pfx.transform.position	= target.Transform_Ref.position;
			
			if (ParticleEffectFactoryInterface.ShouldDestroyParticles())
			{
				GameObject.Destroy(pfx.gameObject, 1.0f);
			}
		}
	}
	
	/// <summary>
	/// Places the effect at the target and turns it to follow the cut direction in the XY plane.
	/// </summary>
	private void FirePFX_TargetXY_PFX_Z_CutVelRot(ParticleEffectID pfxID, Target target, Weapon weapon)
	{
		GameObject			pfx		= ParticleEffectFactoryInterface.Instance.InstantiatePfx(pfxID);
		
		if (pfx)
		{
			Transform		pfxTransform	= pfx.transform;
			float			saveZ			= pfxTransform.position.z;
			
			pfxTransform.position			= target.Transform_Ref.position;
			
			Vector3			cutVelocity		= target.targetModel.GetCutVelocity();
			
			// Vector3.Angle gives 0 to 180 degrees between the cut direction (z dropped) and +x,
			// and the sign is restored from y below; for example, velocity (0,-5,0) gives 90,
			// which becomes -90.
			float 			angle	 		= Vector3.Angle(new Vector3(cutVelocity.x, cutVelocity.y, 0.0f), Vector3.right);
			
			if (target.targetModel.GetCutVelocity().y < 0)
			{
				angle		                = -angle;
			}
			
			// The rotation is about the effect's own local right axis, through its own position.
			pfxTransform.RotateAround(pfxTransform.position, pfxTransform.right, angle);
			// The target's z was only used for a moment; the z the effect was spawned with is put
			// back.
			pfxTransform.position			= new Vector3(pfxTransform.position.x, pfxTransform.position.y, saveZ);
			
			if (ParticleEffectFactoryInterface.ShouldDestroyParticles())
			{
				GameObject.Destroy(pfx.gameObject, 1.0f);
			}
		}
	}
	
	/// <summary>
	/// Like the cut-velocity placement, but shifts the effect from the target by its spawned x and
	/// y, each scaled by the matching axis of the normalized cut direction.
	/// </summary>
	private void FirePFX_TargetCenter_PFX_CutVelRot(ParticleEffectID pfxID, Target target, Weapon weapon)
	{
		GameObject			pfx		= ParticleEffectFactoryInterface.Instance.InstantiatePfx(pfxID);
		
		if (pfx)
		{
			Transform		pfxTransform	= pfx.transform;
			float			saveZ			= pfxTransform.position.z;
			
			Vector3			targetPos		= new Vector3(target.Transform_Ref.position.x, target.Transform_Ref.position.y, 0.0f);
			
			Vector3			cutVelocity		= target.targetModel.GetCutVelocity();
			Vector3			cVelNormalized	= cutVelocity.normalized;
			
			// For example, an effect spawned at (0.5, 0.5) with cut velocity (3, 4), normalized to
			// (0.6, 0.8), lands 0.3 and 0.4 from the target; a zero velocity normalizes to zero,
			// so there is no shift.
			targetPos.x = (pfxTransform.position.x * cVelNormalized.x) + targetPos.x;
			targetPos.y = (pfxTransform.position.y * cVelNormalized.y) + targetPos.y;
	
			pfxTransform.position			= targetPos;
					
			float 			angle	 		= Vector3.Angle(new Vector3(cutVelocity.x, cutVelocity.y, 0.0f), Vector3.right);
			
			if (target.targetModel.GetCutVelocity().y < 0)
			{
				angle		                = -angle;
			}
			
			pfxTransform.RotateAround(pfxTransform.position, pfxTransform.right, angle);
			pfxTransform.position			= new Vector3(pfxTransform.position.x, pfxTransform.position.y, saveZ);
			
			if (ParticleEffectFactoryInterface.ShouldDestroyParticles())
			{
				GameObject.Destroy(pfx.gameObject, 1.0f);
			}
		}
	}
}
