/*
 * Keeps each clip of the attached Animation playing at its own stored speed times the game's time
 * scale. Awake sizes the speeds array to the clip count, set to 1; SetAnimLengths fits the clips
 * to a target duration; Update applies the speeds every frame, or zero while GameTime.timeScale is
 * zero.
 */
using UnityEngine;

// used to make animations match the speed of the song
[RequireComponent(typeof(Animation))]
public class TimeAdjustedAnimation : MonoBehaviour {
    float[] speeds;

    void Awake() {
        int i = 0;
        foreach (AnimationState animState in animation) {
            i++;
        }

        speeds = new float[i];
        ResetLengths();
    }

    void Update() {
        int i = 0;
        float timeScale = GameTime.timeScale==0f ? 0f : Game.RealTimeScale;
        foreach (AnimationState animState in animation) {
            animState.speed = speeds[i] * timeScale;
            i++;
        }
    }

    public void SetAnimLengths(float timeLength) {
        int i = 0;
        foreach (AnimationState animState in animation) {
            // For example, a 2-second clip with a timeLength of 4 gets speed 0.5, so it spans 4
            // seconds.
            speeds[i] = animState.length / (timeLength == 0f ? float.MinValue : timeLength);
            i++;
        }
    }

    public void ResetLengths() {
        for (int i = 0; i < speeds.Length; i++) {
            speeds[i] = 1;
        }
    }

    public void Restart() {
        animation.Rewind();
    }
}
