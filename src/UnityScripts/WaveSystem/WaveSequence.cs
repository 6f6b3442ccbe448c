/*
 * Stores the editor settings of a wave sequence with binary save and load, and runs a sequence of
 * pooled waves at play time. WaveSequenceEditorData writes either a list of wave names or a
 * difficulty range, depending on the selection type. WaveSequence.Init takes the first wave from
 * the GameFactory and picks a random delay. Update counts the delay down and then ticks the wave,
 * and GoNextWave returns the wave to the pool and loads the next name until the list runs out. The
 * wave goes back to the pool under waveNames[waveIndex], so CleanUp must run while that index is
 * still current.
 */
using System.Collections;
using System;

public  class WaveSequenceEditorData
{
    public enum WaveSelectionType
    {
        eRandom,
        eDifficulty,
        eLinear,
        eRandomAll,
        
    }

    public enum WaveSequenceSequenceType
    {
        eWithPrev,
        eAfterPrev,
    }

    public bool foldOut;

    public string name;
    public int moveToIndex;

    public float minInterval;
    public float maxInterval;

    public int minWaveDifficulty;
    public int maxWaveDifficulty;

    public int waveTypesCount;
    public WaveSelectionType waveSelectionType;
    public WaveSequenceSequenceType sequenceType;
    public string[] waveTypes;
    public bool waveTypesExpanded;

    public WaveSequenceEditorData()
    {
        foldOut = waveTypesExpanded =true;
        minInterval = maxInterval = moveToIndex = 0;
        waveTypesCount = minWaveDifficulty = maxWaveDifficulty = 0;
        waveSelectionType = WaveSelectionType.eRandom;
        sequenceType = WaveSequenceSequenceType.eAfterPrev;
        waveTypes = new String[0];
        name = string.Empty;
    }

    /// <summary>
    /// waveTypes gets a new array, so edits to the copy's list do not change the original.
    /// </summary>
    public WaveSequenceEditorData Copy()
    {
        WaveSequenceEditorData result = new WaveSequenceEditorData();
        result.foldOut = foldOut;
        result.name = name;
        result.moveToIndex = moveToIndex;
        result.minInterval = minInterval;
        result.maxInterval = maxInterval;
        result.minWaveDifficulty = minWaveDifficulty;
        result.maxWaveDifficulty = maxWaveDifficulty;
        result.waveTypesCount = waveTypesCount;
        result.waveSelectionType = waveSelectionType;
        result.sequenceType = sequenceType;
        result.waveTypes = new String[waveTypes.Length];
        for (int i = 0; i < waveTypes.Length; ++i)
        {
            result.waveTypes[i] = waveTypes[i];
        }
        result.waveTypesExpanded = waveTypesExpanded;

        return result;
    }

    //Save and Load functions
    public void Save(MTools.MBinaryWriter writer)
    {
        //Save WaveSequence Data
        writer.Write(minInterval);
        writer.Write(maxInterval);

        // name and sequenceType are always written, matching the layout that Load reads for
        // WAVE_SEQUENCE_UPDATE_VERSION_1 and later.
        writer.Write(name);
        writer.Write((int)sequenceType);

        writer.Write((int)waveSelectionType);
        // Name-based selection types store waveTypesCount names, which must not exceed
        // waveTypes.Length. eDifficulty stores only the difficulty range.
        if (waveSelectionType == WaveSelectionType.eRandom || waveSelectionType == WaveSelectionType.eLinear || waveSelectionType == WaveSelectionType.eRandomAll )
        {
            writer.Write(waveTypesCount);
            for (int j = 0; j < waveTypesCount; ++j)
            {
                writer.Write(waveTypes[j]);
            }
        }
        else
        {
            writer.Write(minWaveDifficulty);
            writer.Write(maxWaveDifficulty);
        }
    }

    public bool Load(MTools.MBinaryReader reader, int version)
    {
        minInterval = reader.ReadSingle();
        maxInterval = reader.ReadSingle();

        // Older data has no name or sequence type, so those fields keep their current values.
        if(version >= GameEditorVersions.WAVE_SEQUENCE_UPDATE_VERSION_1)
        {
            name = reader.ReadString();
            sequenceType = (WaveSequenceSequenceType)reader.ReadInt();
        }

        waveSelectionType = (WaveSelectionType)reader.ReadInt();
        // Mirrors Save and resets the unused part: difficulties are zeroed for name lists, and the
        // name list is emptied for difficulty ranges.
        if (waveSelectionType == WaveSelectionType.eRandom || waveSelectionType == WaveSelectionType.eLinear || waveSelectionType == WaveSelectionType.eRandomAll)
        {
            waveTypesCount = reader.ReadInt();
            waveTypes = new String[waveTypesCount];
            for (int j = 0; j < waveTypesCount; ++j)
            {
                waveTypes[j] = reader.ReadString();
            }

            minWaveDifficulty = maxWaveDifficulty = 0;
        }
        else
        {
            minWaveDifficulty = reader.ReadInt();
            maxWaveDifficulty = reader.ReadInt();
            waveTypesCount = 0;
            waveTypes = new String[waveTypesCount];
        }


        return true;
    }
}

public  class WaveSequence
{

    public float minInterval;
    public float maxInterval;

    //Class Reference to the wave
    public string[] waveNames;
    public WaveSequenceEditorData.WaveSequenceSequenceType sequenceType;
    public WaveSequenceEditorData.WaveSelectionType waveSelectionType;
    /// <summary>
    /// The running wave, taken from the GameFactory pool. It is null before Init or after CleanUp,
    /// and Update treats null as finished.
    /// </summary>
    private Wave wave = null;
    /// <summary>
    /// Index into waveNames of the running wave. CleanUp resets it to 0.
    /// </summary>
    private int waveIndex = 0;

