/*
 * Runs the in-game HUD: each Update it polls Game.Instance for score, best score and remaining
 * waves and rewrites text meshes only when a cached value changed, refreshes the combo gauge from
 * the cut manager's force gauge, starts queued health bar pulses and advances the background
 * colour fade. Reset, run from OnEnable, re-syncs those caches and switches elements on or off by
 * chapter type (survival or not) and challenge mode, reading the flags that ShowHud stored. A
 * health bar pulse is a two-stage iTween scale chain. iTween finds the callbacks by method name
 * string on this object, so renaming those methods silently breaks the chain.
 */
using System.Collections;

using UnityEngine;

public class InGameHUD : MonoBehaviour
{
    public ClippedProgressBar healthBar;
    public GaugeGUI comboGauge;
    public GameObject meat;
	/// <summary>
	/// Filled once in Awake by converting the gauge's UI-camera position into main-camera space. It
	/// is not recomputed if the gauge moves later.
	/// </summary>
	private Vector3 comboGaugePosMainCamera;
    public Vector3 ComboGaugePosMainCamera
    {
        get { return comboGaugePosMainCamera; }
    }
    
    public tk2dButton comboGaugeButton;
    public tk2dTextMesh scoreText;
    public tk2dSprite survivalWaveIcon;
	private Vector3 scoreTextPosMainCamera;
    public Vector3 ScoreTextPosMainCamera
    {
        get { return scoreTextPosMainCamera; }
    }
	public GameObject scoreDisplay;
    public GameObject healthBarScaleObject;
    public ConsumableButtonsGUI consumableButtonsGUI;
    public tk2dTextMesh waveCountText;
    public tk2dTextMesh wavesLeftText;
    public tk2dTextMesh bestScoreText;
    public GameObject pauseButton;
    
    private GUIManager guiManager;
    
    //Variables for keeping track of meat count.
    private int lastMeatScore;
    /// <summary>
    /// Change-detection caches for UpdateMeatBar. Reset zeroes the score caches, so the next Update
    /// rewrites any text whose game value is not 0.
    /// </summary>
    private int lastWaveCount;
    private int lastBestMeatScore;

    /// <summary>
    /// PulseHealthBar only increments the counter, and Update starts one pulse whenever none is
    /// running. Requests made mid-pulse therefore queue: three calls in one frame give three
    /// back-to-back pulses.
    /// </summary>
    bool isHealthBarPulsing = false;
    int healthBarPulsesRemaining = 0;

    GameObject myGameObject;

    // Backgorund stuff
    public tk2dSprite alphaBackground;

    /// <summary>
    /// Fade state for alphaBackground. alphaBackgroundIsInTrans blocks new transitions until
    /// EndAlphaBackgroundTrans clears it.
    /// </summary>
    Color alphaBackgroundStartColor;
    Color alphaBackgroundEndColor;
    float alphaBackgroundTransTimeEnd;
    float alphaBackgroundTransTimeCurrent;
    bool  alphaBackgroundIsInTrans;
    Vector3 alphaBackgroundOrriginalPos;
    bool  alphaBackgroundEndOnDone;

    /// <summary>
    /// UpdateMeatBar puts singularWavesText in wavesLeftText when exactly one wave remains, and
    /// pluralWavesText otherwise.
    /// </summary>
    static string pluralWavesText = "剩余僵尸";
	static string singularWavesText = "剩余僵尸";
    /// <summary>
    /// ShowHud stores these flags, and Reset reads showMeat and showWaveText to decide whether the
    /// best score and wave text get activated.
    /// </summary>
    private bool showMeat = true;
    public bool ShowMeat
    {
        get { return showMeat; }
    }
    private bool showWaveText = true;
    private bool showHealthBar = true;
    private bool showConsumables = true;
	
    /// <summary>
    /// Reused by both tween stages and cleared before each one. The colour ramp callbacks read its
    /// "time" entry, so it must hold the duration of the stage that is running.
    /// </summary>
    Hashtable healthBarHash = new Hashtable();
    Color healthBarOriginalColor;
    float animStartTime;

    // Allow the waveText to be hidden when we play challenge levels.
    private bool renderWavesLeftText = true;
    public bool RenderWavesLeftText
    {
        get { return (renderWavesLeftText); }
        // Returns early when the value is unchanged. UpdateMeatBar and Reset also toggle
        // waveCountText directly, so they can override this setting later.
        set
        {
            if( renderWavesLeftText == value ) { return; }
            renderWavesLeftText = value;
            if( waveCountText != null ) { waveCountText.gameObject.SetActiveRecursively(renderWavesLeftText); }
        }
    }

