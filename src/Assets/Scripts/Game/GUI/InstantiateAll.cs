/*
 * Instantiates every non-null prefab in the list on Awake, then destroys its own GameObject.
 */
using UnityEngine;
using System.Collections.Generic;

public class InstantiateAll : MonoBehaviour
{
	public List<GameObject> prefabsToLoad = new List<GameObject>();

	void Awake()
	{
		foreach (GameObject go in prefabsToLoad)
		{
			if (go != null)
				Instantiate(go);
		}
		
		Destroy(gameObject);
	}
}
