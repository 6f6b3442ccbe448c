/*
 * Builds the selected chapter's level grid and runs its fade-in and fade-out. Init, given a parent
 * object, spawns one LevelSelectTile per level under that parent. It wires each tile's button to
 * ButtonPressed and starts AnimateIn. iTween then calls AnimationUpdate every frame and
 * AnimationComplete at the end, which enables the tile buttons. The tiles list links these steps,
 * and myGameObject is only set in Init, so the tweens must run after it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class LevelSelect : MonoBehaviour {
  //Subviews
  public tk2dSprite 			chapterIcon;
	public LevelSelectTile	    levelSelectTile;
	public GameObject			levelSelectObject;
	public tk2dTextMesh			titleObject;
	public tk2dSprite alphaScreen;
	private float alphaScreenOriginalAlpha;
	public tk2dButton			LeaderboardsButton;
	public tk2dTextMesh			ChapterTotalScoreTextMesh;
	
	private GameObject 			myGameObject;
	private Transform 			myTransform;
	
	//Positioning
	public float				colOffSet = 0.2f;
	public float				rowOffSet = 0.1f;
	public int					levelsPerRow = 4;
	
	//Important containers
	private List<LevelSelectTile> 	tiles = new List<LevelSelectTile>();
	private Transform			levelSelectParent = null;
	
	//Other
	private Hashtable 			hash = new Hashtable();
	private Vector3 			numRollPos = new Vector3(-1.379f, 1.235f, 3.5f);
	
	/// <summary>
	/// Returns the tile for a zero-based level index, or null when the index is negative or past
	/// the last tile Init built.
	/// </summary>
	public LevelSelectTile GetTile(int index) {
	    if (tiles == null ||
	        index < 0 || 
	        index >= tiles.Count )  {
	        return null;  
	    }
	
	    return tiles[index];
	     
	}

	void Awake()
	{
		myTransform = transform;
		
		// Kept at 1 or more: with 0 the inner loop in Init never advances i, and the outer while
		// never ends.
		if (levelsPerRow < 1)
			levelsPerRow = 1;
		
		// Stored so AnimationUpdate scales the backdrop alpha from zero up to this starting value,
		// not up to full opacity.
		alphaScreenOriginalAlpha = alphaScreen.color.a;
		
		if (LeaderboardsButton != null)
		    LeaderboardsButton.gameObject.SetActiveRecursively(false);
	}
	
	//Called from GUIManager.OpenLevelMenu
	public void Init(GameObject parent)
	{
		myGameObject = gameObject;
		levelSelectParent = parent.transform;

		int sel = GUIManager.Instance.selectedChapter;
		// The chapter index is zero-based but the sprite names are one-based with two digits, so
		// chapter 0 uses chapterpic_01.
		chapterIcon.spriteId = chapterIcon.GetSpriteIdByName(string.Format("chapterpic_{0}", (sel + 1).ToString("D2")));
		
		// Screen point (0,0) is the bottom-left of the UI camera's view. Only its y is used, moved
		// 0.1 lower, for the chapter icon.
		Vector3 newChapterIconPos = GUIManager.Instance.UICamera.ScreenToWorldPoint(Vector3.zero);
		float yNudge = 0.1f;
		
		float yPos = newChapterIconPos.y - yNudge;
		
		Vector3 uiIconPos = chapterIcon.transform.position;
		uiIconPos.y = yPos;
		chapterIcon.transform.position = uiIconPos;
				
		//get how many levels we need to make
		int levelTotal = ChapterManager.Instance.GetLevelsInChapters(sel);
		
		tiles.Clear();
		
		//Positioning Numbers
		//i - current level being made
		//c - current col
		//r - current row
		int i = 0;
		int c;
		int r = 0;
		while (i < levelTotal)
		{
			// cl is the tile count of the current row, so a short last row is still centered. With
			// 6 levels and 4 per row, row 0 has cl 4 and row 1 has cl 2.
			int cl = Mathf.Min(levelsPerRow, levelTotal - i);
			for (c = 0; (i < levelTotal) && (c < levelsPerRow); i++, c++)
			{
				//Get key status of current level
				int levelKeys = ChapterManager.Instance.KeysEarnedInLevel(sel,i);
				
				Vector3 pos = parent.transform.position;
				// The x offset is colOffSet*(c-(cl-1)/2) before screen scaling. For cl 4 and
				// colOffSet 0.2 the columns land at -0.3, -0.1, 0.1 and 0.3; for cl 2 they land at
				// -0.1 and 0.1.
				float mvmnt = colOffSet * (float)c + -colOffSet * (float)((cl-1)/2.0f);
				pos.x += mvmnt * GUIManager.screenScaleFactor;
				pos.y += (float)rowOffSet * (float)r * GUIManager.screenScaleFactor;
				pos.z--;
				
				LevelSelectTile o = Instantiate(levelSelectTile, pos, myTransform.rotation) as LevelSelectTile;
				
				Transform t = o.transform;
				t.localScale = GUIManager.screenScale;
				t.parent = levelSelectParent;
				
				string lvlName = string.Format("lvl_{0}", levelKeys);
				
				// With all levels unlocked, the tile gets a score of 0 instead of the saved best
				// score.
				if (ApplicationSettings.Instance.BoolWithKey("UnlockAllLevels")) {
					o.Init(i, !ChapterManager.Instance.GetLevelUnlocked(sel,i), levelKeys, 0);
				} else {
					o.Init(i, !ChapterManager.Instance.GetLevelUnlocked(sel,i), levelKeys, ChapterManager.Instance.BestScoreInLevel(sel,i));
				}
				
				tk2dButton b = o.GetComponent<tk2dButton>();
				// The one-based level number is kept in the button name; ButtonPressed parses it
				// back to the index.
				b.name = (i+1).ToString();
                b.buttonDownSprite = lvlName;
                b.buttonUpSprite = lvlName;
                b.buttonPressedSprite = lvlName;
				b.ButtonPressedEvent += this.ButtonPressed;
				
				// Locked tiles get a press scale of 1.0, so pressing one does not enlarge it.
				if (!ChapterManager.Instance.GetLevelUnlocked(sel,i))
				    b.targetScale = 1.0f;
				    
				tiles.Add(o);
			}
			r++;
		}
		
		if (!ApplicationSettings.Instance.BoolWithKey("UnlockAllLevels")) {
			ChapterTotalScoreTextMesh.text = ChapterManager.Instance.BestScoreInChapter(sel).ToString();
			ChapterTotalScoreTextMesh.Commit();
		}
		
		AnimateIn();
	}
	
	private void OnEnable()
	{
		// When scores are disabled, the leaderboards button and the chapter total are both
		// deactivated and their renderers switched off.
		if (ApplicationSettings.Instance.BoolWithKey("ScoresAndLeaderboardsDisabled")) {
		    if (LeaderboardsButton != null) {
		        LeaderboardsButton.gameObject.SetActiveRecursively(false);
		        Common.SetRendererEnabledRecursively(LeaderboardsButton.gameObject, false);
		    }
		    
		    if (ChapterTotalScoreTextMesh != null) {
		        ChapterTotalScoreTextMesh.gameObject.SetActiveRecursively(false);
		        Common.SetRendererEnabledRecursively(ChapterTotalScoreTextMesh.gameObject, false);
		    }
		}
	
		titleObject.text = ChapterManager.Instance.GetChapterName(GUIManager.Instance.selectedChapter);
		titleObject.Commit();
		// Only x and y are scaled by the screen factor; z is used as is.
		NumRoll.Instance.MoveTo(new Vector3(numRollPos.x * GUIManager.screenScaleFactor, 
		                                    numRollPos.y * GUIManager.screenScaleFactor,
		                                    numRollPos.z));
	}
	
	private void OnDisable()
	{		
		if (titleObject)
		{
			// Puts back the current chapter's name in place of the selected chapter's name set in
			// OnEnable.
			titleObject.text = ChapterManager.Instance.GetCurrentChapterName();
			titleObject.Commit();		
		}
		
		// Destroys every child of the parent given to Init, not only the tiles; the tiles list is
		// emptied on the next Init.
		if (levelSelectParent)
			foreach (Transform t in levelSelectParent)
				Destroy(t.gameObject);
		
        // First and second chapter tutorial goes away when players hit "Back"
        int sel = GUIManager.Instance.selectedChapter;
        if (sel == 0) { 
            ZombieTossTutorial.Instance.Trigger(ZombieTossTutorial.Instance.FirstChapterMenuClosedToMenuTrigger);
        } else if (sel == 1) {
            ZombieTossTutorial.Instance.Trigger(ZombieTossTutorial.Instance.SecondChapterMenuClosedToMenuTrigger);
        }
	}
	
	void AnimateIn()
	{
		// hash is shared with AnimateOut and is cleared first so that no keys from the other tween
		// remain.
		hash.Clear();
		
		hash["time"] = 0.25f;
		hash["easetype"] = iTween.EaseType.linear;
		hash["from"] = 0.0f;
		hash["to"] = 1.0f;
		hash["oncomplete"] = "AnimationComplete";
		hash["oncompletetarget"] = myGameObject;
		hash["onupdate"] = "AnimationUpdate";
		hash["onupdatetarget"] = myGameObject;
		
		// iTween tweens a value from 0 to 1 over 0.25 seconds, sends each value to AnimationUpdate
		// by name on this object, then calls AnimationComplete.
		iTween.ValueTo(myGameObject, hash);
		// Applies the start value at once, so the tiles are already hidden before the tween's
		// first update.
		AnimationUpdate((float)hash["from"]);
	}
	
	/// <summary>
	/// Runs the same tween from 1 to 0; when it completes, the menu state returns to chapter
	/// select.
	/// </summary>
	void AnimateOut()
	{
		hash.Clear();
		
		hash["time"] = 0.25f;
		hash["easetype"] = iTween.EaseType.linear;
		hash["from"] = 1.0f;
		hash["to"] = 0.0f;
		hash["oncomplete"] = "AnimationOutComplete";
		hash["oncompletetarget"] = myGameObject;
		hash["onupdate"] = "AnimationUpdate";
		hash["onupdatetarget"] = myGameObject;
		
		iTween.ValueTo(myGameObject, hash);
		AnimationUpdate((float)hash["from"]);
	}
	
	void AnimationUpdate(float val)
	{
		foreach (LevelSelectTile lv in tiles)
			lv.AnimationUpdate(val);
			
		Color c = alphaScreen.color;
		// For example, an original alpha of 0.8 and a val of 0.5 give 0.4.
		c.a = alphaScreenOriginalAlpha * val;
		alphaScreen.color = c;
	}
	
	void AnimationComplete()
	{
		// Enables each tile's button, which the tile's Init turned off, so a level can only be
		// picked after the fade-in.
		foreach (LevelSelectTile lv in tiles)
			lv.AnimationComplete();
		
		int sel = GUIManager.Instance.selectedChapter;
		if (sel == 0) { 
            ZombieTossTutorial.Instance.Trigger(ZombieTossTutorial.Instance.FirstChapterMenuOpenedTrigger);
        } else if (sel == 1) {
            ZombieTossTutorial.Instance.Trigger(ZombieTossTutorial.Instance.SecondChapterMenuOpenedTrigger);
        }
	}
	
	void AnimationOutComplete()
	{
	    GUIManager.Instance.menuState = GUIManager.MenuStates.ChapterSelect;
	}
	
	GameObject CreateObject(GameObject prefab, Vector3 position, Quaternion rotation, Transform parent)
	{
		GameObject o = Instantiate(prefab, position, rotation) as GameObject;
		o.transform.parent = parent;
		
		return o;
	}
	
	void ButtonPressed(tk2dButton b)
	{
		int sel = GUIManager.Instance.selectedChapter;
		
		// Button 3 maps to level index 2. Locked levels raise no event.
		int levelID = System.Convert.ToInt32(b.name) - 1;
		
		if (ChapterManager.Instance.GetLevelUnlocked(sel, levelID))
		    GUIEventManager.levelSelected(levelID);
	}
	
	private void OpenLeaderboards() {
	}
}
