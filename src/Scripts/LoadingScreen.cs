/*
 * Shows a loading screen whose state is held mostly in statics, so callers drive it without a
 * reference: open fetches the shared loading object from GUIManager, fills textures and resets
 * state, SetPercentLoaded and SetStateText feed it while loading, and a close-with-animation call
 * moves it to the exit state. The component's Update runs a state machine from enter (alpha fade
 * in, then a 0.5 s slide of the side images) to load (pulsing alpha) to exit (fade out, then
 * CloseLoadingScreen). Layout rectangles are computed once per instance on its first Update,
 * scaled from a 960x640 base to the current screen.
 */
using UnityEngine;

public class LoadingScreen : MonoBehaviour
{
    public const float BASE_SIZE_X = 960.0f;
    public const float BASE_SIZE_Y = 640.0f;

    //  loading states
    private const byte STATE_EXIT = 0;
    /// <summary>
    /// Enter is the starting value of mLoadingState; Update moves it to load, and only the
    /// close-with-animation calls set exit.
    /// </summary>
    private const byte STATE_ENTER = 1;
    private const byte STATE_LOAD = 2;

    /// <summary>
    /// False during the enter fade-in; set once that fade completes, switching the enter state to
    /// the side-image slide.
    /// </summary>
    private bool IsLoadingAnimation;

    public Color mBGColor = Color.black;
    private Texture2D mBGColorTexture;

    public Color mBGLoadingBarColor = Color.green;
    public Rect mBGLoadingBarRect;
    public Rect mBGLoadingBlendRect;
    /// <summary>
    /// This default uses the screen size at construction; OnFirstRun replaces it only when a
    /// foreground texture is set.
    /// </summary>
    public Rect mBGLoadingForgroundRect = new Rect(0, 0, Screen.width, Screen.height);


    //  loading animation types
    private const byte ANIMATION_NONE = 0;
    private const byte ANIMATION_CROSS_FADE = 1;
    private const byte ANIMATION_FADE = 2;
    private const float FADE_TIME = 0.5f;
    private const float CROSS_FADE_TIME = 0.5f;
    private const float FEATURE_ANIMATION_TIME = 0.5f;

    private static byte mAnimationState;
    private static float mAnimationTimer;
    private static byte mLoadingState = STATE_ENTER;
    private static string mLoadingStateText = string.Empty;
    private static string mLoadingDescText = string.Empty;

    /// <summary>
    /// Real-time start of the slide; zero means not yet stamped, so Update stamps it on the next
    /// frame.
    /// </summary>
    public static float mAnimateFeatureTimer;

    public Texture mLoadingBackground;

    public Texture mBGLoadingBarTexture;
    public Texture mBGLoadingForgroundTexture;

    public Texture mLoadingLeft;
    public Texture mLoadingRight;
    public Texture mLoadingTitle;

    /// <summary>
    /// Static textures persist across opens; each open copies them into the component's instance
    /// fields.
    /// </summary>
    public static Texture mBG;
    public static Texture mBar;
    public static Texture mForeground;
    public static Texture mLeft;
    public static Texture mRight;
    public static Texture mTitle;

    private Rect mDisplayRect;

    public static Font mFont;

    public Rect mLoadingTitleRect;
	public Rect mLoadingLeftRect;
	public Rect mLoadingRightRect;
	
    private Rect mLoadingStateRect;
    private Rect mLoadingDescriptRect;
	
    private GUIStyle mTextStyle;

    /// <summary>
    /// Begin and end rectangles of the slide, filled by OnFirstRun; Update interpolates the live
    /// rects between them.
    /// </summary>
    private static Rect mLoadingTitleRectBegin;
    private static Rect mLoadingTitleRectEnd;
    private static Rect mLoadingLeftRectBegin;
    private static Rect mLoadingLeftRectEnd;
    private static Rect mLoadingRightRectBegin;
    private static Rect mLoadingRightRectEnd;
	
    private bool mFirstRun = true;
  
    /// <summary>
    /// Only rises through SetPercentLoaded; OpenLoadingScreen is the one place that resets it to
    /// zero.
    /// </summary>
    private static float mPercentLoaded;
	
