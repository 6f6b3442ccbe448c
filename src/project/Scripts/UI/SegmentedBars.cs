/*
 * Builds a row of sprite segments from one prefab and shows the first N as "on" and the rest as
 * "off". Awake looks up both sprite IDs on the prefab and spawns the segments; SetSegments swaps
 * their sprites, and UpdateBarSize destroys and rebuilds them at a new count.
 */
using System.Collections.Generic;
using UnityEngine;

public class SegmentedBars : MonoBehaviour
{
	public tk2dSprite barPrefab;
	public string onSprite = "on";
	public string offSprite = "off";
	public int segments = 3;
	public Vector3 offset = Vector3.zero;
	
	private List<tk2dSprite> sprites = new List<tk2dSprite>();
	
	private int onSpriteId;
	private int offSpriteId;
	
	private Transform myTransform;
	
	private void Awake()
	{
		myTransform = transform;
		
		// The IDs are resolved only once here, so changing onSprite or offSprite after Awake does
		// not affect SetSegments.
		onSpriteId = barPrefab.GetSpriteIdByName(onSprite);
		offSpriteId = barPrefab.GetSpriteIdByName(offSprite);
		
		CreateSegments();
	}
	
	public void SetSegments(int segmentsOn)
	{
		for(int i=0; i<sprites.Count; i++) {
			// With 3 segments and segmentsOn 2, indexes 0 and 1 turn on and index 2 turns off. A
			// value of 0 or less turns all off, and a value above the count turns all on.
			if(i<segmentsOn) {
				sprites[i].spriteId = onSpriteId;
			} else {
				sprites[i].spriteId = offSpriteId;
			}
		}
	}
	
	public void UpdateBarSize(int newSize) {
		DestroySegments ();
		segments = newSize;
		CreateSegments();
	}
	
	private void CreateSegments()
	{
		for(int i=0; i<segments; i++) {
			tk2dSprite newBar = Instantiate(barPrefab, myTransform.position, Quaternion.identity) as tk2dSprite;
			
			Transform barTransform = newBar.transform;
			barTransform.parent = myTransform;
			// Segment i sits i offsets from the parent, so an offset of (0.5,0,0) puts the third
			// segment at local x 1.0.
			barTransform.localPosition+=(float)i*offset;

			sprites.Add (newBar);
		}
	}
	
	private void DestroySegments() {
		for(int i=0; i<sprites.Count; ++i) {
			Destroy(sprites[i].gameObject);
		}
		sprites.Clear ();
	}
}
