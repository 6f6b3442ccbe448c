using UnityEngine;

// Fades one AudioSource in, out, or out and back in on a new clip.  Lives on the source's
// GameObject only while fading (AudioManager.IsFadeActive looks for it), and runs on real time
// so it still fades while the game is paused.
public class AudioFade : MonoBehaviour
{
	enum FadeState
	{
		FadeOut,
		FadeIn,
		Done
	}

	AudioSource mSource = null;
	AudioManager.Music mNextMusic = null;
	FadeState mState = FadeState.Done;
	float mFadeTime = 0;
	float mStartTime = 0;
	float mStartVolume = 0;
	float mVolume = 1;		// the volume the source plays at when not faded

	static AudioFade GetFade(AudioSource source)
	{
		AudioFade fade = source.GetComponent<AudioFade>();
		if (fade == null || fade.mState == FadeState.Done)
		{
			fade = source.gameObject.AddComponent<AudioFade>();
			fade.mSource = source;
			fade.mVolume = source.volume;
		}
		return fade;
	}

	public static AudioFade CreateFadeOut(AudioSource source, float fadeTime)
	{
		return CreateFadeOutIn(source, null, fadeTime);
	}

	public static AudioFade CreateFadeIn(AudioSource source, float fadeTime)
	{
		if (source == null)
			return null;

		AudioFade active = source.GetComponent<AudioFade>();
		bool fading = active != null && active.mState != FadeState.Done;
		AudioFade fade = GetFade(source);
		fade.mNextMusic = null;
		if (!fading)
			source.volume = 0;
		if (!source.isPlaying)
			source.Play();
		fade.Begin(FadeState.FadeIn, fadeTime);
		return fade;
	}

	public static AudioFade CreateFadeOutIn(AudioSource source, AudioManager.Music next, float fadeTime)
	{
		if (source == null)
			return null;

		AudioFade fade = GetFade(source);
		fade.mNextMusic = next;
		fade.Begin(FadeState.FadeOut, fadeTime);
		return fade;
	}

	public bool IsFadingIn()
	{
		return mState == FadeState.FadeIn;
	}

	void Begin(FadeState state, float fadeTime)
	{
		mState = state;
		mFadeTime = fadeTime;
		mStartTime = Time.realtimeSinceStartup;
		mStartVolume = mSource.volume;
		UpdateFade();
	}

	void Update()
	{
		if (mState != FadeState.Done)
			UpdateFade();
	}

	void UpdateFade()
	{
		if (mSource == null)
		{
			Finish();
			return;
		}

		float t = (mFadeTime > 0) ? (Time.realtimeSinceStartup - mStartTime) / mFadeTime : 1;
		if (mState == FadeState.FadeIn)
		{
			mSource.volume = Mathf.Lerp(mStartVolume, mVolume, t);
			if (t >= 1)
				Finish();
			return;
		}

		mSource.volume = Mathf.Lerp(mStartVolume, 0, t);
		if (t < 1)
			return;

		mSource.Stop();
		if (mNextMusic != null && mNextMusic.clip != null)
		{
			// swap to the next clip and fade it in
			mSource.clip = mNextMusic.clip;
			mVolume = mNextMusic.volume;
			mNextMusic = null;
			mSource.volume = 0;
			mSource.Play();
			Begin(FadeState.FadeIn, mFadeTime);
		}
		else
		{
			mSource.volume = mVolume;
			Finish();
		}
	}

	void Finish()
	{
		mState = FadeState.Done;
		Destroy(this);
	}
}
