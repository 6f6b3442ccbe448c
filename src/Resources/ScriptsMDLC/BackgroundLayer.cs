/*
 * Scrolls a horizontal strip of pooled background tiles across the background camera's view,
 * taking tiles from GameFactory in the cyclic order given by tileOrderNames. Awake takes enough
 * tiles of each distinct name to cover the view width and returns them to the factory, then
 * PositionTiles lays tiles across the view. Each frame AdjustTiles moves the active tiles left by
 * scrollSpeed times deltaTime and returns tiles that leave the view. It also fills gaps on the
 * right and, while scrollLeft is set, on the left. GUIEventManager events rescale or stop the
 * speed.
 */
using UnityEngine;
using MTools;

public class BackgroundLayer : MonoBehaviour {

	public string[] tileOrderNames;
	
	public Vector3 offset; 
	public float scrollSpeed;
	
	private float defaultScrollSpeed;
	
	private MArray activeTiles;
	private int tileIndex;
	
	private bool scrollLeft = true;
	
	private bool renderEnabled = true;

	void Awake()
	{
		activeTiles = new MArray();
		
		MArray obj = new MArray();
		MArray objNames = new MArray();
		
		tileIndex = 0;
		bool isFound = false;
		
		// defaultScrollSpeed keeps the inspector value; outside InGame scrolling starts at zero
		// until ScrollSpeedModifierUpdate restores a scaled speed.
		defaultScrollSpeed = scrollSpeed;
		
		if( GUIManager.Instance.menuState != GUIManager.MenuStates.InGame )
		{
			scrollSpeed = 0.0f;
		}
		
		// objNames makes each distinct tile name handled once, however often it repeats in the
		// order.
		for( int i=0; i<tileOrderNames.Length; i++ )
		{
			isFound = false;
			for( int j=0; j<objNames.count(); j++ )
			{
				if( (string)objNames.objectAtIndex( j ) == tileOrderNames[i] )
				{
					isFound = true;
					break;
				}
			}
			
			if( isFound == true )
			{
				continue;
			}
			
			Bounds cameraWorldBounds = BackgroundManager.Instance.CameraWorldBounds;
			
			float cameraWidthScaled = cameraWorldBounds.size.x;
			
			// Bottom of the camera bounds; each tile's center is set half its height above it,
			// plus offset.y.
			float tilesOffsetY = cameraWorldBounds.center.y - cameraWorldBounds.extents.y;

			BackgroundTile tile = (BackgroundTile)GameFactory.Instance.GetObject( GameFactoryBaseObj.GameFactoryObjIDs.eBackgroundTile, tileOrderNames[i] );
			if( tile != null )
			{
				tile.transform.parent = transform;
			
				float tileOffsetY = tilesOffsetY + tile.height*0.5f + offset.y;
				
				tile.transform.position = new Vector3( tile.transform.position.x, tileOffsetY, tile.transform.position.z );
				
				obj.addObject( tile );
				objNames.addObject( tileOrderNames[i] );
				
				// E.g. a 20-wide view and 6-wide tile give 3, so the loop takes 4 more tiles
				// besides the first; a cap of 3 lowers the 3 to 2, so 3 more are taken.
				int numInstancesToLoad = (int)( cameraWidthScaled / tile.width );
				
				if( tile.maxLoadInstancesPerLayer != -1 )
				{
					if( numInstancesToLoad >= tile.maxLoadInstancesPerLayer )
					{
						numInstancesToLoad = tile.maxLoadInstancesPerLayer - 1;
					}
				}
				
				for( int j=0; j<numInstancesToLoad + 1; j++ )
				{
					BackgroundTile subTile = (BackgroundTile)GameFactory.Instance.GetObject( GameFactoryBaseObj.GameFactoryObjIDs.eBackgroundTile, tileOrderNames[i] );
					

					if( subTile != null )
					{
						subTile.transform.parent = transform;
						subTile.transform.position = new Vector3( subTile.transform.position.x, tileOffsetY, subTile.transform.position.z );
					
						obj.addObject( subTile );
					}

				}
			}
		}
		
		// Every tile taken above goes back to the factory before PositionTiles requests tiles
		// again.
		for( int i=0; i<obj.count(); i++ )
		{
			GameFactory.Instance.ReturnObject( (BackgroundTile)obj.objectAtIndex( i ), GameFactoryBaseObj.GameFactoryObjIDs.eBackgroundTile, ((BackgroundTile)obj.objectAtIndex( i )).name );
		}
		
		obj.clear();
		
		PositionTiles();
	}

	/// <summary>
	/// Subscriptions are paired with OnDisable so a disabled layer gets no scroll events.
	/// </summary>
	void OnEnable()
	{
		GUIEventManager.ScrollSpeedModifierUpdate += ScrollSpeedModifierUpdate;
		GUIEventManager.StopScroll += StopScroll;
	}
	