    /// <summary>
    /// Remaining game-time seconds before the current wave is first updated.
    /// </summary>
    public float waveDelay = 0;

    public WaveSequence(float inMinInterval, float inMaxInterval, string[] inWaveNames, WaveSequenceEditorData.WaveSequenceSequenceType inSequenceType, WaveSequenceEditorData.WaveSelectionType inWaveSelectionType)
    {
        minInterval = inMinInterval;
        maxInterval = inMaxInterval;
        waveNames = inWaveNames;
        sequenceType = inSequenceType;
        waveSelectionType = inWaveSelectionType;
        wave = null;
        waveDelay = 0f;
        waveIndex = 0;
    }

    /// <summary>
    /// Shuffles waveNames by drawing names at random without replacement, so 3 names come out in
    /// one of 6 orders. Duplicate names stay duplicated.
    /// </summary>
    private void RandomizeWaves()
    {
        if(waveNames == null || waveNames.Length == 0)
        {
            return;
        }
        int waveCount = waveNames.Length;

        System.Collections.ArrayList uniqueWaves = new System.Collections.ArrayList();
        for (int i = 0; i < waveCount; ++i)
        {
            uniqueWaves.Add(waveNames[i]);
        }

        waveNames = new string[waveCount];

        for (int i = 0; i < waveCount; ++i)
        {
            int randomIndex = UnityEngine.Random.Range(0, uniqueWaves.Count);
            waveNames[i] = (string)uniqueWaves[randomIndex];
            uniqueWaves.RemoveAt(randomIndex);
        }
    }

    /// <summary>
    /// eRandom runs one randomly chosen name. eRandomAll starts at index 0 of the shuffled list,
    /// and the other types start at index 0 in order.
    /// </summary>
    public void Init()
    {
        CleanUp();
        waveDelay = 0;

        if (waveNames.Length > 0)
        {
            if (waveSelectionType == WaveSequenceEditorData.WaveSelectionType.eRandom)
            {
                waveIndex = UnityEngine.Random.Range(0, waveNames.Length);
            }
            else
            {
                waveIndex = 0;
            }
            if(waveSelectionType == WaveSequenceEditorData.WaveSelectionType.eRandomAll)
            {
                RandomizeWaves();
            }

            wave = (Wave)GameFactory.Instance.GetObject(GameFactoryBaseObj.GameFactoryObjIDs.eWave, waveNames[waveIndex]);
        }
        else
        {
            wave = null;
        }

        waveDelay = UnityEngine.Random.Range(minInterval, maxInterval);

        if (wave != null)
        {
            wave.Init();
        }
    }

    //Return wether wave has completed or not.
    public bool Update(float dt, GameMode gameMode)
    {
        if(wave == null)
        {
            return true;
        }

        // The frame in which the delay runs out still returns false; the wave is first updated on
        // the next call.
        if(waveDelay > 0)
        {
            waveDelay -= dt * GameTime.timeScale;
            return false;
        }

        // The wave also ends when the game mode's targetsNotOnScreenTimer exceeds 5.0, even with
        // targets left.
        if (wave.Update(dt, gameMode) || gameMode.targetsNotOnScreenTimer > 5.0)
        {
            ZombieTossTutorial.Instance.Trigger(ZombieTossTutorial.Instance.WaveOverTrigger);
            return GoNextWave();
        }

        return false;
    }

    public int GetRemainingWaves()
    {
        // eRandom runs a single wave, so it counts as one. Otherwise the current wave is included,
        // so 4 names at index 1 gives 3.
        if (waveSelectionType == WaveSequenceEditorData.WaveSelectionType.eRandom)
            return 1;
        else
            return waveNames.Length - waveIndex;
    }

    private bool GoNextWave()
    {
        // With no health left, the current wave is kept and the sequence is not reported finished.
        if (Game.Instance.CurrentHealth <= 0)
        {
            return false;
        }

        Game.Instance.gameMode.targetsNotOnScreenTimer = 0;
        //Cleanup current wave
        int nextWaveIndex = waveIndex + 1;
        CleanUp();

        // Returning true ends the sequence, so eRandom always stops after its one wave.
        if (waveSelectionType == WaveSequenceEditorData.WaveSelectionType.eRandom || Game.Instance.gameMode.IsLastWave)
            return true;

        //Check current to see if there are more waves
        if (nextWaveIndex < waveNames.Length)
        {
            waveIndex = nextWaveIndex;
            waveDelay = UnityEngine.Random.Range(minInterval, maxInterval);

            wave = (Wave)GameFactory.Instance.GetObject(GameFactoryBaseObj.GameFactoryObjIDs.eWave, waveNames[waveIndex]);
            
            //if wave does not exist cleanup all waves
            if (wave != null)
            {
                wave.Init();
            }
            else
            {
                CleanUp();
                return true;
            }
        }
        else
        {
            return true;
        }

        // false means the next wave is loaded and the sequence continues.
        return false;
    }

    public void CleanUp()
    {
        if (wave != null)
        {
            //clean up all wave targets
            wave.CleanUp();
            // The pool key is waveNames[waveIndex], so waveIndex is reset only after the wave is
            // returned.
            GameFactory.Instance.ReturnObject(wave, GameFactoryBaseObj.GameFactoryObjIDs.eWave, waveNames[waveIndex]);
            wave = null;
            waveIndex = 0;
        }
    }

    /// <summary>
    /// Respawns the current wave's targets without changing waveIndex or waveDelay.
    /// </summary>
    public void ResetCurrentWave()
    {
        if (wave != null)
        {
            wave.CleanUp();
            wave.Init();
        }
    }

    public bool IsWaveNull()
    {
        return (wave == null);
    }


}
