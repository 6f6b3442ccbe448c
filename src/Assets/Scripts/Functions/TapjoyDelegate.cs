using UnityEngine;

// Platform side of Tapjoy.  This base is used where there is no Tapjoy: nothing opens and no tap points come back.
public class TapjoyDelegate {
	
	// returns true if the offer wall was opened
	public virtual bool ShowOffers() {
		Debug.Log("Tapjoy: offer wall not available");
		return false;
	}
	
	public virtual void ShowFeaturedApp() {
		Debug.Log("Tapjoy: featured app not available");
	}
	
	// true while the tap point balance is still being fetched
	public virtual bool IsCheckingForTapPoint() {
		return false;
	}
	
	// tap points awarded by the last check
	public virtual int TapPointAwardAmount() {
		return 0;
	}
}
