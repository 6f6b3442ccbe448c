/*
 * Loads chapter and level definitions from the versioned JSON resource Data/Chapters into an
 * in-memory list. It records per-level progress (best time, best score, keys, unlocked and
 * complete flags) and sums it into chapter totals. Unlock flags are recomputed from that progress
 * and from each entry's unlock requirements. PlayLevel selects the current chapter and level,
 * which the parameterless getters and the Give methods then work on; each Give call re-totals the
 * chapter and refreshes unlocks. Progress is saved and restored through the GameFileBase Read and
 * Write overrides, which need the chapter list that the constructor has already loaded.
 */
using MTools;
using System.IO;
using UnityEngine;

public class ChapterManager : GameFileBase
{
	/// <summary>
	/// Definition and progress for one level; slots in its chapter's levels array are indexed by
	/// levelID.
	/// </summary>
	public class Level
	{
		public string name;

		public string fileName;

		public string secondaryFileName;

		public int levelID;

		/// <summary>
		/// -1 means no time recorded yet; GiveTimeInLevel treats any value at or below zero as
		/// unset.
		/// </summary>
		public float bestTime = -1f;

		public int bestScore;

		/// <summary>
		/// Sum of every reported run time, not just the best.
		/// </summary>
		public float totalTime;

		public short keysEarned;

		public bool isUnlocked;

		public bool isComplete;

		/// <summary>
		/// The three unlock fields use -1 for no requirement; unlockLevel is only consulted
		/// together with unlockChapter.
		/// </summary>
		public short unlockLevel = -1;

		public short unlockChapter = -1;

		public short unlockKeys = -1;

		public BackgroundManager.BackgroundLoadData background;
	}

	/// <summary>
	/// Definition and progress for one chapter; bestTime, bestScore and keysEarned are totals over
	/// its levels rebuilt by UpdateChapterData.
	/// </summary>
	public class Chapter
	{
		public string name;

		public int chapterID;

		public float bestTime;

		public int bestScore;

		public short keysEarned;

		public bool isUnlocked;

		/// <summary>
		/// Survival chapters skip per-level unlock refresh, have no next level or chapter, and
		/// choose their played level through GetSurvivalLevelID.
		/// </summary>
		public bool isSurvival;

		public bool hasPlayedUnlockAnimation;

		public bool hasPlayedLockAnimation;

		public ChapterManager.Level[] levels;

		public short unlockKeys = -1;

		public short unlockChapter = -1;

		public Color targetColor = Color.white;

		public BackgroundManager.BackgroundLoadData background;
	}

	private const string ChapterListName = "Chapters";

	/// <summary>
	/// Set only by PlayLevel; null until a level has been played.
	/// </summary>
	private ChapterManager.Chapter mCurrentChapter;

	private ChapterManager.Level mCurrentLevel;

	private MArray<ChapterManager.Chapter> mChapters;

	private static ChapterManager sInstance;

	/// <summary>
	/// When true, the unlocked and completed queries report true without changing any stored flag.
	/// </summary>
	private static bool debug_unlockAllLevels = false;

	public static bool unlockAllLevels
	{
		get
		{
			return ChapterManager.debug_unlockAllLevels;
		}
		set
		{
			ChapterManager.debug_unlockAllLevels = value;
		}
	}

	/// <summary>
	/// Created on first access; construction loads the chapter data straight away.
	/// </summary>
	public static ChapterManager Instance
	{
		get
		{
			if (ChapterManager.sInstance == null)
			{
				ChapterManager.sInstance = new ChapterManager();
			}
			return ChapterManager.sInstance;
		}
	}

	private ChapterManager()
	{
		this.LoadChaptersData();
	}

	public void UnlockAllLevels(bool unlockStatus, bool markComplete)
	{
		ChapterManager.debug_unlockAllLevels = unlockStatus;
	}

	/// <summary>
	/// Starts a reload from an empty chapter list.
	/// </summary>
	private void ClearChapters()
	{
		this.UnloadChapter();
		this.mChapters = new MArray<ChapterManager.Chapter>(10);
	}

