/*
 * Saves and loads one binary file shared by registered IGameFile participants, each identified by
 * a FileID string. SaveFile writes a version, an offset slot, the participant count, then each
 * participant's id, version and own data, and finally a check short whose position is patched back
 * into the offset slot. The result goes to a temporary file that then replaces the real one, and
 * the previous file is kept under an .old suffix. LoadFile validates the version and check short,
 * then routes each stored block to the participant with the matching id, falling back to the .old
 * copy on failure. GameFileBase gives participants do-nothing defaults.
 */
using System;
using System.IO;
using MTools;

/// <summary>
/// FileID returns null by default, so a subclass must override it or RegisterInterface ignores the
/// participant.
/// </summary>
public abstract class GameFileBase : IGameFile
{
	protected GameFileBase ()
	{
	}
	
	// virtual
	public virtual string FileID ()
	{
		return null;
	}
	
	// virtual
	public virtual void OnFailToLoad ()
	{
	}
	
	// virtual
	public virtual void OnFailToSave ()
	{
	}
	
	// virtual 
	public virtual bool VersionCheck (int v)
	{
		// A stored block is accepted only when its version equals the current FileVersion exactly,
		// so a subclass that raises FileVersion must override this to keep reading older saves.
		return v == FileVersion ();
	}
	
	// virtual
	public virtual short FileVersion ()
	{
		return 0;
	}
	
	// virtual
	public virtual void Read (GameFile.GameFileReader file)
	{
	}
	
	// virtual
	public virtual void Write (GameFile.GameFileWriter file)
	{
	}
}

public class GameFile
{
    #region Constants
	
    /// <summary>
    /// Written first in every save and compared on load; a file holding any other value is rejected
    /// and the .old copy is tried instead.
    /// </summary>
    const int cVersion = 3;
    /// <summary>
    /// Written as a short after all participant data; load seeks to the offset recorded near the
    /// start and expects this value there.
    /// </summary>
    const short cCheckByte = 1187;
	
    #endregion Constants
	
	#region Fields
	
    // this holds the object referances to everything that ....
    // will read and write to and from the files
    private MArray mFileInterfaces;
	
    // name 
    private string mFileName;
    /// <summary>
    /// Set while SaveFile or LoadFile runs, so a call made during one of them returns false instead
    /// of starting over.
    /// </summary>
    private bool isActive = false;
	private bool isClearGame = false;
	
	#endregion Fields
	
    public GameFile (string file)
    {
        mFileInterfaces = new MArray(2);
        mFileName = file;
    }
	
    /// <summary>
    /// When set, LoadFile reads nothing and reports failure to every participant.
    /// </summary>
    public void SetForClearGame (bool clearGame)
    {
        isClearGame = clearGame;
    }
	
    public void SetFilePath(string filePath)
    {
        mFileName = filePath;
    }
	
    #region Register Interface
	
    public void RegisterInterface (IGameFile i)
    {
        // Participants are unique by FileID: a second one with the same id is ignored, as is one
        // with a null or empty id.
        if (i == null) {
            return;
        }
        string iFileID = i.FileID ();
        if (string.IsNullOrEmpty (iFileID)) {
            return;
        }
        int m = mFileInterfaces.count ();
        for (int j = 0; j < m; j++) {
            IGameFile jInterface = (IGameFile)mFileInterfaces.objectAtIndex (j);
            if (jInterface.FileID () == iFileID) {
                return; // this interface is already in the collection
            }
        }
        mFileInterfaces.addObject (i);
    }
	
    public void UnregisterInterface (IGameFile i)
    {
        if (i == null) {
            return;
        }
        string iFileID = i.FileID ();
        if (string.IsNullOrEmpty (iFileID)) {
            return;
        }
        int m = mFileInterfaces.count ();
        for (int j = 0; j < m; j++) {
            IGameFile jInterface = (IGameFile)mFileInterfaces.objectAtIndex (j);
            // Removes the first registered participant with the same FileID, which need not be the
            // same object that was passed in.
            if (jInterface.FileID () == iFileID) {
                mFileInterfaces.removeObjectAtIndex (j);
                return;
            }
        }
    }
	
    #endregion Register Interface
	
    private void OnFailedSaveCalls ()
    {
        // loop through all of the interfaces
        int m = mFileInterfaces.count ();
        for (int i = 0; i < m; i++) {
            IGameFile f = (IGameFile)mFileInterfaces.objectAtIndex (i);
            f.OnFailToSave ();
        }
    }
	
    #region SAVE
	
