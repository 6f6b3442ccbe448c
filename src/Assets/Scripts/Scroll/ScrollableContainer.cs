using UnityEngine;
using System.Collections.Generic;
public class ScrollableContainer : MonoBehaviour
{
    protected enum ScrollState { Stopped, ButtonDown, Selected, Dragging, Decelerating, DeceleratingAtEnd, ResumeDragging};
    protected enum InputState { None, Began, Continued, Ended }
    protected const int TOTAL_VELOCITY_SAMPLE_COUNT = 3;
    protected const float SCROLL_DECELERATION_MIN_SPEED = 20f;   //  the deceleration stops when this speed is reached
    protected const float SPRITE_COLLECTION_TARGET_HEIGHT = 640f;
    
    protected const float SPRITE_COLLECTION_ORTHO_SIZE = 1f;

    protected ScrollState state;

    public string buttonLayer = "GUI";
    public Camera scrollingCamera;
    public float minDistanceToActivateScroll = 10f;
    public float buttonTouchDelay = 0.08f;           //  wait this long before activating a button that was touched
    public float endBounceReturnTime = 0.25f;   //  Takes this long for the "empty space" at the end of the list to return to normal
    public float maxScrollSpeed = 750f;         //  The speed to allow the list to slide after we let go.  Capped so the user doesn't reach the end of the list while scrolling so fast.
    public float scrollDecelerationTime = 2f;   //  After scrolling and letting go, the list coasts to a stop in this much time
    public float scrollDecelerationAtEndTime = .25f;   //  The same idea as above, but presumably a much quicker deceleration when you're already outside the end of the list.
    public bool useCustomArea = false;
    public Vector3 customAreaUpperLeft;
    public Vector3 customAreaBottomRight;

    public ContainedObject containedObjectPrefab;
    public bool scrollHorizontally = false;
    protected ContainedObject[] containedObjects;
    protected float pixelsToMeters;
    protected float scrollPosition;
    protected float pastEndPixels;      //  How many pixels the camera is currently past the end of the list.  Used so we can do the bounce-back effect at the beginning and end of the list
    protected bool bounceBackStarted;  //  Only used when going back from the end bounce
    protected float bounceBackStartTime;
    protected float initialPastEndPixels;
    protected float deltaTouch;         //  How far the most recent touch has moved during it's lifetime
    protected ScrollableButton activeButton;
    protected int uiLayerMask;

    protected float touchDelayTimer;  //  Don't re-enable the button until this timer has expired
    protected bool touchDelayPassed;  //  Whether we have passed the waiting period for reenabling the buttons

    protected int contentIdx;          //  The index of the content of the object in the 0 position.  Used to wrap the list back around to the beginning
    protected int contentLength;
    protected float endOfContentPixels; //  The scrollPosition that the end of the content will reach
    protected float endOfContentRemainder;
    protected int endOfContentIdx;      //  The contentIdx that will be closest to the endOfContentPixels

    protected float contentSizePixels;
    
    private bool _allowListUpdate = true;
    public bool allowListUpdate
    {
        get { return _allowListUpdate;}
        set
        {
            // Turning updates off also forces Stopped, so coasting does not resume when updates
            // are turned back on.
            _allowListUpdate = value;
            if (!_allowListUpdate)
            {
                state = ScrollState.Stopped;
            }
        }
    }
    protected Queue<float> velocities = new Queue<float>(TOTAL_VELOCITY_SAMPLE_COUNT);
    protected float initialVelocity;
    protected float decelerationStartTime;

    protected Vector3 initialPosition;
    
    protected Rect inputRect;
    
    protected float currentResolutionFactor;
    
    protected Transform myTransform;
    
    protected float pixelLength;
    
    protected Vector2 lastMousePos;
    protected Vector2 mousePos;
    protected float deltaMousePos;
    protected InputState inputState;

    //  Spam filter for multitouch
    protected bool acceptingInput = true;

