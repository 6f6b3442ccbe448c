/*
 * Plays named sound effects from a table of Sound entries, plays raw clips, and drives one music
 * source and one ambience source. Effects borrow AudioSource components from a static pool under a
 * child "Sources" object. Each managed play gets a pooled AudioCallback that Update polls every
 * quarter second of real time. When one expires, it returns its source to the pool and, for named
 * sounds, lowers the per-sound count in sourceTable that caps simultaneous instances. The static
 * entry points forward to the instance set in Awake, and most return null while none exists.
 */
using UnityEngine;
using System.Collections.Generic;
using System;


/// <summary>
/// i :dont-want-to-deal-with-auto-scalability: and therefore only support ONE Music source and ONE Ambience source.
/// </summary>

public class AudioManager : MonoBehaviour 
{
	/// <summary>
	/// Minimum real-time gap between two polls of managedAudioSessions in Update.
	/// </summary>
	private const float kUpdateIntervalTime = 0.25f;

    #region Sources
    public AudioSource ambienceSource = null;
    public AudioSource musicSource = null;
    #endregion

	#region Constants
	/// <summary>
	/// Capacity passed when each static pool is created in Awake.
	/// </summary>
	const int kMaxWarehouseSize = 32;
	#endregion
	
	#region Variables


    /// <summary>
    /// Live instance count per sound name; PlayClip raises it and OnClipCompleted lowers it,
    /// bounding plays by Sound.maxInstances.
    /// </summary>
    static public Dictionary<string, int> sourceTable = new Dictionary<string,int>();

	/// <summary>
	/// The pools are static and only created when null, so they outlive a replaced instance.
	/// </summary>
	private static MTools.MArray<AudioSource> audioSourceWarehouse = null;
    private static MTools.MArray<AudioCallback> audioScheduleWarehouse = null;
    /// <summary>
    /// Active schedules polled by Update; owned per instance, unlike the pools.
    /// </summary>
    private MTools.MArray<AudioCallback> managedAudioSessions = null;

	private float lastManagedUpdateTime = 0;
		
	private static AudioManager sInstance = null;
	private bool bEnabled = true;
    private bool bSFXEnabled = true;
    private bool bMusicEnabled = true;
	#endregion

	#region Instance Management

    /// <summary>
    /// Maps a clip name back to the sound name that last played it, so OnClipCompleted can find its
    /// sourceTable key; the last write wins for shared clip names.
    /// </summary>
    static Dictionary<string, string> clipMap = new Dictionary<string, string>();

    /// <summary>
    /// Pops the last pooled source, or adds a new AudioSource to sourceGameObject when the pool is
    /// empty, so an empty pool never blocks a request.
    /// </summary>
    AudioSource RequestAudioSource()
    {
        AudioSource aSource = null;

        int aCount = audioSourceWarehouse.count();
        if (aCount <= 0)
        {
            aSource = sourceGameObject.AddComponent<AudioSource>();
        }
        else
        {
            aSource = audioSourceWarehouse.objectAtIndex(aCount - 1);
            audioSourceWarehouse.removeObjectAtIndex(aCount - 1);
        }

        return aSource;
    }

    /// <summary>
    /// Stops and clears the source so a reused one starts without loop or leftover clip; the scan
    /// keeps a source returned twice from being pooled twice.
    /// </summary>
    public static void ReturnAudioSource(AudioSource s)
    {
        if (s == null)
            return;

        if (s.isPlaying)
            s.Stop();
        s.loop = false;
        s.clip = null;

        int count = audioSourceWarehouse.count();
        for (int i = 0; i < count; ++i)
            if (audioSourceWarehouse[i] == s)
                return;

        audioSourceWarehouse.addObject(s);
    }

    /// <summary>
    /// Reuses a pooled AudioCallback when one exists, schedules it with managed timing and
    /// registers it for Update's polling, which removes it on expiry.
    /// </summary>
    AudioCallback ScheduleAudioSource(AudioSource source, float delay, 
                                      ushort loops, float overrideTime, AudioCallback.AudioDidFinishPlaying callback)
    {
        AudioCallback aScheduler = null;

        int aCount = audioScheduleWarehouse.count();
        if (aCount <= 0)
        {
            aScheduler = new AudioCallback();
        }
        else
        {
            aScheduler = audioScheduleWarehouse.objectAtIndex(aCount - 1);
            audioScheduleWarehouse.removeObjectAtIndex(aCount - 1);
        }

        aScheduler.canDestroyObject = false;

        aScheduler.ScheduleWithSource(source, delay, loops, overrideTime, callback);

        managedAudioSessions.addObject(aScheduler);

        return aScheduler; // for your managing!
    }

