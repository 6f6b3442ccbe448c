/*
 * Runs the sideways-scrolling chapter menu. Awake builds one title per chapter in a row under the
 * chapters transform. Update then either follows a drag, eases the row toward the selected
 * chapter's slot, or, once the row is settled, turns input back on. Drag, swipe and the unlock and
 * lock animations all change the selection through SetChapter, which turns selectedChapter into
 * desiredChaptersPosition. OnEnable and OnDisable pair the GUIEventManager subscriptions and the
 * slide-in button tweens. The locked-chapter, unlock and quit flows open dialogs and keep buttons
 * or input off until their callbacks run.
 */
using UnityEngine;
using System.Collections;

public class ChapterSelectScreen : MonoBehaviour {
	public ChapterMenuTitleObj defaultChapterPrefab;
	public GameObject chapters;
	
	public GameObject[] slideInButtons;
	/// <summary>
	/// Copy of slideInButtons in which an entry set to null is skipped by AnimateButtons and
	/// OnDisable.
	/// </summary>
	private GameObject[] localSlideInButtons;
	Vector3[] slideInButtonsOriginalPosition; //Original positions of the buttons
	public GameObject facebookButton;
	public GameObject freeTeethButton;
	public GameObject challengeCountBacking;
	public tk2dTextMesh challengeCountText;
	public GameObject storeButton;
	public GameObject promoButton;
	public GameObject optionsButton;
	public tk2dSprite GGamesButtonSprite;
	
	/// <summary>
	/// Indexed by chapter number and filled in Awake. Update loops over it every frame, so it must
	/// be complete by then.
	/// </summary>
	private ChapterMenuTitleObj[] chapterObjs;
	
	private int maxChapters;
	private Hashtable chapterHash = new Hashtable();
	private Hashtable slideInButtonsHash = new Hashtable();
	
	private Transform chaptersTransform; //Local chapters transform.
	
	/// <summary>
	/// Target position of the row: initialOffset moved left by selectedChapter slots.
	/// </summary>
	private Vector3 desiredChaptersPosition;
	
	private bool chaptersAnimatingIntoPlace;
	
	/// <summary>
	/// x and y are scaled by screenScaleFactor in OnEnable; z is used as is.
	/// </summary>
	private Vector3 numRollPos = new Vector3(-1.33f, 0.868f, 3.5f);
	
	/// <summary>
	/// maxXPos is the smaller value, because the row moves left for higher chapters. With
	/// initialOffset.x 0 and four chapters, minXPos is 0.75 and maxXPos is -5.25.
	/// </summary>
	private float minXPos;
	private float maxXPos;
	
	private float holdScrollScale = 25.0f; //This number will be mulipled by the input velocity value to get an integer that will inform how fast the scroll text should be scrolling.
	
	private InputManager inputManager;

	private float horizontalOffset = 1.5f;
	private Vector3 initialOffset = Vector3.zero;
	
	/// <summary>
	/// titleSpeed is the speed at which the row moves toward its target when not dragged, kept
	/// within minTitleSpeed and maxTitleSpeed.
	/// </summary>
	private float maxTitleSpeed = 7.0f;
	private float minTitleSpeed = 2.5f;
	private float autoDeceleration = 0.05f; //This will be used to reduce the scrolling speed.
	private float titleSpeed = 1.0f;
	
	private tk2dButton[] buttons;
	
	private int lastChallengeCount = 0;
	
	/// <summary>
	/// Returns null before Awake has built the titles and for any index outside the chapter range.
	/// </summary>
	public ChapterMenuTitleObj GetChapterMenuTitleObj(int index)
	{
		if (chapterObjs == null || index < 0 || index >= chapterObjs.Length)
			return null;
		return chapterObjs[index];
	}
	
