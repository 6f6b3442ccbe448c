/*
 * Reads one target's tuning from a versioned binary file under Data/Targets into public fields.
 * Load reads a version number first and rejects files newer than
 * GameEditorVersions.CURRENT_VERSION. It then reads each block only when the file version is at
 * least the constant that guards it, and assigns defaults otherwise. The blocks follow the file's
 * byte order, not the numeric order of the version constants, so reordering any read breaks every
 * file that contains it. Cut blockers, extra launches and consumables are rebuilt as MArray lists
 * of Target's nested data types.
 */
using UnityEngine;

public class TargetEditorData {
	public string Name = string.Empty;
	public string TargetPrefab = string.Empty;
	public string SparkPrefab = string.Empty;
	public string ExplosionPrefab = string.Empty;
	public string ExplosionSound = string.Empty;
	public string AliveSoundLoop = string.Empty;
	
	public int Difficulty = 0;
	public int AttackPoints = 0;
	public int DamageMeter = 0;
	public int ScorePoints = 0;
	public int MinScorePoints = 0;
	public float Mass = 1.0f;
	
	
	public bool UseSecondaryWeaponPrefabName = false;
	
	public float Drag = 0.0f;
	
	//Target Element Flags
	public bool IsDark = false;
	public bool IsBoss = false;
	public bool IsNeutral = false;
	public bool IsUnique = false;
	
	//End Target Element Flags
	
	public bool IgnoredBySmartBomb = false;
	
	public string VoiceSoundName = string.Empty;
	
	public enum TrajectoryType
	{
		eCharacter,
		eRandomRotation,
		eFlightPath,
		eFaceCamUpward,
		eSineWave,
	}
	
	
	// Trajectory is the type of trajectory a target will follow
	public TrajectoryType trajectoryType = TrajectoryType.eCharacter;
	
	// For FlightPath trajectory
	public float flightPathTrajectoryStartTilt = 0.0f;
	public float flightPathTrajectoryEndTilt = 0.0f;
	
	// For sine wave trajectory
	public float sineWaveTrajectoryAmp = 0.0f;
	public float sineWaveTrajectoryFreq = 0.0f;
	public float sineWaveTrajectoryVel = 0.0f;

    // For random rotation trajectory
    public bool randomRotationTrajectoryFaceCam = false;
	
	
	//Fill Gauge
	public bool FillGauge = false;

	/// <summary>
	/// Filled with Target.CutBlocker entries by Load; numCutBlockers mirrors its count.
	/// </summary>
	public MTools.MArray CutBlockers = new MTools.MArray();
	public int numCutBlockers = 0;
	
	/*Bitfields for Screen Sides:
	 * 
	 *  	1 << 0 - Left
	 *  	1 << 1 - Right
	 *   	1 << 2 - Top
	 *  	1 << 3 - Bottom
	 * 
	 * 		All - 15
	 * 		None - 0
	 */
	
	[System.FlagsAttribute]public enum ScreenSideBlocks
	{
		None = 0,
		Left = 1 << 0,
		Right = 1 << 1,
		Top = 1 << 2,
		Bottom = 1 << 3
	}

	
	/// <summary>
	/// Bits combine, e.g. Left | Top gives 5 and all four sides give 15.
	/// </summary>
	public ScreenSideBlocks ScreenSideBlockers = ScreenSideBlocks.None;
	
	public ScreenSideBlocks ScreenSidesAllowed = ScreenSideBlocks.None;
	
	
	public bool KnockAround = false;
	public float KnockAroundVelocityMultiplier = 1.0f;
	
	public int numAdditionalTargetsToLaunch = 0;
	/// <summary>
	/// Holds Target.LaunchAdditionalTargets entries; numAdditionalTargetsToLaunch is the count read
	/// from the file.
	/// </summary>
	public MTools.MArray AdditionalTargetsToLaunch = new MTools.MArray();
	
	public int numConsumables = 0;
	/// <summary>
	/// Holds Target.ConsumableData entries, with numConsumables as the count read from the file.
	/// </summary>
	public MTools.MArray Consumables = new MTools.MArray();

