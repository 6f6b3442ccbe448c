/*
 * Shows a sequence of splash textures over a letterboxed background, cross-fading between them,
 * then opens the loading screen and loads the "Game" scene. Awake converts each SplashScreenData
 * rect from 960x640 design units to screen pixels. OnGUI runs for every GUI event and drives a
 * small state machine over mCurrentScreenIndex, mFadeState and mLastStartTime. TransitionSplash
 * advances the index and starts a fade. Once the index passes the last screen, TransitionScenes
 * hands textures to SharedTextures and LoadingScreen, then starts the async load after
 * LoadingScreen reports it is in its loading sequence.
 */
using UnityEngine;

using System;
using System.Collections;

/// <summary>
/// One splash entry. screenRect uses the same -1/0 size and -1 centering rules as BootLoader and is
/// overwritten in Awake with absolute pixels. tapPast moves to the next screen on a tap, tapEnd
/// jumps past all screens, and displayTime is in seconds.
/// </summary>
[System.Serializable]
public class SplashScreenData
{
  public Texture texture;
  
  public Rect  screenRect = new Rect(0,0,Screen.width,Screen.height);
  public bool  tapPast = true;
  public bool  tapEnd = false;
  public float displayTime = 4.0f;
}

public class BootLoaderSplash : MonoBehaviour
{ 
  private const string bootSceneName = "Game";
  
  private const byte FADE_NONE = 0;
  private const byte FADE = 1;
  
  /// <summary>
  /// FADE while cross-fading from mPrevScreenIndex to mCurrentScreenIndex, FADE_NONE while one
  /// screen is simply held.
  /// </summary>
  private byte mFadeState;
  
  public SplashScreenData[] splashScreenArray;
  private int  mCurrentScreenIndex;
  public  float fadeTime = 0.5f;
  /// <summary>
  /// Zero means the timer has not started; OnGUI sets it on its first pass.
  /// </summary>
  private float mLastStartTime = 0;
  
  private bool isLoadingNewScene = false;
  
  //--------
  
  public Texture loadingScreenBackground;
  public Texture loadingBarTexture;
  public Texture loadingBarForgroundTexture;
  public Texture loadingScreenTitle;
  public Texture loadingScreenLeft;
  public Texture loadingScreenRight;
  public Font    loadingScreenFont;
  public Material lightSideAvatarMaerial;
  public Material darkSideAvatarMaterial;
  
  private Rect mDisplayRect;
  private Rect mScreenRect;
  /// <summary>
  /// Once true, OnGUI only draws the fading-out last screen and keeps calling TransitionScenes.
  /// </summary>
  private bool mTransitioningScene = false; 
  /// <summary>
  /// 1x1 black texture stretched over the whole screen behind the letterboxed background.
  /// </summary>
  private Texture2D mBGColorTexture;
  /// <summary>
  /// Stays -1 until the first transition, so no outgoing screen is drawn before then.
  /// </summary>
  private int mPrevScreenIndex = -1;
  
  public void Awake()
  {
    float x = 0f;
    float y = 0f;
    float defaultWidth = 960f;
    float defaultHeight = 640f;
    
    // Get current scale factor
    float horzScale = Screen.width / defaultWidth;
    float vertScale = Screen.height / defaultHeight;
    
    this.mScreenRect = new Rect(0,0,Screen.width,Screen.height);
    
    if (this.loadingScreenBackground == null) {
      // Falls back to the background that BootLoader.Start stores in SharedTextures.
      this.loadingScreenBackground = SharedTextures.MenuBackgroundTexture;
    }

    if (this.loadingScreenBackground != null)
    {
      // Get the desired display size
      x = this.loadingScreenBackground.width;
      y = this.loadingScreenBackground.height;
      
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
      
      this.mDisplayRect = new Rect((Screen.width * 0.5f) - (x * 0.5f), (Screen.height - y) * 0.5f, x, y);
      this.mDisplayRect.x = Mathf.Floor(this.mDisplayRect.x);
      this.mDisplayRect.y = Mathf.Floor(this.mDisplayRect.y);
    }
    
    if (this.mBGColorTexture == null) {
      this.mBGColorTexture = new Texture2D(1, 1, TextureFormat.ARGB32, false);
      this.mBGColorTexture.SetPixel(0, 0, Color.black);
      this.mBGColorTexture.Apply();
    }

    if (this.splashScreenArray == null) {
      return;
    }
    
    float displayToScaledScale = this.mDisplayRect.height / defaultHeight;

    for (int i = this.splashScreenArray.Length, ii = 0; ii < i; ++ii) {
      SplashScreenData curData = this.splashScreenArray[ii];

      if (curData.texture == null) {
        // Entries without a texture take the shared game logo; any still without one keep their
        // design-unit rect.
        curData.texture = SharedTextures.GameLogoTexture;
      }

      if (curData.texture == null) {
        continue;
      }

      float width = curData.screenRect.width;
      float height = curData.screenRect.height;
      float relX = curData.screenRect.x;
      float relY = curData.screenRect.y;

      if (width == -1) {
        width = curData.texture.width;
      }
      else if (width == 0) {
        width = curData.texture.width * displayToScaledScale;
      }
      else {
        width = width * displayToScaledScale;
      }

      if (height == -1) {
        height = curData.texture.height;
      }
      else if (height == 0) {
        height = curData.texture.height * displayToScaledScale;
      }
      else {
        height = height * displayToScaledScale;
      }

      if (relX == -1) {
        relX = (this.mDisplayRect.width * 0.5f) - (width * 0.5f);
      }
      else {
        relX = relX * displayToScaledScale;
      }

      if (relY == -1) {
        relY = (this.mDisplayRect.height * 0.5f) - (height * 0.5f);
      }
      else {
        relY = relY * displayToScaledScale;
      }

      relX = Mathf.Floor(relX);
      relY = Mathf.Floor(relY);

      // Stored back into the entry, so from here on the rect is in absolute pixels.
      curData.screenRect = new Rect(this.mDisplayRect.x + relX, this.mDisplayRect.y + relY, width, height);
    }
  }
  