    protected virtual void Awake()
    {
        myTransform = transform;
        if (!scrollingCamera)
        {
            scrollingCamera = Common.GUICamera();
        }

        // The drag threshold and minimum speed scale with screen height against a 640-pixel
        // target. A 1280-pixel screen gives a factor of 2, so the 10-pixel drag threshold becomes
        // 20.
        currentResolutionFactor = Screen.height/SPRITE_COLLECTION_TARGET_HEIGHT;

        int ourLayer = LayerMask.NameToLayer(buttonLayer);
        uiLayerMask = 1 << ourLayer;
        
        float containerPixelLength;
        
        //  Temps to calc instantiationCount.  This does not take into account the guaranteed extra instantiations we need to do 
        //  to avoid Z-fighting of the receding images
        if(useCustomArea)
        {
            if(scrollHorizontally)
            {
                containerPixelLength = customAreaBottomRight.x * GUIManager.screenScaleFactor - customAreaUpperLeft.x * GUIManager.screenScaleFactor;
            }
            else
            {
                containerPixelLength = customAreaUpperLeft.y * GUIManager.screenScaleFactor - customAreaBottomRight.y * GUIManager.screenScaleFactor;
            }
        }
        else
        {
            containerPixelLength = scrollingCamera.orthographicSize * 2f;
            if (scrollHorizontally)
            {
                containerPixelLength *= scrollingCamera.aspect;
            }            
        }
        // The item height is converted to world units for an orthographic size of 1 at 640 pixels.
        // A 128-pixel item becomes 0.4 units.
        float ourPixelLength = containedObjectPrefab.heightPx * SPRITE_COLLECTION_ORTHO_SIZE * 2f / SPRITE_COLLECTION_TARGET_HEIGHT;

        // Two items are added beyond those needed to fill the area, so partly visible items at
        // both edges are covered while scrolling. A 2-unit area with 0.4-unit items gives 7
        // objects.
        int instantiationCount = Mathf.CeilToInt(containerPixelLength / ourPixelLength) + 2;
        if (useCustomArea)
        {
            // From here the custom area fields hold scaled values, and these are what the gizmo
            // draws.
            customAreaUpperLeft = new Vector3(customAreaUpperLeft.x * GUIManager.screenScaleFactor, customAreaUpperLeft.y * GUIManager.screenScaleFactor, customAreaUpperLeft.z);
            customAreaBottomRight = new Vector3(customAreaBottomRight.x * GUIManager.screenScaleFactor, customAreaBottomRight.y * GUIManager.screenScaleFactor, customAreaBottomRight.z);
            Vector3 convertedTopLeft = scrollingCamera.WorldToScreenPoint(customAreaUpperLeft);
            Vector3 convertedBottomRight = scrollingCamera.WorldToScreenPoint(customAreaBottomRight);
            if (scrollHorizontally)
            {
                pixelLength = convertedBottomRight.x - convertedTopLeft.x;
            }
            else
            {
                pixelLength = convertedTopLeft.y - convertedBottomRight.y;
            }

            // Screen coordinates start at the bottom-left, so the rect starts at the bottom-right
            // corner's y.
            inputRect = new Rect(convertedTopLeft.x, convertedBottomRight.y, convertedBottomRight.x - convertedTopLeft.x, convertedTopLeft.y - convertedBottomRight.y);
        }
        else
        {
            if(scrollHorizontally)
            {
                pixelLength = scrollingCamera.pixelWidth;
            }
            else
            {
                pixelLength = scrollingCamera.pixelHeight;
            }
            inputRect = scrollingCamera.pixelRect;
        }
        // Converts dragged screen pixels into world units for moving the container.
        pixelsToMeters = containerPixelLength / pixelLength;
        contentSizePixels = containedObjectPrefab.heightPx / SPRITE_COLLECTION_TARGET_HEIGHT * Screen.height*GUIManager.screenScaleFactor;

        containedObjects = new ContainedObject[instantiationCount];

        //  Takes the center of the screen and moves it up to where the first one should be
        Vector3 startPosition;
        if(useCustomArea)
        {
            startPosition = customAreaUpperLeft;
        }
        else
        {
            startPosition = new Vector3(-scrollingCamera.orthographicSize * scrollingCamera.aspect, scrollingCamera.orthographicSize, 0);
        }

        if (scrollHorizontally)
        {
            startPosition.x += ourPixelLength;
        }
        else
        {
            startPosition.y -= ourPixelLength;
        }
        for(int i=0; i<instantiationCount; i++)
        {
            containedObjects[i] = Instantiate(containedObjectPrefab, startPosition, Quaternion.identity) as ContainedObject;
            if (scrollHorizontally)
            {
                //  Moving right
                startPosition.x += ourPixelLength * GUIManager.screenScaleFactor;
            }
            else
            {
                //  Moving Down
                startPosition.y -= ourPixelLength*GUIManager.screenScaleFactor;
            }
            containedObjects[i].transform.parent = myTransform;
			containedObjects[i].transform.localScale = Vector3.one;
            containedObjects[i].gameObject.layer = ourLayer;
        }
        initialPosition = myTransform.position;
    }

