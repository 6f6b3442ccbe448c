/*
 * Animates a grinder: a progress bar clipped to a percentage, and a spinning handle with a
 * motion-blur overlay. Each AnimateBar call tweens the bar from its current fill to the new target
 * and adds one speed step to the handle. It then restarts a one-second ease-out tween of that
 * speed down to zero. On every frame of that tween, the handle rotates by speed times frame time
 * and the blur alpha follows the speed. Bar tweens run on this object and handle tweens on the
 * handle object, so each can be stopped without the other.
 */
using UnityEngine;
using System.Collections;

public class MeatGrinderAnimator : MonoBehaviour {
	
	public ClippedProgressBar	grinderBar;
	public tk2dSprite			grinderHandle;
	public tk2dSprite			grinderHandleBar;
	public tk2dSprite			grinderBlur;
	
	private Hashtable		barHash = new Hashtable();
	private Hashtable		handleHash = new Hashtable();
	
	public float barSpeed = 0.2f;
	
	/// <summary>
	/// Added to the handle's rotation speed on each AnimateBar call; quick repeated calls stack
	/// before the slowdown drains them.
	/// </summary>
	public float handleSpeedStep = 1f;
	/// <summary>
	/// Blur thresholds in multiples of the speed step; Awake turns them into absolute speeds.
	/// </summary>
	public float blurStartSteps = 1.5f;
	public float blurFullSteps = 4.0f;
	public bool manualRotate = true;
	private float desiredBarPercentage;
	/// <summary>
	/// Last fill actually shown, so an interrupted tween's successor starts from where the bar
	/// stopped.
	/// </summary>
	private float barPercentage;
	
	private float currentHandleSpeed;
	private float blurStartSpeed;
	private float blurFullSpeed;
	
	private GameObject		myGameObject;
	private GameObject		grinderHandleGO;
	private Transform		grinderHandleTransform;
	private Transform		grinderHandleBarTransform;
	private Quaternion		grinderHandleBarRotation;
	
	private bool			isHandleAnimating = false;
	
	private void Awake()
	{
		myGameObject = gameObject;
		grinderHandleGO = grinderHandle.gameObject;
		
		iTween.Init(myGameObject);
		iTween.Init(grinderHandleGO);
		
		// Read once here, so changing barSpeed after Awake has no effect; a speed rather than a
		// time makes larger fill changes take longer.
		barHash["speed"] = barSpeed;
		barHash["easetype"] = iTween.EaseType.linear;
		barHash["onupdate"] = "OnAnimUpdate";
		barHash["onupdatetarget"] = myGameObject;
		barHash["oncomplete"] = "OnAnimComplete";
		barHash["oncompletetarget"] = myGameObject;
		
		handleHash["easetype"] = iTween.EaseType.easeOutQuad;
		handleHash["to"] = 0f;
		handleHash["onupdate"] = "OnHandleUpdate";
		handleHash["onupdatetarget"] = myGameObject;
		handleHash["oncomplete"] = "OnHandleComplete";
		handleHash["oncompletetarget"] = myGameObject;
		
		grinderHandleTransform = grinderHandle.transform;
		grinderHandleBarTransform = grinderHandleBar.transform;
		// Re-applied after each handle rotation, holding the handle bar at its starting world
		// rotation.
		grinderHandleBarRotation = grinderHandleBarTransform.rotation;
		
		blurStartSpeed = blurStartSteps * handleSpeedStep;
		// With the defaults (step 1, start 1.5, full 4), blur starts above speed 1.5 and is fully
		// opaque at 4.
		blurFullSpeed = blurFullSteps * handleSpeedStep;
		SetBlurAlpha(0);
	}
	
	private void OnDisable()
	{
		if (gameObject)
			iTween.Stop(gameObject);
	}
	
	public void SetBar(float percentage)
	{
		if (!myGameObject)
			return;
		
		iTween.Stop(myGameObject);
		
		desiredBarPercentage = percentage;
		
		// Jumps straight to the value with no tween and no handle spin.
		barPercentage = desiredBarPercentage;
		grinderBar.ClipBackwards(barPercentage);
	}
	
	public void AnimateBar(float percentage)
	{
		desiredBarPercentage = percentage;
		// Stops the running bar tween before starting the new one, unless the target is unchanged
		// and the handle is at rest.
		if (desiredBarPercentage != barPercentage || isHandleAnimating)
			iTween.Stop(myGameObject);
		
		// Adds to whatever speed the current slowdown has left, so rapid calls spin the handle
		// faster.
		currentHandleSpeed += handleSpeedStep;
		StartHandleSlowdown();
		
		barHash["from"] = barPercentage;
		barHash["to"] = desiredBarPercentage;
		iTween.ValueTo(myGameObject, barHash);
	}
	
	public void RotateHandle(float val)
	{
		grinderHandleTransform.Rotate(new Vector3(0f, 0f, val));
		grinderHandleBarTransform.rotation = grinderHandleBarRotation;
	}
	
	private void StartHandleSlowdown()
	{
		iTween.Stop(grinderHandleGO);
		
		isHandleAnimating = true;
		handleHash["time"] = 1f;
		handleHash["from"] = currentHandleSpeed;
		iTween.ValueTo(grinderHandleGO, handleHash);
	}
	
	private void OnAnimUpdate(float val)
	{
		barPercentage = val;
		grinderBar.ClipBackwards(val);
	}
	
	private void OnAnimComplete()
	{
		
	}
	
	private void OnHandleUpdate(float val)
	{
		currentHandleSpeed = val;
		// Scaling by frame time keeps the turn rate independent of frame rate; the sign fixes the
		// spin direction.
		RotateHandle(-currentHandleSpeed * Time.deltaTime);
		// Mathf.Lerp clamps its factor, so alpha is 0 at or below blurStartSpeed and 1 at or above
		// blurFullSpeed. For example, speed 2 with the defaults gives (2 - 1.5) / 2.5 = 0.2.
		SetBlurAlpha(Mathf.Lerp(0f, 1f, (currentHandleSpeed - blurStartSpeed) / (blurFullSpeed - blurStartSpeed)));
	}
	
	private void OnHandleComplete()
	{
		isHandleAnimating = false;
	}
	
	private void SetBlurAlpha(float alpha)
	{
		if (!grinderBlur)
			return;
		
		// Skips the colour write when alpha is unchanged, as on most frames while the handle is
		// slow or still.
		if (alpha == grinderBlur.color.a)
			return;
		
		Color blurColor = grinderBlur.color;
		blurColor.a = alpha;
		grinderBlur.color = blurColor;
	}
}