	private void LoadChaptersData()
	{
		this.ClearChapters();
		// Returns null when the resource cannot be loaded, in which case the list stays empty.
		MDictionary mDictionary = MJson.LoadVersionedJSONFile("Chapters", "Data/Chapters");
		if (mDictionary == null)
		{
			return;
		}
		MArray mArray = (MArray)mDictionary.objectWithKey("Chapters");
		if (mArray == null)
		{
			return;
		}
		MObject mObject = null;
		int num = mArray.count();
		for (int i = 0; i < num; i++)
		{
			MDictionary mDictionary2 = (MDictionary)mArray.objectAtIndex(i);
			ChapterManager.Chapter chapter = new ChapterManager.Chapter();
			// The chapter is added before its fields are read, so chapterID always equals its list
			// position.
			this.mChapters.addObject(chapter);
			chapter.chapterID = i;
			mObject = (MObject)mDictionary2.objectWithKey("Name");
			if (mObject != null)
			{
				chapter.name = mObject.valueAsString();
			}
			else
			{
				chapter.name = "Chapter " + i;
			}
			mObject = (MObject)mDictionary2.objectWithKey("Survival");
			if (mObject != null)
			{
				chapter.isSurvival = (mObject.valueAsInt() != 0);
			}
			else
			{
				chapter.isSurvival = false;
			}
			mObject = (MObject)mDictionary2.objectWithKey("UnlockKeys");
			if (mObject != null)
			{
				chapter.unlockKeys = (short)mObject.valueAsInt();
			}
			mObject = (MObject)mDictionary2.objectWithKey("UnlockChapter");
			if (mObject != null)
			{
				chapter.unlockChapter = (short)mObject.valueAsInt();
			}
			mObject = (MObject)mDictionary2.objectWithKey("DefUnlock");
			if (mObject != null && !chapter.isUnlocked)
			{
				chapter.isUnlocked = (mObject.valueAsInt() != 0);
			}
			// Each missing colour channel defaults to 1, so an empty TargetColor object yields
			// opaque white.
			MDictionary mDictionary3 = (MDictionary)mDictionary2.objectWithKey("TargetColor");
			if (mDictionary3 != null)
			{
				float num2 = 1f;
				float num3 = 1f;
				float num4 = 1f;
				float num5 = 1f;
				mObject = (MObject)mDictionary3.objectWithKey("r");
				if (mObject != null)
				{
					num2 = mObject.valueAsFloat();
				}
				mObject = (MObject)mDictionary3.objectWithKey("g");
				if (mObject != null)
				{
					num3 = mObject.valueAsFloat();
				}
				mObject = (MObject)mDictionary3.objectWithKey("b");
				if (mObject != null)
				{
					num4 = mObject.valueAsFloat();
				}
				mObject = (MObject)mDictionary3.objectWithKey("a");
				if (mObject != null)
				{
					num5 = mObject.valueAsFloat();
				}
				chapter.targetColor = new Color(num2, num3, num4, num5);
			}
			chapter.background = this.LoadBackgroundData(mDictionary2);
			// Without a Levels array chapter.levels stays null; GetLevelsInChapters and
			// PlaySurvivalLevel check for that, while other methods read levels.Length directly.
			MArray mArray2 = (MArray)mDictionary2.objectWithKey("Levels");
			if (mArray2 != null)
			{
				int num6 = mArray2.count();
				chapter.levels = new ChapterManager.Level[num6];
				for (int j = 0; j < num6; j++)
				{
					MDictionary mDictionary4 = (MDictionary)mArray2.objectAtIndex(j);
					ChapterManager.Level level = new ChapterManager.Level();
					mObject = (MObject)mDictionary4.objectWithKey("File");
					if (mObject != null)
					{
						level.fileName = mObject.valueAsString();
					}
					else
					{
						level.fileName = string.Empty;
					}
					mObject = (MObject)mDictionary4.objectWithKey("SecondaryFile");
					if (mObject != null)
					{
						level.secondaryFileName = mObject.valueAsString();
					}
					else
					{
						level.secondaryFileName = string.Empty;
					}
					mObject = (MObject)mDictionary4.objectWithKey("Name");
					if (mObject != null)
					{
						level.name = mObject.valueAsString();
					}
					else
					{
						level.name = string.Empty;
					}
					// Defaults to the array position; an explicit LevelID must lie in 0..count-1
					// or the store below throws, and a repeated LevelID lets the later entry take
					// the slot.
					level.levelID = j;
					mObject = (MObject)mDictionary4.objectWithKey("LevelID");
					if (mObject != null)
					{
						level.levelID = mObject.valueAsInt();
					}
					mObject = (MObject)mDictionary4.objectWithKey("DefUnlock");
					if (mObject != null && !level.isUnlocked)
					{
						level.isUnlocked = (mObject.valueAsInt() != 0);
					}
					mObject = (MObject)mDictionary4.objectWithKey("UnlockChapter");
					if (mObject != null)
					{
						level.unlockChapter = (short)mObject.valueAsInt();
					}
					mObject = (MObject)mDictionary4.objectWithKey("UnlockLevel");
					if (mObject != null)
					{
						level.unlockLevel = (short)mObject.valueAsInt();
					}
					mObject = (MObject)mDictionary4.objectWithKey("UnlockKeys");
					if (mObject != null)
					{
						level.unlockKeys = (short)mObject.valueAsInt();
					}
					level.background = this.LoadBackgroundData(mDictionary4);
					chapter.levels[level.levelID] = level;
				}
			}
		}
		// Computes unlocks from the defaults alone; Read refreshes again once saved progress is
		// applied.
		this.RefreshUnlocks();
	}

