/*
 * Routes purchase callbacks, each carrying a single string, through a shared persistent GameObject
 * to PurchaseAndroid.PostCallback, tagged with a failed, success or canceled status.
 */
using UnityEngine;

public class PurchaseAndroidObserver : MonoBehaviour
{
	//注册observer
	public static string CreateObserver() 
	{
		// An existing object with this name is reused as it is and gets no new component. The iOS
		// observer looks up the same name, so whichever creates the object first owns it.
		GameObject o = GameObject.Find("IAPObserver_Runner");
		if (o == null)
		{
			o = new GameObject("IAPObserver_Runner");
			GameObject.DontDestroyOnLoad(o);
			if (o == null)
				return null;
			o.AddComponent<PurchaseAndroidObserver>();
		}
		
		return o.name;
	}
	//支付失败 
	public void IAPPurchaseFailed(string message)
	{
		Debug.Log("IAPPurchaseFailed: "+ message);
		PurchaseAndroid.PostCallback(message, PurchaseManager.PurchaseStatus.eFailed);
	}
	//支付成功
	public void IAPPurchaseSuccess(string message)
	{
		Debug.Log("IAPPurchaseSuccess: "+ message);
		PurchaseAndroid.PostCallback(message, PurchaseManager.PurchaseStatus.eSuccess);
	}
	//支付取消
	public void IAPPurchaseCanceled(string message)
	{
		Debug.Log("IAPPurchaseCanceled: "+ message);
		PurchaseAndroid.PostCallback(message, PurchaseManager.PurchaseStatus.eCanceled);
	}
	//没用
	public void IAPPurchasePurchasing(string message)
	{
		// Only logged; no status is posted.
		Debug.Log("IAPPurchasePurchasing: "+ message);
	}
}
