/*
 * Holds two inspector-set prefab references and has no behaviour itself.
 */
using UnityEngine;

public class ComboTextList : MonoBehaviour
{
	public GameObject				ComboTextPrefab;
	public GameObject 		    	OrbToGaugePrefabLight;
}
