/*
 * Boot scene behaviour that sets the frame rate, publishes its background and logo through
 * SharedTextures, and paints them with OnGUI while the next scene loads. Start computes both draw
 * rects once. Update starts a single async load of bootSceneName once a name is set. OnGUI draws
 * the background and then the logo on top.
 */
using UnityEngine;
using System.Collections;

public class BootLoader : MonoBehaviour {

  /// <summary>
  /// Ensures Update starts the load coroutine only once.
  /// </summary>
  private bool bootSceneLoading;
  public string bootSceneName = string.Empty;
  
  public int targetFrameRateNormal = 30;

  //--------

  public Texture bootBackground;
  public Texture bootLogoTexture;
  /// <summary>
  /// Layout in 960x640 design units: a width or height of -1 means native texture pixels, 0 means
  /// texture size scaled to the display, and an x or y of -1 centers on the display rect.
  /// </summary>
  public Rect relativeLogoRect;

  private Rect bootLogoRect;
  private Rect bootDisplayRect;
  private Rect screenRect;

  private void Start() {
    Application.targetFrameRate = targetFrameRateNormal;
    
    SharedTextures.MenuBackgroundTexture = bootBackground;
    SharedTextures.GameLogoTexture = bootLogoTexture;

    Screen.sleepTimeout = 0;
    Camera.mainCamera.clearFlags = CameraClearFlags.SolidColor;
    Camera.mainCamera.backgroundColor = Color.black;

    float x = 0f;
    float y = 0f;
    float defaultWidth = 960f;
    float defaultHeight = 640f;
    
    // Get current scale factor
    float horzScale = Screen.width / defaultWidth;
    float vertScale = Screen.height / defaultHeight;

    // Fits the background, treated as at least 960x640, to the screen by the smaller axis scale
    // and centers it. Example: a 1136x640 screen and a 1024x768 texture give scales 1.18 and 1.0,
    // so the texture stays 1024x768 at x 56, y -64, cropping top and bottom.
    if (this.bootBackground != null) {
      // Get the desired display size
      x = this.bootBackground.width;
      y = this.bootBackground.height;
      
      if (x < defaultWidth) {
        x = defaultWidth;
      }

      if (y < defaultHeight) {
        y = defaultHeight;
      }
      
      // Get the scale from the desired display size to the screen size
      float displayToScreenScale = 0f;
      if (vertScale < horzScale) {
        displayToScreenScale = vertScale;
      }
      else {
        displayToScreenScale = horzScale;
      }

      x *= displayToScreenScale;
      y *= displayToScreenScale;
      
      this.bootDisplayRect = new Rect((Screen.width * 0.5f) - (x * 0.5f), (Screen.height - y) * 0.5f, x, y);

      this.bootDisplayRect.x = Mathf.FloorToInt(this.bootDisplayRect.x);
      this.bootDisplayRect.y = Mathf.FloorToInt(this.bootDisplayRect.y);
    }

    if (this.bootLogoTexture == null) {
      return;
    }

    // Converts design units to screen pixels. Without a background the display rect is empty and
    // this is 0, but OnGUI then draws nothing.
    float displayToScaledScale = this.bootDisplayRect.height / defaultHeight;

    float width = this.relativeLogoRect.width;
    float height = this.relativeLogoRect.height;
    float relX = this.relativeLogoRect.x;
    float relY = this.relativeLogoRect.y;

    if (width == -1) {
      width = this.bootLogoTexture.width;
    }
    else if (width == 0) {
      width = this.bootLogoTexture.width * displayToScaledScale;
    }
    else {
      width = width * displayToScaledScale;
    }

    if (height == -1) {
      height = this.bootLogoTexture.height;
    }
    else if (height == 0) {
      height = this.bootLogoTexture.height * displayToScaledScale;
    }
    else {
      height = height * displayToScaledScale;
    }

    if (relX == -1) {
      relX = (this.bootDisplayRect.width * 0.5f) - (width * 0.5f);
    }
    else {
      relX = relX * displayToScaledScale;
    }

    if (relY == -1) {
      relY = (this.bootDisplayRect.height * 0.5f) - (height * 0.5f);
    }
    else {
      relY = relY * displayToScaledScale;
    }

    // Floored to whole pixels before being offset into the display rect.
    relX = Mathf.Floor(relX);
    relY = Mathf.Floor(relY);

    this.bootLogoRect = new Rect(this.bootDisplayRect.x + relX, this.bootDisplayRect.y + relY, width, height);
  }
  
  private void Update() {
    // A null or empty name keeps the boot screen up and loads nothing.
    if (this.bootSceneName == null || this.bootSceneName == string.Empty) {
      return;
    }

    if (!bootSceneLoading) {
      StartCoroutine(_loadSceneAsync());
      bootSceneLoading = true;
    }
  }
  
  private IEnumerator _loadSceneAsync() {
    AsyncOperation async = Application.LoadLevelAsync(this.bootSceneName);
    yield return async;
  }

  /// <summary>
  /// Runs for every GUI event; the logo is drawn only when a background is also set.
  /// </summary>
  public void OnGUI() {
    if (this.bootBackground == null) {
      return;
    }

    GUI.DrawTexture(this.bootDisplayRect, this.bootBackground);
    
    if (this.bootLogoTexture == null) {
      return;
    }

    GUI.DrawTexture(this.bootLogoRect, this.bootLogoTexture);
  }
}
