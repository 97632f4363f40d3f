using UnityEngine;
using System;

using System.Collections.Generic;

/// <summary>
/// Plays sounds and music from Resources/Sounds and applies the persisted music and sound switches.
/// </summary>
public class AudioManager : MonoBehaviour
{
    // singleton instance
    private static AudioManager _instance;
    public static AudioManager instance { get; private set; }
    
    // music sources
    private List<AudioSource> music;
    // music global sources
    private Dictionary<string, GameObject> globalMusic;

    private List<string> soundsNames = new List<string>();

    // music enabled
    bool musicEnabled = true;
    // sound enabled
    bool soundEnabled = true;

    private void Awake()
    {
        // Each Awake overwrites instance, so the most recently awakened AudioManager wins.
        instance = this;
        instance.music = new List<AudioSource>();
        instance.globalMusic = new Dictionary<string, GameObject>();
        // music enabled?
        try
        {
            // If reading fails the default true stays; any stored value other than "1" disables.
            instance.musicEnabled = (SettingsManager.GetSettingValue(SettingsManager.SETTINGS.musicEnabled) == "1") ? true : false;
        }
        catch (Exception)
        {
        }
        // sound enabled?
        try
        {
            instance.soundEnabled = (SettingsManager.GetSettingValue(SettingsManager.SETTINGS.soundEnabled) == "1") ? true : false;
        }
        catch (Exception)
        {
        }               
    }

    private void LateUpdate()
    {
        // Cleared after every frame's updates, so Play starts a given name at most once per frame.
        soundsNames.Clear();
	}

    /// <summary>
    /// Determines whether this instance has music the specified musicName.
    /// </summary>
    /// <returns><c>true</c> if this instance has music the specified musicName; otherwise, <c>false</c>.</returns>
    /// <param name="musicName">Music name.</param>
    public bool HasMusic(string musicName)
    {
        return globalMusic.ContainsKey(musicName);
    }

    /// <summary>
    /// Ads the music.
    /// </summary>
    /// <param name="musicName">Music name.</param>
    /// <param name="musicObject">Music object.</param>
    public void AddMusic(string musicName, GameObject musicObject)
    {
        if (!HasMusic(musicName))
        {
            // A duplicate name keeps the first object; the new one is neither stored nor
            // destroyed.
            globalMusic.Add(musicName, musicObject);
        }
    }

    /// <summary>
    /// Removes the music.
    /// </summary>
    /// <param name="musicName">Music name.</param>
    public void RemoveMusic(string musicName)
    {
        if (HasMusic(musicName))
        {
            GameObject obj = globalMusic[musicName];
            globalMusic.Remove(musicName);
            Destroy(obj);
        }
    }

    /// <summary>
    /// Gets the music enabled.
    /// </summary>
    /// <returns><c>true</c>, if music enabled was gotten, <c>false</c> otherwise.</returns>
    public bool GetMusicEnabled()
    {
        return musicEnabled;
    }
    
    /// <summary>
    /// Gets the sound enabled.
    /// </summary>
    /// <returns><c>true</c>, if sound enabled was gotten, <c>false</c> otherwise.</returns>
    public bool GetSoundEnabled()
    {
        return soundEnabled;
    }

    /// <summary>
    /// Toggles the music.
    /// </summary>
    public void ToggleMusic()
    {
        // toggle state
        musicEnabled = !musicEnabled;
        // local music
        List<AudioSource> newMusic = new List<AudioSource>();
        // Destroyed sources compare equal to null in Unity and are pruned here; the list is not
        // pruned anywhere else.
        foreach (var audioSource in music)
        {
            if (audioSource == null)
            {
                continue;
            }
            audioSource.mute = !musicEnabled;
            newMusic.Add(audioSource);
        }
        music = newMusic;
        // save state
        string state = (musicEnabled) ? "1" : "0";
        SettingsManager.SetSettingValue(SettingsManager.SETTINGS.musicEnabled, state);
    }

    /// <summary>
    /// Toggles the sound.
    /// </summary>
    public void ToggleSound()
    {
        // toggle state
        soundEnabled = !soundEnabled;
        // save state
        string state = (soundEnabled) ? "1" : "0";
        // Affects only later plays; sounds already playing keep going.
        SettingsManager.SetSettingValue(SettingsManager.SETTINGS.soundEnabled, state);
    }

