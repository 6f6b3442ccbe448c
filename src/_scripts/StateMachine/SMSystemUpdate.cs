/*
 * Unity component that drives the state machine: it starts game timers and the session tracker,
 * ticks timers and the machine every frame, and forwards quit and pause notifications to both.
 */
using UnityEngine;

public class SMSystemUpdate : MonoBehaviour
{
	public StateMachine smInstance;
	
	private void Start()
	{
		GameTime.InitGameTimes();
		SessionTracker.Instance.StartGameSession();
	}
		
	private void Update()
	{
		if(smInstance == null)
			return;
		GameTime.UpdateTimes();
		this.smInstance.Update();
	}
	 
	public void OnApplicationQuit()
	{
		if(smInstance != null)
			smInstance.ApplicationDidQuit();
		SessionTracker.Instance.StopGameSession();
	}
	
	private void OnApplicationPause(bool paused)
	{
		if(smInstance != null)
			smInstance.ApplicationDidPause(paused);
		SessionTracker.Instance.PauseSession(paused);
	}
}
