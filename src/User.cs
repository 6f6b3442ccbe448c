/*
 * Holds the player's name, unique ID, audio toggles and save-file wiring, shared through the
 * lazily created MainUser instance. The audio toggles are read from PlayerPrefs in the constructor
 * and written back on every change. Currency and key calls pass through to the Inventory singleton
 * and its economy. Saving and loading use one GameFile, built on first use, which also carries
 * chapter, inventory, economy and tutorial data. A save only happens after LoadUserData has
 * succeeded and CanSaveUserData has been called.
 */
using UnityEngine;

public class User : GameFileBase
{
	public delegate void UpdateUserStatus(bool didSucceed, string reason);
	
	string mUserName = string.Empty;
	string mUserUniqueID = string.Empty; 
	
	bool mUserDataLoaded = false;
	bool mCanSaveUserData = false;
	
	bool mSFXWasEnabled = true;
	bool mMusicWasEnabled = true;
	
	private GameFile mGameFile = null;
	private Inventory mInventory = null;
	
	public User()
	{
		// A missing key defaults to 1, so music and sound effects both start enabled on first
		// launch.
		mMusicWasEnabled = PlayerPrefs.GetInt("MusicEnbled",1) == 1;
		mSFXWasEnabled = PlayerPrefs.GetInt("SFXEnbled",1) == 1;
	}
	
	#region static
	private static User gMainUser = null;
	#endregion
	
	/// <summary>
	/// This is the second gate for SaveUserData: until it runs, saves are skipped even after a
	/// successful load.
	/// </summary>
	public void CanSaveUserData()
	{
		mCanSaveUserData = true;
	}
	
	public Inventory inventory()
	{
		if(mInventory == null)
		{
			mInventory = Inventory.Instance;
		}
		
		return mInventory;
	}
	
	public static User MainUser()
	{	
		if(gMainUser == null)
		{
			gMainUser = new User();
		}
		
		return gMainUser;	
	}
	
	public string UserName()
	{
		return mUserName;
	}
	
	public string UserNameUniqueID()
	{
		return mUserUniqueID;
	}
	
	public void SetUserName(string val)
	{
		mUserName = val;
	}
	
	public void SetUserUniqueID(string val)
	{
		mUserUniqueID = val;
	}
	
	public bool SFXEnabled()
	{
		return mSFXWasEnabled;
	}

	public bool MusicEnabled()
	{
		return mMusicWasEnabled;
	}
	
	public void SetMusicEnabled(bool val)
	{
		mMusicWasEnabled = val;
		SavePlayerPrefValue(mMusicWasEnabled ? 1 : 0, "MusicEnbled");
	}
	
	public void SetSFXEnabled(bool val)
	{
		mSFXWasEnabled = val;
		SavePlayerPrefValue(mSFXWasEnabled ? 1 : 0, "SFXEnbled");	
	}
	
	private void SavePlayerPrefValue(int val, string name)
	{
		PlayerPrefs.SetInt(name, val);
		PlayerPrefs.Save();		
	}
	
	private void SavePlayerPrefValue(string val, string name)
	{
		PlayerPrefs.SetString(name, val);
		PlayerPrefs.Save();
	}
	
	public int GetSoftCurrency()
	{
		return inventory().GetEconomy().SoftCurrency;	
	}
	
	public int GetHardCurrency()
	{
		return inventory().GetEconomy().HardCurrency;
	}
	
	public void AdjustSoftCurrency(int a)
	{
		inventory().GetEconomy().AdjustSoftCurrency(a);
	}
	
	public void AdjustHardCurrency(int a)
	{
		inventory().GetEconomy().AdjustHardCurrency(a);
	}
	
	public void GiveUserKeys(int k)
	{
		inventory().Keys += k;
	}
	
	public int GetTotalUserKeys()
	{
		// Counts keys earned through chapter progress plus keys held in the inventory; for
		// example, 3 earned and 2 held gives 5.
		return ChapterManager.Instance.KeysEarned() + inventory().Keys;	
	}
	
	private void CreateSaveFile()
	{
		// The file is built once and reused by both save and load, so the registrations below
		// happen a single time.
		if(mGameFile == null)
		{
			string folderRelativeToDoc = "Data/Saves";
			
			mGameFile = new GameFile(ResourceUtils.GetVersionedWritePath("UserSave.dat",folderRelativeToDoc));
			
			mGameFile.RegisterInterface(this);
			
			mGameFile.RegisterInterface(ChapterManager.Instance);
			
			mGameFile.RegisterInterface(inventory());
			
			mGameFile.RegisterInterface(inventory().GetEconomy());
			
			mGameFile.RegisterInterface(ZombieTossTutorial.Instance);
			
			mGameFile.SetForClearGame(ApplicationSettings.Instance.BoolWithKey("AlwaysClearGame"));
		}
	}
	
	public void SaveUserData()
	{
		if (ApplicationSettings.Instance.BoolWithKey("AlwaysClearGame")) {
			return;
		}
		
		if(!mUserDataLoaded || !mCanSaveUserData)
		{
			return;
		}
		
		try
		{
			// Exceptions from building or writing the file are swallowed, so a save attempt never
			// passes an error to the caller.
			CreateSaveFile();
		
			mGameFile.SaveFile();
		}
		catch
		{
		}
	}
	
	public void LoadUserData()
	{
		if(mUserDataLoaded)
		{
			return;
		}
		
		try
		{
			CreateSaveFile();
		
			mGameFile.LoadFile();
			
			// The flag is set only after LoadFile returns. On failure it stays false, so a later
			// call retries and SaveUserData keeps refusing.
			mUserDataLoaded = true;
		}
		catch (System.Exception e)
		{
			Debug.LogError("User.LoadUserData failed: " + e);
		}
	}
	
	#region GameFileBase
	public override string FileID() 
	{
		return "USER";
	}
	#endregion
}
