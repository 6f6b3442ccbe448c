/*
 * Lays out a three-part sprite strip (a Begin piece, a Mid section and an End piece) along one
 * axis so that the whole strip matches a requested length. Awake resolves the three objects and
 * their PackedSprite components. Start first spreads the pieces apart with Unstack, then applies
 * menuSize through SetDesiredSize. SetDesiredSize clamps the length and calls ScaleMenu, which
 * moves Begin and End outward and stretches Mid by a scale factor. The tempBegin, tempMid,
 * tempDifference and tempScale fields carry values between these steps. Each resize then refreshes
 * currentSize and pushes the new Width/Height to a child UIButton or to a BoxCollider.
 */
using UnityEngine;
using System.Collections.Generic;

public class ScalableArea : MonoBehaviour
{
	
	/// <summary>
	/// The target length along the layout axis in local units. SetDesiredSize raises it to at least
	/// minSize, and the tiled layout rewrites it to the exact length its tiles cover.
	/// </summary>
	public float menuSize;
	/// <summary>
	/// When true, the size goes to a child UIButton through SetSize instead of a BoxCollider on
	/// this object.
	/// </summary>
	public bool button;
	
	//Vertical : true means Vertically oriented. false means Horizontally oriented.
	public bool vertical = true;
	
	private bool isMiddleTiled;
	
	//Reference to your sprites, if null, the script looks for the child objects named Begin, Mid and End.
	public GameObject begin;
	public GameObject mid;
	public GameObject end;
	
	/// <summary>
	/// Cached by Awake. Every size calculation reads height or width from these sprites, so they
	/// must resolve before Start runs.
	/// </summary>
	private PackedSprite beginSprite;
	private List<PackedSprite> midSprites;
	private PackedSprite endSprite;
	private UIButton uiButton;
	
	BoxCollider scaleCollider = new BoxCollider();
	
	private float minSize;
	/// <summary>
	/// Holds the value from the last SetDesiredSize call and stays 0 until that call.
	/// </summary>
	public float GetMinSize {
		get {
			return minSize;
		}
	}
	
	/// <summary>
	/// currentSize is the summed length before the next ScaleMenu call. ScaleMenu stretches by the
	/// difference between it and menuSize.
	/// </summary>
	private float currentSize;
	private float currentMidSize;
	
	/// <summary>
	/// Makes Start run Unstack before the first resize. Nothing in this class sets it to false.
	/// </summary>
	private bool stacked = true;
	
	private float tempBegin;
	private float tempMid;
	private float tempDifference;
	private float tempScale;
	
	/// <summary>
	/// An explicitly assigned object or sprite is kept. Only missing ones are looked up, and a
	/// failed lookup only logs, so later steps can still hit null references.
	/// </summary>
	private void Awake()
	{
		useGUILayout = false; // this is recommended to avoid slow OnGUI calls
		
		//Checks for the Begin, Mid and End objects
		if(begin == null)
		{
			if(transform.Find("Begin") != null)
			{
				begin = transform.Find("Begin").gameObject;
			}
			else
			{
				Debug.Log("Begin not connected properly, and could not be found!");
			}
		}
		
		if(mid == null)
		{
			if(transform.Find("Mid") != null)
			{
				mid = transform.Find("Mid").gameObject;
			}
			else
			{
				Debug.Log("Mid not connected properly, and could not be found!");
			}
		}
		
		if(end == null)
		{
			if(transform.Find("End") != null)
			{
				end = transform.Find("End").gameObject;
			}
			else
			{
				Debug.Log("End not connected properly, and could not be found!");
			}
		}
		//End Checks
		
		if(beginSprite == null)
		{
			if(begin != null)
			{
				if(begin.GetComponent<PackedSprite>())
				{
					beginSprite = begin.GetComponent<PackedSprite>();
				}
				else
				{
					Debug.Log("Begin's PackedSprite doesn't exits, or could not be found!");
				}
			}
		}
		
		if(midSprites == null)
		{
			if(mid != null)
			{
				// Non-tiled mode keeps the single sprite on Mid. Otherwise GetComponentsInChildren
				// collects every sprite under Mid, including Mid's own.
				midSprites = new List<PackedSprite>();
				if(isMiddleTiled == false)
				{
					if(mid.GetComponent<PackedSprite>())
					{
						midSprites.Add(mid.GetComponent<PackedSprite>());
					}
					else
					{
						Debug.Log("Mid's PackedSprite(s) doesn't exits, or could not be found!");
					}
				} else {
					PackedSprite[] tempMidSprites = mid.GetComponentsInChildren<PackedSprite>();
					foreach(PackedSprite sprite in tempMidSprites)
					{
						midSprites.Add(sprite);
					}
				}
			}
		}
		
		if(endSprite == null)
		{
			if(end != null)
			{
				if(end.GetComponent<PackedSprite>())
				{
					endSprite = end.GetComponent<PackedSprite>();
				}
				else
				{
					Debug.Log("End's PackedSprite doesn't exits, or could not be found!");
				}
			}
		}
		
		// The button is looked up here only when the button flag is set. UpdateBoxCollider
		// searches for it again on each call.
		if(button && uiButton == null)
		{
			if(gameObject.GetComponentInChildren<UIButton>())
			{
				uiButton = gameObject.GetComponentInChildren<UIButton>();
			}
			else
			{
				Debug.Log("UIButton doesn't exits, or could not be found!");
			}
		}
	}
	
