/*
 * Holds two panel object references; its Awake is empty.
 */
using UnityEngine;

public class InstantiateCodePanel : MonoBehaviour 
{
	public GameObject EnterCodePanel = null;
    public GameObject EnterCodePanelAndroid = null;

	void Awake () 
    {
	
	}
}
