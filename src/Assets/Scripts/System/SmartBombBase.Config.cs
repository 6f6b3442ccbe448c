/*
 * Holds the tunable settings of a smart bomb and fills them from a versioned binary data file.
 * Load opens the file from the Data/SmartBombs folder, reads a leading version number and hands
 * the reader to DoLoad. DoLoad reads the fields in a fixed order. Each block added in a later
 * format version is read only when the file version reaches that version's constant; otherwise the
 * field is reset to its default. Subclasses override DoLoad, call the base first and then read
 * their own trailing fields, so the read order must match the file layout exactly. The
 * SmartBombBase constructor copies these values into a running bomb.
 */
using System;
using MTools;
using UnityEngine;

/// <summary>
/// This class stores the data for a SmartBombBase instance.
/// </summary>
public class SmartBombEditorDataBase
{
	public string Name = string.Empty;
	public SmartBombBase.SmartBombType SmartBombType;
	public SmartBombBase.DeathType DeathType;
	public SmartBombBase.DeathTiming DeathTiming;
	public string CostumeOnDeath = string.Empty;
	public string SmartBombIconName = string.Empty;
	public float ExplosionForceMin = 1;
	public float ExplosionForceMax = 1;
	public float ExplosionForceUpwardsModifier;
	public string OnInitAudioName = string.Empty;
	public string OnTargetHitAudioName = string.Empty;
	public string PrefabName = string.Empty;
	public float CutStrength = 1.0f;
	public int NumGaugeRewards = 0;
	/// <summary>
	/// DoLoad keeps this array in step with NumGaugeRewards. The entries are copied and sorted by
	/// target count in the SmartBombBase constructor, not here.
	/// </summary>
	public SmartBombBase.GaugeReward[] GaugeRewards = new SmartBombBase.GaugeReward[0];
	public float ScoreBonusMultiplier = 1;
	public float SlowDownTimeScale = 0.01f;
	public float TransTimeScaleTimeLenth = 0.25f;
	public SmartBombBase.TimeScaleEndTiming TimeScaleEndTiming = SmartBombBase.TimeScaleEndTiming.eOnAllHit;
	
	/// <summary>
	/// Loads the data.
	/// </summary>
	/// <returns><c>true</c>, if the data is loaded, <c>false</c> otherwise.</returns>
	/// <param name="LoadFileName">File name to load.</param>
	public bool Load(string LoadFileName)
	{
		MBinaryReader reader = ResourceUtils.GetVersionedFileStream(LoadFileName,"Data/SmartBombs","bytes");
		
		if(reader == null)
		{
			Debug.Log("Smart Bomb Editor Data: file could not be open " + LoadFileName + ".");
			return false;
		}
		
		int Version = reader.ReadInt();
		
		// A file newer than the code is not parsed at all, because its field layout is unknown, so
		// the fields keep whatever values they already had.
		if(Version > GameEditorVersions.CURRENT_VERSION)
		{
			Debug.Log("Smart Bomb Editor Data: file could not be open " + LoadFileName + " because this file version is not supported by the current system.  Do you have latest?");
		}
		else
		{
			// The version is passed on so every override can decide which optional blocks are
			// present in the stream.
			DoLoad(reader, Version);
		}
		
		reader.Close();
		
		return true;
	}
	
	protected virtual void DoLoad(MBinaryReader reader, int Version)
	{
		Name = reader.ReadString();
		SmartBombType = (SmartBombBase.SmartBombType)reader.ReadInt();
		DeathType = (SmartBombBase.DeathType)reader.ReadInt();
		DeathTiming = (SmartBombBase.DeathTiming)reader.ReadInt();
		SmartBombIconName = reader.ReadString();
		
		// Each version gate both reads the field and, for older files, resets it. Reusing an
		// instance for an older file therefore leaves defaults rather than values from the
		// previous file.
		if(Version >= GameEditorVersions.SMART_BOMB_BASE_UPDATE_VERSION_1)
		{
			ExplosionForceMin = reader.ReadSingle();
			ExplosionForceMax = reader.ReadSingle();
			ExplosionForceUpwardsModifier = reader.ReadSingle();
		}
		else
		{
			ExplosionForceMin = ExplosionForceMax = 1f;
			ExplosionForceUpwardsModifier = 0f;
		}
		
		if(Version >= GameEditorVersions.SMART_BOMB_BASE_UPDATE_VERSION_2)
		{
			OnInitAudioName = reader.ReadString();
			OnTargetHitAudioName = reader.ReadString();
		}
		else
		{
			OnInitAudioName = OnTargetHitAudioName = string.Empty;
		}
		
		if(Version >= GameEditorVersions.SMART_BOMB_BASE_UPDATE_VERSION_3)
		{
			CutStrength = reader.ReadSingle();
		}
		else
		{
			CutStrength = 1;
		}
		
		if(Version >= GameEditorVersions.SMART_BOMB_BASE_UPDATE_VERSION_4)
		{
			// The count prefixes the list, and each entry is a target count (int) followed by a
			// charge (float). For example, count 2 followed by 3, 0.2, 6, 0.5 gives two rewards.
			NumGaugeRewards = reader.ReadInt();
			GaugeRewards = new SmartBombBase.GaugeReward[NumGaugeRewards];
			for(int i=0;i<NumGaugeRewards;++i)
			{
				SmartBombBase.GaugeReward gaugeReward = new SmartBombBase.GaugeReward();
				gaugeReward.numTargets = reader.ReadInt();
				gaugeReward.charge = reader.ReadSingle();
				GaugeRewards[i] = gaugeReward;
			}
		}
		else
		{
			NumGaugeRewards = 0;
			GaugeRewards = new SmartBombBase.GaugeReward[0];
		}
		
		if(Version >= GameEditorVersions.SMART_BOMB_BASE_UPDATE_VERSION_5)
		{
			ScoreBonusMultiplier = reader.ReadSingle();
		}
		else
		{
			ScoreBonusMultiplier = 1f;
		}
		
		if(Version >= GameEditorVersions.SMARTBOMB_DEATH_COSTUME_VERSION_1)
		{
			CostumeOnDeath = reader.ReadString();
		}
		else
		{
			CostumeOnDeath = string.Empty;
		}
		
		if(Version >= GameEditorVersions.SMART_BOMB_BASE_UPDATE_VERSION_6)
		{
			PrefabName = reader.ReadString();
		}
		else
		{
			PrefabName = string.Empty;
		}
		
		if(Version >= GameEditorVersions.SMART_BOMB_BASE_UPDATE_VERSION_7)
		{
			SlowDownTimeScale = reader.ReadFloat();
			TransTimeScaleTimeLenth = reader.ReadFloat();
			TimeScaleEndTiming = (SmartBombBase.TimeScaleEndTiming)reader.ReadInt();
		}
		else
		{
			// These defaults match the field initialisers: a 0.01 scale reached over 0.25 time
			// units and released when all targets are hit.
			SlowDownTimeScale = 0.01f;
			TransTimeScaleTimeLenth = 0.25f;
			TimeScaleEndTiming = SmartBombBase.TimeScaleEndTiming.eOnAllHit;
		}
	}
}