	private bool mIsSideBar = false;
    /// <summary>
    /// Stops CloseLoadingScreen from starting a second fade while the first is still running;
    /// cleared when the screen is reactivated.
    /// </summary>
    private static bool fadingOut = false;
    static GameObject gGameObject;

    private static ClippedProgressBar progressBar;
    private static MeatGrinderAnimator grinder;
    /// <summary>
    /// Phase of the load-state pulse, advanced by half of Time.deltaTime per frame.
    /// </summary>
    private float mLastFadeTime = 1.0f;
    bool mCycleOut;
    /// <summary>
    /// Text rows are this wide, and their height is scaled by screen height against the 800
    /// maximum.
    /// </summary>
    private static float maxScreenWidth = 1280f;
    private static float maxScreenHeight = 800f;

        ///// STATIC FUNCTIONS /////

    public static void SetPercentLoaded(float per)
    {
        // Each call turns the handle by -270 times the frame delta, so spin speed depends on how
        // often callers report progress: once per frame at 60 fps gives -4.5 degrees.
        if (grinder)
        {
            grinder.RotateHandle(-270.0f * Time.deltaTime);
        }

        // Lower values are ignored: reporting 0.4 then 0.3 keeps 0.4.
        if (per > mPercentLoaded)
        {
            mPercentLoaded = per;
        }
    }

    public static void OpenLoadingScreen()
    {
        // Null arguments leave the previously stored textures in place.
        OpenLoadingScreen(null, null, null, null, null,null);
    }

    /// <summary>
    /// Only non-null arguments overwrite the stored textures, so a caller can change one texture
    /// and keep the rest.
    /// </summary>
    public static void SetLoadingTextures(Texture bg, Texture bar, Texture forground, Texture left, Texture right, Texture title)
    {
        if (bg != null)
        {
            mBG = bg;
        }
        if (bar != null)
        {
            mBar = bar;
        }
        if (forground != null)
        {
            mForeground = forground;
        }
        if (right != null)
        {
            mRight = right;
        }
        if (left != null)
        {
            mLeft = left;
        }
        if (title != null)
        {
            mTitle = title;
        }
    }

    public static void SetFont(Font font)
    {
        if (font != null)
        {
            mFont = font;
        }
    }

    public static void OpenLoadingScreen(Texture bg, Texture bar, Texture forground, Texture left, Texture right,Texture title)
    {

        // Runs only when the screen is not already up; calling open while it is shown changes
        // nothing, not even textures.
        if(gGameObject == null || !gGameObject.active)
		{
			
            mPercentLoaded = 0.0f;
            if (gGameObject == null)
            {
                // The loading object is fetched once and cached in the static for later opens.
                gGameObject = GUIManager.Instance.GetLoadingScreen();
                if (!gGameObject)
                    Debug.Log("Failed to get load screen.");
            }
            if (!gGameObject.active)
            {
                gGameObject.SetActiveRecursively(true);
                // Reset here so the next CloseLoadingScreen may start a fade again.
                fadingOut = false;
                
                // Child components are looked up once and kept across opens.
                if (!progressBar)
                    progressBar = gGameObject.GetComponentInChildren<ClippedProgressBar>();
                
                if (!grinder)
                    grinder = gGameObject.GetComponentInChildren<MeatGrinderAnimator>();
            }
            // Ensures the object carries this component, since Update on it drives the animation.
            LoadingScreen ls = gGameObject.GetComponent<LoadingScreen>();

            if (ls == null)
            {
                ls = gGameObject.AddComponent<LoadingScreen>();
            }

            SetLoadingTextures(bg, bar, forground, left, right,title);


            // Instance fields read by OnFirstRun, but layout is computed only on an instance's
            // first Update, so later texture changes do not rebuild the rectangles.
            ls.mLoadingBackground = mBG;
            ls.mBGLoadingBarTexture = mBar;
            ls.mBGLoadingForgroundTexture = mForeground;
            ls.mLoadingLeft = mLeft;
            ls.mLoadingRight = mRight;
            ls.mLoadingTitle = mTitle;

            mLoadingStateText = string.Empty;
            mLoadingDescText = string.Empty;

            // Restarts the state machine at enter with no animation; the fade variants set their
            // animation after this call, so that order matters.
            mLoadingState = STATE_ENTER;
            mAnimationState = ANIMATION_NONE;
        }

    }