	/// <summary>
	/// Recomputes unlock flags from current progress. Levels are only ever switched on here, while
	/// chapter flags beyond the first are reassigned on every pass and can turn false.
	/// </summary>
	private void RefreshUnlocks()
	{
		// Total keys are taken before the pass, from chapter totals last set by UpdateChapterData
		// or Read.
		int num = this.KeysEarned();
		int num2 = this.mChapters.count();
		for (int i = 0; i < num2; i++)
		{
			ChapterManager.Chapter chapter = this.mChapters[i];
			if (!chapter.isSurvival)
			{
				int num3 = chapter.levels.Length;
				for (int j = 0; j < num3; j++)
				{
					ChapterManager.Level level = chapter.levels[j];
					// A level unlocks when it has keys, when the previous level in its chapter has
					// keys or is complete, or when its unlockChapter and unlockLevel target are
					// both unlocked.
					if (!level.isUnlocked)
					{
						bool flag = false;
						if (level.keysEarned != 0)
						{
							flag = true;
						}
						else
						{
							if (j - 1 >= 0 && (this.mChapters[i].levels[j - 1].keysEarned != 0 || this.mChapters[i].levels[j - 1].isComplete))
							{
								level.isUnlocked = true;
								continue;
							}
							// Chapters are updated in index order, so a target chapter later in
							// the list contributes its isUnlocked from the previous pass.
							if (level.unlockChapter != -1 && level.unlockLevel != -1 && this.mChapters[(int)level.unlockChapter].isUnlocked && this.mChapters[(int)level.unlockChapter].levels[(int)level.unlockLevel].isUnlocked)
							{
								flag = true;
							}
						}
						level.isUnlocked = flag;
					}
				}
			}
			if (i != 0)
			{
				int num4 = (int)this.mChapters[i].unlockChapter;
				int num5 = (int)this.mChapters[i].unlockKeys;
				// With both fields set, the target chapter's own keys must reach unlockKeys; with
				// only unlockChapter, the chapter mirrors that chapter's unlock; with only
				// unlockKeys, total keys count, so 7 keys against a requirement of 10 stays
				// locked.
				if (num4 != -1 || num5 != -1)
				{
					if (num4 != -1)
					{
						if (num5 != -1)
						{
							chapter.isUnlocked = (this.mChapters[num4].keysEarned >= num5);
						}
						else
						{
							chapter.isUnlocked = this.mChapters[num4].isUnlocked;
						}
					}
					else
					{
						chapter.isUnlocked = (num >= num5);
					}
				}
				else
				{
					// With no requirements, the chapter opens once the previous chapter's last
					// level is complete, or at once if that chapter has no levels.
					int num6 = this.mChapters[i - 1].levels.Length;
					if (num6 == 0)
					{
						chapter.isUnlocked = true;
					}
					else
					{
						chapter.isUnlocked = this.mChapters[i - 1].levels[num6 - 1].isComplete;
					}
				}
			}
			else
			{
				// The first chapter is always unlocked.
				chapter.isUnlocked = true;
			}
		}
	}

	/// <summary>
	/// Returns null when there is no Background entry; otherwise the name is set only if given, and
	/// IgnoreLayers integers become disableLayers.
	/// </summary>
	private BackgroundManager.BackgroundLoadData LoadBackgroundData(MDictionary data)
	{
		BackgroundManager.BackgroundLoadData result = null;
		if (data == null)
		{
			return result;
		}
		MDictionary mDictionary = (MDictionary)data.objectWithKey("Background");
		if (mDictionary == null)
		{
			return result;
		}
		result = new BackgroundManager.BackgroundLoadData();
		MObject mObject = (MObject)mDictionary.objectWithKey("Name");
		if (mObject != null)
		{
			result.backgroundName = mObject.valueAsString();
		}
		MArray mArray = (MArray)mDictionary.objectWithKey("IgnoreLayers");
		if (mArray != null)
		{
			result.disableLayers = new int[mArray.count()];
			for (int i = 0; i < mArray.count(); i++)
			{
				result.disableLayers[i] = ((MObject)mArray.objectAtIndex(i)).valueAsInt();
			}
		}
		return result;
	}

