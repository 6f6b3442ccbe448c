/*
 * Drives one chapter tile in a chapter menu. SetInfo fills in the name, sprite, button sprites,
 * lock state and keys-required text, and hooks the button. A press sends the chapter index, parsed
 * back from the button's name, to GUIEventManager. OnEnable hides the lock and best-score objects
 * until EnsureLocked and EnsureBestScore show them again. SetDifferenceFromCenter shrinks and
 * fades the tile by its distance from the centre. ChapterMenuInfo holds a serializable sprite and
 * title pair.
 */
using UnityEngine;

[System.Serializable]
public class ChapterMenuInfo
{
	public	string	sprite			= null;
	public	string	title			= null;
}

public class ChapterMenuTitleObj : MonoBehaviour {
	public 	tk2dSprite		sprite		= null;
	public 	tk2dTextMesh	textMesh	= null;
	public  GameObject		lockObjects	= null;
	public  tk2dTextMesh	keysRequiredTextMesh = null;
	public	GameObject		bestScoreObj		= null;

	GameObject[]			optionalObjects;

	bool					unlocked	= false;
	/// <summary>
	/// -1 means there is no best score. EnsureBestScore hides the score display for any negative
	/// value.
	/// </summary>
	int						bestScore	= -1;
	
	public float				initialScaleFactor	= 0.8f;
	public float				initialFadeFactor	= 0.2f;
	
	public 	tk2dButton		button	{ get; private set; }
	
	void Awake() 
	{
		button = GetComponentInChildren<tk2dButton>();
		// Clamped so the alpha that SetDifferenceFromCenter derives stays within 0..1.
		initialFadeFactor = Mathf.Clamp01(initialFadeFactor);
		optionalObjects = new GameObject[2]{ lockObjects, bestScoreObj };
	}

	void OnEnable()
	{
		foreach(GameObject o in optionalObjects)
		{
			if(o.active)
			{
				o.SetActiveRecursively(false);
			}
		}
		
		// With scores disabled, the best-score object also has its renderers turned off, not just
		// deactivated.
		if(ApplicationSettings.Instance.BoolWithKey("ScoresAndLeaderboardsDisabled"))
		{
			if(bestScoreObj != null)
			{
				bestScoreObj.SetActiveRecursively(false);
				Common.SetRendererEnabledRecursively(bestScoreObj, false);
			}
		}
	}

	public void SetInfo(string chapterName, string spriteName, int chapter, int inBestScore)
	{
		
		if(null == chapterName)
		{
			// Index 0 becomes "Chapter 1".
			chapterName = "Chapter " + (chapter+1);
		}
		
		gameObject.name = chapterName;
		sprite.spriteId = sprite.GetSpriteIdByName(spriteName); 
		button.buttonDownSprite = spriteName;
		button.buttonUpSprite = spriteName;
		button.buttonPressedSprite = spriteName;
		
		unlocked = ChapterManager.Instance.GetChapterUnlocked(chapter);
		EnsureLocked();
		
		if(!ChapterManager.Instance.GetChapterUnlocked(chapter))
		{
			keysRequiredTextMesh.text = ChapterManager.Instance.GetChapterKeysRequired(chapter).ToString ();
			keysRequiredTextMesh.Commit();
		}
		
		// The button's name carries the chapter index, which ButtonPressed converts back to an
		// int.
		button.name = chapter.ToString();
		button.ButtonPressedEvent += this.ButtonPressed;
		textMesh.text = chapterName;
		textMesh.Commit();
		
		bestScore = inBestScore;
	}
	
	public void EnsureLocked()
	{
		// The lock visuals are shown while the chapter is locked, and are toggled only when that
		// differs.
		if(lockObjects.active != !unlocked)
		{
			lockObjects.SetActiveRecursively(!unlocked);
		}
	}
	
	public void EnsureBestScore()
	{
		if(bestScore < 0)
		{
		    if(bestScoreObj.gameObject.active)
		    {
				bestScoreObj.gameObject.SetActiveRecursively(false);
		    }
		}
		else
		{
		    if(!bestScoreObj.gameObject.active)
		    {
				bestScoreObj.gameObject.SetActiveRecursively(true);
		    }
			
			tk2dTextMesh bestScoreMesh = bestScoreObj.GetComponentInChildren<tk2dTextMesh>();
			if(bestScoreMesh != null)
			{
				bestScoreMesh.text = bestScore.ToString();
				bestScoreMesh.Commit();
			}
			else
			{
				bestScoreObj.gameObject.SetActiveRecursively(false);
			}
		}
	}
	
	public void SetDifferenceFromCenter(float distance, float defaultOffset)
	{
		float f = Mathf.Abs(distance);
			
		if(Mathf.Abs(distance) >= defaultOffset)
		{
			// At or beyond defaultOffset the minimum scale and fade apply. A defaultOffset of 0
			// always lands here, so the division below never sees zero.
			sprite.gameObject.transform.localScale = Vector3.one * initialScaleFactor;
			lockObjects.transform.localScale = Vector3.one * initialScaleFactor;
			Color c = textMesh.color;
			c.a = 1 * initialFadeFactor;
			// The mesh is committed only when alpha changes, which avoids a rebuild on every call.
			if(textMesh.color.a != c.a)
			{
				textMesh.color = c;
				textMesh.Commit();
			}
		}
		else
		{
			// p runs from 1 at the centre to 0 at the offset. For example, offset 100, distance
			// 50, scale factor 0.8 and fade 0.2 give p=0.5, scale 0.9 and alpha 0.6.
			float p = (defaultOffset - f) / defaultOffset;
			Vector3 s = Vector3.one * (initialScaleFactor + Mathf.Lerp(0, 1-initialScaleFactor, p));
			sprite.gameObject.transform.localScale = s;	
			lockObjects.transform.localScale = s;
			Color c = textMesh.color;
			c.a = 1 * (initialFadeFactor + Mathf.Lerp(0, 1-initialFadeFactor, p));
			if(textMesh.color.a != c.a)
			{
				textMesh.color = c;
				textMesh.Commit();
			}
		}
		
	}
	
	
	void ButtonPressed(tk2dButton b)
	{
		GUIEventManager.chapterButtonHit(System.Convert.ToInt32(b.name));
	}
}
