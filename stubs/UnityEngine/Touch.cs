// Stand-in for UnityEngine's Touch: one finger's state for the frame, filled in by Input.
namespace UnityEngine
{
    public struct Touch
    {
        internal Touch(int fingerId, Vector2 position, Vector2 deltaPosition, TouchPhase phase)
        {
            this.fingerId = fingerId; this.position = position; this.deltaPosition = deltaPosition; this.phase = phase;
        }
        public int fingerId { get; internal set; }
        public Vector2 position { get; internal set; }
        public Vector2 deltaPosition { get; internal set; }
        public TouchPhase phase { get; internal set; }
    }
}