    // Update is called once per frame
    void Update()
    {
        if(!allowListUpdate)
        {
            return;
        }
        // Input is read before the dispatch, so each handler sees this frame's input.
        UpdateInput();
        switch(state)
        {
            case ScrollState.Stopped:
                UpdateStopped();
                break;

            case ScrollState.ButtonDown:
                UpdateButtonDown();
                break;

            case ScrollState.Selected:
                UpdateSelected();
                break;

            case ScrollState.Dragging:
                UpdateDragging();
                break;
            
            case ScrollState.Decelerating:
                UpdateDecelerating();
                break;

            case ScrollState.DeceleratingAtEnd:
                UpdateDeceleratingAtEnd();
                break;

            case ScrollState.ResumeDragging:
                UpdateResumeDragging();
                break;
        }
    }

    void OnEnable()
    {
        // Each enable starts at the first item with no overscroll.
        Reset();
    }

    protected void Reset()
    {
        contentIdx = 0;
        scrollPosition = 0;
        pastEndPixels = 0;
        UpdateCameraPosition();
        state = ScrollState.Stopped;
    }

    //  Updates mousePos, inputState, and deltaTouch
    protected void UpdateInput()
    {
        if(Input.multiTouchEnabled)
        {
            if(Input.touchCount > 0)
            {
                // Only the first touch drives scrolling.
                Touch curTouch = Input.touches[0];
                switch(curTouch.phase)
                {
                    case TouchPhase.Began:
                        inputState = InputState.Began;
                        break;

                    case TouchPhase.Moved:
                    case TouchPhase.Stationary:
                        inputState = InputState.Continued;
                        break;

                    case TouchPhase.Ended:
                        inputState = InputState.Ended;
                        break;

                    case TouchPhase.Canceled:
                        // A cancelled touch becomes None, which every handler treats as an abort
                        // back to Stopped.
                        inputState = InputState.None;
                        break;
                }
                mousePos = curTouch.position;

                if(scrollHorizontally)
                {
                    // Negated so a drag to the left moves the list the same way an upward drag
                    // does in vertical mode.
                    deltaMousePos = -curTouch.deltaPosition.x;
                }
                else
                {
                    deltaMousePos = curTouch.deltaPosition.y;
                }
            }
            else
            {
                inputState = InputState.None;
                deltaMousePos = 0;
            }
        }
        else
        {
            if(Input.GetMouseButtonDown(0))
            {
                inputState = InputState.Began;
            }
            else if(Input.GetMouseButtonUp(0))
            {
                inputState = InputState.Ended;
            }
            else if(Input.GetMouseButton(0))
            {
                inputState = InputState.Continued;
            }
            else
            {
                inputState = InputState.None;
            }
            mousePos = Input.mousePosition;
            
            if(scrollHorizontally)
            {
                deltaMousePos = -(mousePos - lastMousePos).x;
            }
            else
            {
                deltaMousePos = (mousePos - lastMousePos).y;
            }
        }
        // Updated on every frame, even with no button held, so the mouse delta always covers one
        // frame.
        lastMousePos = mousePos;
    }

    protected void UpdateStopped()
    {
        if(inputState == InputState.Began)
        {
            //  Ignore presses outside the input rect
            if(!inputRect.Contains(mousePos))
            {
                return;
            }

            // The first frame's movement is applied at once and may already switch to Dragging.
            // Otherwise the touch waits in ButtonDown.
            StartTouch();
            Dragged();
            CheckScrollAndButtonActivation();
            if(state == ScrollState.Stopped)
            {
                state = ScrollState.ButtonDown;
            }
        }
        else
        {
            UpdatePastEndPixels();
        }
    }

    protected void StartTouch()
    {
        deltaTouch = 0;
        // A new touch drops any remaining bounce offset and any button found by an earlier probe.
        pastEndPixels = 0;
        velocities.Clear();
        touchDelayPassed = false;
        touchDelayTimer = Time.time + buttonTouchDelay;
        activeButton = null;
        bounceBackStarted = false;
    }