    public static void OpenLoadingScreenWithFade()
    {
        OpenLoadingScreen();
        // Must follow OpenLoadingScreen, which resets the animation to none.
        mAnimationState = ANIMATION_FADE;
    }

    public static void OpenLoadingScreenWithCrossFade()
    {
        OpenLoadingScreen();
        mAnimationState = ANIMATION_CROSS_FADE;
    }

    public static void CloseLoadingScreenWithFadeAnimation()
    {
        // Zeroing the timer lets Update stamp the exit start time on its next frame.
        mAnimationTimer = 0;
        mLoadingState = STATE_EXIT;
        mAnimationState = ANIMATION_FADE;
    }

    public static void CloseLoadingScreenWithCrossFadeAnimation()
    {
        mAnimationTimer = 0;
        mLoadingState = STATE_EXIT;
        mAnimationState = ANIMATION_CROSS_FADE;
    }
    
	/// <summary>
	/// With GUIManager loaded, fades the object out over 0.2 s and activates chapter select on
	/// every call; otherwise the object is switched off at once.
	/// </summary>
	public static void CloseLoadingScreen()
    {

        if (gGameObject != null && gGameObject.active)
        {
            if (GUIManager.instanceLoaded)
            {
                if (!fadingOut)
                {
                    GUIManager.Instance.StartFadeOut(gGameObject, 0.2f);
                    fadingOut = true;
                }
                GUIManager.Instance.ActivateChapterSelect();
            }
            else
            {
                gGameObject.SetActiveRecursively(false);
            }
        }
    }
	public static bool IsLoadingScreenUp(){
		// True only when the loading object exists and is active.
		return (gGameObject && gGameObject.active);
	}

    public void Awake()
    {

        if (mBGColorTexture == null)
        {
            // A 1x1 texture holding mBGColor, built once per instance.
            mBGColorTexture = new Texture2D(1, 1, TextureFormat.RGBA32, false);
            mBGColorTexture.SetPixel(0, 0, mBGColor);
            mBGColorTexture.Apply();
        }
        
    }

