/*
 * One level tile: Init fills in its number, lock, keys and score, and parks it above its place
 * with its button off. AnimationUpdate then fades, scales and slides it into place, and
 * AnimationComplete turns the button on.
 */
using UnityEngine;

public class LevelSelectTile : MonoBehaviour {
  public tk2dTextMesh levelTextMesh;
  public tk2dSprite lockSprite;
  public tk2dSprite keySprite;
  public tk2dSprite background;
  public tk2dTextMesh highScoreTextMesh;
  
  public tk2dButton button;
	
	private Transform myTransform;
	public Vector3 		originalPosition;
	private float 			offset;
	
	private tk2dSprite[] sprites = new tk2dSprite[3];
	private tk2dTextMesh[] textMeshes = new tk2dTextMesh[2];
	
	
	public void Init(int level, bool locked, int keys, int highScore)
	{
		myTransform = transform;
		
		// Stays off until AnimationComplete, so the tile can't be pressed while it animates in.
		button.enabled = false;
		
		sprites[0] = background;
		sprites[1] = lockSprite;
		sprites[2] = keySprite;
		
		textMeshes[0] = levelTextMesh;
		textMeshes[1] = highScoreTextMesh;
		
		offset = 1.0f * GUIManager.screenScaleFactor;
		originalPosition = myTransform.position;
		// originalPosition is taken before this lift. AnimationUpdate moves the tile from
		// originalPosition.y + offset at val 0 down to originalPosition.y at val 1.
		myTransform.Translate(0, offset, 0);
		
		levelTextMesh.text = (level + 1).ToString("D2");
		levelTextMesh.Commit();
		
		highScoreTextMesh.text = highScore.ToString();
		highScoreTextMesh.Commit();
		highScoreTextMesh.gameObject.SetActiveRecursively(!locked);
		
		lockSprite.renderer.enabled = locked;
		
		// Zero or negative keys hide the key icon, and 1 to 3 pick lvlselect_key01 to 03. 4 or
		// more keep the prefab's key sprite and background.
		if (keys <= 0) 
		{
			keySprite.renderer.enabled = false;
		} else if (keys > 0 && keys < 4) 
		{
			keySprite.spriteId = keySprite.GetSpriteIdByName(string.Format("lvlselect_key0{0}", keys));
		}
		
		if (keys >= 0 && keys < 4)
		{
			background.spriteId = background.GetSpriteIdByName(string.Format("lvl_{0}", keys));
		}
	}
	
	public void AnimationUpdate(float val)
	{
		foreach (tk2dSprite s in sprites)
		{
			Color c = s.color;
			c.a = val;
			s.color = c;
			s.scale = new Vector3(val, val, 1);
		}

		foreach (tk2dTextMesh t in textMeshes)
		{
			Color c = t.color;
			c.a = val;
			t.color = c;
			t.scale = new Vector3(val, val, 1);
			t.Commit();
		}
		
		// With a screenScaleFactor of 1 and a val of 0.5, the tile sits 0.5 above its original y.
		myTransform.position = new Vector3(originalPosition.x, originalPosition.y + offset - val * GUIManager.screenScaleFactor, originalPosition.z);
	}
	
	public void AnimationComplete()
	{
		button.enabled = true;
	}
}