	private void Start()
	{
		if(stacked == true)
		{
			// Unstack must run before SetDesiredSize, because ScaleMenu compares against the
			// currentSize that Unstack computes.
			Unstack();
		}
		SetDesiredSize(menuSize);
	}
	
	private void ScaleMenu()
	{
		tempMid = CalculateMid();
		// Example: begin 20, mid 40 and end 20 give currentSize 80. With menuSize 120 the
		// difference is 40 and tempScale is 40/40 = 1, so Mid's scale goes from 1 to 2 and Begin
		// and End each move 20 outward.
		tempDifference = menuSize - currentSize;
		tempScale = tempDifference/tempMid;
		if(vertical == true)
		{
			//vertical
			
			if(isMiddleTiled == false)
			{
				begin.transform.localPosition = new Vector3(begin.transform.localPosition.x, begin.transform.localPosition.y + (tempDifference/2f), begin.transform.localPosition.z);
				end.transform.localPosition = new Vector3(end.transform.localPosition.x, end.transform.localPosition.y - (tempDifference/2f), end.transform.localPosition.z);
				
				// The scale step is added, not multiplied, because CalculateCurrentMidSize takes
				// the summed sprite size times the current scale. Adding difference/mid therefore
				// grows the Mid section by exactly the difference.
				mid.transform.localScale += new Vector3(0f,tempScale,0f);
			}
		} else {
			//horizontal
			
			begin.transform.localPosition = new Vector3(begin.transform.localPosition.x - (tempDifference/2f), begin.transform.localPosition.y, begin.transform.localPosition.z);
			end.transform.localPosition = new Vector3(end.transform.localPosition.x + (tempDifference/2f), end.transform.localPosition.y, end.transform.localPosition.z);
			
			mid.transform.localScale += new Vector3(tempScale,0f,0f);
		}
		
		// The vertical tiled layout skips both the stretch and the recount, so its size comes only
		// from Unstack.
		if(vertical == false)
		{//horizontal
			CalculateCurrentSize();
		} else if (isMiddleTiled == false) {//vertical
			CalculateCurrentSize();
		}
	}
	
