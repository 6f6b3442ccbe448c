/*
 * Drives the level-win screen. OnEnable first runs from Start. It captures the score, applies the
 * win rewards (currency, keys and chapter progress), chooses a hint, and sets up the key displays.
 * It also computes the target meat-bar fraction and handles the rate-me prompt and the leaderboard
 * report. It then tweens the bar from 0 to that fraction: AnimatingIn updates the score text, bar
 * and grinder and animates each key as its boundary is crossed, and AnimateInComplete settles the
 * final values. OnDisable tears down the tween, audio and particles, and Update blinks the
 * store-button overlay.
 */
using UnityEngine;
using System.Collections;

public class GameOverSuccess : MonoBehaviour {
	public GameObject nextLevelObject;
	public KeyDisplay[] keysDisplayed;
	public ClippedProgressBar meatBar;
	public tk2dTextMesh meatScoreText;
    public tk2dTextMesh chapterNameText;
    public tk2dTextMesh levelNameText;
    public MeatGrinderAnimator meatGrinder;
    public tk2dSprite newItemStoreButtonOverlay;
    /// <summary>
    /// Holds +1 or -1 and multiplies the overlay alpha change, so the sign sets the blink
    /// direction.
    /// </summary>
    int storeButtonOverlayBlinkDirection = 0;

    public tk2dTextMesh HintText;
    /// <summary>
    /// ApplyRewards chooses among three hint pools. The first-try pool applies when no keys were
    /// held before, the second-plus pool when some were, and the win pool when all rewards are now
    /// held.
    /// </summary>
    private static string[] hintText1stTry = new string[]
    {
        "收集的肉越多，赚到的金钱和钥匙越多！",
        "使用连击和超级攻击，\n可以在僵尸身上打下更多的肉！",
        "有些钥匙只有升级武器\n或者通过超级攻击才能获得！",
        "在武器库中升级武器和超级攻击以增加得分",
        "在早期关卡使用新武器可以更容易赚到\n金钱和钥匙！",
    };

    private static string[] hintText2ndPlusTry = new string[]
    {
        "有些钥匙只有升级武器\n或者通过超级攻击才能获得！",
        "在武器库中升级武器和超级攻击以增加得分",
        "在早期关卡使用新武器可以更容易赚到\n金钱和钥匙！",
    };

    private static string[] hintTextWin = new string[]
    {
        "好多肉！",
        "你得到了本关所有的金钱和钥匙",
    };

    /// <summary>
    /// keysEarned is the count already recorded for the level. newKeysEarned is the reward count
    /// reached this run, taken from Game.winRewardsUnlocked.
    /// </summary>
    int keysEarned = 0;
    int newKeysEarned = 0;
    GameMode.WinReward[] rewards;

    int currentScore = 0;

    /// <summary>
    /// Bar fractions at the key boundaries. Entry k+1 is the fraction at which key k is reached, so
    /// crossing 0.15 animates key 0.
    /// </summary>
    float[] keySegments = new float[] {
        0.0f, 0.15f, 0.5f, 0.85f, 1.0f
    };

    /// <summary>
    /// The target bar fraction from SetMeatBarLength. It is the tween's end value and the divisor
    /// used to scale the displayed score.
    /// </summary>
    float meatBarLength = 0.0f;
    float[] meatBarLengths;
    AudioSource scoreCountSource;

    ParticleEffectID meatGrinderPFX;
    GameObject meatGrinderPFXObj;
    Hashtable animateInHash = new Hashtable();

    /// <summary>
    /// The index of the boundary that AnimatingIn is waiting to cross next.
    /// </summary>
    int currentKeySegment = 0;
    /// <summary>
    /// Stays false until Start, so any OnEnable that runs before Start returns early.
    /// </summary>
    bool canRunEnabled;
    /// <summary>
    /// Marks that PauseScoreCountAudio did the pausing, so a resume only restarts audio that it
    /// paused itself.
    /// </summary>
    bool scoreCountAudioWasPaused;
	
	void Awake() {
        iTween.Init(gameObject);
    }
    void Start() {
        //Firing the OnEnabled in Start so we only get enabled events after all the initializations in 
        //all the other game objects.
        //Awake/Start order may or may not be deterministic.  It's actually depending on
        //the disk order of the script files.  To keep it consistent, we're firing after
        //everything is initialized.  You only want to use Start() on the
        //first call to OnEnabled() ,not subsequent ones.
        canRunEnabled = true;
        OnEnable();
    }