	void OnDisable()
	{
		GUIEventManager.ScrollSpeedModifierUpdate -= ScrollSpeedModifierUpdate;
		GUIEventManager.StopScroll -= StopScroll;
	}


	// Update is called once per frame
	void Update ()
	{
		AdjustTiles( Time.deltaTime );
	}
	
	void RemoveActiveTiles()
	{
		for( int i=0; i<activeTiles.count(); i++ )
		{
			GameFactory.Instance.ReturnObject( (BackgroundTile)activeTiles.objectAtIndex( i ), GameFactoryBaseObj.GameFactoryObjIDs.eBackgroundTile, ((BackgroundTile)activeTiles.objectAtIndex( i )).name );
		}

		activeTiles.clear();
	}
	
	/// <summary>
	/// Lays tiles edge to edge from the camera's left edge, shifted by offset, until the cursor
	/// passes the right edge. E.g. left edge -10 and width 4 give centers -8, -4, 0 and so on.
	/// tileIndex then holds the next name for AdjustTiles.
	/// </summary>
	void PositionTiles()
	{
		RemoveActiveTiles();
		
		if( tileOrderNames.Length < 0 )
		{
			return;
		}
		
		Camera worldSpaceCam = BackgroundManager.Instance.GetBackgroundCamera();
		if( worldSpaceCam == null )
		{
			return;
		}
		
		Bounds  cameraWorldBounds = BackgroundManager.Instance.CameraWorldBounds;
		
		Vector3 currentTileCenter = cameraWorldBounds.center + offset;
		currentTileCenter.x -= cameraWorldBounds.extents.x;
		
		tileIndex = 0;
		
		float rightBorderPosition = cameraWorldBounds.center.x + cameraWorldBounds.extents.x;
		while( currentTileCenter.x < rightBorderPosition )
		{
			BackgroundTile worldSpaceTile = (BackgroundTile)GameFactory.Instance.GetObject( GameFactoryBaseObj.GameFactoryObjIDs.eBackgroundTile, tileOrderNames[ tileIndex ] );
			if( worldSpaceTile == null )
			{
				break;
			}
			
			if( worldSpaceTile.renderer != null )
			{
				worldSpaceTile.renderer.enabled = renderEnabled;
			}

			worldSpaceTile.transform.parent = transform;
			activeTiles.addObject( worldSpaceTile );
				
				
			worldSpaceTile.transform.position = new Vector3( currentTileCenter.x, worldSpaceTile.transform.position.y, currentTileCenter.z );
			worldSpaceTile.transform.position += new Vector3( worldSpaceTile.width * 0.5f, 0.0f, 0.0f );
				
			currentTileCenter.x += worldSpaceTile.width;
				
			tileIndex = ( tileIndex+1 ) % tileOrderNames.Length;
		}
	}
	