	public int selectedChapter { get; private set; }
	
	
	void Awake() {
		ApplicationSettings appSettings = ApplicationSettings.Instance;
		chaptersTransform = chapters.transform;
		
		initialOffset = chaptersTransform.position;
		
		selectedChapter = 0;
		
		//The desiredChaptersPosition is exactly to the left of where it originally was.
		desiredChaptersPosition = GetDesiredChaptersPosition(0.0f);

		// The row starts one slot per chapter to the left of its target, so Update slides it into
		// place. With 5 chapters it starts 7.5 units left.
		chaptersTransform.position = initialOffset - new Vector3(ChapterManager.Instance.GetNumberOfChapters() * horizontalOffset, 0, 0);
		
		maxChapters = ChapterManager.Instance.GetNumberOfChapters();
		
		inputManager = InputManager.Instance;

		chapterObjs = new ChapterMenuTitleObj[maxChapters];

		// World y of the screen's bottom edge, minus 0.1. Every title's sprite is pinned to this
		// height.
		float baseY = GUIManager.Instance.UICamera.ScreenToWorldPoint(Vector3.zero).y - 0.1f;

		for (int i = 0; i < maxChapters; i++) {
			ChapterMenuTitleObj chapterTitle = GameObject.Instantiate(defaultChapterPrefab) as ChapterMenuTitleObj;
		
			chapterTitle.transform.localScale = GUIManager.screenScale;
			chapterTitle.transform.position = chaptersTransform.position;

			chapterTitle.transform.parent = chaptersTransform;
			
			var spritePos = chapterTitle.sprite.transform.position;
			spritePos.y = baseY;
			chapterTitle.sprite.transform.position = spritePos;

			// Each title starts at the row origin and is then moved i slots to the right.
			chapterTitle.transform.Translate(i * horizontalOffset, 0, 0);
			
			// i = 0 gives "chapterpic_01" and i = 11 gives "chapterpic_12".
			string spriteName = string.Format("chapterpic_{0}", (i+1).ToString("D2"));
			
			int bestScore = ChapterManager.Instance.BestScoreInChapter(i);
			
			// With all levels unlocked, the title receives 0 instead of the real best score.
			if(appSettings.BoolWithKey("UnlockAllLevels")){
				chapterTitle.SetInfo(ChapterManager.Instance.GetChapterName(i), spriteName, i, 0);
			} else {
				chapterTitle.SetInfo(ChapterManager.Instance.GetChapterName(i), spriteName, i, bestScore);
			}

			chapterObjs[i] = chapterTitle;
		}

		// Only on the first menu load: if there is more than one chapter and an unlock is pending,
		// the row starts one slot further right.
		if (!GUIManager.Instance.hasLoadedMenu) {
			GUIManager.Instance.hasLoadedMenu = true;
            if (maxChapters > 1) {
    			if (ChapterManager.Instance.UnlockAnimationToPlay() != -1) {
    				chaptersTransform.Translate(horizontalOffset, 0, 0);
    			}
            }
		}
		
		float titleOffset = horizontalOffset * 0.5f;
		minXPos =  initialOffset.x + titleOffset;
		// Drag limits extend half a slot past the first and last chapters.
		maxXPos =  initialOffset.x + (maxChapters-1) * (-horizontalOffset) - titleOffset;

		chapterHash["time"] = 0.2f;
		chapterHash["onupdate"] = "AnimUpdate";
		chapterHash["onupdatetarget"] = gameObject;
		chapterHash["oncomplete"] = "AnimComplete";
		chapterHash["oncompletetarget"] = gameObject;
		chapterHash["easetype"] = iTween.EaseType.linear;
		
		// Original positions are recorded before any tween runs, so OnDisable can put the buttons
		// back at them.
		localSlideInButtons = new GameObject[slideInButtons.Length];
		slideInButtonsOriginalPosition = new Vector3[slideInButtons.Length];
		for(int i = 0; i < slideInButtons.Length; i++){
			slideInButtonsOriginalPosition[i] = slideInButtons[i].transform.position;
			localSlideInButtons[i] = slideInButtons[i];
			iTween.Init(slideInButtons[i].gameObject);
		}
		
		if(appSettings.BoolWithKey("FacebookIsDisabled") && facebookButton != null)
		{
			facebookButton.SetActiveRecursively(false);
			if(facebookButton.renderer != null) {
				facebookButton.renderer.enabled = false;
			}
		}
		
		if(appSettings.BoolWithKey("IAPIsDisabled"))
		{
			if(promoButton != null) {
				promoButton.SetActiveRecursively(false);
				if(promoButton.renderer != null) {
					promoButton.renderer.enabled = false;
				}
			}
			
			//Fix the arrangement of buttons
			for(int i = 0; i < slideInButtons.Length; i++){
				if(localSlideInButtons[i] == null)
					continue;
				
				if(promoButton == localSlideInButtons[i])
				{
					//Replace the promo button's position with the options button
					for(int k = 0; k < slideInButtons.Length; k++){
						if(localSlideInButtons[k] == null)
							continue;
						
						if(localSlideInButtons[k] == optionsButton)
						{
							slideInButtonsOriginalPosition[i] = slideInButtonsOriginalPosition[k];
							break;
						}
					}
					
					iTween.Init(localSlideInButtons[i].gameObject);
					// Nulling the promo entry removes it from the slide-in animation and the
					// reset.
					localSlideInButtons[i] = null;
				}
			}
		}
		
		chaptersAnimatingIntoPlace = true;
		
		if(appSettings.BoolWithKey("GoldTeethDisabled") && freeTeethButton != null)
		{
			freeTeethButton.SetActiveRecursively(false);
			if(freeTeethButton.renderer != null) {
				freeTeethButton.renderer.enabled = false;
			}
		}
		
		if(appSettings.BoolWithKey("UsePropeller")) {
			bool levelUnlocked = ChapterManager.Instance.GetLevelUnlocked(0, 3);
			// Shown only once level 3 of chapter 0 is unlocked and the tutorial has finished. The
			// renderer depends on the unlock alone.
			freeTeethButton.SetActiveRecursively(levelUnlocked && ZombieTossTutorial.Instance.IsFinished);
			if(freeTeethButton.renderer != null) {
				freeTeethButton.renderer.enabled = levelUnlocked;
			}
		}
		
		// Runs after the GoldTeethDisabled and UsePropeller blocks, so when those flags are also
		// set, this block decides the button's final state.
		if(appSettings.BoolWithKey("UseW3i") && freeTeethButton != null) {
			bool tutorialFinished = ChapterManager.Instance.GetLevelUnlocked(0, 3);
			freeTeethButton.SetActiveRecursively(tutorialFinished);
			if(freeTeethButton.renderer != null) {
				freeTeethButton.renderer.enabled = tutorialFinished;
			}
		}
	}
	
