/*
 * Shows a tutorial message panel that slides in with a chef sprite beside it. The player can
 * dismiss it by click or Escape, and a callback reports the close. Every Open overload funnels
 * into the eight-argument one, which sets text, size and callback and starts AnimateIn. Close or a
 * user dismissal runs AnimateOut, whose completion handler calls the callback and fires the
 * tutorial close trigger. AnimStates tracks the panel, and input counts only once the panel is
 * fully IN; a bouncing arrow can be shown and dismissed on its own.
 */
using UnityEngine;
using System.Collections;

public class TutorialDisplay : MonoBehaviour
{
	/// <summary>
	/// Set in Awake, so other code reaches the last instance to wake.
	/// </summary>
	public static TutorialDisplay Instance { get; private set; }
	
	public GameObject tutorialObject;
	public tk2dTextMesh tutorialTextMesh;
	
	private Collider tutorialCollider;
	
	public tk2dSprite arrow;
	private Transform arrowTransform;
	private Vector3 defaultArrowPosition;
	
	private Hashtable arrowHash = new Hashtable();
	
	/// <summary>
	/// Local resting spot the panel is moved back to after an animated close.
	/// </summary>
	private Vector3 defaultPosition = new Vector3(0f, -1.6f, 0f);
	/// <summary>
	/// Read from the panel's sliced sprite in Awake; used when an Open overload gives no size.
	/// </summary>
	private Vector2 defaultDimensions = Vector2.zero;
	/// <summary>
	/// Default end point of the slide-in, in local space.
	/// </summary>
	private Vector3 inPosition = Vector3.zero;
	public float animateInTime = 2f;
	/// <summary>
	/// Start position from the latest Open; AnimateOut and CloseImmediate also send the panel back
	/// here.
	/// </summary>
	private Vector3 outPosition = Vector3.zero;
	private Vector3 defaultOutPosition = new Vector3(0f, -1.6f, 0f);
	public float animateOutTime = 1.5f;
	
	public enum AnimStates
	{
		ANIMATING_IN,
		IN,
		ANIMATING_OUT,
		OUT,
	}
	public AnimStates animState { get; private set; }
	
	private Hashtable iTweenHash = new Hashtable();
	private GameObject myGameObject;
	/// <summary>
	/// Set per Open; when false, only code calling Close or CloseImmediate can close the panel.
	/// </summary>
	private bool canUserClose = true;
	
	private Tutorial.TutorialDisplayCompleteDelegate currentCallback;
	private Tutorial.TutorialID stateForMessage; // stored in case we need to evaluate it on completion.
	
	/// <summary>
	/// When set, AnimateIn and AnimateOut skip motion and jump to their completion states, and the
	/// panel is not moved to defaultPosition on close.
	/// </summary>
	private bool dontAnimateOut;
	
	// the chef
	public tk2dSprite chefSprite;
	/// <summary>
	/// Chef's off-screen x from its scene position in Awake; AnimateOut and CloseImmediate return
	/// it there.
	/// </summary>
	private float chefOutPosX;
	
	/// <summary>
	/// Also true during both animations, so Update checks for IN separately before dismissing.
	/// </summary>
	public bool isTutorialOpen { get { return (animState != AnimStates.OUT); } }
	
	private void Awake()
	{
		TutorialDisplay.Instance = this;
		myGameObject = gameObject;
		
		arrowTransform = arrow.transform;
		defaultArrowPosition = arrowTransform.position;
		
		animState = AnimStates.OUT;
		if (tutorialObject)
		{
			tutorialObject.transform.localPosition = defaultPosition;
			iTween.Init(tutorialObject);
		}
		
		tutorialTextMesh.maxChars = 128;
		
		arrowHash["easetype"] = iTween.EaseType.linear;
		arrowHash["looptype"] = iTween.LoopType.pingPong;
		arrowHash["speed"] = 1.5f;
		// ignoretimescale keeps the arrow moving while Time.timeScale is zero; each ActivateArrow
		// call clears and refills these entries.
		arrowHash["ignoretimescale"] = true;
		arrowHash["islocal"] = true;
		iTween.Init(arrow.gameObject);
		
		chefOutPosX = chefSprite.transform.position.x;
		defaultDimensions = tutorialObject.GetComponentInChildren<tk2dSlicedSprite>().dimensions;
	}
	