    /// <summary>
    /// Uses the position captured in Awake, which puts the sprite back where it started.
    /// </summary>
    public void StartAlphaBackgroundTrans(Color startColor, Color endColor, float timeLength, bool endOnDone)
    {
        StartAlphaBackgroundTrans(startColor, endColor, timeLength, endOnDone, alphaBackgroundOrriginalPos);
    }

    public void StartAlphaBackgroundTrans(Color startColor, Color endColor, float timeLength, bool endOnDone, Vector3 pos)
    {
        // Rejecting a non-positive timeLength also prevents the division by zero in
        // UpdateAlphaBackgroundTrans. Setting the colour here shows startColor on the very first
        // frame.
        if(alphaBackgroundIsInTrans == true) { return; }
        if(alphaBackground == null) { return; }
        if(timeLength <= 0) { return; }

        alphaBackground.transform.position = pos;
        alphaBackground.gameObject.SetActiveRecursively(true);

        alphaBackground.color = startColor;
        alphaBackgroundStartColor = startColor;
        alphaBackgroundEndColor = endColor;

        alphaBackgroundTransTimeCurrent = 0.0f;
        alphaBackgroundTransTimeEnd = timeLength;

        alphaBackgroundIsInTrans = true;
        alphaBackgroundEndOnDone = endOnDone;
    }

    /// <summary>
    /// Awake and Reset call this too, so the HUD always begins with the background hidden.
    /// alphaBackgroundEndOnDone is left as it was.
    /// </summary>
    public void EndAlphaBackgroundTrans()
    {
        if(alphaBackground != null)
        {
            alphaBackground.gameObject.SetActiveRecursively(false);
        }

        alphaBackgroundStartColor = Color.white;
        alphaBackgroundEndColor = Color.white;

        alphaBackgroundTransTimeCurrent = 0.0f;
        alphaBackgroundTransTimeEnd = 0.0f;

        alphaBackgroundIsInTrans = false;
    }

    void UpdateAlphaBackgroundTrans(float dt)
    {
        if(alphaBackgroundIsInTrans == false) { return; }
        if(alphaBackground == null) { return; }

        // The lower bound is the current time, so the clock never runs backwards. The upper bound
        // lets p reach exactly 1 so the end check can match. For example, with an end of 0.5,
        // steps of 0.3 reach 0.3 and then 0.6, which clamps to 0.5, giving p = 1.
        alphaBackgroundTransTimeCurrent = Mathf.Clamp(alphaBackgroundTransTimeCurrent + dt, alphaBackgroundTransTimeCurrent, alphaBackgroundTransTimeEnd);

        float p = Mathf.Clamp01(alphaBackgroundTransTimeCurrent / alphaBackgroundTransTimeEnd);

        // Linear interpolation per channel, alpha included. With start alpha 0, end alpha 1 and p
        // = 0.25, alpha becomes 0.25.
        alphaBackground.color = new Color( alphaBackgroundStartColor.r + ((alphaBackgroundEndColor.r - alphaBackgroundStartColor.r) * p),
                                           alphaBackgroundStartColor.g + ((alphaBackgroundEndColor.g - alphaBackgroundStartColor.g) * p),
                                           alphaBackgroundStartColor.b + ((alphaBackgroundEndColor.b - alphaBackgroundStartColor.b) * p),
                                           alphaBackgroundStartColor.a + ((alphaBackgroundEndColor.a - alphaBackgroundStartColor.a) * p));

        // Without endOnDone the sprite stays at endColor and alphaBackgroundIsInTrans stays true.
        // Further StartAlphaBackgroundTrans calls are then ignored until EndAlphaBackgroundTrans
        // runs.
        if(p == 1.0f && alphaBackgroundEndOnDone == true)
        {
            EndAlphaBackgroundTrans();
        }
    }