	public bool GetIsChapterSurvival(int chapter)
	{
		return this.mChapters[chapter].isSurvival;
	}

	public bool GetChapterUnlocked(int chapter)
	{
		return ChapterManager.debug_unlockAllLevels || this.mChapters[chapter].isUnlocked;
	}

	public bool GetLevelUnlocked(int chapter, int level)
	{
		return ChapterManager.debug_unlockAllLevels || this.mChapters[chapter].levels[level].isUnlocked;
	}

	public bool GetLevelCompleted(int chapter, int level)
	{
		return ChapterManager.debug_unlockAllLevels || this.mChapters[chapter].levels[level].isComplete;
	}

	/// <summary>
	/// A chapter with no levels counts as completed because the loop never runs.
	/// </summary>
	public bool GetChapterCompleted(int chapter)
	{
		if (ChapterManager.debug_unlockAllLevels)
		{
			return true;
		}
		ChapterManager.Level[] levels = this.mChapters[chapter].levels;
		for (int i = 0; i < levels.Length; i++)
		{
			if (!levels[i].isComplete)
			{
				return false;
			}
		}
		return true;
	}

	public int GetNumberOfChapters()
	{
		return this.mChapters.count();
	}

	public bool GetAllLevelsInChapterComplete(int chapter)
	{
		if (chapter >= 0 && chapter <= this.mChapters.count())
		{
			if (ChapterManager.debug_unlockAllLevels)
			{
				return true;
			}
			bool result = true;
			ChapterManager.Chapter chapter2 = this.mChapters[chapter];
			int num = chapter2.levels.Length;
			for (int i = 0; i < num; i++)
			{
				if (!chapter2.levels[i].isComplete)
				{
					result = false;
					break;
				}
			}
			return result;
		}
		return false;
	}

	public int GetLevelsInChapters(int chapter)
	{
		if (chapter >= 0 && chapter <= this.GetNumberOfChapters())
		{
			if (this.mChapters[chapter].levels == null)
			{
				return 0;
			}
			return this.mChapters[chapter].levels.Length;
		}
		return 0;
	}

	public string GetCurrentChapterName()
	{
		return this.GetChapterName(this.CurrentPlayedChapterID());
	}

	public string GetChapterName(int chapter)
	{
		if (chapter >= 0 && chapter <= this.GetNumberOfChapters())
		{
			if (this.mChapters[chapter] == null)
			{
				return "Chapter " + chapter;
			}
			return this.mChapters[chapter].name;
		}
		return "Chapter " + chapter;
	}

	/// <summary>
	/// The -1 used for no requirement is reported as 0.
	/// </summary>
	public int GetChapterKeysRequired(int chapter)
	{
		if (chapter >= 0 && chapter <= this.GetNumberOfChapters())
		{
			if (this.mChapters[chapter] == null)
			{
				return 0;
			}
			int unlockKeys = (int)this.mChapters[chapter].unlockKeys;
			if (unlockKeys == -1)
			{
				return 0;
			}
			return unlockKeys;
		}
		return 0;
	}

	/// <summary>
	/// Returns the lowest chapter from index 1 up that is unlocked but has not shown its unlock
	/// animation, or -1 if none; chapter 0 is skipped since it is always unlocked.
	/// </summary>
	public int UnlockAnimationToPlay()
	{
		for (int i = 1; i < this.GetNumberOfChapters(); i++)
		{
			if (this.mChapters[i].isUnlocked && !this.mChapters[i].hasPlayedUnlockAnimation)
			{
				return i;
			}
		}
		return -1;
	}

	/// <summary>
	/// Chapter 0 and out-of-range indices report true, so callers see nothing to play for them.
	/// </summary>
	public bool HasPlayedUnlockAnimation(int chapter)
	{
		if (chapter <= 0 || chapter > this.GetNumberOfChapters())
		{
			return true;
		}
		if (this.mChapters[chapter] == null)
		{
			return true;
		}
		return this.mChapters[chapter].hasPlayedUnlockAnimation;
	}