    protected void UpdateButtonDown()
    {
        if(inputState == InputState.None)
        {
            state = ScrollState.Stopped;
        }
        else
        {
            Dragged();
            CheckScrollAndButtonActivation();
            if(inputState == InputState.Ended)
            {
                if(state == ScrollState.Dragging)
                {
                    if(Decelerate())
                    {
                        state = ScrollState.Decelerating;
                    }
                    else
                    {
                        state = ScrollState.Stopped;    
                    }
                }
                else
                {
                    if(ButtonPress(mousePos))
                    {
                        state = ScrollState.Selected;
                    }
                    else
                    {
                        state = ScrollState.Stopped;
                    }
                }
            }
        }
    }
    
    protected void CheckScrollAndButtonActivation()
    {
        // Once the finger moves far enough the touch becomes a scroll, and any button already
        // pressed is released so it will not fire.
        if(Mathf.Abs(deltaTouch) >= minDistanceToActivateScroll * currentResolutionFactor)
        {
            //  We've moved enough to activate the scroll
            if(activeButton)
            {
                activeButton.ButtonUp();
                activeButton = null;
            }
            state = ScrollState.Dragging;
        }
        else if(!touchDelayPassed && Time.time > touchDelayTimer)
        {
            //  We are not moving enough to activate the scroll, so this is a button press
            ButtonProbe(true, mousePos);
            touchDelayPassed = true;
        }
    }

    protected void UpdateSelected()
    {
        // Selected lasts exactly one frame.
        state = ScrollState.Stopped;
    }
    
    protected void UpdateDragging()
    {
        if(inputState == InputState.None)
        {
            state = ScrollState.Stopped;
        }
        else
        {
            Dragged();
            if(inputState == InputState.Ended)
            {
                if(Decelerate())
                {
                    state = ScrollState.Decelerating;
                }
                else
                {
                    state = ScrollState.Stopped;
                }
            }
        }
    }

    protected void UpdateDecelerating()
    {
        // A touch during coasting catches the list. If the first frame already moves past the
        // threshold, dragging resumes. Otherwise ResumeDragging waits, and that state never probes
        // or presses buttons, so a tap that stops the list does not hit a button.
        if(inputState == InputState.Began)
        {
            ResumeDragging();
            if(Mathf.Abs(deltaTouch) >= minDistanceToActivateScroll * currentResolutionFactor)
            {
                //  The user has signaled he wants to start dragging, but his touch began on a button.  This means we have
                //  a button that is 'down'!
                state = ScrollState.Dragging;
            }
            else
            {
                state = ScrollState.ResumeDragging;
            }
            return;
        }
        // Mathf.Lerp clamps its factor, so the velocity falls linearly to 0 over
        // scrollDecelerationTime and stays there. Coasting ends at that time or when the speed
        // drops to the scaled minimum.
        float lerpVal = (Time.time - decelerationStartTime) / scrollDecelerationTime;
        float deltaVelocity = Mathf.Lerp(initialVelocity, 0, lerpVal);
        float deltaPosition = deltaVelocity * Time.deltaTime;

        float newScrollPosition = scrollPosition - deltaPosition;
        if (Time.time - decelerationStartTime < scrollDecelerationTime &&
            Mathf.Abs(deltaVelocity) > SCROLL_DECELERATION_MIN_SPEED*currentResolutionFactor)
        {
            scrollPosition = newScrollPosition;
            
            if(UpdateCameraPosition())
            {
                //  We've moved past the end.  Speed the deceleration up to make the bounce back look good
                state = ScrollState.DeceleratingAtEnd;
                // Hitting an end restarts the deceleration from the current velocity, using the
                // shorter scrollDecelerationAtEndTime.
                initialVelocity = deltaVelocity;
                decelerationStartTime = Time.time;
            }
        }
        else
        {
            state = ScrollState.Stopped;
        }
    }
    
    protected void UpdateDeceleratingAtEnd()
    {
        if(inputState == InputState.Began)
        {
            ResumeDragging();
            state = ScrollState.Dragging;
            return;
        }
        // The velocity reaches 0 after scrollDecelerationAtEndTime, so the minimum-speed check
        // ends this state by then.
        float lerpVal = (Time.time - decelerationStartTime) / scrollDecelerationAtEndTime;
        float deltaVelocity = Mathf.Lerp(initialVelocity, 0, lerpVal);
        float deltaPosition = deltaVelocity * Time.deltaTime;
    
        float newScrollPosition = scrollPosition - deltaPosition;
        if(Time.time - decelerationStartTime < scrollDecelerationTime && Mathf.Abs(deltaVelocity) > SCROLL_DECELERATION_MIN_SPEED*currentResolutionFactor)
        {
            scrollPosition = newScrollPosition;
            UpdateCameraPosition();
        }
        else
        {
            state = ScrollState.Stopped;
        }
    }

