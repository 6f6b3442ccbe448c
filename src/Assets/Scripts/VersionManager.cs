/*
 * Keeps a local table of versioned data files and brings it up to date from a server.
 * CheckAndUpdateVersions queues a download of the remote versions list, and its callback compares
 * each remote entry's version number with the local table and queues the newer or unknown ones.
 * Files then download one at a time from the head of that queue. Each completion moves its entry
 * back into the local table, fires any callback registered under its register name, and starts the
 * next. When the queue runs out the table is saved to disk and the repository version is stored in
 * PlayerPrefs; a download that gives up only sets the ready flag.
 */
using System;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;
using MTools;
using UnityEngine;

public class VersionManager {
	/// <summary>
	/// Number of bytes summed into each hash section, so a file longer than this produces several
	/// base64 sections in its hash.
	/// </summary>
	private const int nMaxHashItteration = 0xfffffa;
	public string mVersionID = "001";
	private bool mVersionsAreUpdated;
	/// <summary>
	/// Installed files keyed by fileID. Entries queued for download are removed from here and added
	/// back only when their download completes.
	/// </summary>
	private MDictionary mVersions;
	/// <summary>
	/// Pending downloads; index 0 is always the file currently downloading.
	/// </summary>
	public MArray mVersionToUpdate;

	public int mSupportedAndroidType;
	public long mLastPropertyUpdate;
	public bool mPropertiesAreUpdating;
	/// <summary>
	/// Set once per run by StartNextActive and reset by CheckAndUpdateVersions, together with
	/// mOverallDownloadSize, the sum of the queued files' sizes that DownloadProgress divides by.
	/// </summary>
	public int mNumberDownloads;
	public int mOverallDownloadSize;
	private DownloadHandler mDownloadHandler;
	
	public string VersionBaseAPI = string.Empty;
	
	private MDictionary mRegisteredCallbacks;
	/// <summary>
	/// Set when the versions list could not be fetched on a first install and a required file is
	/// missing locally.
	/// </summary>
	private bool mVersionsFilesFirstFail;
	
	
	public string mCurrentFile = string.Empty;
	
	public delegate void	VersionFilesUpdatedDelegte();
	
	private DownloadManager mManager;

	/// <summary>
	/// One entry of a versions list. The byte flags count as true when nonzero, and fileSize comes
	/// from the part of hash before the first underscore.
	/// </summary>
	private class VersionData{
			
		public int							fileSize;

		public byte							isBundled;
		public byte							compressed;
		public byte							required;
		
		public string						fileID=string.Empty;
		public string						fileLocal=string.Empty;
		public int							versionID=-1;
		public string						paramDat=string.Empty;
		public string						registerName=string.Empty;
		public string						hash=string.Empty;
	};
	
	/// <summary>
	/// Loads the saved table first; if that fails, an empty dictionary keeps later lookups and
	/// clears off null.
	/// </summary>
	public VersionManager(DownloadManager manager,string baseAddr)
	{
		if (baseAddr!=null)
			VersionBaseAPI = baseAddr;
		mManager = manager;
		mVersionToUpdate = new MArray();
		mRegisteredCallbacks = new MDictionary();
		LoadVersionsFile();
		if (mVersions == null)
		    mVersions = new MDictionary();
	}
	
	public string CurrentDownloadFile()
	{
		return mCurrentFile;
	}
	
	public void SetVersionID(string s)
	{
		mVersionID = s;
	}
	
