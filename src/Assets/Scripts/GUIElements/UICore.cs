/*
 * Base class for UI objects, giving each a height in pixels, 126 by default.
 */
using UnityEngine;

public abstract class ContainedObject : MonoBehaviour {
  public float heightPx = 126f;
}