	public bool HasPlayLockAnimation(int chapter)
	{
		if (chapter <= 0 || chapter > this.GetNumberOfChapters())
		{
			return true;
		}
		if (this.mChapters[chapter] == null)
		{
			return true;
		}
		return this.mChapters[chapter].hasPlayedLockAnimation;
	}

	public void SetUnlockAnimationPlayed(int chapter)
	{
		if (chapter <= 0 || chapter > this.GetNumberOfChapters())
		{
			return;
		}
		if (this.mChapters[chapter] == null)
		{
			return;
		}
		this.mChapters[chapter].hasPlayedUnlockAnimation = true;
	}

	public void SetLockAnimationPlayed(int chapter)
	{
		if (chapter <= 0 || chapter > this.GetNumberOfChapters())
		{
			return;
		}
		if (this.mChapters[chapter] == null)
		{
			return;
		}
		this.mChapters[chapter].hasPlayedLockAnimation = true;
	}

	/// <summary>
	/// Returns the highest level index whose requirements hold, or 0 when none do or the chapter is
	/// not survival. Levels without unlockChapter always qualify. For example, with levels needing
	/// chapters 1, 2 and 3 unlocked and only 1 and 2 open, the result is 1.
	/// </summary>
	private int GetSurvivalLevelID(int chapterID)
	{
		int num = 0;
		ChapterManager.Chapter chapter = this.mChapters[chapterID];
		if (!chapter.isSurvival)
		{
			return num;
		}
		int num2 = chapter.levels.Length;
		for (int i = 0; i < num2; i++)
		{
			ChapterManager.Level level = chapter.levels[i];
			bool flag = true;
			if (level.unlockChapter != -1)
			{
				if (!this.mChapters[(int)level.unlockChapter].isUnlocked)
				{
					flag = false;
				}
				if (level.unlockLevel != -1)
				{
					ChapterManager.Level level2 = this.mChapters[(int)level.unlockChapter].levels[(int)level.unlockLevel];
					if (!level2.isUnlocked)
					{
						flag = false;
					}
				}
				// Keys are compared against the target chapter's own total, not the overall total.
				if (level.unlockKeys != -1 && this.mChapters[(int)level.unlockChapter].keysEarned < level.unlockKeys)
				{
					flag = false;
				}
			}
			if (flag)
			{
				num = i;
			}
		}
		return num;
	}

	public bool PlaySurvivalLevel()
	{
		int num = -1;
		int num2 = this.mChapters.count();
		for (int i = 0; i < num2; i++)
		{
			ChapterManager.Chapter chapter = this.mChapters[i];
			if (chapter.isSurvival && chapter.levels != null && chapter.levels.Length > 0)
			{
				num = i;
				break;
			}
		}
		// Passes strickLock false so the lock check is bypassed; the level argument is not used
		// for survival chapters.
		return num >= 0 && this.PlayLevel(num, 0, false);
	}

	public bool PlayLevel(int chapter, int level)
	{
		return this.PlayLevel(chapter, level, true);
	}

	/// <summary>
	/// Returns false and leaves the current selection unchanged when the range or lock check fails;
	/// the two-argument overload always enforces the lock.
	/// </summary>
	public bool PlayLevel(int chapter, int level, bool strickLock)
	{
		if (chapter < 0 || chapter > this.GetNumberOfChapters())
		{
			return false;
		}
		if (level > this.GetLevelsInChapters(chapter))
		{
			return false;
		}
		if (!this.GetLevelUnlocked(chapter, level) && strickLock)
		{
			return false;
		}
		this.mCurrentChapter = this.mChapters[chapter];
		if (!this.mCurrentChapter.isSurvival)
		{
			this.mCurrentLevel = this.mCurrentChapter.levels[level];
		}
		else
		{
			// Survival chapters ignore the requested level and play the furthest one whose
			// requirements are met.
			int survivalLevelID = this.GetSurvivalLevelID(chapter);
			this.mCurrentLevel = this.mCurrentChapter.levels[survivalLevelID];
		}
		// Selecting a level also moves the state machine into GAME and resumes a paused game with
		// eRestart.
		if (!StateMachine.MainInstance().isInGameState())
		{
			StateMachine.MainInstance().SwitchState("GAME");
		}
		if (Game.Instance.isPaused)
		{
			Game.Instance.UnPauseTheGame(Game.ResumeState.eRestart);
		}
		return true;
	}

	public bool HasNextChapter()
	{
		return this.mCurrentChapter != null && !this.mCurrentChapter.isSurvival && this.mCurrentChapter.chapterID + 1 < this.mChapters.count();
	}

