/*
 * A plain record naming one spawn point with its velocity-magnitude and DOF ranges, zeroed by
 * default.
 */
using UnityEngine;

public class SpawnPointEditorData
{
	public string name;
	public float minVelocityMagnitude;
	public float maxVelocityMagnitude;
	
	public float minDOF;
	public float maxDOF;
	
	public SpawnPointEditorData()
	{
		name = string.Empty;
		minVelocityMagnitude = maxVelocityMagnitude = minDOF = maxDOF = 0.0f;
	}
	
}
