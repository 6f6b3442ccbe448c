/*
 * Editor-side description of one sub wave: which targets it spawns (a manual list of type names or
 * a named target group), how many, its spawn points with velocity and DOF ranges, and its
 * intervals and start delays. Save writes the fields to an MBinaryWriter in a fixed order, and
 * Load reads them back in the same order. Load branches on the SUB_WAVE_UPDATE_VERSION constants
 * so older files still parse. When useSharedSpawnPointData is on, the shared ranges replace each
 * spawn point's own ranges in both Save and Copy.
 */
using UnityEngine;
using MTools;

public class SubWaveEditorData
{
	/// <summary>
	/// Set from the file by Load and copied by Copy; Save writes targetTypes.Length instead.
	/// </summary>
	public int targetTypesCount;
	/// <summary>
	/// targetTypesExpanded, spawnPointsExpanded and foldOut are neither saved nor loaded.
	/// </summary>
	public bool targetTypesExpanded;
	public string[] targetTypes;

	
	public int numTargets;
	
	/// <summary>
	/// The four shared values are used in place of per-point ranges only while
	/// useSharedSpawnPointData is true.
	/// </summary>
	public float sharedMinVelocityMagnitude;
	public float sharedMaxVelocityMagnitude;
	public float sharedMinDOF;
	public float sharedMaxDOF;
	
	public SpawnPointEditorData[] spawnPointDatas;
	
	public bool spawnPointsExpanded;
	
	public float subWaveStartDelayMin;
	public float subWaveStartDelayMax;
	
	public float minInterval;
	public float maxInterval;
	
	public bool foldOut;
	
	public string targetGroupName;
	
	/// <summary>
	/// Copied by Copy but not saved or loaded.
	/// </summary>
	public int moveToIndex;
	
	public enum SubWaveTargetSelectionType
	{
		eManual,
		eTargetGroup,
	}
	
	public enum SubWaveTargetSequenceType
	{
		eWithPrev,
		eAfterPrev
	}
	
	public enum SubWaveSpawnPointSelectionType
	{
		eLinear,
		eRandom
	}
	
	public SubWaveTargetSelectionType targetSelectionType;
	public SubWaveTargetSequenceType subWaveSequenceType;
	public SubWaveSpawnPointSelectionType subWaveSpawnPointSelectionType;
	
	public bool useSharedSpawnPointData;
	
	/// <summary>
	/// Defaults to a manual target list, starting after the previous sub wave, random spawn point
	/// choice and shared spawn data.
	/// </summary>
	public SubWaveEditorData()
	{
		foldOut = targetTypesExpanded = spawnPointsExpanded = useSharedSpawnPointData = true;
		numTargets = targetTypesCount = moveToIndex = 0;
		minInterval = maxInterval = subWaveStartDelayMin = subWaveStartDelayMax = 0.0f;
		
		spawnPointDatas = new SpawnPointEditorData[0];
		
		targetTypes = new string[0];
		
		targetGroupName = string.Empty;
		
		targetSelectionType = SubWaveTargetSelectionType.eManual;
		subWaveSequenceType = SubWaveTargetSequenceType.eAfterPrev;
		subWaveSpawnPointSelectionType = SubWaveSpawnPointSelectionType.eRandom;
		
		sharedMinVelocityMagnitude = sharedMaxVelocityMagnitude = sharedMinDOF = sharedMaxDOF = 0.0f;
	}
	
