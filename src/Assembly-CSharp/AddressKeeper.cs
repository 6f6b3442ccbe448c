/*
 * Keeps store, review, social and promo links in PlayerPrefs and mirrors them into public static
 * string fields. The static constructor writes a default for each missing key and then loads the
 * fields. RequestAddresses sends at most one request per 86400 seconds after the last success.
 * DownloadComplete stores only entries whose key is whitelisted and whose url has an allowed
 * scheme, then records the time and reloads the fields. New values reach the fields only through
 * LoadAddresses, so readers see them only after that reload.
 */
using UnityEngine;
using System.Text;
using MTools;

public static class AddressKeeper
{	
	/// <summary>
	/// Created on the first RequestAddresses call that passes the throttle, then reused for later
	/// requests.
	/// </summary>
	static DownloadManager mDownloadManager = null;
	
	public static string AmazonStoreAddress;
	public static string AmazonReviewAddress;
	public static string AmazonReviewHtml;
	public static string GoogleReviewAddress;
	public static string GoogleStoreAddress;
	public static string GoogleStoreHtml;
	public static string iPhoneReviewAddress;
	public static string iPhoneStoreAddress;
	public static string iPhoneStoreHtml;
	public static string FacebookAddress;
	public static string TwitterAddress;
	public static string PromoAddress;
    public static string AmazonPromoAddress;

	/// <summary>
	/// Timestamp of the last successful download, persisted under "AK_AddrReq"; PlayerPrefs.GetInt
	/// returns 0 when the key was never set.
	/// </summary>
	public static int LastSuccessAddressRequest;
	
	/// <summary>
	/// Keys a server response may overwrite; "AK_AddrReq" is absent, so a response cannot reset the
	/// throttle timestamp.
	/// </summary>
	private static readonly string[] LinkKeys =
	{
		"AK_AmazonStore",
		"AK_AmazonStoreReview",
		"AK_AmazonStoreHttp",
		"AK_GoogleStore",
		"AK_GoogleStoreReview",
		"AK_GoogleStoreHttp",
		"AK_iPhoneStore",
		"AK_iPhoneStoreReview",
		"AK_iPhoneStoreHttp",
		"AK_Facebook",
		"AK_Twitter",
		"AK_Promo",
		"AK_AmazonPromo"
	};
	
	private static bool IsLinkKey(string key)
	{
		// Array.IndexOf uses Equals, so a key must match exactly, case included.
		return key != null && System.Array.IndexOf(LinkKeys, key) >= 0;
	}
	
	private static readonly string[] LinkSchemes = { "http", "https", "market", "itms-apps" };
	
	private static bool IsLinkAddress(string val)
	{
		System.Uri uri;
		return System.Uri.TryCreate(val, System.UriKind.Absolute, out uri) && System.Array.IndexOf(LinkSchemes, uri.Scheme) >= 0;
	}
	
	/// <summary>
	/// Runs once before the first member access; existing keys are left alone, so downloaded links
	/// survive restarts.
	/// </summary>
	static AddressKeeper()
	{
		if (!PlayerPrefs.HasKey("AK_AmazonStore"))
		{
			PlayerPrefs.SetString("AK_AmazonStore","http://www.amazon.com/gp/mas/dl/android?p=com.examplestudio.zombietoss");
		}
		if (!PlayerPrefs.HasKey("AK_AmazonStoreReview"))
		{
			PlayerPrefs.SetString("AK_AmazonStoreReview","http://www.amazon.com/gp/mas/dl/android?p=com.examplestudio.zombietoss");
		}
		if (!PlayerPrefs.HasKey("AK_AmazonStoreHttp"))
		{
			PlayerPrefs.SetString("AK_AmazonStoreHttp",@"http://www.amazon.com/gp/mas/dl/android?p=com.examplestudio.zombietoss");
		}
		if (!PlayerPrefs.HasKey("AK_GoogleStore"))
		{
			PlayerPrefs.SetString("AK_GoogleStore","market://details?id=com.examplestudio.zombietoss");
		}
		if (!PlayerPrefs.HasKey("AK_GoogleStoreReview"))
		{
			PlayerPrefs.SetString("AK_GoogleStoreReview","market://details?id=com.examplestudio.zombietoss");
		}
		if (!PlayerPrefs.HasKey("AK_GoogleStoreHttp"))
		{
			PlayerPrefs.SetString("AK_GoogleStoreHttp","market://details?id=com.examplestudio.zombietoss");
		}
		if (!PlayerPrefs.HasKey("AK_iPhoneStore"))
		{
			PlayerPrefs.SetString("AK_iPhoneStore","itms-apps://ax.itunes.apple.com/WebObjects/MZStore.woa/wa/viewContentsUserReviews?type=Purple+Software&id=APP_STORE_ID");
		}
		if (!PlayerPrefs.HasKey("AK_iPhoneStoreReview"))
		{
			PlayerPrefs.SetString("AK_iPhoneStoreReview","itms-apps://ax.itunes.apple.com/WebObjects/MZStore.woa/wa/viewContentsUserReviews?type=Purple+Software&id=APP_STORE_ID");
		}
		if (!PlayerPrefs.HasKey("AK_iPhoneStoreHttp"))
		{
			PlayerPrefs.SetString("AK_iPhoneStoreHttp","itms-apps://ax.itunes.apple.com/WebObjects/MZStore.woa/wa/viewContentsUserReviews?type=Purple+Software&id=APP_STORE_ID");
		}
		if (!PlayerPrefs.HasKey("AK_Facebook"))
		{
			PlayerPrefs.SetString("AK_Facebook","http://www.facebook.com");
		}
		if (!PlayerPrefs.HasKey("AK_Twitter"))
		{
			PlayerPrefs.SetString("AK_Twitter","http://www.twitter.com");
		}
		if (!PlayerPrefs.HasKey("AK_Promo"))
		{
			PlayerPrefs.SetString("AK_Promo","http://promo.example/global/view/top/index.html");
		}
        if (!PlayerPrefs.HasKey("AK_AmazonPromo"))
        {
            PlayerPrefs.SetString("AK_AmazonPromo", "http://www.amazon.com/s/ref=bl_sr_mobile-apps?_encoding=UTF8&field-brandtextbin=Example%20Publisher%2C%20Inc.&node=2350149011");
        }
		// Loading after seeding gives every field a value even on first launch.
		LoadAddresses();
	}
	
