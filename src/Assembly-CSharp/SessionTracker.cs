/*
 * Keeps one lazily built tracker that records named sessions, each with start and end timestamps
 * and keyed events that hold name-value data, and serialises them as JSON for upload. The
 * constructor creates an unstarted game session at index 0. Other sessions are created and
 * addressed through SessionID handles that carry their index in mGameSessions. Output either goes
 * straight to a SessionUploader (UploadSessionData) or is written to .ses files, which
 * UploadSavedSessionData later uploads and deletes on success.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using UnityEngine;
using MTools;

public class SessionTracker
{
	/// <summary>
	/// The event dictionary exists only after BeginSession, so adding events to a session that was
	/// never begun throws.
	/// </summary>
	public class Session
	{
		public class SessionEvent{
			public string 		eventName = null;
			public MDictionary	eventData = null;
			public long			eventTime = 0;
		}

		private string 	sessionName = null;
		private int	 	sessionID = 0;
		/// <summary>
		/// Counts restarts made by StartNewSession; the next session's name suffix is this value
		/// plus one.
		/// </summary>
		private short 	sessionVerID = 0;

		private long 	startTime = 0;
		private long 	endTime = 0;

		public MDictionary sessionEvents = null;

		public Session(string name, int sid)
		{
			sessionID = sid;
			sessionName = name;
		}

		public string SessionName
		{
			get { return sessionName; }
		}
		public long StartTime
		{
			get { return startTime; }
		}
		public long EndTime
		{
			get { return endTime; }
		}
		public short SessionVersionID
		{
			get {return sessionVerID;}
			set {sessionVerID = value;}
		}

		/// <summary>
		/// Restarting discards earlier events and resets the end time to 0.
		/// </summary>
		public void BeginSession()
		{
			startTime = MTime.ConstantTimeStamp();
			endTime = 0;
			sessionEvents = new MDictionary();
		}

		public void EndSession()
		{
			endTime = MTime.ConstantTimeStamp();
		}

		/// <summary>
		/// Negative while the session is running, because endTime stays 0 until EndSession.
		/// </summary>
		public long SessionLength()
		{
			return (endTime - startTime);
		}
		
		/// <summary>
		/// Only updates an event that already exists; unknown event IDs are ignored.
		/// </summary>
		public void AddSessionData(string eventID, string dataName, string val)
		{
			SessionEvent evt = (SessionEvent)sessionEvents.objectWithKey(eventID);
			if(evt == null) { return;}
			
			evt.eventData.addValue(val, dataName);
		}
		
		/// <summary>
		/// A new event gets its first data pair and a timestamp; an existing one has its pair set
		/// and keeps its original time. The index is the event count before insertion for a new
		/// event, and the current count for an existing one.
		/// </summary>
		private SessionID AddSessionEvent(string eventID, string dataName, string val, bool createSessionID)
		{
			SessionEvent evt = (SessionEvent)sessionEvents.objectWithKey(eventID);
			if(evt == null) {
				evt = new SessionEvent();
				evt.eventName = eventID;
				evt.eventData = new MDictionary();
				evt.eventData.addValue(val, dataName);
				evt.eventTime = MTime.ConstantTimeStamp();
				int index = sessionEvents.count();
				sessionEvents.addValue(evt, eventID);
				if(createSessionID) {
					return new SessionID(evt.eventName, index, sessionID);
				}
			} else {
				evt.eventData.setValue(val, dataName);
				int index = sessionEvents.count();
				if(createSessionID) {
					return new SessionID(evt.eventName, index, sessionID);
				}				
			}
			return null;
		}

		/// <summary>
		/// Passes false, so this overload returns null.
		/// </summary>
		public SessionID AddSessionEvent(string eventID, string dataName, string data)
		{
			return AddSessionEvent (eventID, dataName, data, false);
		}
	}

	/// <summary>
	/// eventID -1 with a session index marks a session handle, and both fields set mark an event
	/// handle; CreateSession issues session handles.
	/// </summary>
	public class SessionID
	{
		private string name = null;
		private int eventID = -1;
		private int sessionID = -1;

		public SessionID(string nm, int i, int sid)
		{
			sessionID = sid;
			eventID = i;
			name = nm;
		}

		public int EventID
		{
			get { return eventID; }
		}
		public int Session
		{
			get { return sessionID; }
		}
		public string Name
		{
			get { return name; }
		}
		public bool IsSession
		{
			get { return (eventID == -1 && sessionID != -1);}
		}
		public bool IsEvent
		{
			get { return (eventID != -1 && sessionID != -1);}
		}
	}

	public const string kUploadPath 		= "http://sessions.example/sessions/html/session_upload.php";
	public const string cGameSessionName = "GameSession";
		
	private Session mGameSession = null;
	private MDictionary mGameSessions = null;

	/// <summary>
	/// The game session is the first entry and starts unbegun, so StartGameSession must run before
	/// any events are added to it.
	/// </summary>
	private SessionTracker() {
		mGameSessions = new MDictionary();
		CreateSession(SessionTracker.cGameSessionName, false);
		mGameSession = (Session)mGameSessions.objectAtIndex(0);
	}

	private static SessionTracker gInstance = null;

	public void StartGameSession()
	{
		mGameSession.BeginSession();
	}

	
	public void StopGameSession()
	{
		mGameSession.EndSession();
	}
	
	public void PauseSession(bool pause)
	{
		
	}
	
	public static SessionTracker Instance
	{
		get 
		{
			if(gInstance == null)
			{
				gInstance = new SessionTracker();
			}
			return gInstance;
		}	
	}

	public delegate string SessionFileNameDelegate();
	public delegate string SessionUploadParseDelegate(MDictionary data, SessionTracker i);
	
	/// <summary>
	/// Each .ses file is read as one string, encoded as UTF-8 and sent by its own uploader
	/// GameObject; the file is deleted only after a successful upload.
	/// </summary>
	public void UploadSavedSessionData(SessionUploadParseDelegate del, 
									   SessionFileNameDelegate fileDel)
	{
		string sessionPath = ResourceUtils.GetVersionedWritePath(String.Empty, "Sessions");
		if(String.IsNullOrEmpty(sessionPath)) { return; }
		if(!Directory.Exists(sessionPath)) { return; }
		string[] files = Directory.GetFiles(sessionPath);
		if(files == null) { return; }
		
		int count = files.Length;
		for(int i = 0; i < count; i++) {
			string fileExt = Path.GetExtension(files[i]);
			if(fileExt != ".ses") {
				continue;
			}
			
			MBinaryReader reader = new MBinaryReader(files[i]);
			if(!reader.IsOpen()) { continue; }
			byte[] dataArray = System.Text.Encoding.UTF8.GetBytes(reader.ReadString());
			reader.Close();
			
			// Declared inside the loop so that each callback deletes its own file.
			string savedFile = files[i];
			// The default name swaps the extension, so Session_123.ses is uploaded as
			// Session_123.csv.
			string fileName = (fileDel != null) ? fileDel() : Path.GetFileNameWithoutExtension(savedFile) + ".csv";
			GameObject go = new GameObject("Session Uploader");
			SessionUploader su = go.AddComponent<SessionUploader>();
			su.UploadData(delegate(bool success, SessionUploader uploader) {
				if(success) { File.Delete(savedFile); }
				UploadComplete(success, uploader);
			}, dataArray, kUploadPath, fileName);
		}
	}

	/// <summary>
	/// Writes a timestamped .ses file for UploadSavedSessionData to send later. Empty output writes
	/// nothing, and session data is not cleared here.
	/// </summary>
	public void SaveSessionData(SessionUploadParseDelegate del)
	{
		string outData = null;
		string fileName = null;
		if(del == null) { 
			outData = GenerateSessionString();
		} else { 
			outData = del(mGameSessions, this);
		}

		if(String.IsNullOrEmpty(outData)) { return; }
		
		fileName = "Session_" + MTime.ConstantTimeStamp() + ".ses";
		fileName = ResourceUtils.GetVersionedWritePath(fileName, "Sessions");
		
		MBinaryWriter writer = new MBinaryWriter();

		writer.Open(fileName, true, true);
		if(!writer.isOpen()) { return; }
		
		writer.Write(outData);
		writer.Close();
		
		writer = null;
	}

	private void ClearSessionData()
	{
		ClearSessionData(false);
	}

	/// <summary>
	/// Index 0, the game session, is skipped. Ended sessions lose their event dictionary, while
	/// unfinished ones are emptied only when the flag is true, so they can still take events.
	/// </summary>
	private void ClearSessionData(bool clearGameSession)
	{
		int sessionCount = mGameSessions.count();
		for(int i = 1; i < sessionCount; i++)
		{
			Session session = (Session)mGameSessions.objectAtIndex(i);
			if(session.EndTime != 0) {
				session.sessionEvents = null;
			} else if(clearGameSession) {
				session.sessionEvents.clear();
			}
		}
	}

	/// <summary>
	/// Builds {"Sessions":[{SessionName, StartTime, EndTime, Events:[{EventName, EventTime,
	/// Data:[{name:value}]}]}]} by hand, quotes every value, and writes commas only between items.
	/// A session with no event dictionary gets an empty Events list.
	/// </summary>
	private string GenerateSessionString()
	{
		string jsonOutput = "{\n\"Sessions\" : [\n";
		Session session = null;
		int sessionCount = mGameSessions.count();

		for(int i = 0; i < sessionCount; i++)
		{
			session = (Session)mGameSessions.objectAtIndex(i);

			jsonOutput += "{\n";
			jsonOutput +="\"SessionName\" : \"" + session.SessionName + "\",\n";
			jsonOutput +="\"StartTime\" : \"" + session.StartTime + "\",\n";
			jsonOutput +="\"EndTime\" : \"" + session.EndTime + "\",\n";
			jsonOutput +="\"Events\" : [\n";

			// print events
			int eventCount = 0;
			MDictionary events = session.sessionEvents;
			if(events != null)
			{
				eventCount = events.count();
			}
			SessionTracker.Session.SessionEvent evt = null;

			// events list
			for(int j = 0; j < eventCount; j++)
			{
				jsonOutput += "{\n";
				evt = (SessionTracker.Session.SessionEvent)events.objectAtIndex(j);
				jsonOutput +="\"EventName\" : \"" + evt.eventName + "\",\n";
				jsonOutput +="\"EventTime\" : \"" + evt.eventTime + "\",\n";

				// print the data
				MDictionary data = evt.eventData;

				MArray keys = data.allKeys();
				MArray values = data.allValues();
				int dataItemCount = data.count();

				jsonOutput += "\"Data\" : [\n";	// start data list
				for(int k = 0; k < dataItemCount; k++)
				{
					jsonOutput += "{\n";										// start this event
					jsonOutput +="\"" + (string)keys.objectAtIndex(k) + "\" : \"" + (string)values.objectAtIndex(k) + "\"\n";
					jsonOutput += "}";											// end this event

					if(k + 1 < dataItemCount)	{ jsonOutput += ",\n"; }		// end of events, json does not like extra commaas
				}
				jsonOutput += "]\n}";											// end data list/event
				if(j + 1 < eventCount) 	{ jsonOutput += ",\n"; }	// end of events, json does not like extra commaas
			}
			// end list of events
			jsonOutput += "]\n}";

			// end of session
			if(i + 1 < sessionCount) 
			{ 
				jsonOutput += ",\n"; 	// end of sessions, json does not like extra commaas 
			}
		}
		jsonOutput += "]\n}";

		return jsonOutput;
	}

	public void UploadSessionData()
	{
		UploadSessionData(null, null);
	}

	public void UploadSessionData(SessionUploadParseDelegate del, 
								  SessionFileNameDelegate fileDel)  
	{	
		string jsonOutput = null;
		if(del == null) { 
			jsonOutput = GenerateSessionString();
		} else { 
			jsonOutput = del(mGameSessions, this);
		}

		string fileName = null;

		if(fileDel != null) { 
			fileName = fileDel();
		} else {
			fileName = "Session_" + MTime.ConstantTimeStamp() + ".json";
		}

		// Empty output sends nothing, even though a file name was already chosen.
		if(String.IsNullOrEmpty(jsonOutput)) { return; }

		// convert to byteArray

		int length = jsonOutput.Length;
		byte[] dataArray = new byte[length];
		// Each char becomes one byte that keeps its low 8 bits, unlike the UTF-8 encoding used for
		// saved files.
		for(int k = 0; k < length; k++)
		{
			dataArray[k] = (byte)jsonOutput[k];
		}

		GameObject go = new GameObject("Session Uploader");
		SessionUploader su = go.AddComponent<SessionUploader>();
		su.UploadData(UploadComplete, dataArray, kUploadPath, fileName);
		// Clears as soon as the upload starts, without waiting for its result.
		ClearSessionData(true);
	}
	
	/// <summary>
	/// Destroys the uploader's GameObject whatever the outcome.
	/// </summary>
	public void UploadComplete(bool success, SessionUploader su)
	{
		if(su != null)
		{
			UnityEngine.Object.Destroy(su.gameObject);
		}
	}
	/// <summary>
	/// A name already in use returns null. The index is the count before insertion, so the first
	/// session after the game session gets 1.
	/// </summary>
	public SessionID CreateSession(string name, bool startSession)
	{
		if(mGameSessions.objectWithKey(name) != null) { return null; }
		
		Session session			= new Session(name, mGameSessions.count());
		SessionID id			= new SessionID(name, -1, mGameSessions.count());

		if(startSession) { session.BeginSession(); }
		
		mGameSessions.addValue(session, name);
		return id;
	}
	
	public void StartSession(SessionID id)
	{
		if(id == null) { return; }
		if(!id.IsSession) { return; }
		
		// Indexing by the handle's stored number depends on sessions keeping their insertion
		// order.
		Session session = (Session)mGameSessions.objectAtIndex(id.Session);
		session.BeginSession();
	}
	
	/// <summary>
	/// An empty name returns id unchanged, and a null id creates a new started session. Otherwise
	/// the old session is stopped and a new one is started: from version 0, the new name is name_1
	/// with version 1. If that name already exists, null is returned.
	/// </summary>
	public SessionID StartNewSession(SessionID id, string sessionName)
	{
		if(string.IsNullOrEmpty (sessionName)) {
			return id;
		}

		if(id == null)		{
			id = CreateSession(sessionName, true);
		} else {
			StopSession(id);
			
			string newSessionName = sessionName;
			short ver = 0;
			if(id.IsSession) {
				Session session = (Session)mGameSessions.objectAtIndex(id.Session);
				ver = (short)(1 + (short)session.SessionVersionID);
				newSessionName = sessionName + "_" + (session.SessionVersionID + 1);
			}
			
			id = CreateSession(newSessionName, true);
			if(id != null) {
				Session newSession = (Session)mGameSessions.objectAtIndex(id.Session);
				newSession.SessionVersionID = ver;
			}
		}
		return id;
	}
	
	public void StopSession(SessionID id)
	{
		if(id == null) { return; }
		if(!id.IsSession) { return; }
		
		Session session = (Session)mGameSessions.objectAtIndex(id.Session);
		session.EndSession();
	}
	
	public void CreateSessionEvent(string id, string eventName, string dataName, string data)
	{
		if(id == null) { return; }
		
		// The name must exist; a missing session throws on the next line.
		Session session = (Session)mGameSessions.objectWithKey(id);
		session.AddSessionEvent(eventName, dataName, data);
	}
	
	public void CreateSessionEvent(SessionID id, string eventName, string dataName, string data)
	{
		if(id == null) { return; }
		// Uses the handle's session index without checking its kind, so event handles also work.
		Session session = (Session)mGameSessions.objectAtIndex(id.Session);
		session.AddSessionEvent(eventName, dataName, data);		
	}

	public void CreateSessionEvent(SessionID id, string eventName, string dataName, int data)
	{
		if(id == null) { return; }
		Session session = (Session)mGameSessions.objectAtIndex(id.Session);
		session.AddSessionEvent(eventName, dataName, data.ToString ());	

	}

	public void CreateSessionEvent(SessionID id, string eventName, string dataName, float data)
	{
		if(id == null) { return; }
		Session session = (Session)mGameSessions.objectAtIndex(id.Session);
		session.AddSessionEvent(eventName, dataName, data.ToString ());	
	}

	public void AddSessionData(SessionID id, string eventName, string dataName, string data)
	{
		if(id == null) { return; }
		Session session = (Session)mGameSessions.objectAtIndex(id.Session);
		// Reaches existing events only, through Session.AddSessionData.
		session.AddSessionData(eventName, dataName, data.ToString());	
	}
};
