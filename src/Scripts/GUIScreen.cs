using UnityEngine;

public class GUIScreen : MonoBehaviour {
    public GUIManager.GUIObjects screen;
	
	/// <summary>
	/// Registers with the GUI manager before hiding itself, so the screen starts inactive but
	/// reachable.
	/// </summary>
	void Awake() {
        //Setup connection to gui manager
        Common.GUICameraObj().GetComponent<GUIManager>().SetGUIObject(screen, gameObject);

        gameObject.SetActiveRecursively(false);
	}


    /// <summary>
    /// Clears the registration so the manager keeps no reference to a destroyed object.
    /// </summary>
    void OnDestroy() {
        //Destroy connection to gui manager
        Common.GUICameraObj().GetComponent<GUIManager>().SetGUIObject(screen, null);
    }
}
