/*
 * Plays, stops and sets the volume of named AudioSources listed in Sounds, and keeps a three-state
 * mute setting. Each name-based method uses the first entry with a matching Name; when none
 * matches it does nothing, and GetVolume returns -1.
 */
using UnityEngine;
using System.Linq;
using System;

[Serializable]
public struct GameSound
{
	public string Name;
	public AudioSource source; 
}

public class SoundManager : ManagerBase<SoundManager> {

	public bool IsMuted;
    public bool IsVibrateOff;
	public GameSound[] Sounds;

	/// <summary>
	/// The default volume of 1 is above zero, so this overload always sets the source's volume,
	/// unlike PlayOneShot, whose default of -1 keeps the current volume.
	/// </summary>
	public void Play (string SoundName,float volume = 1)
    {
		// On this struct array, FirstOrDefault yields a default GameSound with a null source when
		// no name matches, which the null check catches.
		var sound =  Sounds.FirstOrDefault(t=>t.Name == SoundName);
        if (sound.source != null)
        {
			Play (sound.source,false,volume);
        }
    }

    public void PlayOneShot (string SoundName,float volume=-1)
    {
        var sound = Sounds.FirstOrDefault(t => t.Name == SoundName);
        if (sound.source != null)
            Play(sound.source, true,volume);
    }

	public void Play (AudioSource source,bool isOneShot = false,float volume = -1)
	{
		if(volume>0)
		{	
			source.volume = volume;
		}

        // A one-shot plays over what the source is playing instead of starting it again.
        if (isOneShot)
            source.PlayOneShot(source.clip);
        else
            source.Play();
	}

	public void Volume(string SoundName,float volume)
	{
		var sound = Sounds.FirstOrDefault(t=>t.Name == SoundName);
        if (sound.source != null)
        {
			Volume(sound.source,volume);
        }
	}

    public float GetVolume(string SoundName)
    {
        var sound = Sounds.FirstOrDefault(t => t.Name == SoundName);
        if (sound.source != null)
        {
            return GetVolume(sound.source);
        }
        return -1;
    }

    float GetVolume(AudioSource source)
    {
        return source.volume;
    }

    void Volume(AudioSource source,float volume)
	{
		source.volume = volume;
	}

	public void Stop(string SoundName)
	{
		var sound = Sounds.FirstOrDefault(t=>t.Name == SoundName);
        if (sound.source != null)
        {
			Stop(sound.source);
        }
	}

	public void Stop (AudioSource source)
	{
		source.Stop();
	}

    /// <summary>
    /// Cycles a stored value 0 → 1 → 2 → 0: 0 is sound on, 1 is muted with vibration on, and 2 is
    /// muted with vibration off. With read true it only applies the stored state; otherwise it
    /// advances, applies and saves it, e.g. a stored 2 becomes (2 + 1) % 3 = 0. It returns the
    /// state it applied.
    /// </summary>
    public int Mute(bool read = false)
	{
        // PlayerPrefs.GetInt returns 0 when the key is absent, so the first run starts with sound
        // on.
        int i = PlayerPrefs.GetInt("Muted");
        if (!read)
            i = (i + 1) % 3;

		if(i==0)
		{
			AudioListener.volume = 1;
            IsMuted = false;
            IsVibrateOff = false;
		}else if(i==1)
		{
			AudioListener.volume = 0;
			IsMuted = true;
            IsVibrateOff = false;
        }else
		{
			AudioListener.volume = 0;
			IsMuted = true;
            IsVibrateOff = true;
        }
		
		if(!read)PlayerPrefs.SetInt("Muted",i);

        return i;
    }
}
