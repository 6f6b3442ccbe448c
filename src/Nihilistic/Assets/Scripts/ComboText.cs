/*
 * Shows a short-lived popup made of a combo line, a multiplier and an icon at a given world point.
 * Prepare sets which parts show, clamps the popup inside the main camera view and resets the
 * timer. Update then eases scale and alpha in, holds them, and eases them out, optionally flying
 * the popup toward a HUD gauge or score position near the end. Time runs on real time since
 * startup and is frozen while the game is paused. When the time runs out or the game stops, GoAway
 * hands the popup back to cutManager or removes the component.
 */
using UnityEngine;

public class ComboText : MonoBehaviour
{
	public tk2dTextMesh 	multiplierText;
    public tk2dTextMesh 	comboText;
    public tk2dSprite   	iconSprite;
	public string[]			iconNames;
	
	public float			alphaTransInStart;
	public float			alphaTransInEnd;
	public float			scaleTransInStart;
	public float			scaleTransInEnd;
	public float			transInLifeTime;
	
	public float			waitForTransOutLifeTime;
	/// <summary>
	/// Hold time between the in and out transitions. Prepare sets it, defaulting to
	/// waitForTransOutLifeTime.
	/// </summary>
	float 					inLifeTime;
	
	float					alphaTransOutStart;
	public float			alphaTransOutEnd;
	float					scaleTransOutStart;
	public float			scaleTransOutEnd;
	public float			transOutLifeTime;
	
	[HideInInspector]public CutManager	cutManager;	
	
	[HideInInspector]public string	audioFileNameToPlay;
	
	
	float 					lastFrameTime;
	float					totalTime;
	
	Vector3					startPos;
	bool					multiplierEnabled;
	bool 					voiceTextEnabled;
	bool					goToGauge;
	bool					goToScore;
	
	object 					data;
	
	public object Data
	{
		get
		{ 
			return this.data;
		}
		set
		{ 
			this.data = value;
		}	
	}
	
	public bool GoToScore
	{
		get
		{
			return goToScore;
		}
	}
	
	void Awake()
	{
		totalTime = 0;
		lastFrameTime = Time.realtimeSinceStartup;
		// The out transition starts from the values the in transition ends on.
		alphaTransOutStart = alphaTransInEnd;
		scaleTransOutStart = scaleTransInEnd;
		startPos = Vector3.zero;
		data = null;
	}
	
	public void Prepare (Vector3 pos, bool inMultiplierEnabled, bool inVoiceTextEnabled, bool inGoToGauge, bool inGoToScore, int iconNameIndex)
	{
		Prepare (pos, inMultiplierEnabled, inVoiceTextEnabled, inGoToGauge, inGoToScore, iconNameIndex, waitForTransOutLifeTime);	
	}
	
	public void Prepare (Vector3 pos, bool inMultiplierEnabled, bool inVoiceTextEnabled, bool inGoToGauge, bool inGoToScore, string iconName)
	{
		Prepare (pos, inMultiplierEnabled, inVoiceTextEnabled, inGoToGauge, inGoToScore, iconName, waitForTransOutLifeTime);		
	}
	
	public void Prepare (Vector3 pos, bool inMultiplierEnabled, bool inVoiceTextEnabled, bool inGoToGauge, bool inGoToScore, int iconNameIndex, float lifeTime)
	{
		string iconName = string.Empty;
		
		// Keeps the index inside the array, e.g. 7 with three names becomes 2. With no names the
		// result goes unused, because the lookup below is skipped.
		iconNameIndex = Mathf.Clamp (iconNameIndex, 0, iconNames.Length - 1);
		
		if(iconNames.Length > 0 && iconSprite != null)
		{
			iconName = iconNames[iconNameIndex];	
		}
		
		Prepare (pos, inMultiplierEnabled, inVoiceTextEnabled, inGoToGauge, inGoToScore, iconName, lifeTime);
	}
	
	public void Prepare (Vector3 pos, bool inMultiplierEnabled, bool inVoiceTextEnabled, bool inGoToGauge, bool inGoToScore, string iconName, float lifeTime)
	{		
		this.inLifeTime = lifeTime;
		
		totalTime = 0;
		lastFrameTime = Time.realtimeSinceStartup;
		multiplierEnabled = inMultiplierEnabled;
		voiceTextEnabled = inVoiceTextEnabled;
		goToGauge = inGoToGauge;
		goToScore = inGoToScore;
		
		SetScale (scaleTransOutEnd * 1.25f);
		SetPositionUsingTargetPosition (pos);
		SetAlpha (alphaTransInStart);
		SetScale (scaleTransInStart);
		// Captured after the view clamp, so the fly-out starts from where the popup is actually
		// shown.
		startPos = this.transform.position;
		
		EnableText (true);
		
		iconSprite.spriteId = iconSprite.GetSpriteIdByName(iconName);
		
		// An empty icon name hides the icon object.
		if (string.IsNullOrEmpty (iconName))
		{
			iconSprite.gameObject.SetActiveRecursively (false);	
		}
		else
		{
			iconSprite.gameObject.SetActiveRecursively (true);		
		}
	}
	
