using UnityEngine;

// Debug aid: outlines every box collider on this object and its children in the scene view.
public class DrawBoxColliders : MonoBehaviour
{
	void OnDrawGizmos()
	{
		Vector3[] corners = new Vector3[ 8 ];
		foreach( BoxCollider box in GetComponentsInChildren<BoxCollider>() )
		{
			Vector3 e = box.size * 0.5f;
			for( int i = 0 ; i < 8 ; ++i )
			{
				Vector3 c = new Vector3( ( i & 1 ) != 0 ? e.x : -e.x, ( i & 2 ) != 0 ? e.y : -e.y, ( i & 4 ) != 0 ? e.z : -e.z );
				corners[ i ] = box.transform.TransformPoint( box.center + c );
			}
			for( int i = 0 ; i < 8 ; ++i )
			{
				for( int bit = 1 ; bit < 8 ; bit <<= 1 )
				{
					if( ( i & bit ) == 0 )
					{
						Gizmos.DrawLine( corners[ i ], corners[ i | bit ] );
					}
				}
			}
		}
	}
}
