/*
 * Holds the editor settings for an animated pivot smart bomb and reads them from a binary stream.
 * DoLoad reads the base fields first, then the pivot fields in fixed order for versions at or
 * above SMART_BOMB_PIVOT_BOMBS_VERSION_5; older data keeps the field defaults. The prefab name is
 * read here only for versions below SMART_BOMB_BASE_UPDATE_VERSION_6.
 */
using System;
using MTools;
using UnityEngine;

public class SmartBombEditorDataPivotBase : SmartBombEditorDataBase
{
	public string PrimaryAnimation = string.Empty;
	public float AnimationLength;
	public float StartAnimationTime;
	public SmartBombAnimatedPivot.TimeFrom PullTimeFrom;
	public string CameraName = string.Empty;
	public SmartBombAnimatedPivot.SmartBombAnimatedEvent[] Events = new SmartBombAnimatedPivot.SmartBombAnimatedEvent[0];
	/// <summary>
	/// X and Y are screen fractions and Z is a depth offset, converted by the
	/// SmartBombAnimatedPivot constructor.
	/// </summary>
	public Vector3 ScreenPos;

	public SmartBombEditorDataPivotBase()
	{
		this.SmartBombType = SmartBombBase.SmartBombType.eBombAnimatedPivot;
	}

	protected override void DoLoad(MBinaryReader reader, int Version)
	{
		base.DoLoad(reader, Version);
		if (GameEditorVersions.SMART_BOMB_PIVOT_BOMBS_VERSION_5 > Version)
		{
			return;
		}
		if (Version < GameEditorVersions.SMART_BOMB_BASE_UPDATE_VERSION_6)
		{
			this.PrefabName = reader.ReadString();
		}
		this.CameraName = reader.ReadString();
		this.ScreenPos.x = reader.ReadFloat();
		this.ScreenPos.y = reader.ReadFloat();
		this.ScreenPos.z = reader.ReadFloat();
		this.PrimaryAnimation = reader.ReadString();
		this.AnimationLength = reader.ReadFloat();
		this.PullTimeFrom = (SmartBombAnimatedPivot.TimeFrom)reader.ReadInt();
		// CameraName is read a second time, and this second value is the one kept; reads must stay
		// in the stream's order.
		this.CameraName = reader.ReadString();
		// An event count comes first, then each event's fields in order; managed is true only when
		// its byte equals 1.
		int num = reader.ReadInt();
		this.Events = new SmartBombAnimatedPivot.SmartBombAnimatedEvent[num];
		for (int i = 0; i < num; i++)
		{
			this.Events[i] = new SmartBombAnimatedPivot.SmartBombAnimatedEvent();
			this.Events[i].eventID = (SmartBombAnimatedPivot.AnimatedPivotEvent)reader.ReadInt();
			this.Events[i].eventTime = reader.ReadFloat();
			this.Events[i].playDataName1 = reader.ReadString();
			this.Events[i].playDataName2 = reader.ReadString();
			this.Events[i].attachToName = reader.ReadString();
			this.Events[i].interval = (float)reader.ReadInt();
			this.Events[i].managed = (reader.ReadByte() == 1);
			this.Events[i].possitionSet = (SmartBombAnimatedPivot.PossitionSet)reader.ReadInt();
		}
	}
}