	/// <summary>
	/// Builds new arrays, so editing the copy's spawn points or type names leaves this object
	/// untouched. With shared data on, each copied point takes the shared ranges instead of its
	/// own. For example, shared min velocity 2 with a point's own min of 1 gives the copy 2.
	/// </summary>
	public SubWaveEditorData Copy()
	{
		SubWaveEditorData copyData = new SubWaveEditorData();
		copyData.moveToIndex = moveToIndex;
		copyData.foldOut = foldOut;
		copyData.numTargets = numTargets;
		copyData.useSharedSpawnPointData = useSharedSpawnPointData;
		
		copyData.spawnPointDatas = new SpawnPointEditorData[spawnPointDatas.Length];
		copyData.sharedMinVelocityMagnitude = sharedMinVelocityMagnitude;
		copyData.sharedMaxVelocityMagnitude = sharedMaxVelocityMagnitude;
		copyData.sharedMinDOF = sharedMinDOF;
		copyData.sharedMaxDOF = sharedMaxDOF;
		
		for(int i = 0; i < spawnPointDatas.Length; i++)
		{
			copyData.spawnPointDatas[i] = new SpawnPointEditorData();
			if(useSharedSpawnPointData)
			{
				copyData.spawnPointDatas[i].name = spawnPointDatas[i].name;
				copyData.spawnPointDatas[i].minVelocityMagnitude = sharedMinVelocityMagnitude;
				copyData.spawnPointDatas[i].maxVelocityMagnitude = sharedMaxVelocityMagnitude;
			
				copyData.spawnPointDatas[i].minDOF = sharedMinDOF;
				copyData.spawnPointDatas[i].maxDOF = sharedMaxDOF;
			}
			else 
			{
				copyData.spawnPointDatas[i].name = spawnPointDatas[i].name;
				copyData.spawnPointDatas[i].minVelocityMagnitude = spawnPointDatas[i].minVelocityMagnitude;
				copyData.spawnPointDatas[i].maxVelocityMagnitude = spawnPointDatas[i].maxVelocityMagnitude;
			
				copyData.spawnPointDatas[i].minDOF = spawnPointDatas[i].minDOF;
				copyData.spawnPointDatas[i].maxDOF = spawnPointDatas[i].maxDOF;
			}
		}
		
		copyData.minInterval = minInterval;
		copyData.maxInterval = maxInterval;
		
		copyData.targetTypesCount = targetTypesCount;
		copyData.targetTypesExpanded = targetTypesExpanded;
		copyData.targetTypes = new string[targetTypes.Length];
		
		copyData.subWaveStartDelayMin = subWaveStartDelayMin;
		copyData.subWaveStartDelayMax = subWaveStartDelayMax;
		
		copyData.targetSelectionType = targetSelectionType;
		copyData.subWaveSequenceType = subWaveSequenceType;
		copyData.subWaveSpawnPointSelectionType = subWaveSpawnPointSelectionType;
		
		for(int i = 0; i < targetTypes.Length; i++)
		{
			copyData.targetTypes[i] = targetTypes[i];
		}
		
		copyData.targetGroupName = targetGroupName;
		
		return copyData;
	}
	
	/// <summary>
	/// Field order: numTargets, spawn selection type, point count, then per point its name, min/max
	/// velocity and min/max DOF. Next come the shared flag, min/max interval, target selection
	/// type, then either the type count and names or the group name, the min/max start delay and
	/// the sequence type. Load must read in exactly this order.
	/// </summary>
	public void Save(MBinaryWriter writer)
	{
		writer.Write(numTargets);
		writer.Write((int)subWaveSpawnPointSelectionType);
		
		writer.Write(spawnPointDatas.Length);
		for(int i = 0; i < spawnPointDatas.Length; i++)
		{
			if(useSharedSpawnPointData)
			{
				writer.Write(spawnPointDatas[i].name);
				writer.Write(sharedMinVelocityMagnitude);
				writer.Write(sharedMaxVelocityMagnitude);
			
				writer.Write(sharedMinDOF);
				writer.Write(sharedMaxDOF);
			}
			else 
			{
				writer.Write(spawnPointDatas[i].name);
				writer.Write(spawnPointDatas[i].minVelocityMagnitude);
				writer.Write(spawnPointDatas[i].maxVelocityMagnitude);
			
				writer.Write(spawnPointDatas[i].minDOF);
				writer.Write(spawnPointDatas[i].maxDOF);
			}
		}
		
		// The flag follows the points because Load reads the points first and takes the shared
		// ranges from point 0, which Save filled with the shared values.
		writer.Write(useSharedSpawnPointData ? 1 : 0);
		
		writer.Write(minInterval);
		writer.Write(maxInterval);
		
		writer.Write((int)targetSelectionType);
		if(targetSelectionType == SubWaveTargetSelectionType.eManual)
		{
			writer.Write(targetTypes.Length);
			for(int i = 0; i < targetTypes.Length; i++)
			{
				writer.Write(targetTypes[i]);
			}
		}
		else 
		{
			writer.Write(targetGroupName);
		}
		
		writer.Write(subWaveStartDelayMin);
		writer.Write(subWaveStartDelayMax);
		
		writer.Write((int)subWaveSequenceType);
	}
	