	private void Update()
	{
		if (isTutorialOpen)
		{
			// A press while the panel is still animating is ignored, not queued.
			if( Input.GetButtonDown("Fire1") || Input.GetKeyDown(KeyCode.Escape) )
			{
				if (animState == AnimStates.IN)
				{
					UserDismiss();
				}
			}
		}
	}
	
	public void Open(string tutorialText, Tutorial.TutorialID inStateForMessage)
	{
		Open(tutorialText, inStateForMessage, inPosition, defaultOutPosition, true, false, null);
	}
	
	public void Open(string tutorialText, Tutorial.TutorialID inStateForMessage, bool allowUserToClose, bool dontAnimateOut)
	{
		Open(tutorialText, inStateForMessage, inPosition, defaultOutPosition, allowUserToClose, dontAnimateOut, null);
	}
	
	public void Open(string tutorialText, Tutorial.TutorialID inStateForMessage, bool allowUserToClose, bool dontAnimateOut, Tutorial.TutorialDisplayCompleteDelegate callback)
	{
		Open(tutorialText, inStateForMessage, inPosition, defaultOutPosition, allowUserToClose, dontAnimateOut, callback);
	}
	
	public void Open(string tutorialText, Tutorial.TutorialID inStateForMessage, Vector3 endPosition, bool allowUserToClose, bool dontAnimateOut)
	{
		Open(tutorialText, inStateForMessage, endPosition, defaultOutPosition, allowUserToClose, dontAnimateOut, null);
	}
	
	public void Open(string tutorialText, Tutorial.TutorialID inStateForMessage, Vector3 endPosition, Vector3 startPosition, bool allowUserToClose, bool inDontAnimateOut, Tutorial.TutorialDisplayCompleteDelegate callback)
	{
		Open(tutorialText, inStateForMessage, endPosition, startPosition, allowUserToClose, inDontAnimateOut, defaultDimensions, callback);
	}
	
	public void Open(string tutorialText, Tutorial.TutorialID inStateForMessage, Vector3 endPosition, Vector3 startPosition, bool allowUserToClose, bool inDontAnimateOut, Vector2 Dimensions, Tutorial.TutorialDisplayCompleteDelegate callback)
	{
		outPosition = startPosition;
		// Reopening over a visible or moving panel snaps it to the new start position before the
		// slide-in restarts.
		if (animState != AnimStates.OUT)
		{
			// if we're in the middle of animating, set the position so the animation comes from
			// the current location.
			tutorialObject.transform.localPosition = outPosition;
		}
		
		tutorialObject.GetComponentInChildren<tk2dSlicedSprite>().dimensions = Dimensions;

		tutorialTextMesh.text = tutorialText;
		tutorialTextMesh.Commit();
		
		canUserClose = allowUserToClose;
		
		// Replaces any pending callback; the replaced one is never called.
		currentCallback = callback;
		stateForMessage = inStateForMessage;
		
		AnimateIn(endPosition);
		
		// Stored after AnimateIn runs. AnimateIn therefore uses the value left by the previous
		// Open, or cleared by CloseImmediate, while this value governs the next close.
		dontAnimateOut = inDontAnimateOut;
	}
	
	public void CloseImmediate()
	{
		if(!isTutorialOpen)
		{
			return;
		}
		
		iTween.Stop(tutorialObject);
		tutorialObject.transform.position = outPosition;
		
		// chef
		iTween.Stop(chefSprite.gameObject);
		chefSprite.gameObject.transform.position = new Vector3(chefOutPosX, chefSprite.transform.position.y, chefSprite.transform.position.z);
		
		animState = AnimStates.OUT;
		dontAnimateOut = false;
		
		if (currentCallback != null)
		{
			// Reports the close with the stored ID. Unlike AnimateOutComplete, it leaves the
			// callback assigned and does not fire the tutorial close trigger.
			currentCallback(stateForMessage);
		}		
	}

	
	public void Close()
	{
		if (animState == AnimStates.ANIMATING_OUT || animState == AnimStates.OUT)
			return;
		
		// From ANIMATING_IN, this cuts the slide-in short and starts the slide-out from wherever
		// the panel is.
		AnimateOut();
	}
	