	/// <summary>
	/// The only place the public fields are assigned, so it must run after any PlayerPrefs change.
	/// </summary>
	private static void LoadAddresses()
	{
		AmazonStoreAddress = PlayerPrefs.GetString("AK_AmazonStore");
		AmazonReviewAddress = PlayerPrefs.GetString("AK_AmazonStoreReview");
		AmazonReviewHtml = PlayerPrefs.GetString("AK_AmazonStoreHttp");
		
		GoogleStoreAddress = PlayerPrefs.GetString("AK_GoogleStore");
		GoogleReviewAddress = PlayerPrefs.GetString("AK_GoogleStoreReview");
		GoogleStoreHtml = PlayerPrefs.GetString("AK_GoogleStoreHttp");
		
		iPhoneStoreAddress = PlayerPrefs.GetString("AK_iPhoneStore");
		iPhoneReviewAddress = PlayerPrefs.GetString("AK_iPhoneStoreReview");
		iPhoneStoreHtml = PlayerPrefs.GetString("AK_iPhoneStoreHttp");
		
		FacebookAddress = PlayerPrefs.GetString("AK_Facebook");
		TwitterAddress = PlayerPrefs.GetString("AK_Twitter");
		
		PromoAddress = PlayerPrefs.GetString("AK_Promo");
        AmazonPromoAddress = PlayerPrefs.GetString("AK_AmazonPromo");
        LastSuccessAddressRequest = PlayerPrefs.GetInt("AK_AddrReq");
	}
	
	public static void RequestAddresses()
	{
		// For example, a last success at 1,000,000 and a current stamp of 1,050,000 give 50,000,
		// which is under 86400, so no request is sent.
		if (MTime.ConstantTimeStamp() - LastSuccessAddressRequest < 86400L)
		{
			return;
		}
		
		if (mDownloadManager == null)
		{
			mDownloadManager = new DownloadManager();
		}
		
		MDictionary reqDict = new MDictionary(1);
		reqDict.addValue("{\"action\" : { \"name\" : \"retrieveGameLinks\", \"gameId\" : \"GAME_ID_PLACEHOLDER\"}}", "data");
		// DownloadComplete receives the result under the name "DownloadAddresses".
		mDownloadManager.AddDownload("DownloadAddresses", @"http://203.0.113.10/sgp", DownloadComplete, null, reqDict, null, DownloadManager.DownloadChanel.Default, false, 60f);
	}
	
	private static void DownloadComplete(string name, bool wasSuccess, DownloadHandler handler)
	{
		// On failure nothing is stored and the timestamp is unchanged, so the next call is not
		// throttled.
		if (wasSuccess)
		{
			MDictionary dict = handler.DownloadData();
			
			// Each missing level of the data, links path returns early, again leaving the
			// timestamp untouched.
			if (dict == null)
			{
				return;
			}
			dict = (MDictionary)dict.objectWithKey("data");
			if (dict == null)
			{
				return;
			}
			MArray arr = (MArray)dict.objectWithKey("links");
			if (arr == null)
			{
				return;
			}
			
			int i, count = arr.count();
			string key = null;
			string val = null;
			MDictionary newLink = null;
			MObject newObj = null;
			for (i = 0; i < count; i++)
			{
				newLink = (MDictionary)arr.objectAtIndex(i);
				key = null;
				val = null;
				// Entries lacking a key, a whitelisted key, a url or an allowed scheme are skipped
				// individually without stopping the loop.
				newObj = (MObject)newLink.objectWithKey("key");
				if (newObj == null)
				{
					continue;
				}
				key = newObj.valueAsString();
				if (!IsLinkKey(key))
				{
					continue;
				}
				newObj = (MObject)newLink.objectWithKey("url");
				if (newObj == null)
				{
					continue;
				}
				val = newObj.valueAsString();
				if (!IsLinkAddress(val))
				{
					continue;
				}
				
				// Only PlayerPrefs changes here; the fields stay stale until LoadAddresses below.
				PlayerPrefs.SetString(key, val);
			}
			
			// Set even when no entry passed the checks, so an empty links array still delays the
			// next request by a day.
			LastSuccessAddressRequest = (int)MTime.ConstantTimeStamp();
			PlayerPrefs.SetInt("AK_AddrReq", LastSuccessAddressRequest);
			LoadAddresses();
		}
	}
}
