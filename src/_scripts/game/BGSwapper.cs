using UnityEngine;
using System.Collections.Generic;

// Put on the background objects that are swapped out while the menu is up.
public class BGSwapper : MonoBehaviour
{
	private static List<BGSwapper> sSwappers = new List<BGSwapper>();
	
	void Awake()
	{
		sSwappers.Add(this);
	}
	
	void OnDestroy()
	{
		sSwappers.Remove(this);
	}
	
	public static void BGActive(bool active)
	{
		for(int i = 0; i < sSwappers.Count; i++)
		{
			sSwappers[i].gameObject.SetActiveRecursively(active);
		}
	}
}
