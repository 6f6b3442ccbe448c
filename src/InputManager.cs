using System.Collections.Generic;

using UnityEngine;

/// <summary>
/// Input manager manages all the different touch inputs and 
/// contains methods for their retrieval. Direct reference should
/// not be used because this class inherits from MonoBehaviour and thus manages its
/// own instance with the method Awake.
/// </summary>
public class InputManager : MonoBehaviour
{
    /// <summary>
    /// Set in Awake, so the most recently awakened instance wins.
    /// </summary>
    public static InputManager Instance;
    /// <summary>
    /// Static, so it is shared across instances. While it is false, Update freezes every value and
    /// isActiveTouch reports false.
    /// </summary>
    private static bool _inputEnabled = true;
    public static bool InputEnabled
    {
        get { return _inputEnabled; }
        set { _inputEnabled = value; }
    }

    private Camera uiCamera;
    //HACK: A couple of global variables to handle the timing of touches
    public float cacheTime = 0.05f;
    /// <summary>
    /// Velocities are divided by screen size, so this is a fraction of the screen. For example, 20
    /// px on a 1000 px wide screen gives 0.02.
    /// </summary>
    private float swipeThreshold = 0.02f; 

    //Gets the current velocity, will return 0 unless there are at least two refreshes in one touch
    public Vector3 avgCurrentVelocity { get; private set; }
    /// <summary>
    /// Cleared on release. cachedTouches only expires by age, so avgVelocity outlives the touch by
    /// up to cacheTime.
    /// </summary>
    List<CachedTouch> cachedCurrentTouches = new List<CachedTouch>();
    List<CachedTouch> cachedTouches = new List<CachedTouch>();
    [HideInInspector]
    public float lastInputTime = float.NegativeInfinity;
    Vector2 lastMousePosition = Vector2.zero;
    public Vector3 avgVelocity { get; private set; }
    public float swipeDistance { get; private set; }
    public Vector3 lastSwipeVelocity { get; private set; }

    public Vector3 uiDelta { get; private set; }
    /// <summary>
    /// The drag boolean will return true if there is a currently active touch and there is a properly cut
    /// (large enough movement) have occurred
    /// HACK: Right now the boolean doesn't clear until the actual touch has ended
    /// </summary>
    public bool isDrag { get; private set; }

    /// <returns>If an input is valid or not; generally for determining if a click has occurred.</returns>
    public bool allowButtonPress
    {
        get { return avgVelocity.magnitude < swipeThreshold; }
    }

    /// This method will tell us whether the player is currently, pressing the mouse button
    public bool isActiveTouch
    {
        get { return Input.GetButton("Fire1") && InputEnabled; }
    }

    void Awake()
    {
        Instance = this;
        uiCamera = Common.GUICamera();
    }


    void Update()
    {
        if (!InputEnabled)
        {
            return;
        }
        if (cachedCurrentTouches.Count > 0)
        {
            // Uses the previous frame's velocity. Once true, it stays true until the current-touch
            // list empties.
            isDrag = isDrag || avgCurrentVelocity.magnitude > swipeThreshold;
        }
        else
        {
            isDrag = false;
        }

        // Purging before adding means the new sample is never dropped in the frame it is added. On
        // release the swipe check still sees the held samples.
        PurgeTouches(cacheTime);
        AddTouches();

        avgVelocity = GetAvgVelocity();
        avgCurrentVelocity = GetAvgCurrentVelocity();
        uiDelta = GetUIDelta();
        lastMousePosition = Input.mousePosition;

    }

    void PurgeTouches(float t)
    {
        if (!Input.GetButton("Fire1"))
        {
            // Must run before the clear, because it averages the samples being cleared.
            CheckForSwipe();
            cachedCurrentTouches.Clear();
        }
        else
        {
            // Iterates backwards so RemoveAt does not skip the element after a removed one.
            for (int i = cachedCurrentTouches.Count; i > 0; i--)
            {
                if (cachedCurrentTouches[i - 1].time + cacheTime < Time.time)
                {
                    cachedCurrentTouches.RemoveAt(i - 1);
                }
            }
        }

        for (int i = cachedTouches.Count; i > 0; i--)
        {
            if (cachedTouches[i - 1].time + cacheTime < Time.time)
            {
                cachedTouches.RemoveAt(i - 1);
            }
        }
    }