    /// <summary>
    /// Lays out all rectangles once per instance; the text style after the block is rebuilt on
    /// every call.
    /// </summary>
    public void OnFirstRun()
    {
        if (mFirstRun)
        {
            Camera.main.clearFlags = CameraClearFlags.SolidColor;
			
            if (mLoadingBackground != null)
            {
			
                float baseWidth = BASE_SIZE_X;
                float baseHeight = BASE_SIZE_Y;

                float startWidth = 0f;
                float startHeight = 0f;
				
				// The smaller of the two scales fits the background inside the screen. Example:
				// 1920x1080 gives 2 and 1.6875, so 1.6875; a 1024x768 background becomes
				// 1728x1296, placed at x 96 and y -108.
				float widthScale = Screen.width / BASE_SIZE_X;
				float heightScale = Screen.height / BASE_SIZE_Y;

                startWidth = mLoadingBackground.width;
                startHeight = mLoadingBackground.height;

                // Backgrounds smaller than the 960x640 base are laid out as if they were base
                // size.
                if (startWidth < baseWidth) startWidth = baseWidth;
                if (startHeight < baseHeight) startHeight = baseHeight;

                float targetScale = 0f;
                if (heightScale < widthScale)
                {
                    targetScale = heightScale;
                }
                else
                {
                    targetScale = widthScale;
                }

                startWidth *= targetScale;
                startHeight *= targetScale;

                mDisplayRect = new Rect(Screen.width * 0.5f - startWidth * 0.5f, (Screen.height - startHeight) * 0.5f, startWidth, startHeight);

                if (mLoadingLeft != null)
                {
                    startWidth = mLoadingLeft.width;
                    startHeight = mLoadingLeft.height;

                    // Side images scale with the display height over 640 and sit on its bottom
                    // edge.
                    startWidth *= mDisplayRect.height / BASE_SIZE_Y;
                    startHeight *= mDisplayRect.height / BASE_SIZE_Y;

                    // The left image begins just off the display's left edge and ends flush with
                    // it.
                    mLoadingLeftRectBegin = new Rect(
						 mDisplayRect.x - startWidth,
						 mDisplayRect.y + (mDisplayRect.height - startHeight),
						 startWidth,
						 startHeight);
					
					mLoadingLeftRectEnd = new Rect(
						 mDisplayRect.x,
						 mDisplayRect.y + (mDisplayRect.height - startHeight),
						 startWidth,
						 startHeight);
                }

                if (mLoadingRight != null)
                {
                    startWidth = mLoadingRight.width;
                    startHeight = mLoadingRight.height;

                    startWidth *= mDisplayRect.height / BASE_SIZE_Y;
                    startHeight *= mDisplayRect.height / BASE_SIZE_Y;

                    // The right image begins just past the display's right edge and ends flush
                    // with it.
                    mLoadingRightRectBegin = new Rect(
						 mDisplayRect.x + mDisplayRect.width,
						 mDisplayRect.y + (mDisplayRect.height - startHeight),
						 startWidth,
						 startHeight);
					
					mLoadingRightRectEnd = new Rect(
						 mDisplayRect.x + (mDisplayRect.width - startWidth),
						 mDisplayRect.y + (mDisplayRect.height - startHeight),
						 startWidth,
						 startHeight);
                }

                if (mLoadingTitle != null)
                {
                    startWidth = mLoadingTitle.width;
                    startHeight = mLoadingTitle.height;

                    // The title scales by width alone and is centred at the top; begin and end are
                    // equal, so it does not move.
                    startWidth *=  widthScale;
                    startHeight *= widthScale;

                    mLoadingTitleRect = new Rect(
						 mDisplayRect.x + (mDisplayRect.width - startWidth) * 0.5f,
						 mDisplayRect.y,
						 startWidth,
						 startHeight);
					
					mLoadingTitleRectBegin = mLoadingTitleRect;
					mLoadingTitleRectEnd = mLoadingTitleRect;
                }

                if (mBGLoadingForgroundTexture != null)
                {
                    startWidth = mBGLoadingForgroundTexture.width;
                    startHeight = mBGLoadingForgroundTexture.height;

                    // The foreground is centred at half the display width and 65 percent of its
                    // height.
                    float xPosMid = mDisplayRect.width * 0.5f;
                    float yPosMid = mDisplayRect.height * 0.65f;

                    startWidth *= targetScale;
                    startHeight *= targetScale;
					
					mBGLoadingForgroundRect = new Rect(
                        mDisplayRect.x + (xPosMid - startWidth * 0.5f),
                        mDisplayRect.y + (yPosMid - startHeight * 0.5f),
						startWidth,
						startHeight);
					
					// The bar rect keeps the foreground size, with an offset that Update sets
					// relative to the blend rect.
					mBGLoadingBarRect = new Rect(mBGLoadingForgroundRect);
					mBGLoadingBarRect.x = 0;
					mBGLoadingBarRect.y = 0;
					
					// The blend rect starts as the whole foreground; Update shrinks it to the
					// loaded fraction.
					mBGLoadingBlendRect = new Rect(mBGLoadingForgroundRect);
                }
            }
            else
            {
                // Without a background the screen uses side-bar mode over the full screen, and
                // Update leaves the bar rects alone.
                mIsSideBar = true;
                mDisplayRect = new Rect(0, 0, Screen.width, Screen.height);
				
            }

            // Without a bar texture, a 1x1 texture of mBGLoadingBarColor takes its place.
            if (mBGLoadingBarTexture == null)
            {
                mBGLoadingBarTexture = new Texture2D(1, 1, TextureFormat.RGBA32, false);
                ((Texture2D)mBGLoadingBarTexture).SetPixel(0, 0, mBGLoadingBarColor);
                ((Texture2D)mBGLoadingBarTexture).Apply();
            }

            
            mFirstRun = false;
            mAnimationTimer = 0;
			
		    // The live rects start at their begin positions for the slide.
		    mLoadingLeftRect = mLoadingLeftRectBegin;
		    mLoadingRightRect = mLoadingRightRectBegin;
		    mLoadingTitleRect = mLoadingTitleRectBegin;
			
            // The text row is 1280 wide, centred on the display, below the foreground bottom.
            // Clamp01 keeps the scale at most 1, so 26 times it never exceeds 26, and the check
            // below raises it: 640 high gives 20.8, then 26.
            float scaleHeight = Mathf.Clamp01(Screen.height / maxScreenHeight);
            mLoadingStateRect = new Rect(mDisplayRect.x + (mDisplayRect.width - maxScreenWidth) * 0.5f, mDisplayRect.y + (mBGLoadingForgroundRect.y + mBGLoadingForgroundRect.height), maxScreenWidth, 26.0f * scaleHeight);

            if (mLoadingStateRect.height < 26.0f)
            {
                mLoadingStateRect.height = 26.0f;
            }

            // The description row sits directly below the state row.
            mLoadingDescriptRect = new Rect(mLoadingStateRect);
            mLoadingDescriptRect.y += mLoadingDescriptRect.height;
        }

        mTextStyle = new GUIStyle();
        mTextStyle.normal.textColor = Color.white;
        if (mFont != null)
        {
            mTextStyle.font = mFont;
        }



        mTextStyle.alignment = TextAnchor.MiddleCenter;
    }