	/// <summary>
	/// Handles each file version in turn. Before version 1, one spawn point is read and no
	/// selection type is stored, so the current value stays. Before version 2, shared data is off.
	/// For group selection before version 3, two ints are skipped and the group name is left empty.
	/// Before version 4, the max start delay equals the min. The method always returns true.
	/// </summary>
	public bool Load(MBinaryReader reader, int version)
	{
		numTargets = reader.ReadInt();
		
		if(version < GameEditorVersions.SUB_WAVE_UPDATE_VERSION_1)
		{
			spawnPointDatas = new SpawnPointEditorData[1];
			spawnPointDatas[0] = new SpawnPointEditorData();
			spawnPointDatas[0].name = reader.ReadString();
			spawnPointDatas[0].minVelocityMagnitude = reader.ReadSingle();
			spawnPointDatas[0].maxVelocityMagnitude = reader.ReadSingle();
			spawnPointDatas[0].minDOF = reader.ReadSingle();
			spawnPointDatas[0].maxDOF = reader.ReadSingle();
		}
		else 
		{
			subWaveSpawnPointSelectionType = (SubWaveSpawnPointSelectionType)reader.ReadInt();
			int numSpawnPointDatas = reader.ReadInt();
			
			spawnPointDatas = new SpawnPointEditorData[numSpawnPointDatas];
			for(int i = 0; i < numSpawnPointDatas; i++) 
			{
				SpawnPointEditorData data = new SpawnPointEditorData();
				data.name = reader.ReadString();
				data.minVelocityMagnitude = reader.ReadSingle();
				data.maxVelocityMagnitude = reader.ReadSingle();
			
				data.minDOF = reader.ReadSingle();
				data.maxDOF = reader.ReadSingle();
				
				spawnPointDatas[i] = data;
			}
		}
		
		if(version >= GameEditorVersions.SUB_WAVE_UPDATE_VERSION_2) 
		{
			useSharedSpawnPointData = reader.ReadInt() == 1 ? true : false;
			if(useSharedSpawnPointData) 
			{
				// With no spawn points, the shared ranges keep their earlier values.
				if(spawnPointDatas.Length > 0) 
				{
					sharedMaxDOF = spawnPointDatas[0].maxDOF;
					sharedMinDOF = spawnPointDatas[0].minDOF;
					sharedMaxVelocityMagnitude = spawnPointDatas[0].maxVelocityMagnitude;
					sharedMinVelocityMagnitude = spawnPointDatas[0].minVelocityMagnitude;
				}
			}
		}
		else 
		{
			useSharedSpawnPointData = false;
		}
		
		minInterval = reader.ReadSingle();
		maxInterval = reader.ReadSingle();
		
		targetSelectionType = (SubWaveTargetSelectionType)reader.ReadInt();
		if(targetSelectionType == SubWaveTargetSelectionType.eManual)
		{
			// The count read from the file sizes the array and the loop.
			targetTypesCount = reader.ReadInt();
			targetTypes = new string[targetTypesCount];
			for(int i = 0; i < targetTypesCount; i++)
			{
				targetTypes[i] = reader.ReadString();
			}
		}
		else 
		{
			if(version < GameEditorVersions.SUB_WAVE_UPDATE_VERSION_3)
			{
				reader.ReadInt();
				reader.ReadInt();
				targetGroupName = string.Empty;
			}
			else 
			{
				targetGroupName = reader.ReadString();
			}
			// Group-based sub waves always end up with an empty targetTypes array.
			targetTypesCount = 0;
			targetTypes = new string[targetTypesCount];
		}
		
		subWaveStartDelayMin = reader.ReadSingle();
		
		if(version >= GameEditorVersions.SUB_WAVE_UPDATE_VERSION_4) 
		{
			subWaveStartDelayMax = reader.ReadSingle();
		}
		else 
		{
			subWaveStartDelayMax = subWaveStartDelayMin;
		}
		
		subWaveSequenceType = (SubWaveTargetSequenceType)reader.ReadInt();
		
		return true;
	}
}
