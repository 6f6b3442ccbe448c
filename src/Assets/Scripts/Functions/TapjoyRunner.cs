/*
 * Polls a TapjoyDelegate through one shared runner object, checking every half second of real
 * time. Once the delegate stops checking, it reports the award to TapjoyManager and the optional
 * callback, then destroys itself. If the check is still running after 60 seconds, it destroys
 * itself without reporting anything. A repeated create call while a runner exists restarts the
 * timeout and replaces the callback, but keeps the first delegate.
 */
using UnityEngine;

public class TapjoyRunner : MonoBehaviour {
    
	private static TapjoyRunner OnlyRunner = null;
	
	private TapjoyDelegate mDelegate = null;
	private TapjoyManager.TapjoyCallback mCallback = null;
	private float mLastTime = 0.0f;
	private float mStartTime = 0.0f;
	
    public static void CreateTapjoyRunner(TapjoyDelegate del, TapjoyManager.TapjoyCallback obj) {
		if (del == null) return;
		if (OnlyRunner != null) {
			OnlyRunner.mStartTime = Time.realtimeSinceStartup;
		} else {
			GameObject g = new GameObject("TapjoyRunner");
			OnlyRunner = g.AddComponent<TapjoyRunner>();
			OnlyRunner.mDelegate = del;
			OnlyRunner.mLastTime = Time.realtimeSinceStartup;
			OnlyRunner.mStartTime = OnlyRunner.mLastTime;
		}
		OnlyRunner.mCallback = obj;
    }
	
	private void Update() {
		if (mDelegate == null) return;
		// Throttles polling to at most once every 0.5 seconds.
		if ((Time.realtimeSinceStartup - mLastTime) < 0.5) return;
		
		if (!mDelegate.IsCheckingForTapPoint()) {
			// got it!
			int awardAmount = mDelegate.TapPointAwardAmount();
			TapjoyManager._wasGivenAward(awardAmount);
			if (mCallback != null) {
				// An award of zero is reported as a failure.
				mCallback(awardAmount != 0, awardAmount);			
			}
			
			// we're done, so remove this object
			Destroy(this.gameObject);
			OnlyRunner = null;
		} else {
			mLastTime = Time.realtimeSinceStartup;
			if ((Time.realtimeSinceStartup - mStartTime) > 60.0) {
				// something went wrong, so remove this object
				Destroy(this.gameObject);
				OnlyRunner = null;
			}
		}
	}
	
}