	void Start() {
		
		// Filled here and used by EnableButtons.
		buttons = GetComponentsInChildren<tk2dButton>();
	}
	
	/// <summary>
	/// Every subscription made here is removed in OnDisable, because the events are static.
	/// </summary>
	void OnEnable() {
		StopScroll();
		GUIEventManager.Swipe += Swipe;
		GUIEventManager.ChapterButtonHit += ChapterButtonSelected;
		GUIEventManager.BackButtonPressed += BackButtonPressed;
		
		NumRoll.Instance.MoveTo(new Vector3(numRollPos.x * GUIManager.screenScaleFactor, numRollPos.y * GUIManager.screenScaleFactor, numRollPos.z));
		
		AnimateButtons();
		
		// A pending unlock animation wins. Otherwise, after finishing chapter 2, a lock animation
		// plays for chapter 3 if that chapter exists, is still locked and has not shown it yet.
		int chapterToUnlock = ChapterManager.Instance.UnlockAnimationToPlay();
		if (chapterToUnlock != -1)
			StartCoroutine(PlayUnlockChapterAnimation(chapterToUnlock));
		else if (GUIManager.Instance.finishedChapter != -1) {
			int chapterToLock = GUIManager.Instance.finishedChapter + 1;
			if (chapterToLock < ChapterManager.Instance.GetNumberOfChapters() && !ChapterManager.Instance.GetChapterUnlocked(chapterToLock) && !ChapterManager.Instance.HasPlayLockAnimation(chapterToLock))
				StartCoroutine(PlayLockChapterAnimation(chapterToLock));
		}

		// Cleared so the finished chapter is only handled on this enable.
		GUIManager.Instance.finishedChapter = -1;
		
		// Makes the next settle of the row turn input back on and fire the tutorial trigger.
		chaptersAnimatingIntoPlace = true;
		
		if(ApplicationSettings.Instance.BoolWithKey("UsePropeller"))
		{
			PropellerChallenges.UpdateChallenges();
		}
	}
	
	void OnDisable () {
		GUIEventManager.Swipe -= Swipe;
		GUIEventManager.ChapterButtonHit -= ChapterButtonSelected;
		GUIEventManager.BackButtonPressed -= BackButtonPressed;
		
		if (chaptersTransform) {
			// Snaps the row to its target and puts the slide-in buttons back, so the next enable
			// starts from a known layout.
			chaptersTransform.position = desiredChaptersPosition;
		}
		
		StopScroll();
		
		for(int i = 0; i < localSlideInButtons.Length; i++){
			if(localSlideInButtons[i] == null)
				continue;
			iTween.Stop(localSlideInButtons[i].gameObject);
			localSlideInButtons[i].transform.position = slideInButtonsOriginalPosition[i];
		}
	}
	