	void Update() {
        // Alpha moves 5 units per real second. When it leaves 0..1, the direction flips and the
        // value is clamped, so each fade takes about 0.2 s.
        if (newItemStoreButtonOverlay.gameObject.active) {
            float alphaSpeed = 5.0f;

            Color color = newItemStoreButtonOverlay.color;
            color.a += Game.Instance.GetRealDeltaTime() * alphaSpeed * storeButtonOverlayBlinkDirection;

            if (color.a > 1.0f || color.a < 0.0f) {
                storeButtonOverlayBlinkDirection *= -1;
                color.a = Mathf.Clamp01(color.a);
            }
            newItemStoreButtonOverlay.color = color;
        }
    }

    void OnEnable() {
        if (!canRunEnabled) {
            return;
        }

        // The score is read before the rewards are applied, and the whole count-up animation uses
        // it.
        currentScore = Game.Instance.CurrentScore;
        NumRoll.Instance.UpdateAll();

        // The store overlay is shown only if applying rewards increased the number of purchasable
        // equipable items.
        int equipableItemCountBeforeUnlocks = Inventory.Instance.NumEquipableItemsAvailableToPurchase();

        ApplyRewards();
        if (Inventory.Instance.NumEquipableItemsAvailableToPurchase() > equipableItemCountBeforeUnlocks) {
            newItemStoreButtonOverlay.gameObject.SetActiveRecursively(true);
        }
        else {
            newItemStoreButtonOverlay.gameObject.SetActiveRecursively(false);
        }

        NumRoll.Instance.PauseUpdating(true);
        // Keys beyond the rewards array get a score and reward of 0. A key shows as earned if its
        // index is below the larger of the new and previous counts; for example, with previous 2
        // and new 1, two keys show.
        for (int i = 0; i < keysDisplayed.Length; i++) {
            int neededScore = 0;
            int reward = 0;
            if (i < rewards.Length) {
                neededScore = rewards[i].scoreNeeded;
                reward = rewards[i].currencyReward;
            }
            keysDisplayed[i].KeyEarned(i < Mathf.Max(newKeysEarned, keysEarned), neededScore, reward);
        }
        SetMeatBarLength();

        int curLevelID = ChapterManager.Instance.GetCurrentLevelID();
        int curChapterID = ChapterManager.Instance.GetCurrentChapterID();

        //show ratemedialogue after the first level is won
        if ((curChapterID == 1) && (curLevelID == 1) && !PlayerPrefs.HasKey("RateMeWasShown"))
        {
            // The prompt appears only after chapter 1 level 1. The PlayerPrefs key is set even
            // when the prompt is disabled, so the player is never asked later.
            if (!ApplicationSettings.Instance.BoolWithKey("RateMeIsDisabled")) 
            {
                RateMe.ShowRateMeDialog("评价%s,奖励2个金牙！", "评价%s");
            }    

            PlayerPrefs.SetInt("RateMeWasShown", 1);   
        }

        // The chapter best is reported only once the chapter is complete, and only if the chapter
        // ID indexes LEADERBOARD_CHAPTER.
        if (ChapterManager.Instance.GetChapterCompleted(curChapterID))
        {
            if (curChapterID >= 0 && curChapterID < Common.LEADERBOARD_CHAPTER.Length)
            {
                SocialGamingNetwork.Instance.ReportScore(ChapterManager.Instance.BestScoreInChapter(curChapterID), Common.LEADERBOARD_CHAPTER[curChapterID]);
            }
            else
            {
                Debug.Log("Error: can't report to leaderboard because of invalid chapter.");
            }
        }        

            chapterNameText.text = ChapterManager.Instance.GetCurrentChapterName().ToUpper();
            chapterNameText.Commit();

            levelNameText.text = string.Format("第{0}关", ChapterManager.Instance.CurrentPlayedLevelID() + 1);
            levelNameText.Commit();
		
        // Restarts the blink from opaque white, fading out first.
        newItemStoreButtonOverlay.color = Color.white;
        storeButtonOverlayBlinkDirection = -1;

        AnimateIn();
    }

