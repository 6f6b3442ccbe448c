using UnityEngine;

// Billing answered by the platform's store through its observer (PostCallback).  No store is in this build: the purchase fails.
public class PurchaseRemoteDelegate : PurchaseDelegate
{
	private static PurchaseManager.PurchaseStatusRemote sCallback = null;
	
	public override bool PurchaseProduct(string productID, PurchaseManager.PurchaseStatusRemote callback)
	{
		sCallback = callback;
		Debug.Log(GetType().Name + ": billing not available, " + productID);
		PostCallback(productID, PurchaseManager.PurchaseStatus.eFailed);
		return false;
	}
	
	public static void PostCallback(string productID, PurchaseManager.PurchaseStatus status)
	{
		PurchaseManager.PurchaseStatusRemote callback = sCallback;
		sCallback = null;
		if (callback != null)
		{
			callback(status, productID);
		}
	}
}
