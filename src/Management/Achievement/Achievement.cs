using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Progress is a float counted up toward MultiplierGoal. The achievement counts as complete
/// whenever the current value is at or above the goal.
/// </summary>
public class Achievement
{
	public enum eMultiplierType
	{
		eConditionsMetIncrementOnce,		// Increments once when all conditions are complete
		eIncrementByNumConditionsMet,		// Increments by the number of conditions that are complete (AND and OR)
		eIncrementByNumANDConditionsMet,	// Increments by the number of AND conditions met
		eIncrementByNumORConditionsMet,		// Increments by the number of OR conditions met
		eIncrementByTriggerValue,			// Increments by the value of the variable being sent in now
		eEqualTriggerValue,					// Sets the current achievement progress the variable being sent in
	}
	
	// Achievement ID that is used to reference it in game-scripting / other
	protected int			m_NumericalID;
	
	// Achievment name, this should be a description of what it is i.e. Kill Ninjas
	protected string		m_Name;
	
	// Message that is supplied when the achievement has not been achieved yet
	protected string		m_PreEarnedDescription;
	
	// Message that is supplied when the achievement has been earned
	protected string		m_EarnedDescription;
	
	// Conditions that must be met for the achievement
	protected List<Condition>	m_OrConditions;
	protected List<Condition>	m_AndConditions;

	// Multiplier info
	protected float			m_MultiplierGoal;
	protected float			m_CurrentMultiplier;
	protected eMultiplierType m_MultiplierType;

	// Reset on mode start
	protected bool			m_ResetOnGameModeStart;
	
	// Is connected to an OpenFeint_GameCenter achievement
	protected bool			m_IsOF_GC_Achievement;
	
	// What it's worth
	protected int			m_Points;
	
	// prefab to unlcok
	public string PrefabToUnlock;
	
	// CONSTRUCTOR
	public Achievement(int numericalID,
						string name,
						string preEarnedDescription,
						string earnedDescription,
						float multiplierGoal,
						float curMultiplier,
						eMultiplierType multiplierType,
						int points,
						bool inResetOnGameModeStart,
						bool inIsOF_GC_Achievement)
	{
		m_NumericalID = numericalID;
		m_Name = name;
		m_PreEarnedDescription = preEarnedDescription;
		m_EarnedDescription = earnedDescription;
		m_MultiplierGoal = multiplierGoal;
		m_CurrentMultiplier = curMultiplier;
		m_MultiplierType = multiplierType;
		m_Points = points;
		
		m_OrConditions = new List<Condition>();
		m_AndConditions = new List<Condition>();
		
		PrefabToUnlock = null;
		m_ResetOnGameModeStart = inResetOnGameModeStart;
		m_IsOF_GC_Achievement = inIsOF_GC_Achievement;
	}
	
	public int NumericalID
	{ 
		get { return m_NumericalID; } 
	}
	
	public string Name
	{ 
		get { return m_Name;} 
	}
	
	public string PreEarnedDescription
	{
		get { return m_PreEarnedDescription;}
	}
	
	public string EarnedDescription
	{
		get { 
			return m_EarnedDescription;
		}
		set {  m_EarnedDescription = value; }
	}	
	
	public bool IsOF_GC_Achievement
	{
		get { return m_IsOF_GC_Achievement;}	
	}
	
	public List<Condition> OrConditions
	{ 
		get { return m_OrConditions; } 
	}
	
	public List<Condition> AndConditions
	{ 
		get { return m_AndConditions; } 
	}

	public float MultiplierGoal
	{
		get { return m_MultiplierGoal; } 
	}
	
	public float CurrentMultiplier
	{
		get { return m_CurrentMultiplier; }
		set { m_CurrentMultiplier = value; }
	}
	
	public eMultiplierType MultiplierType
	{
		get { return m_MultiplierType; }	
	}
	
	public bool ResetOnGameModeStart
	{
		get { return m_ResetOnGameModeStart; }
	}
	
	public int Points 
	{
		get { return m_Points; }
	}

	// ----------------------- FUNCTIONS ------------------------
	
	public void Reset()
	{ 
		for (int i = 0; i < m_OrConditions.Count; ++i)
		{
			m_OrConditions[i].Reset();
		}
		
		for (int i = 0; i < m_AndConditions.Count; ++i)
		{
			m_AndConditions[i].Reset();
		}
		
		// Progress goes back to 0, not to the curMultiplier given to the constructor.
		m_CurrentMultiplier = 0;
	}
	
	public void AddCondition(Condition c, bool isOrCondition)
	{
		if (c == null)
			return;
		
		if (isOrCondition)
		{
			m_OrConditions.Add(c);
		}
		else
		{
			m_AndConditions.Add(c);
		}
	}
	
	// Is this achievment complete
	public bool IsAchievementComplete()
	{
		// Overshooting still counts. With goal 10, values 10 and 12 are both complete. A goal of 0
		// or less is complete from the start.
		return (m_CurrentMultiplier >= m_MultiplierGoal);
	}	
	