 	/// <summary>
 	/// Returns an empty string for null data or data shorter than length. Each uint sum wraps on
 	/// overflow in the default unchecked context and encodes to 8 base64 characters. Example:
 	/// length 10 gives one section, so the result is "10_" plus 8 characters. Length 0 skips the
 	/// loop and yields "0_".
 	/// </summary>
 	public static string VersionHashData(byte[] data,int length)
	{
		///Seperate each file into section of known size(nMaxHashItteration).  
		//For each section calculate UINT sum of bytes,then base64encode result.
		//Each file hash is representated as: fileSize + "_" + Chunks appended together

		string currentHash = string.Empty;
	
		if (data==null)
			return currentHash;
		if (data.Length < length)
			return currentHash;

		int fileSize = length;
		
	
		int pos=0;
		while (fileSize>0)
		{
			uint currentSum = 0;
			int maxSum = nMaxHashItteration;
			if (maxSum > fileSize)
				maxSum = fileSize;
			for (int i=0;i<maxSum;i++)
			{
				currentSum+=data[pos];
				pos++;
			}
			fileSize-=maxSum;
			byte[] byteArray = BitConverter.GetBytes(currentSum);
			string bits = Convert.ToBase64String(byteArray);
			currentHash += bits;
		}	
	
		return length.ToString()+"_"+currentHash;
	
	}

	
 	/// <summary>
 	/// Same format as the array overload, but reads the file one byte at a time. Returns an empty
 	/// string if the file is missing or cannot be opened.
 	/// </summary>
 	public static string VersionHashData(string filePath)
	{
		///Seperate each file into section of known size(nMaxHashItteration).  
		//For each section calculate UINT sum of bytes,then base64encode result.
		//Each file hash is representated as: fileSize + "_" + Chunks appended together

		string currentHash = string.Empty;
		if (File.Exists(filePath)==false)
			return currentHash;
		MBinaryReader reader = new MBinaryReader(filePath);
		if (reader==null)
			return currentHash;
		if (reader.IsOpen()==false)
			return currentHash;

	
		int fileSize = (int)reader.FileLengthLong();
	
		int pos=0;
		while (fileSize>0)
		{
			uint currentSum = 0;
			int maxSum = nMaxHashItteration;
			if (maxSum > fileSize)
				maxSum = fileSize;
			for (int i=0;i<maxSum;i++)
			{
				currentSum+=reader.ReadByte();
				pos++;
			}
			fileSize-=maxSum;
			byte[] byteArray = BitConverter.GetBytes(currentSum);
			string bits = Convert.ToBase64String(byteArray);
			currentHash += bits;
		}	
	
		// The length prefix is read from the file again, because fileSize has been counted down to
		// zero by the loop.
		currentHash = ((int)(reader.FileLengthLong())).ToString() + "_" + currentHash;
	
		reader.Close();
		reader = null;
		return currentHash;
	
	}
	
	//Called in manager delegate when we need to check if all files downloaded for first time.  If false, we have a problem for first download
	public bool 	VersionFilesFirstError()
	{
		return mVersionsFilesFirstFail;
	}
	
	/// <summary>
	/// Returns 0 until a download run has started. Example: overall 300, 100 bytes queued behind
	/// the active file, and the active file is 100 bytes at 0.5 done. Then progress = 50 and the
	/// result is (300 - (100 + 50)) / 300 = 0.5.
	/// </summary>
	public float	DownloadProgress()
	{
		if (mNumberDownloads==0 || mVersionToUpdate==null ||  mDownloadHandler==null)
			return 0.0f;
		if (mVersionToUpdate.count()==0 ||  mOverallDownloadSize== 0)
			return 0.0f;
		
		VersionData activeData = (VersionData)mVersionToUpdate.objectAtIndex(0);
		
		float progress = (float)mDownloadHandler.DownloadProgress();
		
		float fullProgress = 0;
		int extraBytes = 0;
		for (int i=1;i<mVersionToUpdate.count();i++)
		{
			VersionData
				data = (VersionData)mVersionToUpdate.objectAtIndex(i);
			extraBytes+=data.fileSize;
		}
		if (activeData.fileSize == 0)
			progress = 0.0f;
		else
		{
			progress = (float)activeData.fileSize * (float)progress;
			fullProgress = ((float)(mOverallDownloadSize) - ((float)extraBytes+((float)activeData.fileSize-progress)))/((float)(mOverallDownloadSize));
		}
		if (fullProgress < 0.0f)
			fullProgress = 0.0f;
		return fullProgress;
	}
	

	
	/// <summary>
	/// Names are lowercased here, and VersionDownloadCompete lowercases before looking them up, so
	/// matching ignores case.
	/// </summary>
	public void		RegisterVersionCallback(string registerName,VersionFilesUpdatedDelegte del)
	{
		if (del == null || string.IsNullOrEmpty(registerName))
			return;
		mRegisteredCallbacks.addValue(del,registerName.ToLower());
	}
	