	/// <summary>
	/// Relies on levelID matching the array index, which loading guarantees by storing each level
	/// at slot levelID.
	/// </summary>
	public bool HasNextLevel()
	{
		return this.mCurrentLevel != null && this.mCurrentChapter != null && !this.mCurrentChapter.isSurvival && this.mCurrentLevel.levelID + 1 < this.mChapters[this.mCurrentChapter.chapterID].levels.Length;
	}

	/// <summary>
	/// Falls back to chapter 0, level 0 when nothing is current or there is no next chapter; the
	/// result is PlayLevel's, so a locked target returns false.
	/// </summary>
	public bool NextChapter()
	{
		if (this.mCurrentChapter == null || this.mCurrentLevel == null || !this.HasNextChapter())
		{
			return this.PlayLevel(0, 0);
		}
		return this.PlayLevel(this.mCurrentChapter.chapterID + 1, 0);
	}

	public bool NextLevel()
	{
		if (this.mCurrentChapter == null || this.mCurrentLevel == null || !this.HasNextLevel())
		{
			return this.PlayLevel(0, 0);
		}
		return this.PlayLevel(this.mCurrentChapter.chapterID, this.mCurrentLevel.levelID + 1);
	}

	/// <summary>
	/// With nothing selected, this tries PlayLevel(0, 0), which also switches to the game state.
	/// </summary>
	public ChapterManager.Chapter GetCurrentChapter()
	{
		if (this.mCurrentChapter == null)
		{
			this.PlayLevel(0, 0);
		}
		return this.mCurrentChapter;
	}

	public ChapterManager.Level GetCurrentLevel()
	{
		if (this.mCurrentLevel == null)
		{
			this.PlayLevel(0, 0);
		}
		return this.mCurrentLevel;
	}

	/// <summary>
	/// Returns false and changes nothing; ClearChapters calls it before replacing the list.
	/// </summary>
	public bool UnloadChapter()
	{
		return false;
	}

	/// <summary>
	/// Reports 0 when nothing is selected, unlike GetCurrentLevelID, which dereferences the current
	/// level directly.
	/// </summary>
	public int CurrentPlayedLevelID()
	{
		if (this.mCurrentLevel == null)
		{
			return 0;
		}
		return this.mCurrentLevel.levelID;
	}

	public int CurrentPlayedChapterID()
	{
		if (this.mCurrentChapter == null)
		{
			return 0;
		}
		return this.mCurrentChapter.chapterID;
	}

	/// <summary>
	/// These parameterless accessors read the current level or chapter without a null check, so a
	/// level must have been selected first.
	/// </summary>
	public int KeysEarnedInLevel()
	{
		return (int)this.mCurrentLevel.keysEarned;
	}

	public float BestTimeInLevel()
	{
		return this.mCurrentLevel.bestTime;
	}

	public int BestScoreInLevel()
	{
		return this.mCurrentLevel.bestScore;
	}

	public int KeysEarnedInLevel(int chapter, int level)
	{
		return (int)this.mChapters[chapter].levels[level].keysEarned;
	}

	public float BestTimeInLevel(int chapter, int level)
	{
		return this.mChapters[chapter].levels[level].bestTime;
	}

	public int BestScoreInLevel(int chapter, int level)
	{
		return this.mChapters[chapter].levels[level].bestScore;
	}

	public int KeysEarnedInChapter()
	{
		return (int)this.mCurrentChapter.keysEarned;
	}

	public float BestTimeInChapter()
	{
		return this.mCurrentChapter.bestTime;
	}

	public int BestScoreInChapter()
	{
		return this.mCurrentChapter.bestScore;
	}

	public int KeysEarnedInChapter(int chapter)
	{
		return (int)this.mChapters[chapter].keysEarned;
	}

	public float BestTimeInChapter(int chapter)
	{
		return this.mChapters[chapter].bestTime;
	}

	public int BestScoreInChapter(int chapter)
	{
		return this.mChapters[chapter].bestScore;
	}

	public string ChapterName(int chapter)
	{
		return this.mChapters[chapter].name;
	}

	public string LevelName(int chapter, int level)
	{
		return this.mChapters[chapter].levels[level].name;
	}

	public string LevelFile(int chapter, int level)
	{
		return this.mChapters[chapter].levels[level].fileName;
	}

	public string SecondaryLevelFile(int chapter, int level)
	{
		return this.mChapters[chapter].levels[level].secondaryFileName;
	}