    protected void UpdateResumeDragging()
    {
        if(inputState == InputState.None)
        {
            state = ScrollState.Stopped;
        }
        else
        {
            Dragged();
            if(Mathf.Abs(deltaTouch) >= minDistanceToActivateScroll * currentResolutionFactor)
            {
                state = ScrollState.Dragging;
            }
            if(inputState == InputState.Ended)
            {
                if(state == ScrollState.Dragging)
                {
                    if(Decelerate())
                    {
                        state = ScrollState.Decelerating;
                    }
                    else
                    {
                        state = ScrollState.Stopped;    
                    }
                }
                else
                {
                    // Releasing without dragging after catching a moving list only stops it, with
                    // no button press.
                    state = ScrollState.Stopped;
                }
            }
        }
    }

    protected void ResumeDragging()
    {        
        deltaTouch = 0;
        velocities.Clear();
        Dragged();
    }

    //  Do something when the finger has been dragged while touching
    protected void Dragged()
    {
        deltaTouch += deltaMousePos;
        if(velocities.Count == TOTAL_VELOCITY_SAMPLE_COUNT)
        {
            velocities.Dequeue();
        }
        // Samples are in pixels per second, so the fling speed does not depend on frame rate.
        velocities.Enqueue(deltaMousePos / Time.deltaTime);

        scrollPosition -= deltaMousePos;
        UpdateCameraPosition();
    }
    
    //  Returns whether an actual button got pressed
    protected bool ButtonPress(Vector2 position)
    {
        //  We've already probed
        if(activeButton)
        {
            activeButton.QuickButtonPress();
            return true;
        }

        //  We haven't probed yet (never got on a button => milliseconds lag)
        ButtonProbe(false, position);
        return activeButton != null;
    }

    //  Returns whether we will be decelerating instead of stopping
    protected bool Decelerate()
    {
        // The fastest of the last TOTAL_VELOCITY_SAMPLE_COUNT samples is used, so a slow final
        // frame as the finger lifts does not kill the fling. The sign gives the direction.
        initialVelocity = 0;
        foreach(float s in velocities)
        {
            if(Mathf.Abs(s) > Mathf.Abs(initialVelocity))
            {
                initialVelocity = s;
            }
        }
        initialVelocity = Mathf.Clamp(initialVelocity, -maxScrollSpeed, maxScrollSpeed);
        decelerationStartTime = Time.time;
        // Returns false while past the end, even at high speed. The list then stops, and
        // UpdatePastEndPixels runs the bounce-back instead of coasting.
        return (Mathf.Abs(initialVelocity) > SCROLL_DECELERATION_MIN_SPEED*currentResolutionFactor && pastEndPixels == 0);
    }
    
    //  Returns whether we are past the end
    protected bool UpdateCameraPosition()
    {
        bool pastEnd = false;
        int totalIdxDelta = 0;
        //  Keeps the scroll position in bounds, plus moves the container around as necessary
        while(scrollPosition > 0)
        {
            if(contentIdx + totalIdxDelta > 0 )
            {
                //  We aren't on the first object
                scrollPosition -= contentSizePixels;
                totalIdxDelta--;
            }
            else
            {
                //  We are at the top of everything
                pastEnd = true;
                // At the first item the excess is moved into pastEndPixels instead, so scrolling
                // 30 pixels above the top leaves scrollPosition at 0 and pastEndPixels at 30.
                pastEndPixels += scrollPosition;
                scrollPosition = 0;
            }
        }
        while(scrollPosition < -contentSizePixels)
        {
            if(contentIdx + totalIdxDelta < endOfContentIdx)
            {
                scrollPosition += contentSizePixels;
                totalIdxDelta++;
            }
            else
            {
                break;
            }
        }
        // The absolute scroll is -(index * item size) + scrollPosition. When it passes
        // endOfContentPixels, the position is pinned at endOfContentRemainder and the excess
        // becomes overscroll.
        if(-(contentIdx + totalIdxDelta) * contentSizePixels + scrollPosition < endOfContentPixels)
        {
            pastEndPixels += scrollPosition - endOfContentRemainder;
            scrollPosition = endOfContentRemainder;
            pastEnd = true;
        }
        Vector3 pos = initialPosition;

        // Only half of the overscroll moves the list, so it drags at half speed past either end.
        // With 30 pixels past the top it is drawn 15 pixels away from its rest position.
        float positionToAdd = (-scrollPosition - pastEndPixels*.5f) * pixelsToMeters;
        if (scrollHorizontally)
        {
            pos.x -= positionToAdd;
        }
        else
        {
            pos.y += positionToAdd;
        }
        // Reset can reach this before the cached transform is assigned.
        if (myTransform == null)
        {
            myTransform = transform;
        }
        myTransform.position = pos;
        
        UpdateContentIdx(totalIdxDelta);
        if(pastEndPixels != 0)
        {
            pastEnd = true;
        }
        return pastEnd;
    }

