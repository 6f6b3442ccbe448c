/*
 * Overrides the three delegate methods with empty bodies, so each call does nothing.
 */
using UnityEngine;

public class MobclixIOS : MobclixDelegate 
{
    public override void Init()
	{		
	}

	public override void OpenMoblixBanner()
    {		
	}	
	
	public override void CloseMobclixBanner()
	{		
	}
}
