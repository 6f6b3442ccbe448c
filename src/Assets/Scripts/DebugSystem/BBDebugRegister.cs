using UnityEngine;

// Picks which debug window the bug button opens: one for the menu, one for the game.
public static class BBDebugRegister {

	private static BBDebugBaseWindow sMenuWindow = null;
	private static BBDebugBaseWindow sGameWindow = null;
	
	public static void SetMenuAsDebugBug() {
		if (sMenuWindow == null) sMenuWindow = new BBDebugBaseWindow();
		BBDebug.instance().ShowDebugBugButton(sMenuWindow);
	}
	
	public static void SetGameAsDebugBug() {
		if (sGameWindow == null) sGameWindow = new BBDebugBaseWindow();
		BBDebug.instance().ShowDebugBugButton(sGameWindow);
	}
}
