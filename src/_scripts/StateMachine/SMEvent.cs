using UnityEngine;

// Base for every event the state machine passes around.  Events are pooled by the
// state machine, so they are only made through SMEventTemplate<T>.CreateEvent().
public class SMEvent
{
	private static bool mNewLocked = true;
	
	private string mEventName = null;
	private object mEventData = null;
	private string mEventReciever = null;
	
	public SMEvent()
	{
		if(mNewLocked)
		{
			Debug.LogWarning("SMEvent: " + GetType().Name + " created with new, use CreateEvent instead");
		}
	}
	
	protected static void UnLock_New()
	{
		mNewLocked = false;
	}
	
	protected static void Lock_New()
	{
		mNewLocked = true;
	}
	
	public virtual int EventID()
	{
		return -1;
	}
	
	public string EventName()
	{
		return mEventName;
	}
	
	public object EventData()
	{
		return mEventData;
	}
	
	public string EventReciever()
	{
		return mEventReciever;
	}
	
	public void SetEventName(string name)
	{
		mEventName = name;
	}
	
	public void SetEventData(object data)
	{
		mEventData = data;
	}
	
	public void SetEventReciever(string reciever)
	{
		mEventReciever = reciever;
	}
	
	// Called when the event goes back to its warehouse
	public virtual void Reset()
	{
		mEventName = null;
		mEventData = null;
		mEventReciever = null;
	}
}