    void Awake()
    {
        Common.GUICameraObj().GetComponent<GUIManager>();

        myGameObject = gameObject;

        if (!Game.Instance.hasGauge)
        {
            EnableGauge(false);
        }

        EnablePauseButton(!Game.Instance.gameIsChallenge);
        ShowHud(showMeat, showHealthBar, showWaveText, showConsumables);
        iTween.Init(myGameObject);

        EndAlphaBackgroundTrans();

        renderWavesLeftText = true;
        // Captured before any transition moves the sprite; the four-argument
        // StartAlphaBackgroundTrans restores it.
        alphaBackgroundOrriginalPos = alphaBackground.transform.position;
        // Captured before any pulse tints the bar. Both colour ramps lerp to or from it, and the
        // pulse end restores it exactly.
        healthBarOriginalColor = healthBar.color;

		//--- Determine Values: pre-calc the position of different objects on camera plane for movement into cups
		comboGaugePosMainCamera = Game.Instance.ConvertCamWorldPntToCamWorldPnt( GUIManager.Instance.UICamera, comboGauge.transform.position, Camera.mainCamera );
		scoreTextPosMainCamera = Game.Instance.ConvertCamWorldPntToCamWorldPnt( GUIManager.Instance.UICamera, scoreText.transform.position, Camera.mainCamera );

        // Grows the hit area of the combo button only. Example: size 2×2 at centre 0 has extents
        // 1, so the centre becomes (1,-1) and the size 4×4. The box then spans x -1..3 and y
        // -3..1, keeping the original box as its top-left quarter. It runs once here; running it
        // again would grow the box again.
        BoxCollider buttonCollider = comboGaugeButton.GetComponent<BoxCollider>();
        if (buttonCollider)
        {
            buttonCollider.center += new Vector3(buttonCollider.extents.x, -buttonCollider.extents.y, 0f);
            buttonCollider.size = new Vector3(buttonCollider.size.x * 2f, buttonCollider.size.y * 2f, buttonCollider.size.z);
        }
    }

    /// <summary>
    /// Unity runs OnEnable after Awake on first activation, so Reset sees Awake's setup. It runs
    /// again on every re-enable.
    /// </summary>
    void OnEnable()
    {
        Reset();
    }

    void Update()
    {
        UpdateMeatBar();
        UpdateGauge();

        // At most one pulse starts per frame, and only while the bar is idle.
        if (!isHealthBarPulsing && healthBarPulsesRemaining > 0)
        {
            StartHealthBarPulse();
        }

        UpdateAlphaBackgroundTrans(Game.Instance.GetRealDeltaTime());
    }
	   
    /// <summary>
    /// Applies the same visibility to all four element groups.
    /// </summary>
    public void ShowHud(bool showHUD)
    {
        ShowHud(showHUD, showHUD, showHUD, showHUD);
    }

    /// <summary>
    /// Controls which elements of the HUD will be visable. Implicitly will place healthbar back in normal position.
    /// </summary>
    /// <param name="inShowMeat"></param>
    /// <param name="inShowHealthBar"></param>
    /// <param name="inShowWaveText"></param>
    /// <param name="inShowConsumableButtons"></param>
    public void ShowHud(bool inShowMeat, bool inShowHealthBar, bool inShowWaveText, bool inShowConsumableButtons)
    {
        // Without scoreDisplay, nothing is stored or changed.
        if (!scoreDisplay)  return;

        // set the hud state
        showMeat = inShowMeat;
        showHealthBar = inShowHealthBar;
        showWaveText = inShowWaveText;
        showConsumables = inShowConsumableButtons;

        // determine visibility of health bar
        Renderer[] renderers = healthBar.GetComponentsInChildren<Renderer>();
        foreach (Renderer r in renderers)
        {
            r.enabled = inShowHealthBar;
        }

        // determine visiblity of meat
        renderers = meat.GetComponentsInChildren<Renderer>();
        foreach (Renderer r in renderers)
        {
            r.enabled = inShowMeat;
        }

        // determine visiblity of wave text
        renderers = waveCountText.GetComponentsInChildren<Renderer>();
        foreach (Renderer r in renderers)
        {
            r.enabled = inShowWaveText;
        }

        // Turn off survival wave icon if this isn't a survival level
        if (!ChapterManager.Instance.GetCurrentChapter().isSurvival)
        {
            survivalWaveIcon.renderer.enabled = false;
        }
		
        // Challenge games always hide the consumable buttons, though showConsumables still records
        // the value that was requested.
        if (Game.Instance.gameIsChallenge)
        {
            inShowConsumableButtons = false;
        }
        consumableButtonsGUI.EnableButtons(inShowConsumableButtons);
    }

    public void EnablePauseButton(bool enabled)
    {
        if (pauseButton == null) return;
        pauseButton.SetActiveRecursively(enabled);
    }

