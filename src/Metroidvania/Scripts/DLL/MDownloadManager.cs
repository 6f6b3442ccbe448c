/*
 * Runs HTTP downloads through Unity's WWW and reports each outcome to a callback. DownloadManager
 * pools DownloadHandler components on one holder GameObject. AddDownload takes a handler and calls
 * CreateDownload, which stores the request and starts the DownloadWebData coroutine. That
 * coroutine polls progress and gives up on stalls. It then either parses the body as JSON into an
 * MDictionary, or writes it to a file and optionally unzips it beside that file. Finally it calls
 * the DownloadCompleteDelegate with the name, the success flag and the handler. MessageFeed
 * separately turns an MArray of feed dictionaries into tMessage records.
 */
using UnityEngine;
using System.IO;
using System;
using System.Collections;
using MTools;
using System.Collections.Generic;
using System.Text;


public class DownloadHandler : MonoBehaviour
{
	public DownloadHandler() {
		Reset();
	}
	
	
	
	private void ConsoleLog(string log) {
		Debug.Log(log);
	}
	
	public float DownloadProgress() {
		return mLastProgress;
	}
	
	/// <summary>
	/// Holds the realtime of the last progress change, not of the request start; the stall timeout
	/// is measured from it, and it is zero while no download runs.
	/// </summary>
	double mDownloadStartTime = 0f;
	private string mUrl, mName, mSaveFile;
	private MDictionary mData;
	private bool mIsComplete;
	/// <summary>
	/// Incremented by every RestartDownload, including the first start made by CreateDownload, so
	/// it reads 1 after a single attempt.
	/// </summary>
	short mRetries;
	private MDictionary mPostData, mHeaders;
	private float mLastProgress;
	private bool mIsCompressed = true;
	
	DownloadManager.DownloadCompleteDelegate mDownloadDelegate = null;
	
	UnityEngine.WWW mWebConnection;
	/// <summary>
	/// Seconds without any progress change before the poll loop gives up; the shorter
	/// CreateDownload overload passes 15.
	/// </summary>
	private float TIMEOUT_TIME = 15;
	
	public bool CreateDownload(string name, string url, string downloadFile, 
								MDictionary postData, 
								MDictionary headers, DownloadManager.DownloadCompleteDelegate del,
								bool isCompressed) {
		return CreateDownload(name, url, 
								downloadFile, postData, 
								headers, del, 
								isCompressed, 15f);
	}
	
	public bool CreateDownload(string name, string url, string downloadFile, 
								MDictionary postData, 
								MDictionary headers, 
								DownloadManager.DownloadCompleteDelegate del,
								bool isCompressed, float timeout) {
		
		// A null url or name fails before any field is touched, so AddDownload can return the
		// handler to its pool unchanged.
		if (url == null || name == null) return false;
		
		mUrl = url;
		mPostData = postData;
		mHeaders = headers;
		mIsCompressed = isCompressed;
		TIMEOUT_TIME = timeout;
		
		
		mSaveFile = downloadFile;
		ConsoleLog("SaveFile: " + mSaveFile);
		
		mDownloadDelegate = del;
		mName = name;
		// Clears Unity's cache of downloaded asset bundles before every download.
		Caching.CleanCache();
		
		return RestartDownload();
	}
	
	public bool RestartDownload() {
		
		// A live connection blocks a restart. The coroutine creates the WWW before its first
		// yield, so the connection is already set when StartCoroutine returns, and it is cleared
		// only when the coroutine ends.
		if (mWebConnection != null) return false;
		mRetries++;
		mDownloadStartTime = 0;
		mLastProgress = 0;
		StartCoroutine(DownloadWebData());
	
		return true;
	}
	