    //  Finds and if detected, activates the button that is on the screen coordinates position
    private void ButtonProbe(bool buttonDown, Vector2 pos)
    {
        if(!inputRect.Contains(pos))
        {
            return;
        }

        //  Possible bug workaround: Sometimes the multitouch flag is on when mousepos is 0,0 and nothing has been touched
        if(Input.touchCount < 1 && (Input.multiTouchEnabled))
        {
            return;
        }
        RaycastHit hit;
        Ray ray = scrollingCamera.ScreenPointToRay(pos);
        // Only colliders on buttonLayer within 30 units are hit.
        if(Physics.Raycast(ray, out hit, 30, uiLayerMask))
        {
            ScrollableButton sb = hit.collider.GetComponent<ScrollableButton>();
            activeButton = sb;
            if(sb)
            {
                if(buttonDown)
                {
                    sb.ButtonDown();
                }
                else
                {
                    //  Pressing a button here so we can make it snappy
                    sb.QuickButtonPress();
                    acceptingInput = false;
                }
            }
        }
    }


    //  contentIdx is the index of the content for the containedObject in the 0'th position
    protected virtual void UpdateContentIdx(int delta)
    {
        contentIdx += delta;
    }

    /// <summary>
    /// Derives the end limits from the item count. With contentSizePixels 100, pixelLength 450 and
    /// 10 items: endOfContentPixels is -550, endOfContentIdx is 5 and endOfContentRemainder is -50.
    /// Content shorter than the view clamps to 0, which gives index 0 and remainder 0, so the list
    /// cannot scroll.
    /// </summary>
    protected void SetContentLength(int count)
    {
        contentLength = count;
        endOfContentPixels = -count * contentSizePixels + pixelLength;
        if(endOfContentPixels > 0)
        {
            endOfContentPixels = 0;
        }
        endOfContentIdx = Mathf.FloorToInt(-endOfContentPixels / contentSizePixels);
        endOfContentRemainder = endOfContentPixels - (endOfContentIdx * -contentSizePixels);
    }

    void OnDrawGizmosSelected()
    {
        if(useCustomArea)
        {
            var topRight = new Vector3(customAreaBottomRight.x, customAreaUpperLeft.y, customAreaUpperLeft.z);
            var bottomLeft = new Vector3(customAreaUpperLeft.x, customAreaBottomRight.y, customAreaUpperLeft.z);
            Gizmos.DrawLine(customAreaUpperLeft, topRight);
            Gizmos.DrawLine(customAreaUpperLeft, bottomLeft);
            Gizmos.DrawLine(customAreaBottomRight, bottomLeft);
            Gizmos.DrawLine(customAreaBottomRight, topRight);
        }
    }

    protected void UpdatePastEndPixels()
    {
        if(bounceBackStarted)
        {
            // The lerp factor is clamped, so pastEndPixels reaches exactly 0 after
            // endBounceReturnTime, which ends the bounce.
            float lerpVal = (Time.time - bounceBackStartTime)/ endBounceReturnTime;
            pastEndPixels = Mathf.Lerp(initialPastEndPixels, 0, lerpVal);
            UpdateCameraPosition();
            if(pastEndPixels == 0)
            {
                bounceBackStarted = false;
            }
        }
        else
        {
            if(pastEndPixels != 0)
            {
                // The bounce starts on the first stopped frame that finds overscroll, and its
                // start values are captured once.
                initialPastEndPixels = pastEndPixels;        
                bounceBackStartTime = Time.time;
                bounceBackStarted = true;
            }
        }
    }
}