	/// <summary>
	/// Each text shows only if its feature flag is on. The component's enabled state follows the
	/// argument, so a disabled popup stops updating.
	/// </summary>
	public void EnableText (bool enableText)
	{
		if(voiceTextEnabled)
		{
			comboText.gameObject.SetActiveRecursively (enableText);
		}
		else
		{
			comboText.gameObject.SetActiveRecursively (false);		
		}
		
		if(multiplierEnabled)
		{
			multiplierText.gameObject.SetActiveRecursively (enableText);
		}
		else
		{
			multiplierText.gameObject.SetActiveRecursively (false);	
		}
		
		iconSprite.gameObject.SetActiveRecursively (enableText);
		
		base.enabled = enableText;
	}
	
	private void GoAway ()
	{
		// With a manager, the popup is handed back to it; otherwise Destroy removes only this
		// component and leaves its GameObject in place.
		if (cutManager != null)
		{
			cutManager.ComboTextDoneCallback (this);
		}
		else
		{
			Destroy (this);	
		}
	}
	
	private void Update ()
	{
		if 		(Game.Instance.isPaused)
		{
			// Moving the reference time forward while paused keeps the paused span out of
			// totalTime.
			lastFrameTime = Time.realtimeSinceStartup;
			return;
		}
		else if (!Game.Instance.GameStarted)
		{
			GoAway(); 
			return;
		}
		
		totalTime += Time.realtimeSinceStartup - lastFrameTime;
		lastFrameTime = Time.realtimeSinceStartup;
		
		if 		(totalTime <= transInLifeTime)			// transition in state
		{
			// A zero-length transition jumps straight to done.
			float percentDone = Mathf.Clamp ((transInLifeTime == 0) ? 1.0f : totalTime / transInLifeTime, 0f, 1f);
		    // Elastic ease: 0 maps to 0 and 1 maps to 1, with overshoot in between. At 0.5 the
		    // value is about 1.05, so the popup briefly grows past its end scale.
		    percentDone = (Mathf.Sin (percentDone * Mathf.PI * (0.2f + 2.5f * percentDone * percentDone * percentDone)) * Mathf.Pow (1f - percentDone, 2.2f) + percentDone) * (1f + (1.2f * (1f - percentDone)));
              
			SetScale (scaleTransInStart + ((scaleTransInEnd - scaleTransInStart) * percentDone));
			SetAlpha (alphaTransInStart + ((alphaTransInEnd - alphaTransInStart) * percentDone));
		}
		else if (totalTime > transInLifeTime + inLifeTime && 
				 totalTime <= transInLifeTime + inLifeTime + transOutLifeTime)
		{
			// Between the end of the in transition and the start of the out transition, no branch
			// runs and the popup holds its last values. Here percentDone runs backwards, from 1
			// when the out transition starts to 0 when it ends, so scale and alpha go from the out
			// start values to the out end values.
			float percentDone = Mathf.Clamp ((transOutLifeTime == 0) ? 1.0f : (transOutLifeTime - (totalTime - (transInLifeTime + inLifeTime))) / transOutLifeTime, 0f, 1f);
			// Only a popup bound for the gauge or the score moves, and only during the last 55
			// percent of the out transition.
			if (goToGauge || goToScore)
			if (percentDone < 0.55f)
			{
				Vector3 destination = Vector3.zero;
				
				if (goToGauge)
				{
					if (GUIManager.Instance.GaugeHudActive ())
					{
						destination = GUIManager.Instance.GetComboGaugePosMainCamera ();
					}
					else
					{
						// If the target HUD is not showing, the destination is the popup's own
						// position, so it is not pulled toward the HUD.
						destination = this.transform.position;
					}
				}
				else
				{
					if (GUIManager.Instance.ScoreHudActive ())
					{
						destination = GUIManager.Instance.GetMeatGaugePosMainCamera ();
					}
 					else
					{
						destination = this.transform.position;
					}
				}
				
				// Keeps the popup at its own depth.
				destination.z = this.transform.position.z;
				
				// Cosine ease from the start position to the destination. The factor is 1 at
				// percentDone 0.55 (start position), 0 at percentDone 0 (destination), and about
				// 0.29 at 0.275.
				Vector3 translation = destination + (startPos-destination) * (1f-Mathf.Cos (percentDone/0.55f * Mathf.PI * 0.5f));
				translation.z = this.transform.position.z;
				this.transform.position = translation;
			}
		    percentDone = (Mathf.Sin (percentDone * Mathf.PI * (0.2f + 2.5f * percentDone * percentDone * percentDone)) * Mathf.Pow (1f - percentDone, 2.2f) + percentDone) * (1f + (1.2f * (1f - percentDone)));
                                      
			SetScale (scaleTransOutEnd + ((scaleTransOutStart - scaleTransOutEnd) * percentDone));
			SetAlpha (alphaTransOutEnd + ((alphaTransOutStart - alphaTransOutEnd) * percentDone));
		}
		else if (totalTime > transInLifeTime + inLifeTime + transOutLifeTime)		// life finished state
		{
			GoAway ();
		}
	}
	
