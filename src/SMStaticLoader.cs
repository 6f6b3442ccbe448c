/*
 * Registers the init, menu and game states under the names INIT, MENU and GAME on the shared state
 * machine, then switches to INIT.
 */
using UnityEngine;

public class SMStaticLoader 
{
	// Use this for initialization
	public static void Load()
	{	
		SMInitState inits = new SMInitState();
		StateMachine.MainInstance().AddState(inits, "INIT");	
		
		SMMenuState menus = new SMMenuState();
		StateMachine.MainInstance().AddState(menus, "MENU");			
		
		SMGameState games = new SMGameState();
		StateMachine.MainInstance().AddState(games, "GAME");
		
		// Start our entire state system
		StateMachine.MainInstance().SwitchState("INIT");
	}
}
