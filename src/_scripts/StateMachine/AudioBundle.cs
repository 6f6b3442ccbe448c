using UnityEngine;
using System.Collections.Generic;

// Main object of the music asset bundles (AudioBundleMusicMenu, AudioBundleMusicGame):
// holds the music a state plays, handed to the AudioManager once the bundle has loaded.
public class AudioBundle : MonoBehaviour
{
	public List<AudioManager.Music> musicClips;
	
	// AssetManager.OnLoadedCallback for the music bundles; asset is null when the load failed
	public static void OnMusicLoaded(Object asset)
	{
		AudioManager manager = AudioManager.Instance;
		if(manager == null)
			return;
		
		// the last bundle's clips are gone once it is unloaded, so start again from the built in music
		AudioManager.ClearMusic();
		if(manager.builtinMusicClips != null)
		{
			foreach(AudioManager.Music music in manager.builtinMusicClips)
				AudioManager.AddMusic(music);
		}
		
		GameObject go = asset as GameObject;
		AudioBundle bundle = (go != null) ? go.GetComponent<AudioBundle>() : asset as AudioBundle;
		if(bundle == null || bundle.musicClips == null)
			return;
		
		foreach(AudioManager.Music music in bundle.musicClips)
			AudioManager.AddMusic(music);
	}
}