    void OnDisable() {

        // Mirrors the cleanup in AnimateInComplete, so leaving mid-animation does not leave
        // looping audio or particles running.
        iTween.Stop(gameObject);
        NumRoll.Instance.PauseUpdating(false);

        if (scoreCountSource != null) {
            scoreCountSource.Stop();
            AudioManager.OnClipCompleted(scoreCountSource);
            scoreCountSource = null;
            scoreCountAudioWasPaused = false;
        }

        if (meatGrinderPFXObj != null) {
            if (ParticleEffectFactoryInterface.ShouldDestroyParticles()) {
                Destroy(meatGrinderPFXObj.gameObject);
            } else {
                ParticleEffectFactoryInterface.Instance.OnPfxShouldComplete(meatGrinderPFXObj);
                meatGrinderPFXObj = null;
            }
        }
    }
    private void ApplyRewards() {
        //Recieve Winnings
        ChapterManager chapterManager = ChapterManager.Instance;
        // Without a chapter manager, neither rewards nor hint text are touched.
        if (chapterManager == null) {
            return;
        }
		
        keysEarned = chapterManager.KeysEarnedInLevel();
        rewards = Game.Instance.winRewards;
        newKeysEarned = Game.Instance.winRewardsUnlocked;

        // Counts only rewards newly reached beyond those already held, clamped to the array size.
        // With previous 1 and new 3, two rewards are paid; a replay reaching fewer keys pays none.
        int rewardsUnlocked = Mathf.Clamp(newKeysEarned - keysEarned, 0, rewards.Length);

        if (rewardsUnlocked + keysEarned >= rewards.Length)
        {
            HintText.text = hintTextWin[Random.Range(0, hintTextWin.Length)];
        }
        else if (keysEarned == 0)
        {
            HintText.text = hintText1stTry[Random.Range(0, hintText1stTry.Length)];
        }
        else
        {
            HintText.text = hintText2ndPlusTry[Random.Range(0, hintText2ndPlusTry.Length)];
        }

        HintText.Commit();

        // Every reward flag is cleared, then only the newly unlocked ones are set. Each pays its
        // currency, with negative amounts treated as 0.
        for (int i = 0; i < keysDisplayed.Length; i++) {
            keysDisplayed[i].RewardEarned(false);
        }
        if (newKeysEarned > keysEarned) {
            //unlock here
            int start = keysEarned;
            for (int i = start; i < start + rewardsUnlocked && i < rewards.Length; i++) {
                keysDisplayed[i].RewardEarned(true);
                Inventory.Instance.GetEconomy().AdjustSoftCurrency(Mathf.Max(rewards[i].currencyReward, 0));
            }
        }

        // When "UnlockAllLevels" is set, the keys, time and completion are not recorded to the
        // chapter manager.
        if (!ApplicationSettings.Instance.BoolWithKey("UnlockAllLevels")) {
            chapterManager.GiveKeysEarnedInLevel(newKeysEarned, false);  //this also updates ChapterMenu unlock
            chapterManager.GiveTimeInLevel(Game.Instance.currentTime, false);
            chapterManager.GiveLevelCompleted();

            if (chapterManager.GetAllLevelsInChapterComplete(chapterManager.GetCurrentChapterID())) {
                ZombieTossTutorial.Instance.Trigger(ZombieTossTutorial.Instance.Chapter1CompleteTrigger);
            }            
        }
    }

    private void SetMeatBarLength() {
        float score = currentScore;
        // With no rewards, meatBarLength keeps its previous value, which starts at 0.
        if (rewards.Length < 1) {
            return;
        }

        float segmentStart = 0;
        // Scans down from index 3, so segmentStart is keySegments[min(newKeysEarned, 3)].
        for (int i = keySegments.Length - 2; i >= 0; i--) {
            if (i <= newKeysEarned) {
                segmentStart = keySegments[i];
                break;
            }
        }

        int rewardStart = 0;
        float segmentPortionStart = 0;
        // rewardStart and rewardEnd bracket the score between the last threshold reached and the
        // next one. When every reward is reached, the end is twice the last threshold.
        if (newKeysEarned > 0) {
            rewardStart = rewards[newKeysEarned - 1].scoreNeeded;
        }

        int rewardEnd = 0;
        if (newKeysEarned == rewards.Length) {
            rewardEnd = rewards[newKeysEarned - 1].scoreNeeded * 2;
        }
        else {
            rewardEnd = rewards[newKeysEarned].scoreNeeded;
        }

        // Keeps the span positive for the divisions below.
        if (rewardEnd <= rewardStart) {
            rewardEnd = rewardStart + 1;
        }

        segmentPortionStart = keySegments[newKeysEarned];
        float segmentPortionEnd = keySegments[newKeysEarned + 1];

        // Lerp clamps its factor, so score01 lies in [0, span] and scoreBetween in [0, 1]. With
        // thresholds 100/200/300, a score of 150 and 1 key, progress is 0.5 and length is 0.15 +
        // 0.5 × 0.35 = 0.325.
        float score01 = Mathf.Lerp(0.0f, rewardEnd - rewardStart, (score - rewardStart) / (rewardEnd - rewardStart));
        float scoreBetween = (score01) / (rewardEnd - rewardStart);

        meatBarLength = segmentStart
                        + scoreBetween * (segmentPortionEnd - segmentPortionStart);
    }

    public void PauseScoreCountAudio(bool pause) {
        if (scoreCountSource == null) {
            return;
        }

        // Returns when the source is already in the requested state. Resume only restarts audio if
        // this method paused it.
        if (scoreCountSource.isPlaying == !pause) {
            return;
        }

        if (pause) {
            scoreCountSource.Pause();
            scoreCountAudioWasPaused = true;
        } else if (scoreCountAudioWasPaused) {
            scoreCountAudioWasPaused = false;
            scoreCountSource.Play();
        }
    }

