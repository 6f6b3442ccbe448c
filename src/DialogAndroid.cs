/*
 * Android dialog delegate that shows device messages as toasts through a Java helper class.
 */
using System;
using UnityEngine;

public class DialogAndroid : DialogDelegate 
{
	// Android
	AndroidJavaClass cls_Dialog = new AndroidJavaClass("com.quasadex.AppTools");
	

	public override void BringUpDeviceDialog(string title, string message, string buttonTxt) 
	{
	}

	public override void BringUpDeviceMessage(string message)
	{
        // Passes the current Unity activity to DisplayToast; any bridge exception is discarded, so
        // failures are silent.
        try {
		    using(AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer")) {
			    using(AndroidJavaObject context = jc.GetStatic<AndroidJavaObject>("currentActivity")) {
				    cls_Dialog.CallStatic("DisplayToast", message, context);
			    }
		    }
        }
        catch(Exception) {
        }
	}
}
