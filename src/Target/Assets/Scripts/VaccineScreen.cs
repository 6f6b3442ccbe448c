using UnityEngine;

/// <summary>
/// Resurrect prompt with a 10 s countdown. When time runs out it calls DieAlready by itself.
/// </summary>
public class VaccineScreen : MonoBehaviour
{
	public tk2dTextMesh vaccineText;
	
	public tk2dButton useVaccineButton;
	public tk2dButton dieAlreadyButton;
	
	public tk2dTextMesh countdownText;
	
	public tk2dSprite badHand;
	public tk2dSprite goodHand;
	
	private float startTime;
	private int vaccines;
	private float goodHandTime = 2f;
	private float badHandTime = 2f;
	private float maxAnimationTime = 10f;
	
	private Vector3 initialHandScale;
	
	private float startScale = 1.2f;
	private float endScale = 1.225f;
	private float pulseTime = 0.75f;
	
	private float defaultDieButtonXPos;
	
	private void Awake()
	{
		defaultDieButtonXPos = dieAlreadyButton.transform.position.x;
		// startScale is baked into the base scale, so the pulse multiplies it again. With base 1,
		// the hands range from 1.44 to about 1.47.
		initialHandScale = goodHand.scale * startScale;
	}
	
	private void OnEnable()
	{
		// Time.time is scaled time, so the countdown stops while timeScale is 0.
		startTime = Time.time;
		vaccines = Inventory.Instance.GetConsumableQuantity("Resurrect", false, false);
		vaccineText.text = vaccines.ToString();
		vaccineText.Commit();
		
		// position the buttons so the Die button is not offset if the player has no vaccines.
		Vector3 dieButtonPostion = dieAlreadyButton.transform.position;
		
		if (vaccines <= 0)
		{
			// center the die button
			dieButtonPostion.x = 0;
			if (useVaccineButton.gameObject.active)
				useVaccineButton.gameObject.SetActiveRecursively(false);
		}
		else
		{
			// restore button position to the right
			dieButtonPostion.x = defaultDieButtonXPos;
			if (!useVaccineButton.gameObject.active)
				useVaccineButton.gameObject.SetActiveRecursively(true);
		}
		dieAlreadyButton.transform.position = dieButtonPostion;
		
		// reset the hand alpha
		Color handColor = badHand.color;
		handColor.a = 0;
		badHand.color = handColor;
		
		goodHand.scale = initialHandScale;
		badHand.scale = initialHandScale;
	}
	
	private void Update()
	{
		// if maxAnimationTime (10s) has passed, close the screen
		if (startTime + maxAnimationTime < Time.time)
		{
			GUIManager.Instance.DieAlready();
			return;
		}
		
		// fade the bad hand in between goodHandTime and maxAnimationTime - badHandTime
		float fadeVal = (Time.time - startTime - goodHandTime) / (maxAnimationTime - goodHandTime - badHandTime);
		
		// animate the hand scale
		float timeVal = ((Time.time - startTime) % pulseTime) / pulseTime;
		// Every odd 0.75 s period runs backwards, so the scale goes up and back down every 1.5 s.
		int pulseMod = (int)((Time.time - startTime) / pulseTime) % 2;
		if (pulseMod > 0)
			timeVal = 1.0f - timeVal;
		
		float scaleVal = iTween.Ease(iTween.EaseType.easeInElastic, startScale, endScale, timeVal);
		
		// animate the bad hand alpha-in
		Color currColor = badHand.color;
		currColor.a = Mathf.Lerp(0f, 1f, fadeVal);
		badHand.color = currColor;
		
		// animate the hand scale
		goodHand.scale = initialHandScale * scaleVal;
		badHand.scale = initialHandScale * scaleVal;
		
		// update the countdown
		countdownText.text = (maxAnimationTime - Mathf.Round(Time.time - startTime)).ToString();
		countdownText.Commit();
	}
}