  private void Start()
  {
    // Lets OnGUI read Length without a null check.
    if (this.splashScreenArray == null)
      this.splashScreenArray = new SplashScreenData[0];
  }
  
  private void TransitionSplash()
  {
    this.mPrevScreenIndex = this.mCurrentScreenIndex;
    this.mCurrentScreenIndex++;
    // The fade also starts when stepping one past the end, so the last screen fades out while the
    // fade branch calls TransitionScenes.
    if (this.mCurrentScreenIndex <= this.splashScreenArray.Length)
    {
      this.mFadeState = FADE;
    }
    this.mLastStartTime = Time.timeSinceLevelLoad;
  }
  
  private void OnGUI()
  {
    // With no splashes the index is forced past the end (1 >= 0) so TransitionScenes can proceed.
    if (this.splashScreenArray.Length == 0)
    {
      mCurrentScreenIndex = 1;
      if (this.loadingScreenBackground != null)
      {
        GUI.DrawTexture(this.mDisplayRect,this.loadingScreenBackground,ScaleMode.ScaleToFit,true);
      }
      
      this.TransitionScenes();
    }
    else if (mTransitioningScene)
    {
      // Alpha is 1 minus LoadingScreen.CurrentFadeLevel, so the boot visuals fade out as that
      // level rises.
      GUI.color = new Color(1, 1, 1, 1.0f - LoadingScreen.CurrentFadeLevel());
      
      if (this.loadingScreenBackground != null)
      {
        GUI.DrawTexture(this.mDisplayRect, this.loadingScreenBackground, ScaleMode.ScaleToFit, true);
      }
      
      if (this.splashScreenArray.Length != 0) 
      {
        GUI.DrawTexture(this.splashScreenArray[this.splashScreenArray.Length - 1].screenRect, this.splashScreenArray[this.splashScreenArray.Length - 1].texture);
      }
      this.TransitionScenes();
    }
    else
    {
      if (this.mLastStartTime == 0)
      {
        this.mLastStartTime = Time.timeSinceLevelLoad;
      }
      
      if (this.mFadeState == FADE)
      {
        // Normalized fade progress: with fadeTime 0.5, 0.25 s elapsed gives 0.5, drawing the old
        // screen and the new one both at alpha 0.5.
        float timeElapsed = Time.timeSinceLevelLoad - this.mLastStartTime;
        if (timeElapsed != 0)
        {
          timeElapsed = timeElapsed / this.fadeTime;
        }
        // The fade ends once progress passes 1, but this frame still draws with that value.
        if (timeElapsed > 1.0f)
        {
          this.mFadeState = FADE_NONE;
        }
        
        if (this.mBGColorTexture != null)
        {
          GUI.DrawTexture(this.mScreenRect,this.mBGColorTexture);
        }
        
        if (this.loadingScreenBackground != null)
        {
          GUI.DrawTexture(this.mDisplayRect,this.loadingScreenBackground);
        }
        
        if (this.mPrevScreenIndex != -1)
        {
          GUI.color = new Color(1,1,1,1.0f - timeElapsed);
          if (this.mPrevScreenIndex < this.splashScreenArray.Length)
          {
            if (this.splashScreenArray[this.mPrevScreenIndex].texture != null)
            {
              GUI.DrawTexture(this.splashScreenArray[this.mPrevScreenIndex].screenRect, this.splashScreenArray[this.mPrevScreenIndex].texture);
            }
          }
        }
        
        // Past the last screen there is nothing to fade in, so the scene transition begins while
        // the old screen fades out.
        if (this.mCurrentScreenIndex < this.splashScreenArray.Length)
        {
          GUI.color = new Color(1,1,1,timeElapsed);
          if (this.splashScreenArray[this.mCurrentScreenIndex].texture != null)
          {
            GUI.DrawTexture(this.splashScreenArray[this.mCurrentScreenIndex].screenRect, this.splashScreenArray[this.mCurrentScreenIndex].texture);
          }
        }
        else
        {
          this.TransitionScenes();
        }
      }
      else
      {
        if (this.mCurrentScreenIndex < this.splashScreenArray.Length)
        {
          // A held screen advances after its displayTime seconds since mLastStartTime.
          if ( this.splashScreenArray[this.mCurrentScreenIndex].displayTime <= (Time.timeSinceLevelLoad - this.mLastStartTime))
          {
            this.TransitionSplash();
          }
          
          if (this.mBGColorTexture != null)
          {
            GUI.DrawTexture(this.mScreenRect,this.mBGColorTexture);
          }
        }
        else
        {
          this.TransitionScenes();
        }
        
        if (this.loadingScreenBackground != null)
        {
          GUI.DrawTexture(this.mDisplayRect,this.loadingScreenBackground);
        }
        
        if (this.mCurrentScreenIndex < this.splashScreenArray.Length)
        {
          if (this.splashScreenArray[this.mCurrentScreenIndex].texture != null
              && this.splashScreenArray[this.mCurrentScreenIndex].texture != null)
          {
            GUI.DrawTexture(this.splashScreenArray[this.mCurrentScreenIndex].screenRect,this.splashScreenArray[this.mCurrentScreenIndex].texture);
          }
        }
        else if (this.splashScreenArray.Length != 0)
        {
          if (this.splashScreenArray[this.splashScreenArray.Length - 1].texture != null)
          {
            GUI.DrawTexture(this.splashScreenArray[this.splashScreenArray.Length - 1].screenRect, this.splashScreenArray[this.splashScreenArray.Length - 1].texture);
          }
        }
        
      }
      
      // A clear color makes the full-display button invisible; it only catches taps.
      GUI.color = Color.clear;
      // Taps are handled in both the fade and hold states but ignored once past the last screen.
      if (GUI.Button(this.mDisplayRect, string.Empty) && this.mCurrentScreenIndex < this.splashScreenArray.Length)
      {
        if (this.splashScreenArray[this.mCurrentScreenIndex].tapPast)
        {
          this.TransitionSplash();
        }
        else if (this.splashScreenArray[this.mCurrentScreenIndex].tapEnd)
        {
          this.mCurrentScreenIndex = this.splashScreenArray.Length;
          this.TransitionScenes();
        }
      }
    }
  }
  
