/*
 * Parents each GUI container under the GUI camera when it wakes and registers it by type with the
 * camera's GUIManager. On destroy it registers null for that type.
 */
using UnityEngine;

public class GUIContainer : MonoBehaviour {
	
	public enum ContainerTypes {
		InGame,
		Menu,
	}
	
	public ContainerTypes containerType;
	
	void Awake() {
		transform.parent = Common.GUICameraObj().transform;
		
		Common.GUICameraObj().GetComponent<GUIManager>().RegisterContainer(containerType, gameObject);
	}
	
	void OnDestroy() {
		Common.GUICameraObj().GetComponent<GUIManager>().RegisterContainer(containerType, null);
	}
}
