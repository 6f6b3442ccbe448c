/*
 * Shows one key goal: a key sprite plus either the meat requirement and a currency reward, or a
 * lit key once earned. A caller sets the reward flag with RewardEarned and configures the display
 * with KeyEarned. AnimateReward acts only if both flags are set: it lights the key, pulses its
 * scale through a two-leg value tween, and flies the reward group to the cash display. The arrival
 * callback of that flight pays out the currency and hides the group.
 */
using UnityEngine;
using System.Collections;

public class KeyDisplay : MonoBehaviour
{
	public tk2dSprite keySprite;
	public tk2dTextMesh resourceText;
	
	public GameObject rewardObjects;
	private tk2dSprite[] rewardSprites;
	private tk2dTextMesh[] rewardTextMeshes;
	public tk2dTextMesh rewardValueText;
	
	/// <summary>
	/// Alpha for the unearned key; SetKeyColor changes only alpha and keeps the sprite's RGB.
	/// </summary>
	private static float grayKeyAlpha = 0.3f;
	/// <summary>
	/// Mid gray tint that GrayOutRewards applies to every cached sprite and text mesh.
	/// </summary>
	private static Color grayedOut = new Color(84f / 255f, 84f / 255f, 84f / 255f);
	/// <summary>
	/// Peak of the key pulse: scale goes from 1 up to 1.75 and back to 1, each leg 0.25 s.
	/// </summary>
	private static float keyFullScale = 1.75f;
	
	private bool keyEarned;
	private bool rewardEarned;
	
	private Vector3 initialKeyPos;
	private Vector3 initialRewardPos;
	
	private int currencyReward;
	
	private Hashtable rewardMoveHash = new Hashtable();
	private Hashtable keyScaleHash = new Hashtable();
	
	/// <summary>
	/// Tells KeyScaleComplete which leg just finished; AnimateReward sets it true before starting
	/// the upward leg.
	/// </summary>
	private bool keyScalingUp = true;
	
	private void Awake()
	{
		initialKeyPos = keySprite.transform.position;
		// Collected once over this whole object, so children added later are not tinted by
		// GrayOutRewards.
		rewardSprites = GetComponentsInChildren<tk2dSprite>();
		rewardTextMeshes = GetComponentsInChildren<tk2dTextMesh>();
		initialRewardPos = rewardObjects.transform.position;
		
		iTween.Init(rewardObjects);
		iTween.Init(keySprite.gameObject);
		
		// Callbacks are sent by name to this object, so KeyScaleUpdate and KeyScaleComplete must
		// keep these names.
		keyScaleHash["onupdate"] = "KeyScaleUpdate";
		keyScaleHash["onupdatetarget"] = gameObject;
		keyScaleHash["oncomplete"] = "KeyScaleComplete";
		keyScaleHash["oncompletetarget"] = gameObject;
		keyScaleHash["time"] = 0.25f;
		keyScaleHash["easetype"] = iTween.EaseType.linear;
	}
	
	private void OnEnable()
	{
		// Undoes any earlier fly-to-cash move so the reward group reappears where it started.
		rewardObjects.transform.position = initialRewardPos;
	}
	
	private void OnDisable()
	{
		// Stops an in-flight reward move, so its completion callback, and the cash payout in it,
		// does not run if the display is disabled mid-flight.
		iTween.Stop(rewardObjects);
	}
	