    /// <summary>
    /// The state text is always replaced, even with null; a null description keeps the previous
    /// one.
    /// </summary>
    public static void SetStateText(string state, string description)
    {
        mLoadingStateText = state;
        if (description != null)
        {
            mLoadingDescText = description;
        }
    }

    public static bool IsInLoadingSequence()
    {
        return mLoadingState == STATE_LOAD;
    }

    public static bool IsInStartingSequence()
    {
        return mLoadingState == STATE_ENTER;
    }

    public static bool IsInExitingSequence()
    {
        return mLoadingState == STATE_EXIT;
    }

    /// <summary>
    /// Seconds since mAnimationTimer divided by 0.5, not clamped: 0.25 s gives 0.5, 1 s gives 2.
    /// </summary>
    public static float CurrentFadeLevel()
    {
        float diff = Time.realtimeSinceStartup - mAnimationTimer;
        if (diff == 0f)
        {
            return 0f;
        }
        return diff / FADE_TIME;
    }

    public void Update()
    {
        if (!gGameObject.active)
        {
            return;
        }

        // The progress bar is refreshed every frame from the stored percent.
        if (progressBar && progressBar.gameObject.active)
        {
            progressBar.SetBar(mPercentLoaded);
        }


        // Called every frame; the layout part runs only the first time.
        OnFirstRun();
        Color lastColor = GUI.color;
        if (mLoadingState == STATE_EXIT)
        {
            // The exit start time is stamped on the first exit frame.
            if (mAnimationTimer == 0)
            {
                mAnimationTimer = Time.realtimeSinceStartup;
            }

            float diff = Time.realtimeSinceStartup - mAnimationTimer;
            diff /= FADE_TIME;
            // After 0.5 s the close is requested on every frame until the object is off; fadingOut
            // stops repeated fades. Alpha is 1 minus the fraction: 0.25 s gives 0.5.
            if (diff > 1)
            {
                CloseLoadingScreen();
                diff = 1;
            }
            if (mAnimationState == ANIMATION_FADE)
            {
                lastColor = new Color(1, 1, 1, 1 - diff);
            }
            else if (mAnimationState == ANIMATION_CROSS_FADE)
            {
                lastColor = new Color(1, 1, 1, 1 - diff);
            }
        }
        else if (mLoadingState == STATE_ENTER)
        {
			if(!IsLoadingAnimation)
			{
				// Fade-in: alpha rises from 0 to 1 over 0.5 s while the side images stay at their
				// begin positions.
				if (mAnimationTimer == 0)
				{
					mAnimationTimer = Time.realtimeSinceStartup;
				}
				
				mLoadingLeftRect = mLoadingLeftRectBegin;
				mLoadingRightRect = mLoadingRightRectBegin;
				mLoadingTitleRect = mLoadingTitleRectBegin;
				
				float diff = Time.realtimeSinceStartup - mAnimationTimer;
				
				diff /= FADE_TIME;
				
				// On the frame the fade completes alpha drops to 0 once, and the slide phase
				// begins on the next Update.
				if (diff > 1)
				{
                    IsLoadingAnimation = true;
					diff = 0;
					
					mAnimateFeatureTimer = 0;
				}
                if (mAnimationState == ANIMATION_FADE)
                {
                    lastColor = new Color(1, 1, 1, diff);
                }
                else if (mAnimationState == ANIMATION_CROSS_FADE)
                {
                    lastColor = new Color(1, 1, 1, diff);
                }
			}
			else 
			{
                if (mAnimationState == ANIMATION_FADE)
                {
                    lastColor = new Color(1, 1, 1, 1);
                }
                else if (mAnimationState == ANIMATION_CROSS_FADE)
                {
                    lastColor = new Color(1, 1, 1, 1);
                }
				
                // The slide lasts 0.5 s of real time; when it ends, the state becomes load, the
                // rects snap to their end positions, and the pulse timer is set above 1 so the
                // first load frame starts a new cycle.
                if (mAnimateFeatureTimer == 0)
                {
                    mAnimateFeatureTimer = Time.realtimeSinceStartup;
                }

                float diff = Time.realtimeSinceStartup - mAnimateFeatureTimer;

                if (diff > FEATURE_ANIMATION_TIME)
                {
                    mLoadingState = STATE_LOAD;
                    mAnimateFeatureTimer = 0;
                    mLastFadeTime = 1.0f + Time.realtimeSinceStartup;
					
					mLoadingLeftRect = mLoadingLeftRectEnd;
					mLoadingRightRect = mLoadingRightRectEnd;
					mLoadingTitleRect = mLoadingTitleRectEnd;
                }
                else
                {
                    // Each rect field is interpolated linearly and floored; unchanged fields are
                    // skipped. Example: left x from -200 to 0 at 0.25 s gives a fraction 0.5 and x
                    // -100.
                    if(diff != 0)
                        diff /= FEATURE_ANIMATION_TIME;
					
					if (mLoadingLeftRectBegin.x != mLoadingLeftRectEnd.x)
					{
						mLoadingLeftRect.x = Mathf.Floor(mLoadingLeftRectBegin.x + (mLoadingLeftRectEnd.x - mLoadingLeftRectBegin.x) * diff);
					}
					
					if (mLoadingLeftRectBegin.y != mLoadingLeftRectEnd.y)
					{
						mLoadingLeftRect.y = Mathf.Floor(mLoadingLeftRectBegin.y + (mLoadingLeftRectEnd.y - mLoadingLeftRectBegin.y) * diff);
					}
					
					if (mLoadingLeftRectBegin.width != mLoadingLeftRectEnd.width)
					{
						mLoadingLeftRect.width = Mathf.Floor(mLoadingLeftRectBegin.width + (mLoadingLeftRectEnd.width - mLoadingLeftRectBegin.width) * diff);
					}
					
					if (mLoadingLeftRectBegin.height != mLoadingLeftRectEnd.height)
					{
						mLoadingLeftRect.height = Mathf.Floor(mLoadingLeftRectBegin.height + (mLoadingLeftRectEnd.height - mLoadingLeftRectBegin.height) * diff);
					}

					if (mLoadingRightRectBegin.x != mLoadingRightRectEnd.x)
					{
						mLoadingRightRect.x = Mathf.Floor(mLoadingRightRectBegin.x + (mLoadingRightRectEnd.x - mLoadingRightRectBegin.x) * diff);
					}
					
					if (mLoadingRightRectBegin.y != mLoadingRightRectEnd.y)
					{
						mLoadingRightRect.y = Mathf.Floor(mLoadingRightRectBegin.y + (mLoadingRightRectEnd.y - mLoadingRightRectBegin.y) * diff);
					}
					
					if (mLoadingRightRectBegin.width != mLoadingRightRectEnd.width)
					{
						mLoadingRightRect.width = Mathf.Floor(mLoadingRightRectBegin.width + (mLoadingRightRectEnd.width - mLoadingRightRectBegin.width) * diff);
					}
					
					if (mLoadingRightRectBegin.width != mLoadingRightRectEnd.width)
					{
						mLoadingRightRect.height = Mathf.Floor(mLoadingRightRectBegin.height + (mLoadingRightRectEnd.height - mLoadingRightRectBegin.height) * diff);
					}

					if (mLoadingTitleRectBegin.x != mLoadingTitleRectEnd.x)
					{
						mLoadingTitleRect.x = Mathf.Floor(mLoadingTitleRectBegin.x + (mLoadingTitleRectEnd.x - mLoadingTitleRectBegin.x) * diff);
					}
					
					if (mLoadingTitleRectBegin.y != mLoadingTitleRectEnd.y)
					{
						mLoadingTitleRect.y = Mathf.Floor(mLoadingTitleRectBegin.y + (mLoadingTitleRectEnd.y - mLoadingTitleRectBegin.y) * diff);
					}
					
					if (mLoadingTitleRectBegin.width != mLoadingTitleRectEnd.width)
					{
						mLoadingTitleRect.width = Mathf.Floor(mLoadingTitleRectBegin.width + (mLoadingTitleRectEnd.width - mLoadingTitleRectBegin.width) * diff);
					}
					
					if (mLoadingTitleRectBegin.height != mLoadingTitleRectEnd.height)
					{
						mLoadingTitleRect.height = Mathf.Floor(mLoadingTitleRectBegin.height + (mLoadingTitleRectEnd.height - mLoadingTitleRectBegin.height) * diff);
					}
                }
			}
		}

        Color c = lastColor;
        if (mLoadingState == STATE_LOAD)
        {

            // The pulse advances with Time.deltaTime, unlike the fades, which use real time.
            mLastFadeTime += Time.deltaTime * 0.5f;
            
            float retVal;

            float fadeTimer = mLastFadeTime;

            // Alpha sweeps 1 down to 0.5, then 0.5 back up to 1; each half takes 2 s, because the
            // phase grows at 0.5 per second from 0 to 1.
            if (mCycleOut)
            {
                if (mLastFadeTime > 1f)
                {
                    retVal = 0.5f;
                    mLastFadeTime = 0.0f;
                    mCycleOut = false;
                }
                else
                {
                    retVal = 0.5f + 0.5f*(1f - fadeTimer);
                }
            }
            else
            {
                if (mLastFadeTime > 1f)
                {
                    retVal = 1f;
                    mLastFadeTime = 0.0f;
                    mCycleOut = true;
                }
                else
                {
                    retVal = 0.5f + 0.5f * fadeTimer;
                }
            }
             

            c.a= retVal;


        }

        if (mIsSideBar)
        {
        }
        else if (mBGLoadingBarTexture != null)
        {
            // The blend rect fills the foreground from its bottom by the loaded fraction, and the
            // bar offset moves opposite it. Example: foreground y 500, height 200, 25 percent
            // gives height 50, y 650, bar y -150.
            mBGLoadingBlendRect.height = mBGLoadingForgroundRect.height * mPercentLoaded;
			mBGLoadingBlendRect.y = (mBGLoadingForgroundRect.y + mBGLoadingForgroundRect.height) - (mBGLoadingBlendRect.height);
			mBGLoadingBarRect.y = mBGLoadingForgroundRect.y - mBGLoadingBlendRect.y;
        }
        float scaleHeight = Mathf.Clamp01(Screen.height / maxScreenHeight);
        if (mLoadingStateText != null)
        {
            float prev = mLoadingStateRect.y;
            mLoadingStateRect.y += mLoadingStateRect.y - (mLoadingStateRect.y * scaleHeight);
            mLoadingStateRect.y = prev;
        }
		
		if (mLoadingDescText != null)
        {
			float prev = mLoadingDescriptRect.y;
            mLoadingDescriptRect.y += mLoadingDescriptRect.y - (mLoadingDescriptRect.y * scaleHeight);
			mLoadingDescriptRect.y = prev;
        }
    }
}
