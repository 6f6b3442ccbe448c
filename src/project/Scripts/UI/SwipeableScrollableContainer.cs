/*
 * Vertical scroller driven by touch, or by the mouse only in the editor. It moves the GUI camera
 * instead of the content and uses a small pool of ContainedObject rows. Update dispatches on a
 * state machine. A press inside the camera's rect moves Stopped to ButtonDown. ButtonDown becomes
 * Dragging once the accumulated movement reaches minDistanceToActivateScroll, or Selected on a
 * release over a button. Dragging goes to Decelerating on release when the recent speed is high
 * enough, and Decelerating glides to a stop. UpdateCameraPosition keeps the scroll offset within
 * one row and reports whole-row shifts to the overridable UpdateContentIdx.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ScrollableContainerOrig : MonoBehaviour {
	protected const int TOTAL_VELOCITY_SAMPLE_COUNT = 3;
	protected const float SCROLL_DECELERATION_TIME = 2f;
	protected const float SCROLL_DECELERATION_MIN_SPEED = 5f;
	
	public float minDistanceToActivateScroll = 10f;
	protected enum ScrollState {
		Stopped,
		ButtonDown,
		Selected,
		Dragging,
		Decelerating
	}
	protected ScrollState state;
	
	public Camera scrollingCamera;
	public ContainedObject containedObjectPrefab;
	public float buttonTouchDelay = 0.08f;
	public Vector2 windowSize;
	
	private GameObject myGameObject;
	private Transform myTransform;
	private Rect pixelRect;
	
	protected Transform cameraTransform;
	
	/// <summary>
	/// Holds up to the last three drag speeds in pixels per second, which set the fling speed.
	/// </summary>
	protected Queue<float> velocities = new Queue<float>(TOTAL_VELOCITY_SAMPLE_COUNT);
	protected ContainedObject[] containedObjects;
	protected float cameraHeight;
	protected float pixelsToMeters;
	protected float scrollPosition;
	protected float deltaTouch;
	protected ScrollableButton activeButton;
	protected int uiLayerMask;
	protected float touchDelayTimer;
	protected bool touchDelayPassed;
	protected int contentIdx;
	protected float avgVelocity;
	protected float decelerationStartTime;
	protected bool acceptingInput = true;
	protected Vector2 lastMousePos;
	
	protected virtual void Awake() {
		int uiLayerIndex = LayerMask.NameToLayer("GUI");
		// The mask has only the "GUI" layer bit set; ButtonProbe uses it for raycasts.
		uiLayerMask = 1 << uiLayerIndex;
		
		myGameObject = gameObject;
		myTransform = transform;
		
		scrollingCamera = Common.GUICamera();
		scrollingCamera.orthographic = true;
		
		cameraHeight = scrollingCamera.orthographicSize*2f;
		// The formula treats the screen as 640 pixels tall. cameraHeight/(640*size) equals 2/640,
		// because orthographicSize cancels out, so a 100 px row spans 0.3125 units.
		pixelsToMeters = cameraHeight / (640f * scrollingCamera.orthographicSize);

		cameraTransform = scrollingCamera.transform;
		// The pool is capped at two rows here.
		CreateListPieces(2);
	}
	
	private void CreateListPieces(int elementCount) {
		// The row count is the number of rows needed to cover the window height plus two spares,
		// capped at elementCount.
		int pieceCount = Mathf.Min(Mathf.CeilToInt(windowSize.y / pixelsToMeters / Mathf.Min(containedObjectPrefab.heightPx, 1f))+2, elementCount);
		print("items: "+pieceCount+" windowSize.y: "+windowSize+" pixelsToMeters: "+pixelsToMeters + "heightPx: "+containedObjectPrefab.heightPx);
		containedObjects = new ContainedObject[pieceCount];
		
		Vector3 pos = myTransform.position;
		// The first row is placed one row height below the container, and each following row one
		// more row height down.
		pos.y-=(containedObjectPrefab.heightPx * pixelsToMeters);
		for(int i=0; i<pieceCount; i++) {
			containedObjects[i] = Instantiate(containedObjectPrefab, pos, Quaternion.identity) as ContainedObject;
			pos.y-=(containedObjectPrefab.heightPx * pixelsToMeters);
			containedObjects[i].gameObject.layer = myGameObject.layer;
		}
	}
	
	/* ==== Update ==== */
	
	private void Update() {
		switch(state) {
		case ScrollState.Stopped:		UpdateStopped();		break;
		case ScrollState.ButtonDown:	UpdateButtonDown();		break;
		case ScrollState.Selected:		UpdateSelected();		break;
		case ScrollState.Dragging:		UpdateDragging();		break;
		case ScrollState.Decelerating:	UpdateDecelerating();	break;
		}
	}
	
	private void OnEnable() {
		Reset ();
	}
	
	protected void Reset() {
		contentIdx = 0;
		scrollPosition = 0;
		UpdateCameraPosition();
		state = ScrollState.Stopped;
	}
	
	/* ==== Stopped ==== */
	
	protected void UpdateStopped() {
		if(Input.touchCount > 0) {
			Touch theTouch = Input.touches[0];
			if(theTouch.phase == TouchPhase.Began) {
				// Touches outside the camera's pixel rect do not start a scroll.
				if(!scrollingCamera.pixelRect.Contains(theTouch.position)) {
					return;
				}
				StartTouch();
				state = ScrollState.ButtonDown;
			}
		} else if(Application.isEditor && Input.GetMouseButtonDown(0)) {
			if(!scrollingCamera.pixelRect.Contains(Input.mousePosition)) {
				return;
			}
			StartTouch();
			lastMousePos = Input.mousePosition;
			state = ScrollState.ButtonDown;
		}
	}
	
	protected void StartTouch() {
		deltaTouch = 0f;
		velocities.Clear();
		touchDelayPassed = false;
		// A button is shown as pressed only after buttonTouchDelay seconds without scrolling, so
		// quick drags do not light up buttons.
		touchDelayTimer = Time.time + buttonTouchDelay;
		activeButton = null;
	}
	
	/* ==== Button Down ==== */
	
	protected void UpdateButtonDown() {
		if(Input.touchCount > 0) {
			Touch theTouch = Input.touches[0];
			// Stationary counts here too, so the delay timer and the button probe keep running
			// while the finger rests.
			if(theTouch.phase == TouchPhase.Moved || theTouch.phase == TouchPhase.Stationary) {
				Dragged(theTouch.deltaPosition.y);
				CheckScrollAndButtonActivation(Input.touches[0].position);
			} else if(theTouch.phase == TouchPhase.Ended) {
				// A release before scrolling starts presses the held button or a freshly raycast
				// one. Selected has no update logic, so only Reset returns the list to Stopped.
				if(ButtonPress(theTouch.position)) {
					state = ScrollState.Selected;
				} else {
					state = ScrollState.Stopped;
				}
			} else {
				state = ScrollState.Stopped;
			}
		} else if(Application.isEditor) {
			if(Input.GetMouseButton(0)) {
				float delta = Input.mousePosition.y - lastMousePos.y;
				lastMousePos = Input.mousePosition;
				Dragged(delta);
				CheckScrollAndButtonActivation(Input.mousePosition);
			} else if(Input.GetMouseButtonUp(0)) {
				if(ButtonPress(Input.mousePosition)) {
					state = ScrollState.Selected;
				} else {
					state = ScrollState.Stopped;
				}
			}
		} else {
			state = ScrollState.Stopped;	
		}
	}
	
	protected void CheckScrollAndButtonActivation(Vector2 position) {
		// Once the finger has moved far enough, any button shown as held is released and the touch
		// becomes a scroll.
		if(Mathf.Abs(deltaTouch) >= minDistanceToActivateScroll) {
			if(activeButton) {
				activeButton.ButtonUp();
				activeButton = null;
			}
			state = ScrollState.Dragging;
		} else if(!touchDelayPassed && Time.time > touchDelayTimer) {
			ButtonProbe(true, position);
			touchDelayPassed = true;
		}
	}
	
	/* ==== Selected ==== */
	
	protected void UpdateSelected() {
	}	
	
	/* ==== Dragging ==== */
	
	protected void UpdateDragging() {
		if(Input.touchCount > 0) {
			Touch theTouch = Input.touches[0];
			if(theTouch.phase == TouchPhase.Moved || theTouch.phase == TouchPhase.Stationary) {
				Dragged(theTouch.deltaPosition.y);
			} else if(Decelerate()) {
				state = ScrollState.Decelerating;
			} else {
				state = ScrollState.Stopped;
			}
		} else if(Application.isEditor && Input.GetMouseButton(0)) {
			float delta = Input.mousePosition.y - lastMousePos.y;
			lastMousePos = Input.mousePosition;
			Dragged(delta);
		} else if(Decelerate()) {
			state = ScrollState.Decelerating;
		} else {
			state = ScrollState.Stopped;
		}
	}
	
	/* ==== Decelerating ==== */
	
	protected void UpdateDecelerating() {
		if(Input.touchCount > 0) {
			Touch theTouch = Input.touches[0];
			// A new touch during the glide catches the list and switches back to dragging with
			// fresh speed samples.
			if(theTouch.phase == TouchPhase.Began) {
				velocities.Clear();
				state = ScrollState.Dragging;
				return;
			} else if(theTouch.phase == TouchPhase.Moved || theTouch.phase == TouchPhase.Stationary) {
				velocities.Clear();
				state = ScrollState.Dragging;
				UpdateDragging();
				return;
			}
		} else if(Application.isEditor && Input.GetMouseButton(0)) {
			if(Input.GetMouseButtonDown(0)) {
				velocities.Clear();
				state = ScrollState.Dragging;
				return;	
			}
			velocities.Clear();
			state = ScrollState.Dragging;
			UpdateDragging();
		}
		
		// Speed falls linearly from avgVelocity to zero over SCROLL_DECELERATION_TIME. At
		// avgVelocity 400 px/s the speed is 200 px/s after 1 s, and gliding stops once it drops to
		// 5 or below, at 1.975 s.
		float decelerateProgress = (Time.time-decelerationStartTime)/SCROLL_DECELERATION_TIME;
		float velocity = Mathf.Lerp(avgVelocity, 0, decelerateProgress);
		float drift = velocity * Time.deltaTime;
		// The drift is subtracted because scrollPosition moves opposite to the finger, matching
		// Dragged.
		float scrollTarget = scrollPosition - drift;
		
		if((Time.time-decelerationStartTime) < SCROLL_DECELERATION_TIME && Mathf.Abs(velocity) > SCROLL_DECELERATION_MIN_SPEED) {
			scrollPosition = scrollTarget;
			UpdateCameraPosition();
		} else {
			state = ScrollState.Stopped;
		}
	}
	
	/* ==== Interaction ==== */
	
	protected void Dragged(float delta) {
		deltaTouch+=delta;
		
		if(velocities.Count == TOTAL_VELOCITY_SAMPLE_COUNT) {
			velocities.Dequeue();
		}
		
		// Each sample is this frame's movement over the frame time, so 12 px at 0.016 s gives 750
		// px/s.
		velocities.Enqueue(delta/Time.deltaTime);
		scrollPosition-=delta;
		UpdateCameraPosition();
	}
	
	protected bool ButtonPress(Vector2 position) {
		if(activeButton) {
			// A button already held from the delayed probe completes its press without a new
			// raycast.
			activeButton.QuickButtonPress();
			return true;
		} else {
			ButtonProbe(false, position);
			return activeButton != null;	
		}
	}
	
	protected bool Decelerate() {
		float totalVelocity = 0f;
		foreach(float velocity in velocities) {
			totalVelocity+=velocity;
		}
		
		// The average of up to three samples sets the fling speed, and the glide start time is
		// recorded here.
		avgVelocity = totalVelocity/velocities.Count;
		decelerationStartTime = Time.time;
		return Mathf.Abs(avgVelocity) > SCROLL_DECELERATION_MIN_SPEED;
	}
	
	protected void UpdateCameraPosition() {
		int delta = 0;
		// These loops wrap scrollPosition into [-heightPx, 0) and count the rows crossed. With
		// heightPx 100, a position of 30 becomes -70 with delta -1, and -250 becomes -50 with
		// delta +2.
		while(scrollPosition > -containedObjectPrefab.heightPx) {
			scrollPosition-=containedObjectPrefab.heightPx;
			delta--;
		}
		
		while(scrollPosition < -containedObjectPrefab.heightPx) {
			scrollPosition+=containedObjectPrefab.heightPx;
			delta++;
		}
		
		Vector3 camPos = cameraTransform.position;
		// The camera's y follows the wrapped offset in world units, so the rows appear to move
		// while the pooled objects stay in place.
		camPos.y = scrollPosition*pixelsToMeters;
		cameraTransform.position = camPos;
		
		// This is called even when delta is 0, and overrides decide whether to react.
		UpdateContentIdx(delta);
	}
	
	private void ButtonProbe(bool buttonDown, Vector2 pos) {
		if(!scrollingCamera.pixelRect.Contains(pos)) {
			return;
		}
		
		// On a device, probing needs an active touch.
		if(Input.touchCount < 1 && !Application.isEditor) {
			return;
		}		
		
		RaycastHit hit;
		Ray ray = scrollingCamera.ScreenPointToRay(pos);
		// The ray reaches 30 units on the GUI layer only. A hit without a ScrollableButton sets
		// activeButton to null.
		if(Physics.Raycast(ray, out hit, 30f, uiLayerMask)) {
			ScrollableButton button = hit.collider.GetComponent<ScrollableButton>();
			activeButton = button;
			if(button) {
				if(buttonDown){
					button.ButtonDown();
				} else {
					button.QuickButtonPress();
					acceptingInput = false;
				}
			}
		}
	}
	
	protected virtual void UpdateContentIdx(int delta) {
		// Whole-row shifts accumulate, so contentIdx goes negative when the list is scrolled the
		// other way from its start.
		contentIdx += delta;	
	}
}
