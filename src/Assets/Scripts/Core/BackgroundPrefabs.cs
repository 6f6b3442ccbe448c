/*
 * Holds one background's tile and layer prefabs plus the scroll speed settings that
 * BackgroundManager copies once it loads.
 */
using UnityEngine;

public class BackgroundPrefabs : MonoBehaviour {
  
  public GameObject[] TilePrefabs;
  public GameObject[] LayerPrefabs;
  
  public float startScrollSpeedScale = 1.0f;
  public float endScrollSpeedScale = 1.0f;
  public float scrollSpeedAccelerationScale = 0.1f;

}
