// One block of the save file: GameFile writes each registered interface under its FileID and version.
public interface IGameFile
{
	string FileID ();
	
	void OnFailToLoad ();
	
	void OnFailToSave ();
	
	bool VersionCheck (int v);
	
	short FileVersion ();
	
	void Read (GameFile.GameFileReader file);
	
	void Write (GameFile.GameFileWriter file);
}
