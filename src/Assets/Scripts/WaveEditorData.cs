/*
 * Describes one wave: its name, difficulty and sub waves, kept in a versioned binary file named
 * after the wave. Save writes a version header, the name, difficulty and sub-wave count, then each
 * sub wave. Load reads the same layout and passes the file's version to each
 * SubWaveEditorData.Load so older layouts still parse.
 */
using UnityEngine;
using MTools;


public class WaveEditorData 
{
	public string WaveName = string.Empty;
	public int Difficulty = 0;
	public int SubWaveCount = 0;
	public SubWaveEditorData[] SubWaves = new SubWaveEditorData[0];
	
	string DirectoryName = Application.dataPath + "/Resources/Data/Waves/";
	
	public WaveEditorData()
	{
	}
	
	public void Save()
	{
		// The name becomes the file name, so an unnamed wave is not saved.
		if(WaveName.Equals(string.Empty))
		{
			Debug.Log("Wave Editor Data: Save failed because wave has no name.");
			return;
		}
		
		MBinaryWriter writer = new MBinaryWriter(DirectoryName + WaveName + ".bytes");
		
		if(!writer.isOpen())
		{
			Debug.Log("Wave Editor Data: failed to create save file for wave " + WaveName + ".");
			return;
		}
		
		GameEditorVersions.WriteVersion(writer);
				
		writer.Write(WaveName);
		writer.Write(Difficulty);
		writer.Write(SubWaves.Length);
		
		for(int i = 0; i < SubWaves.Length; i++)
		{
			SubWaves[i].Save(writer);
		}

		writer.Close();
	}
	
	public bool Load(string LoadFileName)
	{
		MBinaryReader reader = ResourceUtils.GetVersionedFileStream(LoadFileName, "Data/Waves", "bytes");

		if(reader == null)
		{
			Debug.Log("Wave Mode Editor: file could not be open " + LoadFileName + ".");
			return false;
		}

		// The version is kept because each sub wave's layout depends on it.
		int version = reader.ReadInt();
		if(version > GameEditorVersions.CURRENT_VERSION) 
		{
			Debug.Log("Wave Mode Editor: file could not be open " + LoadFileName + " because this file version is not supported by the current system.  Do you have latest?");
			reader.Close();
			return false;
		}
		
		WaveName = reader.ReadString();
		Difficulty = reader.ReadInt();
		SubWaveCount = reader.ReadInt();
		
		// The count read from the file sizes the array. A sub wave that fails to load makes Load
		// return false at once.
		SubWaves = new SubWaveEditorData[SubWaveCount];
		for(int i = 0; i < SubWaveCount; i++)
		{
			SubWaves[i] = new SubWaveEditorData();
			if(!SubWaves[i].Load(reader, version))
			{
				return false;
			}
		}
		
		reader.Close();
		
		reader = null;
		
		return true;
	}
}
