using MTools;

// The build's switches (system/settings.json): flags by name (Common.cs lists them) and the bundle load lists.
public class ApplicationSettings
{
	private static ApplicationSettings sInstance = null;
	
	private MDictionary mSettings;
	
	private ApplicationSettings ()
	{
		mSettings = MJson.LoadVersionedJSONFile("settings", "system");
		if (mSettings == null) {
			UnityEngine.Debug.Log("ApplicationSettings: no settings file, every setting is off");
			mSettings = new MDictionary();
		}
	}
	
	public static ApplicationSettings Instance
	{
		get {
			if (sInstance == null) {
				sInstance = new ApplicationSettings();
			}
			return sInstance;
		}
	}
	
	public bool BoolWithKey (string key)
	{
		MObject obj = mSettings.objectWithKey(key) as MObject;
		return obj != null && obj.valueAsInt() != 0;
	}
	
	// bundle names in the order to load them
	public MArray LoadOrder ()
	{
		return StringsWithKey("LoadOrder");
	}
	
	// bundles not loaded at start (they load on demand)
	public MArray ExcludeBundles ()
	{
		return StringsWithKey("ExcludeBundles");
	}
	
	// a new array of the names, for the caller to change
	private MArray StringsWithKey (string key)
	{
		MArray names = new MArray();
		MArray list = mSettings.objectWithKey(key) as MArray;
		if (list != null) {
			for (int i = 0; i < list.count(); i++) {
				MObject obj = list.objectAtIndex(i) as MObject;
				if (obj != null) {
					names.addObject(obj.valueAsString());
				}
			}
		}
		return names;
	}
}