	IEnumerator DownloadWebData() {
		
		bool bDidTimeout = false;
		bool wasSuccessfull = true;
		
		if (Application.internetReachability != NetworkReachability.NotReachable) {
			
			//see if post or get
			if (mPostData != null || mHeaders != null) {
				// Having post data or headers selects the form overload of WWW, so a request with
				// headers but no post data still goes through a form.
				WWWForm webForm = new WWWForm();
				if (mPostData != null) {
					
					int nCount;
					MArray keys;
					MArray values;
					nCount = mPostData.count();
					keys = mPostData.allKeys();
					values = mPostData.allValues();
					int nItter = 0;
					while(nItter < nCount) {
						// Keys and values must be strings; the casts throw otherwise.
						webForm.AddField((string)keys.objectAtIndex(nItter), (string)values.objectAtIndex(nItter), Encoding.UTF8);
						nItter++;
					}
				}
				if (mHeaders != null) {
					int nCount;
					MArray keys;
					MArray values;
					nCount = mHeaders.count();
					
					keys = mHeaders.allKeys();
					values = mHeaders.allValues();
					Hashtable table = webForm.headers;
					int nItter = 0;
					while(nItter < nCount) {
						// An existing key is removed first, so a supplied header replaces any
						// entry of the same name already in the form's table.
						if (table.ContainsKey((string)keys.objectAtIndex(nItter))) table.Remove((string)keys.objectAtIndex(nItter));
						table[(string)keys.objectAtIndex(nItter)] = (string)values.objectAtIndex(nItter);
						nItter++;
					}
				}
					
				mWebConnection = new UnityEngine.WWW(mUrl, webForm);
			}else {
				mWebConnection = new UnityEngine.WWW(mUrl);
			}
				
			ConsoleLog(mUrl);
			mDownloadStartTime = Time.realtimeSinceStartup;
		
			float fLastProgress = 0f;
			
		
			while (true) {
				// Polls every 0.1 seconds and stops as soon as the request finishes or reports an
				// error.
				yield return new WaitForSeconds (0.1f);
				if (mWebConnection.isDone || mWebConnection.error != null) break;
				
				float fProgress = mWebConnection.progress;
				// Unchanged progress counts as a stall. For example, with TIMEOUT_TIME 15 and
				// progress stuck at 0.4 since realtime 10, the loop breaks at the first poll after
				// 25. Any change restarts the clock through mDownloadStartTime.
				if (mWebConnection.progress == fLastProgress) {
				
					if ((Time.realtimeSinceStartup - mDownloadStartTime) > TIMEOUT_TIME) {
						bDidTimeout = true;
						break;
					}
					
				} else {
					fLastProgress = fProgress;
					mLastProgress = fProgress;
					mDownloadStartTime = Time.realtimeSinceStartup;
				}	
			}
		
		} else {
			ConsoleLog("DownloadHandler: Connection Not Reachable");
			// An unreachable network is routed through the timeout branch, which reaches the
			// failure path without touching the null connection.
			bDidTimeout = true; //force error
		}
		
		mDownloadStartTime = 0;
		if (bDidTimeout) {
			ConsoleLog("DownloadHandler: Connection Did Timeout");
			try {
				// Disposal errors are swallowed so the completion delegate still runs.
				if (mWebConnection != null) mWebConnection.Dispose();
				mWebConnection = null;
			} catch {
				
			}
			
			wasSuccessfull = false;
		} else if (mWebConnection.error != null) {
			ConsoleLog("DownloadHandler: Error: " + mWebConnection.error);
			wasSuccessfull = false;
		} else if (mSaveFile == null) {
			
			//convert data to mdictionary
			try {
				ConsoleLog(mWebConnection.text);
				// With no save file the body is parsed as JSON. It succeeds unless the root has an
				// "error" key or a "status" whose string is not "success": {"status":"ok"} fails,
				// {"data":1} succeeds, and a parse exception fails.
				MJson json = new MJson(mWebConnection.text, false);
				if (json == null) throw new System.Exception("Invalid Json Stream");
				mData = json.GetDictionary();
				MObject errorObject = (MObject)mData.objectWithKey("error");
				if (errorObject == null) {
					MObject statusObj = (MObject)mData.objectWithKey("status");
					if (statusObj == null) wasSuccessfull = true;
					else if (statusObj.valueAsString() == "success") wasSuccessfull = true;
					else wasSuccessfull = false;
				} else {
					wasSuccessfull = false;
				}
			} catch {
				wasSuccessfull = false;
			}
			
			
		} else { // File

			try {
				if (mWebConnection.bytes != null) {
					// Creates the target folder when needed and deletes any older file before
					// writing the new bytes.
					string dirlPath = Path.GetDirectoryName(mSaveFile);
					if (!Directory.Exists(dirlPath))
						Directory.CreateDirectory(dirlPath);
					if(File.Exists(mSaveFile)) File.Delete(mSaveFile);
					
					ConsoleLog("WriteFile:" + mSaveFile);
					File.WriteAllBytes(mSaveFile, mWebConnection.bytes);
					
					
				} else {
					throw new System.Exception("No Data Downloaded");
				}
			} catch (Exception e) {
				ConsoleLog(e.Message);
				wasSuccessfull = false;
			}
			
			// Compressed downloads are extracted into the save file's own folder, then the archive
			// is deleted; the extraction result becomes the success flag.
			if (wasSuccessfull && mIsCompressed) {
				Stream stream = null;
				try {
					if (File.Exists(mSaveFile)) {
						stream = (Stream)File.OpenRead(mSaveFile);
						wasSuccessfull = UncompressFileStream(stream, Path.GetDirectoryName(mSaveFile));
						File.Delete(mSaveFile);
						
					} else {
						wasSuccessfull = false;
					}
		     	} catch (Exception e) {
					ConsoleLog(e.Message);
					wasSuccessfull = false;
				}
			}
		}
		
		// The connection is cleared before the callback, which lets the delegate call
		// RestartDownload on this handler to retry.
		mWebConnection = null;
		
		// Passing the handler lets the callback read DownloadData or DownloadFilePath.
		if (mDownloadDelegate != null) mDownloadDelegate(mName, wasSuccessfull, this);
	}

