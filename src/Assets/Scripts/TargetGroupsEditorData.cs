/*
 * Stores named groups of target names in the single file TargetGroups. Save writes a .bytes file
 * under Resources/Data/TargetGroups in the project's data path, and Load reads it through
 * ResourceUtils as a versioned stream. TargetGroupsManager borrows one loaded instance from
 * GameFactory in Init, hands it back in CleanUp, and resolves group names to name lists for
 * GameMode.
 */
using System.Collections.Generic;

using UnityEngine;
using MTools;

public class TargetGroupsEditorData
{
	public List<TargetGroupData> targetGroups;
	
	/// <summary>
	/// Used only by Save; Load goes through ResourceUtils with a resource-relative folder.
	/// </summary>
	string DirectoryName = Application.dataPath + "/Resources/Data/TargetGroups/";
	public static string TargetGroupsFileName = "TargetGroups";
	
	public TargetGroupsEditorData()
	{
		targetGroups = new List<TargetGroupData>();
	}
	
	/// <summary>
	/// Copies the names into a new list. No duplicate check is made, and FindGroup returns the
	/// first group with a matching name.
	/// </summary>
	public void AddGroup(string name, string[] targetNames) 
	{
		TargetGroupData group = new TargetGroupData();
		group.Name = name;
		group.targetNames = new List<string>();
		for(int i = 0; i < targetNames.Length; i++) 
		{
			group.targetNames.Add(targetNames[i]);
		}
		targetGroups.Add(group);
	}
	
	/// <summary>
	/// Compares names with string.Equals, which is exact and case-sensitive, and returns null when
	/// nothing matches.
	/// </summary>
	public TargetGroupData FindGroup(string name) 
	{
		for(int i = 0; i < targetGroups.Count; i++) 
		{
			if(targetGroups[i].Name.Equals(name))
			{
				return targetGroups[i];
			}
		}
		return null;
	}
	
	public string[] GetGroupNames() 
	{
		string[] groupNames = new string[targetGroups.Count];
		for(int i = 0; i < targetGroups.Count; i++) 
		{
			groupNames[i] = targetGroups[i].Name;
		}
		return groupNames;
	}
	
	/// <summary>
	/// Layout: version header, group count, then per group its name, name count and names. If the
	/// file cannot be opened, the method logs and returns without writing.
	/// </summary>
	public void Save() 
	{
		MBinaryWriter writer = new MBinaryWriter(DirectoryName + TargetGroupsFileName + ".bytes");
		
		if(!writer.isOpen())
		{
			Debug.Log("TargetGroups Editor Data: failed to create save file for target group " + TargetGroupsFileName + ".");
			return;
		}
		
		GameEditorVersions.WriteVersion(writer);
		
		writer.Write(targetGroups.Count);
		for(int i = 0; i < targetGroups.Count; i++) 
		{
			writer.Write(targetGroups[i].Name);
			writer.Write(targetGroups[i].targetNames.Count);
			for(int ii = 0; ii < targetGroups[i].targetNames.Count; ii++) 
			{
				writer.Write(targetGroups[i].targetNames[ii]);
			}
		}
		
		writer.Close();
	}
	
	/// <summary>
	/// Returns false if the file is missing, or if its version is newer than CURRENT_VERSION,
	/// closing the reader in that case. On success, the whole group list is replaced by the file's
	/// contents.
	/// </summary>
	public bool Load() 
	{
		MBinaryReader reader = ResourceUtils.GetVersionedFileStream(TargetGroupsFileName, "Data/TargetGroups", "bytes");

		if(reader == null)
		{
			Debug.Log("TargetGroups Editor Data: file could not be open " + TargetGroupsFileName + ".");
			return false;
		}
		
		int version = reader.ReadInt();
		if(version > GameEditorVersions.CURRENT_VERSION) 
		{
			Debug.Log("TargetGroups Editor Data: file could not be open " + TargetGroupsFileName + " because this file version is not supported by the current system.  Do you have latest?");
			reader.Close();
			return false;
		}
		
		int size = reader.ReadInt();
		targetGroups = new List<TargetGroupData>();
		for(int i = 0; i < size; i++) 
		{	
			TargetGroupData data = new TargetGroupData();
			data.Name = reader.ReadString();
			int numTargets = reader.ReadInt();
			data.targetNames = new List<string>();
			for(int ii = 0; ii < numTargets; ii++) 
			{
				data.targetNames.Add(reader.ReadString());
			}
			targetGroups.Add(data);
		}

		reader.Close();
		return true;
	}
	
	public class TargetGroupData 
	{
		public string Name;
		public List<string> targetNames;
		/// <summary>
		/// Not saved or loaded.
		/// </summary>
		public bool showData = true;
		
		public TargetGroupData()
		{
			
		}
		
	}
}

public class TargetGroupsManager {
	
	TargetGroupsEditorData data;
	
	public TargetGroupsManager()
	{
		
	}
	
	/// <summary>
	/// Any previously held data is handed back before a new instance is borrowed from the factory.
	/// </summary>
	public void Init()
	{
		CleanUp();
		
		data = (TargetGroupsEditorData)GameFactory.Instance.GetObject(GameFactoryBaseObj.GameFactoryObjIDs.eTargetGroupsEditorData, TargetGroupsEditorData.TargetGroupsFileName);
	}
	
	public void CleanUp()
	{
		if(data != null)
			GameFactory.Instance.ReturnObject(data, GameFactoryBaseObj.GameFactoryObjIDs.eTargetGroupsEditorData, TargetGroupsEditorData.TargetGroupsFileName);
	}
	
	/// <summary>
	/// Returns null before Init or when the name is unknown. Otherwise it returns the stored list
	/// itself, not a copy.
	/// </summary>
	public List<string> GetTargetGroup (string GroupName)
	{
		if(data == null)
			return null;
		
		TargetGroupsEditorData.TargetGroupData group = data.FindGroup(GroupName);
		if(group == null)
		{
			Debug.Log("TargetGroupsManager: Could not find target group for name: " + GroupName);
			return null;
		}
		
		return group.targetNames;
	}
}
