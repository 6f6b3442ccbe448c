/*
 * Places a UI object once, on Awake, at a fraction of the GUI camera's view at a fixed depth. The
 * camera and its corner world points are cached in statics by the first instance and reused by all
 * later ones.
 */
using UnityEngine;

public class ResolutionAlignment : MonoBehaviour {
  public static float defaultWidth = 3.0f;
	public static float defaultHeight = 2.0f;
	public static float defaultDepth = 5.0f; 
	     
  public static float defaultAspectRation { get { return defaultWidth / defaultHeight; } }
  
  public static Camera uiCamera = null;
  public static Vector3 lowerLeftCorner = Vector3.zero;
	public static Vector3 upperRightCorner = Vector3.zero;

	public bool alignWidth;
	public bool alignHeight;
	public float widthPercentage = 0.15f;
	public float heightPercentage = 0.15f;

	void Awake()
	{
		Align();
	}

	void Align()
	{
	  Vector3 p = transform.position;
	  
	  // Corners are computed only when the camera is first fetched, so later resolution changes
	  // keep the old corners.
	  if (!uiCamera)
	  {
	    uiCamera = Common.GUICamera();
      
      lowerLeftCorner = uiCamera.ScreenToWorldPoint(new Vector3(0f, 0f, defaultDepth));
      upperRightCorner = uiCamera.ScreenToWorldPoint(
              new Vector3(uiCamera.pixelWidth, uiCamera.pixelHeight, defaultDepth));
	  }
	  
	  if (alignWidth)
	  {
	    // With corners at x -4 and 4, 0.15 gives x = -2.8.
	    p.x = Mathf.Lerp(lowerLeftCorner.x, upperRightCorner.x, widthPercentage);
	  }
	  
	  if (alignHeight)
	  {
	    // Measured from the top edge, so 0.15 puts y 15% of the way down.
	    p.y = Mathf.Lerp(upperRightCorner.y, lowerLeftCorner.y, heightPercentage);
	  }
	  
	  transform.position = p;
	}
}