    public bool SaveFile ()
    {
        if (isActive) {
            return false;
        }
        isActive = true;
		
        #region SCARY shit - this could blow up the universe if done incorrectly
		
        // Every failure path runs the participants' save-failure handlers and clears isActive
        // before returning.
        if (mFileName == null) {
            OnFailedSaveCalls ();
            isActive = false;
            return false;
        }
		
        var file = new GameFileWriter ();
        // Writing goes to a .tmp file, so a save that fails midway leaves the existing file
        // untouched.
        if (!file.Open (mFileName + ".tmp", true, true)) {
            OnFailedSaveCalls ();
            isActive = false;
            return false;
        }
        if (!file.isOpen ()) {
            OnFailedSaveCalls ();
            isActive = false;
            return false;
        }
		
        bool ret = false;
        try {
            file.Write (cVersion);
			
            int byteCheckPos = 0;
            // Remembers where the offset slot sits; a zero is written for now and overwritten once
            // the check short's position is known.
            int byteCheckPosIndex = file.Pos ();
            file.Write (byteCheckPos);
			
            int numInterfaces = mFileInterfaces.count ();
            file.Write (numInterfaces);
			
            for (int g = 0; g < numInterfaces; g++) {
                IGameFile gInterface = (IGameFile)mFileInterfaces.objectAtIndex (g);
                // Each block carries its own id and version, so load can pair blocks with
                // participants whatever their registration order.
                file.WriteCharArrayAsString (gInterface.FileID ());
                file.Write (gInterface.FileVersion ());
                gInterface.Write (file);
            }
			
            // For example, if the blocks end at position 120, the check short goes at 120, the
            // writer seeks back to the slot, and 120 is written there.
            byteCheckPos = file.Pos ();
            file.Write (cCheckByte);
            file.Seek (byteCheckPosIndex);
			
            file.Write (byteCheckPos);
			
            file.Close ();
            // ret is set once the data is complete; if a later rename throws, the catch resets it
            // to false.
            ret = true;
			
            // after the file is saved, move it to the original (and back up!!!) - if this fails, then we are all toast!!!
			
            if (File.Exists ( mFileName )) {
                if (File.Exists (mFileName + ".old")) {
                    File.Delete (mFileName + ".old");
                }
                File.Move (mFileName, mFileName + ".old");
                if (File.Exists (mFileName)) {
                    File.Delete (mFileName);
                }
            }
            File.Move (mFileName + ".tmp", mFileName);
        } catch (Exception ex) {
            UnityEngine.Debug.Log ("GameFile: Error: " + ex.Message + "\nStack: " + ex.StackTrace);
            file.Close ();
            OnFailedSaveCalls ();
            ret = false;
        }
		
        isActive = false;
        file = null;
        return ret;
		
        #endregion SCARY shit - this could blow up the universe if done incorrectly
    }
	
    #endregion SAVE
	
    #region LOAD
	
