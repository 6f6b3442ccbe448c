/*
 * Shows the survival-mode result. OnEnable decides whether this run is a new best, reports it to
 * the survival leaderboard, resets the texts, starts looping count audio, and starts or stops the
 * splash. Update counts the score up over scoreTallyTimeLength, keeping the best text at the
 * larger of the tally and the previous best. It then snaps to the final value, lets the audio
 * finish its loop, and pops in the new-best sprite over popTimeLength.
 */
using UnityEngine;

public class GameOverSurvival : MonoBehaviour {
    public tk2dSprite NewBestScoreSprite;
    public tk2dTextMesh ScoreForRoundText;
    public tk2dTextMesh BestScoreText;
    public tk2dButton retryButton;
    public GameOverSplash gameOverSplash;


    private int scoreTallyGoal;
    private int curScoreTally;
    private float scoreTallyTimeLength = 1.5f;
    private int previousBest;
    private bool newBestScore;
    private float popTimeLength = 1.0f;
    private float currentTimeLength;
    private AudioSource scoreCounterSource;

    void OnEnable() {
        var chapterManager = ChapterManager.Instance;
        // The >= comparison makes a tie count as a new best.
        newBestScore = Game.Instance.CurrentScore >= chapterManager.BestScoreInChapter();

        NewBestScoreSprite.scale = Vector3.zero;

        BestScoreText.text = "CURRENT BEST " + chapterManager.BestScoreInChapter().ToString() + " lbs.";
        BestScoreText.Commit();

        ScoreForRoundText.text = "0";
        ScoreForRoundText.Commit();

        curScoreTally = 0;
        currentTimeLength = 0;
        scoreTallyGoal = Game.Instance.CurrentScore;
        // Holding the previous best lets the best text count up past it during the tally.
        previousBest = GUIManager.Instance.previousBestScore;

        scoreCounterSource = AudioManager.Play("score_count");
        if (scoreCounterSource != null) {
            scoreCounterSource.loop = true;
            scoreCounterSource.Play();
        }

        if (newBestScore) {
            SocialGamingNetwork.Instance.ReportScore(Game.Instance.CurrentScore, Common.LEADERBOARD_SURVIVAL);
        }

        if (ApplicationSettings.Instance.BoolWithKey("StartingVaccineDisabled")) {
            if ((bool)gameOverSplash) {
                gameOverSplash.Activate();
            }
        }
        else {
            if ((bool)gameOverSplash) {
                gameOverSplash.Deactivate();
            }
        }
    }

    void OnDisable() {
        if (scoreCounterSource != null) {
            scoreCounterSource.Stop();
            AudioManager.OnClipCompleted(scoreCounterSource);
            scoreCounterSource = null;
        }
    }

    void Update() {
        currentTimeLength += Time.deltaTime;

        if (currentTimeLength < scoreTallyTimeLength) {

            float time01 = Mathf.Clamp01((currentTimeLength / scoreTallyTimeLength));
            // The tally is truncated to an int. With a goal of 3000, it shows 1500 at 0.75 s.
            curScoreTally = (int)(scoreTallyGoal * time01);
            ScoreForRoundText.text = curScoreTally.ToString();
            ScoreForRoundText.Commit();
            BestScoreText.text = "CURRENT BEST " + Mathf.Max(curScoreTally, previousBest).ToString() + " lbs.";
            BestScoreText.Commit();
        }
        else if (curScoreTally != scoreTallyGoal) {
            // Once the time has elapsed, one frame snaps to the exact goal, covering truncation
            // and any skipped frames.
            curScoreTally = scoreTallyGoal;
            ScoreForRoundText.text = curScoreTally.ToString();
            ScoreForRoundText.Commit();
            BestScoreText.text = "CURRENT BEST " + Mathf.Max(curScoreTally, previousBest).ToString() + " lbs.";
            BestScoreText.Commit();
        } else if (scoreCounterSource != null) {
            // Looping is switched off so the current cycle finishes, and the source is released
            // once it stops.
            scoreCounterSource.loop = false;
            if (!scoreCounterSource.isPlaying) {
                AudioManager.OnClipCompleted(scoreCounterSource);
                scoreCounterSource = null;
            }
        }


        // The sprite shows only for a new best with a positive previous best, so a first-ever
        // score gets no pop.
        if (newBestScore && previousBest > 0) {
            if (!NewBestScoreSprite.gameObject.active) {
                NewBestScoreSprite.gameObject.SetActiveRecursively(true);
            }
            if (currentTimeLength < scoreTallyTimeLength) {
                if (NewBestScoreSprite.scale != Vector3.zero) {
                    NewBestScoreSprite.scale = Vector3.zero;
                }
            }
            else if (currentTimeLength < scoreTallyTimeLength + popTimeLength) {
                // Maps 0..1 to a scale that starts at 0, overshoots to about 1.05 at 0.5, and ends
                // at 1, giving a springy pop.
                float popTime01 = Mathf.Clamp01((currentTimeLength - scoreTallyTimeLength) / popTimeLength);

                //Custom exponential curve
                popTime01 = (Mathf.Sin(popTime01 * 3.1415927f * (0.2f + 2.5f * popTime01 * popTime01 * popTime01)) * Mathf.Pow(1f - popTime01, 2.2f) + popTime01) * (1f + (1f - popTime01) * 1.2f);

                NewBestScoreSprite.scale = Vector3.one * popTime01;
            } else if (NewBestScoreSprite.scale != Vector3.one) {
                // After the pop, the scale is pinned at 1.
                NewBestScoreSprite.scale = Vector3.one;
            }
        }
        else if (NewBestScoreSprite.gameObject.active) {
            // Otherwise the sprite is hidden.
            NewBestScoreSprite.gameObject.SetActiveRecursively(false);
        }
    }
}
