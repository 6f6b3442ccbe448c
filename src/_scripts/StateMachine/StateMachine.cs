/*
 * Singleton state machine that holds named game states, steps the current one through loading,
 * unloading and updating, and queues events for registered delegates. A switch records the next
 * state, then mSubStateDelegate, which Update calls once per frame, runs the outgoing state's
 * unload path and the incoming state's load path, with optional loading-screen fades between them.
 * Events are drawn from per-type pools, queued by BroadcastEvent or PostEvent, dispatched at the
 * start of the next Update by event name or receiver name, and then returned to their pool. It
 * also creates the social, push-notification and offer-wall managers on demand and forwards calls
 * to them.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

using UnityEngine;

public class StateMachine
{
	public enum SMLoadAnimation
	{
		FADE_IN,
		FADE_OUT,
		CROSS_FADE,
		NONE
	}
	
	public enum MemoryMode
	{
		Low,
		Med,
		High
	}

	public static MemoryMode memoryMode {get{return mMemoryMode;}}
	/// <summary>
	/// Starts at High and is only lowered, in InitGameMachine.
	/// </summary>
	private static MemoryMode mMemoryMode = MemoryMode.High;
	private const int kMemoryForLowAssets = 450;
	private Vector2 kScreenForLowAssets = new Vector2(800f,480f);
	private Vector2 kScreenForMedAssets = new Vector2(800f, 480f);
	
	// S machine - Dictionary of all the states
	private MTools.MDictionary mGameStates;
	
	/// <summary>
	/// Placeholder written into removed state slots; SwitchState treats a current state equal to it
	/// like having no state and loads the next one directly.
	/// </summary>
	private SMBaseState mBlankState = null;
	private SMBaseState mCurrentState = null;
	private SMBaseState mNextState = null;
	
	// Method pointer (storing internal state functions)
	private delegate void UpdateFunctionDelegate();
	/// <summary>
	/// Per-frame step that Update runs for the current state: one of the State_ functions below,
	/// swapped as loading, unloading and updating progress.
	/// </summary>
	private UpdateFunctionDelegate mSubStateDelegate = null;
	
	// Control vars for Animating Load States
	private SMLoadAnimation mLoadingAnimation = SMLoadAnimation.NONE;
	
	// The count for events can't really ever be added or removed 
	// so having this always activated doesnt have memory concerns since its only one time
	// for registered events.
	private MTools.MDictionary mRegistedEvents;
	/// <summary>
	/// Delegates stored under their lowercased names; used for receiver-addressed events and for
	/// unnamed broadcasts, which are offered to every entry.
	/// </summary>
	private MTools.MDictionary mRegisteredDelegates;
	
	// Broadcast Events
	private MTools.MArray mBroadcastEvents;
	/// <summary>
	/// Maps a lowercased event name to the list of delegates registered for it, in registration
	/// order.
	/// </summary>
	private MTools.MDictionary mDelegateRegisterdEvents;
	
	// SMLoadSystem.  Once a singleton is established, then load whatever system we need
	public static MTools.MCommon.StandardDelegate LoadCallback = null;
	
	private UAirshipManager mUAirship=null;
	private SocialNetworkManager mSocialNetwork=null;
	private TapjoyManager mTapjoyManager=null;
	
	public static bool GameWasInited=false;
    //--------------------------------------
	// functions for our current state machine
	
	private class SMEventContainer
	{
		/// <summary>
		/// Pool of spent events of this container's type, filled by StockEvent and drained by
		/// PurchaseEvent.
		/// </summary>
		public MTools.MArray mWarehouse;
		
		MethodInfo mMethodInfo;
		Type mTypeInfo;
		
		public SMEventContainer(Type type)
		{
			mTypeInfo = type;
			// Finds the type's public static CreateEvent, including one declared on a base class,
			// so new events can be built from the Type alone.
			mMethodInfo = type.GetMethod("CreateEvent",BindingFlags.Static|BindingFlags.Public|BindingFlags.FlattenHierarchy);
			mWarehouse = new MTools.MArray(2);
		}
		
		public SMEvent PurchaseEvent(string name, object data)
		{	
			SMEvent returnEvent = null;
			// A new event is built only when the pool is empty; otherwise the first pooled one is
			// reused. Either way its data and name are set here, so a reused event gets the new
			// values.
			if(mWarehouse.count() == 0)
			{
				returnEvent = (SMEvent)mMethodInfo.Invoke(mTypeInfo, null);
			}
			else
			{
				returnEvent = (SMEvent)mWarehouse.objectAtIndex(0);
				mWarehouse.removeObjectAtIndex(0);
			}
			
			returnEvent.SetEventData(data);
			returnEvent.SetEventName(name);
			
			return returnEvent;
		}
		
		public void StockEvent(SMEvent ev)
		{
			if(ev == null)
				return;
			
			// Events are reset before pooling so the next PurchaseEvent starts from a cleared
			// event; null is ignored.
			ev.Reset();
			mWarehouse.addObject(ev);
		}
	}
	
	public StateMachine()
	{
		MTools.MArray.ClearArrayReport();
		mGameStates = new MTools.MDictionary(4);
		mRegistedEvents = new MTools.MDictionary(12);
		mRegisteredDelegates = new MTools.MDictionary(2);
		mBroadcastEvents = new MTools.MArray(2);
		mDelegateRegisterdEvents = new MTools.MDictionary();
	}
	
	public void InitGameMachine()
	{
		// Quick check to determine if the device has enough ram to handle hd assets
		int systemMem = SystemInfo.systemMemorySize;
		// With both screen thresholds at 800 by 480, the end result is Low when memory is under
		// 450 or either screen side is within the threshold, and High otherwise; e.g. 1280x720
		// with 1024 memory stays High, while 800x1280 ends Low.
		if(systemMem < kMemoryForLowAssets)
			mMemoryMode = MemoryMode.Low;
		
		int width  = Screen.width;
		int height = Screen.height;
		
		if(width <= kScreenForMedAssets.x || height <= kScreenForMedAssets.y)
			mMemoryMode = MemoryMode.Med;
		
		if(width <= kScreenForLowAssets.x || height <= kScreenForLowAssets.y)
			mMemoryMode = MemoryMode.Low;
		
		// Seeds Unity's random generator from elapsed real time times game time, truncated to int.
		UnityEngine.Random.seed = (int)(Time.realtimeSinceStartup * Time.time);
		// Set default state to our Loading state
		mSubStateDelegate = State_Loading;
		
		// Register the event for SMEventGeneric after engine load
		SMEventTemplate<SMEventGeneric>.RegisterEvent();
		
		// Creates a host object whose SMSystemUpdate component calls Update on this machine every
		// frame; DontDestroyOnLoad keeps it across scene loads.
		GameObject systemObject = new GameObject("SMSystem");
		UnityEngine.Object.DontDestroyOnLoad(systemObject);
		SMSystemUpdate system = systemObject.AddComponent<SMSystemUpdate>();
		system.smInstance = this;
		
		// States are registered and INIT is switched to before the load callback fires; the
		// callback is cleared afterwards so it runs only once.
		SMStaticLoader.Load();
		
		// Entire system is now loaded!
		if(LoadCallback != null)
		{
			LoadCallback();
		}
		
		LoadCallback = null;
		
	}

	public void InitSocialNetwork()
	{
		// Each service manager is created on the first call and later calls return early; the
		// forwarding methods below do nothing until it exists.
		if(mSocialNetwork!=null)
			return;
		
		mSocialNetwork=new SocialNetworkManager();
		if(mSocialNetwork!=null)
			mSocialNetwork.Initialize();
		
    }
	
	// FACEBOOK dialogue
	public void PostToFacebook(string description)
	{
		if(mSocialNetwork!=null)
			mSocialNetwork.LaunchPost(description,null,null,null);
    }
	public void PostToFacebook(string description,
						string link,
						string icon,
						string appName)
	{
		if(mSocialNetwork!=null)
			mSocialNetwork.LaunchPost(description,link,icon,appName);
    }
	
	// TWITTER
	public void LaunchTwitterCredentials()
	{
		if(mSocialNetwork!=null)
			mSocialNetwork.LaunchTwitter();
    }
	
	public bool IsTwitterAuthorized()
	{
		// Reports false while the social network manager has not been created.
		if(mSocialNetwork!=null)
			return mSocialNetwork.IsTwitterAuthorized();
		return false;
	}
	
	public void PostTweet(string text)
	{
		if(mSocialNetwork!=null)
			mSocialNetwork.Tweet(text);
	}
	
	//Notifications with UAirship
	public void InitUAirship(bool production)
	{
		if(mUAirship!=null)
			return;
		
		mUAirship=new UAirshipManager();
		if(mUAirship!=null)
			mUAirship.SetupUAirship(production);
    }
	
	//Advertsing for Developers with Tapjoy
	public void InitTapjoy()
	{
		if(mTapjoyManager != null)
			return;
		
		mTapjoyManager = new TapjoyManager();
	}
	
	public void ShowTapjoyOfferWall()
	{
		if(mTapjoyManager == null)
			return;
		
		mTapjoyManager.ShowOffers();
	}
	
	public void ShowTapjoyFeatures()
	{
		if(mTapjoyManager == null)
			return;
		
		mTapjoyManager.ShowFeaturedApp();
	}
	
	// Singleton for the state machine
	private static StateMachine g_MainInstance = null;
	public static StateMachine MainInstance()
	{
		// g_MainInstance is assigned before InitGameMachine runs, so the MainInstance calls made
		// during initialisation, such as from SMStaticLoader.Load, get this same object instead of
		// building another.
		if(g_MainInstance == null)
		{
			g_MainInstance = new StateMachine();	
			g_MainInstance.InitGameMachine();			
		}
		
		return g_MainInstance;
	}	
	
	// Add a new state to our game lexicon
	public int AddState(SMBaseState state, string stateName)
	{
		// Returns -1 when the state or name is null; otherwise the position taken as count minus
		// one after the add, which SwitchState(int, bool) later uses to index allValues.
		// OnRegister runs right after the state is stored.
		int index = -1;
		if(state != null && stateName != null)
		{
			mGameStates.addValue(state, stateName);
			index = mGameStates.count() - 1;	
			state.OnRegister();
		}
		
		return index;
	}
	
	public void RemoveState(int stateID)
	{
		// The slot is overwritten with the shared blank state rather than deleted, so the
		// positions of later states do not shift; out-of-range IDs are ignored.
		if(mBlankState == null)
			mBlankState = new SMBaseState();
		
		MTools.MArray all_states = mGameStates.allValues();
		if(stateID < all_states.count() && stateID >= 0)
		{
			all_states.setObjectAtIndex(mBlankState, stateID);
		}
	}
	
	// Copy of our MonoBehavior function
	public void Update()
	{	
		// Queued events are dispatched every frame even with no active state; the sub-state step
		// needs a current state and is skipped without one.
		HandleStateMachineEvents();
		
		if(mCurrentState == null)
			return;
		
		mSubStateDelegate();
	}
	
	// Function to switch between our states within the machine	
	public void SwitchState(string stateName)
	{
		SwitchState(stateName, false);
	}
	public void SwitchState(string stateName, bool fastLoad)
	{
		if(stateName == null)
			return;
		
		// The name is resolved to an index; -1 or an index past the end makes the integer overload
		// do nothing.
		SwitchState(mGameStates.indexOfObjectWithKey(stateName), fastLoad);
	}
	
	public void SwitchState(int stID, bool fastLoad)
	{
		if(stID == -1 || stID >= mGameStates.count())
			return;			
		
		MTools.MArray sData = mGameStates.allValues();
		SMBaseState tState = (SMBaseState)sData.objectAtIndex(stID);
		
		SwitchState(tState, fastLoad);
	}
	
	public void SwitchState(SMBaseState st, bool fastLoad)
	{
		// Fast load does the whole switch inside this call, spinning on OnUnloadingState and
		// OnLoadingState until each returns false, which blocks the frame, then entering the new
		// state; mSubStateDelegate is not changed here.
		if(fastLoad)
		{
			DisplayLoadingScreen();
			if(mCurrentState != null)
			{
				mCurrentState.OnExit();
				while(mCurrentState.OnUnloadingState()) {}
			}
			
			mNextState		= null;
			mCurrentState	= st;
			
			if(st != null)
			{
				while(mCurrentState.OnLoadingState()) {}
				st.OnEnter();
			}
			
			RemoveLoadingScreen();
			
			return;
		}
		
		mNextState = st;
		// With no active state, or only the blank placeholder, there is nothing to unload, so the
		// next state becomes current at once and starts loading on the next Update.
		if(mCurrentState == null || mCurrentState == mBlankState)
		{
			DisplayLoadingScreen();
			mCurrentState = mNextState;	
			mCurrentState.OnLoadingBegin();
			mSubStateDelegate = State_Loading;
			
			mNextState = null;
			return;
		}
		
		// Have our state determine what type of loading we want
		mCurrentState.LoadingScreenOpened();
		// The outgoing state picks the entry animation. FADE_IN and CROSS_FADE wait in
		// State_LoadingAnimationIn for the loading screen; any other value, FADE_OUT included,
		// exits and starts unloading immediately.
		mLoadingAnimation = mCurrentState.EnterLoadingScreenWithAnimation();
		if(mLoadingAnimation == SMLoadAnimation.FADE_IN)
		{
			DisplayLoadingScreenWithFadeIn();
			mSubStateDelegate = State_LoadingAnimationIn;
		}
		else if(mLoadingAnimation == SMLoadAnimation.CROSS_FADE)
		{
			// Cross dissolve overrides the old screen with the new screen
			DisplayLoadingScreenWithCrossFade();
			mCurrentState.LoadingScreenOpened();
			mSubStateDelegate = State_LoadingAnimationIn;
		}
		else
		{
			// No defined Animation just load the screen and kill loading
			DisplayLoadingScreen();
			mCurrentState.LoadingScreenOpened();				
			mCurrentState.OnExit();
			mCurrentState.OnUnloadingBegin();									
			mSubStateDelegate = State_Unloading;
		}
	}
	
	public bool isInGameState()
	{
		if(mCurrentState == null)
			return false;
		
		return mCurrentState is SMGameState;
	}
	
	public void SetLoadingScreenText(string t, string desc)
	{
		LoadingScreen.SetStateText(t, desc);
	}
	
	public void DisplayLoadingScreen()
	{
		LoadingScreen.OpenLoadingScreen();
	}
	
	public void DisplayLoadingScreenWithFadeIn()
	{
		LoadingScreen.OpenLoadingScreenWithFade();
	}
	
	public void DisplayLoadingScreenWithCrossFade()
	{
		LoadingScreen.OpenLoadingScreenWithCrossFade();
	}

	public bool IsLoadingScreenUp()
	{
		return LoadingScreen.IsLoadingScreenUp();
	}
	
	public void RemoveLoadingScreen()
	{
		// The close is skipped while the current state reports that the loading screen cannot
		// close yet; with no current state it always closes.
		if(mCurrentState != null && !mCurrentState.CanCloseLoadingScreen())
			return;
		
		LoadingScreen.CloseLoadingScreen();
	}
	
	public void RemoveLoadingScreenWithFadeOut()
	{
		if(mCurrentState != null && !mCurrentState.CanCloseLoadingScreen())
			return;
		
		LoadingScreen.CloseLoadingScreenWithFadeAnimation();
	}
	
	public void RemoveLoadingScreenWithCrossFade()
	{
		if(mCurrentState != null && !mCurrentState.CanCloseLoadingScreen())
			return;
		
		LoadingScreen.CloseLoadingScreenWithCrossFadeAnimation();
	}
	
	public static int RegisterEvent(Type ev)
	{
		if(ev == null)
			return -1;
		
		// The type must provide a public static Event_ID; a result other than -1 means the type is
		// already registered, and that ID is returned unchanged.
		MethodInfo m = ev.GetMethod("Event_ID", BindingFlags.Static|BindingFlags.Public|BindingFlags.FlattenHierarchy);
		int evID = (int)m.Invoke(ev, null);
		
		if(evID != -1)
			return evID;
		
		// Create an event Containter
		SMEventContainer container = new SMEventContainer(ev);
		string eventID = ev.Name;
		// The new ID is the container's position, the same index that CreateEvent and ReturnEvent
		// read from allValues.
		MainInstance().mRegistedEvents.addValue_unsafe(container, eventID);
		return MainInstance().mRegistedEvents.count() - 1;
	}
	
	public SMEvent CreateEvent(string name, object data)
	{
		return CreateEvent(name, data, -1);
	}
	
	/// <summary>
	/// An ID of -1 selects the generic event type, and IDs at or past the registered count return
	/// null. The name is lowercased to match the lowercased keys in mDelegateRegisterdEvents, so it
	/// must not be null.
	/// </summary>
	public SMEvent CreateEvent(string name, object data, int eventID)
	{
		// Create our specific event
		
		if(eventID == -1)
		{
			// Auto generate it by createing a generic event
			eventID = SMEventTemplate<SMEventGeneric>.Event_ID();
		}
		else if(eventID >= mRegistedEvents.count())
		{
			// This event is not registered!
			return null;
		}
		
		// Grab our event container we want
		MTools.MArray rEvents = mRegistedEvents.allValues();
		SMEventContainer container = (SMEventContainer)rEvents.objectAtIndex(eventID);
		if(container == null)
		{
			return null;
		}
		
		return container.PurchaseEvent(name.ToLower(), data);
	}
	
	public SMEvent CreateEvent(string eventName, object data, string eventObjectName )
	{
		
		// Looks the container up by event type name rather than by ID, and passes the event name
		// through without lowercasing.
		SMEventContainer container = (SMEventContainer)mRegistedEvents.objectWithKey(eventObjectName);
		if(container == null)
		{
			return null;
		}
		
		return container.PurchaseEvent(eventName, data);
	}
	
	private void ReturnEvent(SMEvent ev)
	{
		if(ev == null)
			return;
		
		// Grab our event container we want
		MTools.MArray rEvents = mRegistedEvents.allValues();
		// The container is found by the event's own ID, so each event returns to the pool of the
		// type it was drawn from.
		SMEventContainer container = (SMEventContainer)rEvents.objectAtIndex(ev.EventID());
		if(container == null)
		{
			return;
		}
		
		container.StockEvent(ev);
	}
	
	// Two static functions for the sign of convenience
	private static bool SendBroadcastEvent(string eventName)
	{
		return MainInstance().BroadcastEvent(eventName);
	}
	
	public bool BroadcastEvent(string eventName)
	{
		if(eventName == null)
			return false;
		
		// Broadcasting by name alone uses the generic event type.
		SMEvent ev = CreateEvent(eventName, null);
		return BroadcastEvent(ev);
	}
	
	public bool BroadcastEvent(SMEvent ev)
	{
		return BroadcastEvent(ev, null);
	}
	
	public bool BroadcastEvent(SMEvent ev, string reciever)
	{
		if(ev == null)
			return false;
		
		// Receiver names are lowercased to match the keys stored by RegisterEventDelegate.
		if(reciever != null)
			reciever = reciever.ToLower();	
		
		ev.SetEventReciever(reciever);
		mBroadcastEvents.addObject(ev);
		return true;
	}
	
	public bool PostEvent(string eventName)
	{
		if(eventName == null)
			return false;
		
		SMEvent ev = CreateEvent(eventName, null);
		return PostEvent(ev);
	}
	
	public bool PostEvent(SMEvent e)
	{
		return PostEvent(e, null);
	}
	
	public bool PostEvent(SMEvent e, string reciever)
	{
		if(e == null)
			return false;
		
		// Unlike BroadcastEvent, posting is refused while no state is active; both add to the same
		// queue, so delivery depends only on the receiver and the event name.
		if(mCurrentState == null)
			return false;
		
		if(reciever != null)
			reciever = reciever.ToLower();
		
		e.SetEventReciever(reciever);
		mBroadcastEvents.addObject(e);
		return true;
	}
	
	private void HandleStateMachineEvents()
	{
		// The count is read once, so the loop handles only events queued before this pass.
		int numOfEvents = mBroadcastEvents.count();
		MTools.MArray currentDelegates = null;
		int numDelegates = 0;
		
		if(numOfEvents != 0)
		{
			// Cache our delegates
			currentDelegates = mRegisteredDelegates.allValues();
			numDelegates = currentDelegates.count();
			
			for (int i = 0; i < numOfEvents; i++)
			{
				SMEvent ev = (SMEvent)mBroadcastEvents.objectAtIndex(i);
				
				string reciever = ev.EventReciever();
				if(reciever == null)
				{
					string eventName = ev.EventName();
					if(eventName != null)
					{
						// A named event without a receiver goes to the delegates registered for
						// that name, in registration order, until one returns true from
						// OnBroadcaseEvent; the rest then do not see it.
						MTools.MArray eventDelegates = (MTools.MArray)mDelegateRegisterdEvents.objectWithKey(eventName);
						int evCount = eventDelegates != null ? eventDelegates.count() : 0;
						
						for (int p = 0; p < evCount; ) 
						{
							ISMEventDelegate del = (ISMEventDelegate)eventDelegates.objectAtIndex(p);
							if(del.OnBroadcaseEvent(ev))
								break;
							
							p++;
						}
						
					}
					else
					{
						// An unnamed event without a receiver is offered to every registered
						// delegate, stopping at the first that returns true.
						for (int k = 0; k < numDelegates; k++)
						{
							// Send to every event
							ISMEventDelegate del = (ISMEventDelegate)currentDelegates.objectAtIndex(k);
							if(del.OnBroadcaseEvent(ev))
								break;
						}
					}
					
				}
				else
				{
					// A receiver-addressed event goes only to that delegate, whatever names it
					// registered for: OnPostedEvent for named events, OnPost for unnamed ones. An
					// unknown receiver drops the event.
					ISMEventDelegate del = (ISMEventDelegate)mRegisteredDelegates.objectWithKey(reciever);
					if(del != null)
					{
						if(ev.EventName() != null)
							del.OnPostedEvent(ev);
						else
							del.OnPost(ev);
					}
				}
				// Every event goes back to its pool after dispatch and is reset there, so handlers
				// must not keep a reference past this call.
				ReturnEvent(ev);
			}
			
			mBroadcastEvents.fastClear();
		}
	}
	
	public void RegisterEventDelegate(string delegateName, ISMEventDelegate del)
	{	
		RegisterEventDelegate(delegateName, del, null);
	}
	
	public void RegisterEventDelegate(string delegateName, ISMEventDelegate del, string[] events)
	{
		if(del == null || delegateName == null)
			return;
		
		if(events != null)
		{
			int eCount = events.Length;
			for (int i = 0; i < eCount; i++)
			{
				string e = events[i];
				if(e == null)
					continue;
				
				e = e.ToLower();
				
				// The delegate is appended to the list for each non-null lowercased event name,
				// and the list is created the first time a name is seen.
				MTools.MArray indexedDelegates = (MTools.MArray)mDelegateRegisterdEvents.objectWithKey(e);
				if(indexedDelegates == null)
				{
					indexedDelegates = new MTools.MArray(2);
					
					mDelegateRegisterdEvents.addValue(indexedDelegates, e);
				}
				
				indexedDelegates.addObject(del);
			}
		}
		
		// The delegate is stored with setValue under its lowercased name, which is how
		// receiver-addressed events find it.
		mRegisteredDelegates.setValue(del, delegateName.ToLower());
	}
	
	public void ApplicationDidPause(bool paused)
	{
		// Forwards pause and resume to the current state; nothing happens without one.
		if(mCurrentState != null)
		{
			if(paused)
			{
				mCurrentState.OnApplicationPause();
			}
			else
			{
				mCurrentState.OnApplicationResume();
			}
		}
	}
	
	public void ApplicationDidQuit()
	{
		if(mCurrentState != null)
		{
			mCurrentState.OnApplicationQuit();
		}
	}
	
	#region internalStateFunctions
	private void State_LoadingAnimationIn()
	{
		// Checked once per frame until the loading screen reports its loading sequence, then the
		// outgoing state exits and starts unloading.
		if(LoadingScreen.IsInLoadingSequence())
		{
			mCurrentState.OnExit();
			mCurrentState.OnUnloadingBegin();			
			mSubStateDelegate = State_Unloading;
		}
	}
	
	private void State_LoadingAnimationOut()
	{
		// Waits until the loading screen is fully gone before notifying the state and moving to
		// normal updates.
		if(!LoadingScreen.IsLoadingScreenUp())
		{
			mCurrentState.LoadingScreenRemoved();
			mSubStateDelegate = State_Updating;
		}
	}
	
	private void State_Updating()
	{
		mCurrentState.OnUpdate();
	}
	
	private void State_Loading()
	{
		// Loading is polled each frame; once it returns false, loading ends, the state is entered,
		// and its exit animation decides how the screen closes. With no animation the screen
		// closes at once and updating starts on the next frame.
		if(!mCurrentState.OnLoadingState())
		{
			mCurrentState.OnLoadingEnd();
			mCurrentState.OnEnter();
			
			mLoadingAnimation = mCurrentState.ExitLoadingScreenWithAnimation();
			if(mLoadingAnimation == SMLoadAnimation.FADE_OUT)
			{
				RemoveLoadingScreenWithFadeOut();
				mSubStateDelegate = State_LoadingAnimationOut;
			}
			else if(mLoadingAnimation == SMLoadAnimation.CROSS_FADE)
			{
				RemoveLoadingScreenWithCrossFade();
				mSubStateDelegate = State_LoadingAnimationOut;
			}
			else
			{
				RemoveLoadingScreen();
				mCurrentState.LoadingScreenRemoved();			
				mSubStateDelegate = State_Updating;
			}
			
		}
	}
	
	public void State_Unloading()
	{
		// When unloading finishes, mNextState becomes current. If that is null, Update skips the
		// step until a later SwitchState, which then loads directly because no state is current.
		if(!mCurrentState.OnUnloadingState())
		{
			if(mCurrentState != null)
				mCurrentState.OnUnloadingEnd();
			mCurrentState = mNextState;
			mNextState    = null;
			
			// In case our next state is NULL, lets just make that switch now and then somewhere
			// down the line it will get fixed up
			if(mCurrentState != null)
				mCurrentState.OnLoadingBegin();
			mSubStateDelegate = State_Loading;
		}
	}
	#endregion
}