	/// <summary>
	/// Clears per-download state for reuse from the pool; CreateDownload overwrites the remaining
	/// fields such as post data, headers, name, compression and timeout.
	/// </summary>
	public void Reset() {
		mDownloadStartTime = 0;
		mSaveFile = null;
		mUrl = null;
		mData = null;
		mIsComplete = false;
		mRetries = 0;
		mDownloadDelegate = null;
		mWebConnection = null;
	}
	
	
	public bool IsComplete() {
		return mIsComplete;
	}
	
	public string DownloadFilePath() {
		return mSaveFile;
	}
	
	public MDictionary DownloadData() {
		return mData;
	}
	
	public int Retries() {
		return mRetries;
	}

	bool UncompressFileStream(Stream stream, string writePath) {
	    
		if (stream == null) return false;
	    try {
			using (ICSharpCode.SharpZipLib.Zip.ZipInputStream s = new ICSharpCode.SharpZipLib.Zip.ZipInputStream(stream)) {
	
	        	ICSharpCode.SharpZipLib.Zip.ZipEntry theEntry;
				while ((theEntry = s.GetNextEntry()) != null)
				{
	
					ConsoleLog(theEntry.Name);
			
					string directoryName = Path.GetDirectoryName(theEntry.Name);
					directoryName = writePath + "/" + directoryName;
					string fileName      = Path.GetFileName(theEntry.Name);
					
					// Entries whose folder or full path resolve outside writePath, such as
					// "../x.txt", are logged and skipped.
					if (!IsInsideFolder(directoryName, writePath) || 
						!IsInsideFolder(writePath + "/" + theEntry.Name, writePath)) {
						ConsoleLog("DownloadHandler: Skipping entry outside extract folder: " + theEntry.Name);
						continue;
					}
				
					// create directory
					if ( directoryName.Length > 0 ) 
					{
				    	if(!Directory.Exists(directoryName)) Directory.CreateDirectory(directoryName);
						
					}
					
					// An entry with an empty file name is a folder entry, so only its directory is
					// created.
					if (fileName != String.Empty) {
						string  filePath = writePath + "/" + theEntry.Name;
						ConsoleLog(filePath);
						
						if (File.Exists(filePath)) File.Delete(filePath);
						using(FileStream fs = File.Create(filePath)) {
							// Copies the current entry in 1024-byte chunks until Read returns 0 at
							// the end of that entry.
							int size = 1024;
						    byte[] data = new byte[size];
						    while (true) {
						        size = s.Read(data, 0, data.Length);
						        if (size > 0) {
						        	fs.Write(data, 0, size);
						        } else {
									fs.Close();
									break;
						        }
					    	}
						}
					}
				}
			}
			
			
		} 	catch (Exception e) {
			// Any extraction error makes the whole download fail; files already extracted stay on
			// disk.
			ConsoleLog("DownloadHandler: Failed to extract file: " + e.Message);
			return false;
		}
	
	    return true;
	}
	