	/// <summary>
	/// The right cursor starts at the rounded-up camera center x plus offset and grows to the
	/// rightmost tile edge. The left cursor starts at the center and shrinks to the leftmost tile
	/// edge. New tiles are placed outward from these cursors.
	/// </summary>
	void AdjustTiles( float deltaTime )
	{
		Bounds cameraWorldBounds = BackgroundManager.Instance.CameraWorldBounds;

		Vector3 rightTileBoundibgPosition = cameraWorldBounds.center + offset;
		rightTileBoundibgPosition.x -= cameraWorldBounds.extents.x;
		
		Vector3 leftTileBoundingPosition = rightTileBoundibgPosition;
		Vector3 tileBoundingPosition = rightTileBoundibgPosition;
		Vector3 leftmostPositionEdge = cameraWorldBounds.center + offset;
		rightTileBoundibgPosition.x += cameraWorldBounds.extents.x;
		rightTileBoundibgPosition.x = Mathf.Ceil( rightTileBoundibgPosition.x );
		
		float rightBorderPosition = cameraWorldBounds.center.x + cameraWorldBounds.extents.x;
		float leftBorderPosition = cameraWorldBounds.center.x - cameraWorldBounds.extents.x;
		
		// Update Active Tiles Position
		for( int i=0; i<activeTiles.count(); i++ )
		{
			BackgroundTile worldSpaceTile = ((BackgroundTile)activeTiles.objectAtIndex( i ));
			worldSpaceTile.transform.position -= new Vector3( scrollSpeed * deltaTime, 0.0f, 0.0f );

			tileBoundingPosition = worldSpaceTile.transform.position + new Vector3( worldSpaceTile.width*0.5f, 0.0f, 0.0f );
			if( tileBoundingPosition.x > rightTileBoundibgPosition.x )
			{
				rightTileBoundibgPosition = tileBoundingPosition;
			}
			
			if( scrollLeft == true )
			{
				leftTileBoundingPosition = worldSpaceTile.transform.position - new Vector3( worldSpaceTile.width*0.5f, 0.0f, 0.0f );
				if( leftTileBoundingPosition.x < leftmostPositionEdge.x )
				{
					leftmostPositionEdge.x = leftTileBoundingPosition.x;
				}
			}
			
			// A tile is returned when its right edge passes the left border, or, with scrollLeft,
			// its left edge is past the right border; i-- keeps the next tile from being skipped.
			if( tileBoundingPosition.x < leftBorderPosition || ( scrollLeft == true && leftTileBoundingPosition.x > rightBorderPosition ) )
			{
				activeTiles.removeObjectAtIndex( i );
				i--;
				GameFactory.Instance.ReturnObject( worldSpaceTile, GameFactoryBaseObj.GameFactoryObjIDs.eBackgroundTile, (worldSpaceTile).name );
			}
		}

		// Appends tiles from the rightmost edge until the right border is covered, continuing the
		// tileOrderNames cycle.
		while( rightTileBoundibgPosition.x < rightBorderPosition )
		{
			BackgroundTile worldSpaceTile = (BackgroundTile)GameFactory.Instance.GetObject( GameFactoryBaseObj.GameFactoryObjIDs.eBackgroundTile, tileOrderNames[ tileIndex ] );
			if( worldSpaceTile == null )
			{
				break;
			}
			
			if( worldSpaceTile.renderer != null )
			{
				worldSpaceTile.renderer.enabled = renderEnabled;
			}

			worldSpaceTile.transform.parent = transform;
			activeTiles.addObject( worldSpaceTile );
				
				
			worldSpaceTile.transform.position = new Vector3( rightTileBoundibgPosition.x, worldSpaceTile.transform.position.y, rightTileBoundibgPosition.z );
			worldSpaceTile.transform.position += new Vector3( worldSpaceTile.width * 0.5f, 0.0f, 0.0f );
				
			rightTileBoundibgPosition.x += worldSpaceTile.width;
				
			tileIndex = ( tileIndex+1 ) % tileOrderNames.Length;
		}
		
		// Add Tiles
		if( scrollLeft == true )
		{
			// The name index steps back from tileIndex by the active count, wrapped into range:
			// e.g. 3 names, tileIndex 1 and 5 tiles give -4, then -1, then 2.
			int renderOrderIndex = tileIndex - activeTiles.count();
			while( renderOrderIndex < 0 )
			{
				renderOrderIndex += tileOrderNames.Length;
			}

			while( leftmostPositionEdge.x > leftBorderPosition )
			{
				BackgroundTile worldSpaceTile = (BackgroundTile)GameFactory.Instance.GetObject( GameFactoryBaseObj.GameFactoryObjIDs.eBackgroundTile, tileOrderNames[ renderOrderIndex ] );
				if( worldSpaceTile == null )
				{
					break;
				}
				
				if( worldSpaceTile.renderer != null )
				{
					worldSpaceTile.renderer.enabled = renderEnabled;
				}

				worldSpaceTile.transform.parent = transform;
				activeTiles.addObject( worldSpaceTile );
				
				
				worldSpaceTile.transform.position = new Vector3( leftmostPositionEdge.x, worldSpaceTile.transform.position.y, leftmostPositionEdge.z );
				worldSpaceTile.transform.position -= new Vector3( worldSpaceTile.width * 0.5f, 0.0f, 0.0f );
				
				leftmostPositionEdge.x -= worldSpaceTile.width;
				
				// Recomputed because the active count grew by one, which moves the index one name
				// further back.
				renderOrderIndex = tileIndex - activeTiles.count();
				while( renderOrderIndex < 0 )
				{
					renderOrderIndex += tileOrderNames.Length;
				}
			}
		}
	}
	
	/// <summary>
	/// E.g. an inspector speed of 2 and a modifier of 0.5 give 1.
	/// </summary>
	public void ScrollSpeedModifierUpdate( float scrollSpeedModifer )
	{
		scrollSpeed = defaultScrollSpeed * scrollSpeedModifer;
	}
	
	private void StopScroll()
	{
		scrollSpeed = 0.0f;
	}
	
	/// <summary>
	/// Applies the flag to active tiles now; tiles placed later get it when they are positioned.
	/// </summary>
	public void SetRenderEnabled( bool inRenderEnabled )
	{
		if( renderEnabled == inRenderEnabled )
		{
			return;
		}
		
		renderEnabled = inRenderEnabled;
		
		for( int i=0; i<activeTiles.count(); i++ )
		{
			BackgroundTile worldSpaceTile = ((BackgroundTile)activeTiles.objectAtIndex( i ));
			if( worldSpaceTile.renderer != null )
			{
				worldSpaceTile.renderer.enabled = renderEnabled;
			}
		}
	}
}
