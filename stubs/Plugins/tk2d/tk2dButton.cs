// Stand-in for 2D Toolkit's tk2dButton: a press released over its collider sends messageName to targetObject, then ButtonPressedEvent.
using UnityEngine;

public class tk2dButton : MonoBehaviour
{
	public delegate void ButtonHandlerDelegate(tk2dButton source);
	public event ButtonHandlerDelegate ButtonPressedEvent;

	public GameObject targetObject;
	public string messageName = "";
	public string buttonDownSprite = "";
	public string buttonUpSprite = "";
	public string buttonPressedSprite = "";
	public float targetScale = 1.1f;
	public bool stayPressed;
	public bool buttonDown;

	tk2dBaseSprite mSprite;
	int mDownId = -1, mUpId = -1, mPressedId = -1;
	bool mTracking;
	bool mWasDown;
	Vector3 mRestScale;

	void Awake()
	{
		mSprite = GetComponent<tk2dBaseSprite>();
		UpdateSpriteIds();
	}

	public void UpdateSpriteIds()
	{
		if (mSprite == null)
			mSprite = GetComponent<tk2dBaseSprite>();
		if (mSprite == null)
			return;
		mDownId = IdOf(buttonDownSprite);
		mUpId = IdOf(buttonUpSprite);
		mPressedId = IdOf(buttonPressedSprite);
	}

	int IdOf(string spriteName)
	{
		return string.IsNullOrEmpty(spriteName) ? -1 : mSprite.GetSpriteIdByName(spriteName);
	}

	void ShowSprite(int id)
	{
		if (mSprite != null && id >= 0)
			mSprite.spriteId = id;
	}

	public void Press()
	{
		buttonDown = true;
		ShowSprite(mDownId);
	}

	public void UnPress()
	{
		buttonDown = false;
		ShowSprite(mUpId);
	}

	void Update()
	{
		Vector2 pos;
		if (!mTracking)
		{
			if (SpriteSupport.Began(out pos) && SpriteSupport.Hits(this, pos))
			{
				mTracking = true;
				mWasDown = buttonDown;
				mRestScale = transform.localScale;
				// The scale jumps to targetScale at once here, where 2D Toolkit's button eases to
				// it over a short time.
				transform.localScale = mRestScale * targetScale;
				Press();
			}
		}
		else if (SpriteSupport.Ended(out pos))
		{
			EndTracking();
			if (SpriteSupport.Hits(this, pos))
				Pressed();
			else if (!mWasDown || !stayPressed)
				UnPress();
		}
	}

	void OnDisable()
	{
		if (mTracking)
		{
			EndTracking();
			if (!mWasDown || !stayPressed)
				UnPress();
		}
	}

	void EndTracking()
	{
		mTracking = false;
		transform.localScale = mRestScale;
	}

	void Pressed()
	{
		ShowSprite(mPressedId);
		if (targetObject != null && !string.IsNullOrEmpty(messageName))
			targetObject.SendMessage(messageName);
		if (ButtonPressedEvent != null)
			ButtonPressedEvent(this);
		if (!stayPressed)
			UnPress();
	}
}