    /// <summary>
    /// Same as ScheduleAudioSource but with unmanaged timing, so completion only pools the source
    /// and leaves sourceTable alone.
    /// </summary>
    AudioCallback ScheduleAudioSourceForUnmanagedClip(AudioSource source, float delay,
                                      ushort loops, float overrideTime, AudioCallback.AudioDidFinishPlaying callback)
    {
        AudioCallback aScheduler = null;

        int aCount = audioScheduleWarehouse.count();
        if (aCount <= 0)
        {
            aScheduler = new AudioCallback();
        }
        else
        {
            aScheduler = audioScheduleWarehouse.objectAtIndex(aCount - 1);
            audioScheduleWarehouse.removeObjectAtIndex(aCount - 1);
        }

        aScheduler.canDestroyObject = false;

        aScheduler.ScheduleWithSourceAndUnmanagedClip(source, delay, loops, overrideTime, callback);

        managedAudioSessions.addObject(aScheduler);

        return aScheduler; // for your managing!
    }

    /// <summary>
    /// Clears the callback's source reference and pools it unless it is already there.
    /// </summary>
    public static void ReturnAudioScheduler(AudioCallback c)
    {
        if (c == null) 
            return;

        c.Reset();

        int count = audioScheduleWarehouse.count();
        for (int i = 0; i < count; ++i)
            if (audioScheduleWarehouse[i] == c)
                return;

        audioScheduleWarehouse.addObject(c);
    }

    public static AudioManager Instance 
    {
        get { return sInstance; }
    }
	
	/// <summary>
	/// Unlike the name overloads, this one does not check sInstance, so Awake must have run.
	/// </summary>
	public static AudioSource Play(AudioClip clip)
	{
		return sInstance.PlayClipWithClip(clip);
	}
	
	/// <summary>
	/// The name overloads pass -1 for volume and pitch, meaning use the Sound's own values, and 0
	/// for override length, meaning use Sound.overrideLength.
	/// </summary>
	public static AudioSource Play(string name)
	{
        if (sInstance != null)
		    return sInstance.PlayClip(name, -1.0f, -1.0f, 0.0f, 0f, null, true);
        return null;
	}

	public static AudioSource Play(string name, float delay)
	{
        if (sInstance != null)
		    return sInstance.PlayClip(name, -1, -1.0f, delay, 0f, null, true);
        return null;
	}

    public static AudioSource Play(string name, float delay, bool managed)
    {
        if (sInstance != null)
            return sInstance.PlayClip(name, -1, -1.0f, delay, 0f, null, managed);
        return null;
    }

    public static AudioSource Play(string name, float delay, float volume, bool managed)
    {
        if (sInstance != null)
            return sInstance.PlayClip(name, volume, -1.0f, delay, 0f, null, managed);
        return null;
    }

    public static AudioSource Play(string name, float delay, float volume, float overideTime, AudioCallback.AudioDidFinishPlaying cbk, bool managed)
    {
        if (sInstance != null)
            return sInstance.PlayClip(name, volume, -1.0f, delay, overideTime, cbk, managed);
        return null;
    }
		
	public static void AddSound(Sound sound)
	{
		if ( sInstance != null )
			sInstance.addSound(sound);
	}
	
	public static void RemoveSound(Sound sound)
	{
		if ( sInstance != null )
			sInstance.removeSound(sound);
	}

    public static void AddMusic(Music clip)
    {
        if (sInstance != null)
            sInstance.addMusic(clip);
    }

    public static void ClearMusic()
    {
        if (sInstance != null)
            sInstance.clearMusic();
    }
		
	/// <summary>
	/// Writes the sound's live count and returns whether it is registered; with no instance it
	/// reports 0 and false.
	/// </summary>
	public static bool GetNumClipsPlayingForSound(string sound, ref int numPlaying)
	{
        if (sInstance != null)
            return sInstance.NumClipsPlayingForSound(sound, ref numPlaying);

        numPlaying = 0;
        return false;
	}

