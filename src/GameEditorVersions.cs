// Saving / Loading of Game Editor files

using MTools;

public class GameEditorVersions 
{
    /// <summary>
    /// All constants share one increasing counter from 1 to 49 rather than one counter per area, so
    /// TARGET_UPDATE_VERSION_2 is 7, which comes after GAME_MODE_UPDATE_VERSION_2 at 6. A new
    /// format change takes the next free integer.
    /// </summary>
    public static int	TARGET_UPDATE_VERSION_1 = 1;
    public static int	GAME_MODE_UPDATE_VERSION_1	 = 2;
	public static int	WAVE_SEQUENCE_UPDATE_VERSION_1 = 3;
	public static int	SUB_WAVE_UPDATE_VERSION_1 = 4;
	public static int	SUB_WAVE_UPDATE_VERSION_2 = 5;
	public static int	GAME_MODE_UPDATE_VERSION_2 = 6;
	public static int	TARGET_UPDATE_VERSION_2 = 7;
	public static int	SUB_WAVE_UPDATE_VERSION_3 = 8;
	public static int	TARGET_UPDATE_VERSION_3 = 9;
	public static int	TARGET_UPDATE_VERSION_4 = 10;
	public static int	CUT_UPDATE_VERSION_1 = 11;
	public static int	CUT_UPDATE_VERSION_2 = 12;
	public static int	TARGET_UPDATE_VERSION_5 = 13;
	public static int	TARGET_UPDATE_VERSION_6 = 14;
	public static int	TARGET_UPDATE_VERSION_7 = 15;
	public static int	GAME_MODE_UPDATE_VERSION_3 = 16;
	public static int	CUT_UPDATE_VERSION_3 = 17;
	public static int	SMART_BOMB_BASE_UPDATE_VERSION_1 = 18;
	public static int	SMART_BOMB_BASE_UPDATE_VERSION_2 = 19;
	public static int	SMART_BOMB_PROJ_BASE_UPDATE_VERSION_1 = 20;
	public static int	SMART_BOMB_BOOMERANG_UPDATE_VERSION_1 = 21;
	public static int	SMART_BOMB_PROJ_BASE_UPDATE_VERSION_2 = 22;
	public static int	SMART_BOMB_BASE_UPDATE_VERSION_3 = 23;
	public static int	TARGET_UPDATE_VERSION_8 = 24;
	public static int	TARGET_UPDATE_VERSION_9 = 25;
	public static int	TARGET_UPDATE_VERSION_10 = 26;
	public static int	TARGET_UPDATE_VERSION_11 = 27;
	public static int	GAME_MODE_UPDATE_VERSION_4 = 28;
	public static int	TARGET_UPDATE_VERSION_12 = 29;
	public static int	CUT_UPDATE_VERSION_4 = 30;
	public static int	GAME_MODE_UPDATE_VERSION_5 = 31;
	public static int	TARGET_UPDATE_VERSION_13 = 32;
	public static int	GAME_MODE_UPDATE_VERSION_6 = 33;
	public static int	TARGET_UPDATE_VERSION_14 = 34;
	public static int	CUT_UPDATE_VERSION_5 = 35;
	public static int	SMART_BOMB_BASE_UPDATE_VERSION_4 = 36;
	public static int	TARGET_UPDATE_VERSION_15 = 37;
	public static int	CUT_UPDATE_VERSION_6 = 38;
	public static int	SMART_BOMB_BASE_UPDATE_VERSION_5 = 39;
	/// <summary>
	/// The name breaks the area-plus-count pattern, but the value still continues the shared
	/// sequence at 40.
	/// </summary>
	public static int	SMART_BOMB_PIVOT_BOMBS_VERSION_5 = 40;
	public static int	GAME_MODE_UPDATE_VERSION_7 = 41;
	public static int	SUB_WAVE_UPDATE_VERSION_4 = 42;
	public static int	TARGET_UPDATE_VERSION_16 = 43;
	public static int	TARGET_UPDATE_VERSION_17 = 44;
	public static int	SMARTBOMB_DEATH_COSTUME_VERSION_1 = 45;
	public static int	SMART_BOMB_BASE_UPDATE_VERSION_6 = 46;
	public static int	SMART_BOMB_BASE_UPDATE_VERSION_7 = 47;
	public static int	TARGET_UPDATE_VERSION_18 = 48;
	public static int	TARGET_UPDATE_VERSION_19 = 49;
	
	/// <summary>
	/// Always aliases the highest constant above. Adding a newer constant means pointing this at
	/// it, or WriteVersion keeps stamping the older number. These are static ints, not consts, so
	/// the value is read at run time.
	/// </summary>
	public static int	CURRENT_VERSION = TARGET_UPDATE_VERSION_19;

    /// <summary>
    /// Writes the single version integer that heads a saved editor file.
    /// </summary>
    public static void WriteVersion(MBinaryWriter writer)
    {
        // A null or closed writer gets nothing written and raises no error, so the caller gets a
        // file with no version header.
        if (writer != null && writer.isOpen())
        {
            writer.Write(CURRENT_VERSION);
        }
    }   
}
