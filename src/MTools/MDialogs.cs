namespace MTools
{
	public static class MDialogs
	{
		// the device's own alert, with one button
		public static void OpenDialog (string title, string message, string button)
		{
			DialogManager.MainInstance().BringUpDeviceDialog(title, message, button);
		}
	}
}