    // Hides the gauge if appropriate
    public void EnableGauge(bool enableGauge)
    {
        // The gauge only toggles when the requested state differs from its current active flag.
        // Enabling it resets and redraws it, and disabling it stops and clears the active particle
        // effect.
        if (enableGauge != comboGauge.gameObject.active)
        {
            comboGauge.gameObject.SetActiveRecursively(enableGauge);
            if (enableGauge)
            {
                comboGauge.Reset();
                UpdateGauge();
            }
            else if (comboGauge.GaugeActivePFXObj != null)
            {
                ParticleInstance gaugeParticle = comboGauge.GaugeActivePFXObj.GetComponent<ParticleInstance>();
                if (gaugeParticle)
                {
                    gaugeParticle.Stop();
                    gaugeParticle.Clear();
                }
            }
        }
        // Runs even when the gauge was already active, so EnableGauge(true) always resets it. On
        // the toggle path it resets twice.
        if (enableGauge) comboGauge.Reset();
    }

    /// <summary>
    /// Wave text is skipped in survival chapters. When zero waves remain the text is deactivated,
    /// and any other count reactivates it. Example: 3 remaining shows "3波" with the plural label.
    /// </summary>
    void UpdateMeatBar()
    {
        Game game = Game.Instance;
        if (lastBestMeatScore != game.bestScore)
        {
            lastBestMeatScore = game.bestScore;
            bestScoreText.text = "BEST: " + game.bestScore.ToString();
            bestScoreText.Commit();
        }

        if (lastMeatScore != game.DisplayScore)
        {
            lastMeatScore = game.DisplayScore;
            scoreText.text = game.DisplayScore.ToString();
            scoreText.Commit();
        }

        if (lastWaveCount != game.RemainingWaves && !ChapterManager.Instance.GetCurrentChapter().isSurvival)
        {
            lastWaveCount = game.RemainingWaves;
            if (lastWaveCount == 0)
            {
                waveCountText.gameObject.SetActiveRecursively(false);
            }

            else
            {
                if (!waveCountText.gameObject.active)
                {
                    waveCountText.gameObject.SetActiveRecursively(true);
                }
                waveCountText.text = lastWaveCount.ToString() + "波";
                waveCountText.Commit();

                if (lastWaveCount == 1)
                {
                    wavesLeftText.text = singularWavesText;
                    wavesLeftText.Commit();
                }
                else if (wavesLeftText.text != pluralWavesText)
                {
                    wavesLeftText.text = pluralWavesText;
                    wavesLeftText.Commit();
                }
            }
        }
    }

    /// <summary>
    /// Does nothing while the gauge is hidden or the cut manager or force gauge is missing. Only
    /// percentFull is used; the kill count and power are discarded.
    /// </summary>
    public void UpdateGauge()
    {
        if (!comboGauge.gameObject.active) return;

        if (Game.Instance.cutManager == null ||
            Game.Instance.cutManager.forceGauge == null)
        {
            return;
        }

        int numKills = 0;
        float currentPower = 0f;
        float percentFull = 0f;
        Game.Instance.cutManager.forceGauge.GetGaugeProgress(ref numKills, ref currentPower, ref percentFull);
        comboGauge.UpdateGUI(percentFull);
    }

    /// resets the meat count and combo stuff
    public void Reset()
    {
        EnablePauseButton(!Game.Instance.gameIsChallenge);

        // normalize Combo bar
        healthBar.SetBar(1.0f);

        lastMeatScore = 0;
        lastBestMeatScore = 0;
        scoreText.text = Game.Instance.CurrentScore.ToString();
        scoreText.Commit();
        bestScoreText.text = "BEST: " + Game.Instance.bestScore.ToString();
        bestScoreText.Commit();
        healthBarScaleObject.transform.localScale = Vector3.one;

        EnableGauge(Game.Instance.hasGauge);

        if (consumableButtonsGUI != null) consumableButtonsGUI.Reset();

        if (ChapterManager.Instance.GetCurrentChapter().isSurvival)
        {
            if (Game.Instance.gameIsChallenge)
            {
                bestScoreText.gameObject.SetActiveRecursively(false);
            }
            else
            {
                // The best score is shown in survival chapters only outside challenge games, and
                // only if meat is shown.
                bestScoreText.gameObject.SetActiveRecursively(showMeat);
            }
            waveCountText.gameObject.SetActiveRecursively(showWaveText);
            survivalWaveIcon.renderer.enabled = true;
            waveCountText.text = string.Empty;
        }
        else
        {
            lastWaveCount = Game.Instance.RemainingWaves;
            waveCountText.text = lastWaveCount.ToString() + "波";
            survivalWaveIcon.renderer.enabled = false;
            bestScoreText.gameObject.SetActiveRecursively(false);
            waveCountText.gameObject.SetActiveRecursively(showWaveText);
        }

        waveCountText.Commit();

        EndAlphaBackgroundTrans();
    }

