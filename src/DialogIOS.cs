/*
 * iOS delegate: dialog calls do nothing, none is ever reported open, and messages use the base
 * log.
 */
using UnityEngine;

public class DialogIOS : DialogDelegate 
{
    public override void BringUpDeviceDialog(string title, string message, string buttonTxt) 
    {
    }
	
    public override bool IsDeviceDialogOpen() 
	{
		return false;	
    }
	
    public override void CloseDeviceDialog() 
	{
	}
}
