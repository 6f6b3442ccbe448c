using UnityEngine;

public class PurchaseAmazon : PurchaseDelegate
{
	//Amazon in-app purchasing is not in this build: the purchase fails
	public override bool PurchaseProduct(string productID, PurchaseManager.PurchaseStatusRemote callback)
	{
		Debug.Log("PurchaseAmazon: billing not available, " + productID);
		if (callback != null)
		{
			callback(PurchaseManager.PurchaseStatus.eFailed, productID);
		}
		return false;
	}
}
