/*
 * Holds the editable settings of one game mode and turns them into a versioned binary file and
 * back. Save writes a version number through GameEditorVersions, then the scalar settings, each
 * wave sequence, the start indices, the win rewards and the gauge flag, in a fixed order. Load
 * reads the same order back. For older file versions it skips fields those files lack and fills in
 * defaults. A change to the layout has to be made in both methods, and older versions still have
 * to read as before.
 */
using System;

using UnityEngine;
using MTools;

public class GameModeEditorData
{
    public string Name;
    public bool IsDark;
    public float Gravity;
    public float VelocityMultiplier;
    public float SpeedMultiplier;
    public float SpeedMultiplierOverTime;
    public int HealthVolume;
    public float TimeLimit;
    public int WaveSequencesCount;
    public float additionalDeadGravity;
    
    public int WaveStartIndex;
    public int ScoreWinCount;
    public int LoopedWaveStartIndex;
    public GameMode.WinReward[] WinRewards;
    public int NumWinRewards;

    public bool HasGauge;
    
	public WaveSequenceEditorData[] WaveSequences;
    	
	/// <summary>
	/// Save writes under the project's Resources/Data/Game_Modes folder. Load instead finds the
	/// file through ResourceUtils by the resource path "Data/Game_Modes".
	/// </summary>
	private string DirectoryName = Application.dataPath + "/Resources/Data/Game_Modes/";	

	/// <summary>
	/// ScoreWinCount stays 0, which Save writes as int.MaxValue. HasGauge starts true, matching
	/// what Load assumes for old files.
	/// </summary>
	public GameModeEditorData()
	{
        Name = string.Empty;
        Gravity = VelocityMultiplier = SpeedMultiplier = SpeedMultiplierOverTime = TimeLimit = additionalDeadGravity = 0.0f;
        HealthVolume = WaveSequencesCount = WaveStartIndex = LoopedWaveStartIndex = 0;
        WaveSequences = new WaveSequenceEditorData[0];
        IsDark = false;
        HasGauge = true;
        NumWinRewards = 0;
        WinRewards = new GameMode.WinReward[0];
	}	
	
	public void Save()
	{		
		if(Name.Equals(string.Empty))
		{
			Debug.Log("Game Mode Editor: Save failed because game mode has no name.");			
			return;
		}
		
		MBinaryWriter binaryFileWriter = new MBinaryWriter(DirectoryName + Name + ".bytes");
        
		if(!binaryFileWriter.isOpen())
        {   
			Debug.Log("Game Mode Editor: failed to create save file for game mode " + Name + ".");
            return;
        }

        GameEditorVersions.WriteVersion(binaryFileWriter);

        binaryFileWriter.Write(Name);
        binaryFileWriter.Write(IsDark ? 1 : 0);
        binaryFileWriter.Write(Gravity);
        binaryFileWriter.Write(VelocityMultiplier);
        binaryFileWriter.Write(SpeedMultiplier);
        binaryFileWriter.Write(SpeedMultiplierOverTime);
        binaryFileWriter.Write(HealthVolume);
        binaryFileWriter.Write(TimeLimit);
        binaryFileWriter.Write(additionalDeadGravity);
		
		// The count is written from WaveSequencesCount, but the loop writes WaveSequences.Length
		// entries. Load reads exactly the written count, so the two must agree or the fields after
		// them shift.
		binaryFileWriter.Write(WaveSequencesCount);
		
		for (int i = 0; i < WaveSequences.Length; i++)
            WaveSequences[i].Save(binaryFileWriter); 
        
        binaryFileWriter.Write(WaveStartIndex);
        // Zero or less means no score target. For example, 0 is stored as 2147483647, the same
        // value Load gives files older than version 4.
        binaryFileWriter.Write(ScoreWinCount <= 0 ? int.MaxValue : ScoreWinCount);
        binaryFileWriter.Write(LoopedWaveStartIndex);
        
        // As with wave sequences, NumWinRewards must equal WinRewards.Length for Load to read the
        // rewards and the gauge flag in the right place.
        binaryFileWriter.Write(NumWinRewards);
        for (int i = 0; i < WinRewards.Length; i++)
        {
            binaryFileWriter.Write(WinRewards[i].scoreNeeded);
            binaryFileWriter.Write(WinRewards[i].currencyReward);
        }

        binaryFileWriter.Write(HasGauge ? 1 : 0);

        binaryFileWriter.Close();
	}

