using UnityEngine;

// Tapjoy offer wall.  Once the wall has been shown, a TapjoyRunner waits for the tap points
// the user earned and hands them to _wasGivenAward.
public class TapjoyManager
{
	public delegate void TapjoyCallback(bool success, int amount);
	
	public static bool IsDisabled = false;
	
	private TapjoyDelegate mDelegate = null;
	
	public TapjoyManager()
	{
		mDelegate = new TapjoyDelegate();
	}
	
	public void ShowOffers()
	{
		if(IsDisabled)
			return;
		
		if(mDelegate.ShowOffers())
		{
			TapjoyRunner.CreateTapjoyRunner(mDelegate, OnTapPointsChecked);
		}
	}
	
	public void ShowFeaturedApp()
	{
		if(IsDisabled)
			return;
		
		mDelegate.ShowFeaturedApp();
	}
	
	private void OnTapPointsChecked(bool success, int amount)
	{
		Debug.Log("Tapjoy: tap points " + (success ? "awarded: " + amount : "none"));
	}
	
	// Tap points earned on the offer wall become gold teeth
	public static void _wasGivenAward(int amount)
	{
		if(amount <= 0)
			return;
		
		User.MainUser().AdjustHardCurrency(amount);
	}
}