	void Update () {
		
		// Runs before the input and confirmation checks, so lock state and scores refresh even
		// while a dialog is open.
		foreach (ChapterMenuTitleObj chapter in chapterObjs) {
			chapter.EnsureLocked();
			chapter.EnsureBestScore();
		}
		
		if(!inputManager)
			return;
		
		if (GUIManager.Instance.IsConfirmationWindowOpen())
			return;
		
		if (inputManager.isActiveTouch) {
			
			//We're dragging the chapters box, the user has their finger on screen.
			
			float delta = inputManager.uiDelta.x;
			
			if (delta != 0) {
				float currentX = chaptersTransform.position.x;
				
				// The clamp takes maxXPos as its lower bound because that limit is the more
				// negative one.
				float newX = Mathf.Clamp(currentX+delta, maxXPos, minXPos);
				
				delta = newX - chaptersTransform.position.x;
				
				chaptersTransform.Translate(delta, 0, 0);
				
				// Finds the chapter nearest the current row position. With a 1.5 spacing, a row
				// 3.2 units left of initialOffset gives 2.13, which rounds to chapter 2.
				int newChapter = Mathf.Abs(Mathf.RoundToInt((chaptersTransform.position.x - initialOffset.x) / horizontalOffset));
				
				SetChapter(newChapter,0.0f);

				// Scroll feedback is proportional to the drag, with its sign flipped.
				SetScrollModifier(-delta * holdScrollScale);
				
				SetTitleSpeed();
				
			} else {
				SetScrollModifier(0);
			}
			
		} else if (chaptersTransform.position != desiredChaptersPosition) {
			
			//Not dragging the chapters box, but the chapters box isn't exactly where it should be.
			//So it will animate towards that position.
			
			float deltaX = desiredChaptersPosition.x - chaptersTransform.position.x;
			// Speed grows with each whole slot still to go. Being 4.0 units away at 1.5 spacing
			// gives (int)(-2.67) = -2, so the factor is 2 + 1 = 3.
			float moveSpeed = titleSpeed * (Mathf.Abs((int)(deltaX / horizontalOffset)) + 1) * Time.deltaTime;

			// Within one step, the row moves exactly the remaining distance, so it lands on the
			// target and the inequality check above stops firing.
			if (Mathf.Abs(deltaX) > Mathf.Abs(moveSpeed)) {
				
				if (deltaX < 0)
					deltaX = -moveSpeed;
				else
					deltaX = moveSpeed;
			}
			
			chaptersTransform.Translate(deltaX, 0, 0);
			
			SetScrollModifier(-deltaX * holdScrollScale);

			if (desiredChaptersPosition == GetDesiredChaptersPosition(0))
				titleSpeed -= autoDeceleration * Time.deltaTime;

			titleSpeed = Mathf.Clamp(titleSpeed, minTitleSpeed, maxTitleSpeed);
			
		} else if (desiredChaptersPosition != GetDesiredChaptersPosition(0)) {
			
			//We're not dragging, we're at the point where we want to be, but the point where we want to be
			//isn't where it should be anymore. Likely because someone made the window bigger!
			desiredChaptersPosition = GetDesiredChaptersPosition(0.0f);
			
		} else {
			
			// Reached only once the row has settled. The input and tutorial block runs once after
			// each enable.
			StopScroll();
			if (chaptersAnimatingIntoPlace)   
				//The animations at the beginning are done, user may give its undivided attention.
			{
				InputManager.InputEnabled = true;
				chaptersAnimatingIntoPlace = false;
				ZombieTossTutorial.Instance.Trigger(ZombieTossTutorial.Instance.ChaptersScrollFinishedTrigger);
			}
			
		}
		
		UpdateSprites();
		
		// The badge is switched on or off only when its visibility has to change, because of the
		// activeSelf checks.
		int challengeCount = PropellerChallenges.ChallengesCount;
		
		if(challengeCount == 0)
		{
			if(challengeCountBacking != null && challengeCountBacking.activeSelf) {
				
				challengeCountBacking.SetActiveRecursively(false);
				if(challengeCountBacking.renderer != null) {
					challengeCountBacking.renderer.enabled = false;
				}
				
				lastChallengeCount = 0;
			}
		}
		else
		{
			if(challengeCountBacking != null && !challengeCountBacking.activeSelf) {
			
				challengeCountBacking.SetActiveRecursively(true);
				if(challengeCountBacking.renderer != null) {
					challengeCountBacking.renderer.enabled = true;
				}
				
				lastChallengeCount = 0;
			}
			
			if(lastChallengeCount != challengeCount && challengeCountText != null && challengeCount > 0) {
				challengeCountText.text = challengeCount.ToString();
				challengeCountText.Commit();
			}
		}
	}
	