    public void UpdateHealth()
    {
        // The cast makes the division floating-point, so 30 of 120 health gives 0.25.
        healthBar.SetBar((float)Game.Instance.CurrentHealth / Game.Instance.TotalHealth);
    }

    /// <summary>
    /// Toggles only the button's collider, so the gauge still looks the same when its clicks are
    /// disabled.
    /// </summary>
    public void EnableComboButton(bool toEnable)
    {
        Collider collider = comboGaugeButton.gameObject.collider;
        if (collider)
        {
            collider.enabled = toEnable;
        }
    }

    public void PulseHealthBar()
    {
        healthBarPulsesRemaining++;
    }

    /// <summary>
    /// Stage one scales the bar to 1.35 over 0.12 s while its colour ramps from the original to
    /// white. On completion iTween calls HealthBarPulseUpComplete by name.
    /// </summary>
    void StartHealthBarPulse()
    {
        isHealthBarPulsing = true;
        healthBarPulsesRemaining--;
        healthBarHash.Clear();
        healthBarHash["oncompletetarget"] = myGameObject;
        healthBarHash["oncomplete"] = "HealthBarPulseUpComplete";
        healthBarHash["scale"] = Vector3.one * 1.35f;
        healthBarHash["time"] = 0.12f;
        healthBarHash["easetype"] = iTween.EaseType.linear;
        healthBarHash["onupdate"] = "UpdateHealthBarColorRampDown";
        healthBarHash["onupdatetarget"] = myGameObject;
        animStartTime = Time.time;
        iTween.ScaleTo(healthBarScaleObject, healthBarHash);
    }

    /// <summary>
    /// Stage two scales back to 1 over 0.08 s while the colour ramps from white back to the
    /// original.
    /// </summary>
    void HealthBarPulseUpComplete()
    {
        healthBarHash.Clear();
        healthBarHash["oncompletetarget"] = myGameObject;
        healthBarHash["oncomplete"] = "HealthBarPulseDownCompelte";
        healthBarHash["scale"] = Vector3.one;
        healthBarHash["time"] = 0.08f;
        healthBarHash["easetype"] = iTween.EaseType.linear;
        healthBarHash["onupdate"] = "UpdateHealthBarColorRampUp";
        healthBarHash["onupdatetarget"] = myGameObject;
        animStartTime = Time.time;
        iTween.ScaleTo(healthBarScaleObject, healthBarHash);
    }

    /// <summary>
    /// Clearing the flag lets Update start the next queued pulse. The colour is restored outright
    /// because the last update callback may not land at exactly t = 1.
    /// </summary>
    void HealthBarPulseDownCompelte()
    {
        isHealthBarPulsing = false;
        healthBar.color = healthBarOriginalColor;
    }

    void UpdateHealthBarColorRampUp()
	{
		// Elapsed time over the stage duration from healthBarHash. For example, 0.04 s into the
		// 0.08 s stage gives 0.5, halfway back. Mathf.Lerp clamps t to 0..1, so overshoot is
		// harmless. Alpha stays at white's 1 until the pulse ends.
		float normalizedTime = ( Time.time - animStartTime ) / ( float )healthBarHash["time"];

        Color c = Color.white;
        c.r = Mathf.Lerp(c.r, healthBarOriginalColor.r, normalizedTime);
        c.g = Mathf.Lerp(c.g, healthBarOriginalColor.g, normalizedTime);
        c.b = Mathf.Lerp(c.b, healthBarOriginalColor.b, normalizedTime);

        healthBar.color = c;
	}

    void UpdateHealthBarColorRampDown()
    {
        // Same timing as the ramp up, but lerping from the original colour towards white over the
        // 0.12 s first stage.
        float normalizedTime = (Time.time - animStartTime) / (float)healthBarHash["time"];

        Color c = Color.white;
        c.r = Mathf.Lerp(healthBarOriginalColor.r, c.r, normalizedTime);
        c.g = Mathf.Lerp(healthBarOriginalColor.g, c.g, normalizedTime);
        c.b = Mathf.Lerp(healthBarOriginalColor.b, c.b, normalizedTime);

        healthBar.color = c;
    }
}
