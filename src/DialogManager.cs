using UnityEngine;

public class DialogManager
{
	private DialogManager() 
    {
    }
	
	// Singleton
	static DialogManager g_MainInstance = null;
	
	DialogDelegate deviceDialogDelegate;
	
	private void InitDelegate()
	{
		if(deviceDialogDelegate != null)
		{
			return;
		}
		
	#if UNITY_IPHONE	
		deviceDialogDelegate = new DialogIOS();
	#elif UNITY_ANDROID	
		deviceDialogDelegate = new DialogAndroid();
	#else
		deviceDialogDelegate = new DialogDelegate();
	#endif
	}
	
	public void BringUpDeviceDialog(string title, string message, string buttonTxt) 
    {
		InitDelegate();
		deviceDialogDelegate.BringUpDeviceDialog(title, message, buttonTxt);
	}
	
	public void BringUpDeviceMessage(string message)
    {
		InitDelegate();
		deviceDialogDelegate.BringUpDeviceMessage(message);
	}
	
	// Check to see if the device is currently displaying an alert to the user.
	public bool IsDeviceDialogOpen() 
	{
		if(deviceDialogDelegate == null)
		{
			return false;
		}
		
		return deviceDialogDelegate.IsDeviceDialogOpen();
    }
	
	// Close any currently displayed alerts.
	public void CloseDeviceDialog() 
	{
		if(deviceDialogDelegate == null)
		{
			return;
		}
		
		deviceDialogDelegate.CloseDeviceDialog();
    }
	
	public static DialogManager MainInstance()
	{
		if(g_MainInstance == null)
		{
			g_MainInstance = new DialogManager();
			g_MainInstance.InitDelegate();
		}
		return g_MainInstance;
	}
}