  /// <summary>
  /// Called each GUI pass once past the last splash. The first call publishes textures and opens
  /// the loading screen with a fade. Later calls wait for LoadingScreen.IsInLoadingSequence and
  /// then start the scene load only once.
  /// </summary>
  private void TransitionScenes()
  {
    if ( this.mCurrentScreenIndex >= this.splashScreenArray.Length)
    {
      if (!this.mTransitioningScene)
      {
        SharedTextures.DarkSideAvatarTexture = this.loadingScreenLeft;
        SharedTextures.LightSideAvatarTexture = this.loadingScreenRight;
        SharedTextures.MenuBackgroundTexture = this.loadingScreenBackground;
        SharedTextures.LightSideAvatarMaterial = this.lightSideAvatarMaerial;
        SharedTextures.DarkSideAvatarMaterial = this.darkSideAvatarMaterial;
        
        SharedTextures.MenuLoadingTitleTexture = this.loadingScreenTitle;
        
        LoadingScreen.SetLoadingTextures( this.loadingScreenBackground,this.loadingBarTexture,this.loadingBarForgroundTexture, this.loadingScreenLeft,this.loadingScreenRight, this.loadingScreenTitle);
        LoadingScreen.SetFont(this.loadingScreenFont);
        LoadingScreen.OpenLoadingScreenWithFade();
        this.mTransitioningScene = true;
      }
      else
      {
        if (this.isLoadingNewScene)
          return;
        
        if (LoadingScreen.IsInLoadingSequence())
        {
          this.isLoadingNewScene = true;
          StartCoroutine(this._loadSceneAsync());
        }
      }
    }
  }
  
  
  /// <summary>
  /// Loads the "Game" scene asynchronously; the coroutine ends when the load completes.
  /// </summary>
  private IEnumerator _loadSceneAsync()
  {
    AsyncOperation async = Application.LoadLevelAsync(bootSceneName);
    yield return async;
  }
}
