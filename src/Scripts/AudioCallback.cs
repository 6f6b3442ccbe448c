/*
 * Tracks when one scheduled playback should end on the real-time clock and reports completion back
 * to AudioManager. A schedule call stores the source, the callback and an absolute finish time.
 * AudioManager then polls TestOnDone, which after that time runs the user callback and hands the
 * source back through the managed or unmanaged completion path chosen by isUnmanagedAudio.
 */
using UnityEngine;

public class AudioCallback
{
    private AudioSource source;

    /// <summary>
    /// Absolute Time.realtimeSinceStartup value after which TestOnDone reports completion.
    /// </summary>
    public float audioFinishedTime = 0;
    public bool canDestroyObject = true;

    public delegate void AudioDidFinishPlaying(AudioSource source);
    private AudioDidFinishPlaying audioFinishedCallback = null;

    public bool isUnmanagedAudio = true;

    public void ScheduleWithSource(AudioSource source)
    {
        ScheduleWithSource(source, 0.0f, 0, -1f, null);
    }

    public void ScheduleWithSource(AudioSource source, float delay)
    {
        ScheduleWithSource(source, delay, 0, -1f, null);
    }

    public void ScheduleWithSource(AudioSource source, float delay, 
                                   ushort audioLoops, float overrideTime, AudioDidFinishPlaying callback)
    {
        if (source == null || source.clip == null)
            return;

        audioFinishedCallback = callback;
        this.source = source;

        if (audioLoops == 0) audioLoops = 1;
        if (delay < 0f)  delay = 0;

        // Example: a 2 s clip, 3 loops and a 0.5 s delay give 6.5 s; an overrideTime of 4 replaces
        // the looped clip length, giving 4.5 s.
        float length = source.clip.length * audioLoops + delay;
        if (overrideTime > 0f)
            length = overrideTime + delay;

        isUnmanagedAudio = false;
        audioFinishedTime = Time.realtimeSinceStartup + length;
    }

    public void ScheduleWithSourceAndUnmanagedClip(AudioSource source,
                                   float delay, ushort audioLoops, float overrideTime, AudioDidFinishPlaying callback)
    {
        if (source == null || source.clip == null)
            return;

        audioFinishedCallback = callback;
        this.source = source;

        if (audioLoops == 0) audioLoops = 1;
        if (delay < 0f) delay = 0;

        // Unlike the managed variant, overrideTime is added to the looped clip length here rather
        // than replacing it.
        float length = source.clip.length * audioLoops + overrideTime + delay;

        isUnmanagedAudio = true;
        audioFinishedTime = Time.realtimeSinceStartup + length;
    }

    /// <summary>
    /// called by the audiomanage when a callback is returned
    /// </summary>
    public void Reset()
    {
        source = null;
    }

    /// <summary>
    /// Returns true once the finish time has passed, after firing completion, so the caller can
    /// drop and recycle this object.
    /// </summary>
    public bool TestOnDone(float time)
    {
        bool ret = false;

        if (time > audioFinishedTime)
        {
            if (isUnmanagedAudio) 
                OnUnmanagedClipDone();
            else 
                OnDone();

            ret = true;
        }

        return ret;
    }

    private void OnDone()
    {
        if (audioFinishedCallback != null)
            audioFinishedCallback(source);
        AudioManager.OnClipCompleted(source);
    }

    private void OnUnmanagedClipDone()
    {
        if (audioFinishedCallback != null)
            audioFinishedCallback(source);
        AudioManager.OnUnmanagedClipCompleted(source);
    }

}
