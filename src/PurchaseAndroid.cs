using UnityEngine;

public class PurchaseAndroid : PurchaseDelegate
{
	private static PurchaseManager.PurchaseStatusRemote sCallback = null;
	
	//Google Play billing is not in this build: the purchase fails
	public override bool PurchaseProduct(string productID, PurchaseManager.PurchaseStatusRemote callback)
	{
		sCallback = callback;
		Debug.Log("PurchaseAndroid: billing not available, " + productID);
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