    public static void OnUnmanagedClipCompleted(AudioSource source)
    {
        ReturnAudioSource(source);
    }

    /// <summary>
    /// Runs when a managed play's time is up. The source is pooled only when its clip name maps to
    /// a sound that has a count; otherwise the method returns without pooling it.
    /// </summary>
    public static void OnClipCompleted(AudioSource source)
    {
        if (source == null)
            return;

        string key;
        if (clipMap.ContainsKey(source.clip.name))
            key = clipMap[source.clip.name];
        else
            return;

        if (sourceTable.ContainsKey(key))
            sourceTable[key] -= 1;
        else
            return;
            
        ReturnAudioSource(source);
    }

    public static bool IsEnabled
    {
        get { return (sInstance != null) ? sInstance.bEnabled : false; }
    }

    /// <summary>
    /// Sets the master flag and passes it on to music and SFX, which also saves both preferences to
    /// the main user and mutes or unmutes music and ambience.
    /// </summary>
    public static void Enable(bool bEnable)
    {
        if (sInstance == null)
            return;

        sInstance.bEnabled = bEnable;
        sInstance.EnableMusic(bEnable);
        sInstance.EnableSFX(bEnable);
    }


	#endregion // Instance Management
	
	#region Mono Implementation

    public void OnApplicationQuit()
    {
        sInstance = null;
    }

    /// <summary>
    /// Claims the singleton, survives scene loads and builds the child that hosts pooled sources.
    /// Sound and music tables are rebuilt on every Awake, while the static pools are made once.
    /// </summary>
    private void Awake()
    {
		sInstance = this;
		DontDestroyOnLoad(gameObject);
		
		if ( sourceGameObject == null)
		{
			sourceGameObject = new GameObject("Sources");
			sourceGameObject.transform.parent = gameObject.transform; 
		}

		clipTable = new Dictionary<string, Sound>();
        musicClips = new Dictionary<string, Music>();
		
		if ( audioSourceWarehouse == null )
		{
			audioSourceWarehouse = new MTools.MArray<AudioSource>(kMaxWarehouseSize) ;
			
			// Prefill is count() of the new array shifted right by 2, a quarter of it.
			int sourcePrefill = audioSourceWarehouse.count() >> 2;
			for (int i = 0; i < sourcePrefill ; ++i)
			{
				AudioSource a = sourceGameObject.AddComponent<AudioSource>();
                audioSourceWarehouse.addObject(a);
			}
		}

        if (managedAudioSessions == null) 
            managedAudioSessions = new MTools.MArray<AudioCallback>();
		
        if ( audioScheduleWarehouse == null )
        {
            audioScheduleWarehouse = new MTools.MArray<AudioCallback>(kMaxWarehouseSize) ;

            int schedulePrefill = audioScheduleWarehouse.count() >> 2;
            for (int i = 0; i < schedulePrefill; ++i)
                audioScheduleWarehouse.addObject(new AudioCallback());
        }

        foreach (Music music in builtinMusicClips)
            addMusic(music);

        // Starting flags come from the main user's saved settings; SetMusic applies the music flag
        // as mute when it creates the music source.
        bSFXEnabled = User.MainUser().SFXEnabled();
        bMusicEnabled = User.MainUser().MusicEnabled();

    }
	
	#endregion

    #region List Management


    /// <summary>
    /// The first Sound registered under a name wins; later ones with the same soundName are
    /// ignored.
    /// </summary>
    void addSound(Sound sound)
    {
        if ((clipTable != null) && (sound != null) && (sound.soundName != null))
            if (!clipTable.ContainsKey(sound.soundName))
                clipTable.Add(sound.soundName, sound);
    }

    /// <summary>
    /// Keyed by clip name; the first track wins and entries without a clip are ignored.
    /// </summary>
    void addMusic(Music clip)
    {
        if ((musicClips != null) && (clip != null) && (clip.Name != null))
            if (!musicClips.ContainsKey(clip.Name))
                musicClips.Add(clip.Name, clip);
    }

    void removeSound(Sound sound)
    {
        if (sound != null)
            this.removeSound(sound.soundName);
    }

