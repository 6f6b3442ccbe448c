using UnityEngine;

// Platform side of the Mobclix banner (MobclixIOS on iOS).  This base is the platform without banners.
public class MobclixDelegate 
{
    public virtual void Init()
	{
		Debug.Log("Mobclix: banners not available");
	}

	public virtual void OpenMoblixBanner()
    {
	}
	
	public virtual void CloseMobclixBanner()
	{
	}
}