	public void		LoadVersionsFile()
	{
		// The saved file uses the same short-key format as the server list. On failure mVersions
		// is left untouched.
		MDictionary data = MJson.LoadVersionedJSONFile(@"versions",@"Data/Versions");
		if (data==null)
		{
			Debug.Log("VersionManager; Failed to load version data");
			return;
		}
		
		MDictionary current = LoadWebVersionsData(data);
		if (current!=null)
			mVersions = current;
	}
	
	public static bool 	HasInstalledPrimaryFiles()
	{
		return ((PlayerPrefs.GetInt("InstalledPrimaryFiles",0)) == 1);
	}
	
	public static void	SetHadInstalledPrimaryFiles(bool b)
	{
		PlayerPrefs.SetInt("InstalledPrimaryFiles",b?1:0);
	}
	
	/// <summary>
	/// Emptying the local table makes the next versions-list comparison queue every remote file.
	/// </summary>
	public void 	ClearVersionFileData()
	{
		mVersions.clear();	
		mVersionToUpdate.clear();
		mVersionsAreUpdated = false;
		mVersionsFilesFirstFail = false;
	}
	
	public void 	SetHaveAllRequiredUpdates()
	{
		mVersionsAreUpdated = true;
	}
	
	/// <summary>
	/// Only required entries that are not bundled must resolve to a path. The local name is tried
	/// first and fileID is the fallback. An empty table returns true.
	/// </summary>
	public bool CheckHaveAllRequiredVersions()
	{
		MArray vals = mVersions.allValues();
		int count = (int)vals.count();
		for (int i=0;i<count;i++)
		{
			VersionData d = (VersionData)vals.objectAtIndex(i);
			if (d.required != 0)
			{
				if (d.isBundled != 0)
					continue;
				string p = d.fileLocal;
				if (string.IsNullOrEmpty(p))
					p = d.fileID;
				p = ResourceUtils.CropOffsetPath(p);
				if (ResourceUtils.GetFilePath(p,null,true)==null)
				{
					Debug.Log("Missing Path:"+p);
					return false;
				}
			}
		}
		return true;
	}
	