	void SetScrollModifier(float scrollModifier) {
		GUIEventManager.scrollSpeedModifierUpdate(scrollModifier);
	}
	
	void StopScroll() {
		GUIEventManager.stopScroll();
	}
	
	/// <summary>
	/// An x velocity of zero counts as moving to the next chapter.
	/// </summary>
	void Swipe(Vector2 swipeVelocity) {
		if (swipeVelocity.x < 0) {
			UpdateSelectedChapter(-1);
		} else {
			UpdateSelectedChapter(1);
		}
		
		SetTitleSpeed();
	}
	
	void SetTitleSpeed() {
		// Speed is drag distance per second. A uiDelta.x of 0.05 at a 0.02 s frame gives 2.5; a
		// uiDelta.x of 0.2 gives 10, which is clamped to 7.
		titleSpeed = Mathf.Clamp(Mathf.Abs(InputManager.Instance.uiDelta.x / Time.deltaTime), minTitleSpeed, maxTitleSpeed);
	}
	
	void UpdateSelectedChapter(int chapterDirection) {
		// At the first or last chapter the clamped value equals selectedChapter and nothing
		// happens.
		int newChapter = Mathf.Clamp(selectedChapter+chapterDirection, 0, maxChapters-1);
		
		if (newChapter != selectedChapter) {
			if (newChapter > selectedChapter)
				Scroll(-1);
			else
				Scroll(1);

			float offset = InputManager.Instance.lastSwipeVelocity.x;
			SetChapter(newChapter, offset);
		}
	}
	
	void SetChapter(int newChapter, float offset) {
		// Choosing the chapter already selected returns early and leaves the target unchanged.
		newChapter = Mathf.Clamp(newChapter, 0, maxChapters-1);
		
		if (newChapter == selectedChapter) {
			return;
		}
		
		selectedChapter = newChapter;
		
		desiredChaptersPosition = GetDesiredChaptersPosition(offset);
	}
	
	Vector3 GetDesiredChaptersPosition(float offset) {
		// The offset argument is not used here. Chapter 3 with a 1.5 spacing gives x =
		// initialOffset.x - 4.5.
		Vector3 boxPosition = initialOffset - new Vector3(selectedChapter * horizontalOffset, 0, 0);

		return boxPosition;
	}
	
	void Scroll(int direction) {
	}
	
	/// <summary>
	/// Enables only the selected chapter's button.
	/// </summary>
	void DeactivateButtons() {
		for (int i = 0; i < maxChapters; i++) {
			(chapterObjs[i].button as tk2dButton).enabled = (i == selectedChapter);
		}
	}
	
	void UpdateSprites() {
		for (int i = 0; i < maxChapters; i++) {
			chapterObjs[i].SetDifferenceFromCenter(chapterObjs[i].transform.position.x, horizontalOffset);
		}
	}
	
	/// <summary>
	/// Taps during a drag are ignored. Tapping the selected chapter when it is unlocked opens it.
	/// Tapping a locked chapter, unless all levels are unlocked, starts a two-dialog chain with
	/// input off. Tapping an unlocked chapter that isn't selected does nothing here.
	/// </summary>
	void ChapterButtonSelected(int chapter) {
		if(InputManager.Instance.isDrag)
			return;
		
		Debug.Log("ChapterButtonSelected: "+chapter);

		if (chapter == selectedChapter && ChapterManager.Instance.GetChapterUnlocked(chapter))
			GUIEventManager.chapterSelected(selectedChapter);
		else if(!ChapterManager.Instance.GetChapterUnlocked(chapter) && !ApplicationSettings.Instance.BoolWithKey("UnlockAllLevels")){
			// A chapter needing 10 keys when 7 are earned reports 3.
			int requiredKeys = ChapterManager.Instance.GetChapterKeysRequired(chapter) - ChapterManager.Instance.KeysEarned();

			TutorialDisplay.Instance.Open(
				string.Format("别着急！你没有足够的钥匙，\n还需要{0}个才能进入该关卡！", requiredKeys.ToString()), 
				null, true, true,
				ChapterLockedDialogueOneDone);
			InputManager.InputEnabled = false;
		}
	}
	