	public int GetCurrentChapterID()
	{
		return this.mCurrentChapter.chapterID;
	}

	public int GetCurrentLevelID()
	{
		return this.mCurrentLevel.levelID;
	}

	/// <summary>
	/// Sums chapter totals, so keys given with updateChapter false are not counted until the
	/// chapter is re-totalled.
	/// </summary>
	public int KeysEarned()
	{
		int num = 0;
		for (int i = 0; i < this.GetNumberOfChapters(); i++)
		{
			num += this.KeysEarnedInChapter(i);
		}
		return num;
	}

	/// <summary>
	/// The level's background wins only when it exists and has a non-empty name; otherwise the
	/// chapter's is returned, which may itself be null.
	/// </summary>
	public BackgroundManager.BackgroundLoadData CurrentLevelBackground()
	{
		if (this.mCurrentChapter == null || this.mCurrentLevel == null)
		{
			return null;
		}
		if (this.mCurrentLevel.background != null)
		{
			if (string.IsNullOrEmpty(this.mCurrentLevel.background.backgroundName))
			{
				return this.mCurrentChapter.background;
			}
			return this.mCurrentLevel.background;
		}
		else
		{
			return this.mCurrentChapter.background;
		}
	}

	public void GiveLevelCompleted()
	{
		this.GiveLevelCompleted(true);
	}

	/// <summary>
	/// Passing false skips re-totalling and unlock refresh, so several Give calls can share one
	/// refresh made by the last call.
	/// </summary>
	public void GiveLevelCompleted(bool updateChapter)
	{
		if (this.mCurrentLevel == null)
		{
			return;
		}
		this.mCurrentLevel.isComplete = true;
		if (this.mCurrentChapter != null && updateChapter)
		{
			this.UpdateChapterData(this.mCurrentChapter.chapterID);
		}
	}

	public void GiveKeysEarnedInLevel(int keys)
	{
		this.GiveKeysEarnedInLevel(keys, true);
	}

	/// <summary>
	/// Negative counts become 0 and only a higher count replaces the stored one, so keys never
	/// decrease.
	/// </summary>
	public void GiveKeysEarnedInLevel(int keys, bool updateChapter)
	{
		if (keys < 0)
		{
			keys = 0;
		}
		if (this.mCurrentLevel == null)
		{
			return;
		}
		if (keys > (int)this.mCurrentLevel.keysEarned)
		{
			this.mCurrentLevel.keysEarned = (short)keys;
		}
		if (this.mCurrentChapter != null && updateChapter)
		{
			this.UpdateChapterData(this.mCurrentChapter.chapterID);
		}
	}

	public void GiveTimeInLevel(float time)
	{
		this.GiveTimeInLevel(time, true);
	}

	/// <summary>
	/// Non-positive times are ignored. Starting from -1, a run of 42.5 sets best to 42.5; a later
	/// run of 50 keeps that best and raises totalTime to 92.5.
	/// </summary>
	public void GiveTimeInLevel(float time, bool updateChapter)
	{
		if (time <= 0f)
		{
			return;
		}
		if (this.mCurrentLevel == null)
		{
			return;
		}
		if (this.mCurrentLevel.bestTime <= 0f || this.mCurrentLevel.bestTime > time)
		{
			this.mCurrentLevel.bestTime = time;
		}
		this.mCurrentLevel.totalTime += time;
		if (this.mCurrentChapter != null && updateChapter)
		{
			this.UpdateChapterData(this.mCurrentChapter.chapterID);
		}
	}

	/// <summary>
	/// Takes level before chapter; the chapter is re-totalled only when the score improves.
	/// </summary>
	public void UpdateBestScoreForLevel(int level, int chapter, int score)
	{
		if (chapter < 0 || chapter >= this.mChapters.count())
		{
			return;
		}
		ChapterManager.Chapter chapter2 = this.mChapters.objectAtIndex(chapter);
		if (level < 0 || level >= chapter2.levels.Length)
		{
			return;
		}
		ChapterManager.Level level2 = chapter2.levels[level];
		int bestScore = level2.bestScore;
		if (score > bestScore)
		{
			level2.bestScore = score;
			this.UpdateChapterData(chapter);
		}
	}

