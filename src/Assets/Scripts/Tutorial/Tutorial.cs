/*
 * Runs a tutorial as a trigger-driven state machine. States and triggers are registered by name,
 * and each gets an integer ID equal to its index in its MArray. Load wraps OnLoad in a window in
 * which AddState, AddTrigger, AddStateTransition and SetEndingState take effect. After
 * SetStartingState and Start, each Trigger lets the current state's StateBase react, then looks up
 * that state's transition for the trigger. When one exists, it leaves the old state, enters the
 * new one, shows or carries over a message and fires stateChangedTrigger. Subclasses supply
 * message display, game pausing and extra hooks through the protected virtual methods.
 */
using UnityEngine;
using MTools;

public class Tutorial
{
	/// <summary>
	/// Handed to ShowMessage; calling it with the state whose message was shown routes to
	/// CloseMessagePrvt.
	/// </summary>
	public delegate void TutorialDisplayCompleteDelegate(Tutorial.TutorialID forState);

	/// <summary>
	/// The constructor is protected, so only the nested StateID and TriggerID create IDs. Both
	/// number from 0 in separate lists, so the same integer can name a state and a trigger, which
	/// is why the methods below type-check the subtype before using the number.
	/// </summary>
	public class TutorialID
	{
		int id;
		string name;
		
		protected TutorialID(int inID, string inName)
		{
			id = inID;
			name = inName;
		}
		
		public int GetIntID()
		{
			return id;
		}
		
		public string GetStringID()
		{
			return name;
		}
	}
	
	class StateID : TutorialID
	{
		public StateID(int inID, string inName) : base(inID, inName)
		{
			
		}
	}
	
	class TriggerID : TutorialID
	{
		public TriggerID(int inID, string inName) : base(inID, inName)
		{
			
		}
	}
	
	class State
	{
		/// <summary>
		/// One edge out of a state: the trigger that fires it, the target state, and whether a
		/// message still pending on the source state stays up instead of closing.
		/// </summary>
		public class Transition
		{
			StateID stateID;
			TriggerID triggerID;
			bool keepMessageUp;
			
			public Transition(StateID inStateID, TriggerID inTriggerID, bool inKeepMessageUp)
			{
				stateID = inStateID;
				triggerID = inTriggerID;
				keepMessageUp = inKeepMessageUp;
			}
			
			public StateID GetStateID()
			{
				return stateID;	
			}
			
			public TriggerID GetTriggerID()
			{
				return triggerID;	
			}
			
			public bool GetKeepMessageUp()
			{
				return keepMessageUp;	
			}
		}
		
		StateID stateID;
		/// <summary>
		/// Holds Transition objects; AddTransition keeps at most one per trigger ID.
		/// </summary>
		MArray transitions;
		StateBase stateBase;
		
		string message;
		/// <summary>
		/// True between MessageShown and MessageClosed; it decides whether a message is carried
		/// across a switch and whether the game may be unpaused.
		/// </summary>
		bool messagePending;
		bool userCloseMessage;
		bool pauseGameOnMessage;
		Vector3 messageStartPos;
		Vector3 messageEndPos;
		
		/// <summary>
		/// Set by SwitchToState while this state's leave hook and message closing run, so a switch
		/// requested during that time is ignored.
		/// </summary>
		public bool isInTransition;
		
		public State(StateID inStateID, StateBase inStateBase, string inMessage, Vector3 inMessageStartPos, Vector3 inMessageEndPos, bool inUserCloseMessage, bool inPauseGameOnMessage)
		{
			stateID = inStateID;
			stateBase = inStateBase;
			transitions = new MArray();
			
			message = inMessage;	
			messagePending = false;
			userCloseMessage = inUserCloseMessage;
			pauseGameOnMessage = inPauseGameOnMessage;
			
			isInTransition = false;
			
			messageStartPos = inMessageStartPos;
			messageEndPos = inMessageEndPos;
		}
	
		public StateID GetStateID()
		{
			return stateID;
		}
		
		public StateBase GetStateBase()
		{
			return (stateBase);
		}
		