	void ChapterLockedDialogueOneDone(Tutorial.TutorialID id) {
		TutorialDisplay.Instance.Open(
			"在早期关卡，通过升级武器和\n超级攻击以获得更多的肉！", 
			null, true, false,
			ChapterLockedDialogueTwoDone);
	}
	
	/// <summary>
	/// Last step of the locked-chapter dialog chain: turns input back on.
	/// </summary>
	void ChapterLockedDialogueTwoDone(Tutorial.TutorialID id) {
		InputManager.InputEnabled = true;
	}
	
	/// <summary>
	/// The shared hash is cleared and refilled for each button. Each button drops 1.175 units,
	/// scaled by screenScaleFactor, below its original position, with a delay of 0.15 s plus 0.2 s
	/// per index; index 2 waits 0.55 s.
	/// </summary>
	void AnimateButtons() {
		for(int i = 0; i < localSlideInButtons.Length; i++){
			if(localSlideInButtons[i] == null)
				continue;
			
			slideInButtonsHash.Clear();
			
			slideInButtonsHash["time"] = 0.4f;
			slideInButtonsHash["easetype"] 	= iTween.EaseType.easeOutCubic;
			slideInButtonsHash["delay"] = 0.15f + i * 0.2f;
			
			slideInButtonsHash["position"] = slideInButtonsOriginalPosition[i] - new Vector3(0.0f, 1.175f, 0.0f) * GUIManager.screenScaleFactor;
			
			iTween.MoveTo(localSlideInButtons[i], slideInButtonsHash);
		}
	}
	
	/// <summary>
	/// Buttons are turned back on whether or not the player confirmed.
	/// </summary>
	void ChapterSelectBackConfirmation(bool confirmed) {
		if (confirmed) {
			Debug.Log("Quitting Application.");
			GUIManager.Instance.isQuitting = true;
			Application.Quit();
		} 
		EnableButtons(true);
	}
	
	void EnableButtons(bool toEnable) {
		foreach (tk2dButton buttonToToggle in buttons) {
			buttonToToggle.enabled = toEnable;
		}
	}

	
	/// <summary>
	/// Opens the quit confirmation only when no overlay is active, no confirmation is open and the
	/// game is not already quitting. Buttons stay off until the answer arrives.
	/// </summary>
	void BackButtonPressed() {
		if (GUIManager.Instance.activeOverlay == GUIManager.OverlayStates.None 
			&& !GUIManager.Instance.IsConfirmationWindowOpen()
			&& !GUIManager.Instance.isQuitting) {
			
			EnableButtons(false);
			
			GUIManager.Instance.OpenConfirmation("确定要退出吗？", ChapterSelectBackConfirmation);
		}
	}
	
	/// <summary>
	/// After the two-frame wait, Start has filled buttons. The animation is marked as played before
	/// the dialog opens, so it isn't queued again. Buttons stay off until ChefGone runs.
	/// </summary>
	IEnumerator PlayUnlockChapterAnimation(int chapterToUnlock) {
		
		yield return null;
		yield return null;
		
		ChapterManager.Instance.SetUnlockAnimationPlayed(chapterToUnlock);
		SetChapter(chapterToUnlock, 0);
		
		string displayString = string.Format("恭喜！你已解锁：\n{0}", 
			ChapterManager.Instance.GetChapterName(chapterToUnlock));
		
		TutorialDisplay.Instance.Open(displayString, null, true, false, ChefGone);
		
		
		EnableButtons(false);
	}
	
	/// <summary>
	/// Same flow as the unlock animation, but it marks the lock animation as played and shows a
	/// fixed message.
	/// </summary>
	IEnumerator PlayLockChapterAnimation (int chapterLocked) {
		yield return null;
		yield return null;
		
		Debug.Log("Playing Chapter " + chapterLocked + " Lock animation.");
		
		ChapterManager.Instance.SetLockAnimationPlayed(chapterLocked);
		SetChapter(chapterLocked, 0);
		
		string displayString = 
			"恭喜，你做到了！\n肉和金钱都很好，\n可是只有钥匙才能解锁下一关。";
		
		TutorialDisplay.Instance.Open(displayString, null, true, false, ChefGone);
		
		
		EnableButtons(false);
	}
	
	void ChefGone(Tutorial.TutorialID tutorialID) {
		EnableButtons(true);
	}
}
