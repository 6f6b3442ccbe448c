/*
 * Models one test that an achievement event must pass. CheckCondition picks a comparison by
 * eConditionType: the event value against m_Limit, the value plus an exact name match, the event's
 * name list against stored names, or the kill table from Game.Instance.cutManager against the
 * stored name or names. Once met, the result latches true until Reset. A destroyed condition
 * reports false.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Condition
{
	public enum eConditionType {eTriggerValue, eTriggerValueAndName, eNameList, eTargetKillList};
	public enum eCompareType {eEqualsLimit, eLessThanEqualLimit, eGreaterThanEqualLimit, eLessThanLimit, eGreaterThanLimit, eEqualsNameList, eEqualsName, eEqualsLimitAndName, eNameListHasKey};
	public enum eCompletionType {eStayComplete, eReset, eDestroy};
	
	public Condition(int conditionID, eConditionType conditionType, eCompareType compareType, eCompletionType completionType, float limit, string name)
	{
		m_ConditionID = conditionID;
		m_ConditionType = conditionType;
		m_CompareType = compareType;
		m_CompletionType = completionType;
		m_Limit = limit;
		m_Name = name;
		m_NameList = null;
		m_ConditionMet = false;
		m_Destroyed = false;
	}

    /// <summary>
    /// Stores nameList itself, not a copy. The helpers that remove entries work on a copy, so the
    /// list is never modified here.
    /// </summary>
    public Condition(int conditionID, eConditionType conditionType, eCompareType compareType, eCompletionType completionType, float limit, string name, List<string> nameList)
    {
        m_ConditionID = conditionID;
        m_ConditionType = conditionType;
        m_CompareType = compareType;
        m_CompletionType = completionType;
        m_Limit = limit;
        m_Name = name;
        m_NameList = nameList;
        m_ConditionMet = false;
        m_Destroyed = false;
    }

	float m_Limit;
	string m_Name;
	List<string> m_NameList;
	
	int m_ConditionID;
	public int ConditionID
	{
		get { return m_ConditionID; }
	}
	
	bool m_ConditionMet;
	public bool ConditionMet
	{
		get { return m_ConditionMet; }
		set { m_ConditionMet = value; }
	}
	
	eConditionType m_ConditionType;
	public eConditionType ConditionType
	{
		get { return m_ConditionType; }
	}
	
	eCompareType m_CompareType;
	public eCompareType CompareType
	{
		get { return m_CompareType; }
	}
	
	eCompletionType m_CompletionType;
	public eCompletionType CompletionType
	{
		get { return m_CompletionType; }
	}
	
	bool m_Destroyed;
	public bool Destroyed
	{
		get { return m_Destroyed; }
		set {m_Destroyed = value;}
	}
	
	public void Reset()
	{
		m_ConditionMet = false;
		m_Destroyed = false;
	}
	
	/// <summary>
	/// Destroyed is checked before ConditionMet, so a destroyed condition reports false even after
	/// being met. Branches ignore arguments they don't use, and eTargetKillList reads the kill
	/// table directly.
	/// </summary>
	public bool CheckCondition(float variable, string name, List<string> nameList)
	{
		if (m_Destroyed)
		{
			return false;
		}
		
		if (m_ConditionMet)
		{
			return true;
		}
		
		switch (m_ConditionType)
		{
		case eConditionType.eTriggerValue:
			if (Compare(variable))
			{
				m_ConditionMet = true;
			}

			break;
		case eConditionType.eTriggerValueAndName:
			// The name must match exactly, with case-sensitive string equality, before the value
			// comparison runs.
			if (name == m_Name && Compare(variable))
			{
				m_ConditionMet = true;
			}

			break;
		case eConditionType.eNameList:
			if (CompareNameList(nameList))
			{
				m_ConditionMet = true;
			}
			
			break;
		case eConditionType.eTargetKillList:
			if (CompareHash(Game.Instance.cutManager.numTargetsKilledForType))
			{
				m_ConditionMet = true;
			}
			
			break;
		}
		
		return m_ConditionMet;
	}

    /// <summary>
    /// Both lists must be non-null for either compare type, including eEqualsName, which reads only
    /// m_Name. Any other compare type returns false.
    /// </summary>
    private bool CompareNameList(List<string> nameList)
    {
        if (m_NameList == null || nameList == null)
        {
            return false;
        }

        switch (m_CompareType)
        {
            case eCompareType.eEqualsNameList:
                return EqualsNameList(nameList, true);
            case eCompareType.eEqualsName:
                return EqualsName(nameList);
            default:
                break;
        }

        return false;
    }

    /// <summary>
    /// eEqualsLimitAndName tests one table entry, and eNameListHasKey tests all keys. Any other
    /// compare type fails.
    /// </summary>
    private bool CompareHash(Hashtable tbl)
    {
        if (tbl == null)
        {
            return false;
        }

        switch (m_CompareType)
        {
            case eCompareType.eEqualsLimitAndName:
                return HashTblEqualsLimitAndName(tbl);
            case eCompareType.eNameListHasKey:
                return HashTblNameListHasKey(tbl);
            default:
                break;
        }

        return false;
    }
	
	/// <summary>
	/// Only the five numeric compare types apply, and name-based types fall through to false.
	/// eEqualsLimit uses exact float equality, so 3.0 matches a limit of 3 but 2.9999 does not.
	/// </summary>
	private bool Compare(float variable)
	{
		switch (m_CompareType)
		{
		case eCompareType.eEqualsLimit:
			{
				return m_Limit == variable;
			}
		case eCompareType.eLessThanEqualLimit:
			{
				return variable <= m_Limit;
			}
		case eCompareType.eGreaterThanEqualLimit:
			{
				return variable >= m_Limit;
			}
		case eCompareType.eLessThanLimit:
			{
				return variable < m_Limit;
			}
		case eCompareType.eGreaterThanLimit:
			{
				return variable > m_Limit;
			}
		}
		
		return false;
	}

    /// <summary>
    /// True when every key of tbl, converted to a string, appears in m_NameList, so an empty table
    /// passes. With m_NameList {a, b}, keys {a} pass and keys {a, c} fail. A key that cannot be
    /// converted fails the whole check.
    /// </summary>
    private bool HashTblNameListHasKey(Hashtable tbl)
    {
        if (tbl == null || m_NameList == null)
        {
            return false;
        }

        List<string> nameListClone = new List<string>(m_NameList.Count);
		for (int i = 0; i < m_NameList.Count; i++)
		{
			nameListClone.Add(m_NameList[i]);
		}
        
        foreach (DictionaryEntry entry in tbl)
        {
            string key = string.Empty;

            try
            {
                key = Convert.ToString(entry.Key);
            }
            catch
            {
                return false;
            }

            bool found = false;
            for (int i = 0; i < nameListClone.Count; i++)
            {
                if (key == nameListClone[i])
                {
                    found = true;
                    break;
                }
            }

            if (!found)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Looks up m_Name as a key and compares its value, converted to float, with m_Limit exactly. A
    /// missing key or an unconvertible value gives false.
    /// </summary>
    private bool HashTblEqualsLimitAndName(Hashtable tbl)
    {
        if (tbl == null)
        {
            return false;
        }

        if (tbl.ContainsKey(m_Name))
        {
            try
            {
                float val = Convert.ToSingle(tbl[m_Name]);
                return (val == m_Limit);
            }
            catch
            {
            }
        }

        return false;
    }

    /// <summary>
    /// True only for a non-empty list in which every element equals m_Name. With m_Name a, {a, a}
    /// passes and {a, b} fails.
    /// </summary>
    private bool EqualsName(List<string> nameList)
    {
        if (nameList.Count <= 0)
        {
            return false;
        }

        for (int i = 0; i < nameList.Count; i++)
        {
            if (nameList[i] != m_Name)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Each element of nameList removes at most one matching entry from the copy, and the result is
    /// true when every stored name has been removed. With leftovers true, extra or unmatched input
    /// is ignored. Stored {A, A, B} with input {A, B, C, A} removes A, B and A, and passes. Input
    /// {A, B} leaves one A and fails. With leftovers false, any input left after the copy empties
    /// fails.
    /// </summary>
    private bool EqualsNameList(List<string> nameList, bool leftovers)
    {
		if (nameList == null || m_NameList == null)
		{
			return false;
		}

        //we do this because we're going to pull things out of the copy and should not pull out of the original
        List<string> nameListClone = new List<string>(m_NameList.Count);
		for (int i = 0; i < m_NameList.Count; i++)
		{
			nameListClone.Add(m_NameList[i]);
		}

		for (int i = 0; i < nameList.Count; i++)
		{
			if (!leftovers && nameListClone.Count <= 0)
			{
				//this means that we've finished comparing ourselves - we got to the end of our list, and there was still something left to check
				//therefore, they cannot be equal lists
				return false;
			}

			int foundIndex = -1;
			for (int j = 0; j < nameListClone.Count; j++)
			{
				if (nameList[i] == nameListClone[j])
				{
					foundIndex = j;
					break;
				}
			}

			if (foundIndex != -1)
			{
				nameListClone.RemoveAt(foundIndex);
			}
		}
		
		//if there's something still in the list when we're through, there's an extra element that we didnt find in the array - therefore, not equal lists
		return (nameListClone.Count == 0);
    }
}