		public void AddTransition(StateID inStateID, TriggerID inTriggerID, bool inKeepMessageUp)
		{
			if (inStateID == null || inTriggerID == null)
			{
				return;	
			}
			
			// A second transition for the same trigger is dropped, so the first one registered
			// wins.
			if (TransitionForTrigger(inTriggerID) != null)
			{
				return;	
			}
			
			Transition transition = new Transition(inStateID, inTriggerID, inKeepMessageUp);
			transitions.addObject(transition);
		}
		
		public Transition TransitionForTrigger(TriggerID inTriggerID)
		{
			int count = transitions.count();
			Transition transition = null;
			for (int i = 0; i < count; ++i)
			{
				transition = (Transition)transitions.objectAtIndex(i);
				if (transition.GetTriggerID().GetIntID() == inTriggerID.GetIntID())
				{
					return (transition);
				}
			}
			
			return (null);
		}
		
		public void MessageShown()
		{
			messagePending = true;	
		}
		
		public void MessageClosed()
		{
			messagePending = false;	
		}
		
		public string GetMessage()
		{
			return message;	
		}
		
		public bool GetMessagePending()
		{
			return messagePending;	
		}
		
		public bool GetUserCloseMessage()
		{
			return userCloseMessage;	
		}
		
		public bool GetPauseGameOnMessage()
		{
			return pauseGameOnMessage;	
		}
		
		public Vector3 GetMessageStartPos()
		{
			return messageStartPos;	
		}
		
		public Vector3 GetMessageEndPos()
		{
			return messageEndPos;	
		}
	}
	
	public class StateBase
	{
		protected StateBase()
		{
			
		}
		
		public virtual void _OnStateEnter(TutorialID inFromStateID)
		{
			
		}
		
		public virtual void _OnStateLeave(TutorialID inToStateID)
		{
			
		}
		
		public virtual void _OnTrigger(TutorialID inStateID, TutorialID inTrigger)
		{
			
		}
		
		public virtual void _OnPause(bool inPaused)
		{
			
		}
		
		public virtual void _OnMessageClose()
		{
			
		}
	}
	
	/// <summary>
	/// Indexed by ID: a trigger's integer is its position in this list, and the same holds for
	/// states below.
	/// </summary>
	MArray triggerIDs;
	
	MArray states;
	State currentState;
	
	StateID endStateID;
	
	/// <summary>
	/// True only inside Reset and Load; at other times registration calls return null or do
	/// nothing.
	/// </summary>
	bool canModifyTutorial;
	
	protected Tutorial()
	{
		Reset();		
	}
	
	public TutorialID stateChangedTrigger
	{
		get;
		private set;
	}
	
	/// <summary>
	/// A repeated name returns the existing state's ID and ignores the new StateBase, message and
	/// flags.
	/// </summary>
	protected TutorialID AddState(string inName, StateBase inStateBase, string inMessage, Vector3 inMessageStartPos, Vector3 inMessageEndPos, bool inUserCloseMessage, bool inPauseGameOnMessage)
	{
		if (states == null || canModifyTutorial == false)
		{
			return (null);	
		}
		
		if (string.IsNullOrEmpty(inName))
		{
			return (null);	
		}
		
		// see if a state already exists with the same name
		State existingState = StateWithName(inName);
		if (existingState != null)
		{
			return (existingState.GetStateID());
		}
		
		// state doesn't already exist, so, add new state.
		StateID stateID = new StateID(states.count(), inName);
		State state = new State(stateID, inStateBase, inMessage, inMessageStartPos, inMessageEndPos, inUserCloseMessage, inPauseGameOnMessage);
		states.addObject(state);
		return stateID;
	}
	
	public TutorialID GetCurrentStateID()
	{
		if (currentState == null)
		{
			return (null);	
		}
		
		return (currentState.GetStateID());
	}
	
	State StateWithName(string inName)
	{
		if (states == null || string.IsNullOrEmpty(inName))
		{
			return (null);	
		}
		
		int count = states.count();
		State state = null;
		
		for (int i = 0; i < count; ++i)
		{
			state = (State)(states.objectAtIndex(i));
			if (state.GetStateID().GetStringID() == inName)
			{
				return (state);	
			}
		}
		
		return (null);
	}
	