    /// <summary>
    /// Also drops the live count, so a sound added again starts from zero.
    /// </summary>
    void removeSound(string soundName)
    {
        if (soundName == null)
            return;

        if (clipTable != null)
            if (clipTable.ContainsKey(soundName))
                clipTable.Remove(soundName);

        if (sourceTable != null)
            if (sourceTable.ContainsKey(soundName))
                sourceTable.Remove(soundName);
    }

    void clearMusic()
    {
        if (musicClips != null)
            musicClips.Clear();
    }

	#endregion

	#region Audio
		
	public static bool IsSFXEnabled
	{
		get { return sInstance.bSFXEnabled; }
	}

	/// <summary>
	/// Saves the preference, stores the flag and mutes or unmutes ambience; PlayClip checks the
	/// flag, so new effects are refused while ones already playing go on.
	/// </summary>
	public void EnableSFX(bool bEnable)
	{
		if (sInstance == null)
			return;
		
        User.MainUser().SetSFXEnabled(bEnable);
		sInstance.bSFXEnabled = bEnable;
        sInstance.EnableAmbience(bEnable);
	}
	
	public void PauseMusic(bool bPause)
	{
		if (Instance.musicSource == null)
			return;
		
	}

    /// <summary>
    /// A fade counts as active whenever an AudioFade component sits on the music source.
    /// </summary>
    public bool IsFadeActive()
    {
        return musicSource && musicSource.GetComponent<AudioFade>();
    }

    AudioFade ActiveFade
    {
        get
        {
            return musicSource.GetComponent<AudioFade>();
        }
    }

	public void FadeOutMusic()
	{
		FadeOutMusic(0.7f);
	}

    /// <summary>
    /// A zero fade time stops the music at once; any other value hands the fade to AudioFade.
    /// Nothing happens when audio is off or music is not playing.
    /// </summary>
    public void FadeOutMusic(float fadeTime)
    {
        if (!bEnabled) return;
        if (musicSource == null) return;
        if (musicSource.clip == null) return;
        if (!musicSource.isPlaying) return;

        if (fadeTime == 0.0f)
            musicSource.Stop();
        else
            AudioFade.CreateFadeOut(musicSource, fadeTime);
    }

    /// <summary>
    /// Restores the registered volume of the current clip before fading in; a clip missing from
    /// musicClips makes this do nothing.
    /// </summary>
    public void FadeInMusic()
    {
        if (!bEnabled) return;
        if (musicSource == null) return;
        if (musicSource.isPlaying) return;
        if (musicSource.clip == null) return;

        string clipName = musicSource.clip.name;
        if (!musicClips.ContainsKey(clipName)) return;
        musicSource.volume = musicClips[clipName].volume;
        AudioFade.CreateFadeIn(musicSource, 0.6f);
    }
	
	/// <summary>
	/// A track already fading in is left alone, other playing music cross-fades to the new track
	/// over 0.3 s, and otherwise the track is loaded and faded in. SetMusic runs first when no
	/// music source exists, so musicSource is created.
	/// </summary>
	public void FadeInMusic(string audioName)
	{
		if (musicSource == null)
			SetMusic(audioName);
		
        if (!bEnabled)
            return;
		
		if (!musicClips.ContainsKey(audioName))
			return;
			
		Music music = musicClips[audioName];
		
		if (music == null)
		{
			this.FadeOutMusic();
			return;
		}
		
		if (musicSource.isPlaying)
		{
			// already playing...
			if (musicSource.clip == music.clip && IsFadeActive() && ActiveFade.IsFadingIn())
				return;
			
			AudioFade.CreateFadeOutIn(musicSource,music, 0.3f);
		}
		else
		{
			// play me...
			SetMusic(audioName);
			FadeInMusic();
		}
	}
	
	public static bool IsMusicEnabled
	{
		get { return sInstance.bMusicEnabled; }
	}
	
	public void EnableMusic(bool bEnable)
	{
        User.MainUser().SetMusicEnabled(bEnable);
		bMusicEnabled = bEnable;
		if (musicSource != null)
			musicSource.mute = !bEnable;
	}

    void EnableAmbience(bool bEnable)
    {
        if (ambienceSource != null)
            ambienceSource.mute = !bEnable;
    }

    void TurnOnOffAudioSources(bool bOnOff)
    {
        AudioSource[] souces = this.GetComponents<AudioSource>();
        if (souces == null)
            return;

        float volume = bOnOff ? 1 : 0;
        for (int i = 0; i < souces.Length; ++i)
            souces[i].volume = volume;
    }