	// Get code specific conditions
	public virtual Condition GetConditionWithID(int id)
	{
		Condition conditionReturn = null;
		// The AND list is searched first, so an ID present in both lists returns the AND
		// condition. Returns null when nothing matches.
		for (int i = 0; i < m_AndConditions.Count; ++i)
		{
			if (id == m_AndConditions[i].ConditionID)
			{
				return m_AndConditions[i];
			}
		}
		
		for (int j = 0; j < m_OrConditions.Count; ++j)
		{
			if (id == m_OrConditions[j].ConditionID)
			{
				return m_OrConditions[j];
			}
		}
		
		return conditionReturn;
	}

	
	// Called when the code determines that the achievement has been triggered
	public virtual bool AchievementTriggered(float variable, string name, List<string> nameList)
	{
			
		int numOrConditionsMet = 0, numAndConditionsMet = 0;
		// Progress only moves when CheckConditions passes. The return value reports completion
		// either way, so an already complete achievement keeps returning true.
		if(CheckConditions(variable, name, out numOrConditionsMet, out numAndConditionsMet, nameList))
		{
			switch (m_MultiplierType)
			{
				case eMultiplierType.eConditionsMetIncrementOnce:
				{
					m_CurrentMultiplier++;
					break;
				}
				case eMultiplierType.eIncrementByTriggerValue:
				{
					// With progress 3 and variable 2.5 the result is 5.5. eEqualTriggerValue below
					// can lower progress as well as raise it.
					m_CurrentMultiplier += variable;
					break;
				}
				case eMultiplierType.eEqualTriggerValue:
				{
					m_CurrentMultiplier = variable;
					break;
				}
				case eMultiplierType.eIncrementByNumANDConditionsMet:
				{
					m_CurrentMultiplier += numAndConditionsMet;
					break;
				}
				case eMultiplierType.eIncrementByNumORConditionsMet:
				{
					m_CurrentMultiplier += numOrConditionsMet;
					break;
				}
				case eMultiplierType.eIncrementByNumConditionsMet:
				{
					m_CurrentMultiplier += (numAndConditionsMet + numOrConditionsMet);
					break;
				}
			}
			// In case we should send it...
			ReportProgress();
		}
				
		return IsAchievementComplete();
		
	}
	
	protected bool CheckConditions(float variable, string name, out int numOrConditionsMet, out int numAndConditionsMet, List<string> nameList)
	{
		numOrConditionsMet = numAndConditionsMet = 0;
		
		// With no OR conditions the OR side counts as met; otherwise at least one OR must pass.
		// The AND loop runs afterwards, so any single failing AND makes the result false whatever
		// the ORs did.
		bool bAllConditionsMet = (m_OrConditions.Count == 0) ? true : false;
		
		// OR Conditions
		for (int i = 0; i < m_OrConditions.Count; ++i)
		{
			// Destroyed conditions are skipped. They neither add to the counts nor make an AND
			// fail.
			if (m_OrConditions[i].Destroyed)
				continue;
			
			if (m_OrConditions[i].CheckCondition(variable, name, nameList))
			{
				if(HandleConditionComplete(m_OrConditions[i], true))
				{
					// It may have destroyed itself, so decrement i
					--i;
				}

				bAllConditionsMet = true;
				++numOrConditionsMet;
			}
		}
		
		// AND Conditions
		for (int i = 0; i < m_AndConditions.Count; ++i)
		{
			if (m_AndConditions[i].Destroyed)
				continue;
			
			if (m_AndConditions[i].CheckCondition(variable, name, nameList))
			{
				if(HandleConditionComplete(m_AndConditions[i], false))
				{
					// it may have destroyed itself, so decrement i
					--i;
				}
				
				++numAndConditionsMet;
			}
			else
			{
				bAllConditionsMet = false;
			}
		}
		
		return (bAllConditionsMet);
	}
	
	private bool HandleConditionComplete(Condition condition, bool isOrCondition)
	{
		// eReset clears the condition right after it was counted, so it has to be met again on a
		// later trigger. eDestroy makes every later check skip it.
		switch (condition.CompletionType)
		{
			case Condition.eCompletionType.eStayComplete:
				// Do nothing
				return false;
			
			case Condition.eCompletionType.eReset:
				// Reset
				condition.Reset();
				return false;
			
			case Condition.eCompletionType.eDestroy:
				// Destroy
				condition.Destroyed = true;
				return false;
		}
		
		return false;
	}
	
	public void SetIsComplete(bool complete)
	{
		// When the achievement is already in the requested state nothing changes, so
		// SetIsComplete(false) keeps partial progress on an unfinished achievement.
		if (IsAchievementComplete() == complete)
			return;
		
		if (complete)
		{
			CurrentMultiplier = MultiplierGoal;
		}
		else
		{
			CurrentMultiplier = 0.0f;
		}
	}
	
	public void ReportProgress()
	{
		if (m_IsOF_GC_Achievement)
		{
			// Percentage clamped to 0..100. For example, 3 of a goal of 4 gives 75, and a goal of
			// 0 reports 100.
			float at_progress = Mathf.Clamp01((MultiplierGoal != 0.0f) ? (CurrentMultiplier / MultiplierGoal) : 1.0f) * 100.0f;
				
			if (at_progress >= 100.0f)
			{
			}
				
		}
	}
}