	// trigger routines
	public void AddStateTransition(TutorialID stateID, TutorialID transToStateID, TutorialID triggerID, bool inKeepMessageUp)
	{
		if (states == null || stateID == null || canModifyTutorial == false)
		{
			return;	
		}
		
		// Subtype checks matter because a TriggerID's number could otherwise pass as a state
		// index.
		if (!(stateID is StateID))
		{
			return;
		}
		
		if (transToStateID == null || !(transToStateID is StateID))
		{
			return;
		}
		
		if (triggerID == null || !(triggerID is TriggerID))
		{
			return;	
		}
		
		AddStateTransition((StateID)stateID, (StateID)transToStateID, (TriggerID)triggerID, inKeepMessageUp);
	}
	
	/// <summary>
	/// Bounds-checks all three numbers against their lists before indexing; out-of-range IDs are
	/// ignored without notice.
	/// </summary>
	void AddStateTransition(StateID stateID, StateID transToStateID, TriggerID triggerID, bool inKeepMessageUp)
	{
		int count = states.count();
		
		int id = stateID.GetIntID();
		if (id >= count || id < 0)
		{
			return;	
		}
		
		id = transToStateID.GetIntID();
		if (id >= count || id < 0)
		{
			return;	
		}
		
		id = triggerID.GetIntID();
		if (id >= triggerIDs.count() || id < 0)
		{
			return;	
		}
		
		State state = (State)states.objectAtIndex(stateID.GetIntID());
		state.AddTransition(transToStateID, triggerID, inKeepMessageUp);
	}
	
	void SwitchToState(TutorialID inStateID, State.Transition transition)
	{
		// Switches are refused before Start, after finishing and while paused.
		if (isFinished || isStarted == false || isPaused || inStateID == null || (inStateID is StateID) == false)
		{
			return;
		}
		
		StateID stateID = (StateID)inStateID;
		
		int count = states.count();
		int id = stateID.GetIntID();
		if (id >= count || id < 0)
		{
			return;	
		}
		
		bool keepMessageUp = false;
		
		State newState = (State)states.objectAtIndex(id);
		if (currentState != null)
		{
			// A switch requested while the current state is still leaving, for example from its
			// own _OnStateLeave, is dropped.
			if (currentState.isInTransition == true)
			{
				return;	
			}
			
			currentState.isInTransition = true;
			
			StateBase currentStateBase = currentState.GetStateBase();
			
			if (currentStateBase != null)
			{
				currentStateBase._OnStateLeave(stateID);	
			}
			
			// A pending message is carried over only if the transition says to keep it. Otherwise
			// it is closed through CloseMessagePrvt, which also unpauses the game if that message
			// paused it.
			keepMessageUp = currentState.GetMessagePending();
			if (keepMessageUp == true && transition != null && transition.GetKeepMessageUp() == false)
			{
				CloseMessagePrvt(currentState.GetStateID());	
				keepMessageUp = false;
			}
			
			currentState.isInTransition = false;
		}
		
		currentState = newState;
		
		StateBase stateBase = newState.GetStateBase();
		
		if (stateBase != null)
		{
			// The entered state's own ID is passed here.
			stateBase._OnStateEnter(currentState.GetStateID());
		}
		
		// A carried-over message is not redisplayed; the new state is only marked pending, so its
		// own message is not shown.
		if (keepMessageUp == false)
		{
			ShowMessage(currentState);
		}
		else
		{
			currentState.MessageShown();	
		}
		
		// Reaching the end state sets isFinished before the trigger below. The public Trigger
		// returns early when finished, so no state-changed trigger is handled for the end state.
		if (endStateID != null && currentState.GetStateID().GetIntID() == endStateID.GetIntID())
		{
			isFinished = true;	
		}
		
		// send trigger, for listeners, that the state's changed
		Trigger(stateChangedTrigger);
	}
	
	protected TutorialID AddTrigger(string inName)
	{
		if (triggerIDs == null || canModifyTutorial == false)
		{
			return (null);	
		}
		
		if (string.IsNullOrEmpty(inName))
		{
			return (null);	
		}
		
		// see if a trigger already exists with the same name
		TriggerID existingTrigger = TriggerWithName(inName);
		if (existingTrigger != null)
		{
			return (existingTrigger);
		}
		
		// trigger doesn't already exist, so, add new ID.
		existingTrigger = new TriggerID(triggerIDs.count(), inName);
		triggerIDs.addObject(existingTrigger);
		return (existingTrigger);
	}
	
