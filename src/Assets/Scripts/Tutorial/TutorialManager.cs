/*
 * Keeps a lazily created singleton that, on first access, registers itself with the main
 * StateMachine as the "Tutorial" delegate for "tutorial_trigger" events. The three delegate
 * callbacks all route to OnEvent, which returns false. DeleteTutorialData removes stored tutorial
 * data in the editor; the other members have empty bodies or return a field or constant.
 */
using System.IO;
using UnityEngine;

public class TutorialManager : ISMEventDelegate
{
	public static bool IsOpen = false;
	public enum TutorialTriggerIDs
	{
		eStartSurvivalMode,
		eStartTimedMode,
		eCutCombo,
		eGaugeFull,
		eNumTriggers
	}	
	
	static TutorialManager instance = null;
	static readonly object padlock = new object();
	
	static bool tutorialWasFinishedOnLoad = false;
	public static bool TutorialWasFinishedOnLoad
	{
		get
		{
			return tutorialWasFinishedOnLoad;	
		}
	}

    private TutorialManager()
    {
		StateMachine.MainInstance().RegisterEventDelegate("Tutorial", this, new string[] { "tutorial_trigger" });
    }

    bool ISMEventDelegate.OnPost(SMEvent ev)
    {
        return OnEvent(ev);
    }

    bool ISMEventDelegate.OnPostedEvent(SMEvent ev)
    {
        return OnEvent(ev);
    }

    bool ISMEventDelegate.OnBroadcaseEvent(SMEvent ev)
    {
        return OnEvent(ev);
    }

	public static TutorialManager Instance
    {
        get
        {
            // The lock makes the construction, and with it the event registration, happen only
            // once even if Instance is first read from several threads.
            lock (padlock)
            {
                if (instance == null)
                {
					instance = new TutorialManager();
                }
                return instance;
            }
        }
    }
	
	void LoadTutorial()
	{	
		
	}
	
	void SaveTutorial()
	{
			
	}
	
	/// <summary>
	/// Works only in the editor; it deletes the Resources/Data/Tutorial folder under the asset path
	/// recursively, and any exception is caught and ignored.
	/// </summary>
	public static void DeleteTutorialData()
	{
		if (!Application.isEditor)
			return;
	
		try
		{	
			string dataPath = Application.dataPath + "/Resources/Data/Tutorial/";
			if (Directory.Exists(dataPath))
			{
				Directory.Delete(dataPath, true);
			}
		}
		catch
		{		
		}
	}
	
	public bool IsMessagePending
	{
		get{ return false; }
	}

	bool IsTutorialFinished()
    {
        return true;
    }

	public void Update()
	{	
	}

	public void ChangeState(int stateID)
	{
	}

	private void BringInNextTriggerMessage()
	{
	}

	private static void TutorialWindowClosed(int buttonID, object data)
	{
	}

	public void BackOutOfPanel()
	{
	}

	private void HandleTrigger(int triggerID)
	{
	}
	
    bool OnEvent(SMEvent ev)
    {
		return false; 
    }
}