	/// <summary>
	/// Maps the list's short keys onto VersionData, and a missing key keeps the field's default. If
	/// the hash prefix does not parse, TryParse sets fileSize to 0. Example: hash "1024_abcd" gives
	/// fileSize 1024.
	/// </summary>
	private MDictionary	LoadWebVersionsData(MDictionary versionData)
	{	
		if (versionData==null)
			return null;
		MArray verDataArray = (MArray)versionData.objectWithKey(@"versions");
		if (verDataArray==null)
			return null;
		
		int count = (int)verDataArray.count();
		
		MDictionary newVersionData = new MDictionary(count);
		for (int i=0;i<count;i++)
		{
			MDictionary vDat = (MDictionary)verDataArray.objectAtIndex(i);
			
			VersionData ver = new VersionData();
			
			MObject obj = (MObject)vDat.objectWithKey(@"I");
			if (obj!=null)
				ver.fileID = obj.valueAsString();
			
			obj = (MObject)vDat.objectWithKey(@"F");
			if (obj!=null)
				ver.fileLocal = obj.valueAsString();			
			
			obj = (MObject)vDat.objectWithKey(@"V");
			if (obj!=null)
				ver.versionID = obj.valueAsInt();
			
			obj = (MObject)vDat.objectWithKey(@"D");
			if (obj!=null)
				ver.paramDat = obj.valueAsString();		
			
			obj = (MObject)vDat.objectWithKey(@"C");
			if (obj!=null)
				ver.compressed = (byte)obj.valueAsInt();
			
			obj = (MObject)vDat.objectWithKey(@"R");
			if (obj!=null)
				ver.registerName = obj.valueAsString();	
			
			obj = (MObject)vDat.objectWithKey(@"RQ");
			if (obj!=null)
				ver.required = (byte)obj.valueAsInt();
						
			obj = (MObject)vDat.objectWithKey(@"IB");
			if (obj!=null)
				ver.isBundled = (byte)obj.valueAsInt();
				
			obj = (MObject)vDat.objectWithKey(@"H");
			if (obj!=null)
				ver.hash = obj.valueAsString();
			
			if (ver.hash!=null)
			{
				char[] delimiterChars = {'_'};
				string [] sectionPaths = ver.hash.Split(delimiterChars);
				if (sectionPaths !=null && sectionPaths.Length > 0)
				{
					int.TryParse(sectionPaths[0],out ver.fileSize);
				}
			}
	
			newVersionData.addValue(ver,ver.fileID);
		}
		
		return newVersionData;
	}

	/// <summary>
	/// Returns false if the versions are already marked updated or the list download could not be
	/// queued. True means VersionSettingsDownloadCompete will be called later. The repository check
	/// clears the local table when the stored VS_Repo differs, which includes the first run when
	/// nothing is stored.
	/// </summary>
	public bool CheckAndUpdateVersions()
	{
		Caching.CleanCache();
		if (mVersionsAreUpdated==true)
			return false;
	
		if (mVersionID!= PlayerPrefs.GetString("VS_Repo","blank"))
		{
			//If we have a version mis-match, clear old versions
			ClearVersionFileData();
		}
		
		mOverallDownloadSize = 0;
		mNumberDownloads = 0;
		mDownloadHandler = null;
	
		
		string extentionPath = null;
		// The iPhone player fetches from the iPhone folder; every other platform uses the Android
		// folder.
		if (Application.platform== RuntimePlatform.IPhonePlayer)
			extentionPath = VersionBaseAPI+@"Data/iPhone/"+mVersionID+"/versions.ver";
		else
			extentionPath = VersionBaseAPI+@"Data/Android/"+mVersionID+"/versions.ver";
	
		if (mManager.AddDownload("VersionSettings",extentionPath,VersionSettingsDownloadCompete,null,null, DownloadManager.DownloadChanel.Versions,false,10)==false)
		{
			return false;
		}

		return true;
	}
	
	
	public bool CheckVersionsReady()
	{
		return mVersionsAreUpdated;
	}
	
