using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Plays sound effects and sets the music's pitch. The engine here makes no sound, so this keeps
/// the state: the sources it plays on, their clips, loop flags and pitch.
/// </summary>
public static class SoundManager
{
	private static readonly Dictionary<string, AudioClip> _clips = new Dictionary<string, AudioClip>();
	private static GameObject _host;
	private static AudioSource _musicSource;

	/// <summary>
	/// Makes the object that holds the sources, on first use, kept across scene loads.
	/// </summary>
	private static GameObject EnsureHost()
	{
		if (_host == null)
		{
			_host = new GameObject("SoundManager");
			Object.DontDestroyOnLoad(_host);
			_musicSource = _host.AddComponent<AudioSource>();
			_musicSource.loop = true;
			_musicSource.playOnAwake = false;
			_musicSource.mute = GameDefines.GlobalDefines.IS_MUTE;
		}
		return _host;
	}

	public static void SetMuteMusic(bool mute)
	{
		EnsureHost();
		_musicSource.mute = mute;
	}

	public static void SetPitchMusic(float pitch)
	{
		EnsureHost();
		_musicSource.pitch = pitch;
	}

	/// <summary>
	/// The clip of that name; the same clip for the same name.
	/// </summary>
	public static AudioClip Load(string name)
	{
		AudioClip clip;
		if (!_clips.TryGetValue(name, out clip) || clip == null)
		{
			clip = new AudioClip();
			clip.name = name;
			_clips[name] = clip;
		}
		return clip;
	}

	/// <summary>
	/// Plays the named effect on a source of its own, which is given back to stop it with; none while
	/// the sound is muted.
	/// </summary>
	public static AudioSource PlaySFX(string name, bool loop)
	{
		if (GameDefines.GlobalDefines.IS_MUTE)
		{
			return null;
		}
		AudioSource source = EnsureHost().AddComponent<AudioSource>();
		source.playOnAwake = false;
		source.clip = Load(name);
		source.loop = loop;
		source.Play();
		return source;
	}

	public static void StopSFXObject(AudioSource source)
	{
		if (source == null)
		{
			return;
		}
		source.Stop();
		Object.Destroy(source);
	}
}
