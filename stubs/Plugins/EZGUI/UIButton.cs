// Stand-in for EZ GUI's UIButton and POINTER_INFO: on release over its collider it sends methodToInvoke to scriptWithMethodToInvoke.
using UnityEngine;

public struct POINTER_INFO
{
	public enum INPUT_EVENT { RELEASE }
}

public class UIButton : AutoSpriteControlBase
{
	public MonoBehaviour scriptWithMethodToInvoke;
	public string methodToInvoke = "";
	public POINTER_INFO.INPUT_EVENT whenToInvoke = POINTER_INFO.INPUT_EVENT.RELEASE;

	bool mPressed;

	void Update()
	{
		Vector2 pos;
		if (!mPressed)
		{
			mPressed = SpriteSupport.Began(out pos) && SpriteSupport.Hits(this, pos);
		}
		else if (SpriteSupport.Ended(out pos))
		{
			mPressed = false;
			if (SpriteSupport.Hits(this, pos) && scriptWithMethodToInvoke != null && !string.IsNullOrEmpty(methodToInvoke))
				scriptWithMethodToInvoke.SendMessage(methodToInvoke);
		}
	}
}
