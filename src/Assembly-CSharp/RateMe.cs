/*
 * Opens a native Android rating dialog through a Java plugin, choosing the review link by
 * PurchaseManager.storeType; any exception is only logged.
 */
using System;
using UnityEngine;
using MTools;
using MTools.MCommon;

public static class RateMe
{
	public static void ShowRateMeDialog(string Message, string Title)
	{
		try
		{
			var plugin = new AndroidJavaClass ("com.quasadex.AppTools");
			plugin.CallStatic("ShowRateMeDialogWithURL", Message, Title, 
								(PurchaseManager.storeType == StoreType.Amazon) ? AddressKeeper.AmazonReviewAddress : AddressKeeper.GoogleReviewAddress,
								"Zombie Toss");
		}
		catch(Exception exc)
		{
			Debug.Log ("RateMe: Error:" + exc.Message);
		}
	}
}