	/// <summary>
	/// Rebuilds chapter totals from its levels, then refreshes unlocks across all chapters.
	/// </summary>
	private void UpdateChapterData(int chapter)
	{
		if (chapter < 0 || chapter >= this.mChapters.count())
		{
			return;
		}
		ChapterManager.Chapter chapter2 = this.mChapters.objectAtIndex(chapter);
		int num = chapter2.levels.Length;
		chapter2.bestTime = 0f;
		chapter2.bestScore = 0;
		chapter2.keysEarned = 0;
		for (int i = 0; i < num; i++)
		{
			ChapterManager.Level level = chapter2.levels[i];
			// Only positive times are added, so unplayed levels at -1 do not reduce the total:
			// times 30, -1 and 45 give 75.
			if (level.bestTime > 0f)
			{
				chapter2.bestTime += level.bestTime;
			}
			chapter2.bestScore += level.bestScore;
			chapter2.keysEarned += level.keysEarned;
		}
		this.RefreshUnlocks();
	}

	public override string FileID()
	{
		return "0x002B";
	}

	/// <summary>
	/// Field order must match Write exactly. Saved data is applied only when the saved chapter
	/// count, and per chapter the level count, equals what was loaded from JSON; otherwise values
	/// are read and discarded so the stream stays aligned.
	/// </summary>
	public override void Read(GameFile.GameFileReader file)
	{
		int num = this.mChapters.count();
		int num2 = file.ReadInt();
		for (int i = 0; i < num2; i++)
		{
			int bestScore = file.ReadInt();
			float bestTime = file.ReadFloat();
			float num3 = file.ReadFloat();
			short keysEarned = file.ReadShort();
			bool isUnlocked = file.ReadByte() != 0;
			// The chapter's second float and this byte are read to keep alignment but are not
			// applied.
			bool flag = file.ReadByte() != 0;
			bool hasPlayedUnlockAnimation = file.ReadByte() != 0;
			bool hasPlayedLockAnimation = file.ReadByte() != 0;
			ChapterManager.Chapter chapter = null;
			if (num2 == num)
			{
				chapter = this.mChapters[i];
				chapter.bestTime = bestTime;
				chapter.bestScore = bestScore;
				chapter.keysEarned = keysEarned;
				chapter.isUnlocked = isUnlocked;
				chapter.hasPlayedUnlockAnimation = hasPlayedUnlockAnimation;
				chapter.hasPlayedLockAnimation = hasPlayedLockAnimation;
			}
			int num4 = file.ReadInt();
			for (int j = 0; j < num4; j++)
			{
				bestScore = file.ReadInt();
				bestTime = file.ReadFloat();
				num3 = file.ReadFloat();
				keysEarned = file.ReadShort();
				isUnlocked = (file.ReadByte() != 0);
				flag = (file.ReadByte() != 0);
				if (chapter != null && num4 == chapter.levels.Length)
				{
					ChapterManager.Level level = chapter.levels[j];
					level.isComplete = flag;
					level.isUnlocked = isUnlocked;
					level.bestTime = bestTime;
					level.bestScore = bestScore;
					level.totalTime = num3;
					level.keysEarned = keysEarned;
				}
			}
		}
		// Chapter unlocks beyond the first are reassigned here, so the restored chapter isUnlocked
		// value does not survive unless the rules agree.
		this.RefreshUnlocks();
	}

	/// <summary>
	/// Writes each chapter's totals and flags followed by its levels, in the order Read expects.
	/// </summary>
	public override void Write(GameFile.GameFileWriter file)
	{
		int count = this.mChapters.count();
		file.Write(count);
		for (int i = 0; i < count; i++)
		{
			ChapterManager.Chapter chapter = this.mChapters[i];
			file.Write(chapter.bestScore);
			file.Write(chapter.bestTime);
			// The chapter slots that Read does not apply are written as constant zeros.
			file.Write(0f);
			file.Write(chapter.keysEarned);
			file.Write((byte)((!chapter.isUnlocked) ? 0 : 1));
			file.Write((byte)0);
			file.Write((byte)((!chapter.hasPlayedUnlockAnimation) ? 0 : 1));
			file.Write((byte)((!chapter.hasPlayedLockAnimation) ? 0 : 1));
			int num = chapter.levels.Length;
			file.Write(num);
			for (int j = 0; j < num; j++)
			{
				ChapterManager.Level level = chapter.levels[j];
				file.Write(level.bestScore);
				file.Write(level.bestTime);
				file.Write(level.totalTime);
				file.Write(level.keysEarned);
				file.Write((byte)((!level.isUnlocked) ? 0 : 1));
				file.Write((byte)((!level.isComplete) ? 0 : 1));
			}
		}
	}

	public override short FileVersion()
	{
		return 0;
	}
}