	public bool Load(string LoadFileName)
	{
		MBinaryReader binaryFileReader;

        binaryFileReader = ResourceUtils.GetVersionedFileStream(LoadFileName, "Data/Game_Modes", "bytes");
		
		if (binaryFileReader == null)
		{
			Debug.Log("Game Mode Editor: file could not be open " + LoadFileName + ".");
			return false;
		}

        // The version always comes first. A file newer than CURRENT_VERSION is rejected before any
        // field is changed.
        int version = binaryFileReader.ReadInt();
        if (version > GameEditorVersions.CURRENT_VERSION)
        {
            Debug.Log("Wave Mode Editor: file could not be open " + LoadFileName + " because this file version is not supported by the current system.  Do you have latest?");
            binaryFileReader.Close();
            return false;
        }

        Name = binaryFileReader.ReadString();
        // Files older than version 1 lack this flag, so IsDark keeps whatever value it held before
        // Load.
        if (version >= GameEditorVersions.GAME_MODE_UPDATE_VERSION_1)
        {
            IsDark = (binaryFileReader.ReadInt() == 1 ? true : false);
        }
        Gravity = binaryFileReader.ReadSingle();
        VelocityMultiplier = binaryFileReader.ReadSingle();
        SpeedMultiplier = binaryFileReader.ReadSingle();
        SpeedMultiplierOverTime = binaryFileReader.ReadSingle();
        HealthVolume = binaryFileReader.ReadInt();
        TimeLimit = binaryFileReader.ReadSingle();
        if (version >= GameEditorVersions.GAME_MODE_UPDATE_VERSION_2)
        {
            additionalDeadGravity = binaryFileReader.ReadSingle();
        }
		
		WaveSequencesCount = binaryFileReader.ReadInt();
        WaveSequences = new WaveSequenceEditorData[WaveSequencesCount];

		for (int i = 0; i < WaveSequencesCount; i++)
		{
            WaveSequences[i] = new WaveSequenceEditorData();
			// Each sequence reads from the same stream and gets the file version so it can skip
			// its own missing fields. A failure ends the load with the earlier fields already
			// overwritten.
			if (!WaveSequences[i].Load(binaryFileReader, version))
			{
				return false;
			}
		}

        if (version >= GameEditorVersions.GAME_MODE_UPDATE_VERSION_3)
        {
            WaveStartIndex = binaryFileReader.ReadInt();
        }
        else
        {
            WaveStartIndex = 0;
        }

        if (version >= GameEditorVersions.GAME_MODE_UPDATE_VERSION_4)
        {
            ScoreWinCount = binaryFileReader.ReadInt();
        }
        else
        {
            ScoreWinCount = int.MaxValue;
        }

        if (version >= GameEditorVersions.GAME_MODE_UPDATE_VERSION_5)
        {
            LoopedWaveStartIndex = binaryFileReader.ReadInt();
        }
        else
        {
            LoopedWaveStartIndex = 0;
        }

        // Files older than version 6 have no gauge flag, so the default is set before the version
        // check.
        HasGauge = true;
        if (version >= GameEditorVersions.GAME_MODE_UPDATE_VERSION_6)
        {
            if (version >= GameEditorVersions.GAME_MODE_UPDATE_VERSION_7)
            {
                NumWinRewards = binaryFileReader.ReadInt();
                WinRewards = new GameMode.WinReward[NumWinRewards];
                for (int i = 0; i < NumWinRewards; ++i)
                {
                    GameMode.WinReward winReward = new GameMode.WinReward();
                    winReward.scoreNeeded = binaryFileReader.ReadInt();
                    winReward.currencyReward = binaryFileReader.ReadInt();

                    WinRewards[i] = winReward;
                }
            }
            else
            {
                // Version 6 files, but not version 7 ones, hold three floats here. They are read
                // and discarded so the gauge flag after them is read from the right place.
                binaryFileReader.ReadSingle();
                binaryFileReader.ReadSingle();
                binaryFileReader.ReadSingle();

                NumWinRewards = 0;
                WinRewards = new GameMode.WinReward[0];
            }
            // Stored as an int, and any value other than 1 reads as false.
            HasGauge = (binaryFileReader.ReadInt() == 1 ? true : false);
        }
		binaryFileReader.Close();

		return true;
	}
}
