using UnityEngine;

/// <summary>
/// Add this script on the OBJECT THAT'S PERSISTENT OR WON'T CHANGE between scenes.
/// Like preferences.
/// </summary>
public class UIPreferences : MonoBehaviour
{
    public enum DebugMenuBug
    {
        AlwaysShow,
        NeverShow,
        ShowInOptions
    }

    public bool MenuIsEnabled = true;
    public bool DrawCollision;
    public bool ConsoleLog = true;
    public bool DisableTutorial = true;
    public DebugMenuBug ShowDebugMenuBug;
    /// <summary>
    /// These statics only hold the inspector values after this Awake has run; until then they keep
    /// their defaults.
    /// </summary>
    public static bool IsMenuEnabled = true;
    public static bool IsDrawCollision;
    public static bool IsConsoleLog = true;

    public static bool IsDisableTutorial = true;

    public static DebugMenuBug IsShowDebugMenuBug;

    public GameObject PropellerPrefab;
    public GameObject W3iPrefab;

    /// <summary>
    /// Sets the static bool for the preferences so it's easy to use throughout the game.
    /// Like...  UIPreferences.IsDrawCollision 
    /// 
    /// At the end of the function it destroys itself since it doesn't need to be around anymore.
    /// </summary>
    private void Awake()
    {
        IsMenuEnabled = MenuIsEnabled;
        IsConsoleLog = ConsoleLog;
        IsDisableTutorial = DisableTutorial;
        IsDrawCollision = DrawCollision;
        IsShowDebugMenuBug = ShowDebugMenuBug;

        // The UnlockAllLevels setting turns the tutorial off whatever the inspector says.
        if (ApplicationSettings.Instance.BoolWithKey("UnlockAllLevels"))
        {
            IsDisableTutorial = true;
        }

        if (ApplicationSettings.Instance.BoolWithKey("UsePropeller") && PropellerPrefab != null)
        {
            var go = (GameObject)Instantiate(PropellerPrefab);
            if (go != null)
            {
                // Instantiate appends "(Clone)" to the name; stripping it gives the instance the
                // prefab's plain name.
                go.name = go.name.Replace("(Clone)", string.Empty);
                go.name = go.name.Trim();
            }
        }

        if (ApplicationSettings.Instance.BoolWithKey("UseW3i") && W3iPrefab != null)
        {
            var go = (GameObject)Instantiate(W3iPrefab);
            if (go != null)
            {
                go.name = go.name.Replace("(Clone)", string.Empty);
                go.name = go.name.Trim();
            }
        }

        // Only this component is destroyed; the GameObject stays and the statics keep their
        // values.
        Destroy(this);
    }
}
