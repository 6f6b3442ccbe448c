/*
 * Pause menu that labels the current chapter and level and asks for confirmation before a restart
 * or quit. Once confirmed, the chosen action is sent to GUIManager by method name.
 */
using UnityEngine;

public class PauseScreen : MonoBehaviour
{
	public tk2dTextMesh currentLevel;
    public tk2dButton[] pauseButtons;
		
	private string message;
	/// <summary>
	/// {0} is the chapter name and {1} the one-based level number, on two lines.
	/// </summary>
	private static string currentLevelString = "{0}\n第{1}关";
	
	private void OnEnable()
	{
	    currentLevel.text =
	        string.Format(currentLevelString,
	                ChapterManager.Instance.GetCurrentChapterName(),
	                ChapterManager.Instance.CurrentPlayedLevelID() + 1);
		currentLevel.Commit();
	}

	private void Update()
	{
		// Escape acts as quit, but is ignored while a confirmation is open so dialogs don't stack.
		if (Input.GetKeyDown(KeyCode.Escape) && !GUIManager.Instance.IsConfirmationWindowOpen()) {
			QuitGame();
		}
	}

	public void PlayAgain()
	{
	  ActivateButtons(false);
	  message = "PlayAgain";
		GUIManager.Instance.OpenConfirmation("确定要重新开始吗？", ConfirmationResponse);
	}

	public void QuitGame()
	{
	  ActivateButtons(false);
	  message = "QuitGame";
		GUIManager.Instance.OpenConfirmation("确定要退出吗？", ConfirmationResponse);
	}
	
	private void ConfirmationResponse(bool confirmed) {
	  // Buttons come back on either way. message is sent only on confirm, so GUIManager needs a
	  // method named PlayAgain or QuitGame.
	  ActivateButtons(true);
	  if (confirmed) {
	    GUIManager.Instance.SendMessage(message);
	  }
	}
	
	private void Confirmed() {
	  GUIManager.Instance.SendMessage(message);
	}
	
	private void ActivateButtons(bool toEnable) {
	  foreach (tk2dButton t in pauseButtons)
	  {
	    t.enabled = toEnable;
    }
	}
}