	private void UserDismiss()
	{
		if(canUserClose)
		{
			Close();
		}
	}
	
	private void AnimateIn(Vector3 endPosition)
	{
		// A tween still running from an earlier open or close is stopped so it cannot fight the
		// new motion or fire its completion late.
		if (animState == AnimStates.ANIMATING_IN || animState == AnimStates.ANIMATING_OUT)
		{
			iTween.Stop(tutorialObject);
		}

		if (dontAnimateOut)
		{
			AnimateInComplete();
			return;
		}
		
		animState = AnimStates.ANIMATING_IN;
		
		iTweenHash.Clear();
		iTweenHash[ "position" ] = endPosition;
		iTweenHash[ "time" ] = animateInTime;
		// easeOutBack overshoots the end position slightly and settles back, over animateInTime
		// seconds even while the game is paused.
		iTweenHash[ "easetype" ] = iTween.EaseType.easeOutBack;
		iTweenHash[ "islocal" ] = true;
		iTweenHash[ "ignoretimescale" ] = true;
		iTweenHash[ "oncomplete" ] = "AnimateInComplete";
		iTweenHash[ "oncompletetarget" ] = myGameObject;
		iTween.MoveTo(tutorialObject, iTweenHash);
		
		iTweenHash.Clear();
		// The offset is the panel's half-width plus the chef's, so the chef ends beside the
		// panel's left edge. For example, extents 2 and 0.5 put its centre 2.5 units left of the
		// panel's centre, 0.1 lower in z. It arrives in 0.25 s, long before the panel settles.
		float offset = tutorialObject.GetComponentInChildren<tk2dSlicedSprite>().GetBounds().extents.x + (chefSprite.GetBounds().extents.x);
		iTweenHash[ "position" ] = new Vector3(endPosition.x - offset, chefSprite.transform.position.y, endPosition.z - 0.1f);
		iTweenHash[ "time" ] = 0.25;
		iTweenHash[ "easetype" ] = iTween.EaseType.linear;
		iTweenHash[ "islocal" ] = true;
		iTweenHash[ "ignoretimescale" ] = true;
		iTween.MoveTo(chefSprite.gameObject, iTweenHash);
	}
	
	private void AnimateInComplete()
	{
		animState = AnimStates.IN;
	}
	
	private void AnimateOut()
	{
		if (animState == AnimStates.ANIMATING_IN || animState == AnimStates.ANIMATING_OUT)
		{
			iTween.Stop(tutorialObject);
		}
		
		if (dontAnimateOut)
		{
			AnimateOutComplete();
			return;
		}
		
		animState = AnimStates.ANIMATING_OUT;
		
		iTweenHash.Clear();
		// The panel returns to the latest Open's start position, not to defaultPosition;
		// AnimateOutComplete moves it there afterwards.
		iTweenHash[ "position" ] = outPosition;
		iTweenHash[ "time" ] = animateOutTime;
		iTweenHash[ "easetype" ] = iTween.EaseType.linear;
		iTweenHash[ "islocal" ] = true;
		iTweenHash[ "ignoretimescale" ] = true;
		iTweenHash[ "oncomplete" ] = "AnimateOutComplete";
		iTweenHash[ "oncompletetarget" ] = myGameObject;
		iTween.MoveTo(tutorialObject, iTweenHash);
		
		iTweenHash.Clear();
		iTweenHash[ "position" ] = new Vector3(chefOutPosX, chefSprite.transform.position.y, chefSprite.transform.position.z);
		iTweenHash[ "time" ] = animateOutTime;
		iTweenHash[ "easetype" ] = iTween.EaseType.linear;
		iTweenHash[ "islocal" ] = true;
		iTweenHash[ "ignoretimescale" ] = true;
		iTween.MoveTo(chefSprite.gameObject, iTweenHash);
	}
	