    void AddTouches()
    {
        if (Input.GetButton("Fire1"))
        {
            // Position comes from the mouse, but the delta only from Input.touches, so mouse-only
            // input records a zero delta.
            var t = new CachedTouch(Time.time, new InputPosition(Input.mousePosition, GetTotalTouchDelta()));

            cachedTouches.Add(t);
            cachedCurrentTouches.Add(t);
            lastInputTime = Time.time;
        }
    }

    Vector2 GetAvgVelocity()
    {
        Vector2 avg = Vector2.zero;
        var distance = 0f;
        for (int i = 0; i < cachedTouches.Count; i++)
        {
            avg += cachedTouches[i].inputPosition.deltaPosition;
        }
        // With a single sample the average is that sample's delta and the distance stays 0.
        if (cachedTouches.Count > 1)
        {
            avg /= (float)cachedTouches.Count;
            var start = cachedTouches[0].inputPosition.position;
            var end = cachedTouches[cachedTouches.Count - 1].inputPosition.position;
            distance = Vector2.Distance(start, end);
        }
        
        // Divided by screen area in pixels squared. For example, 500 px on a 1000x500 screen gives
        // 0.001.
        swipeDistance = distance / (Screen.width * Screen.height);
        avg.x /= Screen.width;
        avg.y /= Screen.height;
        return avg;
    }
    Vector2 GetAvgCurrentVelocity()
    {
        Vector2 avg = Vector2.zero;
        for (int i = 0; i < cachedCurrentTouches.Count; i++)
        {
            avg += cachedCurrentTouches[i].inputPosition.deltaPosition;
        }
        if (cachedCurrentTouches.Count > 1)
        {
            avg /= (float)cachedCurrentTouches.Count;
        }
        avg.x /= Screen.width;
        avg.y /= Screen.height;
        return avg;
    }

    Vector3 GetUIDelta()
    {
        // Both points are projected at half the far clip distance, giving a world-space
        // displacement on the UI camera.
        var dist = uiCamera.farClipPlane / 2f;
        var touchDelta = GetTotalTouchDelta();
        var prev = uiCamera.ScreenToWorldPoint(new Vector3(Input.mousePosition.x + touchDelta.x, Input.mousePosition.y + touchDelta.y, dist));
        var cur = uiCamera.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, dist));

        return cur - prev;

    }

    void CheckForSwipe()
    {
        var swipeVel = GetAvgCurrentVelocity();
        // Fires only on release, and only when the held samples moved faster than the threshold.
        if (swipeVel.magnitude > swipeThreshold)
        {
            lastSwipeVelocity = swipeVel;
            GUIEventManager.swipe(lastSwipeVelocity);
        }
    }

    Vector2 GetTotalTouchDelta()
    {
        Vector2 delta = Vector2.zero;
        foreach (Touch t in Input.touches)
        {
            delta += t.deltaPosition;
        }

        // Averaged over fingers, then x is negated. For example, deltas (4,2) and (2,0) sum to
        // (6,2), halve to (3,1) and return (-3,1).
        if (Input.touchCount > 1)
        {
            delta /= Input.touchCount;
        }
        delta.x = -delta.x;
        return delta;
    }
    
}

/// <summary>
/// Sample stamped with Time.time. PurgeTouches drops it once it is older than cacheTime.
/// </summary>
struct CachedTouch
{
    public float time;
    public InputPosition inputPosition;

    public CachedTouch(float startTime, InputPosition t)
    {
        this.time = startTime;
        this.inputPosition = t;
    }
}

struct InputPosition
{
    public Vector2 position;
    public Vector2 deltaPosition;

    public InputPosition(Vector2 pos, Vector2 deltaPos)
    {
        this.position = pos;
        this.deltaPosition = deltaPos;
    }
}
