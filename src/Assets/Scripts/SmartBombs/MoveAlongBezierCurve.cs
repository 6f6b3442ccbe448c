/*
 * Initialize puts the object at start and begins the move. Update then advances its own clock and
 * evaluates the curve every frame until the end is reached, and then calls the callback once.
 */
using UnityEngine;

// Moves its object along a quadratic bezier curve in real time (unaffected by slow motion) and reports the arrival.
public class MoveAlongBezierCurve : MonoBehaviour
{
    public delegate void OnReachedEndPos(MoveAlongBezierCurve curve);

    public enum MoveToType
    {
        eLerp,
        eCoserp
    }

    private Vector3 startPos;
    private Vector3 endPos;
    private Vector3 controlPos;
    private float moveTime;
    private float elapsedTime;
    private float lastRealTime;
    private OnReachedEndPos onReachedEndPos;
    private MoveToType moveToType;
    private bool isMoving = false;

    public void Initialize(Vector3 start, Vector3 end, Vector3 control, float time, OnReachedEndPos callback, MoveToType type)
    {
        startPos = start;
        endPos = end;
        controlPos = control;
        moveTime = time;
        onReachedEndPos = callback;
        moveToType = type;
        elapsedTime = 0.0f;
        lastRealTime = Time.realtimeSinceStartup;
        isMoving = true;
        transform.position = start;
    }

    void Update()
    {
        if (!isMoving)
            return;

        float now = Time.realtimeSinceStartup;
        // Summing real-time deltas makes the move ignore Time.timeScale.
        elapsedTime += now - lastRealTime;
        lastRealTime = now;

        // A zero or negative move time jumps straight to the end. With eCoserp, t = 0.5 becomes 1
        // - cos(pi/4) ≈ 0.29, so the motion starts slowly and speeds up.
        float t = (moveTime > 0.0f) ? Mathf.Clamp01(elapsedTime / moveTime) : 1.0f;
        if (moveToType == MoveToType.eCoserp)
        {
            t = 1.0f - Mathf.Cos(t * Mathf.PI * 0.5f);
        }

        float u = 1.0f - t;
        // This is the quadratic bezier formula: t = 0 gives startPos and t = 1 gives endPos. The
        // control point bends the path, but the path does not pass through it.
        transform.position = startPos * (u * u) + controlPos * (2.0f * u * t) + endPos * (t * t);

        if (elapsedTime >= moveTime)
        {
            // the callback may start a new curve on this same component
            isMoving = false;
            if (onReachedEndPos != null)
                onReachedEndPos(this);
        }
    }
}