	public void Trigger(TutorialID inID)
	{
		// Ignored before Start, while paused, after finishing, and for IDs that are not
		// TriggerIDs.
		if (triggerIDs == null || inID == null || isPaused || isFinished || isStarted == false || (inID is TriggerID == false))
		{
			return;	
		}
		
		Trigger((TriggerID)inID);
	}
	
	void Trigger(TriggerID inID)
	{
		int id = inID.GetIntID();
		
		if (id >= triggerIDs.count() || triggerIDs.objectAtIndex(id) == null)
		{
			return;	
		}
		
		HandleTrigger(inID);
	}
	
	TriggerID TriggerWithName(string inName)
	{
		if (triggerIDs == null || string.IsNullOrEmpty(inName))
		{
			return (null);	
		}
		
		int count = triggerIDs.count();
		TriggerID trigger = null;
		
		for (int i = 0; i < count; ++i)
		{
			trigger = (TriggerID)triggerIDs.objectAtIndex(i);
			if (trigger.GetStringID() == inName)
			{
				return (trigger);	
			}
		}
		
		return (null);
	}
	
	/// <summary>
	/// The StateBase hears every trigger, even one without a transition, before the transition
	/// lookup runs.
	/// </summary>
	void HandleTrigger(TriggerID inID)
	{
		if (currentState == null)
		{
			return;	
		}
		
		// let state's StateBase do something with the trigger
		StateBase stateBase = currentState.GetStateBase();
		if (stateBase != null)
		{
			stateBase._OnTrigger(currentState.GetStateID(), inID);
		}
		
		// see if there's a state transition for the given trigger
		State.Transition transition = currentState.TransitionForTrigger(inID);
		StateID stateID = null;
		
		if (transition != null)
		{
			stateID = transition.GetStateID();
		}
		
		if (stateID == null)
		{
			return;	
		}
		
		SwitchToState(stateID, transition);
	}
	
	public TutorialID EndStateID
	{
		get
		{
			return (endStateID);
		}
	}
	
	bool isStarted;
	public bool IsStarted
	{
		get
		{
			return (isStarted);	
		}
	}
	
	bool isFinished;
	public bool IsFinished
	{
		get 
		{ 
			return isFinished; 
		}
	}
	
	/// <summary>
	/// Once set, Trigger and SwitchToState do nothing.
	/// </summary>
	protected void Finish()
	{
		isFinished = true;
	}
	
	bool isPaused;
	public bool IsPaused
	{
		get
		{
			return isPaused;	
		}
	}
	
	/// <summary>
	/// Clears all states, triggers and flags, so IDs issued before a reset no longer match
	/// anything.
	/// </summary>
	protected void Reset()
	{
		canModifyTutorial = true;
		
		triggerIDs = new MArray();
		states = new MArray();
		
		currentState = null;
		
		isFinished = false;
		isStarted = false;
		isPaused = false;
		
		endStateID = null;
		
		stateChangedTrigger = AddTrigger("StateChangedTrigger");
		
		canModifyTutorial = false;
	}
	
	/// <summary>
	/// Resets, then opens the modification window only while OnLoad registers states, triggers,
	/// transitions and the end state.
	/// </summary>
	public void Load(string inFilePath)
	{
		Reset();
		
		canModifyTutorial = true;
		
		this.OnLoad();
		
		canModifyTutorial = false;
	}
	
	protected virtual void OnLoad()
	{
		
	}

	/// <summary>
	/// Only sets currentState and enters nothing until Start; it works before Start and does not
	/// need the modification window.
	/// </summary>
	protected void SetStartingState(string inStateName)
	{
		if (string.IsNullOrEmpty(inStateName))
		{
			return;	
		}
		
		State state = StateWithName(inStateName);
		if (state == null)
		{
			return;	
		}
		
		SetStartingState((TutorialID)state.GetStateID());
	}
	
	protected void SetStartingState(TutorialID inStateID)
	{
		if (inStateID == null || (inStateID is StateID == false) || isStarted || isFinished)
		{
			return;
		}
		
		int count = states.count();
		int id = inStateID.GetIntID();
		if (id >= count || id < 0)
		{
			return;	
		}
		
		currentState = (State)states.objectAtIndex(inStateID.GetIntID());
	}
	