    public bool LoadFile ()
    {
        if (isActive) {
            return false;
        }
        isActive = true;
		
        #region SCARY shit - this could blow up the universe if done incorrectly
		
        if (mFileName == null) {
            isActive = false;
            return false;
        }
		
        bool repeat = false;
        string suffix = string.Empty;
        const string extension = ".old";
        // Clear-game mode skips reading entirely: participants get their load-failure handlers and
        // the call returns false.
        if (isClearGame) {
            repeat = true;
            if (repeat) {
                OnFailedLoadCalls ();
            }
            isActive = false;
            return !repeat;
        }
        // There are at most two attempts, the real file and then the .old backup. Any open,
        // validation or read failure switches the suffix to .old for the second pass.
        for (int attempt = 0; attempt < 2; attempt++) {
            repeat = false;
            GameFileReader file = new GameFileReader();
            if (!file.Open (mFileName + suffix)) {
                repeat = true;
                suffix = extension;
                file = null;
            } else if (!file.IsOpen ()) {
                repeat = true;
                file = null;
                suffix = extension;
            } else {
                try {
                    int readVersion = file.ReadInt ();
                    if (readVersion != cVersion) {
                        throw new Exception ("Invalid File Version");
                    }
					
                    // byteCheckPosition is where the offset int starts. After the trailer is
                    // checked, reading resumes four bytes past it at the participant count, which
                    // assumes ReadInt consumed four bytes.
                    int byteCheckPosition = file.Pos ();
                    int byteCheckInt = file.ReadInt ();
                    file.Seek (byteCheckInt);
                    short byteCheckShort = file.ReadShort ();
                    if (byteCheckShort != cCheckByte) {
                        throw new Exception ("Invalid Byte Check");
                    }
                    file.Seek (byteCheckPosition + 4);
					
                    int numInterfaces = mFileInterfaces.count ();
                    int numIds = file.ReadInt ();
                    for (int q = 0; q < numIds; q++) {
                        string fileID = file.ReadString ();
                        short fileVersion = file.ReadShort ();
						
                        IGameFile gInterface = null;
                        // Linear search by FileID; a stored id with no registered participant is
                        // only logged.
                        for (int r = 0; r < numInterfaces; r++) {
                            IGameFile candidate = (IGameFile)mFileInterfaces.objectAtIndex (r);
                            if (fileID == candidate.FileID ()) {
                                gInterface = candidate;
                                break;
                            }
                        }
                        if (gInterface != null) {
                            // A version the participant rejects aborts the whole pass, so the
                            // backup is tried.
                            if (gInterface.VersionCheck (fileVersion)) {
                                gInterface.Read (file);
                            } else {
                                throw new Exception ("Invalid Id Version: " + fileID);
                            }
                        } else {
                            UnityEngine.Debug.Log ("Invalid File Data In File: " + fileID);
                        }
                    }
					
                    file.Close ();
                } catch (Exception ex2) {
                    // A participant may already have read part of its data before the failure.
                    // Load-failure handlers run here, and again after the loop if no attempt
                    // succeeds.
                    OnFailedLoadCalls ();
                    UnityEngine.Debug.Log ("GameFile: Error: " + ex2.Message + "\nStack: " + ex2.StackTrace);
                    file.Close ();
                    repeat = true;
                    suffix = extension;
                }
                file = null;
                // A successful pass stops here, so the backup is never read when the main file
                // loads.
                if (!repeat) {
                    break;
                }
            }
        }
        if (repeat) {
            OnFailedLoadCalls ();
        }
        isActive = false;
        // True only when one of the two attempts completed without error.
        return !repeat;
		
        #endregion SCARY shit - this could blow up the universe if done incorrectly
    }
	
    private void OnFailedLoadCalls ()
    {
        // loop through all interfaces and call their on fail function
        int m = mFileInterfaces.count ();
        for (int i = 0; i < m; i++) {
            IGameFile t = (IGameFile)mFileInterfaces.objectAtIndex (i);
            t.OnFailToLoad ();
        }
    }
	
    #endregion LOAD
    #region FILE_READER
	
    public class GameFileReader : MBinaryReader
    {
        public GameFileReader ()
        {
        }
		
        /// <summary>
        /// Masks for the low byte and the second byte of an int.
        /// </summary>
        const int SECURE_STRING_CHECK_MAX_BYTE = 255;
        const int SECURE_STRING_CHECK_MOD_BYTE = 65280;
		
        // decodes a string encoded with an int where
        // the first byte is the string count
        // the second byte is the modifier byte
        public string ReadSecureString ()
        {
            // The key's low byte gives the character count, 0–255, and its second byte gives the
            // mask applied to every following int. For example, a key of 0x0F05 reads 5 ints and
            // keeps bits 8–11 of each.
            int strinKey = ReadInt ();
            int strCount = SECURE_STRING_CHECK_MAX_BYTE & strinKey;
            int modByte = SECURE_STRING_CHECK_MOD_BYTE & strinKey;
            string str = string.Empty;
            for (int i = 0; i < strCount; i++) {
                int encCh = ReadInt ();
                char ch = (char)(modByte & encCh);
                str += ch;
            }
            return str;
        }
		
        const int INT_BYTE_1 = 1;
        const int INT_BYTE_2 = 2;
        const int INT_BYTE_3 = 4;
        const int INT_BYTE_4 = 8;
		
        public int ReadSecureInt ()
        {
            int decodedInt = 0;
            // Reads a key int and then a 12-char block; two indices taken from the key select the
            // chars whose bits are combined into the result.
            int encodedInt = ReadInt ();
            int modByte = SECURE_STRING_CHECK_MOD_BYTE & encodedInt >> 16;
            int checkByte = SECURE_STRING_CHECK_MAX_BYTE & encodedInt;
            char[] decodedChars = ReadCharArray (12);
            decodedInt |= 15 & decodedChars [modByte];
            decodedInt |= 15 & decodedChars [modByte + INT_BYTE_1] << 8;
            decodedInt |= 15 & decodedChars [checkByte] << 16;
            decodedInt |= 15 & decodedChars [checkByte + INT_BYTE_1] << 24;
            return decodedInt;
        }
    }
	
    public class GameFileWriter : MBinaryWriter
    {
        public GameFileWriter ()
        {
        }
		
        public void WriteSecureString (string s)
        {
        }
		
        public void WriteSecureInt (int v)
        {
        }
    }
    #endregion FILE_READER
}