	private bool IsInsideFolder(string path, string baseFolder) {
		string fullPath = Path.GetFullPath(path);
		// The trailing separator stops "/save/data2/f" from matching base "/save/data". A
		// top-level entry's directory, writePath plus "/", resolves to this root itself and still
		// passes.
		string root = Path.GetFullPath(baseFolder + "/");
		return fullPath.StartsWith(root, StringComparison.Ordinal);
	}
	
}


public class DownloadManager 
{
	public bool mDownloadsArePending = false;
	public bool mDownloadsWhereSuccessful;
	
	public delegate void DownloadCompleteDelegate(string name, bool wasSuccess, DownloadHandler handler);
	
	MArray mDownloadChannel;
	MArray mDownloadHandlers;
	public bool mComponentInstantiate = false;
	public GameObject mGameObject;
	public DownloadHandler mLastHandler;
	
	public DownloadManager()
	{
		
		// DownloadHandler derives from MonoBehaviour, so this is true and handlers become
		// components on a single "DownloadHolder" object, which is what lets them run coroutines.
		mComponentInstantiate = typeof(DownloadHandler).IsSubclassOf(typeof(MonoBehaviour));
		if (mComponentInstantiate) {
			mGameObject = new GameObject ("DownloadHolder");
		}
		
		mDownloadHandlers = new MArray(2);
		mDownloadChannel = new MArray(2);
		// Creates one sub-array for each channel value below Total, that is Default and Versions.
		for(int i = 0; i < ((int)DownloadChanel.Total); i++) {
			mDownloadChannel.addObject(new MArray(2));
		}
	}
	
	public bool DownloadsWhereSuccessfull() {
		return mDownloadsWhereSuccessful;
	}
	
	public bool AddDownload(string name, string url, MDictionary post, DownloadManager.DownloadCompleteDelegate del, float timeout)
	{
		return AddDownload(name, url, del, null, post, DownloadManager.DownloadChanel.Default, false, timeout);
	}
	
	public bool AddDownload(string name, string url, MDictionary post, DownloadManager.DownloadCompleteDelegate del)
	{
		return AddDownload(name, url, del, null, post, DownloadManager.DownloadChanel.Default, false, 0);
	}
	
	public bool AddDownload(string name, string url, DownloadManager.DownloadCompleteDelegate del)
	{
		return AddDownload(name, url, del, null, null, DownloadManager.DownloadChanel.Default, false, 0);
	}
	
	public bool AddDownload(string name, string url, DownloadManager.DownloadCompleteDelegate del, string saveFile, bool compressed)
	{
		return AddDownload(name, url, del, saveFile, null, DownloadManager.DownloadChanel.Default, compressed, 0);
	}
	
	public bool AddDownload(string name, string url, DownloadManager.DownloadCompleteDelegate del, string saveFile)
	{
		return AddDownload(name, url, del, saveFile, null, DownloadManager.DownloadChanel.Default, false, 0);
	}
	
	public bool AddDownload(string name, string url, DownloadManager.DownloadCompleteDelegate del, string saveFile, 
							MDictionary postData, 
							DownloadManager.DownloadChanel channel, 
							bool compressed, 
							float timeout)
	{
		return AddDownload(name, url, del, saveFile, postData, null, channel, compressed, timeout);
	} 
	
	public bool AddDownload(string name, string url, DownloadManager.DownloadCompleteDelegate del, string saveFile, 
								MDictionary postData, 
								MDictionary headers, 
								DownloadManager.DownloadChanel channel, 
								bool compressed, 
								float timeout)
	{
		if (url == null || name == null) return false;
		DownloadHandler handler = GetDownloadHandler();
		// A timeout of 0, which the shorter overloads pass, selects the 15-second default.
		if (timeout == 0) {
			if (!handler.CreateDownload(name, url, saveFile, postData, headers, del, compressed)) {
				// A handler whose setup failed is reset and pooled for the next AddDownload.
				ReturnDownloadHandler(handler);
				return false;
			}
		} else {
			if (!handler.CreateDownload(name, url, saveFile, postData, headers, del, compressed, timeout)) {
				ReturnDownloadHandler(handler);
				return false;
			}
		}
		
		// Only a handler that started successfully becomes the one GetLastDownloadHandler returns.
		mLastHandler = handler;
		
		return true;
	}
	
	
	public DownloadHandler GetLastDownloadHandler(DownloadChanel chanel) {
		return mLastHandler;
	}
	