    private void AnimateIn() {

        currentKeySegment = 0;

        float speed = 0.2f;

        // Reuses an existing count source; the loop makes it play until AnimateInComplete or
        // OnDisable stops it.
        if (scoreCountSource == null) {
            scoreCountSource = AudioManager.Play("score_count");
        }
        if (scoreCountSource != null) {
            scoreCountSource.loop = true;
            scoreCountSource.Play();
            scoreCountAudioWasPaused = false;
        }
        if (meatGrinderPFX == null) {
            meatGrinderPFX = new ParticleEffectID("meat_fountain");
        }
        // An existing particle object is reset, moved and replayed; otherwise a new one is created
        // at the score text's parent.
        if (meatGrinderPFXObj == null) {
            meatGrinderPFXObj = ParticleEffectFactoryInterface.Instance.InstantiatePfx(
                meatGrinderPFX, 
                meatScoreText.transform.parent.position
            );
        } else {
            //prepare and start the pfx
            ParticleInstance particleInstance = meatGrinderPFXObj.GetComponent<ParticleInstance>();
            if (particleInstance) {
                particleInstance.Reset();
                meatGrinderPFXObj.transform.position = meatScoreText.transform.parent.position;
                particleInstance.Play();
            }
        }

        // iTween calls AnimatingIn each update and AnimateInComplete at the end, both by method
        // name on this object. Renaming either method breaks the callbacks.
        animateInHash["easetype"] = iTween.EaseType.easeOutCubic;
        animateInHash["speed"] = speed;
        animateInHash["from"] = 0.0f;
        animateInHash["to"] = meatBarLength;
        animateInHash["onupdate"] = "AnimatingIn";
        animateInHash["onupdatetarget"] = gameObject;
        animateInHash["oncomplete"] = "AnimateInComplete";
        animateInHash["oncompletetarget"] = gameObject;

        iTween.ValueTo(gameObject, animateInHash);
    }

    private void AnimatingIn(float currentLength) {

        float rotationSpeed = -270.0f;

        // The displayed score scales with progress, so at half the target length it shows half the
        // score.
        meatScoreText.text = string.Format("{0}", Mathf.RoundToInt(currentScore * (currentLength / meatBarLength)));
        meatScoreText.Commit();
        
        meatBar.ClipBackwards(currentLength);

        // The handle turns by -270 times the frame's delta time on each update.
        meatGrinder.RotateHandle(rotationSpeed*Time.deltaTime);
        
        // Crossing the next boundary animates that key and advances the index, with at most one
        // key per update.
        if (currentKeySegment + 1 >= 0 &&
            currentKeySegment + 1 < keySegments.Length &&
            currentLength >= keySegments[currentKeySegment + 1]) {
                AnimateReward(currentKeySegment++);
        }
    }
    private void AnimateInComplete() {

        //audio
        if (scoreCountSource != null) {
            scoreCountSource.Stop();
            AudioManager.OnClipCompleted(scoreCountSource);
            scoreCountSource = null;
            scoreCountAudioWasPaused = false;
        }
        // Sets the exact final score and bar length, in case the last tween update fell short.
        meatScoreText.text = string.Format("{0}", currentScore);
        meatScoreText.Commit();
        
        meatBar.ClipBackwards(meatBarLength);

        if (meatGrinderPFXObj != null) {
            if (ParticleEffectFactoryInterface.ShouldDestroyParticles()) {
                Destroy(meatGrinderPFXObj.gameObject);
            } else {
                ParticleEffectFactoryInterface.Instance.OnPfxShouldComplete(meatGrinderPFXObj);
                meatGrinderPFXObj = null;
            }
        }

        // When new store items were unlocked, a tutorial about the store opens. Input stays
        // disabled until its NewItemDisplayDone callback runs.
        if (newItemStoreButtonOverlay.gameObject.active)
        {
            TutorialDisplay.Instance.Open(
                "嗨，武器店有新装备了！好的\n装备更容易获得金钱和钥匙！",
                null, true, false,
                NewItemDisplayDone
            );

            InputManager.InputEnabled = false;
        }
    }
    private void AnimateReward(int rewardId) {
        // currentKeySegment can pass the number of key displays, so out-of-range indices are
        // ignored.
        if (rewardId >= 0 && rewardId < keysDisplayed.Length) {
            keysDisplayed[rewardId].AnimateReward();
        }
    }
    private void NewItemDisplayDone(Tutorial.TutorialID id) {
        InputManager.InputEnabled = true;
    }
}
