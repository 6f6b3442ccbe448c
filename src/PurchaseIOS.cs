/*
 * Creates or reuses the same persistent GameObject name as the Android observer and maps each
 * incoming callback to a status for PurchaseIOS.PostCallback. Purchase and retrieve results share
 * the success and failed statuses, a cancel posts eCanceled, and a restore only logs.
 */
using UnityEngine;

public class PurchaseIOSObserver : MonoBehaviour
{
	//注册observer
	public static string CreateObserver() 
	{
		GameObject o = GameObject.Find("IAPObserver_Runner");
		if (o == null)
		{
			o = new GameObject("IAPObserver_Runner");
			GameObject.DontDestroyOnLoad(o);
			if (o == null)
				return null;
			o.AddComponent<PurchaseIOSObserver>();
		}
		return o.name;
	}
	
	/// <summary>
	/// The logs in this class name the event but leave out the message itself.
	/// </summary>
	public void PurchaseFailed(string m)
	{
		Debug.Log("PurchaseFailed");
		PurchaseIOS.PostCallback(m, PurchaseManager.PurchaseStatus.eFailed);
	}
	public void PurchaseSuccess(string m)
	{
		Debug.Log("PurchaseSuccess");
		PurchaseIOS.PostCallback(m, PurchaseManager.PurchaseStatus.eSuccess);
	}
	public void PurchaseRestored(string m)
	{
		// Unlike the other handlers, a restore posts no status.
		Debug.Log("PurchaseRestored");
	}
	public void PurchaseCanceled(string m)
	{
		Debug.Log("PurchaseCanceled");
		PurchaseIOS.PostCallback(m, PurchaseManager.PurchaseStatus.eCanceled);
	}
	public void RetrieveSuccess(string m)
	{
		Debug.Log("RetrieveSuccess");
		PurchaseIOS.PostCallback(m, PurchaseManager.PurchaseStatus.eSuccess);
	}
	public void RetrieveFailed(string m)
	{
		Debug.Log("RetrieveFailed");
		PurchaseIOS.PostCallback(m, PurchaseManager.PurchaseStatus.eFailed);
	}
}