	public void KeyEarned(bool bKeyEarned, int meatRequirement, int rewardValue)
	{
		keySprite.transform.position = initialKeyPos;
		SetKeyColor(false);
		currencyReward = rewardValue;
		
		rewardValueText.text = rewardValue.ToString();
		rewardValueText.Commit();

		GrayOutRewards(true);
		
		keyEarned = bKeyEarned;
		// Key already earned with no new reward: hide the requirement and reward and show the lit
		// key. Every other case shows the requirement, reward and unlit key, including a new
		// reward that AnimateReward will then play.
		if(keyEarned && !rewardEarned)
		{
			if(resourceText.transform.parent.gameObject.active)
			{
				resourceText.transform.parent.gameObject.SetActiveRecursively(false);
			}
			
			if(rewardObjects.active)
			{
				rewardObjects.SetActiveRecursively(false);
			}
			keySprite.spriteId = keySprite.GetSpriteIdByName("eg_key_on");
		}
		else
		{
			if(!resourceText.transform.parent.gameObject.active)
			{
				resourceText.transform.parent.gameObject.SetActiveRecursively(true);
			}
			
			resourceText.text = meatRequirement.ToString();
			
			if(!rewardObjects.active)
			{
				rewardObjects.SetActiveRecursively(true);
			}
			keySprite.spriteId = keySprite.GetSpriteIdByName("eg_key_off");
		}
		resourceText.Commit();
	}
	
	public void RewardEarned(bool earned)
	{
		rewardEarned = earned;
	}
	
	private void GrayOutRewards(bool gray)
	{
		// Reactivates the reward group before tinting; KeyEarned may hide it again right after.
		if(!rewardObjects.active)
		{
			rewardObjects.SetActiveRecursively(true);
		}
		
		Color newColor = Color.white;
		if(gray)
		{
			newColor = grayedOut;
		}
		
		foreach(tk2dSprite sprite in rewardSprites)
		{
			sprite.color = newColor;
		}
		
		foreach(tk2dTextMesh textMesh in rewardTextMeshes)
		{
			textMesh.color = newColor;
		}
	}
	
	public void AnimateReward()
	{
		// Needs both KeyEarned(true, ...) and RewardEarned(true).
		if(!keyEarned)
		{
			return;
		}
		
		if(!rewardEarned)
		{
			return;
		}
		
		AudioManager.Play("key_earned");
		
		keySprite.spriteId = keySprite.GetSpriteIdByName("eg_key_on");
		Vector3 currentKeyPos = keySprite.transform.position;
		keySprite.transform.position = currentKeyPos;
		SetKeyColor(true);
		keyScalingUp = true;
		keyScaleHash["from"] = 1f;
		keyScaleHash["to"] = keyFullScale;
		iTween.ValueTo(keySprite.gameObject, keyScaleHash);
		
		NumRoll.Instance.AddKey();
		
		// Keeps the reward group's own z, so only x and y change. Speed is in units per second, so
		// the flight time grows with distance.
		rewardMoveHash["position"] = new Vector3(NumRoll.Instance.cashDisplay.transform.position.x, NumRoll.Instance.cashDisplay.transform.position.y, rewardObjects.transform.position.z);
		rewardMoveHash["oncomplete"] = "RewardMoveComplete";
		rewardMoveHash["oncompletetarget"] = gameObject;
		rewardMoveHash["easetype"] = iTween.EaseType.linear;
		rewardMoveHash["speed"] = 1f;
		iTween.MoveTo(rewardObjects, rewardMoveHash);
	}
	
	private void RewardMoveComplete()
	{
		// Credits the value stored by the latest KeyEarned, and only on arrival.
		NumRoll.Instance.AddCash(currencyReward);
		
		if(rewardObjects.active)
		{
			rewardObjects.SetActiveRecursively(false);
		}
	}

	private void SetKeyColor(bool bright)
	{
		Color newColor = keySprite.color;
		if(bright)
		{
			newColor.a = 1f;
		}
		else
		{
			newColor.a = grayKeyAlpha;
		}
		keySprite.color = newColor;
	}
	
	private void KeyScaleUpdate(float val)
	{
		keySprite.scale = new Vector3(val, val, 1.0f);
	}
	
	private void KeyScaleComplete()
	{
		// The first completion reverses the tween from 1.75 back to 1; the second snaps the scale
		// to exactly one.
		if(keyScalingUp)
		{
			keyScalingUp = false;
			keyScaleHash["from"] = keyFullScale;
			keyScaleHash["to"] = 1f;
			iTween.ValueTo(keySprite.gameObject, keyScaleHash);
		}
		else
		{
			keySprite.scale = Vector3.one;
		}
	}
}