	/// <summary>
	/// Writes the table in the short-key format LoadWebVersionsData reads. The old file is deleted
	/// only after the new content has been fully written to the .bak path, and then the .bak file
	/// is moved into its place.
	/// </summary>
	public void SaveVersionFiles()
	{
		string destinationPath = ResourceUtils.GetVersionedWritePath(@"versions.bytes", @"Data/Versions");
		if (destinationPath ==null)
			return;
		string 	workingPath = destinationPath + @".bak";
		
		
		try
		{
			string currdir = Path.GetDirectoryName(destinationPath);
			if (Directory.Exists(currdir)==false)
			{
				Directory.CreateDirectory(currdir);
			}
			
			if (File.Exists(workingPath))
			{
				File.Delete(workingPath);
			}
		}
		catch
		{
			return;	
		}
	
		string 
			baseString = @"{ ""versions"" : [";
	
		int count = mVersions.count();
		MArray params_ = mVersions.allValues();
		for (int i=0;i<count;i++)
		{
			VersionData vData = (VersionData)params_.objectAtIndex(i);
			if (vData.fileID!=null)
				baseString+=@"{""I"" : """+vData.fileID+@""",";
			else
				baseString+=@"{""I"" : """",";
			
			if (vData.fileLocal!=null)
				baseString+=@"""F"" : """+vData.fileLocal+@""",";
			else
				baseString+=@"""F"" : """",";
		
			if (vData.paramDat!=null)
				baseString+=@"""D"" : """+vData.paramDat+@""",";
			else
				baseString+= @"""D"" : """",";
			
			if (vData.registerName!=null)
				baseString+=@"""R"" : """+vData.registerName+@""",";
			else
				baseString+= @"""R"" : """",";
			
			string Format="";
			Format = string.Format(@"""C"" : {0},",vData.compressed);
			baseString+=Format;
			
			Format = string.Format(@"""H"" : ""{0}"",",vData.hash);
			baseString+=Format;
			
		Format = string.Format(@"""IB"" : {0},",vData.isBundled);
		baseString+=Format;	
			
		Format = string.Format(@"""RQ"" : {0},",vData.required);
		baseString+=Format;	
			
			// The doubled brace produces a literal closing brace that ends this entry's object.
			Format = string.Format(@"""V"" : {0}}}",vData.versionID);
			baseString+=Format;
			
			if (i+1 < count)
				baseString+=@",";
	
		}
	
		baseString+=@"]}";
	
		MBinaryWriter fileWrite = new MBinaryWriter(workingPath);
		fileWrite.WriteRawString(baseString);
		fileWrite.Close();
		fileWrite = null;
		try
		{
			if (File.Exists(destinationPath))
			{
				File.Delete(destinationPath);
			}
			File.Move(workingPath,destinationPath);
		}
		catch
		{}
	}

	/// <summary>
	/// Returns false when the queue is empty, which callers take as the end of the run. On the
	/// first call of a run it totals the queued sizes for DownloadProgress. Example URL tail:
	/// fileID "a" with versionID 3 gives ".../a.3".
	/// </summary>
	private bool StartNextActive()
	{
		
		if (mVersionToUpdate.count()==0)
		{
			return false;
		}
		VersionData activeData = (VersionData)mVersionToUpdate.objectAtIndex(0);
		mCurrentFile = activeData.fileID;
		
		if (mNumberDownloads == 0)
		{
			mNumberDownloads = (int)mVersionToUpdate.count();
			for (int i=0;i<mNumberDownloads;i++)
			{
				VersionData
					data = (VersionData)mVersionToUpdate.objectAtIndex(i);
				mOverallDownloadSize += data.fileSize;
			}
		}
		
		
		
		string extentionPath = null;
		if (Application.platform== RuntimePlatform.IPhonePlayer)
			extentionPath = VersionBaseAPI+@"Data/iPhone/"+mVersionID+@"/"+activeData.fileID+"."+activeData.versionID;
		else
			extentionPath = VersionBaseAPI+@"Data/Android/"+mVersionID+@"/"+activeData.fileID+"."+activeData.versionID;
				
		string destPath = ResourceUtils.GetVersionedWritePath(activeData.fileLocal,null);
		bool successful = mManager.AddDownload(@"Version_"+activeData.fileID,extentionPath,VersionDownloadCompete,destPath,!(activeData.compressed==0));
		// Kept so DownloadProgress can read the active file's progress.
		mDownloadHandler = mManager.GetLastDownloadHandler(DownloadManager.DownloadChanel.Versions);
		return successful;
	}