	/// <summary>
	/// Must be called during OnLoad, because the modification window is checked.
	/// </summary>
	protected void SetEndingState(TutorialID inStateID)
	{
		if (inStateID == null || (inStateID is StateID == false) || canModifyTutorial == false)
		{
			return;
		}
		
		int count = states.count();
		int id = inStateID.GetIntID();
		if (id >= count || id < 0)
		{
			return;	
		}
		
		endStateID = (StateID)inStateID;
	}

	/// <summary>
	/// Enters the starting state with a null from-ID. Unlike SwitchToState, it shows no message and
	/// fires no state-changed trigger; without a starting state it does nothing.
	/// </summary>
	public void Start()
	{
		if (currentState == null)
		{
			return;	
		}
		
		if (isStarted)
		{
			return;
		}
		
		isStarted = true;	
		isPaused = false;
		
		StateBase stateBase = currentState.GetStateBase();
		
		if (stateBase != null)
		{
			stateBase._OnStateEnter(null);	
		}
		
		this.OnStart();
	}

	protected virtual void OnStart()
	{
		
	}

	/// <summary>
	/// A repeated value is ignored, so the hooks run once per change; OnPause runs before the
	/// state's _OnPause.
	/// </summary>
	public void Pause(bool inPaused)
	{
		if (isPaused == inPaused)
		{
			return;	
		}
		
		isPaused = inPaused;
		
		this.OnPause(inPaused);
		
		if (currentState == null)
		{
			return;	
		}
		
		StateBase stateBase = currentState.GetStateBase();
		if (stateBase != null)
		{
			stateBase._OnPause(inPaused);	
		}
	}
	
	protected virtual void OnPause(bool inPaused)
	{
	}

	/// <summary>
	/// Marks the message pending before calling the virtual display, so a callback that fires at
	/// once, as the base version does, finds it pending and closes it.
	/// </summary>
	void ShowMessage(State state)
	{
		if (state == null)
		{
			return;	
		}
		
		state.MessageShown();
		
		ShowMessage(currentState.GetMessage(), currentState.GetStateID(), currentState.GetMessageStartPos(), 
						currentState.GetMessageEndPos(), currentState.GetUserCloseMessage(), CloseMessagePrvt);
		
		if (state.GetPauseGameOnMessage() == true)
		{
			PauseGame(true);	
		}
	}

	/// <summary>
	/// The base version displays nothing and completes at once through the callback.
	/// </summary>
	protected virtual void ShowMessage(string inMessage, TutorialID inForState, Vector3 inStartPos, Vector3 inEndPos, bool allowUserClose, TutorialDisplayCompleteDelegate inCallback)
	{
		if (inCallback != null)
		{
			inCallback(inForState);	
		}
	}

	void CloseMessagePrvt(TutorialID forState)
	{
		// Returns early only when the callback is for the current state and its message is already
		// closed, so a second close does nothing; a callback naming any other state still closes
		// the current state's message.
		if (currentState != null && forState != null && forState is StateID && 
			currentState.GetStateID().GetIntID() == forState.GetIntID() && 
			currentState.GetMessagePending() == false)
		{
			return;	
		}
		
		if (currentState != null)
		{
			currentState.MessageClosed();
			
			StateBase stateBase = currentState.GetStateBase();
			if (stateBase != null)
			{
				stateBase._OnMessageClose();
			}
			
			// Unpauses only when this state's message was the one that paused the game.
			if (currentState.GetPauseGameOnMessage() == true)
			{
				PauseGame(false);	
			}
			
			CloseMessage();
		}
	}
	
	protected virtual void CloseMessage()
	{
	}
	
	protected virtual void PauseGame(bool inPaused)
	{
		
	}
	
	/// <summary>
	/// Returns false only while a game-pausing message is pending on the current state.
	/// </summary>
	public bool CanUnPauseGame()
	{
		if (currentState == null)
		{
			return true;	
		}
		else if (currentState.GetMessagePending() == true)
		{
			return (currentState.GetPauseGameOnMessage() == false);	
		}
		
		return true;
	}
	
	public bool MessagePending()
	{
		if (currentState == null)
		{
			return false;	
		}
		else
		{
			return currentState.GetMessagePending();	
		}
	}
}
