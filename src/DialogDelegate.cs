using UnityEngine;

/// <summary>
/// Fallback for other platforms: dialogs and messages only go to the Unity log, and no dialog ever
/// counts as open.
/// </summary>
public class DialogDelegate 
{
    public virtual void BringUpDeviceDialog(string title, string message, string buttonTxt) 
    {
		Debug.Log("Dialog: " + title + " : " + message);	
    }
	
    public virtual void BringUpDeviceMessage(string message)
    {
		Debug.Log("Dialog: " + message);	
    }

	// Check to see if the device is currently displaying an alert to the user.
    public virtual bool IsDeviceDialogOpen() 
	{
		return false;	
	}

	// Close any currently displayed alerts.
    public virtual void CloseDeviceDialog() 
	{
	}
}
