/*
 * Shows progress by clipping a sprite. SetBar trims it from the right. ClipBackwards trims it from
 * the left and moves the sprite left by the width it lost. Start must run first to reset the
 * clipping and record the starting position and mesh bounds; until then both setters do nothing.
 */
using UnityEngine;

public class ClippedProgressBar : MonoBehaviour {
	
	public tk2dClippedSpriteSample bar;
	
	public float initialProgress = 0.0f;
	
	public bool reverseBar = false; //For the bar the runs from 0 to -1. (0 is on the left side, -1 is on the right side)
	
	public Color color { get { return bar.color; } set { bar.color = value; } }
	
	bool initialized = false;
	
	Vector3 initialPosition;
	Bounds initialBounds;
	
	void Start () {
		
		if(bar == null)
		{
			Debug.Log("ERROR: Progress bar missing bar sprite", gameObject);
			return;
		}
		
		bar.clipBottomLeft = Vector2.zero;
		bar.clipTopRight = Vector2.one;
		
		initialPosition = bar.transform.position;
		initialBounds = bar.mesh.bounds;
		
		Debug.Log(gameObject.name + " Pos: " + initialPosition + " Bounds: " + initialBounds);
		
		initialized = true;
		
		if(reverseBar)
			ClipBackwards(initialProgress);
		else
			SetBar(initialProgress);
	}
	
	public void SetBar(float percentage) {
		
		if(bar == null || !initialized)
			return;
		
		// Values outside 0 to 1 are clamped to the nearest end.
		percentage = Mathf.Clamp01(percentage);
		
		// 0.25 keeps the left quarter of the sprite.
		bar.clipTopRight = new Vector2(percentage, 1f);
	}
	
	public void ClipBackwards(float percentage) {
		
		if(bar == null || !initialized)
			return;
		
		percentage = Mathf.Clamp01(percentage);
		
		bar.clipBottomLeft = new Vector2(1-percentage, 0f);
		
		Vector3 position = initialPosition;
		// For a mesh 2 units wide at 0.25, the current width is 0.5, so the sprite moves 1.5 units
		// left, times screenScaleFactor.
		position.x -= (initialBounds.size.x - bar.mesh.bounds.size.x) * GUIManager.screenScaleFactor;
		
		bar.transform.position = position;
	}
}