	/// <summary>
	/// On success, an entry is queued only if it is unknown locally or its remote versionID is
	/// higher. Example: local 2 and remote 3 queues it; local 3 and remote 3 skips it. If nothing
	/// is queued, StartNextActive returns false and the run is marked updated. On failure, only a
	/// first install with missing required files is flagged.
	/// </summary>
	private void VersionSettingsDownloadCompete(string name,bool wasSuccess,DownloadHandler handler)
	{
		Debug.Log(@"VersionSettingsDownloadCompete: "+wasSuccess);
		if (wasSuccess == true)
		{
			wasSuccess = false;
			MDictionary data = handler.DownloadData();
			if (data!=null)
			{
				data = LoadWebVersionsData(data);
				if (data != null)
				{	
					mVersionToUpdate.clear();	
					MArray vals = data.allValues();
					
					int count = (int)data.count();
					Debug.Log("TestVersCount: "+count);
					for (int i=0;i<count;i++)
					{
						bool valid = true;
						VersionData webData = (VersionData)vals.objectAtIndex(i);
						VersionData localData = (VersionData)mVersions.objectWithKey(webData.fileID);
						if (localData!=null)
						{
							Debug.Log(""+localData.versionID+" >= "+webData.versionID);
							if (localData.versionID >= webData.versionID)
								valid = false;
						}	
						if (valid)
						{
							mVersionToUpdate.addObject(webData);
							// Removed so that a half-finished file is not recorded as installed if
							// the table is saved. VersionDownloadCompete adds it back after a
							// successful download.
							mVersions.removeObjectWithKey(webData.fileID);
						}
					}
				}
			}
			
			if (data==null || data.count()==0)
			{
				mVersionsAreUpdated = true;
			}
			else
			{
				if (StartNextActive() == false)
				{
					mVersionsAreUpdated = true;
				}
			}
		}
		else
		{
			if (HasInstalledPrimaryFiles()==false)
			{
				if (CheckHaveAllRequiredVersions()==false)
				{
					mVersionsFilesFirstFail = true;	
				}
			}
			
			mVersionsAreUpdated = true;
		}
		
		Debug.Log(@"VersionSettingsDownloadCompete2: "+mVersionsAreUpdated);
	}
	
	/// <summary>
	/// A failed download is restarted while it has fewer than 3 retries, returning early to wait
	/// for the restarted attempt. When retries run out or the restart fails, the run ends without
	/// saving or updating VS_Repo.
	/// </summary>
	private void VersionDownloadCompete(string name,bool wasSuccess,DownloadHandler handler)
	{
		bool
			moveFilesToNextDownload = true;
		if (wasSuccess == false)
		{
			if (handler.Retries()>=3)
			{
				moveFilesToNextDownload = false;
			}
			else
			{
				moveFilesToNextDownload = handler.RestartDownload();
				if (moveFilesToNextDownload == true)
				{
					return;
				}
			}	
		}
		
		if (moveFilesToNextDownload==false)
		{
			mVersionToUpdate.clear();
			mVersionsAreUpdated = true;
			return;
		}
		
		
		if (moveFilesToNextDownload == true)
		{
			
			VersionData
				versionData = (VersionData)mVersionToUpdate.objectAtIndex(0);
			
			if (versionData!=null)
			{
				// The completed entry goes back into the installed table before the next download
				// starts.
				mVersions.addValue(versionData,versionData.fileID);
				mVersionToUpdate.removeObjectAtIndex(0);
			}
			
			if (string.IsNullOrEmpty(versionData.registerName)==false)
			{
				VersionFilesUpdatedDelegte del = (VersionFilesUpdatedDelegte)mRegisteredCallbacks.objectWithKey(versionData.registerName.ToLower());
				if (del!=null)
				{
					del();
				}
			}
			
			moveFilesToNextDownload = StartNextActive();
		}
		
		// Reached only when the queue is exhausted, so only a complete run records the repository
		// version and saves the table.
		if (moveFilesToNextDownload == false)
		{
			mVersionToUpdate.clear();
			mVersionsAreUpdated = true;
			SetHadInstalledPrimaryFiles(true);
			PlayerPrefs.SetString("VS_Repo",mVersionID);
			
			SaveVersionFiles();
		}
	}
	
};
