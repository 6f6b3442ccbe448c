using System;
using UnityEngine;

// Kicks the blade back toward the camera when the weapon hits, then lets it settle again.
[Serializable]
public class WeaponRecoil
{
	public enum RecoilType
	{
		RecoilOnMove,
		RecoilOnCut,
	}

	public RecoilType recoilType = RecoilType.RecoilOnMove;
	public float recoilDistance = 0.5f;	// how far the blade comes back toward the camera
	public float recoilTime = 0.2f;		// real seconds for the kick and the return

	bool mIsRecoiling = false;
	float mRecoilStartTime = 0.0f;

	public void ActivateRecoil()
	{
		mIsRecoiling = true;
		mRecoilStartTime = Time.realtimeSinceStartup;
	}

	public void Reset()
	{
		mIsRecoiling = false;
	}

	// Offset to add to the blade's distance from the camera this frame.
	public float UpdateRecoilPossition()
	{
		if( !mIsRecoiling )
		{
			return 0.0f;
		}

		float t = recoilTime > 0.0f ? ( Time.realtimeSinceStartup - mRecoilStartTime ) / recoilTime : 1.0f;
		if( t >= 1.0f )
		{
			mIsRecoiling = false;
			return 0.0f;
		}

		return -recoilDistance * Mathf.Sin( t * Mathf.PI );
	}
}