    /// <summary>
    /// Creates a looping music source on first use. Names are compared case-insensitively with the
    /// current clip, so reselecting the same track keeps it playing; an unknown name leaves the
    /// current clip unchanged.
    /// </summary>
    void SetMusic(string clipName)
	{
		if (musicSource == null)
		{
			musicSource = gameObject.AddComponent<AudioSource>();
			musicSource.playOnAwake = false;
			musicSource.loop = true;
			musicSource.mute = !bMusicEnabled;
		}

        AudioClip active = musicSource.clip;
        if (active != null && clipName.ToLower() == active.name.ToLower())
            return;
		
		if (!musicClips.ContainsKey(clipName))
			return;
		
		if ( musicSource.isPlaying)
		{
			musicSource.Stop();
		}
		
		musicSource.clip = musicClips[clipName].clip;
		musicSource.volume = musicClips[clipName].volume;
	}

    public void PlayMusic(bool bPlay)
    {
        if (!bEnabled)
            return;

        if (musicSource != null && musicSource.clip != null)
        {

            if (!bPlay)
                musicSource.Stop();
            else if (!musicSource.isPlaying)
                musicSource.Play();

        }
    }

    public void PlayAmbience(bool bPlay)
    {
        if (!bEnabled || !bSFXEnabled)
            return;

        if (ambienceSource != null)
        {
            if (!bPlay)
                ambienceSource.Stop();
            else if (!ambienceSource.isPlaying)
                ambienceSource.Play();
        }
    }

    /// <summary>
    /// The enable flags, name lookup, empty clip list, rate limit and instance cap are all checked
    /// before a source is taken, so a refused play uses no pooled source and no count.
    /// </summary>
    private AudioSource PlayClip(string name, float volume, float pitch, float delay, float overrideLength, AudioCallback.AudioDidFinishPlaying callback, bool managed)
    {
        if (!bEnabled || !bSFXEnabled)
            return null;

        if (String.IsNullOrEmpty(name))
            return null;

        if (!clipTable.ContainsKey(name))
        {
            Debug.LogWarning("AudioManager.Play: clip named " + name + " not found.");
            return null;
        }

        Sound sound = clipTable[name];

        if (sound.clips.Length == 0)
            return null;

        // Rate limit: with maxPlayTime 0.5, a play at 10.0 s sets curStartTime to 10.0 and a play
        // at 10.3 s is refused since 0.5 > 0.3. A start time ahead of timeSinceLevelLoad, as after
        // a level load, is pulled back so the next play passes.
        if (sound.maxPlayTime != -1)
        {
            if (sound.curStartTime < 0f)
                sound.curStartTime = 0f;
            else if (sound.curStartTime > Time.timeSinceLevelLoad)
                sound.curStartTime = Time.timeSinceLevelLoad - sound.maxPlayTime;

            if (sound.maxPlayTime > (Time.timeSinceLevelLoad - sound.curStartTime))
                return null;

            sound.curStartTime = Time.timeSinceLevelLoad;
        }

        int sf = 0;
        if (sourceTable.ContainsKey(sound.soundName))
        {
            sf = sourceTable[sound.soundName];
            if (sf >= sound.maxInstances)
                return null;
        }

        // Raised before the source plays; OnClipCompleted lowers it when the managed schedule
        // expires.
        sourceTable[sound.soundName] = sf + 1;

        // Picks one clip at random; the integer Random.Range excludes its upper bound.
        int index = UnityEngine.Random.Range(0, sound.clips.Length);
        AudioClip clip = sound.clips[index];

        clipMap[clip.name] = sound.soundName;

        AudioSource source = RequestAudioSource();
        source.playOnAwake = sound.playOnAwake;
        source.clip = clip;

        // -1 marks "use the Sound's value".
        if (volume == -1)
            source.volume = sound.volume;
        else source.volume = volume;

        if (pitch == -1)
            source.pitch = sound.pitch;
        else source.pitch = pitch;

        if (overrideLength == 0) 
            overrideLength = sound.overrideLength;

        // The delay in seconds is converted to samples at the clip's frequency, e.g. 0.5 s at
        // 44100 Hz gives 22050. Only managed plays are scheduled, so this manager neither pools an
        // unmanaged source nor lowers its count, and an unmanaged play with a negative delay is
        // not started.
        if (managed)
        {
            if (delay > 0)
                source.Play((ulong)(source.clip.frequency * delay));
            else
                source.Play();

            ScheduleAudioSource(source, delay, 1, overrideLength, callback);
        }
        else if (delay >= 0)
            source.Play((ulong)(source.clip.frequency * delay));

        return source;
    }