	private void AnimateOutComplete()
	{
		animState = AnimStates.OUT;
		if (!dontAnimateOut)
		{
			// Skipped in no-animation mode, so the panel stays where it was shown.
			tutorialObject.transform.localPosition = defaultPosition;
		}
		
		// call the callback to notify of close
		if(currentCallback != null)
		{
			// be careful about nesting callbacks, copy the callback delegate here in case it nests another callback message somewhere.
			Tutorial.TutorialDisplayCompleteDelegate tempCallback = currentCallback;
			// Cleared before the call so that a callback opening the next message keeps its own
			// new callback instead of having it wiped.
			currentCallback = null;
			tempCallback(stateForMessage);
		}
		
		// Fires the tutorial close trigger after the callback has run.
		if(stateForMessage != null)
		{
			ZombieTossTutorial.Instance.Trigger(ZombieTossTutorial.Instance.OnMessageCloseTrigger);
		}
	}
	
	public void ActivateArrow(Vector3 arrowPosition, Quaternion arrowRotation, float bounceAmount)
	{
		ActivateArrow(arrowPosition, arrowRotation, bounceAmount, iTween.LoopType.pingPong);
	}
	
	public void ActivateArrow(Vector3 arrowPosition, Quaternion arrowRotation, float bounceAmount, iTween.LoopType loopType)
	{
		arrowHash.Clear();
		if (!arrow.gameObject.active)
			arrow.gameObject.SetActiveRecursively(true);
		
		// Keeps the arrow's own z, so only its on-screen position changes.
		arrowTransform.position = new Vector3(arrowPosition.x, arrowPosition.y, arrowTransform.position.z);
		arrowTransform.rotation = arrowRotation;
		
		// The bounce target is bounceAmount along the arrow's rotated up axis from the new
		// position. Ping-pong looping swings back and forth between the two; for example, 0.2
		// moves it 0.2 units each way.
		Vector3 bounce = arrowTransform.localPosition + arrowTransform.transform.up * bounceAmount;
		arrowHash["position"] = bounce;
		arrowHash["looptype"] = loopType;
		arrowHash["easetype"] = iTween.EaseType.linear;
		arrowHash["speed"] = 0.45f;
		arrowHash["ignoretimescale"] = true;
		arrowHash["islocal"] = true;
		iTween.MoveTo(arrow.gameObject, arrowHash);
	}
	
	public void ActivateArrow(Vector3[] path, Quaternion arrowRotation, float bounceAmount, iTween.LoopType loopType)
	{
		// A null or empty path leaves the arrow as it is.
		if (path == null || path.Length <= 0)
			return;
		
		arrowHash.Clear();
		if (!arrow.gameObject.active)
			arrow.gameObject.SetActiveRecursively(true);
		
		// The arrow starts at the first path point; iTween gets both the path and the bounce
		// target.
		arrowTransform.position = new Vector3(path[0].x, path[0].y, arrowTransform.position.z);
		arrowTransform.rotation = arrowRotation;
		
		Vector3 bounce = arrowTransform.localPosition + arrowTransform.transform.up * bounceAmount;
		arrowHash["position"] = bounce;
		arrowHash["path"] = path;
		arrowHash["looptype"] = loopType;
		arrowHash["easetype"] = iTween.EaseType.linear;
		arrowHash["speed"] = 1.5f;
		arrowHash["ignoretimescale"] = true;
		arrowHash["islocal"] = true;
		iTween.MoveTo(arrow.gameObject, arrowHash);
	}
	
	public void DismissArrow()
	{
		iTween.Stop(arrow.gameObject);
		// Returns the arrow to its Awake position; it stays active and visible.
		arrowTransform.position = defaultArrowPosition;
	}
}
