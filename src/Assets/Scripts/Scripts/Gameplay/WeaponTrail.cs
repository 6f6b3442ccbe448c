/*
 * Keeps a newest-first list of shank and tip positions, each with an absolute real-time death
 * time. DoUpdate must be called every frame: it drops expired segments and then adds one while
 * emitting is on. WeaponSlashTrail extends every live segment, and GoAway stops emitting and
 * empties the trail.
 */
using UnityEngine;
using System.Collections.Generic;

// The streak left behind the blade: the last shank/tip positions, each fading after its life time.
public class WeaponTrail : MonoBehaviour
{
	public string trailShader;
	public Texture trailTexture;
	public float segmentLifeTime = 0.15f;
	public float slashLifeTime = 0.4f;	// how long the slash that cut something stays
	public int maxSegments = 20;

	struct TrailSegment
	{
		public Vector3 shank;
		public Vector3 tip;
		public float dieTime;
	}

	Material mMaterial;
	bool mEmit = false;
	List<TrailSegment> mSegments = new List<TrailSegment>();

	public void SetMaterial( Material m )
	{
		mMaterial = m;
	}

	public void SetTexture( Texture t )
	{
		if( mMaterial != null )
		{
			mMaterial.mainTexture = t;
		}
	}

	public void Emit( bool bEnable )
	{
		mEmit = bEnable;
	}

	public void DoUpdate( Vector3 shankPos, Vector3 tipPos )
	{
		float now = Time.realtimeSinceStartup;
		mSegments.RemoveAll( s => s.dieTime <= now );

		if( mEmit )
		{
			TrailSegment seg = new TrailSegment();
			seg.shank = shankPos;
			seg.tip = tipPos;
			seg.dieTime = now + segmentLifeTime;
			// The newest segment goes to index 0, so the trim drops the oldest; with maxSegments
			// 20, the 21st insert removes the last entry.
			mSegments.Insert( 0, seg );
			if( mSegments.Count > maxSegments )
			{
				mSegments.RemoveRange( maxSegments, mSegments.Count - maxSegments );
			}
		}
	}

	public void WeaponSlashTrail()
	{
		float dieTime = Time.realtimeSinceStartup + slashLifeTime;
		for( int i = 0 ; i < mSegments.Count ; ++i )
		{
			TrailSegment seg = mSegments[ i ];
			// Max keeps a segment that already outlives the slash from being shortened.
			seg.dieTime = Mathf.Max( seg.dieTime, dieTime );
			mSegments[ i ] = seg;
		}
	}

	public void GoAway()
	{
		mEmit = false;
		mSegments.Clear();
	}
}
