/*
 * Turns cut and out-of-bounds events from the state machine into scoring, combo, gauge and
 * statistics updates. Each "cut" goes through HandleCut, which tracks chains of body-part cuts,
 * counts kills by target name and side, scores kills and queues them into the current combo.
 * Update must run every frame: it closes the combo once no kill has come within the allowed gap,
 * and RegisterCombo then pays out tier bonuses, shows a popup and launches charge orbs. Score goes
 * to Game's total at once, and reaches the display score later through pooled ComboText popups or
 * the bust path. Reset rebuilds the tier tables and gauge from factory data, and
 * ReportEndOfGameStats saves counts to PlayerPrefs and achievements.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Payload of the "cut" event: the target hit, the two model parts the cut touched, and whether it
/// killed.
/// </summary>
public class CutEventData
{
	public Target						target;
	public TargetModel.ModelPartInfo	bodyPart1, bodyPart2;
	public bool							isKill;

	public CutEventData()
	{
	}

	~CutEventData()
	{
		target = null;
		bodyPart1 = null;
		bodyPart2 = null;
		isKill = false;
	}
}

// Registered for "CutManager"
// Expects ("cut", CutEventData)
public class CutManager : ISMEventDelegate
{
	/// <summary>
	/// Smallest and largest numKillsForCombo over the editor combo entries; every tier array is
	/// indexed by cut count minus minComboToRegister.
	/// </summary>
	private int							maxComboToRegister;
	private int							minComboToRegister;

	/// <summary>
	/// How many combos were completed per tier this session, indexed the same way as the other tier
	/// arrays.
	/// </summary>
	private int [ ]						combos;
	private int [ ]						comboAdditionalPoints;
	private float [ ]					comboCharge;
	private string [ ]					comboPfxNames;

	/// <summary>
	/// Longest gap after a kill before the combo closes; 0.25 s unless the cut data overrides it.
	/// </summary>
	private float						comboMaxTimeBetweenCut;
	private float						timeSinceLastCut; // current lapsed time since last cut
	private int							cutsInCurrentCombo;
	/// <summary>
	/// Sum of kill scores in the current combo outside slow-mo; scaled by the weapon's
	/// comboMultiplier when the combo registers.
	/// </summary>
	private int							accumulatedScoreDuringCombo;
	/// <summary>
	/// Same sum but without secondary-weapon kills, whose popup already carries their score; paid
	/// to the display score when the combo busts.
	/// </summary>
	private int							accumulatedScoreDuringComboForNonCombo;
	private int							numDarkSideKills;
	private int							numLightSideKills;
	private int							numAccidentalKills;

	/// <summary>
	/// Order here fixes the index into the three body-part arrays; names not listed map to -1 and
	/// are not counted.
	/// </summary>
	private static string [ ]			bodyParts = new string [ ]
	{
		"head",
		"L_arm",
		"R_arm",
		"L_leg",
		"R_leg",
		"torso",
		"waist",
		"weapon",
	};
	private int [ ]						bodyPartCutTotals; // body part cut totals for game session
	/// <summary>
	/// Longest run of consecutive cuts that touched each part; a run still going is only copied in
	/// once it breaks.
	/// </summary>
	private int [ ]						bodyPartPartCutChainTotals; // body part cut chains for game session
	private int [ ]						bodyPartPartCutCurrentChains; // currently recording body part cut chains

	public ForceGauge					forceGauge;

	/// <summary>
	/// Live ComboText popups; each is removed and returned to the factory either in its done
	/// callback or on Reset.
	/// </summary>
	private MTools.MArray				comboTexts;
		
	/// <summary>
	/// Positions and names of kills in the current combo, cleared after each RegisterCombo; kills
	/// are added together with the cutsInCurrentCombo increment, so the list is non-empty whenever
	/// a combo is registered.
	/// </summary>
	private List< Vector3 >				targetPositions; // col of zombie killed positions
	private List< string >				targetNames; // col of zombie killed names
	private ParticleEmitter				orbToGaugeEmitter;	//	This is the thing that adds to the gauge
	//	FOR REPORTING
	public Hashtable					numTargetsKilledForType = new Hashtable();
	public Hashtable					numTargetsMissedForType = new Hashtable();

	public int NumDarkSideKills
	{
		get { return numDarkSideKills; }
	}

	public int NumLightSideKills
	{
		get { return numLightSideKills; }
	}

	public CutManager()
	{
		// Registration comes first; Reset must follow because it builds the tier arrays and the
		// gauge that Update and HandleCut use.
		StateMachine.MainInstance().RegisterEventDelegate("CutManager", this, new string []{ "target_reached_out_of_bounds", "cut" /* Data is "target", could be null */ });
		Reset();
	}

	// needed funcs forced by ISMEventDelegate
	bool ISMEventDelegate.OnPost(SMEvent ev)
	{
		// All three delegate paths share OnEvent, which returns false in every case.
		return OnEvent(ev);
	}

	bool ISMEventDelegate.OnPostedEvent( SMEvent ev )
	{
		return OnEvent(ev);
	}// end OnPostedEvent

	bool ISMEventDelegate.OnBroadcaseEvent( SMEvent ev )
	{
		return OnEvent(ev);
	}

	/// <summary>
	/// Tiers span min to max inclusive, e.g. min 3 and max 6 give 4.
	/// </summary>
	public int GetNumberPossibleCombos()
	{
		return (maxComboToRegister - minComboToRegister + 1);
	}// end GetNumberPossibleCombos

	public int GetComboCount(int id)
	{
		return combos[id];
	}// end GetComboCount

	public int MinComboToRegister()
	{
		return minComboToRegister;
	}// end MinComboToRegister

	public int MaxComboToRegister()
	{
		return maxComboToRegister;
	}// end MaxComboToRegister

	/// <summary>
	/// Clears session counters and popups, then loads "CutData01" from the factory to rebuild the
	/// gauge and tier tables, returning the data object when done.
	/// </summary>
	public void Reset()
	{
		minComboToRegister = 0;
		maxComboToRegister = 0;
		accumulatedScoreDuringCombo = 0;
		accumulatedScoreDuringComboForNonCombo = 0;
		comboMaxTimeBetweenCut = 0.25f;
		timeSinceLastCut = 0.0f;
		cutsInCurrentCombo = 0;
		numDarkSideKills = 0;
		numLightSideKills = 0;
		bodyPartCutTotals = new int[ bodyParts.Length ];
		bodyPartPartCutChainTotals = new int[ bodyParts.Length ];
		bodyPartPartCutCurrentChains = new int[ bodyParts.Length ];
		targetPositions = new List<Vector3>();
		targetNames = new List<string>();
		numTargetsKilledForType = new Hashtable();
		numTargetsMissedForType = new Hashtable();

		// Popups are handed back to the factory one at a time before the array is cleared so
		// pooled objects are not dropped.
		if(comboTexts != null)
		{
			while(comboTexts.count() > 0)
			{
				ComboText text = (ComboText) comboTexts.objectAtIndex(0);
				comboTexts.removeObjectAtIndex(0);
				GameFactory.Instance.ReturnObject(text, GameFactoryBaseObj.GameFactoryObjIDs.eComboText, text.gameObject.name);
			}
			comboTexts.fullClear();
		}
		else
		{
			comboTexts = new MTools.MArray();
		}

		CutEditorData	cutData = (CutEditorData )GameFactory.Instance.GetObject(GameFactoryBaseObj.GameFactoryObjIDs.eCutEditorData, "CutData01" );

		// Without cut data the tier arrays are empty, min and max stay 0, the gap stays 0.25 s and
		// a default gauge is made.
		if(cutData == null)
		{
			combos = new int[0];
			comboAdditionalPoints = new int[0];
			comboCharge = new float[0];
			comboPfxNames = new string[0];
			forceGauge = new ForceGauge();
			return;
		}
		comboMaxTimeBetweenCut = cutData.ComboMaxTimeBetweenCuts;

		if(forceGauge != null)
		{
			// The old gauge is shut down before its replacement is created.
			forceGauge.ShutDown();
		}

		String currentSmartBomb = Inventory.Instance.GetCurrentSmartBomb();
		forceGauge = new ForceGauge(cutData.forceGaugeEditorData, new String[] { currentSmartBomb });

		// determine max & min combo to register
		if(cutData.cutComboEditorDatas.Length > 0)
		{
			// Extreme seeds so the first entry sets both bounds.
			minComboToRegister = int.MaxValue;
			maxComboToRegister = int.MinValue;
		}
		else
		{
			// With no combo entries the data object is still returned to the factory; unlike the
			// null case, the gauge was already rebuilt from it.
			combos = new int[0];
			comboAdditionalPoints = new int[0];
			comboPfxNames = new string[0];
			comboCharge = new float[0];
			GameFactory.Instance.ReturnObject(cutData, GameFactoryBaseObj.GameFactoryObjIDs.eCutEditorData, cutData.Name);
			return;
		}
		for(int i = 0; i < cutData.cutComboEditorDatas.Length; ++i)
		{
			if(minComboToRegister > cutData.cutComboEditorDatas[i].numKillsForCombo)
			{
				minComboToRegister = cutData.cutComboEditorDatas[i].numKillsForCombo;
			}
			if(maxComboToRegister < cutData.cutComboEditorDatas[i].numKillsForCombo)
			{
				maxComboToRegister = cutData.cutComboEditorDatas[i].numKillsForCombo;
			}
		}
				
		// create all the combos
		combos = new int[maxComboToRegister - minComboToRegister + 1];
		comboAdditionalPoints = new int[maxComboToRegister - minComboToRegister + 1];
		comboCharge = new float[maxComboToRegister - minComboToRegister + 1];
		comboPfxNames = new string[maxComboToRegister - minComboToRegister + 1];
		// For each count, take the entry with exactly that count, else the entry with the largest
		// count below it, starting from entry 0. With entries of 3 and 5 kills: count 3 keeps
		// entry 0, count 4 finds no smaller entry and keeps entry 0, count 5 matches entry 1.
		for(int i = 0; i < comboAdditionalPoints.Length; ++i)
		{
			int numKillsForCombo = minComboToRegister + i;
			int bestMatchForCombo = 0;
			for(int n = 1; n < cutData.cutComboEditorDatas.Length; ++n)
			{
				if(cutData.cutComboEditorDatas[n].numKillsForCombo == numKillsForCombo)
				{
					bestMatchForCombo = n;
					break;
				}
				else if(cutData.cutComboEditorDatas[n].numKillsForCombo < numKillsForCombo)
				{
					if(cutData.cutComboEditorDatas[n].numKillsForCombo > cutData.cutComboEditorDatas[bestMatchForCombo].numKillsForCombo)
					{
						bestMatchForCombo = n;
					}
				}
			}

			comboAdditionalPoints[i] = cutData.cutComboEditorDatas[bestMatchForCombo].additionPoints;
			comboPfxNames[i] = cutData.cutComboEditorDatas[bestMatchForCombo].pfxName;
			comboCharge[i] = cutData.cutComboEditorDatas[bestMatchForCombo].forceCharge;
		}

		GameFactory.Instance.ReturnObject(cutData, GameFactoryBaseObj.GameFactoryObjIDs.eCutEditorData, cutData.Name);
	}

	public int GetTotalCombos()
	{
		// Total completed combos over all tiers.
		int combosTotal = 0;
		for(int i = 0; i < combos.Length; ++i)
		{
			combosTotal += combos[i];
		}
		return combosTotal;
	}

	public void Update(float dt)
	{
		// forceGauge is never null here, because every path of Reset assigns it.
		timeSinceLastCut += dt;

		// we're only going to add to the combo after timeSinceLastCut passes combo gap
		if(timeSinceLastCut > comboMaxTimeBetweenCut && cutsInCurrentCombo > 0)
		{
			// A combo closes only after the gap is exceeded with at least one cut queued;
			// HandleCut zeroes the timer on each kill.
			RegisterCombo();
		}

		forceGauge.Update(dt);
	}

	private void HandleCut(CutEventData data)
	{
		// Body-part tracking runs for every cut; only kills go further, and a kill resets the
		// combo timer even when its target is null.
		if(data == null)
		{
			return;
		}
		
		// keep tracking of body part chains
		UpdateBodyPartCuts(data);
			
		// treat the kill now
		if(!data.isKill)
		{
			return;
		}
			
		timeSinceLastCut = 0.0f;
			
		if(data.target == null)
		{
			return;
		}
		else
		{
			// FillGauge targets send orbs worth a full gauge charge; other targets send the
			// current weapon's KillCharge, but only when it is positive.
			if(data.target.FillGauge)
			{
				List<Vector3> positions = new List<Vector3>(1);
				positions.Add(data.target.transform.position);
				CreateOrbs(positions, forceGauge.GetChargeAtFull(false));
			}
			else
			{
				Weapon currentWeap = null;
				if(Armory.Instance != null)
				{
					currentWeap = Armory.Instance.GetCurrentWeapon();
				}
				if(currentWeap != null && currentWeap.KillCharge > 0)
				{
					List<Vector3> positions = new List<Vector3>(1);
					positions.Add(data.target.transform.position);
					CreateOrbs( positions, currentWeap.KillCharge );
				}
			}

			// Per-type kill counts, keyed by GameObject name, used by ReportEndOfGameStats.
			if(!numTargetsKilledForType.Contains(data.target.gameObject.name))
			{
				numTargetsKilledForType[data.target.gameObject.name] = 1;
			}
			else
			{
				numTargetsKilledForType[data.target.gameObject.name] = (int)numTargetsKilledForType[data.target.gameObject.name] + 1;
			}
		}

		// add to combo if target isn't the same dark side as player
		if(data.target.IsNeutral || Game.Instance.gameMode == null || data.target.isDark != Game.Instance.gameMode.isDark)
		{
			// set your combo details to correspond to this target now
			cutsInCurrentCombo++;
			targetPositions.Add(data.target.transform.position);
			targetNames.Add(data.target.gameObject.name);
			// register score if it's not a boss
			if(!data.target.isBoss)
			{
				// Score is ScorePoints times gauge multiplier times weapon meatMultiplier,
				// truncated, e.g. 100 × 2 × 1.5 = 300. It goes to the total score only; the
				// display score gets it later from a popup or the bust path.
				int scoreToAdd = (int) ( data.target.ScorePoints * forceGauge.GetCurrentMultiplier() *
					Armory.Instance.GetCurrentWeapon().meatMultiplier );
				AddScore(scoreToAdd, true, false, true, data.target.transform.position);

				// create killtext
				if(forceGauge.IsInSlowMo)
				{
					// In slow-mo each kill gets its own popup carrying its score, and that score
					// is not added to the combo sums.
					CreateKillText(data.target.transform.position + new Vector3(0,0,10f), 
							"X" + forceGauge.GetCurrentMultiplier().ToString(), null, scoreToAdd, 
							false, true, (int) (forceGauge.GetCurrentMultiplier() - 1f), null);
				}
				else
				{
					accumulatedScoreDuringCombo += scoreToAdd;
					if(Armory.Instance.GetCurrentWeapon() == Armory.Instance.GetSecondaryWeapon())
					{
						// A secondary-weapon kill shows its own popup and sets the combo count
						// back to 1, so it never builds higher tiers.
						CreateKillText(data.target.transform.position + new Vector3(0,0,10f),
									null, null, scoreToAdd, false, true, 0, null, 0f);
						cutsInCurrentCombo = 1;
					}
					else
					{
						accumulatedScoreDuringComboForNonCombo += scoreToAdd;
					}
				}
			}
		}

		// Neutral targets skip side counting. Session and Game-wide totals rise together, and a
		// same-side kill also counts as accidental and is reported to the gauge.
		if(!data.target.IsNeutral)
		{
			// track kills per samurai
			if(data.target.isDark)
			{
				numDarkSideKills++;
				Game.Instance.totalDarkKills++;
			}
			else
			{
				numLightSideKills++;
				Game.Instance.totalLightKills++;
			}

			// if target is same as player, add to appropriate counters
			if(Game.Instance.gameMode == null)
			{
				return;
			}
			if(data.target.isDark == Game.Instance.gameMode.isDark)
			{
				numAccidentalKills++;
				Game.Instance.totalAccidentalKills++;
				forceGauge.HandleFriendlyKill();
			}
		}
	}

	/// <summary>
	/// Needs both parts. Parts touched by this cut extend their current chain; every other part has
	/// its chain compared with its best and then reset to 0. If both parts are the same, that
	/// part's total and chain rise by 2.
	/// </summary>
	private void UpdateBodyPartCuts(CutEventData data)
	{
		if(data == null || data.bodyPart1 == null || data.bodyPart2 == null)
		{
			return;
		}
		
		// get the body parts that the cut pertains to
		string part1 = TargetModel.GetBodyPartName(data.bodyPart1);
		string part2 = TargetModel.GetBodyPartName(data.bodyPart2);
		
		// update our totals
		int index1 = IndexForBodyPart(part1);
		int index2 = IndexForBodyPart(part2);
		if(index1 != -1)
		{
			bodyPartCutTotals[index1]++;
		}
		if(index2 != -1)
		{
			bodyPartCutTotals[index2]++;
		}
		
		// update our chain calculations
		for(int i = 0; i < bodyPartPartCutCurrentChains.Length; ++i)
		{
			if(i == index1 || i == index2) // are we on either one of the parts just cut?
			{
				if(i == index1)
				{
					bodyPartPartCutCurrentChains[index1]++;
				}
				if(i == index2)
				{
					bodyPartPartCutCurrentChains[index2]++;
				}
			}
			else
			{
				// add chain (if we're pushing it) to our chain totals if necessary
				if(bodyPartPartCutCurrentChains[i] > bodyPartPartCutChainTotals[i])
				{
					bodyPartPartCutChainTotals[i] = bodyPartPartCutCurrentChains[i];
				}
				bodyPartPartCutCurrentChains[i] = 0;
			}
		}
	}
	
	/// <summary>
	/// Linear search by exact string match; returns -1 when the name is not in bodyParts.
	/// </summary>
	private int IndexForBodyPart(string name)
	{
		for(int i = 0; i < bodyParts.Length; ++i)
		{
			if(name.Equals(bodyParts[i]))
			{
				return i;
			}
		}
		return -1;
	}

	private void RegisterCombo()
	{
		// Tier index is cuts minus min, clamped to the last tier, e.g. min 3, 6 cuts and 2 tiers
		// give index 1. A negative index, or empty tables (clamped to -1), gives 0 explosion
		// points. Points are the tier's additionPoints times comboMultiplier times meatMultiplier
		// and go to the total score in both branches.
		Weapon currentWeap = Armory.Instance.GetCurrentWeapon();
		
		int explosionScore =  cutsInCurrentCombo - minComboToRegister;
		int pointsFromExplosion = 0;
		if(explosionScore >= comboAdditionalPoints.Length)
		{
			explosionScore = comboAdditionalPoints.Length - 1;
		}
		if(explosionScore >= 0)
		{
			pointsFromExplosion = (int) (comboAdditionalPoints[explosionScore] * currentWeap.comboMultiplier * currentWeap.meatMultiplier);
		}
		AddScore(pointsFromExplosion, true, false, true, targetPositions[targetPositions.Count-1]);
			
		// only do combo effects if the combo doesn't bust
		if(cutsInCurrentCombo >= minComboToRegister && combos.Length > 0)
		{
			// create killtext
			int currentComboScore = accumulatedScoreDuringCombo;
			accumulatedScoreDuringCombo = (int) (accumulatedScoreDuringCombo * currentWeap.comboMultiplier);
			currentComboScore = accumulatedScoreDuringCombo - currentComboScore;
			if(currentComboScore > 0)
			{
				AddScore(currentComboScore, true, false, true, targetPositions[targetPositions.Count-1]);
			}
				
			// display combos achieved
			explosionScore = cutsInCurrentCombo - minComboToRegister;
			if(explosionScore >= combos.Length)
			{
				explosionScore = combos.Length - 1;
			}
			if(explosionScore >= 0)
			{
				combos[explosionScore]++;
			}

			// send triggers to achievements
			Achievements.TriggerID[] eventTriggerIDArray = new Achievements.TriggerID[1];
			Achievements.instance.TriggerEvent(new Achievements.AchievementTriggerEventData(eventTriggerIDArray, cutsInCurrentCombo));
			// send names only trigger
			eventTriggerIDArray = new Achievements.TriggerID[1];
			eventTriggerIDArray[0] = Achievements.TriggerID.eComboTargets;
			Achievements.instance.TriggerEvent(new Achievements.AchievementTriggerEventData(eventTriggerIDArray, 0, string.Empty, targetNames));

			CreateKillText(targetPositions[targetPositions.Count-1] + new Vector3(0,0,10f), 
					"X" + currentWeap.comboMultiplier.ToString(),
					"COMBO", 
					accumulatedScoreDuringCombo + pointsFromExplosion, // add additional points from explosion
					false, true, cutsInCurrentCombo - minComboToRegister, null);
				
			// create orbs...
			if(!forceGauge.IsInSlowMo && !Game.Instance.gameMode.bossManager.IsInBossMode)
			{
				CreateOrbs(targetPositions, comboCharge[explosionScore]);
			}
			
			ZombieTossTutorial.Instance.Trigger(ZombieTossTutorial.Instance.ComboKillTrigger);
				
		}
		else
		{
			// Bust path: the gauge is told the combo ended, and the unscaled kill sum plus
			// explosion points go to the display score only, since the total already has them.
			ZombieTossTutorial.Instance.Trigger(ZombieTossTutorial.Instance.NonComboKillTrigger);
			
			// tell the force gauge that we've ended combo
			forceGauge.HandleNonComboKill();
			AddScore(accumulatedScoreDuringComboForNonCombo + pointsFromExplosion, false, true, true, targetPositions[targetPositions.Count-1]);
		}
		// Combo state is cleared for the next run of kills.
		cutsInCurrentCombo = 0;
		accumulatedScoreDuringCombo = 0;
		accumulatedScoreDuringComboForNonCombo = 0;
		targetPositions.Clear();
		targetNames.Clear();
	}

	public void ComboTextDoneCallback(ComboText comboText)
	{
		// Adds the popup's stored score to the display score only when GoToScore is set and the
		// score is non-zero, then drops the popup and returns it to the factory.
		if(comboText.GoToScore && (int) comboText.Data != 0)
		{
			AddScore((int)comboText.Data, false, true, false, Vector3.zero);
		}
		comboTexts.removeObject(comboText);
		GameFactory.Instance.ReturnObject(comboText, GameFactoryBaseObj.GameFactoryObjIDs.eComboText, comboText.gameObject.name);
	}

	public void CreateKillText( Vector3 pos, string topText, string bottomText, int scoreToAddOnDone, bool goToGauge, bool goToScore,
								int iconIndex, string iconNameOverride )
	{
		// A lifetime of -1 selects the Prepare overloads that take no lifetime.
		CreateKillText(pos, topText, bottomText, scoreToAddOnDone, goToGauge, goToScore, iconIndex, iconNameOverride, -1);
	}

	public void CreateKillText( Vector3 pos, string topText, string bottomText, int scoreToAddOnDone, bool goToGauge, bool goToScore,
								int iconIndex, string iconNameOverride, float lifeTime )
	{
		ComboText comboText = (ComboText) GameFactory.Instance.GetObject(GameFactoryBaseObj.GameFactoryObjIDs.eComboText, "ComboText");
		// If the factory has no popup to give, the score goes straight to the display score so it
		// is not lost.
		if(comboText == null)
		{
			AddScore(scoreToAddOnDone, false, true, false, pos);
			return;
		}
		comboText.multiplierText.text = (topText == null) ? string.Empty : topText;
		comboText.multiplierText.Commit();
		comboText.comboText.text = (bottomText == null) ? string.Empty : bottomText;
		comboText.comboText.Commit();
		comboText.Data = (object)scoreToAddOnDone;
		comboText.cutManager = this;
		comboTexts.addObject(comboText);
		// An icon name override selects the name-based Prepare, otherwise iconIndex is used; a
		// lifetime of 0 or more selects the lifetime overload.
		if(string.IsNullOrEmpty(iconNameOverride))
		{
			if(lifeTime >= 0)
			{
				comboText.Prepare(pos, !string.IsNullOrEmpty(topText), !string.IsNullOrEmpty(bottomText), goToGauge, goToScore, iconIndex, lifeTime);
			}
			else
			{
				comboText.Prepare(pos, !string.IsNullOrEmpty(topText), !string.IsNullOrEmpty(bottomText), goToGauge, goToScore, iconIndex);
			}
		}
		else
		{
			if(lifeTime >= 0)
			{
				comboText.Prepare(pos, !string.IsNullOrEmpty(topText), !string.IsNullOrEmpty(bottomText), goToGauge, goToScore, iconNameOverride, lifeTime);
			}
			else
			{
				comboText.Prepare(pos, !string.IsNullOrEmpty(topText), !string.IsNullOrEmpty(bottomText), goToGauge, goToScore, iconNameOverride);
			}
		}
	}

	public void CreateBossPointText( Target boss, float percentTimeLeft )
	{
		if(boss == null)
		{
			return;
		}
		percentTimeLeft = Mathf.Clamp01(percentTimeLeft);

		// update score
		float currentMult = forceGauge.GetCurrentMultiplier();
		// The multiplier scales only the part above the minimum, e.g. min 1000, max 5000, half the
		// time left and multiplier 2 give 1000 + 4000 × 0.5 × 2 = 5000; the result is floored at
		// 0.
		int actualScore = boss.MinScorePoints + (int)((boss.ScorePoints - boss.MinScorePoints) *
				percentTimeLeft * currentMult);
		actualScore = Mathf.Max(0, actualScore);
		AddScore(actualScore, true, false, true, boss.transform.position);

		ComboText comboText = (ComboText) GameFactory.Instance.GetObject(GameFactoryBaseObj.GameFactoryObjIDs.eComboText, "ComboText");
		if(comboText == null)
		{
			// Total score was already credited above; without a popup the display score is
			// credited at once.
			AddScore(actualScore, false, true, false, Vector3.zero);
			return;
		}
		comboText.multiplierText.text = actualScore.ToString();
		comboText.multiplierText.Commit();
		comboTexts.addObject(comboText);
		comboText.cutManager = this;
		comboText.Prepare(boss.transform.position, true, false, false, true, 0);
		comboText.Data = (object)actualScore;
	}

	private bool IsComboTextAudioPlaying()
	{
		// True when the sound of any live popup has at least one clip playing.
		int numClipsPlaying = 0;
		for(int i = 0; i < comboTexts.count(); ++i)
		{
			if(AudioManager.GetNumClipsPlayingForSound(((ComboText)comboTexts.objectAtIndex(i)).audioFileNameToPlay, ref numClipsPlaying) && numClipsPlaying > 0)
			{
				return true;
			}
		}
		return false;
	}

	private void CreateOrbs(List<Vector3> positions, float chargeAmount)
	{
		// No orbs when there is no gauge, the game mode has no gauge, or the secondary weapon is
		// in hand.
		if(forceGauge == null || (Game.Instance.gameMode != null && !Game.Instance.gameMode.hasGauge) || Armory.Instance.GetSecondaryWeapon() == Armory.Instance.GetCurrentWeapon())
		{
			return;
		}
			
		GameFactory gameFactory = GameFactory.Instance;
		
		GameObject go;
		MoveAlongBezierCurve moveComponent;
		Vector3 gaugeStartPos = Vector3.zero;
		Camera guiCamera = Common.GUICamera();

		gaugeStartPos = guiCamera.GetComponent<GUIManager>().GetComboGaugePos();

		//	Do the coordinate transform here
		gaugeStartPos = guiCamera.WorldToScreenPoint(gaugeStartPos);
		gaugeStartPos = Camera.main.ScreenToWorldPoint(gaugeStartPos);
		
		// calculate middle
		Vector3 avgPos = Vector3.zero;
		foreach(Vector3 pos in positions)
		{
			avgPos += pos;
		}
		
		if(positions.Count > 0)
		{
			avgPos = avgPos / (float)positions.Count;
		}
		// The curve's middle point is halfway between the kills' average position and the gauge;
		// with no positions the average stays at zero.
		avgPos = avgPos + gaugeStartPos;
		avgPos = avgPos*0.5f;
		
		float	deviation	= 0.1f;
		float	numPerKill	= 1.0f;
		foreach(Vector3 pos in positions)
		{
			for(int i = 0; i < numPerKill; ++i)
			{
				go = ((GameObject)gameFactory.GetObject(GameFactoryBaseObj.GameFactoryObjIDs.eOrbToGauge, "orbToGauge"));
				if(go == null)
				{
					continue;
				}

				moveComponent =	go.GetComponent<MoveAlongBezierCurve>();
				if(moveComponent == null)
				{
					moveComponent =	go.AddComponent<MoveAlongBezierCurve>();
				}
				if(moveComponent == null)
				{
					gameFactory.ReturnObject(go, GameFactoryBaseObj.GameFactoryObjIDs.eOrbToGauge, "orbToGauge");
					continue;
				}
				
				OrbToGaugeData orbToGaugeData = go.GetComponent<OrbToGaugeData>();
				if(orbToGaugeData != null)
				{
					// Each orb carries an equal share, e.g. 3 positions and 0.3 charge give 0.1
					// per orb.
					orbToGaugeData.charge = chargeAmount / (positions.Count * numPerKill);
				}
				
				// Start points get up to 0.1 random offset on x and y; orbReachedGauge runs when
				// an orb arrives.
				moveComponent.Initialize(	pos + new Vector3(UnityEngine.Random.Range(-deviation, deviation), UnityEngine.Random.Range(-deviation, deviation), 0),
					gaugeStartPos,
					avgPos,
					UnityEngine.Random.Range(0.5f, 0.75f),
					new MoveAlongBezierCurve.OnReachedEndPos(orbReachedGauge),
					MoveAlongBezierCurve.MoveToType.eCoserp);
			}
		}
	}
	
	public void orbReachedGauge(MoveAlongBezierCurve curve)
	{
		// Charge is added on arrival, not at launch, and the orb goes back to the factory.
		OrbToGaugeData orbToGaugeData = curve.gameObject.GetComponent<OrbToGaugeData>();
		if(orbToGaugeData != null)
		{
			forceGauge.AddCharge(orbToGaugeData.charge, false);
		}
		
		GameFactory.Instance.ReturnObject(curve.gameObject, GameFactoryBaseObj.GameFactoryObjIDs.eOrbToGauge, "orbToGauge");
	}	

	/// <summary>
	/// Adds session counts to lifetime PlayerPrefs totals (0 when a key is missing), so it should
	/// run once per session or counts are added twice. Each count is sent as both a session and a
	/// lifetime achievement trigger.
	/// </summary>
	public void ReportEndOfGameStats()
	{
		// report kills per type of target
		string	extension	= "TargetKills";
		Achievements.TriggerID [] triggerIDs;
		foreach(DictionaryEntry pair in numTargetsKilledForType)
		{
			string 	targetName =     (string)pair.Key;
			int 	numKilled =      (int)pair.Value;

			triggerIDs = new Achievements.TriggerID [1];
			triggerIDs[0] = Achievements.TriggerID.eTargetTypeKillCountSession;
			Achievements.instance.TriggerEvent(new Achievements.AchievementTriggerEventData(triggerIDs, numKilled, targetName));

			int killCount = PlayerPrefs.GetInt(targetName + extension) + numKilled;
			PlayerPrefs.SetInt(targetName + extension, killCount);

			triggerIDs = new Achievements.TriggerID [1];
			triggerIDs[0] = Achievements.TriggerID.eTargetTypeKillCountTotal;
			Achievements.instance.TriggerEvent(new Achievements.AchievementTriggerEventData(triggerIDs, killCount, targetName));
		}

		// report kills by side (light and dark)
		extension =		"LightKills";
		int killCountLight = PlayerPrefs.GetInt(extension) + numLightSideKills;
		PlayerPrefs.SetInt(extension, killCountLight);

		triggerIDs = new Achievements.TriggerID [1];
		triggerIDs[0] = Achievements.TriggerID.eLightKillsSession;
		Achievements.instance.TriggerEvent(new Achievements.AchievementTriggerEventData(triggerIDs, numLightSideKills));

		triggerIDs = new Achievements.TriggerID [1];
		triggerIDs[0] = Achievements.TriggerID.eLightKillsTotal;
		Achievements.instance.TriggerEvent(new Achievements.AchievementTriggerEventData(triggerIDs, killCountLight));


		extension =		"DarkKills";
		int killCountDark = PlayerPrefs.GetInt(extension) + numDarkSideKills;
		PlayerPrefs.SetInt(extension, killCountDark);
		
		triggerIDs = new Achievements.TriggerID [1];
		triggerIDs[0] = Achievements.TriggerID.eDarkKillsSession;
		Achievements.instance.TriggerEvent(new Achievements.AchievementTriggerEventData(triggerIDs, numDarkSideKills));
		
		triggerIDs = new Achievements.TriggerID [1];
		triggerIDs[0] = Achievements.TriggerID.eDarkKillsTotal;
		Achievements.instance.TriggerEvent(new Achievements.AchievementTriggerEventData(triggerIDs, killCountDark));
	}

	private void AddScore(int score, bool toTotalScore, bool toDisplayScore, bool wasKill, Vector3 killPos)
	{
		// Score reaches Game only when it exists; wasKill also reports the position to
		// Inventory.HandleKill.
		if(Game.Instance != null)
		{
			Game.Instance.AddScore(score, toTotalScore, toDisplayScore);
		}			
		if(wasKill)
		{
			Inventory.Instance.HandleKill(killPos, 0);
		}
	}
	
	//
	//	ISMEventDelegate
	//
	private bool OnEvent(SMEvent ev)
	{
		// Handles both registered events and returns false in every case.
		switch(ev.EventName())
		{
		case "cut":
			HandleCut((CutEventData)ev.EventData());
			break;
		case "target_reached_out_of_bounds":
			{
				Target target = (Target) ev.EventData();
				// Misses are only counted while a game mode exists; the gauge hears about a miss
				// only for non-neutral targets on the opposite side.
				if(target == null || Game.Instance.gameMode == null)
				{
					return false;
				}
				if(!numTargetsMissedForType.Contains(target.gameObject.name))
				{
					numTargetsMissedForType[target.gameObject.name] = 1;
				}
				else
				{
					numTargetsMissedForType[target.gameObject.name] = (int)numTargetsMissedForType[target.gameObject.name] + 1;
				}

				if(!target.IsNeutral && target.isDark != Game.Instance.gameMode.isDark)
				{
					forceGauge.HandleMiss();
				}
			}
			break;
		}
		
		return false;
	}
}
