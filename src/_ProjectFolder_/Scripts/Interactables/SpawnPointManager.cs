/*
 * Keeps an inspector-filled list of spawn point transforms, reached through a singleton that is
 * found in the scene or created on first use. At start the markers' renderers are hidden. Callers
 * pick a point by index, by name or at random, and these lookups return null when nothing fits.
 */
using UnityEngine;

public class SpawnPointManager : MonoBehaviour
{
	// Serializable Clas for inspector to show struct of SpawnPoints
	[System.Serializable]
	public class SpawnPoint  
	{
		public Transform transform;
	}
	
	// array that holds all SpawnPoints for game
	public SpawnPoint[] spawnPoints;
	
	
	// setup singleton
	private static SpawnPointManager instance = null;
	public static SpawnPointManager Instance
	{
		get
		{
			// The cached instance is looked up in the scene first; only if none exists is a new
			// GameObject with this component created and a log written.
			if ( instance == null )
			{
				instance = FindObjectOfType( typeof( SpawnPointManager ) ) as SpawnPointManager;
			}
			
			if ( instance == null )
			{
				GameObject container = new GameObject( "SpawnPointManager" );
				instance = container.AddComponent( typeof( SpawnPointManager ) ) as SpawnPointManager;
				Debug.Log( "Could not locate an SpawnPointManager object. \n SpawnPointManager was Generated Automaticly." );
			}
			
			return instance;
		}
	}
	
	void OnApplicationQuit() 
	{
		// Clears the cached reference so a later Instance access searches or creates again.
		instance = null;
	}
	
	void Start()
	{
		if ( spawnPoints == null )
			return;
		
		int spawnCount = spawnPoints.Length;
		for ( int spawnIndex = 0; spawnIndex < spawnCount; spawnIndex ++ )
		{
			Transform spawnPoint = spawnPoints[ spawnIndex ].transform;
			if ( spawnPoint == null )
				continue;
			
			GameObject spawnObject = spawnPoint.gameObject;
			if ( spawnObject == null )
				continue;
			
			// Hides the first renderer found on the marker or its children so markers do not show
			// during play; entries with no transform or renderer are left as they are.
			Renderer objectRenderer = spawnObject.GetComponentInChildren< Renderer >();
			if ( objectRenderer == null )
				continue;
			
			objectRenderer.enabled = false;
		}
	}
	
	
	
	
	// returns Spawn Points; Null if not found
	public SpawnPoint GetSpawnPointByIndex( int index )
	{
		if ( spawnPoints == null )
			return null;
		
		SpawnPoint tSpawnPoint = null;
		if ( index < 0 || index >= spawnPoints.Length )
		{
			Debug.Log( "SpawnPointManager : no spawn point at index " + index + " exists." );
		}
		else
		{
			tSpawnPoint = spawnPoints[index];	
		}
		
		return tSpawnPoint;
	}
	
	// returns Spawn Points; Null if not found
	public SpawnPoint GetSpawnPointByName( string name )
	{
		if ( spawnPoints == null )
			return null;
		
		SpawnPoint tSpawnPoint = null;
		for ( int i = 0 ; i < spawnPoints.Length; i ++ )
		{
			// Exact, case-sensitive match on the transform name; the first match wins when names
			// repeat.
			if ( spawnPoints[i].transform.name.Equals( name ) )
			{
				tSpawnPoint = spawnPoints[i];
				break;
			}
		}		
		
		if ( tSpawnPoint == null )
		{
			Debug.Log( "SpawnPointManager : no spawn point with name " + name + " exists." );
		}
		
		return tSpawnPoint;
	}
	
	// returns a Random Spawn Points
	public SpawnPoint GetRandomSpawnPoint()
	{
		if ( spawnPoints == null || spawnPoints.Length == 0 )
			return null;
		
		// The integer overload of Random.Range excludes the upper bound, so the index always falls
		// inside the array.
		int index = UnityEngine.Random.Range( 0, spawnPoints.Length );		
		return spawnPoints[index];
	}
	
	// returns list of all spawn point names
	public string[] GetSpawnPointNames()
	{
		if ( spawnPoints == null )
			return null;
		
		string[] spawnNames = new string[ spawnPoints.Length ];
		
		for ( int i = 0; i < spawnPoints.Length; i ++ )
		{
			if ( spawnPoints[i].transform != null )
			{
				spawnNames[i] = spawnPoints[i].transform.name;
			}
			else
			{
				// An entry with no transform gets an empty name, keeping each name at the same
				// index as its spawn point.
				spawnNames[i] = string.Empty;
			}
		}
		
		return spawnNames;
	}
}