	private void Unstack()
	{
		//Unstacked means the Mid sprite is all the way to the "End" sprite. So the middle sprite is at the bottom most of the button.
		
		tempBegin = CalculateBegin();
		tempMid = CalculateMid();
		// Each side moves by half of Begin plus half of the whole Mid section. For example, Begin
		// 20 and Mid 40 give an offset of 30 up for Begin and 30 down for End.
		tempDifference = tempBegin/2f + tempMid/2f;
		
		if(vertical == true)
		{
			begin.transform.localPosition = new Vector3(begin.transform.localPosition.x, begin.transform.localPosition.y + tempDifference  , begin.transform.localPosition.z);
			end.transform.localPosition = new Vector3(end.transform.localPosition.x, end.transform.localPosition.y - (tempDifference), end.transform.localPosition.z);
			
			if(isMiddleTiled)
			{
				//beginSprite.height + endSprite.height + midSprites.height < N = vertical size
				float height = menuSize - beginSprite.height - endSprite.height;
				// height is the length left for tiles after Begin and End. For example, menuSize
				// 100 with Begin and End at 20 each leaves 60.
				int midCount = 0;
				int midTotalCount = midSprites.Count;
				
				while(height > 0)
				{
					if(midSprites.Count <= 0)
						break;
					
					if(midCount >= midSprites.Count)
					{
						// Clones cycle through the original tiles as templates by index modulo the
						// original count, and each clone starts at the previous tile's transform.
						// With two originals, tile 2 copies tile 0 and tile 3 copies tile 1.
						PackedSprite sprite =(PackedSprite)Instantiate(midSprites[midCount%midTotalCount], midSprites[midCount-1].transform.position, midSprites[midCount-1].transform.rotation);
						PackedSprite[] childrenSprites = sprite.gameObject.GetComponentsInChildren<PackedSprite>();
						bool hasParent = true;
						
						// The loop keeps the first sprite found and destroys the objects of the
						// rest, so nested sprites copied from the template do not add extra tiles.
						foreach(PackedSprite childSprite in childrenSprites)
						{
							if(hasParent)
							{
								hasParent = false;
							} else {
								Destroy(childSprite.gameObject);
							}
						}
						
						sprite.transform.parent = midSprites[0].transform;
						sprite.transform.localScale = midSprites[midCount-1].transform.localScale;
						midSprites.Add(sprite);
					}
					
					height -= midSprites[midCount].height;
					
					midCount++;
				}
				
				// After the loop, height is zero or negative, so menuSize grows to fit whole
				// tiles. With 60 to fill and tiles of 25, three tiles leave -15, and menuSize
				// becomes 115.
				menuSize = menuSize - height;
				
				
				
				// Drops tiles that are left over from earlier content and no longer needed. The
				// loop removes and destroys one tile per pass until the list length equals
				// midCount.
				while(midCount < midSprites.Count)
				{
					PackedSprite sprite = midSprites[midCount];
					midSprites.Remove(sprite);
					Destroy(sprite.gameObject);
				}
				
				
				
				tempBegin = CalculateBegin();
				tempMid = CalculateMid();
				// Places Begin's centre half its height below the top of a span of menuSize
				// centred on the origin. For 115 and 20 that is 57.5 - 10 = 47.5.
				tempDifference = menuSize * 0.5f - beginSprite.height *0.5f;
				height = menuSize - beginSprite.height - endSprite.height;
				midCount = 0;
				
				begin.transform.localPosition = new Vector3(0, tempDifference, begin.transform.localPosition.z);
				
				while(height > 0)
				{
					if(midSprites.Count <= 0)
						break;
					
					if(midCount == 0)
					{
						midSprites[midCount].transform.localPosition = begin.transform.localPosition - new Vector3(0f, CalculateBegin()*0.5f + midSprites[midCount].height*0.5f, 0f);
					} else if (midCount == 1) {
						midSprites[midCount].transform.localPosition = midSprites[midCount].transform.localPosition - new Vector3(0f, midSprites[midCount-1].height, 0f);
					} else {
						midSprites[midCount].transform.localPosition = midSprites[midCount-1].transform.localPosition - new Vector3(0f, midSprites[midCount-1].height, 0f);
					}
					height -= midSprites[midCount].height;
					
					midCount++;
				}
				
				
				// End goes half of its height plus half of the last tile's height below that tile.
				// With no tiles it goes below Begin instead. With more than one tile, End is
				// parented to the first tile so that it shares the same local space.
				if(midCount == 1)
				{
					end.transform.localPosition = midSprites[midCount-1].transform.localPosition - new Vector3(0, midSprites[midCount-1].height*0.5f + endSprite.height*0.5f, 0);
				} else if (midCount > 1) {
					end.transform.parent = midSprites[0].transform;
					end.transform.localPosition = midSprites[midCount-1].transform.localPosition - new Vector3(0, midSprites[midCount-1].height*0.5f + endSprite.height*0.5f, 0);
				} else {
					end.transform.localPosition = beginSprite.transform.localPosition - new Vector3(0, beginSprite.height*0.5f + endSprite.height*0.5f, 0);
				}
			}
		} else {
			begin.transform.localPosition = new Vector3(begin.transform.localPosition.x - tempDifference  , begin.transform.localPosition.y, begin.transform.localPosition.z);
			end.transform.localPosition = new Vector3(end.transform.localPosition.x + (tempDifference), end.transform.localPosition.y, end.transform.localPosition.z);
		}
		CalculateCurrentSize();
	
	}
	