    /// <summary>
    /// Goes through the static Play, so it uses the Sound's volume and pitch and a managed schedule
    /// before moving the borrowed source.
    /// </summary>
    public AudioSource PlayAt(string name, Vector3 point)
    {
        AudioSource source = Play(name);
        if (source != null)
            source.transform.position = point;

        return source;
    }

		
	#endregion // Audio

    /// <summary>
    /// Plays a raw clip at full volume and pitch with an unmanaged schedule whose zero loops count
    /// as one, so after the clip's length the source returns to the pool without touching
    /// sourceTable.
    /// </summary>
    private AudioSource PlayClipWithClip(AudioClip clip)
    {
        if (!bEnabled || !bSFXEnabled)
            return null;

        if (clip == null)
            return null;
        
        AudioSource source = RequestAudioSource();

        if (source != null)
        {
            source.playOnAwake = true;
            source.clip = clip;
            source.volume = 1;
            source.pitch = 1;
            source.Play();

            // this is to tell the script to return the resource when it's done with the clip!
            ScheduleAudioSourceForUnmanagedClip(source, 0, 0, 0, null);
        }

        return source;
    }

	/// <summary>
	/// Reports 0 for a sound never played; the return value tells whether the name is registered at
	/// all.
	/// </summary>
	public bool NumClipsPlayingForSound(string sound, ref int numPlaying)
	{
		numPlaying = 0;
		if ( sourceTable.ContainsKey(sound) )
			numPlaying = sourceTable[sound];
		return clipTable.ContainsKey(sound);
	}
    
    /// <summary>
    /// Polls at most every 0.25 s of real time. Removing an expired entry shifts later ones down,
    /// so the index and count step back to revisit the same slot.
    /// </summary>
    public void Update()
    {
        if (managedAudioSessions == null)
            return;
        
		if ((Time.realtimeSinceStartup - this.lastManagedUpdateTime) >= kUpdateIntervalTime)
		{
			this.lastManagedUpdateTime = Time.realtimeSinceStartup;
			
			int sessionCount = managedAudioSessions.count();
			for (int i = 0; i < sessionCount; ++i)
			{
				AudioCallback aCurSched = managedAudioSessions[i];
				if (aCurSched.TestOnDone(this.lastManagedUpdateTime))
				{
					managedAudioSessions.removeObjectAtIndex(i);
                    --i;
				    --sessionCount;
                    ReturnAudioScheduler(aCurSched);
				}
			}
		}
    }
		
	#region Variables
	
	private GameObject sourceGameObject = null;
    private Dictionary<string, Sound> clipTable;
    private Dictionary<string, Music> musicClips;
	
	#endregion

    #region Sound List

    /// <summary>
    /// A named effect: candidate clips, playback defaults, an instance cap checked against
    /// sourceTable, and maxPlayTime, the minimum gap in seconds between starts, where -1 turns the
    /// gap off.
    /// </summary>
    [Serializable]
    public class Sound
    {
        public string soundName;
        public AudioClip[] clips;
        string[] clipNames = null;

        public float volume = 1f;
        public float pitch = 1f;
        public float overrideLength = 0;

        public int maxInstances = 1;
        public bool playOnAwake = true;

        public float maxPlayTime = -1;
        [HideInInspector]
        public float curStartTime = 0;

        private int curInstances = 0;

        public void UseSound() { ++curInstances; }
        public void ReturnSound() { --curInstances; }
    }

    /// <summary>
    /// Music track keyed by its clip's name; volume is reapplied whenever the track is set or faded
    /// in.
    /// </summary>
    [System.Serializable]
    public class Music
    {
        public AudioClip clip;
        public float volume = 1f;

        public string Name { get { if (clip == null) return null; return clip.name; } }
    }

    #endregion

    /// <summary>
    /// Registered into musicClips on every Awake.
    /// </summary>
    public List<Music> builtinMusicClips;

}