    /// <summary>
    /// Play the audio with the specified audioName, isMusic and parent.
    /// </summary>
    /// <param name="audioName">Audio name.</param>
    /// <param name="isMusic">If set to <c>true</c> is music.</param>
    /// <param name="parent">Parent.</param>
    public GameObject Play(string audioName, bool isMusic = false, GameObject parent = null)
    {
        if (!isMusic && !soundEnabled)
        {
            return null;
        }

        // Names are recorded for non-music clips and for any clip played without a parent.
        foreach (var name in soundsNames)
        {
            if (name == audioName)
            {
                return null;
            }
        }
        AudioClip clip = GetAudioClip(audioName);

        if (parent == null)
        {
            // Without a parent, music plays at 1.0 (0 when music is off) and sounds at 0.5. These
            // sources are not tracked, so ToggleMusic cannot reach them.
            float volume = (isMusic) ? 1.0f : 0.5f;
            if (isMusic && !musicEnabled)
            {
                volume = 0;
            }
            AudioSource.PlayClipAtPoint(clip, Vector3.zero, volume);
            soundsNames.Add(audioName);
            return null;
        }

        GameObject item = PrefabHelper.InstantiatePrefab("Sprites/Audio", parent, true);
        AudioSource audio = item.GetComponent<AudioSource>();
        audio.PlayOneShot(clip);

        if (isMusic)
        {
            // Tracked so ToggleMusic can mute or unmute it later.
            music.Add(audio);
            if (!musicEnabled)
            {
                audio.mute = true;
            }
        }
        else
        {
            soundsNames.Add(audioName);
        }
        audio.Play();

        return item;
    }

    /// <summary>
    /// Plays the audio with the specified audioName, isMusic and parent. 
    ///
    /// The sound is looped.
    /// </summary>
    /// <param name="audioName">Audio name.</param>
    /// <param name="isMusic">If set to <c>true</c> is music.</param>
    /// <param name="parent">Parent.</param>
    public GameObject PlayLooped(string audioName, bool isMusic, GameObject parent)
    {
        if (!isMusic && !soundEnabled)
        {
            return null;
        }

        AudioClip clip = GetAudioClip(audioName);
        GameObject item = PrefabHelper.InstantiatePrefab("Sprites/Audio", parent, true);
        AudioSource audio = item.GetComponent<AudioSource>();

        // Loops until the caller stops or destroys the returned object.
        audio.loop = true;
        audio.clip = clip;

        if (isMusic)
        {
            music.Add(audio);
            if (!musicEnabled)
            {
                audio.mute = true;
            }
        }
        else
        {
            // Non-music looped and delayed clips use 0.9; the one-shot path keeps the prefab
            // volume.
            audio.volume = 0.9f;
        }
        audio.Play();
        
        return item;
    }

    /// <summary>
    /// Playsthe audio delayed with the the specified audioName, isMusic, delay and parent.
    /// </summary>
    /// <param name="audioName">Audio name.</param>
    /// <param name="isMusic">If set to <c>true</c> is music.</param>
    /// <param name="delay">Delay.</param>
    /// <param name="parent">Parent.</param>
    public GameObject PlayDelayed(string audioName, bool isMusic, float delay, GameObject parent)
    {
        if (!isMusic && !soundEnabled)
        {
            return null;
        }

        AudioClip clip = GetAudioClip(audioName);
        GameObject item = PrefabHelper.InstantiatePrefab("Sprites/Audio", parent, true);
        AudioSource audio = item.GetComponent<AudioSource>();

        audio.clip = clip;

        if (isMusic)
        {
            music.Add(audio);
            if (!musicEnabled)
            {
                audio.mute = true;
            }
        }
        else
        {
            audio.volume = 0.9f;
        }

        // Delay is in seconds; soundEnabled is checked now, not when playback starts.
        audio.PlayDelayed(delay);
        
        return item;
    }

    /// <summary>
    /// Gets the audio clip with the specified audioName.
    /// </summary>
    /// <returns>The audio clip.</returns>
    /// <param name="audioName">Audio name.</param>
    private static AudioClip GetAudioClip(string audioName)
    {
        string soundFilePath = GetSoundFilePath(audioName);
        // The as-cast gives null when the asset is missing or not an AudioClip.
        AudioClip clip = Resources.Load(soundFilePath) as AudioClip;

        return clip;
    }

    /// <summary>
    /// Gets the sound file path with the specified audioName.
    /// </summary>
    /// <returns>The sound file path.</returns>
    /// <param name="audioName">Audio name.</param>
    private static string GetSoundFilePath(string audioName)
    {
        return "Sounds/" + audioName;
    }

}