	void SetAlpha (float alpha)
	{
		alpha = Mathf.Clamp01 (alpha);
		
		// Hidden texts are skipped, and Commit is called after each text's color change.
		if(voiceTextEnabled)
		{
			comboText.color = new Color (1.0f, 1.0f, 1.0f, alpha);
			comboText.Commit ();
		}
		if(multiplierEnabled)
		{
			multiplierText.color = new Color (1.0f, 1.0f, 1.0f, alpha);
			multiplierText.Commit ();
		}
		iconSprite.color = new Color (1.0f, 1.0f, 1.0f, alpha);
	}
	
	void SetScale (float scale)
	{
		this.transform.localScale = new Vector3 (scale, scale, scale);
	}
	
	void SetPositionUsingTargetPosition (Vector3 targetPos)
	{
		Camera orthographicCamera = Camera.main;
		
		this.transform.position = targetPos;
		
		float widthOfText = 0;
		float widthOfMultiplier = 0;
		float heightOfText = 0;
		
		if(multiplierEnabled)
		{		
			// calculate the size of the multiplier text
			widthOfMultiplier = multiplierText.mesh.bounds.size.x;	
			// The height comes from the multiplier when it shows, otherwise from the combo text.
			heightOfText = multiplierText.mesh.bounds.size.y;		
		}
		
		if(voiceTextEnabled)
		{
			widthOfText = comboText.mesh.bounds.size.x;
			
			// adjust the height
			if(!multiplierEnabled)
			{
				heightOfText = comboText.mesh.bounds.size.y;
			}
		}
		
		// The combo text is taken to extend right of the pivot and the multiplier left of it. E.g.
		// a text width of 4 and a multiplier width of 2 give a box from x-2 to x+4, centered at
		// x+1.
		Bounds boundsOfText = new Bounds (
			new Vector3 (this.transform.position.x + ((widthOfText - widthOfMultiplier) * 0.5f),
						 this.transform.position.y,
						 this.transform.position.z),
			new Vector3 (widthOfText + widthOfMultiplier, heightOfText, 0));
		
		// Finds the visible world area of the main camera: the top-right screen corner minus the
		// camera center is half the size, so doubling it gives the full size.
		Vector3 topRight = orthographicCamera.ScreenToWorldPoint(new Vector3(orthographicCamera.pixelWidth, orthographicCamera.pixelHeight, 0));
		
		float width = (topRight.x - orthographicCamera.transform.position.x) * 2;
		float height = (topRight.y - orthographicCamera.transform.position.y) * 2;
		
		Vector3 offscreenSize = new Vector3 (width, height, 1);
		
		Bounds worldBounds = new Bounds (orthographicCamera.transform.position, offscreenSize);
		
		Vector3 contain = Vector3.zero;
		
		// Each axis is shifted just enough to bring the overflowing edge back inside, e.g. a view
		// min x of -5 and a text min x of -6 give a shift of +1. The min edge is checked first, so
		// text wider than the view lines up with the left or bottom edge.
		if (worldBounds.min.x > boundsOfText.min.x)
		{
			contain.x = worldBounds.min.x - boundsOfText.min.x;
		}
		else if (worldBounds.max.x < boundsOfText.max.x)
		{
			contain.x = worldBounds.max.x - boundsOfText.max.x;
		}
		
		if (worldBounds.min.y > boundsOfText.min.y)
		{
			contain.y = worldBounds.min.y - boundsOfText.min.y;
		}
		else if (worldBounds.max.y < boundsOfText.max.y)
		{
			contain.y = worldBounds.max.y - boundsOfText.max.y;
		}
		
		this.transform.position += contain;
	}
}