	/// <summary>
	/// Reuses the oldest pooled handler first; otherwise it adds a new one.
	/// </summary>
	DownloadHandler GetDownloadHandler() {
		int count = mDownloadHandlers.count();
		DownloadHandler handler = null;
		if (count == 0) {
			if (mComponentInstantiate) {
				handler = (DownloadHandler)mGameObject.AddComponent<DownloadHandler>();
			} else {
				handler = new DownloadHandler();
			}
		} else {
			handler = (DownloadHandler)mDownloadHandlers.objectAtIndex(0);
			mDownloadHandlers.removeObjectAtIndex(0);
		}
		return handler;
	}
	
	void ReturnDownloadHandler(DownloadHandler handler) {
		if (handler == null) return;
		handler.Reset();
		mDownloadHandlers.addObject(handler);
	}
	
	
	public enum DownloadChanel {
		Default,
		Versions,
		Total
	}
}

public class MessageFeed 
{
	public enum Button_Type {
		WEB,
		APP,
		LOCAL
	}
	
	public class tMessage
	{
		public string MessageText, MessageTitle, MessageDate; 
		public string ButtonAddress, ButtonText, ButtonImage;
		public MessageFeed.Button_Type ButtonType;
	}
	
	float mLastFeedTime;
	MArray mMessageArray = new MArray();
	private float mFeedInterval = 1f;
	
	public void ResetFeeds() {
		mMessageArray.clear();
	}
	
	public bool ShouldUpdateFeeds() {
		// True before the first SetFeeds (mLastFeedTime 0) or once more than mFeedInterval (1
		// second) has passed; for example, last feed at 20.0 and now 21.2 gives true.
		if (Time.realtimeSinceStartup - mLastFeedTime > mFeedInterval || mLastFeedTime == 0) return true;
		return false;
	}
	
	public int MessageCount() {
		return mMessageArray.count();
	}
	
	public MessageFeed.tMessage Message(int idx) {
		// An out-of-range index returns null instead of throwing.
		if (idx < 0 || idx >= mMessageArray.count()) return null;
		return (MessageFeed.tMessage)mMessageArray.objectAtIndex(idx);
	}
	
	public void SetFeeds(MArray feedData) {
		//reset current datum
		ResetFeeds();
		
		// Null input leaves the list empty and mLastFeedTime unchanged.
		if (feedData == null) return;
		
		mMessageArray.clear();
		int nCount = feedData.count();
		for (int i = 0; i < nCount; i++) {
			
			// Each element must be an MDictionary; a missing field becomes a null string.
			MDictionary feed = (MDictionary)feedData.objectAtIndex(i);
			
			MessageFeed.tMessage message = new MessageFeed.tMessage();
			
			// Set strings
			message.MessageDate= _GetFeedString("date", feed);
			message.MessageTitle = _GetFeedString("message_title", feed);
			message.MessageText = _GetFeedString("message_text", feed);
			message.ButtonAddress = _GetFeedString("button_addr", feed);
			message.ButtonText = _GetFeedString("button_text", feed);
			message.ButtonImage = _GetFeedString("button_img", feed);
			
			// Set Type
			string type = _GetFeedString("button_type", feed);
			// Matching ignores case: "WEB" gives WEB, "App" gives APP and any other value gives
			// LOCAL. A missing button_type leaves the enum default, WEB.
			if (type != null) {
				type = type.ToLower();
				if (type == "web") {
					message.ButtonType = MessageFeed.Button_Type.WEB;
				} else if (type == "app") 
				{
					message.ButtonType = MessageFeed.Button_Type.APP;
				} else 
				{
					message.ButtonType = MessageFeed.Button_Type.LOCAL;
				}
			}
			
			mMessageArray.addObject(message);
		}
		
		mLastFeedTime = Time.realtimeSinceStartup;
	}	
	
	private string _GetFeedString(string name, MDictionary feed)
	{
		MObject tString = (MObject)feed.objectWithKey(name);
		if (tString == null) 
		{
			return null;
		} 
		else 
		{
			return tString.valueAsString();
		}
	}
}