	public enum eFireEvent
	{
		AtLaunch,
		OnHit
	}
	
	public bool Load(string LoadFileName)
	{
		// A null result makes Load return false before any field is touched.
		MTools.MBinaryReader Stream = ResourceUtils.GetVersionedFileStream(LoadFileName , 
                                                                           "Data/Targets",
                                                                           "bytes"
	 	                                                                 );
		if(Stream == null)
		{
            UnityEngine.Debug.Log("Target Editor Data: file could not be open " + LoadFileName + ".");
			return false;
		}
		
		// Every later block depends on this value; a file at exactly CURRENT_VERSION is accepted.
		int iVersion = Stream.ReadInt();
		if(iVersion > GameEditorVersions.CURRENT_VERSION)
        {
            UnityEngine.Debug.Log("Target Editor Data: file could not be open " 
		                                + LoadFileName + " because this file version is not supported by the current system.  Do you have latest?");
            Stream.Close();
            return false;
		}

		Name = Stream.ReadString();
		
		TargetPrefab = Stream.ReadString();
        SparkPrefab = Stream.ReadString();
		
		Difficulty = Stream.ReadInt();
        AttackPoints = Stream.ReadInt();
		DamageMeter = Stream.ReadInt();
		Mass = Stream.ReadSingle();
	
		if(iVersion >= GameEditorVersions.TARGET_UPDATE_VERSION_1)
		{
			// Booleans are stored as ints and only 1 reads as true, so a stored 2 reads as false.
			// For files older than TARGET_UPDATE_VERSION_1, IsDark and ScorePoints are not
			// assigned and keep whatever this object held.
			IsDark = (Stream.ReadInt() == 1) ? true : false;
			ScorePoints = Stream.ReadInt();
		}
		
		// In the stream this block sits between the TARGET_UPDATE_VERSION_1 and
		// TARGET_UPDATE_VERSION_2 blocks, even though it is guarded by TARGET_UPDATE_VERSION_7.
		if(iVersion >= GameEditorVersions.TARGET_UPDATE_VERSION_7)
		{
			MinScorePoints = Stream.ReadInt();
		}
		else
		{
			MinScorePoints = 0;
		}
		
		if(iVersion >= GameEditorVersions.TARGET_UPDATE_VERSION_2)
		{
			IsBoss = (Stream.ReadInt() == 1) ? true : false;
		}
		else
		{
			IsBoss = false;
		}
		
		if(iVersion >= GameEditorVersions.TARGET_UPDATE_VERSION_3)
		{
			IsNeutral = (Stream.ReadInt() == 1) ? true : false;
			ExplosionPrefab = Stream.ReadString(); 
		}
		else
		{
			IsNeutral = false;
			ExplosionPrefab = string.Empty; 
		}
		
		if(iVersion >= GameEditorVersions.TARGET_UPDATE_VERSION_4)
		{
			ExplosionSound = Stream.ReadString(); 
			VoiceSoundName = Stream.ReadString();
			IsUnique = (Stream.ReadInt() == 1) ? true : false;
		}
		else
		{
			ExplosionSound = string.Empty; 
			VoiceSoundName = string.Empty;
			IsUnique = false;
		}
		
		// All trajectory floats are cleared first, because only the ones for the chosen trajectory
		// are read below.
		flightPathTrajectoryEndTilt = flightPathTrajectoryStartTilt = sineWaveTrajectoryAmp = sineWaveTrajectoryFreq = sineWaveTrajectoryVel = 0.0f;
		
		if(iVersion >= GameEditorVersions.TARGET_UPDATE_VERSION_5)
		{
			trajectoryType = (TrajectoryType)Stream.ReadInt();
			
			if(trajectoryType == TrajectoryType.eFlightPath)
			{
				flightPathTrajectoryStartTilt = Stream.ReadSingle();
				flightPathTrajectoryEndTilt = Stream.ReadSingle();
			}
			else if(trajectoryType == TrajectoryType.eSineWave)
			{
				sineWaveTrajectoryAmp = Stream.ReadSingle();
				sineWaveTrajectoryFreq = Stream.ReadSingle();
				sineWaveTrajectoryVel = Stream.ReadSingle();
			}
			else if(trajectoryType == TrajectoryType.eRandomRotation)
			{
			    // randomRotationTrajectoryFaceCam is assigned only for random-rotation targets;
			    // other trajectory types leave it unchanged.
			    if(iVersion >= GameEditorVersions.TARGET_UPDATE_VERSION_15)
			    {
			        randomRotationTrajectoryFaceCam = (Stream.ReadInt() == 1) ? true : false;
			    }
                else
			    {
			        randomRotationTrajectoryFaceCam = false;
			    }
			}
		}
		else
		{
			trajectoryType = TrajectoryType.eCharacter;
		}

		if(iVersion >= GameEditorVersions.TARGET_UPDATE_VERSION_6)
		{
			FillGauge = (Stream.ReadInt() == 1) ? true : false;
		}
		else
		{
			FillGauge = false;
		}
		
		// CutBlockers
		CutBlockers = new MTools.MArray();
		
		// These files store a list of named blockers, and each anim entry also carries start and
		// end percentages.
		if(iVersion >= GameEditorVersions.TARGET_UPDATE_VERSION_11)
		{
			// This local shadows the field of the same name; the field is set from
			// CutBlockers.count() afterward.
			int numCutBlockers = Stream.ReadInt();
			int numData = 0;
			for(int i = 0; i < numCutBlockers; ++i)
			{
				Target.CutBlocker CB = new Target.CutBlocker();
				
				CB.blockRootName = Stream.ReadString();
				numData = Stream.ReadInt();
				for(int j = 0; j < numData; ++j)
				{
					Target.CutBlocker.CutBlockerAnimData EditorData = new Target.CutBlocker.CutBlockerAnimData();
					EditorData.animName = Stream.ReadString();
					EditorData.normal = new Vector2(Stream.ReadFloat(), Stream.ReadFloat());
					EditorData.angleBounds = Stream.ReadFloat();
                    EditorData.startPercent = Stream.ReadFloat();
                    EditorData.endPercent = Stream.ReadFloat();
					
					CB.animData.addObject(EditorData);
				}

				CutBlockers.addObject(CB);
			}
		}
        else if(iVersion >= GameEditorVersions.TARGET_UPDATE_VERSION_8)
		{
			// Files from TARGET_UPDATE_VERSION_8 up to TARGET_UPDATE_VERSION_11 hold at most one
			// unnamed blocker, whose anim entries lack start and end percentages. A count of 0
			// leaves CutBlockers empty.
			int numData = Stream.ReadInt();

            if(numData > 0)
            {
			    Target.CutBlocker CB = new Target.CutBlocker();
			    
			    for(int j = 0; j < numData; ++j)
			    {
				    Target.CutBlocker.CutBlockerAnimData EditorData = new Target.CutBlocker.CutBlockerAnimData();
				    EditorData.animName = Stream.ReadString();
				    EditorData.normal = new Vector2(Stream.ReadFloat(), Stream.ReadFloat());
				    EditorData.angleBounds = Stream.ReadFloat();
				    
				    CB.animData.addObject(EditorData);
			    }

			    CutBlockers.addObject(CB);
            }
		}
		
		// Files older than TARGET_UPDATE_VERSION_8 end up with 0 here.
		numCutBlockers = CutBlockers.count();
		
		if(iVersion >= GameEditorVersions.TARGET_UPDATE_VERSION_9)
		{
			Drag = Stream.ReadSingle();
			ScreenSideBlockers = (ScreenSideBlocks)Stream.ReadInt();
			KnockAround = (Stream.ReadInt() == 1) ? true : false;
			KnockAroundVelocityMultiplier = Stream.ReadSingle();
		}
		else
		{
			Drag = 0.0f;
			ScreenSideBlockers = ScreenSideBlocks.None;
			KnockAround = false;
			KnockAroundVelocityMultiplier = 1.0f;
		}

		// Cleared up front so that older files report no extra launches.
		numAdditionalTargetsToLaunch = 0;
		AdditionalTargetsToLaunch = new MTools.MArray();
		if(iVersion >= GameEditorVersions.TARGET_UPDATE_VERSION_10)
		{
			numAdditionalTargetsToLaunch = Stream.ReadInt();
			int numDataArray = 0;
			for(int i=0; i<numAdditionalTargetsToLaunch; ++i)
			{
				Target.LaunchAdditionalTargets data = new Target.LaunchAdditionalTargets();
				
				numDataArray = Stream.ReadInt();
				data.names = new string[numDataArray];
				
				for(int names=0; names<data.names.Length; ++names)
				{
					data.names[names] = Stream.ReadString();
				}
				
				data.state = (Target.TargetStates)Stream.ReadInt();
				
				// Older files store one delay and one velocity, which are copied into both min and
				// max; e.g. a stored delay of 0.5 gives minDelay = maxDelay = 0.5.
				if(iVersion >= GameEditorVersions.TARGET_UPDATE_VERSION_16)
				{
					data.minDelay = Stream.ReadSingle();
					data.maxDelay = Stream.ReadSingle();
					data.angleSpread = Stream.ReadSingle();
					data.minVelocity = Stream.ReadSingle();
					data.maxVelocity = Stream.ReadSingle();
				}
				else
				{
					data.minDelay = Stream.ReadSingle();
					data.maxDelay = data.minDelay;
					data.angleSpread = Stream.ReadSingle();
					data.minVelocity = Stream.ReadSingle();
					data.maxVelocity = data.minVelocity;
				}
				
				// The death type follows the delay and velocity values and comes before the
				// optional invulnerable time.
				data.deathType = (Target.DeathType)Stream.ReadInt();
				
				if(iVersion >= GameEditorVersions.TARGET_UPDATE_VERSION_18)
				{
					data.invulnerableTime = Stream.ReadSingle();
				}
				else
				{
					data.invulnerableTime = 0.0f;
				}
				
				AdditionalTargetsToLaunch.addObject(data);
			}
		}
		
		if(iVersion >= GameEditorVersions.TARGET_UPDATE_VERSION_12)
		{
			// Uses the same bit layout as ScreenSideBlockers.
			ScreenSidesAllowed = (ScreenSideBlocks)Stream.ReadInt();
		}
		else
		{
			ScreenSidesAllowed = ScreenSideBlocks.None;
		}

		Consumables = new MTools.MArray();
		if(iVersion >= GameEditorVersions.TARGET_UPDATE_VERSION_13)
		{
			numConsumables = Stream.ReadInt();
			for(int i=0; i<numConsumables; ++i)
			{
				Target.ConsumableData data = new Target.ConsumableData();
				data.name = Stream.ReadString();
				data.quantity = Stream.ReadInt();
				data.type = (Target.ConsumableData.Type)Stream.ReadInt();

				Consumables.addObject(data);
			}
		}
		else
		{
			numConsumables = 0;
		}
		
		if(iVersion >= GameEditorVersions.TARGET_UPDATE_VERSION_14)
		{
			UseSecondaryWeaponPrefabName = (Stream.ReadInt() == 1) ? true : false;
		}
		
		else
		{
			UseSecondaryWeaponPrefabName = false;
		}
		
		if(iVersion >= GameEditorVersions.TARGET_UPDATE_VERSION_17)
		{
			AliveSoundLoop = Stream.ReadString(); 
		}
		else
		{
			AliveSoundLoop = string.Empty; 
		}
		
		if(iVersion >= GameEditorVersions.TARGET_UPDATE_VERSION_19)
		{
			IgnoredBySmartBomb = (Stream.ReadInt() == 1) ? true : false;
		}
		else
		{
			IgnoredBySmartBomb = false;
		}
		// The stream is closed here on success and earlier on the version-rejection path.
		Stream.Close();
		
		return true;
	}
}
