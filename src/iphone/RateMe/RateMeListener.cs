/*
 * Handles the results of the rate-me prompt: success grants two hard currency and logs an event,
 * while cancel only logs.
 */
using UnityEngine;

public class RateMeListener : MonoBehaviour
{
	public RateMeListener()
	{
		
	}
	
	public void OnRateMeSuccess(string msg)
	{
		Debug.Log("OnRateMeSuccess");
		User.MainUser().AdjustHardCurrency(2);
		Analytics.LogEvent("RateMeUp");
	}
	
	public void OnRateMeCancel(string msg)
	{
		Debug.Log("OnRateMeCancel");
		Analytics.LogEvent("RateMeCancel");
	}
}