	//CalculateSize, itterates through the whole list so it's quite slow. Use it sparsely.
	private void CalculateCurrentSize()
	{
		// Mid has to be recomputed first because it folds in Mid's current scale.
		CalculateCurrentMidSize();
		
		if(vertical == true)
		{
			currentSize = beginSprite.height + currentMidSize + endSprite.height;
		} else {
			currentSize = beginSprite.width + currentMidSize + endSprite.width;
		}
		
		// This branch builds the collider only when it is missing and not in button mode, because
		// UpdateBoxCollider repeats the same check.
		if(scaleCollider == null)
		{
			SetupBoxCollider();
		}
		UpdateBoxCollider();
	}
	
	private void CalculateCurrentMidSize()
	{
		currentMidSize = CalculateMid()*CalculateMidScale();
	}
	
	private void CalculateMinSize()
	{
		// Counts Begin's size twice instead of adding End, so Begin 20 and Mid 40 give a minimum
		// of 80.
		minSize = (CalculateBegin()*2) + CalculateMid();
	}
	
	//Returns the size of the first tile.
	private float CalculateBegin()
	{
		if(vertical == true)
		{
			return beginSprite.height;
		} else {
			return beginSprite.width;
		}
	}
	
	//Returns the size of all Mid tiles together.
	private float CalculateMid()
	{
		// Adds up the raw size of every Mid tile without scale. CalculateCurrentMidSize applies
		// the scale separately.
		float totalMidSize = 0;
		if(vertical == true)
		{
			foreach(PackedSprite sprite in midSprites)
			{
				totalMidSize += sprite.height;
			}
		} else {
			foreach(PackedSprite sprite in midSprites)
			{
				totalMidSize += sprite.width;
			}
		}
		
		return totalMidSize;
	}
	
	//This Multiplies the size of the "Mid" sprites. Which shouldn't be used, but ya never know.
	private float CalculateMidScale()
	{
		// Only the first tile's scale is read and used for the whole section. An empty list falls
		// through to 1.
		if(vertical == true)
		{
			if(midSprites.Count > 0)
				return midSprites[0].transform.localScale.y;
		} else {
			if(midSprites.Count > 0)
				return midSprites[0].transform.localScale.x;
		}
		return 1;
	}
	
	private void SetupBoxCollider()
	{
		scaleCollider = gameObject.AddComponent<BoxCollider>();
	}
	
	private void UpdateBoxCollider()
	{
		if(button == true)
		{
			UIButton ui = gameObject.GetComponentInChildren<UIButton>();
			ui.SetSize(Width(), Height());
		} else {
			if(scaleCollider == null)
			{
				SetupBoxCollider();
			}
			
			if(scaleCollider != null)
			{
				// The depth is fixed at 1. Only the two face dimensions follow the layout.
				scaleCollider.size = new Vector3(Width(),Height(),1);
			}
		}
	}
	
	public void SetDesiredSize(float inDesiredSize)
	{
		CalculateMinSize();
		
		// Requests below the minimum are raised to it. For example, 50 becomes 80 when the minimum
		// is 80.
		if(inDesiredSize < minSize)
		{
			menuSize = minSize;
		} else {
			menuSize = inDesiredSize;
		}
		
		ScaleMenu();
	}
	
	public float Width()
	{
		if (vertical)
		{
			// The cross-axis size is the first tile's width, or 0 when there are no tiles.
			return midSprites.Count > 0 ? midSprites[0].width : 0;
		}
		else
		{
			return menuSize;
		}
	}
	
	public float Height()
	{
		if (vertical)
		{
			return menuSize;
		}
		else
		{
			// The horizontal cross-axis size is the sum of all tile heights, not the largest one.
			float total = 0;
			
			foreach (PackedSprite sprite in midSprites)
			{
				total += sprite.height;
			}
			
			return total;
		}
	}
	
}
