/*
 * Extends the projectile smart bomb settings with a rotation speed and a list of return point
 * names, and sets the type to boomerang in its constructor.
 */
using MTools;
using System;

/// <summary>
/// This class stores data for a smart bomb boomerang
/// </summary> 
public class SmartBombEditorDataBoomerang : SmartBombEditorDataProjectileBase
{
	public float RotateTowardsTargetSpeed;
	public string[] ReturnPointNames = new string[0];
	
	public SmartBombEditorDataBoomerang()
	{
		SmartBombType = SmartBombBase.SmartBombType.eBombBoomerang;
	}
	
	protected override void DoLoad(MBinaryReader reader, int Version)
	{
		base.DoLoad(reader, Version);
		
		RotateTowardsTargetSpeed = reader.ReadSingle();
		
		// After the base fields, the rotation speed is always read. A count-prefixed list of names
		// follows only in files at or past this version.
		if(Version >= GameEditorVersions.SMART_BOMB_BOOMERANG_UPDATE_VERSION_1)
		{
			int count = reader.ReadInt();
			
			ReturnPointNames = new string[count];
			
			for(int i=0;i<count;++i)
			{
				ReturnPointNames[i] = reader.ReadString();
			}
		}
		else
		{
			ReturnPointNames = new string[0];		
		}
	}
}
