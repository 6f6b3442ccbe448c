/*
 * Keeps one shared instance through which the game asks for a Facebook session, login,
 * reauthorization or dialog; here every such request only logs, and IsSessionValid always reports
 * false. Init must run first: it stores the app ID that login and reauthorization check. Setting
 * IsDisabled makes each call return at once.
 */
using UnityEngine;
using System.Collections.Generic;

// Facebook for the game.  The login answer comes back through FacebookManager's events;
// this base is the platform without Facebook, where no session ever opens.
public class SocialNetworkFacebook {

    public static bool IsDisabled = false;

    private static SocialNetworkFacebook sInstance = null;

    protected string mAppID = null;

    /// <summary>
    /// Built lazily on first access; this getter only ever creates the base class.
    /// </summary>
    public static SocialNetworkFacebook Instance {
        get {
            if (sInstance == null) {
                sInstance = new SocialNetworkFacebook();
            }
            return sInstance;
        }
    }

    public virtual void Init(string appID) {
        if (IsDisabled) return;
        mAppID = appID;
        Debug.Log("Facebook: not available for app " + appID);
    }

    public virtual bool IsSessionValid() {
        return false;
    }

    public virtual void LoginWithRequestedPermissions(string[] permissions) {
        // Before Init has stored a non-null ID, this returns without logging.
        if (IsDisabled || mAppID == null) return;
        Debug.Log("Facebook: login not available (" + string.Join(",", permissions) + ")");
    }

    public virtual void ReauthorizeWithPermissions(string[] permissions) {
        if (IsDisabled || mAppID == null) return;
        Debug.Log("Facebook: reauthorization not available (" + string.Join(",", permissions) + ")");
    }

    public virtual void ShowDialog(string dialog, Dictionary<string, string> parameters) {
        if (IsDisabled) return;
        Debug.Log("Facebook: dialog " + dialog + " not available");
    }
}
