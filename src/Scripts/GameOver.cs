/*
 * Fills the game-over labels when the screen is enabled. It shows elapsed time, currency earned
 * and the level number, then starts or stops the splash countdown depending on the
 * "StartingVaccineDisabled" setting.
 */
using UnityEngine;

public class GameOver : MonoBehaviour {
    public tk2dTextMesh scoreText;
    public tk2dTextMesh coinText;
    public tk2dTextMesh levelText;
    public GameOverSplash gameOverSplash;
	
	void OnEnable() {
        //Display score
        if ((bool)scoreText) {
            //Convert seconds to minutes/seconds per mock up
            string timeText = string.Format("{0}:{1}", Mathf.FloorToInt(Game.Instance.currentTime / 60).ToString("D2"), Mathf.RoundToInt(Game.Instance.currentTime % 60).ToString("D2"));

            // currentTime is in seconds and is split into two-digit parts, with minutes floored
            // and seconds rounded. For example, 125.4 becomes "02:05".
            scoreText.text = timeText;
            scoreText.Commit();
        }

        if ((bool)coinText) {
            coinText.text = Inventory.Instance.currencyEarned.ToString();
            coinText.Commit();
        }

        if ((bool)levelText) {
            // The played level ID is zero-based, so ID 0 displays as level 1.
            levelText.text = string.Format("第{0}关", ChapterManager.Instance.CurrentPlayedLevelID() + 1);
            levelText.Commit();
        }

        // Deactivate in the else branch also stops a countdown left running from an earlier
        // enable.
        if (ApplicationSettings.Instance.BoolWithKey("StartingVaccineDisabled"))
        {
            if ((bool)gameOverSplash)
            {
                gameOverSplash.Activate();
            }
        }
        else
        {
            if ((bool)gameOverSplash)
            {
                gameOverSplash.Deactivate();
            }
        }
    }
}
